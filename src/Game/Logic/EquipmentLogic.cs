/*
 * Equipment rules: which pieces are special (not sold in the city shops), the extra properties an
 * item's Extra string carries (letter-number tokens such as D5;H10), handing an item to a general,
 * and the monthly rumour of a legendary item turning up in some city, which opens a task to find
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Data;

namespace Game.Logic
{
    public static class EquipmentLogic
    {
        /// <summary>Chance each month that a legendary item turns up.</summary>
        public const float MYSTICAL_EQUIPMENT_RATE = 0.05f;
        /// <summary>Months the search for it lasts.</summary>
        public const int MYSTICAL_EQUIPMENT_MONTHS = 6;

        /// <summary>Items not sold in the city shops; an empty hand is not special.</summary>
        public static bool IsSpecial(Equipment equipment)
        {
            return equipment.Id != 0 && (equipment.GainMethod & EquipmentGainMethod.CityShop) == 0;
        }

        /// <summary>
        /// The number after the letter in the item's Extra tokens, summed when the letter repeats;
        /// 0 when it has none. "D5;H10" gives 5 for "D" and 10 for "H".
        /// </summary>
        public static int GetExtraProperties(Equipment equipment, string property)
        {
            if (equipment == null || string.IsNullOrEmpty(equipment.Extra))
            {
                return 0;
            }
            var value = 0;
            foreach (var token in equipment.Extra.Split(';').Select(t => t.Trim()))
            {
                int number;
                if (token.Length > property.Length && token.StartsWith(property) && int.TryParse(token.Substring(property.Length), out number))
                {
                    value += number;
                }
            }
            return value;
        }

        /// <summary>
        /// The general holds the item as his weapon or armor; an item that lay in a city is taken
        /// from there and its search tasks end.
        /// </summary>
        public static void ToGeneral(this Equipment equipment, General general)
        {
            if (equipment.isArmor)
            {
                general.ArmorId = equipment.Id;
            }
            else
            {
                general.WeaponId = equipment.Id;
            }
            if (equipment.CityId != 0)
            {
                GameTaskLogic.CloseTaskByEquipment(GameData.GetGamePlay(), equipment);
            }
        }

        /// <summary>
        /// Now and then a special item nobody holds turns up in a random city: it is placed there,
        /// a task to find it runs for MYSTICAL_EQUIPMENT_MONTHS, and the rumour is reported.
        /// </summary>
        public static void GenerateMysticalEquipmentEvent(GamePlay play, List<GameEvent> events)
        {
            if (!GameMath.Percentage(MYSTICAL_EQUIPMENT_RATE))
            {
                return;
            }
            var generals = GameData.GetActiveGenerals();
            var candidates = GameData.GetAllEquipments(EquipmentType.All).Where(e => IsSpecial(e) && e.CityId == 0
                && !generals.Any(g => g.WeaponId == e.Id || g.ArmorId == e.Id)
                && !play.Tasks.Any(t => t.RelatedEquipmentId == e.Id)).ToArray();
            var cities = GameData.GetAllCities();
            if (candidates.Length == 0 || cities.Length == 0)
            {
                return;
            }
            var equipment = GameMath.RandomItem(candidates);
            var city = GameMath.RandomItem(cities);
            equipment.CityId = city.Id;
            var description = string.Format("传闻{0}{1}出现在{2}附近,得之者可纵横天下!",
                GameUI.Warning(equipment.Type.GetDescription()), GameUI.Success(equipment.Name), GameUI.Warning(city.Name));
            play.Tasks.Add(new GameTask(string.Format("寻找{0}!", GameUI.Success(equipment.Name)), TaskType.PurchaseEquipment, play.CurrentYearMonth)
            {
                EndTime = play.CurrentYearMonth + MYSTICAL_EQUIPMENT_MONTHS,
                RelatedCityId = city.Id,
                RelatedEquipmentId = equipment.Id,
                Reward = TaskReward.GainEquipment,
                StartComment = description,
                SuccessComment = string.Format("{0}终于到手了!", GameUI.Success(equipment.Name)),
                FailComment = string.Format("{0}已不知所踪!", GameUI.Success(equipment.Name))
            });
            events.Add(new GameEvent(GameEventType.MysticalEquipment, "传说装备")
            {
                RelatedCities = new[] { city },
                Description = description
            });
        }
    }
}
