/*
 * What a search or a tribute yields: nothing (the shared Empty), a general (GeneralResource) or
 * gold, food and treasure (CityResource).
 */
namespace Game.Logic
{
    public class Resource
    {
        public static readonly Resource Empty = new Resource();
    }
}
