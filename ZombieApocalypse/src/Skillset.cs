using System;
using CoreLib;

namespace ZombieApocalypse
{
	/// <summary>
	/// Skill levels run from 0 to 5; Num is the number of levels.
	/// </summary>
	public enum SkillLevel
	{
		Level0,
		Level1,
		Level2,
		Level3,
		Level4,
		Level5,
		Num
	}

	/// <summary>
	/// A character's five skills: level, cap (the highest level it can reach) and the experience
	/// gathered so far. A value type held in Character.Skillset, so members change it in place.
	/// </summary>
	public struct Skillset : IReflectable
	{
		/// <summary>
		/// Total progression needed for each level. Each step more than doubles the one before, so
		/// adding the next level's threshold (Character.IncrementSkillLevel) raises exactly one level.
		/// </summary>
		public static float[] ProgressionToLevel = new float[] { 0.0f, 100.0f, 250.0f, 600.0f, 1400.0f, 3000.0f };

		public static int HUD_LevelUp = StringUtil.JenkinsHash("HUD_LevelUp");

		static int[] SkillNameHashes = new int[]
		{
			StringUtil.JenkinsHash("HUD_Strength"),
			StringUtil.JenkinsHash("HUD_Firearms"),
			StringUtil.JenkinsHash("HUD_Construction"),
			StringUtil.JenkinsHash("HUD_Farming"),
			StringUtil.JenkinsHash("HUD_Medicine"),
		};

		public int Strength;
		public int Firearms;
		public int Construction;
		public int Farming;
		public int Medicine;

		public int StrengthCap;
		public int FirearmsCap;
		public int ConstructionCap;
		public int FarmingCap;
		public int MedicineCap;

		float _strengthProgression;
		float _firearmsProgression;
		float _constructionProgression;
		float _farmingProgression;
		float _medicineProgression;

		public static int GetSkillNameHash(SkillType type)
		{
			return SkillNameHashes[(int)type];
		}

		public void Reflect(Reflector reflector)
		{
			reflector.Add(ref this.Strength);
			reflector.Add(ref this.Firearms);
			reflector.Add(ref this.Construction);
			reflector.Add(ref this.Farming);
			reflector.Add(ref this.Medicine);
			reflector.Add(ref this.StrengthCap);
			reflector.Add(ref this.FirearmsCap);
			reflector.Add(ref this.ConstructionCap);
			reflector.Add(ref this.FarmingCap);
			reflector.Add(ref this.MedicineCap);
			reflector.Add(ref _strengthProgression);
			reflector.Add(ref _firearmsProgression);
			reflector.Add(ref _constructionProgression);
			reflector.Add(ref _farmingProgression);
			reflector.Add(ref _medicineProgression);
		}

		public int GetLevel(SkillType type)
		{
			switch (type)
			{
				case SkillType.Strength: return this.Strength;
				case SkillType.Firearms: return this.Firearms;
				case SkillType.Construction: return this.Construction;
				case SkillType.Farming: return this.Farming;
				case SkillType.Medicine: return this.Medicine;
			}
			return 0;
		}

		public int GetCap(SkillType type)
		{
			switch (type)
			{
				case SkillType.Strength: return this.StrengthCap;
				case SkillType.Firearms: return this.FirearmsCap;
				case SkillType.Construction: return this.ConstructionCap;
				case SkillType.Farming: return this.FarmingCap;
				case SkillType.Medicine: return this.MedicineCap;
			}
			return 0;
		}

		public float GetProgression(SkillType type)
		{
			switch (type)
			{
				case SkillType.Strength: return _strengthProgression;
				case SkillType.Firearms: return _firearmsProgression;
				case SkillType.Construction: return _constructionProgression;
				case SkillType.Farming: return _farmingProgression;
				case SkillType.Medicine: return _medicineProgression;
			}
			return 0.0f;
		}

		/// <summary>
		/// Sets the level and moves the progression to the start of that level.
		/// </summary>
		public void SetLevel(SkillType type, int level)
		{
			switch (type)
			{
				case SkillType.Strength: this.Strength = level; break;
				case SkillType.Firearms: this.Firearms = level; break;
				case SkillType.Construction: this.Construction = level; break;
				case SkillType.Farming: this.Farming = level; break;
				case SkillType.Medicine: this.Medicine = level; break;
			}
			SetProgression(type, ProgressionToLevel[Math.Max(0, Math.Min(level, (int)SkillLevel.Num - 1))]);
		}

		public void SetCap(SkillType type, int cap)
		{
			switch (type)
			{
				case SkillType.Strength: this.StrengthCap = cap; break;
				case SkillType.Firearms: this.FirearmsCap = cap; break;
				case SkillType.Construction: this.ConstructionCap = cap; break;
				case SkillType.Farming: this.FarmingCap = cap; break;
				case SkillType.Medicine: this.MedicineCap = cap; break;
			}
		}

		void SetProgression(SkillType type, float progression)
		{
			switch (type)
			{
				case SkillType.Strength: _strengthProgression = progression; break;
				case SkillType.Firearms: _firearmsProgression = progression; break;
				case SkillType.Construction: _constructionProgression = progression; break;
				case SkillType.Farming: _farmingProgression = progression; break;
				case SkillType.Medicine: _medicineProgression = progression; break;
			}
		}

		/// <summary>
		/// Adds experience. Progression stops at the cap's threshold; each threshold passed raises
		/// the level by one, and a member of the player community announces it.
		/// </summary>
		public void AddProgress(Character c, SkillType type, float amount)
		{
			int level = GetLevel(type);
			int cap = Math.Min(GetCap(type), (int)SkillLevel.Num - 1);
			if (amount <= 0.0f || level >= cap)
				return;

			float progression = Math.Min(GetProgression(type) + amount, ProgressionToLevel[cap]);
			SetProgression(type, progression);

			int newLevel = level;
			while (newLevel < cap && progression >= ProgressionToLevel[newLevel + 1])
				newLevel++;

			if (newLevel != level)
			{
				switch (type)
				{
					case SkillType.Strength: this.Strength = newLevel; break;
					case SkillType.Firearms: this.Firearms = newLevel; break;
					case SkillType.Construction: this.Construction = newLevel; break;
					case SkillType.Farming: this.Farming = newLevel; break;
					case SkillType.Medicine: this.Medicine = newLevel; break;
				}

				if (c != null && c.Community != null && c.Community == Session.Instance.CommunityManager.PlayerCommunity)
				{
					string text = GameImpl.Translate(GetSkillNameHash(type)) + " " + newLevel;
					Hud.Instance.NotificationManager.AddNotification(new CharacterNotification(c, HUD_LevelUp, text));
				}
			}
		}
	}
}
