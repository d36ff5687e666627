/*
 * Turns commanders' special abilities, each identified by a numeric skill id, into changes to
 * battle, troop-fight, duel and monthly rules. Every check goes through AdaptSkill, which accepts
 * a skill only when the general owns one that Adapt matches to the id and whose Condition
 * thresholds the general meets. Callers pass in the value being computed, by ref or as a return
 * value. Each method applies the relevant skills in a fixed order, so later steps can override or
 * scale earlier ones. Effects are mostly buffs added to a GeneralWrapper or edits to damage-rate
 * tables, and duel and fight turns carry state between calls in static fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Game.Core;
using Game.Data;

namespace Game.Logic {
	/// <summary>
	/// Holds no instance state; every field is static, so the duel and fight trackers are shared by
	/// whichever duel or fight is running and assume one of each at a time.
	/// </summary>
	public static class SkillLogic {

		/// <summary>
		/// Sum of both duelists' current stamina as of the previous ApplyDuelTurn call; skills 46
		/// and 75 fire when the new sum is lower, meaning someone took damage since then.
		/// </summary>
		static int _totalDuelAmount;
		/// <summary>
		/// Last current stamina seen per duel side for skill 77, indexed by Side minus one clamped
		/// to 0 or 1; it is not reset between duels, and turn 1 does not read it.
		/// </summary>
		static int[] _totalGeneralAmounts = new int[2];
		/// <summary>
		/// Total unit amount of the fight at the last check by a skill 46 holder in ApplyFightTurn;
		/// each holder overwrites it.
		/// </summary>
		static int _fightTotalAmount;

		/// <summary>
		/// Generals whose skill 48 already saved them in the current duel; it is cleared at duel
		/// start, so the rescue happens at most once per duel for each general.
		/// </summary>
		static List<General> _duelUsedSkillGenerals = new List<General>();
		/// <summary>
		/// Damage dealt per fight side since Init, counted toward skill 98's one force point per
		/// 200; anything above 200 carries over.
		/// </summary>
		static Dictionary<FightSide, int> _fightKillArmy = new Dictionary<FightSide, int>();
		/// <summary>
		/// Army amount per fight side from the previous ApplyFightTurn, used by skill 87 to detect
		/// the moment it drops below 500.
		/// </summary>
		static int[] _fightTotalArmies = new int[2];

		/// <summary>
		/// Checks the skill's Condition, a ';'-separated list of prefixed thresholds, against the
		/// general. Every recognised token must pass; unknown or empty tokens (for example from a
		/// trailing ';') are ignored, so an empty condition passes. Debug mode skips all checks.
		/// Example: "L5;EX200" with level 6 and experience 150 fails on EX.
		/// </summary>
		public static bool CanUseByGeneral(this Skill skill, General general) {
			if (GameInstance.DebugMode) {
				return true;
			}

			var condition = skill.Condition.Split(';');

			var pass = true;
			foreach (var element in condition) {
				// Tokens are matched only by prefix and the remainder goes to int.Parse, which
				// throws if it is not a plain integer; an "R" range token matches none of these
				// branches and does not restrict use.
				if (element.StartsWith("L")) {
					var amount = int.Parse(element.Substring(1));
					pass &= general.Level >= amount;
				}
				if (element.StartsWith("EX")) {
					var amount = int.Parse(element.Substring(2));
					pass &= general.Experience >= amount;
				}
				if (element.StartsWith("SK")) {
					var amount = int.Parse(element.Substring(2));
					pass &= general.Career.ArmyKillByStategy >= amount;
				}
				if (element.StartsWith("SS")) {
					var amount = int.Parse(element.Substring(2));
					pass &= general.Career.StrategySuccess >= amount;
				}
			}

			return pass;
		}

		/// <summary>
		/// Builds the display text: the description, a newline, then one bracketed tag per
		/// threshold token in Condition order, using the same prefixes as CanUseByGeneral; range
		/// tokens add no tag.
		/// </summary>
		public static string GetFullDescription(this Skill skill) {
			var condition = skill.Condition.Split(';');
			var sb = new StringBuilder();
			foreach (var element in condition) {
				if (element.StartsWith("L")) {
					var amount = int.Parse(element.Substring(1));
					sb.AppendFormat("[{0}级]", amount);
				}
				if (element.StartsWith("EX")) {
					var amount = int.Parse(element.Substring(2));
					sb.AppendFormat("[{0}经验]", amount);
				}
				if (element.StartsWith("SK")) {
					var amount = int.Parse(element.Substring(2));
					sb.AppendFormat("[计杀{0}]", amount);
				}
				if (element.StartsWith("SS")) {
					var amount = int.Parse(element.Substring(2));
					sb.AppendFormat("[计成{0}]", amount);
				}
			}

			return skill.Description + "\n" + sb;
		}

		/// <summary>
		/// Reads the first "R" token of Condition as a distance; "L3;R2" gives 2, and a skill with
		/// no R token has range 0.
		/// </summary>
		public static int GetRange(this Skill skill) {
			var range = skill.Condition.Split(';').Where(s => s.StartsWith("R")).FirstOrDefault();
			return range == null ? 0 : int.Parse(range.Substring(1));
		}

		/// <summary>
		/// The central test used by every method below: true when some owned skill is matched by
		/// Adapt to the id and its conditions pass for this general.
		/// </summary>
		public static bool AdaptSkill(this General general, short id) {
			return general.Skills.Any(s => s.Adapt(id) && s.CanUseByGeneral(general));
		}

		/// <summary>
		/// True if any general in the array qualifies; an empty array gives false.
		/// </summary>
		public static bool AdaptSkill(this General[] generals, short id) {
			return generals.Any(g => g.AdaptSkill(id));
		}

		/// <summary>
		/// Returns the first qualifying general in array order through out, or null when none
		/// qualifies; callers use it as the buff source id or to locate the holder's army.
		/// </summary>
		public static bool AdaptSkill(this General[] generals, short id, out General general) {
			general = generals.FirstOrDefault(g => g.AdaptSkill(id));
			return general != null;
		}

		/// <summary>
		/// Keeps skills whose Type shares at least one flag bit with type and that the general may
		/// use, highest Score first.
		/// </summary>
		public static Skill[] GetAvailableSkillsByType(this General general, SkillType type) {
			return general.Skills.Where(s => (s.Type & type) > 0 && s.CanUseByGeneral(general)).OrderByDescending(s => s.Score).ToArray();
		}

		/// <summary>
		/// Ranks the kingdom's generals by MilitaryScore, but the 9999 bonus puts holders of skill
		/// 27 or 86 ahead of almost everyone; fewer than count are returned if the kingdom has
		/// fewer generals.
		/// </summary>
		public static List<General> AI_ApplyLeaderForKingdom(Data.Kingdom kingdom, int count) {
			return kingdom.GetGenerals().OrderByDescending(g => g.MilitaryScore + (g.AdaptSkill(27) || g.AdaptSkill(86) ? 9999 : 0)).Take(count).ToList();
		}

		/// <summary>
		/// Only ever sets aiLeadGrant to true, when the player army's general has skill 97 and the
		/// fight is outside a castle; otherwise the caller's value is left as it was.
		/// </summary>
		public static void AI_ApplyFightStart(Fight fight, ref bool aiLeadGrant) {

			var attackGeneral = fight.PlayerArmy.General.Data;

			if (attackGeneral.AdaptSkill(97) && !fight.InCastle) {
				aiLeadGrant = true;
			}
		}

		/// <summary>
		/// Appends the extra strategies the general gains from skills 2 and 3 to the caller's list.
		/// </summary>
		public static void ApplyBattleStrategies(GeneralWrapper generalWrap, IList<BattleStrategy> strategies) {
			var general = generalWrap.Data;

			if (general.AdaptSkill(2)) {
				strategies.Add(BattleStrategy.Chain);
			}

			if (general.AdaptSkill(3)) {
				strategies.Add(BattleStrategy.False);
			}
		}

		/// <summary>
		/// Adjusts the success percentage in a fixed order, so later steps win over earlier ones:
		/// skill 125 sets 100, but a target with skill 31 and higher intelligence, or skill 60
		/// inside a castle, still forces 0. Each additive step is clamped to 0..100.
		/// </summary>
		public static void ApplyBattleStrategySuccessRate(BattleArmy caster, BattleArmy target, BattleStrategy strategy, ref int rate) {
			var general = caster.General.Data;
			var targetGeneral = target.General.Data;
			var friendGenerals = caster.Corps.ActiveArmies.Select(g => g.General.Data).ToArray();
			var targetFriendGenerals = target.Corps.ActiveArmies.Select(g => g.General.Data).ToArray();

			if (general.AdaptSkill(125)) {
				rate = 100;
			}

			if (general.AdaptSkill(12)) {
				rate = GameMath.Clamp(rate + 40, 0, 100);
			}

			// Skill 18 works both ways, adding 10 on the caster's side and taking 10 on the
			// target's side, so when both corps have it the two cancel unless clamping intervenes.
			if (friendGenerals.AdaptSkill(18)) {
				rate = GameMath.Clamp(rate + 10, 0, 100);
			}

			if (targetGeneral.AdaptSkill(31) && general.Intelligence < targetGeneral.Intelligence) {
				rate = 0;
			}

			if (targetGeneral.AdaptSkill(32) || targetFriendGenerals.AdaptSkill(18)) {
				rate = GameMath.Clamp(rate - 10, 0, 100);
			}

			if (targetFriendGenerals.AdaptSkill(24)) {
				rate = GameMath.Clamp(rate - 20, 0, 100);
			}

			// Skill 23 lets the target side defend with its holder's intelligence. The
			// intelligence fix is computed against that holder and against the actual target, and
			// if the holder's value is lower the rate drops by the gap; 12 against 20 lowers it by
			// 8. This step never raises the rate.
			General targetStrategyFitGeneral;
			if (targetFriendGenerals.AdaptSkill(23, out targetStrategyFitGeneral)) {
				var a = CoreMethod.Battle_StrategySuccessRateIntelligenceFix(general.Intelligence, targetStrategyFitGeneral.Intelligence);
				var b = CoreMethod.Battle_StrategySuccessRateIntelligenceFix(general.Intelligence, targetGeneral.Intelligence);

				if (a < b) {
					rate = GameMath.Clamp(rate + a - b, 0, 100);
				}
			}

			// Skill 59 lets Hit and Trap compare the caster's Force instead of Intelligence; only
			// a better result counts, added as a - b.
			if (general.AdaptSkill(59)) {
				if (strategy == BattleStrategy.Hit || strategy == BattleStrategy.Trap) {
					var a = CoreMethod.Battle_StrategySuccessRateIntelligenceFix(general.Force, targetGeneral.Intelligence);
					var b = CoreMethod.Battle_StrategySuccessRateIntelligenceFix(general.Intelligence, targetGeneral.Intelligence);

					if (a > b) {
						rate = GameMath.Clamp(rate + a - b, 0, 100);
					}
				}
			}

			// Skill 96 treats the caster as 20 points smarter against a target of the other sex,
			// and again adds only a positive difference.
			if (general.AdaptSkill(96)) {
				if (general.Sex != targetGeneral.Sex) {
					var a = CoreMethod.Battle_StrategySuccessRateIntelligenceFix(general.Intelligence + 20, targetGeneral.Intelligence);
					var b = CoreMethod.Battle_StrategySuccessRateIntelligenceFix(general.Intelligence, targetGeneral.Intelligence);

					if (a > b) {
						rate = GameMath.Clamp(rate + a - b, 0, 100);
					}
				}
			}

			if (targetGeneral.AdaptSkill(60)) {
				if (target.Terrain == TerrainType.Castle) {
					rate = 0;
				}
			}
		}

		/// <summary>
		/// Skill 34 first cuts the cost by 20 percent; skill 22 then checks affordability against
		/// that reduced cost and, with odds from GameMath.Rate(intelligence / 3, 100), makes the
		/// strategy free. That intelligence is the wrapper's, not Data's, and integer division
		/// gives 30 for intelligence 92.
		/// </summary>
		public static int ApplyBattleStrategyCost(BattleArmy caster, int cost) {
			var general = caster.General.Data;

			if (general.AdaptSkill(34)) {
				cost = GameMath.UpdateByPercent(cost, -20);
			}

			if (general.AdaptSkill(22)) {
				if (caster.ActionPoint >= cost) {
					if (GameMath.Rate(caster.General.Intelligence / 3, 100)) {
						cost = 0;
					}
				}
			}


			return cost;
		}

		/// <summary>
		/// Can only turn useable on, never off; the caller's verdict passes through unchanged when
		/// no skill applies.
		/// </summary>
		public static bool ApplyBattleStrategyUsable(BattleArmy caster, BattleArmy target, BattleStrategy strategy, BattleArmy[] roundFriends, bool useable) {

			var casterGeneral = caster.General.Data;
			var targetGeneral = target.General.Data;

			if (casterGeneral.AdaptSkill(37)) {
				if (strategy == BattleStrategy.Chain) {
					// Skill 37 allows Chain when at least one round friend stands outside a
					// castle.
					if (roundFriends.Count(f => f.Terrain != TerrainType.Castle) > 0) {
						useable = true;
					}
				}
			}

			if (casterGeneral.AdaptSkill(30)) {
				if (strategy == BattleStrategy.False) {
					useable = true;
				}
			}

			// Skill 65 allows Together when the target and at least one round friend are of a
			// different sex from the caster.
			if (casterGeneral.AdaptSkill(65)) {
				if (strategy == BattleStrategy.Together) {
					if (targetGeneral.Sex != casterGeneral.Sex && roundFriends.Count(f => f.General.Data.Sex != casterGeneral.Sex) > 0) {
						useable = true;
					}
				}
			}

			return useable;
		}

		/// <summary>
		/// Applies effects after the outcome is known. Skill 39 adds one intelligence to the
		/// returned self buff on each failure. Skill 93 drains 5 target stamina on success, never
		/// below 1. Skill 64 has 30 in 100 odds to debuff a non-leader target after a successful
		/// False.
		/// </summary>
		public static void ApplyBattleStrategySuccess(BattleArmy caster, BattleArmy target, BattleStrategy strategy, ref bool success) {
			var general = caster.General;
			var targetGeneral = target.General;

			if (general.Data.AdaptSkill(39)) {
				if (!success) {
					var buff = general.AddBuff(general.Data.Id, BuffSource.Skill, 39, BuffType.Self, false);
					buff.Intelligence++;
				}
			}

			if (general.Data.AdaptSkill(93)) {
				if (success) {
					targetGeneral.CurrentStamina = GameMath.Clamp(targetGeneral.CurrentStamina - 5, 1, 99999);
				}
			}

			if (general.Data.AdaptSkill(64)) {
				if (success) {
					if (strategy == BattleStrategy.False) {
						if (!target.IsLeader) {
							if (GameMath.Rate(30, 100)) {
								targetGeneral.AddBuff(general.Data.Id, BuffSource.Skill, 64, BuffType.Debuff, false);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Skill 4 adds one cell, and skill 300 adds another when its holder, possibly the caster
		/// itself, is within that skill's own range of the caster, so the two can stack to +2.
		/// </summary>
		public static int ApplyBattleStrategyCastRange(BattleArmy caster, int range) {
			var general = caster.General;
			var generals = caster.Corps.ActiveArmies.Select(g => g.General.Data).ToArray();

			if (general.Data.AdaptSkill(4)) {
				range++;
			}

			General generalHaveSkill300;
			if (generals.AdaptSkill(300, out generalHaveSkill300)) {
				var skill = GameData.GetSkillById(300);
				// The holder was found among the corps' active armies, so GetArmyByGeneralId is
				// expected to find its army in the same corps.
				var relativeArmy = caster.Corps.GetArmyByGeneralId(generalHaveSkill300.Id);
				if (Point.Range(relativeArmy.Location, caster.Location) <= skill.GetRange()) {
					range++;
				}
			}

			return range;
		}

		/// <summary>
		/// Entries are changed in place and damages is enumerated many times, so it must yield the
		/// same objects on every pass. Multipliers run in this order: skill 13 doubles fire, 33
		/// adds 20 percent, 94 adds 30 percent, the target side's 301 halves fire and 202 cuts 30
		/// percent, then per-receiver 108 and 40. Example: a fire loss of 100 with 13 and 33
		/// becomes 200, then 240, and 301 on the target side brings it to 120.
		/// </summary>
		public static void ApplyBattleStrategyDamage(BattleArmy caster, BattleArmy target, BattleStrategy strategy, IEnumerable<BattleStrategyDamage> damages) {
			var general = caster.General.Data;
			var generals = caster.Corps.ActiveArmies.Select(g => g.General.Data).ToArray();
			var targetGeneral = target.General.Data;
			var targetGenerals = target.Corps.ActiveArmies.Select(g => g.General.Data).ToArray();

			// Skill 14's extra SelfArmyReduce goes to the entry marked as main target; if none is
			// marked, skill 14 does nothing.
			var selfTarget = damages.FirstOrDefault(d => d.IsMainTarget);
			if (general.AdaptSkill(13)) {
				if (strategy == BattleStrategy.Fire || strategy == BattleStrategy.FireArrow || strategy == BattleStrategy.Flame) {
					foreach (var damage in damages) {
						if (damage.ArmyReduce > 0) {
							damage.ArmyReduce *= 2;
						}

						if (damage.FoodReduce > 0) {
							damage.FoodReduce *= 2;
						}
					}
				}
			}

			// Skill 14 needs some army loss in total and looks at the damage after skill 13 only.
			// The target general itself adds Rand(90, 100); otherwise any friend of the target
			// adds Rand(40, 50), and the two never stack.
			if (damages.Sum(d => d.ArmyReduce) > 0 && selfTarget != null) {
				if (targetGeneral.AdaptSkill(14)) {
					selfTarget.SelfArmyReduce += GameMath.Rand(90, 100);
				} else if (targetGenerals.AdaptSkill(14)) {
					selfTarget.SelfArmyReduce += GameMath.Rand(40, 50);
				}
			}

			if (generals.AdaptSkill(33)) {
				foreach (var damage in damages) {
					if (damage.ArmyReduce > 0) {
						damage.ArmyReduce = GameMath.UpdateByPercent(damage.ArmyReduce, 20);
					}

					if (damage.FoodReduce > 0) {
						damage.FoodReduce = GameMath.UpdateByPercent(damage.FoodReduce, 20);
					}
				}
			}

			// Skill 21 gives back half the inflicted loss, rounded down (75 gives 37), and only on
			// entries with no SelfArmyReduce, which depends on skill 14 having run first.
			if (general.AdaptSkill(21)) {
				foreach (var damage in damages) {
					if (damage.ArmyReduce > 0 && damage.SelfArmyReduce <= 0) {
						damage.SelfArmyRestore = damage.ArmyReduce / 2;
					}
				}
			}

			if (general.AdaptSkill(94)) {
				foreach (var damage in damages) {
					if (damage.ArmyReduce > 0) {
						damage.ArmyReduce = GameMath.UpdateByPercent(damage.ArmyReduce, 30);
					}

					if (damage.FoodReduce > 0) {
						damage.FoodReduce = GameMath.UpdateByPercent(damage.FoodReduce, 30);
					}

					// Skill 94 also extends any existing stop by one turn; entries with StopTurn 0
					// stay unstopped.
					if (damage.StopTurn > 0) {
						damage.StopTurn++;
					}
				}
			}

			if (targetGenerals.AdaptSkill(301)) {
				if (strategy == BattleStrategy.Fire || strategy == BattleStrategy.Flame || strategy == BattleStrategy.FireArrow) {
					foreach (var damage in damages) {
						if (damage.ArmyReduce > 0) {
							damage.ArmyReduce /= 2;
						}

						if (damage.FoodReduce > 0) {
							damage.FoodReduce /= 2;
						}
					}
				}
			}

			if (targetGenerals.AdaptSkill(202)) {
				foreach (var damage in damages) {
					if (damage.ArmyReduce > 0) {
						damage.ArmyReduce = GameMath.UpdateByPercent(damage.ArmyReduce, -30);
					}

					if (damage.FoodReduce > 0) {
						damage.FoodReduce = GameMath.UpdateByPercent(damage.FoodReduce, -30);
					}

					if (damage.StaminaReduce > 0) {
						damage.StaminaReduce = GameMath.UpdateByPercent(damage.StaminaReduce, -30);
					}
				}
			}

			// These checks use each entry's own receiver, so they apply per army hit, after all
			// earlier scaling: skill 108 doubles Fire and Flame loss, and skill 40 cancels any
			// stop.
			foreach (var damage in damages) {
				if (damage.Receiver.General.Data.AdaptSkill(108)) {
					if (strategy == BattleStrategy.Fire || strategy == BattleStrategy.Flame) {
						if (damage.ArmyReduce > 0) {
							damage.ArmyReduce *= 2;
						}
					}
				}
				if (damage.Receiver.General.Data.AdaptSkill(40)) {
					if (damage.StopTurn > 0) {
						damage.StopTurn = 0;
					}
				}
			}
		}

		/// <summary>
		/// Runs once per turn for the corps about to act: per-army skills first, then corps-wide
		/// skills, which use the first holder found as the buff source. Auras hit opposing armies
		/// within the skill's GetRange, and some of them only hit generals of the other sex or
		/// armies outside a castle.
		/// </summary>
		public static void ApplyBattleTurnStart(BattleCorps currentCorps) {
			var currentGenerals = currentCorps.ActiveArmies.Select(a => a.General).ToArray();
			var currentCorpsGenerals = currentGenerals.Select(g => g.Data).ToArray();
			var opponentGenerals = currentCorps.OpponentCorps.ActiveArmies.Select(g => g.General).ToArray();
			foreach (var army in currentCorps.ActiveArmies) {
				var generalWrap = army.General;
				var general = generalWrap.Data;

				// Skill 15 skips date 0, so the intelligence gain starts from the second battle
				// day.
				if (general.AdaptSkill(15) && currentCorps.Battle.Date > 0) {
					var buff = generalWrap.AddBuff(general.Id, BuffSource.Skill, 15, BuffType.Self, false);
					buff.Intelligence++;
				}

				if (general.AdaptSkill(113)) {
					var buff = generalWrap.AddBuff(general.Id, BuffSource.Skill, 113, BuffType.Self, false);
					// Skill 113 rolls Rand(50, 200) minus 100 as a percent of base intelligence:
					// intelligence 80 with a roll of 70 gives -24, and a roll of 150 gives +40.
					buff.Intelligence = general.Intelligence * (GameMath.Rand(50, 200) - 100) / 100;
				}

				if (general.AdaptSkill(27)) {
					// Skill 27 forbids attacking from a castle unless the army is the last active
					// one in its corps; outside a castle it can always attack.
					army.CanAttack = (army.Terrain != TerrainType.Castle || currentCorps.ActiveArmies.Length == 1);
				}

				if (general.AdaptSkill(115)) {
					var skill = GameData.GetSkillById(115);
					var range = currentCorps.OpponentCorps.ActiveArmies.Where(a => Point.Range(a.Location, army.Location) <= skill.GetRange()
																			  && a.General.Data.Sex != generalWrap.Data.Sex
																			  && a.Terrain != TerrainType.Castle);

					foreach (var item in range) {
						var buff = item.General.AddBuff(generalWrap.Data.Id, BuffSource.Skill, 115, BuffType.Debuff, false);
						buff.Intelligence -= 2;
					}
				}

				if (general.AdaptSkill(116)) {
					var skill = GameData.GetSkillById(116);
					var range = currentCorps.OpponentCorps.ActiveArmies.Where(a => Point.Range(a.Location, army.Location) <= skill.GetRange()
																			  && a.General.Data.Sex != generalWrap.Data.Sex
																			  && a.Terrain != TerrainType.Castle);

					foreach (var item in range) {
						var buff = item.General.AddBuff(general.Id, BuffSource.Skill, 116, BuffType.Debuff, false);
						buff.Force -= 2;
					}
				}

				if (general.AdaptSkill(117)) {
					var skill = GameData.GetSkillById(117);
					var range = currentCorps.OpponentCorps.ActiveArmies.Where(a => Point.Range(a.Location, army.Location) <= skill.GetRange()
																			  && a.General.Data.Sex != general.Sex
																			  && a.Terrain != TerrainType.Castle);

					foreach (var item in range) {
						var buff = item.General.AddBuff(general.Id, BuffSource.Skill, 117, BuffType.Debuff, false);
						buff.Intelligence = -10;
					}
				}

				if (general.AdaptSkill(118)) {
					var skill = GameData.GetSkillById(118);
					// range is a deferred query, so range.Count() re-runs it and counts the
					// enemies in range at that moment; three of them give the caster +15
					// intelligence.
					var range = currentCorps.OpponentCorps.ActiveArmies.Where(a => Point.Range(a.Location, army.Location) <= skill.GetRange());

					foreach (var item in range) {
						var buff = item.General.AddBuff(general.Id, BuffSource.Skill, 118, BuffType.Debuff, false);
						buff.Intelligence = -5;
					}

					var buff2 = army.General.AddBuff(general.Id, BuffSource.Skill, 118, BuffType.Buff, false);
					buff2.Intelligence = range.Count() * 5;
				}

				if (general.AdaptSkill(119)) {
					var skill = GameData.GetSkillById(119);
					var range = currentCorps.OpponentCorps.ActiveArmies.Where(a => Point.Range(a.Location, army.Location) <= skill.GetRange()
																			  && a.General.Data.Sex != general.Sex);

					foreach (var item in range) {
						var buff = item.General.AddBuff(general.Id, BuffSource.Skill, 119, BuffType.Debuff, false);
						buff.Force = -10;
						buff.Morality = 10;
					}
				}

				if (general.AdaptSkill(120)) {
					var skill = GameData.GetSkillById(120);
					var range = currentCorps.OpponentCorps.ActiveArmies.Where(a => Point.Range(a.Location, army.Location) <= skill.GetRange());

					foreach (var item in range) {
						item.General.AddBuff(general.Id, BuffSource.Skill, 120, BuffType.Debuff, false);
					}
				}

				// Skill 90 moves up to 100 troops from a nearby enemy outside a castle to a
				// friendly army under 1000, limited by what the enemy has and by the room left up
				// to 1000: an enemy with 60 and a friend with 950 move min(100, 60, 50) = 50.
				if (general.AdaptSkill(90)) {
					var skill = GameData.GetSkillById(90);
					// The enemy sort key puts nearer armies first and, at equal distance, the one
					// with more troops.
					var lowArmy = currentCorps.OpponentCorps.ActiveArmies.Where(a => Point.Range(a.Location, army.Location) <= skill.GetRange()
																			  && a.Terrain != TerrainType.Castle)
											  .OrderBy(a => Point.Range(a.Location, army.Location) * 1000 - a.General.Army).FirstOrDefault();
					// The friend's key, troops minus 1000 per cell of distance, sorts by distance
					// first (a larger distance gives a smaller key) and then by fewer troops.
					var highArmy = currentCorps.ActiveArmies.Where(a => Point.Range(a.Location, army.Location) <= skill.GetRange()
																	 && a.General.Army < 1000)
											   .OrderBy(a => a.General.Army - Point.Range(a.Location, army.Location) * 1000).FirstOrDefault();

					if (lowArmy != null && highArmy != null) {
						var value = GameMath.Min(100, lowArmy.General.Army, 1000 - highArmy.General.Army);
						lowArmy.General.Army -= value;
						highArmy.General.Army += value;
					}
				}

				// Skill 92 works only when its holder leads the corps, and then buffs every active
				// general of the corps, the leader included.
				if (general.AdaptSkill(92) && army.IsLeader) {
					foreach (var item in currentGenerals) {
						var buff = item.AddBuff(general.Id, BuffSource.Skill, 92, BuffType.Buff, true);
						buff.Force = 2;
						buff.Intelligence = 2;
						buff.Morality = 2;
					}
				}
			}

			General daughterLeader;
			// Skills 19 and 303 refill nearby armies toward OriginalArmy from corps gold, by up to
			// 100 and 30 troops per army per turn. An army whose fee exceeds the remaining gold is
			// skipped, and later armies may still be paid. Example: OriginalArmy 800 with 650
			// present gives 100 under 19 and 30 under 303.
			if (currentCorpsGenerals.AdaptSkill(19, out daughterLeader)) {
				var daughterArmy = currentCorps.GetArmyByGeneralId(daughterLeader.Id);
				var skill = GameData.GetSkillById(19);
				foreach (var army in currentCorps.ActiveArmies) {
					if (Point.Range(daughterArmy.Location, army.Location) <= skill.GetRange()) {
						var amount = GameMath.Clamp(army.OriginalArmy - army.General.Army, 0, 100);
						var fee = CoreMethod.City_RecruitFee(amount);
						if (amount > 0 && currentCorps.Gold >= fee) {
							army.General.Army += amount;
							currentCorps.Gold -= fee;
						}
					}
				}
			}
			if (currentCorpsGenerals.AdaptSkill(303, out daughterLeader)) {
				var daughterArmy = currentCorps.GetArmyByGeneralId(daughterLeader.Id);
				var skill = GameData.GetSkillById(303);
				foreach (var army in currentCorps.ActiveArmies) {
					if (Point.Range(daughterArmy.Location, army.Location) <= skill.GetRange()) {
						var amount = GameMath.Clamp(army.OriginalArmy - army.General.Army, 0, 30);
						var fee = CoreMethod.City_RecruitFee(amount);
						if (amount > 0 && currentCorps.Gold >= fee) {
							army.General.Army += amount;
							currentCorps.Gold -= fee;
						}
					}
				}
			}

			// Each corps-wide effect below triggers once however many generals share the skill,
			// with the first holder as source id.
			General generalHaveSkill110;
			if (currentCorpsGenerals.AdaptSkill(110, out generalHaveSkill110)) {
				foreach (var item in opponentGenerals) {
					var buff = item.AddBuff(generalHaveSkill110.Id, BuffSource.Skill, 110, BuffType.Debuff, false);
					buff.Force--;
				}
			}

			General generalHaveSkill20;
			if (currentCorpsGenerals.AdaptSkill(20, out generalHaveSkill20)) {
				foreach (var item in currentGenerals) {
					var buff = item.AddBuff(generalHaveSkill20.Id, BuffSource.Skill, 20, BuffType.Buff, false);
					buff.Intelligence = 5;

				}
			}

			General generalHaveSkill304;
			if (currentCorpsGenerals.AdaptSkill(304, out generalHaveSkill304)) {
				foreach (var item in currentGenerals) {
					var buff = item.AddBuff(generalHaveSkill304.Id, BuffSource.Skill, 304, BuffType.Buff, false);
					buff.Intelligence = 2;

				}
			}

			General generalHaveSkill25;
			if (currentCorpsGenerals.AdaptSkill(25, out generalHaveSkill25)) {
				foreach (var item in opponentGenerals) {
					var buff = item.AddBuff(generalHaveSkill25.Id, BuffSource.Skill, 25, BuffType.Debuff, false);
					buff.Intelligence = -5;
				}
			}

			General generalHaveSkill47;
			if (currentCorpsGenerals.AdaptSkill(47, out generalHaveSkill47)) {
				foreach (var item in opponentGenerals) {
					var buff = item.AddBuff(generalHaveSkill47.Id, BuffSource.Skill, 47, BuffType.Debuff, false);
					buff.Force = -5;
				}
			}

			General generalHaveSkill306;
			if (currentCorpsGenerals.AdaptSkill(306, out generalHaveSkill306)) {
				foreach (var item in opponentGenerals) {
					var buff = item.AddBuff(generalHaveSkill306.Id, BuffSource.Skill, 306, BuffType.Debuff, false);
					buff.Intelligence = -2;
				}
			}
		}

		/// <summary>
		/// Runs after the corps acts and re-checks range-based skills against the opposing armies'
		/// current locations.
		/// </summary>
		public static void ApplyBattleTurnEnd(BattleCorps currentCorps) {
			var armies = currentCorps.OpponentCorps.ActiveArmies;
			var leaderArmy = currentCorps.Leader;
			foreach (var army in currentCorps.ActiveArmies) {
				var generalWrap = army.General;
				var general = generalWrap.Data;

				// Skill 91 on a non-leader holds the leader back. Within range, a leader that can
				// attack loses that ability and gets the marker buff. Once out of range, the buffs
				// from this general are cleared from the leader and it may attack again.
				if (general.AdaptSkill(91) && !army.IsLeader) {
					var skill = GameData.GetSkillById(91);
					var inRange = Point.Range(leaderArmy.Location, army.Location) <= skill.GetRange();
					if (inRange && leaderArmy.CanAttack) {

						leaderArmy.CanAttack = false;
						leaderArmy.General.AddBuff(general.Id, BuffSource.Skill, 91, BuffType.Buff, false);
					} else if (!inRange && !leaderArmy.CanAttack && leaderArmy.General.HasBuff(BuffSource.Skill, 91)) {
						leaderArmy.General.ClearBuffByGeneral(general.Id);
						leaderArmy.CanAttack = true;
					}
				}

				if (general.AdaptSkill(117)) {
					ClearSkillOutOfRange(117, army, armies);
				}

				// Skill 118 lowers its holder's gain by 5 for each enemy whose debuff was just
				// removed, not below 0.
				if (general.AdaptSkill(118)) {
					var count = ClearSkillOutOfRange(118, army, armies);
					var buff = army.General.AddBuff(general.Id, BuffSource.Skill, 118, BuffType.Debuff, false);
					buff.Intelligence = GameMath.Clamp(buff.Intelligence - 5 * count, 0, 99999);
				}

				if (general.AdaptSkill(119)) {
					ClearSkillOutOfRange(119, army, armies);
				}

				if (general.AdaptSkill(120)) {
					ClearSkillOutOfRange(120, army, armies);
				}

				// Skill 123 takes 20 troops from every opposing army outside a castle at each turn
				// end after turn 0.
				if (general.AdaptSkill(123)) {
					if (currentCorps.Battle.Turn > 0) {
						foreach (var item in armies) {
							if (item.Terrain != TerrainType.Castle) {
								item.General.Army -= 20;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the skill's buff from affected armies now beyond the caster's range and returns
		/// how many were removed; armies still in range keep theirs.
		/// </summary>
		private static int ClearSkillOutOfRange(short skillId, BattleArmy castArmy, IEnumerable<BattleArmy> affectArmies) {
			var skill = GameData.GetSkillById(skillId);
			var count = 0;
			foreach (var item in affectArmies) {
				if (Point.Range(item.Location, castArmy.Location) > skill.GetRange() && item.General.HasBuff(BuffSource.Skill, skillId)) {
					item.General.ClearBuffBySourceId(BuffSource.Skill, skillId);
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Skill 38 doubles its caster's delayed Ambush damage; the target is not consulted.
		/// </summary>
		public static void ApplyDelayStrategy(BattleDelayStrategy delayDamage, BattleArmy target) {
			var general = delayDamage.CastGeneral;
			if (general.AdaptSkill(38) && delayDamage.Strategy == BattleStrategy.Ambush) {
				delayDamage.Damage *= 2;
			}
		}

		/// <summary>
		/// Order matters: fixed buffs first, then skill 201 through the after-move hook for each
		/// army, then a turn start and end for each corps, so range auras exist before anyone
		/// moves.
		/// </summary>
		public static void ApplyBattleStart(Battle battle) {
			foreach (var army in battle.AllActiveArmies) {
				var generalWrap = army.General;
				var general = generalWrap.Data;

				if (general.AdaptSkill(50)) {
					if (army.Corps.Side == BattleSide.Defence) {
						// Skill 50 applies only to armies of the defending corps.
						var buff = generalWrap.AddBuff(general.Id, BuffSource.Skill, 50, BuffType.Self, true);
						buff.Force = 5;
						buff.Intelligence = 5;
					}
				}

				// Skill 200 gives +4 force and intelligence twice, once to a non-leader holder and
				// once to its corps leader.
				if (general.AdaptSkill(200)) {
					if (!army.IsLeader) {
						var buff = generalWrap.AddBuff(general.Id, BuffSource.Skill, 200, BuffType.Self, true);
						buff.Force = 4;
						buff.Intelligence = 4;

						var buff2 = army.Corps.Leader.General.AddBuff(general.Id, BuffSource.Skill, 200, BuffType.Buff, true);
						buff2.Force = 4;
						buff2.Intelligence = 4;
					}
				}

				ApplyBattleArmySkillAfterMove(army, army.Location);
			}

			ApplyBattleTurnStart(battle.AttackCorps);
			ApplyBattleTurnEnd(battle.AttackCorps);
			ApplyBattleTurnStart(battle.DefendCorps);
			ApplyBattleTurnEnd(battle.DefendCorps);
		}

		/// <summary>
		/// When an army leaves Active, ClearBuffByGeneral is called with its general's id on every
		/// remaining active army, so buffs sourced from that general end with it; a skill 91 holder
		/// also lets the leader attack again.
		/// </summary>
		public static void ApplyBattleArmyStatusChange(BattleArmy currentArmy) {
			if (currentArmy.Status != BattleArmyStatus.Active) {
				var leaderArmy = currentArmy.Corps.Leader;
				var general = currentArmy.General.Data;
				if (general.AdaptSkill(91)) {
					if (leaderArmy.General.HasBuff(BuffSource.Skill, 91)) {
						leaderArmy.CanAttack = true;
					}
				}

				foreach (var army in currentArmy.Corps.Battle.AllActiveArmies) {
					army.General.ClearBuffByGeneral(general.Id);
				}
			}
		}

		/// <summary>
		/// Each terrain reduction keeps the cost at 1 or more, so forest cost 3 with skill 26
		/// becomes 2. Skill 66 then replaces the cost with the plain-terrain cost for the army's
		/// type and size, overriding earlier reductions. The skill 120 debuff adds 2 last, after
		/// any floor.
		/// </summary>
		public static void ApplyBattleMoveActionPoint(BattleArmy army, TerrainType terrain, ref int actionPoint) {
			var general = army.General.Data;

			if (general.AdaptSkill(56)) {
				if (terrain == TerrainType.Plain) {
					actionPoint = GameMath.Clamp(actionPoint - 1, 1, 99999);
				}
			}

			if (general.AdaptSkill(26) || general.AdaptSkill(79)) {
				if (terrain == TerrainType.Forest || terrain == TerrainType.Mounain) {
					actionPoint = GameMath.Clamp(actionPoint - 1, 1, 99999);
				}
			}

			if (general.AdaptSkill(57) || general.AdaptSkill(108)) {
				if (terrain == TerrainType.River) {
					actionPoint = GameMath.Clamp(actionPoint - 1, 1, 99999);
				}
			}

			if (general.AdaptSkill(66)) {
				actionPoint = CoreMethod.Battle_MoveActionPoint(army.General.Data.ArmyType, army.General.Army, TerrainType.Plain);
			}

			if (army.General.HasBuff(BuffSource.Skill, 120)) {
				actionPoint = actionPoint + 2;
			}
		}

		/// <summary>
		/// Skill 63 anywhere in the corps raises its action points by 20 percent, once however many
		/// generals hold it.
		/// </summary>
		public static int ApplyBattleActionPoint(BattleCorps corps, int point) {
			var generals = corps.ActiveArmies.Select(a => a.General.Data).ToArray();

			if (generals.AdaptSkill(63)) {
				point = GameMath.UpdateByPercent(point, 20);
			}

			return point;
		}

		/// <summary>
		/// The cap starts at the general's Activity; skill 1 adds 10.
		/// </summary>
		public static int ApplyBattleArmyMaxActionPoint(BattleArmy army) {
			var general = army.General.Data;

			var v = general.Activity;
			if (general.AdaptSkill(1)) {
				v += 10;
			}

			return v;
		}

		/// <summary>
		/// Refreshes the skill 201 aura for the moved army only: within the holder's range it gets
		/// +2 force and intelligence, otherwise the buff is removed.
		/// </summary>
		public static void ApplyBattleArmySkillAfterMove(BattleArmy army, Data.Point previousLocation) {
			var general = army.General.Data;
			var generalWraps = army.Corps.ActiveArmies.Select(a => a.General).ToArray();
			var generals = generalWraps.Select(g => g.Data).ToArray();

			General generalHaveSkill201;
			if (generals.AdaptSkill(201, out generalHaveSkill201)) {
				var relativeArmy = army.Corps.GetArmyByGeneralId(generalHaveSkill201.Id);
				var skill = GameData.GetSkillById(201);

				if (Point.Range(army.Location, relativeArmy.Location) <= skill.GetRange()) {
					var buff = army.General.AddBuff(generalHaveSkill201.Id, BuffSource.Skill, 201, BuffType.Buff, false);
					buff.Intelligence = 2;
					buff.Force = 2;
				} else {
					army.General.ClearBuffBySourceId(BuffSource.Skill, 201);
				}
			}
		}

		/// <summary>
		/// Applies each duelist's start-of-duel skills. Most buffs are guarded by HasBuff, so a
		/// repeated call does not stack them, but 72 and the damage-rate changes from 11, 54, 55,
		/// 84 and 100 are not guarded.
		/// </summary>
		public static void ApplyDuelStart(Duel duel) {
			_duelUsedSkillGenerals.Clear();

			foreach (var general in duel.AllGenerals) {
				var attackGeneralWrap = general.General;
				var attackGeneral = attackGeneralWrap.Data;
				var defenceGeneralWrap = duel.GetGeneralBySide(Duel.GetOpponentSide(general.Side)).General;

				if (attackGeneral.AdaptSkill(51)) {
					if (!attackGeneralWrap.HasBuff(BuffSource.Skill, 51)) {
						var buff = attackGeneralWrap.AddBuff(attackGeneral.Id, BuffSource.Skill, 51, BuffType.Self, false);
						buff.Force = 20;
					}
				}

				if (attackGeneral.AdaptSkill(85)) {
					if (!defenceGeneralWrap.HasBuff(BuffSource.Skill, 85)) {
						var buff = defenceGeneralWrap.AddBuff(attackGeneral.Id, BuffSource.Skill, 85, BuffType.Debuff, false);
						buff.Force -= 8;
					}
				}

				if (attackGeneral.AdaptSkill(102)) {
					if (defenceGeneralWrap.Data.Sex != attackGeneralWrap.Data.Sex) {
						if (!attackGeneralWrap.HasBuff(BuffSource.Skill, 102)) {
							var buff = attackGeneralWrap.AddBuff(attackGeneral.Id, BuffSource.Skill, 102, BuffType.Self, false);
							// Skill 102 lifts the holder to the opponent's force plus 20 against
							// the other sex: 70 against 80 gives +30, and a holder already 20 or
							// more above gets 0.
							buff.Force = GameMath.Clamp(defenceGeneralWrap.Force + 20 - attackGeneral.Force, 0, 99999);
						}
					}
				}

				if (attackGeneral.AdaptSkill(104)) {
					if (!defenceGeneralWrap.HasBuff(BuffSource.Skill, 104)) {
						var buff = defenceGeneralWrap.AddBuff(attackGeneral.Id, BuffSource.Skill, 104, BuffType.Debuff, false);
						buff.Force = -5;
						buff.Intelligence = -5;
						buff.Morality = -5;
						buff.Loyal = -5;
					}
				}

				if (attackGeneral.AdaptSkill(107)) {
					if (!defenceGeneralWrap.HasBuff(BuffSource.Skill, 107)) {
						var buff = defenceGeneralWrap.AddBuff(attackGeneral.Id, BuffSource.Skill, 107, BuffType.Debuff, false);
						// Skill 107 sets the debuff's force to the holder's current force minus
						// the opponent's base force; 90 and 70 give 20.
						buff.Force = attackGeneralWrap.Force - defenceGeneralWrap.Data.Force;
					}
				}

				if (attackGeneral.AdaptSkill(109) && attackGeneralWrap.Force < defenceGeneralWrap.Force) {
					if (!defenceGeneralWrap.HasBuff(BuffSource.Skill, 109)) {
						var buff = attackGeneralWrap.AddBuff(attackGeneral.Id, BuffSource.Skill, 109, BuffType.Self, false);
						// Skill 109 applies only when the holder is weaker, and fills the gap up
						// to the opponent's current force.
						buff.Force = defenceGeneralWrap.Force - attackGeneralWrap.Data.Force;
					}
				}

				if (attackGeneral.AdaptSkill(112)) {
					if (!attackGeneralWrap.HasBuff(BuffSource.Skill, 112)) {
						var buff = attackGeneralWrap.AddBuff(attackGeneral.Id, BuffSource.Skill, 112, BuffType.Self, false);
						// Skill 112 sets each stat to the opponent's current value minus the
						// holder's base value plus 20; force 70 against 85 gives +35.
						buff.Force = defenceGeneralWrap.Force - attackGeneralWrap.Data.Force + 20;
						buff.Intelligence = defenceGeneralWrap.Intelligence - attackGeneralWrap.Data.Intelligence + 20;
						buff.Morality = defenceGeneralWrap.Morality - attackGeneralWrap.Data.Morality + 20;
					}
				}

				if (attackGeneral.AdaptSkill(72)) {
					var buff = attackGeneralWrap.AddBuff(attackGeneral.Id, BuffSource.Skill, 72, BuffType.Self, false);
					buff.Force = 10;
				}

				if (attackGeneral.AdaptSkill(11)) {
					foreach (var rate in general.CommandDamageRate.Values) {
						rate.AttackRate += 50;
					}
				}

				if (attackGeneral.AdaptSkill(54)) {
					foreach (var rate in general.CommandDamageRate.Values) {
						rate.AttackHitRate += 15;
					}
				}

				if (attackGeneral.AdaptSkill(55)) {
					general.CommandDamageRate[DuelCommand.Ctritical].AttackHitRate += 20;
				}

				if (attackGeneral.AdaptSkill(84)) {
					foreach (var rate in general.CommandDamageRate.Values) {
						rate.DefenceHitRate += 20;
						rate.AttackRate += 50;
						rate.DefenceRate -= 50;
					}
				}

				if (attackGeneral.AdaptSkill(100)) {
					// Skill 100 scales with the force lead: 10 plus the lead, clamped to 10..40,
					// so 85 against 70 gives 25 on both rates.
					var value = GameMath.Clamp(10 + attackGeneralWrap.Force - defenceGeneralWrap.Force, 10, 40);
					foreach (var rate in general.CommandDamageRate.Values) {
						rate.AttackRate += value;
						rate.DefenceRate += value;
					}
				}
			}
		}

		/// <summary>
		/// Called each duel turn and compares with the previous turn through the static fields; for
		/// skills 46 and 75, turn 1 only stores the total.
		/// </summary>
		public static void ApplyDuelTurn(Duel duel) {

			var totalStamina = duel.AllGenerals.Sum(g => g.General.CurrentStamina);

			foreach (var general in duel.AllGenerals) {
				var generalWrap = general.General;
				var opponentGeneralWrap = general.OpponentGeneral.General;

				if (generalWrap.Data.AdaptSkill(52)) {
					// Skill 52 gives its holder the first action on turn 1; if both duelists have
					// it, the later one in AllGenerals wins.
					if (duel.Turn == 1) {
						duel.CurrentActionSide = general.Side;
					}
				}

				// Skill 74 adds 8 action points every turn and then recomputes which side attacks.
				if (generalWrap.Data.AdaptSkill(74)) {
					general.ActionPoint += 8;
					duel.JudgeAttackSide();
				}

				if (generalWrap.Data.AdaptSkill(46)) {
					if (duel.Turn > 1 && totalStamina < _totalDuelAmount) {
						var buff = opponentGeneralWrap.AddBuff(generalWrap.Data.Id, BuffSource.Skill, 46, BuffType.Debuff, false);
						buff.Force--;
					}
				}

				if (generalWrap.Data.AdaptSkill(75)) {
					if (duel.Turn > 1 && totalStamina < _totalDuelAmount) {
						var buff = generalWrap.AddBuff(generalWrap.Data.Id, BuffSource.Skill, 75, BuffType.Buff, false);
						buff.Force += 2;
					}
				}

				// Skill 77 triggers on the turn current stamina first drops below half: on turn 1
				// if already below, later only when the stored value was at or above half. With
				// Stamina 100, going from 55 to 45 triggers and going from 45 to 40 does not.
				if (generalWrap.Data.AdaptSkill(77)) {
					var sideIndex = GameMath.Clamp((int)general.Side - 1, 0, 1);
					var currentStamina = generalWrap.CurrentStamina;
					var half = generalWrap.Stamina / 2;
					if ((duel.Turn == 1 && currentStamina < half) || (duel.Turn > 1 && _totalGeneralAmounts[sideIndex] >= half && currentStamina < half)) {
						// Walks the commands from Attack to Item by enum value, so every value in
						// between must be a key of CommandDamageRate.
						for (var i = DuelCommand.Attack; i <= DuelCommand.Item; i++) {
							var rate = general.CommandDamageRate[i];
							rate.AttackRate += 30;
							rate.DefenceRate += 30;
						}
					}

					_totalGeneralAmounts[sideIndex] = currentStamina;
				}
			}

			_totalDuelAmount = totalStamina;
		}

		/// <summary>
		/// Only the winner's skill 78 is checked, adding a +5 force self buff; the loser gets
		/// nothing here.
		/// </summary>
		public static void ApplyDuelEnd(Duel duel) {
			var winnerWrap = duel.Winner.General;

			if (winnerWrap.Data.AdaptSkill(78)) {
				var buff = duel.Winner.General.AddBuff(winnerWrap.Data.Id, BuffSource.Skill, 78, BuffType.Self, true);
				buff.Force += 5;
			}
		}

		/// <summary>
		/// Skill 88 takes a quarter of the damage off the return damage. Skill 48 cancels a hit
		/// that would take the defender below zero and sets stamina to half its maximum, once per
		/// duel; damage is then 0, so 305 cannot follow. Skill 305 has damage / 2 in 100 odds,
		/// outside Ctritical, to make the hit equal the remaining stamina, so 40 damage gives 20.
		/// </summary>
		public static void ApplyDuelDamage(DuelGeneral attacker, DuelGeneral defender, DuelCommand command, ref int damage, ref int returnDamage) {
			var attackGeneral = attacker.General.Data;
			var defenceGeneral = defender.General.Data;

			if (attackGeneral.AdaptSkill(88)) {
				returnDamage -= damage / 4;
			}

			if (defenceGeneral.AdaptSkill(48)) {
				if (!_duelUsedSkillGenerals.Contains(defenceGeneral)) {
					if (defender.General.CurrentStamina - damage < 0) {
						damage = 0;
						defender.General.CurrentStamina = defender.General.Stamina / 2;
						_duelUsedSkillGenerals.Add(defenceGeneral);
					}
				}
			}

			if (attackGeneral.AdaptSkill(305)) {
				if (command != DuelCommand.Ctritical) {
					if (GameMath.Rate(damage / 2, 100)) {
						damage = defender.General.CurrentStamina;
					}
				}
			}
		}

		/// <summary>
		/// Resets the per-side damage counters for skill 98; called at every fight start.
		/// </summary>
		static void Init() {
			_fightKillArmy.Clear();
			_fightKillArmy.Add(FightSide.Attacker, 0);
			_fightKillArmy.Add(FightSide.Defender, 0);
		}

		/// <summary>
		/// Applies start-of-fight skills for each army against its own opponent, and nothing checks
		/// HasBuff, so each call adds again. Order matters within the rate tables: skill 108 sets
		/// every non-General DefenceRate to 90, dropping earlier additions such as 61's, while
		/// later 86 and 100 add on top.
		/// </summary>
		public static void ApplyFightStart(Fight fight) {
			Init();

			foreach (var fightArmy in fight.Armies) {
				// Only skill 106 uses this list: a holder anywhere in the corps gives this army
				// +15 dodge.
				var generals = fightArmy.BattleArmy.Corps.ActiveArmies.Select(g => g.General.Data).ToArray();
				var generalWrap = fightArmy.General;
				var general = generalWrap.Data;
				var opponentGeneralWrap = fightArmy.OpponentArmy.General;

				if (general.AdaptSkill(51)) {
					var buff = generalWrap.AddBuff(general.Id, BuffSource.Skill, 51, BuffType.Self, false);
					buff.Force = 20;
				}

				if (general.AdaptSkill(85)) {
					var buff = opponentGeneralWrap.AddBuff(general.Id, BuffSource.Skill, 85, BuffType.Debuff, false);
					buff.Force -= 8;
				}

				if (general.AdaptSkill(102)) {
					if (opponentGeneralWrap.Data.Sex != generalWrap.Data.Sex) {
						var buff = generalWrap.AddBuff(general.Id, BuffSource.Skill, 102, BuffType.Self, false);
						buff.Force = GameMath.Clamp(opponentGeneralWrap.Force + 20 - general.Force, 0, 99999);
					}
				}

				if (general.AdaptSkill(104)) {
					var buff = opponentGeneralWrap.AddBuff(general.Id, BuffSource.Skill, 104, BuffType.Debuff, false);
					buff.Force = -5;
					buff.Intelligence = -5;
					buff.Morality = -5;
					buff.Loyal = -5;
				}

				if (general.AdaptSkill(107)) {
					var buff = opponentGeneralWrap.AddBuff(general.Id, BuffSource.Skill, 107, BuffType.Debuff, false);
					buff.Force = generalWrap.Force - opponentGeneralWrap.Data.Force;
				}

				if (general.AdaptSkill(109)) {
					if (generalWrap.Force < opponentGeneralWrap.Force) {
						var buff = generalWrap.AddBuff(general.Id, BuffSource.Skill, 109, BuffType.Self, false);
						buff.Force = opponentGeneralWrap.Force - generalWrap.Data.Force;
					}
				}

				if (general.AdaptSkill(112)) {
					var buff = generalWrap.AddBuff(general.Id, BuffSource.Skill, 112, BuffType.Self, false);
					buff.Force = opponentGeneralWrap.Force - generalWrap.Data.Force + 20;
					buff.Intelligence = opponentGeneralWrap.Intelligence - generalWrap.Data.Intelligence + 20;
					buff.Morality = opponentGeneralWrap.Morality - generalWrap.Data.Morality + 20;
				}

				if (general.AdaptSkill(11)) {
					foreach (var rate in fightArmy.UnitDamageRate.Values) {
						rate.AttackRate += 50;
					}
				}

				if (general.AdaptSkill(73)) {
					fightArmy.UnitDamageRate[FightUnitType.General].AttackRate += 100;
				}

				if (general.AdaptSkill(44)) {
					fightArmy.UnitDamageRate[FightUnitType.Cavary].AttackValue += 5;
				}

				if (general.AdaptSkill(61)) {
					foreach (var rate in fightArmy.UnitDamageRate.Values) {
						rate.DefenceRate += 50;
					}
				}

				if (general.AdaptSkill(108)) {
					foreach (var type in fightArmy.UnitDamageRate.Keys) {
						if (type != FightUnitType.General) {
							fightArmy.UnitDamageRate[type].DefenceRate = 90;
						}
					}
				}

				if (generals.AdaptSkill(106)) {
					foreach (var rate in fightArmy.UnitDamageRate.Values) {
						rate.DodgeRate += 15;
					}
				}

				if (general.AdaptSkill(80)) {
					// Skill 80 calls Full on the general when facing a different opponent from the
					// last fight of this battle army.
					if (fightArmy.BattleArmy.LastFightGeneralId != fightArmy.OpponentArmy.General.Data.Id) {
						generalWrap.Full();
					}
				}

				if (general.AdaptSkill(84)) {
					var rate = fightArmy.UnitDamageRate[FightUnitType.General];
					rate.DefenceHitRate += 20;
					rate.AttackRate += 50;
					rate.DefenceRate -= 50;
				}

				if (general.AdaptSkill(86)) {
					// Skill 86 applies only to the defender of a castle fight.
					if (fightArmy.CurrentFight.InCastle && fightArmy.Side == FightSide.Defender) {
						foreach (var rate in fightArmy.UnitDamageRate.Values) {
							rate.DefenceRate += 50;
							rate.AttackRate += 50;
						}
					}
				}

				if (general.AdaptSkill(100)) {
					// Same rule as the duel version of skill 100, but 20 plus the lead, clamped to
					// 20..50.
					var value = GameMath.Clamp(20 + generalWrap.Force - opponentGeneralWrap.Force, 20, 50);
					foreach (var rate in fightArmy.UnitDamageRate.Values) {
						rate.DefenceRate += value;
						rate.AttackRate += value;
					}
				}

				// If the opponent comes later in this loop and has skill 108, its set-to-90
				// overwrites this reduction on non-General units.
				if (general.AdaptSkill(89)) {
					foreach (var rate in fightArmy.OpponentArmy.UnitDamageRate.Values) {
						rate.DefenceRate -= 50;
					}
				}

				if (general.AdaptSkill(95)) {
					var rate = fightArmy.UnitDamageRate[FightUnitType.Cavary];
					rate.AttackValue += 5;
					rate.DefenceValue += 5;
				}
			}
		}

		/// <summary>
		/// Skill 105 debuffs the opponent by 10 force and intelligence after a field fight, and
		/// after a castle fight only when the holder is the defender.
		/// </summary>
		public static void ApplyFightEnd(Fight fight) {
			foreach (var fightArmy in fight.Armies) {
				var general = fightArmy.General.Data;
				var opponentGeneralWrap = fightArmy.OpponentArmy.General;

				if (general.AdaptSkill(105)) {
					if (!fight.InCastle || fightArmy.Side == FightSide.Defender) {
						var buff = opponentGeneralWrap.AddBuff(general.Id, BuffSource.Skill, 105, BuffType.Debuff, false);
						buff.Force -= 10;
						buff.Intelligence -= 10;
					}
				}
			}
		}

		/// <summary>
		/// Modifiers apply in order to the running damage, so percent steps compound. Skill 45
		/// favours the smaller army: 15 percent of the troop gap, capped at 40 for General units
		/// and 75 for others, so 600 against 1000 gives +60 percent. The defender's skill 45 uses
		/// the same rule to cut damage.
		/// </summary>
		public static int ApplyFightDamage(FightUnit attacker, FightUnit defender, int damage) {
			var generalAttacker = attacker.Army.General.Data;
			var generalDefender = defender.Army.General.Data;

			if (generalDefender.AdaptSkill(108)) {
				// Skill 108 on the defender adds the attacker's base damage less 10 percent when
				// the attacker's army uses FireArrow.
				if (FightArmyLogic.HasStrategy(attacker.Army, FightStrategy.FireArrow)) {
					damage += GameMath.UpdateByPercent(CoreMethod.Fight_GetBaseDamage(attacker), -10);
				}
			}

			if (generalAttacker.AdaptSkill(45)) {
				var attackerArmyAmount = FightArmyLogic.GetArmyAmount(attacker.Army, false);
				var defenderArmyAmount = FightArmyLogic.GetArmyAmount(defender.Army, false);
				var percent = GameMath.Clamp(GameMath.Int((defenderArmyAmount - attackerArmyAmount) * 0.15f), 0, attacker.Type == FightUnitType.General ? 40 : 75);
				damage = GameMath.UpdateByPercent(damage, percent);
			}

			if (generalDefender.AdaptSkill(45)) {
				var attackerArmyAmount = FightArmyLogic.GetArmyAmount(attacker.Army, false);
				var defenderArmyAmount = FightArmyLogic.GetArmyAmount(defender.Army, false);
				var percent = GameMath.Clamp(GameMath.Int((attackerArmyAmount - defenderArmyAmount) * 0.15f), 0, defender.Type == FightUnitType.General ? 40 : 75);
				damage = GameMath.UpdateByPercent(damage, -percent);
			}

			if (generalDefender.AdaptSkill(83)) {
				if (attacker.Type == FightUnitType.Cavary) {
					damage = GameMath.UpdateByPercent(damage, -30);
				}
			}

			if (generalAttacker.AdaptSkill(83)) {
				if (defender.Type == FightUnitType.Cavary) {
					damage = GameMath.UpdateByPercent(damage, 30);
				}
			}

			if (generalAttacker.AdaptSkill(122)) {
				if (attacker.Type == FightUnitType.Cavary) {
					damage = GameMath.UpdateByPercent(damage, 50);
				}
			}

			// The final damage counts toward the attacker side's total even without skill 98. With
			// it, each time the total passes 200 the self buff gains 1 force and 200 is removed:
			// 150 then 120 gives 270, so +1 and 70 carried.
			var killArmy = _fightKillArmy[attacker.Army.Side];
			killArmy += damage;
			_fightKillArmy[attacker.Army.Side] = killArmy;

			if (generalAttacker.AdaptSkill(98)) {
				var buff = attacker.Army.General.AddBuff(generalAttacker.Id, BuffSource.Skill, 98, BuffType.Self, true);
				if (killArmy > 200) {
					buff.Force++;
					_fightKillArmy[attacker.Army.Side] = killArmy - 200;
				}
			}

			return damage;
		}

		/// <summary>
		/// Skill 71 on the defender adds half the damage taken to the return damage; skill 88 on an
		/// attacking General unit removes a quarter.
		/// </summary>
		public static int ApplyFightReturnDamage(FightUnit attacker, FightUnit defender, int damage, int returnDamage) {
			var generalAttacker = attacker.Army.General.Data;
			var generalDefender = defender.Army.General.Data;

			if (generalDefender.AdaptSkill(71)) {
				returnDamage += damage / 2;
			}

			if (generalAttacker.AdaptSkill(88)) {
				if (attacker.Type == FightUnitType.General) {
					returnDamage -= damage / 4;
				}
			}

			return returnDamage;
		}

		/// <summary>
		/// Skill 42 replaces the factor with one computed from the general's Stamina.
		/// </summary>
		public static int ApplyAmountFactor(GeneralWrapper generalWrap, int factor) {
			var general = generalWrap.Data;

			if (general.AdaptSkill(42)) {
				factor = CoreMethod.Army_AmountBaseFactor(generalWrap.Stamina);
			}
			return factor;
		}

		/// <summary>
		/// Later checks overwrite earlier ones: 41 sets General units to 3 actions, 16 sets archers
		/// to 2, 302 sets archers to 2 with 20 in 100 odds, and 44 sets cavalry to 3 while the army
		/// has the Raise strategy.
		/// </summary>
		public static int ApplyFightUnitActionCount(FightUnit unit, int actionCount) {
			var general = unit.Army.General.Data;

			if (general.AdaptSkill(41)) {
				if (unit.Type == FightUnitType.General) {
					actionCount = 3;
				}
			}

			if (general.AdaptSkill(16)) {
				if (unit.Type == FightUnitType.Archer) {
					actionCount = 2;
				}
			}

			if (general.AdaptSkill(302)) {
				if (unit.Type == FightUnitType.Archer) {
					if (GameMath.Rate(20, 100)) {
						actionCount = 2;
					}
				}
			}

			if (general.AdaptSkill(44)) {
				if (unit.Type == FightUnitType.Cavary) {
					if (FightArmyLogic.HasStrategy(unit.Army, FightStrategy.Raise)) {
						actionCount = 3;
					}
				}
			}

			return actionCount;
		}

		/// <summary>
		/// Skill 16 sets archer range to 3 and 49 then adds one outside castles, so with both an
		/// archer reaches 4; skill 43 sets General units to 4.
		/// </summary>
		public static int ApplyFightUnitAttackRange(FightUnit unit, int range) {
			var general = unit.Army.General.Data;

			if (general.AdaptSkill(16)) {
				if (unit.Type == FightUnitType.Archer) {
					range = 3;
				}
			}

			if (general.AdaptSkill(43)) {
				if (unit.Type == FightUnitType.General) {
					range = 4;
				}
			}

			if (general.AdaptSkill(49)) {
				if (unit.Type == FightUnitType.Archer) {
					if (!unit.Army.CurrentFight.InCastle) {
						range++;
					}
				}
			}

			return range;
		}

		/// <summary>
		/// Returns a fixed rate rather than adjusting one: 10 for skill 103 holders, 0 otherwise.
		/// </summary>
		public static int ApplyFightAIFleeFixRate(GeneralWrapper generalWrap) {
			var general = generalWrap.Data;
			var flee = 0;

			if (general.AdaptSkill(103)) {
				flee = 10;
			}

			return flee;
		}

		/// <summary>
		/// Skill 67 makes the rate 100 whatever was passed in.
		/// </summary>
		public static void ApplyFightFleeFromDeadRate(GeneralWrapper generalWrap, ref int rate) {
			var general = generalWrap.Data;

			if (general.AdaptSkill(67)) {
				rate = 100;
			}
		}

		/// <summary>
		/// Skill 62 doubles the rate for Navy generals; skill 26 then sets it to 30 on mountain or
		/// forest, discarding any doubling.
		/// </summary>
		public static int ApplyFightTerrainAdvanceRate(FightUnit unit, int advanceRate) {
			var general = unit.Army.General.Data;
			var terrain = unit.Army.CurrentFight.Terrain;

			if (general.AdaptSkill(62)) {
				if (general.ArmyType == ArmyType.Navy) {
					advanceRate *= 2;
				}
			}

			if (general.AdaptSkill(26)) {
				if (terrain == TerrainType.Mounain || terrain == TerrainType.Forest) {
					advanceRate = 30;
				}
			}

			return advanceRate;
		}

		/// <summary>
		/// Skill 101 adds 40 percentage points, capped at 100.
		/// </summary>
		public static int ApplyFightDuelSuccessRate(GeneralWrapper attacker, GeneralWrapper defender, int duelRate) {
			var general = attacker.Data;

			if (general.AdaptSkill(101)) {
				duelRate = GameMath.Clamp(duelRate + 40, 0, 100);
			}

			return duelRate;
		}

		/// <summary>
		/// Moves unit counts between types in place, and later skills move what earlier ones
		/// produced. With 16 and 108 all troops end as infantry, and 122 comes last and puts
		/// everything on cavalry. For 16, 200 infantry, 100 cavalry and 50 archers become 350
		/// archers. The dictionary must hold all three keys.
		/// </summary>
		public static void ApplyFightUnitAmount(FightArmy fightArmy, Dictionary<FightUnitType, int> unitAmounts) {
			var general = fightArmy.General.Data;

			if (general.AdaptSkill(16)) {
				unitAmounts[FightUnitType.Archer] += unitAmounts[FightUnitType.Cavary] + unitAmounts[FightUnitType.Infantry];
				unitAmounts[FightUnitType.Infantry] = unitAmounts[FightUnitType.Cavary] = 0;
			}

			// && binds tighter than ||, so the castle check limits only skill 49; skills 17 and
			// 302 move cavalry to archers anywhere.
			if (general.AdaptSkill(17) || general.AdaptSkill(49) && !fightArmy.CurrentFight.InCastle || general.AdaptSkill(302)) {
				unitAmounts[FightUnitType.Archer] += unitAmounts[FightUnitType.Cavary];
				unitAmounts[FightUnitType.Cavary] = 0;
			}

			if (general.AdaptSkill(108)) {
				unitAmounts[FightUnitType.Infantry] += unitAmounts[FightUnitType.Cavary] + unitAmounts[FightUnitType.Archer];
				unitAmounts[FightUnitType.Archer] = unitAmounts[FightUnitType.Cavary] = 0;
			}

			if (general.AdaptSkill(122)) {
				unitAmounts[FightUnitType.Cavary] += unitAmounts[FightUnitType.Infantry] + unitAmounts[FightUnitType.Archer];
				unitAmounts[FightUnitType.Archer] = unitAmounts[FightUnitType.Infantry] = 0;
			}
		}

		/// <summary>
		/// Order matters: 36 adds 5, an opponent's 76 takes 5 with a floor of 0, an opponent's 29
		/// caps the value at 5, and 308 adds 3 after that cap, so a capped army with 308 still gets
		/// 8.
		/// </summary>
		public static int ApplyFightStrategyPoint(FightArmy fightArmy, int point) {
			var general = fightArmy.General.Data;

			if (general.AdaptSkill(36)) {
				point += 5;
			}

			if (fightArmy.OpponentArmy.General.Data.AdaptSkill(76)) {
				point = GameMath.Clamp(point - 5, 0, 99999);
			}

			if (fightArmy.OpponentArmy.General.Data.AdaptSkill(29)) {
				point = GameMath.Clamp(point, 0, 5);
			}

			if (general.AdaptSkill(308)) {
				point += 3;
			}

			return point;
		}


		/// <summary>
		/// Skill 58 debuffs the opponent by 10 force when a strategy fails, outside castles or for
		/// a castle defender. Skill 53 forces Stop to succeed and last one turn longer. Skill 99
		/// lengthens Raise by two turns.
		/// </summary>
		public static void ApplyFightStrategyUse(FightArmy fightArmy, FightStrategy strategy, ref bool success, ref int turns) {
			var generalWrap = fightArmy.General;
			var opponentGeneralWrap = fightArmy.OpponentArmy.General;
			var general = generalWrap.Data;

			if (general.AdaptSkill(58)) {
				if (!fightArmy.CurrentFight.InCastle || fightArmy.Side == FightSide.Defender) {
					if (!success) {
						var buff = opponentGeneralWrap.AddBuff(general.Id, BuffSource.Skill, 58, BuffType.Debuff, false);
						buff.Force -= 10;
					}
				}
			}

			if (general.AdaptSkill(53)) {
				if (strategy == FightStrategy.Stop) {
					success = true;
					turns++;
				}
			}


			if (general.AdaptSkill(99)) {
				if (strategy == FightStrategy.Raise) {
					turns += 2;
				}
			}
		}

		/// <summary>
		/// Compares with the values stored by the previous call. Every skill 46 holder overwrites
		/// the single shared total. Skill 87 fires when its side's army amount first drops below
		/// the fixed 500, by the same rule as duel skill 77.
		/// </summary>
		public static void ApplyFightTurn(Fight fight) {
			foreach (var fightArmy in fight.Armies) {
				var generalWrap = fightArmy.General;
				var opponentGeneralWrap = fightArmy.OpponentArmy.General;

				if (generalWrap.Data.AdaptSkill(46)) {

					var totalAmount = fight.GetAllActiveUnits().Sum(u => u.Amount);
					if (fight.Turn > 1 && totalAmount < _fightTotalAmount) {
						var buff = opponentGeneralWrap.AddBuff(generalWrap.Data.Id, BuffSource.Skill, 46, BuffType.Debuff, false);
						buff.Force--;
					}

					_fightTotalAmount = totalAmount;
				}

				if (generalWrap.Data.AdaptSkill(87)) {
					var sideIndex = GameMath.Clamp((int)fightArmy.Side - 1, 0, 1);
					var currentAmount = FightArmyLogic.GetArmyAmount(fightArmy, false);
					var half = 500;
					if ((fight.Turn == 1 && currentAmount < half) || (fight.Turn > 1 && _fightTotalArmies[sideIndex] >= half && currentAmount < half)) {
						foreach (var rate in fightArmy.UnitDamageRate.Values) {
							rate.AttackRate += 30;
							rate.DefenceRate += 30;
						}
					}

					_fightTotalArmies[sideIndex] = currentAmount;
				}
			}
		}

		/// <summary>
		/// Archers under skill 16 use sprite names made of the unit type name plus a "Skill16"
		/// suffix, with "Attack" appended for the attack sprite.
		/// </summary>
		public static void ApplyFightSpriteName(FightUnit unit, ref string moveSpriteName, ref string attackSpriteName) {
			var general = unit.Army.General.Data;

			if (general.AdaptSkill(16)) {
				if (unit.Type == FightUnitType.Archer) {
					moveSpriteName = unit.Type.ToString() + "Skill16";
					attackSpriteName = unit.Type.ToString() + "Skill16Attack";
				}
			}
		}

		/// <summary>
		/// attackSelf is reset first, then becomes true with 15 in 100 odds when the opposing
		/// general has skill 97 and the fight is outside a castle; the roll happens on every call,
		/// before the skill check.
		/// </summary>
		public static void ApplyFightPerformCommand(FightUnit unit, out bool attackSelf) {
			attackSelf = false;
			if (GameMath.Rate(15, 100) && unit.Army.OpponentArmy.General.Data.AdaptSkill(97) && !unit.Army.CurrentFight.InCastle) {
				attackSelf = true;
			}
		}

		/// <summary>
		/// Monthly pass over employed generals. The emperor effect runs once for each employed
		/// emperor, on that emperor's kingdom. City effects act on the holder's current city and
		/// stack when several holders share a city.
		/// </summary>
		public static void ApplySkillMonthly(GamePlay play, List<GameEvent> events) {
			foreach (var general in GameData.GetEmployedGenerals()) {

				if (general.IsEmperor) {
					ApplyEmperorSkill(general.GetKingdom());
				}

				if (general.AdaptSkill(114)) {
					general.GetCity().Rule += 5;

					foreach (var colleague in general.GetCity().GetGenerals()) {
						// Only colleagues under 90 gain, so a colleague at 89 ends at 91.
						if (colleague != general && colleague.Loyal < 90) {
							colleague.Loyal += 2;
						}
					}
				}

				if (general.AdaptSkill(10)) {
					general.GetCity().Rule += 2;
				}

				if (general.AdaptSkill(309)) {
					general.GetCity().Gold += GameMath.Rand(20, 40);
					general.GetCity().Food += GameMath.Rand(30, 60);
				}
			}
		}

		/// <summary>
		/// Moves each general's loyalty a tenth of the way to 100 and each city's rule a tenth of
		/// the way to 99, rounding down: loyalty 70 gains 3, rule 59 gains 4, and values within 9
		/// of the target do not change.
		/// </summary>
		private static void ApplyEmperorSkill(Kingdom kingdom) {
			foreach (var general in kingdom.GetGenerals()) {
				general.Loyal += (100 - general.Loyal) / 10;
			}

			foreach (var city in kingdom.GetCities()) {
				city.Rule += (CityLogic.MAX_RULE - city.Rule) / 10;
			}
		}

		/// <summary>
		/// Multipliers compound in order on integers: the general's own 35 doubles and own 5
		/// triples farming, kingdom-wide 7 and 9 add half to commerce and farming, the city
		/// leader's 8 and own 307 add 20 percent each, and 310 among the city's generals doubles
		/// population. Farming 10 with 35, 5 and 9 gives 20, then 60, then 90.
		/// </summary>
		public static int ApplyDevelopment(DevelopmentType type, General general, int develop) {
			var generals = general.GetKingdom().GetGenerals();
			var city = general.GetCity();
			var cityGenerals = city.GetGenerals();

			if (general.AdaptSkill(35)) {
				develop *= 2;
			}

			if (type == DevelopmentType.Agricultrual && general.AdaptSkill(5)) {
				develop *= 3;
			}

			if (type == DevelopmentType.Commerial && generals.AdaptSkill(7)) {
				develop = develop * 3 / 2;
			}

			if (city.GetLeader().AdaptSkill(8)) {
				develop = GameMath.UpdateByPercent(develop, 20);
			}

			if (type == DevelopmentType.Agricultrual && generals.AdaptSkill(9)) {
				develop = develop * 3 / 2;
			}

			if (type == DevelopmentType.Population && cityGenerals.AdaptSkill(310)) {
				develop *= 2;
			}

			if (general.AdaptSkill(307)) {
				develop = GameMath.UpdateByPercent(develop, 20);
			}

			return develop;
		}

		/// <summary>
		/// Skill 28 anywhere in the kingdom adds one command, once however many generals hold it.
		/// </summary>
		public static int ApplyKingdomCommandCount(Kingdom kingdom, int count) {
			var generals = kingdom.GetGenerals();

			if (generals.AdaptSkill(28)) {
				count++;
			}
			return count;
		}

		/// <summary>
		/// Skill 121 sets base intelligence to exactly 100, whatever it was.
		/// </summary>
		public static void ApplySpecialGeneralToGod(General general) {
			if (general.AdaptSkill(121)) {
				general.Intelligence = 100;
			}
		}
	}
}
