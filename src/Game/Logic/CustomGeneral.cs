/*
 * Editable data for a custom general whose four stats are rolled at construction from its sex,
 * portrait id and name. The public constructor starts with an empty name, a man and a default
 * portrait. Shuffle rerolls by building a new instance from the current name, sex and portrait,
 * and leaves this instance unchanged.
 */
using System;
using Game.Data;

//可编辑武将数据

namespace Game.Logic
{
    public class CustomGeneral
    {
        public CustomGeneral()
        {
            Name = string.Empty;
            Sex = GeneralSex.Man;
            AvatarId = 1100;
            
            ShuffleProperties();
        }

        private CustomGeneral(string name, GeneralSex sex, int avatarId)
        {
            Name = name;
            Sex = sex;
            AvatarId = avatarId;

            ShuffleProperties();
        }

        public string Name { get; set; }
        public GeneralSex Sex { get; set; }
        public int AvatarId { get; set; }
        public int Stamina { get; set; }
        public int Force { get; set; }
        public int Intelligence { get; set; }
        public int Morality { get; set; }

        /// <summary>
        /// add starts at the caller's value (0 by default) and is adjusted before any roll. It
        /// gains 5 for a woman, 10 for either of two portrait ids and 50 when Name contains one
        /// substring, and loses 100 when Name contains another. Both substring checks can apply at
        /// once.
        /// </summary>
        private void ShuffleProperties(int add = 0)
        {
            var min = 1;
            var max = GameDifficulty.CustomGeneralPropertyLimit; //最大值根据难度调节

            if (Sex == GeneralSex.Woman)
                add += 5; //女性额外加点
            if (AvatarId == 1103 || AvatarId == 1207)
                add += 10; //推武增点
            if (Name.IndexOf("艾弗森") > -1)
                add += 50; //忽悠

            //负面?
            if (Name.IndexOf("蘑菇") > -1)
                add -= 100;

            // Each stat is a base roll between min and max plus a second roll between 0 and add,
            // clamped back into that range. A bonus therefore makes high values more likely
            // without ever passing the difficulty cap.
            Stamina = GameMath.Clamp(GameMath.Rand(min, max) + GameMath.Rand(0, add), min, max);
            Force = GameMath.Clamp(GameMath.Rand(min, max) + GameMath.Rand(0, add), min, max);
            Intelligence = GameMath.Clamp(GameMath.Rand(min, max) + GameMath.Rand(0, add), min, max);
            Morality = GameMath.Clamp(GameMath.Rand(min, max) + GameMath.Rand(0, add), min, max);

            //让无用属性出现
            if (AvatarId == 1227) //月英
                Force = 1;
        }

        //玄学属性
        public CustomGeneral Shuffle()
        {
            return new CustomGeneral(Name, Sex, AvatarId);
        }
    }
}
