/*
 * Applies what happens to a general: curing, study, moving between cities, following another
 * general into service, dismissal and death, the enemy's sowing of discord and instigation,
 * buying and exchanging equipment, levelling, the boss and ghost forms of the story events, and
 * his goodwill or grudge toward kingdoms and his fitness with another general. The rolls come from
 * CoreMethod; a city that loses its leader through any of these gets a new one at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    public static class GeneralLogic
    {
        /// <summary>Bounds of a general's relationship with a kingdom.</summary>
        public const int MIN_RELATIONSHIP = -10;
        public const int MAX_RELATIONSHIP = 10;

        /// <summary>
        /// The generals of a list that an order may pick under the filter.
        /// </summary>
        public static IEnumerable<General> FilterGenerals(IEnumerable<General> generals, GeneralFilter filter)
        {
            switch (filter)
            {
                case GeneralFilter.WithoutLeader:
                    return generals.Where(g => !g.IsLeader);
                case GeneralFilter.Wounded:
                    return generals.Where(g => g.CurrentStamina < g.Stamina);
                case GeneralFilter.LoyalCanReward:
                    return generals.Where(g => !g.IsKing && g.Loyal < 99);
                case GeneralFilter.IntelligenceCanStudy:
                    return generals.Where(g => g.Intelligence < GameParams.GENERAL_CANSTUDY_INTELLIGENCE);
                default:
                    return generals;
            }
        }

        #region care
        /// <summary>
        /// 治疗: stamina back to full, the fee paid by his city when payFee; returns the stamina
        /// restored.
        /// </summary>
        public static int Cure(General general, bool payFee)
        {
            var city = general.GetCity();
            if (payFee && city != null)
            {
                city.Gold = GameMath.Clamp(city.Gold - CoreMethod.General_CureFee(), 0, CityLogic.MAX_RESOURCE);
            }
            var restored = general.Stamina - general.CurrentStamina;
            general.CurrentStamina = general.Stamina;
            return restored;
        }

        /// <summary>
        /// 进修: intelligence and perhaps morality rise, the fee paid by his city when payFee;
        /// returns the intelligence gained.
        /// </summary>
        public static int Study(General general, bool payFee)
        {
            var city = general.GetCity();
            if (payFee && city != null)
            {
                city.Gold = GameMath.Clamp(city.Gold - CoreMethod.General_StudyFee(general), 0, CityLogic.MAX_RESOURCE);
            }
            var before = general.Intelligence;
            general.Intelligence += CoreMethod.General_AddIntelligence(general);
            CoreMethod.General_AddMorality(general);
            return general.Intelligence - before;
        }
        #endregion

        #region place
        /// <summary>
        /// Moves the general; the city he leaves gets a new leader if he led it, and an employed
        /// general takes the lead of a city that has none.
        /// </summary>
        public static void MoveToCity(this General general, City city)
        {
            var former = general.GetCity();
            general.CityId = city.Id;
            if (former != null && former != city && former.LeaderId == general.Id)
            {
                former.AutoAssignLeader();
            }
            var leader = city.GetLeader();
            if (general.Status == GeneralStatus.Employed && city.KingdomId != 0 && (leader == null || leader.CityId != city.Id || leader.Status != GeneralStatus.Employed))
            {
                city.LeaderId = general.Id;
            }
        }

        /// <summary>
        /// Sends a general to a neighbouring city of another owner, or to any such city when no
        /// neighbour qualifies.
        /// </summary>
        public static void RoamCity(General general)
        {
            var city = general.GetCity();
            var kingdomId = city == null ? (short)-1 : city.KingdomId;
            var candidates = city == null ? new City[0] : city.GetConnectedCities().Where(c => c.KingdomId != kingdomId).ToArray();
            if (candidates.Length == 0)
            {
                candidates = GameData.GetAllCities().Where(c => c.KingdomId != kingdomId).ToArray();
            }
            if (candidates.Length > 0)
            {
                general.MoveToCity(GameMath.RandomItem(candidates));
            }
        }

        /// <summary>
        /// A general entering play follows another into the service of that one's kingdom, when the
        /// other serves and the kingdom may recruit him; otherwise he waits as Started.
        /// </summary>
        public static void Follow(General general, General leader)
        {
            var kingdom = leader == null || leader.Status != GeneralStatus.Employed ? null : leader.GetKingdom();
            if (kingdom != null && CoreMethod.General_CanRecruitByKingdom(general, kingdom))
            {
                leader.GetCity().GetGeneral(general);
            }
            else if (general.Status == GeneralStatus.None)
            {
                general.Status = GeneralStatus.Started;
            }
        }

        public static bool IsEmployedInKingdom(General general, Kingdom kingdom)
        {
            return general != null && kingdom != null && general.Status == GeneralStatus.Employed && general.GetKingdom() == kingdom;
        }

        /// <summary>
        /// 下野: the general leaves service and stays in his city, where a search may find him.
        /// With GameInstance.GeneralNeverDie this is also what becomes of a general who would die.
        /// </summary>
        public static void Dismiss(General general)
        {
            var city = general.GetCity();
            general.Status = GeneralStatus.Dismissed;
            if (city != null && city.LeaderId == general.Id)
            {
                city.AutoAssignLeader();
            }
        }

        public static void Die(General general)
        {
            if (GameInstance.GeneralNeverDie)
            {
                Dismiss(general);
                return;
            }
            var city = general.GetCity();
            general.Status = GeneralStatus.Dead;
            general.Army = 0;
            if (city != null && city.LeaderId == general.Id)
            {
                city.AutoAssignLeader();
            }
        }
        #endregion

        #region diplomacy
        /// <summary>
        /// 离间: returns how far the target's loyalty fell, 0 when he is not moved.
        /// </summary>
        public static int SowDiscord(General general, General target)
        {
            var down = CoreMethod.General_Sow(general, target);
            if (down > 0)
            {
                target.Loyal -= down;
                general.Career.DiplomacySuccess++;
            }
            return down;
        }

        /// <summary>
        /// 笼络: on success the target leaves his kingdom for the operator's city.
        /// </summary>
        public static bool InstigateDefection(General general, General target)
        {
            if (!CoreMethod.General_Defection(general, target))
            {
                return false;
            }
            var former = target.GetCity();
            general.GetCity().GetGeneral(target);
            general.Career.DiplomacySuccess++;
            if (former != null)
            {
                former.TryEmpty();
            }
            return true;
        }

        public static int GetRelationshipWithKingdom(this General general, Kingdom kingdom)
        {
            if (kingdom == null)
            {
                return 0;
            }
            var relationship = general.KingdomRelationship.FirstOrDefault(r => r.KingdomId == kingdom.Id);
            return relationship == null ? 0 : relationship.Relationship;
        }

        public static void AddRelationshipWithKingdom(General general, Kingdom kingdom, int value)
        {
            if (kingdom == null)
            {
                return;
            }
            var relationship = general.KingdomRelationship.FirstOrDefault(r => r.KingdomId == kingdom.Id);
            if (relationship == null)
            {
                relationship = new GeneralKingdomRelationship { KingdomId = kingdom.Id };
                general.KingdomRelationship.Add(relationship);
            }
            relationship.Relationship = GameMath.Clamp(relationship.Relationship + value, MIN_RELATIONSHIP, MAX_RELATIONSHIP);
        }

        /// <summary>
        /// How far apart two generals stand, 0 (alike) to 100: mostly morality, then intelligence,
        /// then force. The lower it is, the better they get on.
        /// </summary>
        public static int GetFitnessWithOther(this General general, General other)
        {
            if (other == null || other == general)
            {
                return 0;
            }
            return GameMath.Clamp(Math.Abs(general.Morality - other.Morality) + Math.Abs(general.Intelligence - other.Intelligence) / 2
                + Math.Abs(general.Force - other.Force) / 4, 0, 100);
        }
        #endregion

        #region equipment
        /// <summary>
        /// 购置: his city pays the price and the general takes the equipment.
        /// </summary>
        public static void PurchaseEquipment(General general, Equipment equipment)
        {
            var city = general.GetCity();
            if (city != null)
            {
                city.Gold = GameMath.Clamp(city.Gold - equipment.PlayerPrice, 0, CityLogic.MAX_RESOURCE);
            }
            equipment.ToGeneral(general);
        }

        /// <summary>
        /// 交换装备: swaps the chosen pieces. A general who is not the king and ends up worse off
        /// loses loyalty; returns false when that happened.
        /// </summary>
        public static bool ExchangeEquipment(General general, General target, EquipmentExchangeMode mode)
        {
            var before = new[] { _equipmentScore(general), _equipmentScore(target) };
            if ((mode & EquipmentExchangeMode.Weapon) != 0)
            {
                var weapon = general.WeaponId;
                general.WeaponId = target.WeaponId;
                target.WeaponId = weapon;
            }
            if ((mode & EquipmentExchangeMode.Armor) != 0)
            {
                var armor = general.ArmorId;
                general.ArmorId = target.ArmorId;
                target.ArmorId = armor;
            }
            var content = true;
            var generals = new[] { general, target };
            for (var i = 0; i < generals.Length; i++)
            {
                var loss = before[i] - _equipmentScore(generals[i]);
                if (loss > 0 && !generals[i].IsKing)
                {
                    generals[i].Loyal -= GameMath.Clamp(loss / 5, 1, 10);
                    content = false;
                }
            }
            return content;
        }

        static int _equipmentScore(General general)
        {
            return general.GetWeapon().Property + general.GetArmor().Property;
        }
        #endregion

        #region form
        /// <summary>
        /// Raises the general to the level through the experience path, so force grows on the way;
        /// a lower level is set back directly.
        /// </summary>
        public static void UpgradeTo(this General general, int level)
        {
            var experience = CoreMethod.General_GetExperienceByLevel(level) * 100;
            if (general.Experience < experience)
            {
                CoreMethod.General_GetExperience(general, experience - general.Experience);
            }
            else if (general.Level > level)
            {
                general.Level = GameMath.Clamp(level, 1, 12);
                general.Experience = experience;
            }
        }

        /// <summary>
        /// 魔将: the boss form, his properties half way to its cap, at full strength.
        /// </summary>
        public static void AlterToBoss(General general)
        {
            general.Form = GeneralForm.Boss;
            var limit = CoreMethod.General_GetPropertyLimitByForm(GeneralForm.Boss);
            general.Force += (limit - general.Force) / 2;
            general.Intelligence += (limit - general.Intelligence) / 2;
            general.Morality += (limit - general.Morality) / 2;
            _revive(general);
        }

        /// <summary>
        /// 鬼将: a fallen general called back, in service at full strength and loyalty.
        /// </summary>
        public static void AlterToGhost(General general)
        {
            general.Form = GeneralForm.Ghost;
            _revive(general);
        }

        static void _revive(General general)
        {
            general.Status = GeneralStatus.Employed;
            general.CurrentStamina = general.Stamina;
            general.Army = 1000;
            general.Loyal = 100;
        }
        #endregion
    }
}
