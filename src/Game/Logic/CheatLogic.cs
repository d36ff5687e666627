/*
 * Debug cheats of the map screen (keys R and L in debug mode): fill a city's stores and troops,
 * or raise all its developments to their caps.
 */
using Game.Data;

namespace Game.Logic
{
    public static class CheatLogic
    {
        public static void CityFullResource(City city)
        {
            if (city == null)
            {
                return;
            }
            city.FullFill();
            city.Treasure = CityLogic.MAX_RESOURCE;
        }

        public static void CityFullLevel(City city)
        {
            if (city == null)
            {
                return;
            }
            city.FullDevelop();
        }
    }
}
