/*
 * Holds one officer's record: a table row (string array) fills it through Populate, which stores
 * the row for later Reset calls. Populate only fills fields that are still unset (zero, None or
 * -1), and raises force, intelligence and morality to at least the row's value, so values already
 * held survive a repeated load. Fix fills any null list, career or string, and both constructors
 * and Populate depend on it before these are touched. Most stat properties clamp on both read and
 * write. The score properties combine these clamped values through GameMath.ScoreProperty with
 * fixed weights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Game.Core;
using Game.Logic;
using Ez.Data;

namespace Game.Data
{
	/// <summary>
	/// 武将数据
	/// </summary>
	[Serializable]
	public class General : Element
	{
		/// <summary>
		/// 起始方式
		/// </summary>
		[NonSerialized]
		private GeneralStartMethod startMethod;

		/// <summary>
		/// 起始相关武将
		/// </summary>
		[NonSerialized]
		private short startRelatedId;

		/// <summary>
		/// 原始数据
		/// </summary>
		[NonSerialized]
		private string[] originalData;

		/// <summary>
		/// 当前体力
		/// </summary>
		private int currentStamina;




		/// <summary>
		/// 开始的最大体力
		/// </summary>
		private int stamina;

		/// <summary>
		/// 武力
		/// </summary>
		private int force;

		/// <summary>
		/// 忠诚
		/// </summary>
		private int loyal;

		/// <summary>
		/// 智力
		/// </summary>
		private int intelligence;

		/// <summary>
		/// 品德 / 道德
		/// </summary>
		private int morality;

		/// <summary>
		/// 城池ID
		/// </summary>
		private short cityId;

		/// <summary>
		/// 经验
		/// </summary>
		private int experience;

		/// <summary>
		/// 武器ID
		/// </summary>
		private short weaponId;

		/// <summary>
		/// 防具ID
		/// </summary>
		private short armorId;
		
		/// <summary>
		/// 兵种
		/// </summary>
		private ArmyType armyType;

		/// <summary>
		/// 等级
		/// </summary>
		private int level;

		/// <summary>
		/// 状态
		/// </summary>
		private GeneralStatus status;

		/// <summary>
		/// 头像ID
		/// </summary>
		private short avatarId;

		/// <summary>
		/// 武将形态
		/// </summary>
		private GeneralForm form;

		/// <summary>
		/// 玩家对各势力态度
		/// </summary>
		private List<GeneralKingdomRelationship> kingdomRelationship;

		/// <summary>
		/// 性别
		/// </summary>
		private GeneralSex sex;

		/// <summary>
		/// 生平
		/// </summary>
		private GeneralCareer career;

		/// <summary>
		/// 特殊标记
		/// </summary>
		[NonSerialized]
		private string specialMark = string.Empty;
		
		/// <summary>
		/// 兵数
		/// </summary>
		private int army = -1;

		/// <summary>
		/// 武将注释
		/// </summary>
		[NonSerialized]
		private string comment = string.Empty;

		/// <summary>
		/// 死亡年
		/// </summary>
		private short endYear;

		/// <summary>
		/// 出生年
		/// </summary>
		private short startYear;

		/// <summary>
		/// 技能ID列表
		/// </summary>
		private List<short> skillIds;

		/// <summary>
		/// 构造方法
		/// </summary>
		/// <param name="data">数据</param>
		public General(string[] data)
		{
			// The Id is read from column 0 before Populate, which does not set it.
			this.Id = short.Parse(data[0]);
			// Form is set before Populate, which never assigns it.
			this.form = GeneralForm.Human;
			this.Populate(data);
		}

		/// <summary>
		/// 构造方法
		/// </summary>
		/// <param name="id">ID</param>
		/// <param name="name">姓名</param>
		/// <param name="sex">性别</param>
		/// <param name="stamina">体力</param>
		/// <param name="force">武力</param>
		/// <param name="intelligence">智力</param>
		/// <param name="morality">道德</param>
		/// <param name="avatarId">头像ID</param>
		public General(short id, string name, GeneralSex sex, int stamina, int force, int intelligence, int morality, short avatarId)
		{
			// 修正
			this.Fix();

			// Fix has already run above, so career exists when the Four1General flag is written at
			// the end.
			this.Id = id;
			this.Name = name;
			this.currentStamina = this.stamina = stamina;
			this.force = force;
			this.intelligence = intelligence;
			this.loyal = 100;
			this.morality = morality;
			this.experience = 0;
			this.level = 1;
			this.status = GeneralStatus.Employed;
			this.avatarId = avatarId;
			this.cityId = 1;
			this.army = 1000;
			// Takes the first armor that GameData lists for the city shop, so that list must not
			// be empty.
			this.armorId = GameData.GetEquipmentsByType(EquipmentGainMethod.CityShop, EquipmentType.Armor)[0].Id;
			// The weapon type is whatever EquipmentType value GameMath.Rand(1, 2) casts to, and
			// the first shop item of that type is used.
			this.weaponId = GameData.GetEquipmentsByType(EquipmentGainMethod.CityShop, (EquipmentType)GameMath.Rand(1, 2))[0].Id;
			this.armyType = (ArmyType)GameMath.Rand(1, 3);
			// The end year is the game's start year plus 99, for example a start year of 190 gives
			// 289.
			this.endYear = (short)(GameData.GetGamePlay().StartYear + 99);
			this.startYear = GameData.GetGamePlay().StartYear;
			this.startMethod = GeneralStartMethod.Any;
			this.sex = sex;
			this.form = GeneralForm.Human;
			// Four1General is true only when stamina, force, intelligence and morality are all
			// exactly 1.
			this.career.Four1General = this.stamina == 1 && this.force == 1 && this.intelligence == 1 && this.morality == 1;
		}

		/// <summary>
		/// 重置
		/// </summary>
		/// <param name="downLevel">等级下降</param>
		public void Reset(int downLevel = 0)
		{
			// Only an officer whose data came from a row through Populate has originalData; an
			// officer built from arguments keeps its values.
			if (this.originalData == null)
			{
				return;
			}

			// Boss and God forms are left unchanged, including their form.
			if (this.form == GeneralForm.Boss || this.form == GeneralForm.God)
			{
				return;
			}

			// Stamina and current stamina go back to column 2, so current stamina is refilled to
			// full.
			this.stamina = short.Parse(this.originalData[2]);
			this.currentStamina = this.stamina;
			this.intelligence = int.Parse(this.originalData[4]);
			this.loyal = int.Parse(this.originalData[5]);
			this.morality = int.Parse(this.originalData[6]);
			// Force, level and experience are restored only when levels are taken away; with
			// downLevel 0 they keep their current values.
			if (downLevel > 0)
			{
				// With level 10 and downLevel 3 the target is 7; with level 2 and downLevel 5 the
				// result of -3 clamps up to 1.
				int targetLevel = GameMath.Clamp(this.level - downLevel, 1, 12);
				this.force = int.Parse(this.originalData[3]);
				this.level = 1;
				this.experience = 0;
				// The target level is turned into an experience amount times 100 and granted to a
				// fresh level-1 officer, so the level is rebuilt through the normal experience
				// path.
				CoreMethod.General_GetExperience(this, CoreMethod.General_GetExperienceByLevel(targetLevel) * 100);
			}

			// Any other form (not Boss or God) reverts to Human after the stats are restored.
			this.form = GeneralForm.Human;
		}

		/// <summary>
		/// 修正
		/// </summary>
		public void Fix()
		{
			if (this.kingdomRelationship == null)
			{
				this.kingdomRelationship = new List<GeneralKingdomRelationship>();
			}

			if (this.sex == GeneralSex.Nothing)
			{
				this.sex = GeneralSex.Man;
			}

			if (this.career == null)
			{
				this.career = new GeneralCareer();
			}

			if (this.specialMark == null)
			{
				this.specialMark = string.Empty;
			}

			if (this.comment == null)
			{
				this.comment = string.Empty;
			}

			if (this.skillIds == null)
			{
				this.skillIds = new List<short>();
			}
		}

		/// <summary>
		/// 填充数据
		/// </summary>
		/// <param name="data">数据</param>
		public void Populate(string[] data)
		{
			// The row is kept so Reset can reread the base stats later.
			this.originalData = data;

			// Zero counts as unset here, so a stamina already loaded from a save is not replaced
			// by the row value.
			if (this.stamina == 0)
			{
				this.stamina = short.Parse(data[2]);
			}

			if (this.currentStamina == 0)
			{
				this.currentStamina = this.stamina;
			}

			int forceVal = int.Parse(data[3]);
			// Force only ever goes up from the row. For example, a force of 60 with 75 in the row
			// becomes 75, while a force of 80 stays 80.
			if (this.force < forceVal)
			{
				this.force = forceVal;
			}

			int intelligenceVal = int.Parse(data[4]);
			if (this.intelligence < intelligenceVal)
			{
				this.intelligence = intelligenceVal;
			}

			if (this.loyal == 0)
			{
				this.loyal = int.Parse(data[5]);
			}

			int moralityVal = int.Parse(data[6]);
			if (this.morality < moralityVal)
			{
				this.morality = moralityVal;
			}

			if (this.cityId == 0 || this.status == GeneralStatus.None)
			{
				this.cityId = short.Parse(data[7]);
			}

			if (this.armyType == ArmyType.None)
			{
				this.armyType = (ArmyType)int.Parse(data[12]);
			}

			// The field starts at -1, so a troop count of 0 counts as set and is kept.
			if (this.army < 0)
			{
				this.army = int.Parse(data[9]);
			}

			if (this.weaponId == 0)
			{
				this.weaponId = short.Parse(data[10]);
			}

			if (this.armorId == 0)
			{
				this.armorId = short.Parse(data[11]);
			}

			if (this.status == GeneralStatus.None)
			{
				this.status = (GeneralStatus)int.Parse(data[14]);
			}

			if (this.avatarId == 0)
			{
				this.avatarId = short.Parse(data[20]);
			}

			if (this.endYear == 0)
			{
				this.endYear = short.Parse(data[15]);
			}

			if (this.startYear == 0)
			{
				this.startYear = short.Parse(data[16]);
			}

			if (this.skillIds == null)
			{
				this.skillIds = new List<short>();
			}

			// Skill IDs from column 22 are merged without duplicates, so skills already held or
			// added later stay in the list.
			short[] skills = GameData.GetIdsByData(data[22]);
			for (int i = 0; i < skills.Length; i++)
			{
				if (!this.skillIds.Contains(skills[i]))
				{
					this.skillIds.Add(skills[i]);
				}
			}

			// Level 0 means not yet loaded. The officer starts at level 1 and receives column 8
			// times 100 as experience through CoreMethod.
			if (this.level == 0)
			{
				this.level = 1;
				CoreMethod.General_GetExperience(this, int.Parse(data[8]) * 100);
			}

			// The name and sex are always overwritten from the row, unlike the fill-if-unset
			// fields above.
			this.Name = data[1];
			// Current stamina is capped after stamina may have been filled, so it never exceeds
			// the maximum.
			if (this.currentStamina > this.stamina)
			{
				this.currentStamina = this.stamina;
			}

			// 性别
			this.sex = (GeneralSex)int.Parse(data[21]);
			
			// 起始方式
			if (data[17].StartsWith("*", StringComparison.Ordinal))
			{
				// The first character of column 17 selects the start method. "&", "@" and "+" are
				// followed by a related officer ID that is parsed as a short. Any other prefix
				// leaves the method as it was.
				this.startMethod = GeneralStartMethod.Any;
			}
			else if (data[17].StartsWith("&", StringComparison.Ordinal))
			{
				this.startMethod = GeneralStartMethod.Folllow;
				this.startRelatedId = short.Parse(data[17].Substring(1));
			}
			else if (data[17].StartsWith("@", StringComparison.Ordinal))
			{
				this.startMethod = GeneralStartMethod.Persuade;
				this.startRelatedId = short.Parse(data[17].Substring(1));
			}
			else if (data[17].StartsWith("+", StringComparison.Ordinal))
			{
				this.startMethod = GeneralStartMethod.Join;
				this.startRelatedId = short.Parse(data[17].Substring(1));
			}
			else if (data[17].StartsWith("!", StringComparison.Ordinal))
			{
				// 特定武将
				this.startMethod = GeneralStartMethod.Special;
			}
			else if (data[17].StartsWith("#", StringComparison.Ordinal))
			{
				// 战场武将
				this.startMethod = GeneralStartMethod.BattleField;
			}

			// 武将特殊标记
			if (data.Length >= 19)
			{
				// Column 18 is stored only when the row has at least 19 entries.
				this.specialMark = data[18];
			}

			// 武将注释
			if (data.Length >= 20)
			{
				this.comment = data[19];
			}

			// 修正
			this.Fix();
		}

		/// <summary>
		/// 增加技能
		/// </summary>
		/// <param name="skillId">技能ID</param>
		public void AddSkill(short skillId)
		{
			// Duplicates are ignored, which matches the merge in Populate.
			if (!this.skillIds.Contains(skillId))
			{
				this.skillIds.Add(skillId);
			}
		}

		/// <summary>
		/// 移除技能
		/// </summary>
		/// <param name="skillId">技能ID</param>
		public void RemoveSkill(short skillId)
		{
			if (this.skillIds.Contains(skillId))
			{
				this.skillIds.Remove(skillId);
			}
		}

		/// <summary>
		/// 清理技能列表
		/// </summary>
		public void ClearSkill()
		{
			this.skillIds.Clear();
		}

		/// <summary>
		/// 武将价值
		/// </summary>
		public int Score
		{
			get
			{
				// Force and stamina are averaged with integer division; for example, 81 and 90
				// give 85. That average and intelligence are each weighted by 2, and morality by
				// one half.
				return GameMath.ScoreProperty((this.Force + this.Stamina) / 2) * 2 + GameMath.ScoreProperty(this.Intelligence) * 2 + GameMath.ScoreProperty(this.Morality) / 2;
			}
		}

		/// <summary>
		/// 军事价值
		/// </summary>
		public int MilitaryScore
		{
			get
			{
				// Uses float weights and adds the level before GameMath.Int turns the sum back
				// into an integer.
				return GameMath.Int(GameMath.ScoreProperty((this.Force + this.Stamina) / 2) * 2f + GameMath.ScoreProperty(this.Intelligence) * 1.8f + this.Level);
			}
		}

		/// <summary>
		/// 内政价值
		/// </summary>
		public int ManageScore
		{
			get
			{
				return GameMath.Int(GameMath.ScoreProperty(this.Morality) * 2f + GameMath.ScoreProperty(this.Intelligence));
			}
		}

		/// <summary>
		/// 管理价值
		/// </summary>
		public int AdminScore
		{
			get
			{
				// Each point of intelligence or force above 80 costs 50. For example, intelligence
				// 85 and force 70 subtract 250 from the morality score.
				return GameMath.ScoreProperty(this.Morality) - (this.Intelligence >= 80 ? (this.Intelligence - 80) * 50 : 0) - (this.Force >= 80 ? (this.Force - 80) * 50 : 0);
			}
		}

		/// <summary>
		/// 带兵价值
		/// </summary>
		public int ForceScore
		{
			get
			{
				// The attack factor from force is multiplied by the army times 0.005 plus the
				// level. With an army of 1000 and level 3, the multiplier is 8.
				return GameMath.Int(GameMath.ScoreProperty(this.Force) + (GameMath.ScoreProperty(this.Intelligence) * 4) + CoreMethod.Army_AttackBaseFactor(this.Force) * (this.Army * 0.005f + this.Level));
			}
		}

		/// <summary>
		/// 是否武将
		/// </summary>
		public bool IsMilitary
		{
			get
			{
				// A tie counts only at 70 or above: 70/70 is military, while 60/60 is not.
				return this.Force > this.Intelligence || (this.Force >= 70 && this.Force >= this.Intelligence);
			}
		}

		/// <summary>
		/// 是否君主
		/// </summary>
		public bool IsKing
		{
			get
			{
				// The kingdom is looked up on every read, so this result follows the current
				// kingdom data.
				Data.Kingdom kingdom = this.GetKingdom();
				return kingdom != null && kingdom.KingGeneralId == this.Id;
			}
		}

		/// <summary>
		/// 是否城池负责人
		/// </summary>
		public bool IsLeader
		{
			get
			{
				Data.City city = this.GetCity();
				return city != null && city.LeaderId == this.Id;
			}
		}

		/// <summary>
		/// 是否超级武将
		/// </summary>
		public bool IsSuper
		{
			get
			{
				return this.Force >= 90 || this.Intelligence >= 90;
			}
		}

		/// <summary>
		/// 是否自定义武将
		/// </summary>
		public bool IsCustom
		{
			get
			{
				return this.Id >= 1000;
			}
		}

		/// <summary>
		/// 是否高级武将
		/// </summary>
		public bool IsAdvanced
		{
			get
			{
				return this.Id >= 900 && this.Id <= 999;
			}
		}

		/// <summary>
		/// 是否特殊武将
		/// </summary>
		public bool IsSpecial
		{
			get
			{
				// A non-empty mark counts as special unless it begins with "!".
				return !string.IsNullOrEmpty(this.specialMark) && !this.specialMark.StartsWith("!", StringComparison.Ordinal);
			}
		}

		/// <summary>
		/// 危险度
		/// </summary>
		public int Activity
		{
			get
			{
				// The divisor is 10, or 15 at General difficulty; the later check overrides both
				// with 20 for any harder level.
				int divisor = 10;
				if (GameDifficulty.Current == Difficulty.General)
				{
					divisor = 15;
				}

				if (GameDifficulty.HigherThanGeneral)
				{
					divisor = 20;
				}

				// For example, force 90, intelligence 60, stamina 80 and morality 70 with divisor
				// 10 give (360+120+40+35)/10 = 55, which is inside the 5–99 range.
				return GameMath.Clamp((GameMath.Max(this.Force, this.Intelligence) * 4 + GameMath.Min(this.Force, this.Intelligence) * 2 + this.Stamina / 2 + this.Morality / 2) / divisor, 5, 99);
			}
		}

		/// <summary>
		/// 是否天子
		/// </summary>
		public bool IsEmperor
		{
			get
			{
				return !string.IsNullOrEmpty(this.specialMark) && this.specialMark.Contains("!EMPEROR");
			}
		}
		
		/// <summary>
		/// 当前体力值
		/// </summary>
		public int CurrentStamina
		{
			get
			{
				// The clamped value is written back, so reading also repairs a value that lies
				// above the current maximum.
				this.currentStamina = GameMath.Clamp(this.currentStamina, 0, this.Stamina);
				return this.currentStamina;
			}

			set
			{
				this.currentStamina = GameMath.Clamp(value, 0, this.Stamina);
			}
		}

		/// <summary>
		/// 体力值
		/// </summary>
		public int Stamina
		{
			get
			{
				this.stamina = GameMath.Clamp(this.stamina, 1, 100);
				return this.stamina;
			}

			set
			{
				this.stamina = GameMath.Clamp(value, 1, 100);
				// Setting the maximum also refills current stamina to that maximum.
				this.currentStamina = this.stamina;
			}
		}

		/// <summary>
		/// 武力值
		/// </summary>
		public int Force
		{
			get
			{
				this.force = GameMath.Clamp(this.force, 1, CoreMethod.General_GetPropertyLimitByForm(this.form));
				return this.force;
			}

			set
			{
				this.force = GameMath.Clamp(value, 1, CoreMethod.General_GetPropertyLimitByForm(this.form));
			}
		}

		/// <summary>
		/// 忠诚度
		/// </summary>
		public int Loyal
		{
			get
			{
				// A king may reach 100 loyalty and everyone else at most 99. Because IsKing is
				// checked on each read, a king who loses the title drops to 99 on the next access.
				this.loyal = GameMath.Clamp(this.loyal, 1, 100 - (this.IsKing ? 0 : 1));
				return this.loyal;
			}

			set
			{
				this.loyal = GameMath.Clamp(value, 1, 100 - (this.IsKing ? 0 : 1));
			}
		}

		/// <summary>
		/// 智力值
		/// </summary>
		public int Intelligence
		{
			get
			{
				this.intelligence = GameMath.Clamp(this.intelligence, 1, CoreMethod.General_GetPropertyLimitByForm(this.form));
				return this.intelligence;
			}

			set
			{
				this.intelligence = GameMath.Clamp(value, 1, CoreMethod.General_GetPropertyLimitByForm(this.form));
			}
		}

		/// <summary>
		/// 品德值
		/// </summary>
		public int Morality
		{
			get
			{
				this.morality = GameMath.Clamp(this.morality, 1, CoreMethod.General_GetPropertyLimitByForm(this.form));
				return this.morality;
			}

			set
			{
				this.morality = GameMath.Clamp(value, 1, CoreMethod.General_GetPropertyLimitByForm(this.form));
			}
		}

		/// <summary>
		/// 城池ID
		/// </summary>
		public short CityId
		{
			get
			{
				return this.cityId;
			}

			set
			{
				this.cityId = value;
			}
		}

		/// <summary>
		/// 经验值
		/// </summary>
		public int Experience
		{
			get
			{
				return this.experience;
			}

			set
			{
				// Experience is kept between 0 and 999900.
				this.experience = GameMath.Clamp(value, 0, 999900);
			}
		}

		/// <summary>
		/// 兵数值 (已经除于1000)
		/// </summary>
		public int Army
		{
			get
			{
				return this.army;
			}

			set
			{
				// The army is clamped to 0–1000 through the setter; direct field writes in
				// Populate and the constructor bypass this clamp.
				this.army = GameMath.Clamp(value, 0, 1000);
			}
		}

		/// <summary>
		/// 武器ID
		/// </summary>
		public short WeaponId
		{
			get
			{
				return this.weaponId;
			}

			set
			{
				this.weaponId = value;
			}
		}

		/// <summary>
		/// 防具ID
		/// </summary>
		public short ArmorId
		{
			get
			{
				return this.armorId;
			}

			set
			{
				this.armorId = value;
			}
		}

		/// <summary>
		/// 兵种值
		/// </summary>
		public ArmyType ArmyType
		{
			get
			{
				return this.armyType;
			}

			set
			{
				this.armyType = value;
			}
		}

		/// <summary>
		/// 等级
		/// </summary>
		public int Level
		{
			get
			{
				return this.level;
			}

			set
			{
				// The setter allows level 0, which Populate treats as not yet loaded.
				this.level = GameMath.Clamp(value, 0, 12);
			}
		}

		/// <summary>
		/// 武将状态
		/// </summary>
		public GeneralStatus Status
		{
			get
			{
				return this.status;
			}

			set
			{
				this.status = value;
			}
		}

		/// <summary>
		/// 死亡年
		/// </summary>
		public short EndYear
		{
			get
			{
				return this.endYear;
			}
		}

		/// <summary>
		/// 出生年
		/// </summary>
		public short StartYear
		{
			get
			{
				return this.startYear;
			}

			set
			{
				this.startYear = value;
			}
		}

		/// <summary>
		/// 起始方式
		/// </summary>
		public GeneralStartMethod StartMethod
		{
			get
			{
				return this.startMethod;
			}
		}

		/// <summary>
		/// 起始相关武将
		/// </summary>
		public short StartRelatedId
		{
			get
			{
				return this.startRelatedId;
			}
		}

		/// <summary>
		/// 特殊标记
		/// </summary>
		public string SpecialMark
		{
			get
			{
				return this.specialMark;
			}
		}

		/// <summary>
		/// 注释
		/// </summary>
		public string Comment
		{
			get
			{
				return this.comment;
			}
		}

		/// <summary>
		/// 头像ID。
		/// </summary>
		public short AvatarId
		{
			get
			{
				return this.avatarId;
			}
		}

		/// <summary>
		/// 性别
		/// </summary>
		public GeneralSex Sex
		{
			get
			{
				return this.sex;
			}
		}

		/// <summary>
		/// 武将形态
		/// </summary>
		public GeneralForm Form
		{
			get
			{
				return this.form;
			}

			set
			{
				this.form = value;
			}
		}

		/// <summary>
		/// 玩家对各势力态度
		/// </summary>
		public List<GeneralKingdomRelationship> KingdomRelationship
		{
			get
			{
				return this.kingdomRelationship;
			}
		}

		/// <summary>
		/// 武将生平
		/// </summary>
		public GeneralCareer Career
		{
			get
			{
				return this.career;
			}
		}
		
		/// <summary>
		/// 技能
		/// </summary>
		public Skill[] Skills
		{
			get
			{
				// A new array is built on each read, sorted by ascending skill score, so changing
				// it does not change the skill ID list.
				return this.skillIds.Select(GameData.GetSkillById).OrderBy(s => s.Score).ToArray();
			}
		}
	}
}
