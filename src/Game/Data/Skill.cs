/*
 * A skill row: [id, ^name^, type flags, grade, score, ^condition^, ^adapted ids^, valid, ^description^].
 * Grade 1 is normal, 2 advanced, 3 super and 4 special. A skill adapts to its own id and to
 * the ids it lists, so a higher skill carries the effects of the lower ones it names.
 * Condition holds ';'-separated tokens (L level, EX experience, SK/SS career counts, R range).
 */
using System;
using System.Linq;
using Ez.Data;

namespace Game.Data
{
    [Serializable]
    public class Skill : Element
    {
        public Skill(string[] data)
        {
            Id = short.Parse(data[0]);
            Name = data[1];
            Type = (SkillType)int.Parse(data[2]);
            Grade = int.Parse(data[3]);
            Score = int.Parse(data[4]);
            Condition = data[5];
            AdaptIds = GameData.GetIdsByData(data[6]);
            IsValid = bool.Parse(data[7]);
            Description = data[8];
        }

        public SkillType Type { get; set; }
        public int Grade { get; set; }
        public int Score { get; set; }
        public string Condition { get; set; }
        public short[] AdaptIds { get; set; }
        public bool IsValid { get; set; }
        public string Description { get; set; }

        public bool IsNormal { get { return Grade == 1; } }
        public bool IsAdvanced { get { return Grade == 2; } }
        public bool IsSuper { get { return Grade == 3; } }
        public bool IsSpecial { get { return Grade == 4; } }

        public bool Adapt(short id)
        {
            return Id == id || AdaptIds.Contains(id);
        }
    }
}
