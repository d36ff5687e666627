public static class iTweenHelper
{
}
