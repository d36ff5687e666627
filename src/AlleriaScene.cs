public static class AlleriaScene
{
}
