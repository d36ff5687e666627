namespace Game.Data
{
    public static class DataExtension
    {
    }
}
