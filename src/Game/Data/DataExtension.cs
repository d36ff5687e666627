/*
 * Lookups between the records, which refer to each other by id: a city's kingdom, leader and
 * generals, a general's city, kingdom and equipment, a kingdom's king, cities and generals; and
 * the text of an enum value, taken from its [Description] (else its name).
 */
using System;
using System.ComponentModel;
using System.Linq;
using Game;

namespace Game.Data
{
    public static class DataExtension
    {
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? value.ToString() : attribute.Description;
        }

        public static Kingdom GetKingdom(this City city)
        {
            return GameData.GetKingdomById(city.KingdomId);
        }

        public static General GetLeader(this City city)
        {
            return GameData.GetGeneralById(city.LeaderId);
        }

        /// <summary>The generals serving in the city.</summary>
        public static General[] GetGenerals(this City city)
        {
            return GameData.GetEmployedGenerals().Where(g => g.CityId == city.Id).ToArray();
        }

        public static City[] GetConnectedCities(this City city)
        {
            return city.ConnectedCities;
        }

        public static City GetCity(this General general)
        {
            return GameData.GetCityById(general.CityId);
        }

        /// <summary>The kingdom a general serves, through the city he serves in.</summary>
        public static Kingdom GetKingdom(this General general)
        {
            var city = general.Status == GeneralStatus.Employed ? general.GetCity() : null;
            return city == null ? null : city.GetKingdom();
        }

        public static Equipment GetWeapon(this General general)
        {
            return GameData.GetEquipmentById(general.WeaponId) ?? Equipment.Nothing;
        }

        public static Equipment GetArmor(this General general)
        {
            return GameData.GetEquipmentById(general.ArmorId) ?? Equipment.Nothing;
        }

        public static General GetKing(this Kingdom kingdom)
        {
            return GameData.GetGeneralById(kingdom.KingGeneralId);
        }

        public static City[] GetCities(this Kingdom kingdom)
        {
            return GameData.GetAllCities().Where(c => c.KingdomId == kingdom.Id).ToArray();
        }

        public static General[] GetGenerals(this Kingdom kingdom)
        {
            return kingdom.GetCities().SelectMany(c => c.GetGenerals()).ToArray();
        }

        /// <summary>The city the king is in, else the kingdom's first city.</summary>
        public static City GetMainCity(this Kingdom kingdom)
        {
            var cities = kingdom.GetCities();
            var king = kingdom.GetKing();
            return cities.FirstOrDefault(c => king != null && c.Id == king.CityId) ?? cities.FirstOrDefault();
        }
    }
}
