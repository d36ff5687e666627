/*
 * Reads data rows into scenario and order records by fixed field position, and holds a battle map
 * whose terrain is one character per cell. Each constructor indexes the string array directly, so
 * a short row or an unparseable number throws. BattleField turns a point into an offset in the
 * Terrain string.
 */
using System;
using Ez.Data;
using Game.Core;
using Game.Data;
using Object = UnityEngine.Object;

namespace Game.Data
{
    public class GameScenario : Element
    {
        //data sample:[1, ^主公^公元184年^, ^secnairo:full_short_desc. ^, 184, true ]
        public GameScenario(string[] data)
        {
            Id = short.Parse(data[0]);
            Name = data[1];
            LongName = data[2];
            StartYear = short.Parse(data[3]);
            Available = bool.Parse(data[4]);
        }

        public string LongName { get; set; }
        public short StartYear { get; set; }
        public bool Available { get; set; }
    }

    /// <summary>
    /// 豪杰谱, 功能列表，显示在玩家功能列表界面
    /// </summary>
    public class GameOrder : Element
    {
        // Order ids, as in the Order data file.
        public const short COMMAND_FARM = 11;
        public const short COMMAND_COMMERCE = 12;
        public const short COMMAND_ANTIDISASTER = 13;
        public const short COMMAND_POPULATION = 14;
        public const short COMMAND_RELIEF = 15;
        public const short COMMAND_SEARCH = 16;
        public const short COMMAND_ATTORNEY = 17;
        public const short COMMAND_ATTACK = 21;
        public const short COMMAND_ADDRECRUIT = 22;
        public const short COMMAND_SCOUT = 23;
        public const short COMMAND_TRANSFER = 24;
        public const short COMMAND_SEND = 25;
        public const short COMMAND_APPOINT = 31;
        public const short COMMAND_REWARDMONEY = 32;
        public const short COMMAND_REWARDTREASURE = 33;
        public const short COMMAND_STUDY = 34;
        public const short COMMAND_CURE = 35;
        public const short COMMAND_EXCHANGE_EQUIPMENT = 36;
        public const short COMMAND_HISTORY = 37;
        public const short COMMAND_ALLY = 41;
        public const short COMMAND_COLLECT = 42;
        public const short COMMAND_STEALTH = 43;
        public const short COMMAND_SELLFOOD = 51;
        public const short COMMAND_BUYFOOD = 52;
        public const short COMMAND_SELLTREASURE = 53;
        public const short COMMAND_PURCHASE_WEAPON = 54;
        public const short COMMAND_PURCHASE_SWORD = 55;
        public const short COMMAND_PURCHASE_SPEAR = 56;
        public const short COMMAND_PURCHASE_ARMOR = 57;
        public const short COMMAND_ADVENTURE = 61;

        public GameOrder(string[] data)
        {
            Id = short.Parse(data[0]);
            ParentID = short.Parse(data[1]);
            Name = data[2];
            NeedCommand = short.Parse(data[3]);
            CommandSteps = GameData.GetIdsByData(data[4]);
            // A leading caret means ascending order and is stripped from the property name. Any
            // other value sorts descending, so "^X" and "X" name the same property.
            if (data[5].StartsWith("^"))
            {
                //依前面列出的指挥数由低至高由上而下排序
                MajorProperty = data[5].Substring(1);
                MajorPropertyDesc = false;
            }
            else
            {
                //依前面列出的能力值由高至低由上而下排序
                MajorPropertyDesc = true;
                MajorProperty = data[5];
            }
        }

        public short ParentID { get; set; }
        public short NeedCommand { get; set; }
        public short[] CommandSteps { get; set; }
        public string MajorProperty { get; set; }
        public bool MajorPropertyDesc { get; set; }
    }

    public class BattleField
    {
        public const int WIDTH = 32;
        public const int HEIGHT = 20;

        public BattleField()
        {
        }
        public short Id { get; set; }
        public string Terrain { get; set; }

        public Point CastleLocation { get; set; }

        public TerrainType GetTerrainByPoint(Point pos)
        {
            // Cells are stored row by row, WIDTH characters per row. Point (3, 2) reads character
            // 2*32+3 = 67, and that char's code is cast straight to TerrainType.
            return (TerrainType)Terrain[pos.Y * BattleField.WIDTH + pos.X];
        }
    }
}
