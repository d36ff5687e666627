/*
 * An equipment row: [id, ^name^, type, gain methods, property, weight, player price, city id, ^extra^].
 * Property is the attack of a weapon or the defence of an armor; Extra holds ';'-separated
 * letter-number tokens (e.g. D5;H10) that EquipmentLogic reads. CityId is where it lies for
 * sale or to be found, 0 when held or gone. Nothing stands for an empty hand.
 */
using System;
using Ez.Data;

namespace Game.Data
{
    [Serializable]
    public class Equipment : Element
    {
        public static readonly Equipment Nothing = new Equipment(new[] { "0", "无", "0", "0", "0", "0", "0", "0", "" });

        public Equipment(string[] data)
        {
            Id = short.Parse(data[0]);
            Name = data[1];
            Type = (EquipmentType)int.Parse(data[2]);
            GainMethod = (EquipmentGainMethod)int.Parse(data[3]);
            Property = int.Parse(data[4]);
            Weight = int.Parse(data[5]);
            PlayerPrice = int.Parse(data[6]);
            CityId = short.Parse(data[7]);
            Extra = data[8];
        }

        public EquipmentType Type { get; set; }
        public EquipmentGainMethod GainMethod { get; set; }
        public int Property { get; set; }
        public int Weight { get; set; }
        public int PlayerPrice { get; set; }
        public short CityId { get; set; }
        public string Extra { get; set; }

        public bool isArmor { get { return Type == EquipmentType.Armor; } }
    }
}
