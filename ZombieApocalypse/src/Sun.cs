using System;
using System.Collections.Generic;
using CoreLib;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// Time of day and the global lighting that follows from it. A day lasts DayLengthSecs of game
	/// time; game time 0 is StartHourOfDay o'clock. The sun rises in the east at 6, is overhead at
	/// 12 and sets in the west at 18. The lighting colours come from a table keyed by the sun's
	/// elevation, and shadows fade out while the sun is below the horizon.
	/// </summary>
	public class Sun
	{
		/// <summary>
		/// One in-game day: 24 minutes, so an hour of the day passes each real minute.
		/// </summary>
		public static float DayLengthSecs = 24f * 60f;
		public static TimeSpan DayLength = TimeSpan.FromSeconds(DayLengthSecs);

		/// <summary>
		/// The hour of the day at game time 0. The cheat menu moves it to set the time of day.
		/// </summary>
		public static float StartHourOfDay = 8f;

		/// <summary>
		/// Fixed midday lighting, for views that don't follow the time of day (portraits, pip).
		/// </summary>
		public static GlobalLightingSettings DayLight = new GlobalLightingSettings(new Color(90, 90, 100), new Color(255, 244, 214), new Color(70, 90, 120), new Color(60, 60, 60));

		public static float ShadowMapVarianceClamp = 0.0002f;
		public static float ShadowMapVarianceClampOnCharacters = 0.0005f;
		public static float ShadowMapVarianceClampOnGrass = 0.001f;
		public static float ShadowMapLightBleedRescale = 0.3f;

		/// <summary>
		/// Lighting at sun elevations in degrees, from midnight (-90) to noon (90), in increasing
		/// order.
		/// </summary>
		static GlobalLightingSettingsForSunAngle[] LightingTable = new GlobalLightingSettingsForSunAngle[]
		{
			new GlobalLightingSettingsForSunAngle(-90f, new GlobalLightingSettings(new Color(25, 30, 55), new Color(40, 50, 90), new Color(15, 20, 40), new Color(10, 10, 20))),
			new GlobalLightingSettingsForSunAngle(-12f, new GlobalLightingSettings(new Color(30, 35, 60), new Color(50, 60, 100), new Color(20, 25, 45), new Color(15, 15, 25))),
			new GlobalLightingSettingsForSunAngle(0f, new GlobalLightingSettings(new Color(80, 60, 70), new Color(230, 120, 70), new Color(60, 60, 100), new Color(50, 35, 35))),
			new GlobalLightingSettingsForSunAngle(15f, new GlobalLightingSettings(new Color(90, 80, 85), new Color(255, 200, 150), new Color(70, 80, 115), new Color(60, 50, 45))),
			new GlobalLightingSettingsForSunAngle(90f, DayLight),
		};

		/// <summary>
		/// Shadows are at full strength from this elevation up, and gone at the horizon.
		/// </summary>
		const float FullShadowElevation = 10f;

		public GlobalLightingSettings LightingSettings;
		public float ShadowMapMultiplier = 1f;

		/// <summary>
		/// Sun elevation in degrees: 0 at sunrise and sunset, 90 at noon, -90 at midnight.
		/// </summary>
		public float Elevation;

		public Sun()
		{
			LightingSettings = new GlobalLightingSettings(DayLight.Ambient, DayLight.Diffuse, DayLight.Fill, DayLight.Back);
			Update(TimeSpan.Zero);
		}

		/// <summary>
		/// Moves the sun to the given game time and sets the lighting colours and the shadow
		/// strength.
		/// </summary>
		public void Update(TimeSpan time)
		{
			float hour = ((float)time.TotalSeconds / DayLengthSecs * 24f + StartHourOfDay) % 24f;
			if (hour < 0f)
				hour += 24f;

			// The sun's path: angle 0 at 6 o'clock (east horizon), 90 at noon, 180 at 18 o'clock
			// (west horizon), 270 at midnight.
			float pathAngle = MathHelper.ToRadians((hour - 6f) / 12f * 180f);
			Elevation = MathHelper.ToDegrees((float)Math.Asin(Math.Sin(pathAngle)));

			LerpLighting(Elevation, LightingSettings);

			ShadowMapMultiplier = MathHelper.Clamp(Elevation / FullShadowElevation, 0f, 1f);
		}

		static void LerpLighting(float elevation, GlobalLightingSettings result)
		{
			int last = LightingTable.Length - 1;
			if (elevation <= LightingTable[0].SunAngle)
			{
				Copy(LightingTable[0].LightingSettings, result);
				return;
			}
			for (int i = 0; i < last; ++i)
			{
				GlobalLightingSettingsForSunAngle a = LightingTable[i];
				GlobalLightingSettingsForSunAngle b = LightingTable[i + 1];
				if (elevation <= b.SunAngle)
				{
					float t = (elevation - a.SunAngle) / (b.SunAngle - a.SunAngle);
					result.Ambient = Color.Lerp(a.LightingSettings.Ambient, b.LightingSettings.Ambient, t);
					result.Diffuse = Color.Lerp(a.LightingSettings.Diffuse, b.LightingSettings.Diffuse, t);
					result.Fill = Color.Lerp(a.LightingSettings.Fill, b.LightingSettings.Fill, t);
					result.Back = Color.Lerp(a.LightingSettings.Back, b.LightingSettings.Back, t);
					return;
				}
			}
			Copy(LightingTable[last].LightingSettings, result);
		}

		static void Copy(GlobalLightingSettings from, GlobalLightingSettings to)
		{
			to.Ambient = from.Ambient;
			to.Diffuse = from.Diffuse;
			to.Fill = from.Fill;
			to.Back = from.Back;
		}
	}
}
