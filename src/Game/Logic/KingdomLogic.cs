/*
 * Applies what happens to a kingdom: who plays it (the player or the AI), whether it is the
 * kingdom the whole land is set against, its command books for the month, alliances asked for,
 * made and broken (kept as KingdomDiplomacy entries on both kingdoms), a change of king, and its
 * extinction.
 */
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    public static class KingdomLogic
    {
        /// <summary>Months an alliance lasts (同盟一年).</summary>
        public const int ALLIANCE_MONTHS = 12;

        /// <summary>Every kingdom but the player's is played by the AI.</summary>
        public static bool IsAI(this Kingdom kingdom)
        {
            var player = GameData.GetGamePlay().PlayerKingdom;
            return kingdom == null || player == null || kingdom.Id != player.Id;
        }

        /// <summary>The kingdom the others are set against (GamePlay.TargetKingdomId).</summary>
        public static bool IsTarget(this Kingdom kingdom)
        {
            var targetId = GameData.GetGamePlay().TargetKingdomId;
            return kingdom != null && targetId != 0 && kingdom.Id == targetId;
        }

        /// <summary>
        /// Command books by the number of cities, plus what the kingdom's skills add.
        /// </summary>
        public static int GetCommandCount(Kingdom kingdom)
        {
            return SkillLogic.ApplyKingdomCommandCount(kingdom, CoreMethod.Kingdom_GetCommandCount(kingdom.GetCities().Length));
        }

        #region alliance
        /// <summary>
        /// Whether the two kingdoms are allied with at least the given months left.
        /// </summary>
        public static bool IsAlliance(Kingdom kingdom, Kingdom other, int leftMonths)
        {
            return kingdom != null && other != null && kingdom.Diplomacies.Any(d =>
                d.Type == KingdomDiplomacyType.Alliance && d.TargetKingdomId == other.Id && d.LeftMonths >= leftMonths);
        }

        public static bool AskAlliance(Kingdom kingdom, Kingdom target, General general, out CityResource requirement)
        {
            return CoreMethod.Kingdom_AskAlliance(kingdom, target, general, out requirement);
        }

        /// <summary>
        /// 同盟: the envoy's city pays the tribute to the target's main city and the two kingdoms
        /// are allied for ALLIANCE_MONTHS.
        /// </summary>
        public static void MakeAlliance(Kingdom kingdom, Kingdom target, General general, CityResource tribute)
        {
            var mainCity = target.GetMainCity();
            if (mainCity != null)
            {
                general.GetCity().MoveResource(mainCity, tribute);
            }
            else
            {
                CityLogic.RemoveResource(general.GetCity(), tribute);
            }
            _ally(kingdom, target);
            general.Career.DiplomacySuccess++;
        }

        /// <summary>Allies every two of the kingdoms, renewing alliances already held.</summary>
        public static void MakeAlliances(Kingdom[] kingdoms)
        {
            foreach (var kingdom in kingdoms)
            {
                foreach (var other in kingdoms.Where(k => k != kingdom))
                {
                    _ally(kingdom, other);
                }
            }
        }

        /// <summary>Ends the alliances among the kingdoms.</summary>
        public static void RemoveAlliances(Kingdom[] kingdoms)
        {
            var ids = kingdoms.Select(k => k.Id).ToArray();
            foreach (var kingdom in kingdoms)
            {
                kingdom.Diplomacies.RemoveAll(d => d.Type == KingdomDiplomacyType.Alliance && ids.Contains(d.TargetKingdomId));
            }
        }

        static void _ally(Kingdom kingdom, Kingdom other)
        {
            foreach (var pair in new[] { new[] { kingdom, other }, new[] { other, kingdom } })
            {
                var diplomacy = pair[0].Diplomacies.FirstOrDefault(d => d.Type == KingdomDiplomacyType.Alliance && d.TargetKingdomId == pair[1].Id);
                if (diplomacy == null)
                {
                    diplomacy = new KingdomDiplomacy { TargetKingdomId = pair[1].Id, Type = KingdomDiplomacyType.Alliance };
                    pair[0].Diplomacies.Add(diplomacy);
                }
                diplomacy.SignMonths = ALLIANCE_MONTHS;
                diplomacy.LeftMonths = ALLIANCE_MONTHS;
            }
        }
        #endregion

        #region king
        /// <summary>The general becomes king of the kingdom.</summary>
        public static void AlterKing(Kingdom kingdom, General general)
        {
            kingdom.KingGeneralId = general.Id;
            general.Loyal = 100;
        }

        /// <summary>
        /// After a lost battle: a king no longer serving the kingdom is succeeded by its most loyal,
        /// then best general; with nobody left the kingdom is ended by the other.
        /// </summary>
        public static void AlterKingBy(this Kingdom kingdom, Kingdom other)
        {
            if (kingdom.Status != KingdomStatus.Running || GeneralLogic.IsEmployedInKingdom(kingdom.GetKing(), kingdom))
            {
                return;
            }
            var successor = kingdom.GetGenerals().OrderByDescending(g => g.Loyal).ThenByDescending(g => g.Score).FirstOrDefault();
            if (successor == null)
            {
                kingdom.ExtinctBy(other);
                return;
            }
            AlterKing(kingdom, successor);
        }

        /// <summary>
        /// 灭亡: the kingdom stops running, its treaties end on both sides, and a king still in
        /// service elsewhere is dismissed. other is the kingdom that ended it, null for none.
        /// </summary>
        public static void ExtinctBy(this Kingdom kingdom, Kingdom other)
        {
            kingdom.Status = KingdomStatus.Extinct;
            kingdom.Diplomacies.Clear();
            foreach (var k in GameData.GetAllKingdoms())
            {
                k.Diplomacies.RemoveAll(d => d.TargetKingdomId == kingdom.Id);
            }
            foreach (var city in kingdom.GetCities())
            {
                city.KingdomId = other == null ? (short)0 : other.Id;
            }
            var king = kingdom.GetKing();
            if (king != null && king.Status == GeneralStatus.Employed && king.GetKingdom() != kingdom)
            {
                GeneralLogic.Dismiss(king);
            }
            if (king != null && other != null)
            {
                GeneralLogic.AddRelationshipWithKingdom(king, other, -1);
            }
        }
        #endregion
    }
}
