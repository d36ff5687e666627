/*
 * Computes the game's rule results as static functions: city income, disaster and riot odds,
 * development and search yields, recruitment limits, battle action points and stratagem odds, duel
 * and fight damage, general growth and loyalty, alliances and new kingdoms. Most formulas read a
 * general's or city's stats, convert them through the threshold tables below, add a GameMath roll,
 * scale by GameDifficulty, and then let a SkillLogic hook adjust the number last. The tables are
 * read-only; writes go to the city, general or kingdom passed in, or to the save data. Fight and
 * duel damage share the attack and amount factors, levelling calls the per-level force gain, and
 * founding a kingdom allocates a flag.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Game.Data;
using Game.Logic;
using UnityEngine;

namespace Game.Core
{
    /// <summary>
    /// Every field and method here is static, so each result depends only on the arguments, the
    /// tables, GameData, GameDifficulty and the random rolls.
    /// </summary>
    public class CoreMethod
    {
        //const 
        const int DIFFICULTY_FIX = 10;
        /// <summary>
        /// Two-row table for GameMath.Lookup: the target's loyalty bounds 30/50/70/100 pair with
        /// befriend points 50/30/10/0. Loyal generals give fewer points, and a lookup of 0 makes
        /// Befriend fail outright.
        /// </summary>
        static readonly int[][] _loyalFixTable =
        {
            new[]{30,50,70,100}
            ,new[]{50,30,10,0}
        };
        /// <summary>
        /// Caster intelligence bounds pair with a multiplier in tenths, from 8 (×0.8) up to 20
        /// (×2.0). Battle_StrategySuccessRateIntelligenceFix divides the lookup by 10 before use.
        /// </summary>
        static readonly int[][] _intelligenceTable =
        {
            new[]{30,50,70,80,85,89,93,98,99,100}
            ,new[]{8,9,10,11,12,13,14,16,18,20}
        };
        /// <summary>
        /// Base costs of battle stratagems, indexed by (byte)strategy - 1, so the first enum value
        /// used with it must be 1. Battle_GetStrategyCost lets skills change the value afterwards.
        /// </summary>
        static readonly int[] _strategyCosts =
         {
            6,5,6,6,7,8,8,8,10,10,10,10,12,10,12,10
         };
        /// <summary>
        /// One row of the search matrix. It covers an inclusive morality range and an inclusive
        /// intelligence range, and Rates holds the thresholds that City_Search compares a random
        /// roll against, position by position.
        /// </summary>
        class SearchData
        {
            public int MinMorality { get; set; }
            public int MaxMorality { get; set; }
            public int MinIntelligence { get; set; }
            public int MaxIntelligence { get; set; }
            /// <summary>
            /// Position i is picked when the roll is below Rates[i] and every earlier threshold
            /// failed. A 0 therefore disables that outcome, and the final 1 catches every remaining
            /// roll as index 7, which yields no resource.
            /// </summary>
            public double[] Rates { get; set; }
        }
        /// <summary>
        /// Nine rows made of three morality bands times three intelligence bands (0-40, 41-80,
        /// 81-999). Example: morality 50 and intelligence 90 select the row
        /// {0,0,0.125,0.375,0,0.75,0,1}. A roll of 0.2 gives index 3 (treasure or gold), 0.5 gives
        /// index 5 (a general with a fee) and 0.8 gives index 7 (nothing).
        /// </summary>
        static readonly SearchData[] _searchMatrix =
        {
            new SearchData{MinMorality =0,MaxMorality = 40,MinIntelligence = 0,MaxIntelligence = 40,Rates = new []{0.25,0,0,0,0,0,0,1}}
            ,new SearchData{MinMorality =0,MaxMorality = 40,MinIntelligence = 41,MaxIntelligence = 80,Rates = new []{0.25,0.5,0,0,0,0,0,1}}
            ,new SearchData{MinMorality =0,MaxMorality = 40,MinIntelligence = 81,MaxIntelligence = 999,Rates = new []{0,0.125,0.375,0.75,0,0,0,1}}
            ,new SearchData{MinMorality =41,MaxMorality = 80,MinIntelligence = 0,MaxIntelligence = 40,Rates = new []{0.25,0.375,0,0,0,0.625,0,1}}
            ,new SearchData{MinMorality =41,MaxMorality = 80,MinIntelligence = 41,MaxIntelligence = 80,Rates = new []{0,0.25,0,0,0,0.625,0,1}}
            ,new SearchData{MinMorality =41,MaxMorality = 80,MinIntelligence = 81,MaxIntelligence = 999,Rates = new []{0,0,0.125,0.375,0,0.75,0,1}}
            ,new SearchData{MinMorality =81,MaxMorality = 999,MinIntelligence = 0,MaxIntelligence = 40,Rates = new []{0.375,0,0,0,0.5,0.75,0,1}}
            ,new SearchData{MinMorality =81,MaxMorality = 999,MinIntelligence = 41,MaxIntelligence = 80,Rates = new []{0,0,0.25,0,0.5,0.875,0,1}}
            ,new SearchData{MinMorality =81,MaxMorality = 999,MinIntelligence = 81,MaxIntelligence = 999,Rates = new []{0,0,0.25,0.5,0.875,0,0,1}}
        };

        /// <summary>
        /// Five formations, each with eleven grid points, selected by (int)format - 1.
        /// Fight_GetFormatPoints mirrors them for the AI side.
        /// </summary>
        static readonly Point[][] _formatPoints = new[]
        {
            new []{new Point(2,4),new Point(3,0),new Point(3,1),new Point(3,2),new Point(4,3),new Point(4,4),new Point(4,5),new Point(5,6),new Point(5,7),new Point(4,8),new Point(6,8)}
            ,new []{new Point(2,4),new Point(3,3),new Point(3,5),new Point(5,3),new Point(5,5),new Point(4,2),new Point(4,6),new Point(5,1),new Point(5,7),new Point(6,0),new Point(6,8)}
            ,new []{new Point(2,4),new Point(3,1),new Point(3,3),new Point(3,5),new Point(3,7),new Point(4,2),new Point(4,4),new Point(4,6),new Point(5,3),new Point(5,5),new Point(6,4)}
            ,new []{new Point(2,4),new Point(3,3),new Point(3,5),new Point(4,2),new Point(4,4),new Point(4,6),new Point(5,3),new Point(5,5),new Point(6,2),new Point(6,4),new Point(6,6)}
            ,new []{new Point(2,4),new Point(3,3),new Point(3,5),new Point(6,1),new Point(6,7),new Point(7,1),new Point(7,7),new Point(7,0),new Point(7,8),new Point(8,1),new Point(8,7)}
        };

        /// <summary>
        /// Rows hold levels 1-12. Each row has nine columns: three force tiers with three unit
        /// types each. The column is forceFixIndex * 3 + (int)type - 2. Higher rows shift counts
        /// toward the earlier columns of each tier.
        /// </summary>
        static readonly int[][] _unitTypeAmount =
        {
            new []{0,2,8,1,1,8,2,2,6}
            ,new []{0,3,7,1,2,7,2,3,5}
            ,new []{0,4,6,1,3,6,2,4,4}
            ,new []{1,4,5,2,3,5,3,3,4}
            ,new []{2,3,5,3,3,4,4,3,3}
            ,new []{2,4,4,3,4,3,5,3,2}
            ,new []{3,4,3,4,3,3,5,4,1}
            ,new []{4,3,3,4,4,2,5,5,0}
            ,new []{4,4,2,5,4,1,6,4,0}
            ,new []{4,5,1,5,5,0,7,3,0}
            ,new []{4,6,0,6,4,0,8,2,0}
            ,new []{5,5,0,7,3,0,8,2,0}
        };
        /// <summary>
        /// Force bounds map to the attack base factor (45-100) used by duel and fight damage. The
        /// 255 bound catches any force above 140.
        /// </summary>
        static readonly int[][] _forceFactors =
        {
            new[]{64,79,86,91,96,100,105,110,120,130,140,255}
            ,new[]{45,50,55,60,65,70,75,80,85,90,95,100}
        };
        /// <summary>
        /// Stamina or unit amount bounds map to a percentage factor (20-90), so worn-down generals
        /// and depleted units deal less damage.
        /// </summary>
        static readonly int[][] _amountFactors =
        {
            new[]{14,34,45,59,69,79,89,95,99,100,255}
            ,new[]{20,40,50,60,65,70,75,80,85,90,90}
        };
        /// <summary>
        /// Intelligence bounds map to fight strategy points 1-12. Fight_GetStrategyPoint adds more
        /// points above intelligence 99.
        /// </summary>
        static readonly int[][] _strategyPoint =
        {
             new[]{15,23,30,38,46,53,61,69,76,84,92,99}
            ,new[]{1,2,3,4,5,6,7,8,9,10,11,12}
        };
        /// <summary>
        /// Bounds on Experience / 100 map to levels 1-12. The 9999 bound caps the level at 12.
        /// </summary>
        static readonly int[][] _levelExperience =
        {
            new[]{19,39,69,99,149,199,299,399,549,699,899,9999}
            ,new[]{1,2,3,4,5,6,7,8,9,10,11,12}
        };
        /// <summary>
        /// Force bounds map to the force gained on each level-up. Weaker generals gain more: 5 at
        /// the lowest bound, down to 1 above 79.
        /// </summary>
        static readonly int[][] _levelAddForce = 
        {
            new[]{49,59,69,79,89,999}
            ,new[]{5,4,3,2,1,1}
        };

        /// <summary>
        /// Each entry is {minimum city count, maximum city count, command count}. The ranges run
        /// contiguously from 1 to 99 without overlap, so Kingdom_GetCommandCount finds at most one
        /// match.
        /// </summary>
        static readonly List<short[]> _commandRule = new List<short[]>
        {
          new short[]{1,3,3},
          new short[]{4,4,4},
          new short[]{5,5,5},
          new short[]{6,8,7},
          new short[]{9,12,8},
          new short[]{13,16,9},
          new short[]{17,19,10},
          new short[]{20,23,11},
          new short[]{24,27,12},
          new short[]{28,32,13},
          new short[]{33,37,14},
          new short[]{38,43,15},
          new short[]{44,99,16},
        };

        #region common

        #endregion

        #region event

        #region generate resource

        /// <summary>
        /// Gold per collection = rule multiplier × 0.375 × Population/100 × (1 + Commerce/fix),
        /// where fix = 250 - morality/2. Example: leader morality 80 gives fix 210. With rule 85
        /// (×1.6), population 20000 and commerce 420: 1.6 × 0.375 × 200 × 3 = 360 gold.
        /// </summary>
        internal static int Event_GainGold(City city)
        {
            // Cities with KingdomId 0 earn nothing once the difficulty is above the general level;
            // below it they use the normal formula.
            if (city.KingdomId == 0 && GameDifficulty.HigherThanGeneral)
                return 0;
            var leader = city.GetLeader();
            int morality = leader != null ? leader.Morality : 0;
            // morality/2 is integer division. Higher morality lowers the divisor, so the same
            // commerce counts for more, and a city with no leader uses 250.
            double fix = 250 - morality / 2;
            double ruleParameter = _getRuleParameter(city.Rule);
            float factor = 0.375f;
            double result = ruleParameter * factor * city.Population / 100d * (1 + city.Commerce / fix);
            return (int)result;
        }

        /// <summary>
        /// Same shape as Event_GainGold, but with factor 0.5 and Farm in place of Commerce. The
        /// example there gives 1.6 × 0.5 × 200 × 3 = 480 food.
        /// </summary>
        internal static int Event_GainFood(City city)
        {
            if (city.KingdomId == 0 && GameDifficulty.HigherThanGeneral)
                return 0;
            var leader = city.GetLeader();
            int morality = leader != null ? leader.Morality : 0;
            double fix = 250 - morality / 2;
            double ruleParameter = _getRuleParameter(city.Rule);
            float factor = 0.500f;
            double result = ruleParameter * factor * city.Population / 100d * (1 + city.Farm / fix);
            return (int)result;
        }
        /// <summary>
        /// Converts city rule into an income multiplier in steps: below 51 gives 1, 51-70 gives
        /// 1.2, 71-80 gives 1.4, 81-90 gives 1.6, 91-99 gives 1.8, and 100 or more gives 2.
        /// </summary>
        static double _getRuleParameter(int rule)
        {
            double parameter = 1;
            if (rule >= 100)
                parameter = 2;
            else if (rule >= 91)
                parameter = 1.8;
            else if (rule >= 81)
                parameter = 1.6;
            else if (rule >= 71)
                parameter = 1.4;
            else if (rule >= 51)
                parameter = 1.2;
            return parameter;
        }
        #endregion

        #region disaster

        /// <summary>
        /// A fixed-chance roll that ignores the city. Per-city protection only affects how much is
        /// lost, through Event_DisasterLossRate.
        /// </summary>
        internal static bool Event_OccurDisaster()
        {
            return GameMath.Percentage(0.006f);
        }

        /// <summary>
        /// Loss fraction = max(0, 100 - AntiDisaster - Rule/10 - morality/10 - roll 0..20) / 200.
        /// Example: AntiDisaster 40, rule 60, morality 50 and roll 10 give 39 / 200 = 0.195. A city
        /// with all zeros and roll 0 loses 0.5.
        /// </summary>
        internal static float Event_DisasterLossRate(City city)
        {
            var leader = city.GetLeader();
            int morality = leader != null ? leader.Morality : 0;
            return Math.Max(0, 100 - city.AntiDisaster - city.Rule / 10f - morality / 10 - GameMath.Rand(0, 20)) / 2 / 100;
        }
        #endregion

        #region riot

        /// <summary>
        /// A city with no leader counts as morality 99, which passes the morality check, so it
        /// never riots. Riots also need rule below 50.
        /// </summary>
        internal static bool Event_OccurRiot(City city)
        {
            var leader = city.GetLeader();
            int morality = (leader != null ? leader.Morality : 99);
            if (city.Rule >= 50 || morality >= 80)
                return false;
            // The chance out of 100 is (60 - rule - morality/10 - roll 0..9) / 2, using integer
            // division. Example: rule 20, morality 30 and roll 4 give (60 - 20 - 3 - 4) / 2 = 16.
            return GameMath.Rate((60 - city.Rule - morality / 10 - GameMath.Rand(0, 9)) / 2, 100);
        }

        /// <summary>
        /// Riots always cost the same fraction, independent of city or leader.
        /// </summary>
        internal static double Event_RiotLossRate()
        {
            return 0.1f;
        }
        #endregion

        #region
        /// <summary>
        /// The chance passed to GameMath.Percentage grows with the kingdom's ambition and with
        /// rate.
        /// </summary>
        internal static bool AI_Kingdom_Possible(Kingdom source, float rate = 1)
        {
            return GameMath.Percentage(source.Ambitious * rate / 150f);
        }
        internal static float AI_Kingdom_AdjustRate(Kingdom source, float rate = 1)
        {
            // Returns a factor below 1 that shrinks more for less ambitious kingdoms. Example:
            // ambition 70 and rate 1 roll between 30 and 90, giving roughly 0.9 down to 0.7.
            return 1 - GameMath.Rand(100 - source.Ambitious, 160 - source.Ambitious) / (rate * 300f);
        }
        internal static float AI_Kingdom_ReduceRate(Kingdom source, float rate = 1)
        {
            // Example: ambition 70 rolls between 35 and 70, so with rate 1 the factor lands
            // roughly between 0.93 and 0.86.
            return 1 - GameMath.Rand(source.Ambitious / 2, source.Ambitious) / (rate * 500f);
        }
        #endregion
        #endregion

        #region battle

        #region clan

        internal static int Battle_MonthlyArmyFood(int army)
        {
            // Thirty days of Battle_DailyArmyFood.
            return Battle_DailyArmyFood(army) * 30;
        }
        internal static int Battle_DailyArmyFood(int army)
        {
            // The integer division drops partial thousands: 999 soldiers eat 0 per day and 2500
            // soldiers eat 8.
            return GameMath.Clamp(army / 1000 * 4, 0, 99999);
        }
        #endregion

        #region action

        /// <summary>
        /// Picks a band by the corps' active army and adds the corps' ActionPoint value to the
        /// band's base, capped by the band's maximum. Larger armies get both a higher base and a
        /// higher cap.
        /// </summary>
        internal static short Battle_ActionPoint(BattleCorps corps)
        {
            // This starting value is always overwritten by one of the bands below.
            int point = 10;
            int army = corps.TotalActiveArmy;
            short tactic = corps.ActionPoint;
            if (army <= 1000)
                point = Math.Min(tactic + 10, 20);
            else if (army <= 2000)
                point = Math.Min(tactic + 16, 26);
            else if (army <= 3000)
                point = Math.Min(tactic + 20, 32);
            else if (army <= 4000)
                point = Math.Min(tactic + 24, 36);
            else if (army <= 5000)
                point = Math.Min(tactic + 28, 42);
            else if (army <= 6000)
                point = Math.Min(tactic + 32, 46);
            else if (army <= 7000)
                point = Math.Min(tactic + 35, 51);
            else if (army <= 10000)
                point = Math.Min(tactic + 37, 53);
            else if (army <= 12000)
                point = Math.Min(tactic + 42, 55);
            else
                point = Math.Min(tactic + 48, 57);
            // AI corps get an extra 12.5% per difficulty step, truncated. Example: army 4500 and
            // ActionPoint 10 give min(38, 42) = 38. With RateSmallToBig 2 that becomes 38 + 9 =
            // 47.
            if (corps.IsAI)
                point += (int)(point * 0.125f * GameDifficulty.RateSmallToBig);
            return (short)point;
        }

        /// <summary>
        /// Each terrain defines three move costs, one per army type. Terrains without their own
        /// case cost 6 for every type.
        /// </summary>
        internal static int Battle_MoveActionPoint(ArmyType armyType, int army, TerrainType terrain)
        {
            int[] cfg = new int[] { 6, 6, 6 };
            switch (terrain)
            {
                case TerrainType.Plain:
                    cfg = new int[] { 2, 3, 3 };
                    break;
                case TerrainType.Forest:
                    cfg = new int[] { 3, 5, 5 };
                    break;
                case TerrainType.Mounain:
                    cfg = new int[] { 5, 3, 6 };
                    break;
                case TerrainType.River:
                    cfg = new int[] { 6, 6, 3 };
                    break;
            }
            // The army type enum is read as 1-based, so its values must be 1, 2 or 3, or the index
            // leaves the array.
            int result = cfg[(int)armyType - 1];
            // With Clamp(value, min, max) this returns result - 1 whenever that is at least 1,
            // which holds for every configured cost. Armies of 300 or fewer therefore move one
            // point cheaper: the first type on plain pays 1 instead of 2.
            if (army <= 300)
                result = GameMath.Clamp(1, result - 1, 99999);
            return result;
        }

        #endregion

        #region retreat

        /// <summary>
        /// Tries three retreat targets in order and returns null when all three fail.
        /// </summary>
        internal static City Battle_GetBestRetreatCity(City battleCity)
        {
            // First choice is a connected city of the same kingdom with the lowest ForceScore.
            var city = battleCity.GetConnectedCities().Where(c => c.KingdomId == battleCity.KingdomId).OrderBy(c => c.ForceScore).FirstOrDefault();
            if (city == null)
            {
                // Otherwise, a connected neutral city with the lowest EnemyForceScore.
                city = battleCity.GetConnectedCities().Where(c => c.KingdomId == 0).OrderBy(c => c.EnemyForceScore).FirstOrDefault();
            }
            if (city == null)
            {
                // As a last resort, any other city of the kingdom, even one not connected to the
                // battle city.
                city = battleCity.GetKingdom().GetCities().Where(c => c.Id != battleCity.Id).FirstOrDefault();
            }
            return city;
        }
        #endregion

        #region strategy

        /// <summary>
        /// Returns a success chance out of 100. Only a level advantage helps: levelDiffFix is 0
        /// when the target's level is equal or higher.
        /// </summary>
        public static int Battle_StrategySuccessRate(BattleArmy caster, BattleArmy target, BattleStrategy strategy)
        {
            int levelDiffFix = GameMath.Clamp(caster.General.Level - target.General.Level, 0, 99999);
            if (strategy == BattleStrategy.Ambush)
            {
                return 100;
            }
            else if (strategy == BattleStrategy.Befriend)
            {
                // When loyalty maps to 0 points, or the caster's kingdom is a target kingdom,
                // befriending cannot succeed.
                int loyalPoint = GameMath.Lookup(_loyalFixTable, target.General.Loyal);
                if (loyalPoint == 0 || caster.Corps.Kingdom.IsTarget())
                    return 0;
                // Example: level lead 2, morality 80 and intelligence 90, with a lookup of 30
                // points, give 4 + 17 + 30 = 51. A relationship of 2 scales this by 12/10 to 61.
                // The result is then clamped to 0..99.
                int fitnessPoint = levelDiffFix * 2 + (caster.General.Morality + caster.General.Intelligence) / 10 + loyalPoint;
                float relationship = target.General.Data.GetRelationshipWithKingdom(caster.Corps.Kingdom);
                fitnessPoint = (int)(fitnessPoint * (10 + relationship) / 10);
                return GameMath.Clamp(fitnessPoint, 0, 99);
            }
            else
            {
                // Distance 6 is neutral. Each two tiles closer adds 5 and each two tiles farther
                // subtracts 5: distance 4 gives +5 and distance 10 gives -10.
                float distFix = (Point.Distance(caster.Location, target.Location) / 2 - 3) * -5f;
                int intelligenceFix = Battle_StrategySuccessRateIntelligenceFix(caster.General.Intelligence, target.General.Intelligence);
                // Difficulties below the marshal level add (3 - RateSmallToBig) × 10. At step 2
                // that adds 10 points.
                float totalFix = distFix + intelligenceFix + levelDiffFix * 2 + ((GameDifficulty.LowerThanMarshal ? (3 - GameDifficulty.RateSmallToBig) * DIFFICULTY_FIX : 0));
                // The 1..99 clamp comes before the skill hook, so skills can push the final rate
                // outside that range.
                int result = GameMath.Clamp(GameMath.Int(totalFix), 1, 99);
                SkillLogic.ApplyBattleStrategySuccessRate(caster, target, strategy, ref result);
                Debug.Log(caster.General.Data.Name + "释放" + strategy.GetDescription() + "成功率=" + result);
                return result;
            }
        }

        /// <summary>
        /// Returns (caster - target intelligence) × table multiplier × difficulty multiplier, where
        /// the difficulty multiplier is 5 - RateSmallToBig with a floor of 1. Example: intelligence
        /// 90 vs 70 with a lookup of 14 at step 2 gives 20 × 1.4 × 3 = 84. A smarter target makes
        /// the result negative.
        /// </summary>
        public static int Battle_StrategySuccessRateIntelligenceFix(int casterIntelligence, int targetIntelligence)
        {
            float fix = GameMath.Lookup(_intelligenceTable, casterIntelligence) / 10f;
            int difficultyFix = GameMath.Clamp(4 - (GameDifficulty.RateSmallToBig - 1), 1, 99999);
            return GameMath.Int((casterIntelligence - targetIntelligence) * fix * difficultyFix);
        }

        /// <summary>
        /// Builds the stratagem menu: every value from Fire to Raise, then pairs unlocked by
        /// intelligence and, for the top tiers, by level.
        /// </summary>
        public static BattleStrategy[] Battle_GetStrategiesByGeneral(GeneralWrapper generalWrap)
        {
            var strategyList = new List<BattleStrategy>();
            for (BattleStrategy s = BattleStrategy.Fire; s <= BattleStrategy.Trap; s++)
                strategyList.Add(s);
            if (generalWrap.Intelligence >= 30)
            {
                strategyList.Add(BattleStrategy.Hit);
                strategyList.Add(BattleStrategy.False);
            }
            if (generalWrap.Intelligence >= 70)
            {
                strategyList.Add(BattleStrategy.Water);
                strategyList.Add(BattleStrategy.FireArrow);
            }
            if (generalWrap.Intelligence >= 80)
            {
                strategyList.Add(BattleStrategy.TurnKill);
                strategyList.Add(BattleStrategy.Together);
            }
            if (generalWrap.Intelligence >= 85)
            {
                strategyList.Add(BattleStrategy.Befriend);
                strategyList.Add(BattleStrategy.Rock);
            }
            if (generalWrap.Intelligence >= 90 && generalWrap.Level >= 3)
            {
                strategyList.Add(BattleStrategy.Chain);
                strategyList.Add(BattleStrategy.Ambush);
            }
            if (generalWrap.Intelligence >= 95 && generalWrap.Level >= 5)
            {
                strategyList.Add(BattleStrategy.Flood);
                strategyList.Add(BattleStrategy.CrossBow);
            }
            // Flame and Voodoo exist only on difficulties below the general level, and even
            // there they need intelligence 97+ with level 7+, or 99+ with level 8+.
            if (GameDifficulty.LowerThanGeneral)
            {
                if (generalWrap.Intelligence >= 97 && generalWrap.Level >= 7)
                    strategyList.Add(BattleStrategy.Flame);
                if (generalWrap.Intelligence >= 99 && generalWrap.Level >= 8)
                    strategyList.Add(BattleStrategy.Voodoo);
            }
            // Skills may add stratagems that are already listed, and Distinct removes those
            // duplicates.
            SkillLogic.ApplyBattleStrategies(generalWrap, strategyList);
            return strategyList.Distinct().ToArray();
        }

        /// <summary>
        /// The table cost for the stratagem, then adjusted by the caster's skills.
        /// </summary>
        public static int Battle_GetStrategyCost(BattleArmy caster, BattleStrategy strategy)
        {
            int cost = _strategyCosts[(byte)strategy - 1];
            cost = SkillLogic.ApplyBattleStrategyCost(caster, cost);
            return cost;
        }

        public static int Battle_GetStrategyCastRange(BattleArmy caster)
        {
            var general = caster.General;
            // Player corps on easy difficulties may reach a range of their form's stat limit / 10:
            // 13, 14 or 15. AI corps and harder difficulties stop at 8.
            int limit = GameDifficulty.LowerThanGeneral && !caster.Corps.IsAI ? General_GetPropertyLimitByForm(general.Data.Form) / 10 : 8;
            // intelligence/10 - 1, kept between 6 and the limit. Example: intelligence 120 for a
            // player on easy difficulty gives 11, while intelligence 50 still gives 6.
            int result = GameMath.Clamp(general.Intelligence / 10 - 1, 6, limit);
            result = SkillLogic.ApplyBattleStrategyCastRange(caster, result);
            return result;
        }

        #endregion
        #region common

        /// <summary>
        /// A corps counts as short of food when it holds five days' worth or less for its active
        /// army.
        /// </summary>
        public static bool Battle_ShortOfFood(BattleCorps corps)
        {
            return corps.Food <= Battle_DailyArmyFood(corps.TotalActiveArmy) * 5;
        }
        #endregion

        #region battle end

        /// <summary>
        /// Damages the contested city after battle, but only above the pawn difficulty and only
        /// when the player is on exactly one side.
        /// </summary>
        public static void Battle_CityRuin(Battle battle)
        {
            // Player attacks lose 25 points per difficulty step, defended castle fights lose 10,
            // and other defences lose nothing.
            if (GameDifficulty.HigherThanPawn && battle.PlayerSide != BattleSide.Both)
            {
                float rate = 0;
                if (battle.PlayerSide == BattleSide.Attack)
                {
                    rate = 25;
                }
                else if (battle.CastleFight > 0)
                {
                    rate = 10;
                }
                // Example: at RateSmallToBig 3 an attack gives (100 - 50) / 100 = 0.5, which
                // halves farm, commerce, population, disaster protection and rule. A castle
                // defence gives 0.8.
                float result = (100f - (GameDifficulty.RateSmallToBig - 1) * rate) / 100;
                City city = battle.TargetCity;
                city.Farm = GameMath.Int(city.Farm * result);
                city.Commerce = GameMath.Int(city.Commerce * result);
                city.Population = GameMath.Int(city.Population * result);
                city.AntiDisaster = GameMath.Int(city.AntiDisaster * result);
                city.Rule = GameMath.Int(city.Rule * result);
            }
        }
        #endregion

        #region const

        /// <summary>
        /// The player is always capped at 10 generals per corps. The AI gains 2 per difficulty
        /// step, so RateSmallToBig 3 allows 14.
        /// </summary>
        public static int Battle_CorpsMaxGenerals(bool ai)
        {
            return ai ? 10 + (GameDifficulty.RateSmallToBig - 1) * 2 : 10;
        }
        #endregion

        #endregion

        #region city

        #region common

        /// <summary>
        /// The base fee is 10, 14 or 18 depending on intelligence, plus twice a Rand(0, 4) roll, so
        /// every fee is even.
        /// </summary>
        internal static int City_DevelopmentFee(General actor)
        {
            int value = 0;
            if (actor.Intelligence >= 81)
            {
                value = 18 + GameMath.Rand(0, 4) * 2;
            }
            else if (actor.Intelligence >= 51)
            {
                value = 14 + GameMath.Rand(0, 4) * 2;
            }
            else
            {
                value = 10 + GameMath.Rand(0, 4) * 2;
            }
            return value;
        }

        internal static int City_Farm(General actor, int fee)
        {
            // Integer steps run left to right. Example: fee 20 and morality 75 give 15, and a roll
            // of 13 gives 195 / 10 = 19 before skills apply.
            int value = fee * actor.Morality / 100 * GameMath.Rand(10, 17) / 10;
            value = SkillLogic.ApplyDevelopment(DevelopmentType.Farm, actor, value);
            return value;
        }

        internal static int City_Commercial(General actor, int fee)
        {
            int value = fee * actor.Morality / 100 * GameMath.Rand(10, 17) / 10;
            value = SkillLogic.ApplyDevelopment(DevelopmentType.Commerial, actor, value);
            return value;
        }

        internal static int City_AntiDisaster(General actor, int fee)
        {
            // Same as the farm formula but with a lower roll range of 6-10, so disaster protection
            // grows more slowly per fee.
            int value = fee * actor.Morality / 100 * GameMath.Rand(6, 10) / 10;
            value = SkillLogic.ApplyDevelopment(DevelopmentType.AntiDisaster, actor, value);
            return value;
        }

        internal static int City_AddPopulation(General actor, int fee)
        {
            // Halves the farm-style gain and multiplies it by 100, so population always grows in
            // hundreds. The farm example gives 19 / 2 × 100 = 900.
            int value = fee * actor.Morality / 100 * GameMath.Rand(10, 17) / 10 / 2 * 100;
            value = SkillLogic.ApplyDevelopment(DevelopmentType.Population, actor, value);
            return value;
        }
        #endregion

        #region search

        /// <summary>
        /// Rolls the operator's search outcome from the matching _searchMatrix row. Indexes 4 and 5
        /// try to find a general, indexes 0-3 give gold, food or treasure, and any other index
        /// returns Resource.Empty.
        /// </summary>
        internal static Resource City_Search(City city, General actor)
        {
            // Stays 7 (empty) when no row matches, for example when a stat is negative.
            int resultIndex = 7;
            foreach (var searchData in _searchMatrix)
            {
                if (actor.Morality >= searchData.MinMorality && actor.Morality <= searchData.MaxMorality
                    && actor.Intelligence >= searchData.MinIntelligence && actor.Intelligence <= searchData.MaxIntelligence)
                {
                    float roll = GameMath.Rand();
                    for (int i = 0; i < searchData.Rates.Length; i++)
                    {
                        if (roll < searchData.Rates[i])
                        {
                            resultIndex = i;
                            break;
                        }
                    }
                    break;
                }
            }
            // Index 4 gives a free general and index 5 a general who asks for a recruitment fee.
            if (resultIndex == 4 || resultIndex == 5)
            {
                GeneralResource generalResult = City_SearchGeneral(city, actor);
                if (generalResult == null)
                {
                    // When no general can be found, the search falls back to the gold (0) or food
                    // (1) outcome.
                    resultIndex = GameMath.Rand(0, 1);
                }
                else
                {
                    // The fee is the mean of force, intelligence and morality: 80/70/60 gives 70.
                    if (resultIndex == 5)
                        generalResult.RecruitmentFee = (generalResult.General.Force + generalResult.General.Intelligence + generalResult.General.Morality) / 3;
                    return generalResult;
                }
            }
            bool isAI = city.GetKingdom().IsAI();
            Resource result = Resource.Empty;
            switch (resultIndex)
            {
                case 0:
                    result = new CityResource() { Gold = GameMath.Rand(10, 30) };
                    break;
                case 1:
                    result = new CityResource() { Food = GameMath.Rand(20, 60) };
                    break;
                case 2:
                    result = new CityResource() { Gold = GameMath.Rand(30, 80) };
                    break;
                case 3:
                    // The chance out of 100 is 100 - morality/2, so lower morality finds treasure
                    // more often. AI kingdoms get exactly one treasure, players get 1-3, and a
                    // failed roll gives 40-80 gold.
                    if (GameMath.Rate(100 - actor.Morality / 2, 100))
                        result = new CityResource() { Treasure = isAI ? 1 : GameMath.Rand(1, 3) };
                    else
                        result = new CityResource() { Gold = GameMath.Rand(40, 80) };
                    break;
            }
            return result;
        }

        /// <summary>
        /// Finds a general the operator can meet in this city. If there is none, it looks in the
        /// connected cities, and it returns null when neither place has a candidate.
        /// </summary>
        static GeneralResource City_SearchGeneral(City city, General actor)
        {
            var kingdom = city.GetKingdom();
            bool isAI = kingdom.IsAI();
            var king = kingdom.GetKing();
            var generals = GameData.GetActiveGenerals();
            // Candidates are dismissed generals, or started generals whose start method allows
            // this searcher. Allowed are: no start method (own city only), persuasion tied to the
            // operator, joining tied to this kingdom, persuasion tied to the king for AI kingdoms,
            // or the Special method when a human player's operator is the king.
            var candidates = generals.Where(g => g.CityId == city.Id
                        && (g.Status == GeneralStatus.Dismissed
                            || g.Status == GeneralStatus.Started
                            && (g.StartMethod == default(GeneralStartMethod)
                                || g.StartMethod == GeneralStartMethod.Persuade && g.StartRelatedId == actor.Id
                                || g.StartMethod == GeneralStartMethod.Join && g.StartRelatedId == kingdom.Id
                                || isAI && g.StartMethod == GeneralStartMethod.Persuade && g.StartRelatedId == king.Id
                                || !isAI && g.StartMethod == GeneralStartMethod.Special && actor.IsKing)
                        )
                 );
            // The query is lazy, so Count and ToArray each re-run the filter over the active
            // generals.
            if (candidates.Count() == 0)
            {
                var connectedCityIds = city.GetConnectedCities().Select(c => c.Id).ToArray();
                // The neighbour search drops the default-start-method case, so those generals can
                // only be found in their own city.
                candidates = generals.Where(g => connectedCityIds.Contains(g.CityId)
                        && (g.Status == GeneralStatus.Dismissed
                            || g.Status == GeneralStatus.Started
                            && (g.StartMethod == GeneralStartMethod.Persuade && g.StartRelatedId == actor.Id
                                || g.StartMethod == GeneralStartMethod.Join && g.StartRelatedId == kingdom.Id
                                || isAI && g.StartMethod == GeneralStartMethod.Persuade && g.StartRelatedId == king.Id
                                || !isAI && g.StartMethod == GeneralStartMethod.Special && actor.IsKing)
                        )
                 );
            }
            if (candidates.Count() > 0)
            {
                // A uniform random pick by index over the final candidate list.
                return new GeneralResource() { General = candidates.ToArray()[GameMath.Rand(0, candidates.Count() - 1)] };
            }
            return null;
        }
        #endregion

        #region ruleup
        /// <summary>
        /// (food + gold) × morality / 2000 × a 10-16 roll / 10, in integers. Example: 100 food, 100
        /// gold and morality 80 give 8, and a roll of 12 gives 9 rule.
        /// </summary>
        internal static int City_AddRule(General leader, CityResource given)
        {
            return (given.Food + given.Gold) * leader.Morality / 2000 * GameMath.Rand(10, 16) / 10;
        }
        #endregion

        #region recruit
        /// <summary>
        /// Each soldier costs a fifth of a gold: 1000 soldiers cost 200.
        /// </summary>
        internal static int City_RecruitFee(int army)
        {
            return army / 5;
        }

        /// <summary>
        /// A gold value of 0 means spend the city's whole treasury.
        /// </summary>
        internal static int City_RecruitArmy(City city, int gold = 0)
        {
            var generals = city.GetGenerals();
            if (gold == 0)
                gold = city.Gold;
            // The result is the smaller of what the gold buys (rounded down to hundreds) and the
            // population not already under arms or in reserve. Example: 130 gold buys 600. With
            // population 5000, 3000 soldiers held by generals and reserve 1250 (counted as 1200),
            // 800 are free, so 600 can be recruited.
            int possibleArmy = GameMath.Min(gold * 5 / 100 * 100, city.Population - generals.Sum(g => g.Army) - city.Redif / 100 * 100);
            return GameMath.Clamp(possibleArmy, 0, 99999);
        }

        internal static int City_NeedArmy(City city)
        {
            var generals = city.GetGenerals();
            // Each general is meant to hold 1000 soldiers. Soldiers already held and the reserve
            // (rounded down to hundreds) are subtracted, and the result is not clamped, so it goes
            // negative when the city is over-manned.
            return generals.Length * 1000 - generals.Sum(g => g.Army) - city.Redif / 100 * 100;
        }
        #endregion
        #endregion

        #region duel

        /// <summary>
        /// (attack factor + stamina factor) / 10, minus equipment weight × 80 / force, plus a 20-30
        /// roll. Force below 70 counts as 70 in the weight term, so weak generals are not penalised
        /// beyond that.
        /// </summary>
        public static int Duel_GetActionPoint(DuelGeneral duelGeneral)
        {
            int totalWeight = duelGeneral.General.Data.GetWeapon().Weight + duelGeneral.General.Data.GetArmor().Weight;
            int forceBaseFactor = Army_AttackBaseFactor(duelGeneral.General);
            int amountBaseFactor = Army_AmountBaseFactor(duelGeneral.General);
            return (forceBaseFactor + amountBaseFactor) / 10 - totalWeight * 80 / GameMath.Clamp(duelGeneral.General.Force, 70, 99999) + GameMath.Rand(20, 30);
        }

        /// <summary>
        /// Rolls one duel blow and returns whether it hit. damage goes to the defender, and
        /// returnDamage goes back to the attacker only when a critical misses.
        /// </summary>
        public static bool Duel_GetDamage(DuelGeneral attacker, DuelGeneral defender, DuelCommand command, out int damage, out int returnDamage)
        {
            damage = 0; returnDamage = 0;
            int commandParam = 100;
            var attackerWrap = attacker.General;
            var defenderWrap = defender.General;
            int weaponInhibition = Duel_Weapon_Suppress(attackerWrap.Data.GetWeapon().Type, defenderWrap.Data.GetWeapon().Type);
            int attackerWeaponEDExtra = EquipmentLogic.GetExtraProperties(attackerWrap.Data.GetWeapon(), "D"), attackerWeaponEHExtra = EquipmentLogic.GetExtraProperties(attackerWrap.Data.GetWeapon(), "H");
            int defenderArmorEDExtra = EquipmentLogic.GetExtraProperties(defenderWrap.Data.GetArmor(), "D"), defenderArmorEHExtra = EquipmentLogic.GetExtraProperties(defenderWrap.Data.GetArmor(), "H");
            // The base hit chance is 100 for a normal attack, 70 for heavy and 30 for critical.
            if (command == DuelCommand.Heavy)
                commandParam = 70;
            else if (command == DuelCommand.Ctritical)
                commandParam = 30;
            // Each point of force advantage adds half a point times the difficulty fixer, which is
            // RateBigToSmall - 2 with a floor of 1. Weapon and armor H extras and weapon
            // suppression (±10) also shift the chance.
            int fixer = GameMath.Clamp(GameDifficulty.RateBigToSmall - 2, 1, 99999);
            commandParam = commandParam + (attackerWrap.Force - defenderWrap.Force) * fixer / 2 + attackerWeaponEHExtra - defenderArmorEHExtra + weaponInhibition * 10;
            if (attackerWrap.Data.Sex == GeneralSex.Woman)
                commandParam += 5;
            // The attacker's and then the defender's per-command rate objects adjust the chance
            // before the roll.
            commandParam = attacker.CommandDamageRate[command].CalAttackHitRate(commandParam);
            commandParam = defender.CommandDamageRate[command].CalDefenceHitRate(commandParam);
            bool isHit = GameMath.Rate(commandParam, 100);
            // A critical computes its damage even on a miss, because a miss still costs the
            // attacker.
            if (isHit || (command == DuelCommand.Ctritical))
            {
                int forceBaseFactor = Army_AttackBaseFactor(attackerWrap);
                int factor = Army_AmountBaseFactor(attackerWrap);
                // Example: force 90 with an attack factor of 85 gives 76, and a roll of 5 makes
                // 81. Adding weapon property 20 gives ap 101.
                int dp = forceBaseFactor * attackerWrap.Force / 100 + GameMath.Rand(1, attackerWrap.Force / 10);
                int ap = dp + attackerWrap.Data.GetWeapon().Property;
                // Only non-critical blows are scaled by the attacker's stamina factor. A critical
                // always uses full strength.
                if (command != DuelCommand.Ctritical)
                    ap = ap * factor / 100;
                int ad = (ap - defenderWrap.Data.GetArmor().Property) / 2 + GameMath.Rand(1, 5);
                // At least 2, so even a blow fully stopped by armor deals something. A normal
                // attack deals half of ad, heavy deals ad, and a critical deals double.
                if (ad < 2)
                    ad = 2;
                if (command == DuelCommand.Attack)
                    damage = ad / 2;
                if (command == DuelCommand.Heavy)
                    damage = ad;
                if (command == DuelCommand.Ctritical)
                {
                    damage = isHit ? ad * 2 : 0;
                    returnDamage = isHit ? 0 : ad;
                }
            }
            // A missed critical has damage 0, so the D extras, suppression, rate objects and skill
            // hook are all skipped, and its returnDamage stays unmodified.
            if (damage > 0)
            {
                //相克系统 - 兵种相克 - 理论
                damage = GameMath.Clamp(damage + attackerWeaponEDExtra - defenderArmorEDExtra, 0, 99999);
                // Weapon suppression changes damage by ±10%. Integer division means damage below
                // 10 is unchanged.
                damage = damage + damage * weaponInhibition / 10;
                damage = attacker.CommandDamageRate[command].CalAttackDamage(damage);
                damage = defender.CommandDamageRate[command].CalDefenceDamage(damage);
                SkillLogic.ApplyDuelDamage(attacker, defender, command, ref damage, ref returnDamage);
            }
            return isHit;
        }

        /// <summary>
        /// Rolls how a general reacts to persuasion in a duel. The weights are out of 1000 for
        /// leave, flee, capture and submit, chosen by the sender's intelligence + morality, the
        /// receiver's loyalty and the receiver's stamina. capturePercent reports the final submit
        /// weight as a fraction.
        /// </summary>
        public static FightUnitStatus Duel_Induce(DuelGeneral sender, DuelGeneral receiver, out float capturePercent)
        {
            // Branches left empty keep leave at 1000, so the receiver stays Active.
            int leaveR = 1000, fleeR = 0, captureR = 0, submitR = 0;
            int senderFitness = sender.General.Intelligence + sender.General.Morality;
            int receiverLoyal = receiver.General.Loyal;
            int receiverStamina = receiver.General.CurrentStamina;
            if (senderFitness >= 180)
            {
                if (receiverLoyal >= 80)
                {
                    if (receiverStamina >= 80)
                    { }
                    else if (receiverStamina >= 50)
                    { }
                    else//低体力
                    {
                        leaveR = 500; fleeR = 500;
                    }
                }
                else if (receiverLoyal >= 50)
                {
                    if (receiverStamina >= 80)
                    {
                        leaveR = 875; fleeR = 125;
                    }
                    else if (receiverStamina >= 50)
                    { }
                    else //低体力
                    {
                        leaveR = 500; fleeR = 250; captureR = 250;
                    }
                }
                else //低忠诚
                {
                    if (receiverStamina >= 80)
                    {
                        leaveR = 750; submitR = 250;
                    }
                    else if (receiverStamina >= 50)
                    {
                        leaveR = 250; captureR = 250; submitR = 500;
                    }
                    else //低体力
                    {
                        fleeR = 500; submitR = 500;
                    }
                }
            }
            else if (senderFitness >= 130)
            {
                if (receiverLoyal >= 80)
                {
                    if (receiverStamina >= 80)
                    { }
                    else if (receiverStamina >= 50)
                    {
                        leaveR = 750; fleeR = 250;
                    }
                    else
                    {
                        leaveR = 750; fleeR = 250;
                    }
                }
                else if (receiverLoyal >= 50)
                {
                    if (receiverStamina >= 80)
                    { }
                    else if (receiverStamina >= 50)
                    {
                        leaveR = 500; fleeR = 250; captureR = 250;
                    }
                    else
                    { leaveR = 500; fleeR = 500; }
                }
                else //低忠诚
                {
                    if (receiverStamina >= 80)
                    {
                        leaveR = 500; captureR = 250; fleeR = 200; submitR = 50;
                    }
                    else if (receiverStamina >= 50)
                    {
                        leaveR = 250; captureR = 500; fleeR = 100; submitR = 150;
                    }
                    else //低体力
                    {
                        leaveR = 250; captureR = 250; submitR = 500;
                    }
                }
            }
            else //低默契
            {
                if (receiverLoyal >= 80)
                {
                    if (receiverStamina >= 80)
                    { }
                    else if (receiverStamina >= 50)
                    { }
                    else
                    { leaveR = 500; fleeR = 500; }
                }
                else if (receiverLoyal >= 50)
                {
                    if (receiverStamina >= 80)
                    { leaveR = 500; fleeR = 500; }
                    else if (receiverStamina >= 50)
                    { leaveR = 250; captureR = 500; submitR = 250; }
                    else
                    { leaveR = 250; fleeR = 250; submitR = 500; }
                }
                else //低忠诚
                {
                    if (receiverStamina >= 80)
                    { leaveR = 500; fleeR = 250; captureR = 100; submitR = 150; }
                    else if (receiverStamina >= 50)
                    { leaveR = 250; fleeR = 250; captureR = 200; submitR = 300; }
                    else //低体力
                    { leaveR = 250; submitR = 750; }
                }
            }
            //将领影响
            if (sender.General.Morality < 20)
            {
                // Senders with morality below 20 move 5 points per missing morality point from
                // leave to submit: morality 10 moves 50.
                int subValue = 5 * (20 - sender.General.Morality);
                leaveR -= subValue; submitR += subValue;
            }
            if (sender.General.Data.Sex == GeneralSex.Woman)
            {
                leaveR -= 50; submitR += 50;
            }
            // A receiver with stamina below 10 cannot be captured; that weight goes to submit
            // instead.
            if (receiverStamina < 10)
            {
                submitR += captureR;
                captureR = 0;
            }
            // Bosses, emperors, generals who are not employed, and receivers facing a sender from
            // a target kingdom never submit; the submit weight goes back to leave.
            if (sender.General.Data.GetKingdom().IsTarget() || receiver.General.Data.Form == GeneralForm.Boss || receiver.General.Data.IsEmperor || receiver.General.Data.Status != GeneralStatus.Employed)
            {
                leaveR += submitR; submitR = 0;
            }
            // Outcomes map by index: 0 stays Active, 1 becomes Flee, 2 becomes Leave and 3 becomes
            // Capture. The submit weight at index 3 therefore gives Capture. Example: fitness 150,
            // loyalty 40 and stamina 60 give weights 250/100/500/150.
            int rateIndex = GameMath.Possibility(new int[] { leaveR, fleeR, captureR, submitR });
            var resultStatus = FightUnitStatus.Active;
            if (rateIndex == 1)
                resultStatus = FightUnitStatus.Flee;
            if (rateIndex == 2)
                resultStatus = FightUnitStatus.Leave;
            if (rateIndex == 3)
                resultStatus = FightUnitStatus.Capture;
            // Read after all adjustments, so it matches the weight actually used for index 3.
            capturePercent = submitR / 1000f;
            return resultStatus;
        }

        /// <summary>
        /// Decides the result of a flee attempt by writing fleeArmy.Status directly. Nothing is
        /// returned.
        /// </summary>
        public static void Duel_Flee(DuelGeneral fleeArmy, DuelGeneral opArmy)
        {
            var fleeGeneral = fleeArmy.General;
            var opGeneral = opArmy.General;
            // The escape weight grows with force and half the intelligence lead, capped at 40,
            // then jittered by ±10. The capture weight grows with the opponent's force and stamina
            // lead, capped at 20, then jittered by ±5.
            int nothing = GameMath.Clamp(fleeGeneral.Force - opGeneral.Force + (fleeGeneral.Intelligence - opGeneral.Intelligence) / 2, 0, 40) + GameMath.Rand(-10, 10);
            int capture = GameMath.Clamp(opGeneral.Force - fleeGeneral.Force + opGeneral.CurrentStamina - fleeGeneral.CurrentStamina, 0, 20) + GameMath.Rand(-5, 5);
            int flee = 100 - nothing - capture;
            // Index 0 (the remainder weight) leaves the general Active, 1 sets Flee and 2 sets
            // Capture.
            int rateIndex = GameMath.Possibility(new int[] { flee, nothing, capture });
            fleeArmy.Status = FightUnitStatus.Active;
            if (rateIndex == 1)
                fleeArmy.Status = FightUnitStatus.Flee;
            if (rateIndex == 2)
                fleeArmy.Status = FightUnitStatus.Capture;
        }

        /// <summary>
        /// Compares weapon types by enum value. The result is +1 when the attacker's type is
        /// exactly one above the defender's and -1 when it is exactly two above; any other gap
        /// gives 0. Example: 3 vs 2 gives +1, 3 vs 1 gives -1, and 1 vs 3 gives 0.
        /// </summary>
        public static int Duel_Weapon_Suppress(EquipmentType attacker, EquipmentType defender)
        {
            int result = 0;
            int gap = (int)attacker - (int)defender;
            if (gap == 1)
                result = (int)attacker > (int)defender ? 1 : -1;
            else if (gap == 2)
                result = (int)attacker < (int)defender ? 1 : -1;
            return result;
        }
        #endregion

        #region fight

        #region common

        /// <summary>
        /// Player callers receive the static array itself, so writing into it would change the
        /// formation for every later call. AI callers get a new array.
        /// </summary>
        public static Point[] Fight_GetFormatPoints(FightFormat format, bool isAI)
        {
            var result = _formatPoints[(int)format - 1];
            // Mirrors the X coordinate for the opposing side: (2,4) becomes (17,4).
            if (isAI)
                result = result.Select(p => new Point(19 - p.X, p.Y)).ToArray();
            return result;
        }

        /// <summary>
        /// Returns a count for each unit type from the row for the general's level (clamped to
        /// 1-12) and a force tier.
        /// </summary>
        public static Dictionary<FightUnitType, int> Fight_GetUnitCountByType(GeneralWrapper general, bool isDefenceCastle)
        {
            int levelFix = GameMath.Clamp(general.Level, 1, 12);
            int forceFixIndex = 0;
            // The force tier depends on level: from level 9 on it takes force 90 or 100 to reach
            // tiers 1 and 2, otherwise 60 or 80. Example: level 5 with force 85 is tier 2 and
            // reads columns 6-8, {4,3,3}.
            if (levelFix > 8)
            {
                if (general.Force >= 100)
                    forceFixIndex = 2;
                else if (general.Force >= 90)
                    forceFixIndex = 1;
            }
            else
            {
                if (general.Force >= 80)
                    forceFixIndex = 2;
                else if (general.Force >= 60)
                    forceFixIndex = 1;
            }
            var result = new Dictionary<FightUnitType, int>();
            // The loop walks the enum downward from Infantry to Cavary, so Infantry must have the
            // higher value and the types between them get an entry too.
            for (FightUnitType type = FightUnitType.Infantry; type >= FightUnitType.Cavary; type--)
            {
                int value = _unitTypeAmount[levelFix - 1][forceFixIndex * 3 + (int)type - 2];
                // In castle defence only archers take the field. They get the table values at the
                // offsets for type codes 4 and 2 added, while cavalry and infantry are set to 0.
                if (isDefenceCastle)
                {
                    if (type == FightUnitType.Archer)
                    {
                        value += _unitTypeAmount[levelFix - 1][forceFixIndex * 3 + 4 - 2];
                        value += _unitTypeAmount[levelFix - 1][forceFixIndex * 3 + 2 - 2];
                    }
                    else if (type == FightUnitType.Cavary || type == FightUnitType.Infantry)
                        value = 0;
                }
                result.Add(type, value);
            }
            return result;
        }
        #endregion

        #region attack
        /// <summary>
        /// The attack factor for a general's force.
        /// </summary>
        internal static int Army_AttackBaseFactor(GeneralWrapper generalWrap)
        {
            return Army_AttackBaseFactor(generalWrap.Force);
        }

        internal static int Army_AttackBaseFactor(int force)
        {
            return GameMath.Lookup(_forceFactors, force);
        }
        #endregion

        #region defence
        /// <summary>
        /// Uses the general's current stamina as the amount, then lets skills adjust the factor.
        /// </summary>
        internal static int Army_AmountBaseFactor(GeneralWrapper generalWrap)
        {
            int factor = Army_AmountBaseFactor(generalWrap.CurrentStamina);
            factor = SkillLogic.ApplyAmountFactor(generalWrap, factor);
            return factor;
        }

        internal static int Army_AmountBaseFactor(int amount)
        {
            return GameMath.Lookup(_amountFactors, amount);
        }

        /// <summary>
        /// Base hit strength of a fight unit before defender, terrain and rate modifiers.
        /// Fight_GetDamage builds on it.
        /// </summary>
        public static int Fight_GetBaseDamage(FightUnit attacker)
        {
            var generalWrap = attacker.Army.General;
            int forceBaseFactor = Army_AttackBaseFactor(generalWrap);
            // A general unit is scaled by its stamina (with skills) and a troop unit by its
            // remaining amount.
            int amountFactor = attacker.Type == FightUnitType.General ? Army_AmountBaseFactor(attacker.Army.General) : Army_AmountBaseFactor(attacker.Amount);
            // The +1 keeps the roll range valid when force is below 10. Example: force 80 with an
            // attack factor of 90 gives 72 plus a 1-9 roll.
            int dp = forceBaseFactor * generalWrap.Force / 100 + GameMath.Rand(1, generalWrap.Force / 10 + 1);
            if (attacker.Type == FightUnitType.General)
                dp += generalWrap.Data.GetWeapon().Property;
            // Ranged units deal 70% of the base; Fire Arrow then adds a flat 8-12.
            if (attacker.AttackRange > 1)
            {
                dp = 70 * dp / 100;
                if (FightArmyLogic.HasStrategy(attacker.Army, FightStrategy.FireArrow))
                {
                    dp += GameMath.Rand(8, 12);
                }
            }
            if (FightArmyLogic.HasStrategy(attacker.Army, FightStrategy.Raise))
            {
                dp += GameMath.Rand(5, 9);
            }
            // Example: dp 77 and an amount factor of 60 give 46.
            return amountFactor * dp / 100;
        }

        /// <summary>
        /// Full damage from one unit to another, passing through defender type, Raise, terrain, the
        /// unit damage rates and skills. returnDamage starts at 0 and only skills can set it.
        /// </summary>
        public static void Fight_GetDamage(FightUnit attacker, FightUnit defender, out int damage, out int returnDamage)
        {
            damage = Fight_GetBaseDamage(attacker); returnDamage = 0;
            var generalWrapAttacker = attacker.Army.General; var generalWrapDefender = defender.Army.General;
            if (defender.Type == FightUnitType.General)
            {
                // A general defender halves the damage and then subtracts its armor, which can
                // take the value below zero before the later steps.
                damage = damage / 2 - generalWrapDefender.Data.GetArmor().Property;
            }
            else if (defender.Type == FightUnitType.Cavary)
            {
                damage = damage * 3 / 4;
            }
            //strategy 
            int amountFactor = attacker.Type == FightUnitType.General ? Army_AmountBaseFactor(attacker.Army.General) : Army_AmountBaseFactor(attacker.Amount);
            // When the defender's army uses Raise, the damage drops by the attacker's amount
            // factor × 5-9 / 100.
            if (FightArmyLogic.HasStrategy(defender.Army, FightStrategy.Raise))
            {
                damage = damage - amountFactor * GameMath.Rand(5, 9) / 100;
            }
            //terrain
            TerrainType terrain = attacker.Army.CurrentFight.Terrain;
            // An attacker on favourable terrain adds 10% (skills may change the rate), and a
            // defender on favourable terrain then removes its own percentage.
            int advanceFix = attacker.Army.BattleArmy.InAdvantageTerrain(terrain) ? 10 : 0;
            advanceFix = SkillLogic.ApplyFightTerrainAdvanceRate(attacker, advanceFix);
            damage = GameMath.UpdateByPercent(damage, advanceFix);
            int disAdvanceFix = defender.Army.BattleArmy.InAdvantageTerrain(terrain) ? 10 : 0;
            disAdvanceFix = SkillLogic.ApplyFightTerrainAdvanceRate(defender, disAdvanceFix);
            damage = GameMath.UpdateByPercent(damage, -disAdvanceFix);
            damage = attacker.Army.UnitDamageRate[attacker.Type].CalAttackDamage(damage);
            damage = defender.Army.UnitDamageRate[defender.Type].CalDefenceDamage(damage);
            damage = SkillLogic.ApplyFightDamage(attacker, defender, damage);
            returnDamage = SkillLogic.ApplyFightReturnDamage(attacker, defender, damage, returnDamage);
        }

        public static int Fight_GetStrategyPoint(FightArmy army)
        {
            int intelligence = army.General.Intelligence;
            // The table covers intelligence up to 99.
            int result = GameMath.Lookup(_strategyPoint, intelligence);
            // Each 5 points above 99 add one more point: intelligence 124 adds 5.
            if (intelligence > 99)
                result += (intelligence - 99) / 5;
            result = SkillLogic.ApplyFightStrategyPoint(army, result);
            return result;
        }

        public static int Fight_GetStrategyCost(FightStrategy strategy)
        {
            // Stratagems without their own case cost 3.
            int result = 3;
            switch (strategy)
            {
                case FightStrategy.Bomb:
                    result = 12;
                    break;
                case FightStrategy.Challenge:
                    result = 5;
                    break;
                case FightStrategy.FireArrow:
                    result = 10;
                    break;
                case FightStrategy.LongBow:
                    result = 7;
                    break;
                case FightStrategy.Raise:
                    result = 8;
                    break;
                case FightStrategy.Stop:
                    result = 3;
                    break;
            }
            return result;
        }

        public static int Fight_GetBombDamage(FightUnit attacker, FightUnit defender)
        {
            // A fixed amount regardless of attacker: 50 against a general and 100 against troops.
            return defender.Type == FightUnitType.General ? 50 : 100;
        }

        public static int Fight_FleeDamage(GeneralWrapper general)
        {
            int damageBase = 10;
            // A general with more than 10 stamina loses 5-10; otherwise the roll is 1-10, capped
            // at the current stamina so the value never drops below 0.
            int damage = general.CurrentStamina > damageBase ? GameMath.Rand(damageBase / 2, damageBase) : GameMath.Rand(1, damageBase);
            damage = GameMath.Min(general.CurrentStamina, damage);
            general.CurrentStamina -= damage;
            return damage;
        }

        /// <summary>
        /// Rolls whether a beaten general escapes death. The chance scales with a roll between the
        /// higher of force and intelligence and twice that value, divided by ten times the high
        /// stat cap.
        /// </summary>
        public static bool Fight_FleeFromDead(GeneralWrapper general)
        {
            int val = GameMath.Max(general.Force, general.Intelligence);
            int rate = GameMath.Rand(val, val * 2) * 100 / (GameParams.GENERAL_MAX_PROPERTY_HIGH3 * 10);
            SkillLogic.ApplyFightFleeFromDeadRate(general, ref rate);
            // The roll and the skill hook run first, but bosses and generals who are not employed
            // can never escape.
            return general.Data.Form != GeneralForm.Boss && general.Data.Status == GeneralStatus.Employed && GameMath.Rate(rate, 100);
        }

        public static bool Fight_JudgeDuelSuccess(FightArmy attacker, FightArmy defender)
        {
            // Every duel is judged a success whatever armies are passed.
            return true;
        }
        #endregion
        #endregion

        #region general

        #region create
        /// <summary>
        /// Returns the loyalty gain for a reward, or -1 when the reward holds neither gold nor
        /// treasure. Gold takes precedence over treasure.
        /// </summary>
        internal static int General_AddLoyal(General leader, CityResource reward)
        {
            int value = 0;
            if (reward.Gold > 0)
            {
                // Gold above 100 gets an extra 25% per additional 100. Example: 300 gold with
                // morality 60 gives rate 1.5, and (6 + 15) × 8/10 × 1.5 gives 25 loyalty.
                float rate = reward.Gold <= 100 ? 1 : 1 + (reward.Gold / 100f - 1f) * 0.25f;
                value += GameMath.Int((leader.Morality / 10f + reward.Gold / 20f) * GameMath.Rand(7, 10) / 10 * rate);
            }
            else if (reward.Treasure > 0)
            {
                // Each treasure is worth morality/10 + 3, times a 1.0-1.6 roll.
                value += GameMath.Int(reward.Treasure * (leader.Morality / 10f + 3f) * GameMath.Rand(10, 16) / 10);
            }
            else
            {
                value = -1;
            }
            return value;
        }

        /// <summary>
        /// Sets a loyalty ceiling of at least 90 for a new general. A fitness of 40 gives a minimum
        /// of 96 and a range of 96-99.
        /// </summary>
        internal static int General_TopLoyal(General general, General king)
        {
            int fitness = general.GetFitnessWithOther(king);
            return 90 + GameMath.Rand((100 - fitness) / 10, 9);
        }
        #endregion

        #region study
        /// <summary>
        /// Returns the intelligence gain from study without applying it. Once a general reaches
        /// GENERAL_CANSTUDY_INTELLIGENCE the gain is 0.
        /// </summary>
        internal static int General_AddIntelligence(General general)
        {
            int value = 0;
            if (general.Intelligence <= 30)
            {
                value = GameMath.Rand(5, 9);
            }
            else if (general.Intelligence <= 60)
            {
                value = GameMath.Rand(8, 12);
            }
            else if (general.Intelligence < GameParams.GENERAL_CANSTUDY_INTELLIGENCE)
            {
                value = GameMath.Rand(6, 10);
            }
            return value;
        }

        /// <summary>
        /// Applies the morality gain to the general and returns it. With the given chance, the gain
        /// is 2-4, 1-3 or 1-2 by band; otherwise only generals below 40 gain 1. Morality of 80 or
        /// more never rises here.
        /// </summary>
        internal static int General_AddMorality(General general, float rate = 0.33f)
        {
            int value = 0;
            if (GameMath.Percentage(rate))
            {
                if (general.Morality <= 40)
                {
                    value = GameMath.Rand(2, 4);
                }
                else if (general.Morality <= 70)
                {
                    value = GameMath.Rand(1, 3);
                }
                else if (general.Morality < 80)
                {
                    value = GameMath.Rand(1, 2);
                }
            }
            else
            {
                if (general.Morality < 40)
                    value = 1;
            }
            general.Morality += value;
            return value;
        }

        /// <summary>
        /// The study fee falls as intelligence rises: 30, 20, 10, then 0 from intelligence 70
        /// upward.
        /// </summary>
        internal static int General_StudyFee(General general)
        {
            int value = 0;
            if (general.Intelligence <= 30)
            {
                value = 30;
            }
            else if (general.Intelligence <= 60)
            {
                value = 20;
            }
            else if (general.Intelligence < 70)
            {
                value = 10;
            }
            return value;
        }
        #endregion

        #region cure

        /// <summary>
        /// Curing always costs the same flat fee.
        /// </summary>
        internal static int General_CureFee()
        {
            return 50;
        }
        #endregion

        #region persuade

        /// <summary>
        /// Returns how far the target's loyalty drops, or 0 when the sowing fails.
        /// </summary>
        internal static int General_Sow(General actor, General target)
        {
            int result = 0;
            // (intelligence + morality) × (98 - loyalty) / 200, with negatives raised to 0.
            // Example: 90 + 70 against loyalty 58 gives 32. Easy difficulty adds 10, and the
            // relationship scales the result by (relationship + 10) / 10.
            int rate = (actor.Intelligence + actor.Morality) * (98 - target.Loyal) / 200;
            if (rate < 0)
                rate = 0;
            if (GameDifficulty.LowerThanGeneral)
                rate += 10;
            float relationship = target.GetRelationshipWithKingdom(actor.GetKingdom());
            rate = (int)(rate * (relationship + 10) / 10);
            if (GameMath.Rate(rate, 100))
            {
                // The drop is intelligence/20 plus 0-3, and never more than the target's current
                // loyalty, so loyalty cannot go negative.
                int mayLoyalDown = actor.Intelligence / 20 + GameMath.Rand(0, 3);
                result = GameMath.Min(target.Loyal, mayLoyalDown);
            }
            return result;
        }

        /// <summary>
        /// Rolls whether the target defects. The rate uses the operator's intelligence, the
        /// operator's king's morality and the operator's level, divided by a loyalty-band divisor.
        /// </summary>
        internal static bool General_Defection(General actor, General target)
        {
            int a = 0, b = 0;
            if (target.Loyal <= 30)
            {
                a = 5000; b = 250;
            }
            else if (target.Loyal <= 40)
            {
                a = 4000; b = 450;
            }
            else if (target.Loyal <= 50)
            {
                a = 3000; b = 900;
            }
            else if (target.Loyal <= 60)
            {
                a = 2000; b = 1300;
            }
            else if (target.Loyal <= 70)
            {
                a = 1000; b = 2000;
            }
            else if (target.Loyal <= 75)
            {
                // Above loyalty 75, b stays 0, so the rate is 0 and defection cannot succeed.
                a = 0; b = 2400;
            }
            var king = actor.GetKingdom().GetKing();
            // Example: loyalty 45 sets a = 3000 and b = 900. Intelligence 80, king morality 90 and
            // level 3 give (7200 + 3000 + 200) / 900 = 11, before relationship scaling.
            int rate = b > 0 ? (actor.Intelligence * king.Morality + a + (actor.Level - 1) * 100) / b : 0;
            float relationship = target.GetRelationshipWithKingdom(actor.GetKingdom());
            rate = (int)(rate * (relationship + 10) / 10);
            return GameMath.Rate(rate, 100);
        }
        #endregion

        #region experience

        /// <summary>
        /// Returns the minimum on the Experience/100 scale for a level, as the previous bound + 1:
        /// level 3 gives 40 and level 1 gives 0.
        /// </summary>
        internal static int General_GetExperienceByLevel(int level)
        {
            int correctLevel = GameMath.Clamp(level, 1, 12);
            return correctLevel == 1 ? 0 : _levelExperience[0][correctLevel - 2] + 1;
        }

        /// <summary>
        /// Adds the kills to experience, recomputes the level from Experience/100 and returns
        /// whether it rose.
        /// </summary>
        internal static bool General_GetExperience(General actor, int killArmy)
        {
            int levelBeforeKill = actor.Level;
            actor.Experience += killArmy;
            int newLevel = GameMath.Lookup(_levelExperience, actor.Experience / 100);
            // Applies one force gain per level gained, each read from the force after the previous
            // gain, before the level is stored.
            for (int i = levelBeforeKill; i < newLevel; i++)
                General_AddForcePerLevel(actor);
            actor.Level = newLevel;
            return newLevel > levelBeforeKill;
        }

        internal static void General_AddForcePerLevel(General actor)
        {
            // The gain shrinks as force rises, from 5 at the lowest bound to 1 above 79.
            actor.Force += GameMath.Lookup(_levelAddForce, actor.Force);
        }
        #endregion

        #region skill

        public static int General_DeepStudy(General general)
        {
            // Sets intelligence to a fixed value instead of adding to it, so repeated calls give
            // the same result.
            general.Intelligence = GameParams.GENERAL_CANSTUDY_INTELLIGENCE + 150;
            return general.Intelligence;
        }
        #endregion

        #region dynamic

        public static bool General_CanRecruitByKingdom(General general, Kingdom kingdom)
        {
            int relationship = general.GetRelationshipWithKingdom(kingdom);
            // Target kingdoms may only recruit emperors. The roll is relationship + 10 out of 10,
            // so a relationship of 0 or more passes and a negative one lowers the chance.
            return (!kingdom.IsTarget() || general.IsEmperor) && GameMath.Rate(relationship + 10, 10);
        }

        public static int General_GetPropertyLimitByForm(GeneralForm form)
        {
            // Ordinary forms are capped at 130, bosses and ghosts at 150, and gods at 140.
            int limit = GameParams.GENERAL_MAX_PROPERTY_HIGH1;
            switch (form)
            {
                case GeneralForm.Boss:
                case GeneralForm.Ghost:
                    limit = GameParams.GENERAL_MAX_PROPERTY_HIGH3;
                    break;
                case GeneralForm.God:
                    limit = GameParams.GENERAL_MAX_PROPERTY_HIGH2;
                    break;
            }
            return limit;
        }
        #endregion

        #endregion

        #region kingdom

        #region ask for alliance

        /// <summary>
        /// Rolls whether the target accepts an alliance. On success it sets a food or gold demand
        /// with equal odds; on failure the requirement is null. Boss kings always refuse.
        /// </summary>
        internal static bool Kingdom_AskAlliance(Kingdom source, Kingdom target, General actor, out CityResource requirement)
        {
            int deltaScore = source.Score - target.Score;
            var sourceKing = source.GetKing();
            var targetKing = target.GetKing();
            // Chance out of 100 = the operator's (morality + intelligence)/2 + the source king's
            // (morality + intelligence)/4 + score lead/100 ± 10.
            bool suc = targetKing.Form != GeneralForm.Boss && GameMath.Rate((actor.Morality + actor.Intelligence) / 2 + (sourceKing.Morality + sourceKing.Intelligence) / 4 + deltaScore / 100 + GameMath.Rand(-10, 10), 100);
            if (suc)
            {
                int prop = GameMath.Rand(0, 1);
                if (prop == 0)
                {
                    // A weaker source pays a twentieth to a tenth of its score gap, but never less
                    // than a 400-500 roll. A stronger source pays 200-400. Example: a gap of
                    // -20000 gives a demand of 1000-2000.
                    requirement = new CityResource() { Food = deltaScore < 0 ? GameMath.Clamp(GameMath.Rand(-deltaScore / 20, -deltaScore / 10), GameMath.Rand(400, 500), 99999) : GameMath.Rand(200, 400) };
                }
                else
                {
                    requirement = new CityResource() { Gold = deltaScore < 0 ? GameMath.Clamp(GameMath.Rand(-deltaScore / 20, -deltaScore / 10), GameMath.Rand(400, 500), 99999) : GameMath.Rand(200, 400) };
                }
            }
            else
            {
                requirement = null;
            }
            return suc;
        }
        #endregion

        internal static int Kingdom_GetCommandCount(int cityCount)
        {
            // Returns 0 for city counts outside 1..99, because FirstOrDefault of short is 0.
            return _commandRule.Where(p => p[0] <= cityCount && p[1] >= cityCount).Select(p => p[2]).FirstOrDefault();
        }

        internal static int Kingdom_GetDominationRate(Kingdom source)
        {
            var king = source.GetKing();
            // (average loyalty + other generals × 1.3 + average rule) / 3, in integers. Example:
            // 80, 9 generals (11) and 70 give 53. Average throws when the kingdom has no generals
            // or no cities.
            return (int)(source.GetGenerals().Average(g => g.Loyal) + source.GetGenerals().Count(g => g != king) * 130 / 100 + source.GetCities().Average(c => c.Rule)) / 3;
        }

        internal static Kingdom Kingdom_Create(General king, City city)
        {
            // Founding fails with null once exactly 30 kingdoms are active.
            if (GameData.GetAllActiveKingdoms().Count() == 30)
                return null;

            // The new id is one above the highest id among all kingdoms, inactive ones included,
            // so an id is never reused. Max throws when no kingdom exists yet.
            short id = (short)(GameData.GetAllKingdoms().Max(k => k.Id) + 1);
            var kingdom = new Kingdom(id, king);
            var saveData = GameData.GetGamePlay();
            saveData.Kingdoms.Add(kingdom);
            city.KingdomId = kingdom.Id;
            kingdom.FlagIndex = AllocateNewKingdomFlagIndex();
            king.Status = GeneralStatus.Employed;
            king.CityId = city.Id;
            // The founder starts employed in the city as its leader, with 1000 soldiers and full
            // loyalty.
            king.Army = 1000;
            city.LeaderId = king.Id;
            king.Loyal = 100;
            return kingdom;
        }

        /// <summary>
        /// Returns the lowest flag index from 0 to 29 not used by an active kingdom. When all are
        /// taken the loop ends at 29 and that index is returned.
        /// </summary>
        public static int AllocateNewKingdomFlagIndex()
        {
            int result = 0;
            IEnumerable<int> activatedFlags = GameData.GetAllActiveKingdoms().Select(k => k.FlagIndex);
            for (int i = 0; i < 30; i++)
            {
                result = i;
                if (!activatedFlags.Contains(i))
                    break;
            }
            return result;
        }
        #endregion
    }
}
