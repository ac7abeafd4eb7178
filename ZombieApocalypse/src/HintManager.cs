/*
 * Decides which single gameplay hint is on screen, keeps a use count for each hint, and draws the
 * current hint as a banner that slides down from the top of the main viewport. Each hint gets a
 * rank from the order of the SetupHint calls in the constructor, plus a cap on how many uses it
 * may count. A hint may replace the current one only while it is under its cap and ranks strictly
 * above it. Game code calls the public On methods when events happen, and Update runs once per
 * frame: it raises quest, tutorial and combat hints from the controlled character's state, then
 * clears the current hint when its condition ends or its time runs out. Every shown hint rewrites
 * the shared StringBuilder that Draw renders, and only the use counts and the zombie-charge tally
 * pass through Reflect.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CoreLib;

namespace ZombieApocalypse
{
	public class HintManager : IReflectable
	{
		/// <summary>
		/// Minimum quiet gap after a hint clears. HasBeenAWhileSinceLastHint compares it against
		/// LastHintTime, so the double-click, switch-target, legshot and headshot hints wait at
		/// least ten seconds after the previous hint ends.
		/// </summary>
		private static TimeSpan AWhile = TimeSpan.FromSeconds( 10.0 );
		/// <summary>
		/// Display time for hints that close on a timer. Each check subtracts CurrentHintStartTime
		/// from the session time, so a hint set at 100 s clears on the first update at or after 108
		/// s.
		/// </summary>
		private static TimeSpan HintShowTime = TimeSpan.FromSeconds( 8.0 );
		/// <summary>
		/// Each HINT_ and HUD_ key is the JenkinsHash of its name, computed once when the class
		/// initialises and later handed to GameImpl.Translate. Only the hash is kept, so a
		/// different spelling of the string gives a different key.
		/// </summary>
		private static int HINT_TargetOutOfRange = global::CoreLib.StringUtil.JenkinsHash("HINT_TargetOutOfRange");
		private static int HINT_DodgeZombies = global::CoreLib.StringUtil.JenkinsHash("HINT_DodgeZombies");
		private static int HINT_NeedBandages = global::CoreLib.StringUtil.JenkinsHash("HINT_NeedBandages");
		private static int HINT_TakesTimeToHeal = global::CoreLib.StringUtil.JenkinsHash("HINT_TakesTimeToHeal");
		private static int HINT_CommandModeIsDisabled = global::CoreLib.StringUtil.JenkinsHash("HINT_CommandModeIsDisabled");
		private static int HINT_GoToCommandMode = global::CoreLib.StringUtil.JenkinsHash("HINT_GoToCommandMode");
		private static int HINT_Encumbered = global::CoreLib.StringUtil.JenkinsHash("HINT_Encumbered");
		private static int HINT_StoreUnwantedPistols = global::CoreLib.StringUtil.JenkinsHash("HINT_StoreUnwantedPistols");
		private static int HINT_RoleInterruptedToDrink = global::CoreLib.StringUtil.JenkinsHash("HINT_RoleInterruptedToDrink");
		private static int HINT_RoleInterruptedToEat = global::CoreLib.StringUtil.JenkinsHash("HINT_RoleInterruptedToEat");
		private static int HINT_RoleInterruptedToSleep = global::CoreLib.StringUtil.JenkinsHash("HINT_RoleInterruptedToSleep");
		private static int HINT_AimWhenExploring = global::CoreLib.StringUtil.JenkinsHash("HINT_AimWhenExploring");
		private static int HINT_EquipToolbox = global::CoreLib.StringUtil.JenkinsHash("HINT_EquipToolbox");
		private static int HINT_ShootThroughFence = global::CoreLib.StringUtil.JenkinsHash("HINT_ShootThroughFence");
		private static int HINT_ShootFast = global::CoreLib.StringUtil.JenkinsHash("HINT_ShootFast");
		private static int HINT_MoveFastInCommandMode = global::CoreLib.StringUtil.JenkinsHash("HINT_MoveFastInCommandMode");
		private static int HINT_EquipPistol = global::CoreLib.StringUtil.JenkinsHash("HINT_EquipPistol");
		private static int HINT_HoldLTToAim = global::CoreLib.StringUtil.JenkinsHash("HINT_HoldLTToAim");
		private static int HINT_ShootLowAccuracy = global::CoreLib.StringUtil.JenkinsHash("HINT_ShootLowAccuracy");
		private static int HINT_ShootHighAccuracy = global::CoreLib.StringUtil.JenkinsHash("HINT_ShootHighAccuracy");
		private static int HINT_WaitForCrosshairToGoRed = global::CoreLib.StringUtil.JenkinsHash("HINT_WaitForCrosshairToGoRed");
		private static int HINT_BulletResistantVest = global::CoreLib.StringUtil.JenkinsHash("HINT_BulletResistantVest");
		private static int HINT_DontHaveKey = global::CoreLib.StringUtil.JenkinsHash("HINT_DontHaveKey");
		private static int HINT_CommunityMemberHasKey = global::CoreLib.StringUtil.JenkinsHash("HINT_CommunityMemberHasKey");
		private static int HINT_YourBaseHasKey = global::CoreLib.StringUtil.JenkinsHash("HINT_YourBaseHasKey");
		private static int HINT_BuildingOwnedByOtherCommunity = global::CoreLib.StringUtil.JenkinsHash("HINT_BuildingOwnedByOtherCommunity");
		private static int HINT_BuildingOccupiedByOtherCommunity = global::CoreLib.StringUtil.JenkinsHash("HINT_BuildingOccupiedByOtherCommunity");
		private static int HINT_BuildingFull = global::CoreLib.StringUtil.JenkinsHash("HINT_BuildingFull");
		private static int HINT_InventoryFull = global::CoreLib.StringUtil.JenkinsHash("HINT_InventoryFull");
		private static int HINT_TooTiredToFight = global::CoreLib.StringUtil.JenkinsHash("HINT_TooTiredToFight");
		private static int HINT_DontHaveToolbox = global::CoreLib.StringUtil.JenkinsHash("HINT_DontHaveToolbox");
		private static int HINT_AlreadyHasBuilder = global::CoreLib.StringUtil.JenkinsHash("HINT_AlreadyHasBuilder");
		private static int HINT_AlreadyBuildingSomething = global::CoreLib.StringUtil.JenkinsHash("HINT_AlreadyBuildingSomething");
		private static int HINT_ConstructionSkillTooLow = global::CoreLib.StringUtil.JenkinsHash("HINT_ConstructionSkillTooLow");
		private static int HINT_ConstructionSkillTooLowToResume = global::CoreLib.StringUtil.JenkinsHash("HINT_ConstructionSkillTooLowToResume");
		private static int HINT_CantDemolishOccupied = global::CoreLib.StringUtil.JenkinsHash("HINT_CantDemolishOccupied");
		private static int HINT_CantDemolishEquipment = global::CoreLib.StringUtil.JenkinsHash("HINT_CantDemolishEquipment");
		private static int HINT_FarmingSkillTooLow = global::CoreLib.StringUtil.JenkinsHash("HINT_FarmingSkillTooLow");
		private static int HINT_RockyGround = global::CoreLib.StringUtil.JenkinsHash("HINT_RockyGround");
		private static int HINT_WateringCanEmpty = global::CoreLib.StringUtil.JenkinsHash("HINT_WateringCanEmpty");
		private static int HINT_WateringCanFull = global::CoreLib.StringUtil.JenkinsHash("HINT_WateringCanFull");
		private static int HINT_DontExplore = global::CoreLib.StringUtil.JenkinsHash("HINT_DontExplore");
		private static int HINT_DontExplore1 = global::CoreLib.StringUtil.JenkinsHash("HINT_DontExplore1");
		private static int HINT_CantOpenEnemyGate = global::CoreLib.StringUtil.JenkinsHash("HINT_CantOpenEnemyGate");
		private static int HINT_AimAndPunch = global::CoreLib.StringUtil.JenkinsHash("HINT_AimAndPunch");
		private static int HINT_AimAndShoot = global::CoreLib.StringUtil.JenkinsHash("HINT_AimAndShoot");
		private static int HINT_FatigueHigh = global::CoreLib.StringUtil.JenkinsHash("HINT_FatigueHigh");
		private static int HINT_SearchForAmmo = global::CoreLib.StringUtil.JenkinsHash("HINT_SearchForAmmo");
		private static int HINT_GiveAliceWater = global::CoreLib.StringUtil.JenkinsHash("HINT_GiveAliceWater");
		private static int HINT_AliceStillThirsty = global::CoreLib.StringUtil.JenkinsHash("HINT_AliceStillThirsty");
		private static int HINT_ViewHouseInventoryFindFood = global::CoreLib.StringUtil.JenkinsHash("HINT_ViewHouseInventoryFindFood");
		private static int HINT_ViewYourInventoryEatFood = global::CoreLib.StringUtil.JenkinsHash("HINT_ViewYourInventoryEatFood");
		private static int HINT_SelectDIYQuest = global::CoreLib.StringUtil.JenkinsHash("HINT_SelectDIYQuest");
		private static int HINT_SelectInsulinQuest = global::CoreLib.StringUtil.JenkinsHash("HINT_SelectInsulinQuest");
		private static int HINT_KateBarlowGender = global::CoreLib.StringUtil.JenkinsHash("HINT_KateBarlowGender");
		private static int HINT_WrongPersonality = global::CoreLib.StringUtil.JenkinsHash("HINT_WrongPersonality");
		private static int HINT_DemoTimeout = global::CoreLib.StringUtil.JenkinsHash("HINT_DemoTimeout");
		private static int HINT_DoubleClickToRun_EnterBuilding = global::CoreLib.StringUtil.JenkinsHash("HINT_DoubleClickToRun_EnterBuilding");
		private static int HINT_DoubleClickToRun_CommandMode = global::CoreLib.StringUtil.JenkinsHash("HINT_DoubleClickToRun_CommandMode");
		private static int HINT_Legshot = global::CoreLib.StringUtil.JenkinsHash("HINT_Legshot");
		private static int HINT_Headshot = global::CoreLib.StringUtil.JenkinsHash("HINT_Headshot");
		private static int HINT_SwitchTargets = global::CoreLib.StringUtil.JenkinsHash("HINT_SwitchTargets");
		private static int HINT_Paused = global::CoreLib.StringUtil.JenkinsHash("HINT_Paused");
		private static int HINT_FastForwarded = global::CoreLib.StringUtil.JenkinsHash("HINT_FastForwarded");
		private static int HINT_PauseDisabled = global::CoreLib.StringUtil.JenkinsHash("HINT_PauseDisabled");
		private static int HINT_FastForwardDisabled = global::CoreLib.StringUtil.JenkinsHash("HINT_FastForwardDisabled");
		private static int HINT_GatherCancelled = global::CoreLib.StringUtil.JenkinsHash("HINT_GatherCancelled");
		private static int HINT_GuardCancelled = global::CoreLib.StringUtil.JenkinsHash("HINT_GuardCancelled");
		private static int HINT_FarmCancelled = global::CoreLib.StringUtil.JenkinsHash("HINT_FarmCancelled");
		private static int HINT_BuildCancelled = global::CoreLib.StringUtil.JenkinsHash("HINT_BuildCancelled");
		private static int HINT_RepairCancelled = global::CoreLib.StringUtil.JenkinsHash("HINT_RepairCancelled");
		private static int HINT_CaptureCancelled = global::CoreLib.StringUtil.JenkinsHash("HINT_CaptureCancelled");
		/// <summary>
		/// Role label keys, read only by GetRoleName to fill the %2 slot of the role-interruption
		/// hints.
		/// </summary>
		private static int HUD_RoleGathering = global::CoreLib.StringUtil.JenkinsHash("HUD_RoleGathering");
		private static int HUD_RoleFarming = global::CoreLib.StringUtil.JenkinsHash("HUD_RoleFarming");
		private static int HUD_RoleBuilding = global::CoreLib.StringUtil.JenkinsHash("HUD_RoleBuilding");
		private static int HUD_RoleGuarding = global::CoreLib.StringUtil.JenkinsHash("HUD_RoleGuarding");
		private static int HUD_RoleRepairing = global::CoreLib.StringUtil.JenkinsHash("HUD_RoleRepairing");
		private static int HUD_RoleCapturing = global::CoreLib.StringUtil.JenkinsHash("HUD_RoleCapturing");

		/// <summary>
		/// Global switch shared by every HintManager. When it is false, SetCurrentHint plays no
		/// sound and Draw renders nothing, but hints are still picked, counted and cleared as
		/// usual.
		/// </summary>
		public static bool ShowHints = true;

		/// <summary>
		/// Next free rank. Each SetupHint call takes the current value and then bumps it, so after
		/// the constructor it equals the number of registered hints, 52.
		/// </summary>
		private int MaxPriority;
		/// <summary>
		/// How many times each hint has counted as used, indexed by (int)Hint. Some hints count
		/// when shown, others only when the player does what the hint asks. Saved by Reflect and
		/// zeroed by Reset.
		/// </summary>
		private int[] UsedCount = new int[(int)Hint.Count];
		/// <summary>
		/// Use cap per hint; a hint stops being allowed once UsedCount reaches it. Hints never
		/// passed to SetupHint keep 0 here, so IsHintCurrentlyAllowed never lets them through.
		/// </summary>
		private int[] DesiredCount = new int[(int)Hint.Count];
		/// <summary>
		/// Rank taken from SetupHint order, where a later registration outranks an earlier one.
		/// Unregistered hints share rank 0 with Hint.None.
		/// </summary>
		private int[] Priority = new int[(int)Hint.Count];
		/// <summary>
		/// Reverse of Priority, mapping a rank to (int)Hint; filled by SetupHint.
		/// </summary>
		private int[] PriorityToHintIndex = new int[(int)Hint.Count];
		/// <summary>
		/// Frame counter for the aim-when-exploring check: it counts up to GameImpl.FramesPerSecond
		/// and then scans nearby communities. The value -1 parks the check after that hint has been
		/// current, until its triggering conditions fail on a frame when it is no longer showing.
		/// </summary>
		private int ExploringTimer;

		/// <summary>
		/// The hint on screen, or Hint.None. Its rank is the bar every new hint has to beat.
		/// </summary>
		public Hint CurrentHint;
		/// <summary>
		/// The character the hint is about, or null for hints set without one, such as pause or
		/// command mode. Most clearing rules end the hint when the controlled character no longer
		/// matches.
		/// </summary>
		public Character CurrentHintCharacter;
		/// <summary>
		/// Session time at which SetCurrentHint ran; timed hints clear HintShowTime after it. Set
		/// back to zero on clear.
		/// </summary>
		public TimeSpan CurrentHintStartTime;
		/// <summary>
		/// Session time of the last clear, read by HasBeenAWhileSinceLastHint.
		/// </summary>
		public TimeSpan LastHintTime;
		/// <summary>
		/// The role the character held when a role-interruption hint was raised; that hint clears
		/// once GetRole returns anything else.
		/// </summary>
		public Role CurrentHintRole;
		/// <summary>
		/// Shared text buffer. Every hint setter empties it and writes its translated text, and
		/// Draw renders whatever it holds. ClearCurrentHint leaves it alone, so the old text stays
		/// visible while the banner slides out.
		/// </summary>
		private System.Text.StringBuilder _sb = new System.Text.StringBuilder( 300 );
		/// <summary>
		/// Slide amount of the banner, from 0 (hidden) to 1 (fully shown), advanced at the end of
		/// each Update.
		/// </summary>
		private float Transition;
		/// <summary>
		/// Running total of zombie charges reported through OnChargedByZombie. Saved by Reflect and
		/// not cleared by Reset.
		/// </summary>
		private int ChargedByZombieCount;

		/// <summary>
		/// Picks between the low- and high-accuracy road-sign hints during the simple road-sign
		/// quest. It becomes true only inside OnWantShootHighAccuracy and is neither saved nor
		/// reset.
		/// </summary>
		private bool HasShotLowAccuracy;

		/// <summary>
		/// The order of the SetupHint calls below is the rank order: Hint.None takes 0, DemoTimout
		/// 1, and so on up to FastForwarded at 51. Moving a line changes which hints can interrupt
		/// which. The road-sign chain, for example, rises from EquipPistolToShootSign at 27 through
		/// HoldLTToAim 28, ShootSignLowAccuracy 29 and ShootSignHighAccuracy 30 to
		/// WaitForCrosshairToGoRed 31.
		/// </summary>
		public HintManager()
		{
			// Registered with a cap of 0, so the empty slot can never be chosen, and every other
			// hint, ranked above 0, can replace it.
			SetupHint( Hint.None, 0 );
			// A cap of int.MaxValue means the hint never runs out of uses in practice.
			SetupHint( Hint.DemoTimout, int.MaxValue );
			SetupHint( Hint.RoleCancelled, int.MaxValue );
			SetupHint( Hint.PauseDisabled, int.MaxValue );
			SetupHint( Hint.FastForwardDisabled, int.MaxValue );
			// A cap of 1 makes a hint a one-off once it has counted; a cap of 5 lets it count five
			// times.
			SetupHint( Hint.DoubleClickToRun_CommandMode, 1 );
			SetupHint( Hint.DoubleClickToRun_EnteringBuilding, 1 );
			SetupHint( Hint.SwitchTargets, 1 );
			SetupHint( Hint.Legshot, 1 );
			SetupHint( Hint.Headshot, 1 );
			SetupHint( Hint.MoveFastInCommandMode, 1 );
			SetupHint( Hint.AimWhenExploring, 1 );
			SetupHint( Hint.CantCarryEverything, 2 );
			SetupHint( Hint.RoleInterruptedToDrink, 5 );
			SetupHint( Hint.RoleInterruptedToEat, 5 );
			SetupHint( Hint.RoleInterruptedToSleep, 5 );
			SetupHint( Hint.FatigueHigh, 5 );
			SetupHint( Hint.SearchForAmmo, 1 );
			SetupHint( Hint.Encumbered, int.MaxValue );
			SetupHint( Hint.ActionDisabled, int.MaxValue );
			SetupHint( Hint.WrongPersonality, int.MaxValue );
			SetupHint( Hint.StoreUnwantedPistols, 1 );
			SetupHint( Hint.GoToCommandMode, 1 );
			SetupHint( Hint.EquipToolbox, 1 );
			SetupHint( Hint.AliceStillThirsty, 1 );
			SetupHint( Hint.GiveAliceWater, 1 );
			SetupHint( Hint.ShootThroughFence, 1 );
			SetupHint( Hint.EquipPistolToShootSign, 1 );
			SetupHint( Hint.HoldLTToAim, 1 );
			SetupHint( Hint.ShootSignLowAccuracy, 1 );
			SetupHint( Hint.ShootSignHighAccuracy, 1 );
			SetupHint( Hint.WaitForCrosshairToGoRed, 1 );
			SetupHint( Hint.ShootFast, 1 );
			SetupHint( Hint.EquipPistolToShootZombie, 1 );
			SetupHint( Hint.AimAndPunch, 1 );
			SetupHint( Hint.AimAndShoot, 1 );
			SetupHint( Hint.ViewHouseInventoryFindFood, 1 );
			SetupHint( Hint.ViewYourInventoryEatFood, 1 );
			SetupHint( Hint.SelectDIYQuest, 1 );
			SetupHint( Hint.SelectInsulinQuest, 1 );
			SetupHint( Hint.KateBarlowGender, int.MaxValue );
			SetupHint( Hint.TakesTimeToHeal, 3 );
			SetupHint( Hint.TooTiredToFight, 5 );
			SetupHint( Hint.TargetOutOfRange, 5 );
			SetupHint( Hint.BulletResistantVest, 5 );
			SetupHint( Hint.DodgeZombies, 3 );
			SetupHint( Hint.NeedBandages, 5 );
			SetupHint( Hint.CommandModeIsDisabled, int.MaxValue );
			SetupHint( Hint.DontExplore, 1 );
			SetupHint( Hint.DontExplore1, 1 );
			SetupHint( Hint.Paused, 5 );
			SetupHint( Hint.FastForwarded, 5 );
		}

		/// <summary>
		/// Assigns the next rank to a hint and records its cap. Calling it twice for the same hint
		/// gives that hint the later rank and leaves the earlier rank slot still pointing at it.
		/// </summary>
		private void SetupHint( Hint hint, int desiredCount )
		{
			int p = MaxPriority++;
			DesiredCount[(int)hint] = desiredCount;
			Priority[(int)hint] = p;
			PriorityToHintIndex[p] = (int)hint;
		}

		/// <summary>
		/// Zeroes only the use counts. Ranks, caps, the current hint, ChargedByZombieCount and
		/// HasShotLowAccuracy are left untouched.
		/// </summary>
		public void Reset()
		{
			for( int i = 0; i < UsedCount.Length; i++ )
				UsedCount[i] = 0;
		}

		/// <summary>
		/// True when the hint still has uses left and ranks strictly above the current hint.
		/// Because the test is strict, a hint can never replace itself: while NeedBandages (46) is
		/// current, a second OnInjured call is refused. With nothing current, any registered hint
		/// with uses left passes, since Hint.None ranks 0.
		/// </summary>
		public bool IsHintCurrentlyAllowed( Hint hint )
		{
			return UsedCount[(int)hint] < DesiredCount[(int)hint] && Priority[(int)hint] > Priority[(int)CurrentHint];
		}

		/// <summary>
		/// Counts one use without touching the screen. Several quest-finished handlers call it to
		/// retire a hint that may never have shown.
		/// </summary>
		public void IncrementHintUsedCount( Hint hint )
		{
			UsedCount[(int)hint]++;
		}

		/// <summary>
		/// Makes the hint current with no rank or cap check, and does not count a use. Callers test
		/// IsHintCurrentlyAllowed first where needed and must refill _sb afterwards, or Draw would
		/// show the previous text.
		/// </summary>
		public void SetCurrentHint( Hint hint, Character character )
		{
			CurrentHint = hint;
			CurrentHintCharacter = character;
			CurrentHintStartTime = Session.Instance.Time;
			// The hint sound follows the global ShowHints switch, so hidden hints stay silent.
			if( ShowHints )
				SoundManager.PlayMenuSound( SoundManager.HintSound );
		}

		/// <summary>
		/// Empties the hint slot and stamps LastHintTime, then may immediately raise a new hint:
		/// the pistol-storage hint while the TakeGuns quest is current, and the bandage hint for an
		/// injured member of the player's community. A caller that clears and then sets another
		/// hint either replaces the re-raised one, if it sets unconditionally, or is refused by the
		/// rank check.
		/// </summary>
		public void ClearCurrentHint()
		{
			CurrentHint = Hint.None;
			CurrentHintCharacter = null;
			CurrentHintStartTime = TimeSpan.Zero;
			CurrentHintRole = Role.None;
			LastHintTime = Session.Instance.Time;

			if( StoryManager.Instance.GetCurrentQuestUniqueID() == ActiveQuest.QUEST_TakeGuns )
			{
				// If still playing the "Find Ammo" quest, set the "Store Unwanted Pistols" hint.
				OnTakeGunsQuestStarted();
			}

			// Each living, non-zombie member with an unbandaged injury gets an OnInjured call.
			// Once the first one sets NeedBandages, the rest are refused because a hint cannot
			// outrank itself, so the hint names the first injured member in list order.
			// NeedBandages (46) outranks StoreUnwantedPistols (21), so an injury replaces the
			// pistol hint raised just above.
			foreach( Character c in Session.Instance.CommunityManager.PlayerCommunity.Members )
			{
				if( c.AliveAndNotZombie && c.HasUnbandagedInjury( 0 ) )
				{
					OnInjured( c );
				}
			}
		}

		/// <summary>
		/// True only when nothing is showing and at least AWhile has passed since the last clear;
		/// for example, after a clear at 50 s it turns true at 60 s.
		/// </summary>
		private bool HasBeenAWhileSinceLastHint()
		{
			return ( CurrentHint == Hint.None ) && ( Session.Instance.Time - LastHintTime >= AWhile );
		}

		/// <summary>
		/// Saves or loads the use counts as a length followed by one value per entry, then
		/// ChargedByZombieCount. On load, a longer saved list is read through but its extra values
		/// are dropped, and a shorter one leaves the remaining counts as they were.
		/// </summary>
		public void Reflect( Reflector reflector )
		{
			int c = UsedCount.Length;
			reflector.AddAfter( ref c, 211 );
			for( int i = 0; i < c; i++ )
			{
				// Indices past the array are still passed to the reflector with a 0 so every saved
				// value is consumed; only those within range are stored back on load.
				int uc = i < UsedCount.Length ? UsedCount[i] : 0;
				reflector.Add( ref uc );
				if( reflector.IsDeserialising )
				{
					if( i < UsedCount.Length )
						UsedCount[i] = uc;
				}
			}
			reflector.AddAfter( ref ChargedByZombieCount, 212 );
		}

		/// <summary>
		/// Compares squared distances on the XZ plane against 6 squared (36), which avoids a square
		/// root. Returns false when the object with that unique ID is missing or is not a
		/// Character.
		/// </summary>
		private bool IsFirstZombieInRange( Character controlled )
		{
			const float Radius = 6f;
			Character u = GameObjectManager.Instance.GetObjectByUniqueID( Character.UNIQUEID_FirstZombie ) as Character;
			if( u != null )
				return ( u.PosXZ - controlled.PosXZ ).LengthSquared() <= Radius * Radius;
			return false;
		}

		/// <summary>
		/// Same 6-unit test as IsFirstZombieInRange, applied to the object with
		/// UNIQUEID_SecondZombie.
		/// </summary>
		private bool IsSecondZombieInRange( Character controlled )
		{
			const float Radius = 6f;
			Character u = GameObjectManager.Instance.GetObjectByUniqueID( Character.UNIQUEID_SecondZombie ) as Character;
			if( u != null )
				return ( u.PosXZ - controlled.PosXZ ).LengthSquared() <= Radius * Radius;
			return false;
		}

		/// <summary>
		/// Same 6-unit XZ test against the practice road sign; false if that object is absent or is
		/// not a RoadSignSpeedLimit.
		/// </summary>
		private bool IsPracticeRoadSignInRange( Character controlled )
		{
			const float Radius = 6f;
			RoadSignSpeedLimit roadSign = GameObjectManager.Instance.GetObjectByUniqueID( RoadSignSpeedLimit.UNIQUEID_PracticeRoadSign ) as RoadSignSpeedLimit;
			if( roadSign != null )
				return ( roadSign.PosXZ - controlled.PosXZ ).LengthSquared() <= Radius * Radius;
			return false;
		}

		/// <summary>
		/// Chooses the first road-sign step for a character within range. An equipped gun leads to
		/// the aim hint; otherwise a pistol in the inventory leads to the equip hint; with neither,
		/// nothing is set. Both targets are set without rank checks, so callers gate this call
		/// themselves.
		/// </summary>
		private void CheckPracticeRoadSign( Character controlled )
		{
			if( IsPracticeRoadSignInRange( controlled ) )
			{
				if( controlled.EquipedItem as Gun != null )
				{
					OnWantHoldLTToAim( controlled );
				}
				else if( controlled.Inventory.FindItemOfType( GameObjectType.Pistol ) != null )
				{
					OnWantEquipPistolToShootSign( controlled );
				}
			}
		}

		/// <summary>
		/// True when the character with the UNIQUEID_IkeIvers ID exists, has exactly zero blood
		/// loss and is visible in some view. Both the raising and the clearing of the fence hint
		/// depend on it.
		/// </summary>
		private bool IsRosettaVisible()
		{
			Character rosetta = GameObjectManager.Instance.GetObjectByUniqueID( Character.UNIQUEID_IkeIvers ) as Character;
			return rosetta != null && rosetta.GetBloodLoss() == 0f && rosetta.IsVisibleInAnyView();
		}

		/// <summary>
		/// Checks, in order, the rounds already loaded, matching ammo in the character's own
		/// inventory, then each follower's inventory, and stops at the first hit. A null follower
		/// list counts as none.
		/// </summary>
		private bool HasAmmoForCurrentGun( Character controlled, Gun gun )
		{
			if( gun.CurrentAmmo > 0 )
				return true;

			if( controlled.Inventory.GetAmmoCountOfType( gun.GetAmmoType(), true ) > 0 )
				return true;

			if( controlled.Followers != null )
				for( int i = 0; i < controlled.Followers.Count; i++ )
					if( controlled.Followers[i].Inventory.GetAmmoCountOfType(  gun.GetAmmoType(), true ) > 0 )
						return true;
			return false;
		}

		/// <summary>
		/// Runs once per frame. While play is running and a character is controlled, it first
		/// raises hints from that character's state, but only if the character is
		/// player-controllable. These checks run in a fixed order, and later checks see the hint
		/// set by earlier ones. It then runs the clearing rule for whatever hint is current. The
		/// banner slide advances on every call, paused or not.
		/// </summary>
		public void Update( bool paused )
		{
			Character controlled = Session.Instance.ControlledCharacter;
			if( paused == false && controlled != null )
			{
				// Read once per frame; both the raising checks and the select-quest clearing rules
				// compare against it.
				int questUID = StoryManager.Instance.GetCurrentQuestUniqueID();

				#region Handle role interruption hints
				if( controlled.IsControllableByPlayer() )
				{
					// Role-interruption hints fire when a character with a role shows the sleep,
					// drink or eat overhead icon. Each On call counts its use, so each of these
					// appears at most five times.
					if( controlled.GetRole() != Role.None )
					{
						Microsoft.Xna.Framework.Graphics.Texture2D icon = controlled.GetOverheadActionIcon();
						if( icon == Cursor.CursorSleep )
						{
							OnRoleInterruptedToSleep( controlled );
						}
						else if( icon == Cursor.CursorWaterBottle )
						{
							OnRoleInterruptedToDrink( controlled );
						}
						else if( icon == Cursor.CursorEat )
						{
							OnRoleInterruptedToEat( controlled );
						}
					}

					// Quest-selection hints for two specific character IDs. For the first, the DIY
					// hint is offered while QUEST_GiveIshamBackpack is active but not current. The
					// insulin hint is offered while QUEST_FortKohai is active but not current and
					// the backpack quest is inactive.
					if( controlled.GetUniqueID() == Character.UNIQUEID_JoeWheeler )
					{
						if( IsHintCurrentlyAllowed( Hint.SelectDIYQuest ) && questUID != ActiveQuest.QUEST_GiveIshamBackpack && StoryManager.Instance.IsQuestActive( ActiveQuest.QUEST_GiveIshamBackpack ) )
							OnWantSelectDIYQuest( controlled );
						else if( IsHintCurrentlyAllowed( Hint.SelectInsulinQuest ) && questUID != ActiveQuest.QUEST_FortKohai && StoryManager.Instance.IsQuestActive( ActiveQuest.QUEST_FortKohai ) && StoryManager.Instance.IsQuestActive( ActiveQuest.QUEST_GiveIshamBackpack ) == false )
							OnWantSelectInsulinQuest( controlled );
					}
					else if( controlled.GetUniqueID() == Character.UNIQUEID_IshamSeely )
					{
						// For the second character the checks run in order: the DIY hint for the
						// backpack quest, the DIY hint for the hardware-store quest, then the
						// command-mode hint. That last one waits until the hardware-store quest is
						// current, its new-quest notification is done and the fly camera is off.
						// The equip-toolbox hint then follows during QUEST_BuildFence while
						// anything other than a toolbox is the desired weapon.
						if( IsHintCurrentlyAllowed( Hint.SelectDIYQuest ) && questUID != ActiveQuest.QUEST_GiveIshamBackpack && StoryManager.Instance.IsQuestActive( ActiveQuest.QUEST_GiveIshamBackpack ) )
							OnWantSelectDIYQuest( controlled );
						else if( IsHintCurrentlyAllowed( Hint.SelectDIYQuest ) && questUID != ActiveQuest.QUEST_DejadoHardwareStore && StoryManager.Instance.IsQuestActive( ActiveQuest.QUEST_DejadoHardwareStore ) )
							OnWantSelectDIYQuest( controlled );
						else if( IsHintCurrentlyAllowed( Hint.GoToCommandMode ) && questUID == ActiveQuest.QUEST_DejadoHardwareStore && Hud.Instance.NotificationManager.IsNewQuestNotificationInPipeline( ActiveQuest.QUEST_DejadoHardwareStore ) == false && Session.Instance.GameCamera.FlyCam == false )
							OnCommandModeEnabled( controlled );
						else if( IsHintCurrentlyAllowed( Hint.EquipToolbox ) && Session.Instance.GameCamera.FlyCam == false && questUID == ActiveQuest.QUEST_BuildFence && Hud.Instance.NotificationManager.IsNewQuestNotificationInPipeline( ActiveQuest.QUEST_BuildFence ) == false && controlled.DesiredEquipedWeaponType != GameObjectType.Toolbox )
							OnWantEquipToolbox( controlled );
					}
				#endregion

				#region Check what hints can be displayed
				#region High priority hints (must come before low priority)
				// These two rank low (16 and 17), so any later check in the same frame with a
				// higher rank can still take the slot from them.
				if( IsHintCurrentlyAllowed( Hint.FatigueHigh ) )
				{
					if( controlled.GetFatigueMinusAdrenaline() >= Character.ExhaustedFatigueLevel )
						OnFatigueHigh( controlled );
				}

				if( IsHintCurrentlyAllowed( Hint.SearchForAmmo ) )
				{
					Gun gun = controlled.EquipedItem as Gun;
					// Only for an equipped gun that is empty, with no spare rounds on the
					// character or on any follower.
					if( gun != null && gun.CurrentAmmo == 0 && HasAmmoForCurrentGun( controlled, gun) == false )
						OnWantSearchForAmmo( controlled );
				}
				#endregion
				#region Quest hints
				// Shown while the FindFood quest is current, its new-quest notification has
				// finished, and the character is inside the building with the
				// UNIQUEID_DejadoHouse1 ID.
				if( IsHintCurrentlyAllowed( Hint.ViewHouseInventoryFindFood ) && questUID == ActiveQuest.QUEST_FindFood && !Hud.Instance.NotificationManager.IsNewQuestNotificationInPipeline( ActiveQuest.QUEST_FindFood ) && controlled.InsideBuilding != null && controlled.InsideBuilding.GetUniqueID() == House1.UNIQUEID_DejadoHouse1 )
					OnViewHouseInventoryFindFood( controlled );

				if( IsHintCurrentlyAllowed( Hint.ViewYourInventoryEatFood ) && questUID == ActiveQuest.QUEST_Eat && !Hud.Instance.NotificationManager.IsNewQuestNotificationInPipeline( ActiveQuest.QUEST_Eat ) )
					OnViewYourInventoryEatFood( controlled );

				// Raised when the thirsty character holds no drinks, is not the one being
				// controlled, and the controlled character carries at least one.
				if( IsHintCurrentlyAllowed( Hint.GiveAliceWater ) )
				{
					if( questUID == ActiveQuest.QUEST_GiveAliceWater || questUID == ActiveQuest.QUEST_Drink )
					{
						Character alice = GameObjectManager.Instance.GetObjectByUniqueID( Character.UNIQUEID_AliceIvers ) as Character;
						if( alice != null && alice.Inventory.CountDrinkItems() == 0 && controlled != alice && controlled.Inventory.CountDrinkItems() > 0 )
							OnWantGiveAliceWater( controlled );
					}
				}

				// The first clause holds only once GiveAliceWater has used its single count,
				// because while GiveAliceWater (25) is current, AliceStillThirsty (24) is already
				// refused by rank. The thirst test fires at half of Sun.DayLengthSecs.
				if( IsHintCurrentlyAllowed( Hint.AliceStillThirsty ) )
				{
					if( ( questUID == ActiveQuest.QUEST_GiveAliceWater && IsHintCurrentlyAllowed( Hint.GiveAliceWater ) == false ) || questUID == ActiveQuest.QUEST_Drink )
					{
						Character alice = GameObjectManager.Instance.GetObjectByUniqueID( Character.UNIQUEID_AliceIvers ) as Character;
						if( alice != null && alice.Inventory.CountDrinkItems() == 0 && alice.GetThirst() >= 0.5f * Sun.DayLengthSecs )
							OnAliceStillThirsty( controlled );
					}
				}

				// Needs exactly one attacker on the controlled character during the car-park-key
				// quest, while IsRosettaVisible holds.
				if( IsHintCurrentlyAllowed( Hint.ShootThroughFence ) && questUID == ActiveQuest.QUEST_FindDejadoCarParkKey && IsRosettaVisible() && controlled.UnderAttackRefCount == 1 )
					OnWantShootThroughFence( controlled );
				#endregion
				#region Combat hints
				// During QUEST_LearnToFight, the punch hint needs the first zombie within 6 units
				// and nothing equipped.
				if( IsHintCurrentlyAllowed( Hint.AimAndPunch ) && questUID == ActiveQuest.QUEST_LearnToFight && Hud.Instance.NotificationManager.IsNewQuestNotificationInPipeline( ActiveQuest.QUEST_LearnToFight ) == false )
				{
					if( IsFirstZombieInRange( controlled ) && controlled.EquipedItem == null )
						OnWantPunch( controlled );
				}

				// Once the second zombie is close, the choice follows the weapon: with a gun, the
				// aim-and-shoot hint; without one, the equip-pistol hint. The clearing rules below
				// swap between the two as the weapon changes.
				if( IsHintCurrentlyAllowed( Hint.EquipPistolToShootZombie ) && questUID == ActiveQuest.QUEST_LearnToShoot && Hud.Instance.NotificationManager.IsNewQuestNotificationInPipeline( ActiveQuest.QUEST_LearnToShoot ) == false && IsSecondZombieInRange( controlled ) )
				{
					if( controlled.EquipedItem as Gun != null )
						OnWantShoot( controlled );
					else
						OnWantEquipPistolToShootZombie( controlled );
				}
				#endregion
				#region Road sign combat hints
				// Both road-sign quests share the same entry through CheckPracticeRoadSign, and
				// each waits for its own new-quest notification to finish.
				if( IsHintCurrentlyAllowed( Hint.EquipPistolToShootSign ) )
				{
					if( questUID == ActiveQuest.QUEST_ShootRoadSign && Hud.Instance.NotificationManager.IsNewQuestNotificationInPipeline( ActiveQuest.QUEST_ShootRoadSign ) == false )
					{
						CheckPracticeRoadSign( controlled );
					}
					else if( questUID == ActiveQuest.QUEST_ShootRoadSignSimple && Hud.Instance.NotificationManager.IsNewQuestNotificationInPipeline( ActiveQuest.QUEST_ShootRoadSignSimple ) == false )
					{
						CheckPracticeRoadSign( controlled );
					}
				}

				// The fast-shooting hint needs the practice sign in range and a road sign as the
				// locked target.
				if( IsHintCurrentlyAllowed( Hint.ShootFast ) &&  questUID == ActiveQuest.QUEST_ShootRoadSignFast && Hud.Instance.NotificationManager.IsNewQuestNotificationInPipeline( ActiveQuest.QUEST_ShootRoadSignFast ) == false && IsPracticeRoadSignInRange( controlled ) && Hud.Instance.LockedTargetObject as RoadSignSpeedLimit != null ) // Make sure they're locked onto the correct road sign.
					OnWantShootFast( controlled );
				#endregion
				#region Encumbered hint
				// Re-raised each frame while encumbered. The cap is effectively unlimited, so only
				// the rank check, and the hint already being current, keep it from repeating.
				if( controlled.Encumbered && IsHintCurrentlyAllowed( Hint.Encumbered ) )
					OnEncumbered( controlled );
				#endregion
				// Shown once the camera's MoveSlowTimer reaches GameImpl.FramesPerSecond while in
				// the fly camera.
				if( Session.Instance.GameCamera.FlyCam && Session.Instance.GameCamera.MoveSlowTimer >= GameImpl.FramesPerSecond && IsHintCurrentlyAllowed( Hint.MoveFastInCommandMode ) )
					OnWantMoveFastInCommandMode();
				#region Aim when exploring hint
				// Considered only after the command-mode double-click hint has used its count. The
				// character must also be directly controlled, unattacked and moving at 0.01 or
				// faster with a gun, with no pip speech bubble and no lock-on wanted.
				if( IsHintCurrentlyAllowed( Hint.AimWhenExploring ) && UsedCount[(int)Hint.DoubleClickToRun_CommandMode] >= DesiredCount[(int)Hint.DoubleClickToRun_CommandMode] && controlled.UnderAttackRefCount == 0 && controlled.DirectControlled && controlled.EquipedItem as Gun != null && controlled.MovementSpeed >= 0.01f && Hud.Instance.SpeechBubbleManager.PipSpeechBubble == null && Hud.Instance.WantLockOnTarget == false )
				{
					// A value of -1 means the hint was already current during this stretch; the
					// counter stays parked until the conditions above fail.
					if( ExploringTimer != -1 )
					{
						ExploringTimer++;
						// The community scan runs on every FramesPerSecond-th qualifying frame; at
						// 60 frames per second, that is every 60th.
						if( ExploringTimer >= GameImpl.FramesPerSecond )
						{
							ExploringTimer = 0;
							// The detection radius is the character's sight range plus 12. A
							// community counts when it has a spawn point and its first member is
							// alive, within that radius (compared squared) and not in combat.
							float performanceRadius = controlled.GetSightRange() + 6f * 2f;
							foreach( Community community in Session.Instance.CommunityManager.Communities )
							{
								if( community.SpawnPoint != null && community.Members.Count > 0 && community.Members[0].Alive )
								{
									Vector2 d = community.Members[0].PosXZ - controlled.PosXZ;
									if( d.LengthSquared() < performanceRadius * performanceRadius && community.Members[0].InCombat == false )
									{
										OnExploringNewArea( controlled );
										// One nearby community is enough. The hint is set without
										// a rank check and relies on the allowed test above.
										break;
									}
								}
							}
						}
					}
				}
				else
				{
					// While the hint is current it is refused on rank, so this branch runs and
					// parks the counter at -1. The counter returns to 0 only on a frame when the
					// conditions fail and some other hint, or none, is showing, so a hint that
					// timed out does not come straight back.
					ExploringTimer = ( CurrentHint == Hint.AimWhenExploring ) ? -1 : 0;
				}
				#endregion
				#region Switch targets hint
				// The switch-targets, legshot and headshot checks form an if-else chain. Once the
				// switch-targets condition holds, the other two are skipped that frame even if its
				// inner test fails. Headshot is looked at only after the legshot hint is no longer
				// allowed.
				if( IsHintCurrentlyAllowed( Hint.SwitchTargets ) && HasBeenAWhileSinceLastHint() && UsedCount[(int)Hint.SwitchTargets] < DesiredCount[(int)Hint.SwitchTargets] && questUID != ActiveQuest.QUEST_FindDejadoCarParkKey )
				{
					Character lockedTarget = Hud.Instance.LockedTargetObject as Character;
					// Needs a locked character target and at least two living zombies among the
					// visible characters.
					if( lockedTarget != null && GetNumZombiesOnScreen() >= 2 )
						OnWantSwitchTargets( controlled );
				}
				#endregion
				#region Legshot hint
				else if( IsHintCurrentlyAllowed( Hint.Legshot ) )
				{
					Character lockedTarget = Hud.Instance.LockedTargetObject as Character;
					// Offered for a single visible, living, non-limping zombie targeted at the
					// torso, with at most one attacker, a gun equipped, and Firearms skill at
					// least what leg targeting requires.
					if( lockedTarget != null && lockedTarget.Zombie && lockedTarget.Alive && lockedTarget.ShouldLimp() == false && HasBeenAWhileSinceLastHint() && Hud.Instance.TargetBodyLocationToAimFor == TargettableBodyLocation.Torso && GetNumZombiesOnScreen() == 1 && controlled.UnderAttackRefCount <= 1 && controlled.EquipedItem as Gun != null && controlled.GetSkillLevelWithEffects( SkillType.Firearms ) >= Hud.GetSkillRequiredToTargetBodyLocation( TargettableBodyLocation.Legs ) )
						OnWantLegshot( controlled );
				}
				#endregion
				#region Headshot hint
				else if( IsHintCurrentlyAllowed( Hint.Headshot ) )
				{
					Character lockedTarget = Hud.Instance.LockedTargetObject as Character;
					// Same as the legshot test, but without the limp check and using the skill
					// needed for head targeting.
					if( lockedTarget != null && lockedTarget.Zombie && lockedTarget.Alive && HasBeenAWhileSinceLastHint() && Hud.Instance.TargetBodyLocationToAimFor == TargettableBodyLocation.Torso && GetNumZombiesOnScreen() == 1 && controlled.UnderAttackRefCount <= 1 && controlled.EquipedItem as Gun != null && controlled.GetSkillLevelWithEffects( SkillType.Firearms ) >= Hud.GetSkillRequiredToTargetBodyLocation( TargettableBodyLocation.Head ) )
						OnWantHeadshot( controlled );
				}
				#endregion
				}
				#endregion
				#region Handle hint clearing
				// The clearing rules run every unpaused frame that has a controlled character,
				// whether or not that character is player-controllable. Some clear and count a use
				// when the player has done the taught action, some clear without counting so the
				// hint can return, and some hand over directly to the next step of a chain. Hints
				// with no case here, such as StoreUnwantedPistols, stay until another method
				// clears or replaces them.
				switch( CurrentHint )
				{
					#region Wait for gun to go red hint
					case Hint.TargetOutOfRange:
						// Shown for HintShowTime. Meanwhile, if the locked target is the practice
						// sign and is now within the equipped weapon's range, or within
						// DirectControlTargetableRadius with no weapon, the hint moves on to the
						// next road-sign step.
						if( Session.Instance.Time - CurrentHintStartTime >= HintShowTime )
							ClearCurrentHint();
						else
						{
							Character c = Session.Instance.ControlledCharacter;
							TileObject t = Hud.Instance.LockedTargetObject;
							bool isPracticeRoadSign = t != null && t.GetUniqueID() == RoadSignSpeedLimit.UNIQUEID_PracticeRoadSign;
							if( isPracticeRoadSign )
							{
								Weapon weapon = c.EquipedItem as Weapon;
								float range = weapon != null ? weapon.GetRangeIncludingEffects( c ) : Hud.DirectControlTargetableRadius;
								bool inRange = ( t.PosXZ - c.PosXZ ).LengthSquared() <= range * range;
								if( inRange )
								{
									// The simple road-sign quest uses the accuracy hints; any
									// other case gets the crosshair-colour hint.
									if( StoryManager.Instance.IsQuestActive( ActiveQuest.QUEST_ShootRoadSignSimple ) )
									{
										if( HasShotLowAccuracy )
											OnWantShootHighAccuracy( c );
										else
											OnWantShootLowAccuracy( c );
									}
									else
									{
										OnWantWaitForCrosshairToGoRed( c );
									}
								}
							}
						}
						break;
					#endregion
					#region Timed hints
					// Purely timed: each clears HintShowTime after it was set, whatever the player
					// does.
					case Hint.DodgeZombies:
					case Hint.TakesTimeToHeal:
					case Hint.CommandModeIsDisabled:
					case Hint.BulletResistantVest:
					case Hint.ActionDisabled:
					case Hint.TooTiredToFight:
					case Hint.DontExplore:
					case Hint.DontExplore1:
					case Hint.PauseDisabled:
					case Hint.FastForwardDisabled:
						if( Session.Instance.Time - CurrentHintStartTime >= HintShowTime )
							ClearCurrentHint();
						break;
					#endregion
					#region Fatigue high hint
					case Hint.FatigueHigh:
						// Clears without counting if control has moved to someone else.
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false )
						{
							ClearCurrentHint();
						}
						else if( controlled.GetFatigueMinusAdrenaline() < Character.ExhaustedFatigueLevel - 0.1f )
						{
							IncrementHintUsedCount( Hint.FatigueHigh );
							ClearCurrentHint();
						}
						break;
					#endregion
					#region Search for ammo hint
					case Hint.SearchForAmmo:
						// Dropping the gun or switching character clears it uncounted; once ammo
						// is available, it clears and counts its single use.
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false || controlled.EquipedItem as Gun == null )
						{
							ClearCurrentHint();
						}
						else if( HasAmmoForCurrentGun( controlled, controlled.EquipedItem as Gun ) )
						{
							IncrementHintUsedCount( Hint.SearchForAmmo );
							ClearCurrentHint();
						}
						break;
					#endregion
					#region Encumbered hint
					// Leaving the encumbered state goes through OnNotEncumbered, which counts a
					// use and clears.
					case Hint.Encumbered:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false )
							ClearCurrentHint();
						else if( controlled.Encumbered == false )
							OnNotEncumbered( controlled );
						break;
					#endregion
					#region Role interrupted hints
					// Each role-interruption hint stays while the same character keeps the same
					// role and still shows the matching overhead icon.
					case Hint.RoleInterruptedToDrink:
						if( controlled != CurrentHintCharacter || controlled.GetRole() != CurrentHintRole || controlled.IsControllableByPlayer() == false || controlled.GetOverheadActionIcon() != Cursor.CursorWaterBottle )
							ClearCurrentHint();
						break;
					case Hint.RoleInterruptedToEat:
						if( controlled != CurrentHintCharacter || controlled.GetRole() != CurrentHintRole || controlled.IsControllableByPlayer() == false || controlled.GetOverheadActionIcon() != Cursor.CursorEat )
							ClearCurrentHint();
						break;
					case Hint.RoleInterruptedToSleep:
						if( controlled != CurrentHintCharacter || controlled.GetRole() != CurrentHintRole || controlled.IsControllableByPlayer() == false || controlled.GetOverheadActionIcon() != Cursor.CursorSleep )
							ClearCurrentHint();
						break;
					#endregion
					#region Role cancelled hint
					// Stays at most HintShowTime, and only while the character has no role; if a
					// role is still set on the next frame, it clears at once.
					case Hint.RoleCancelled:
						if( controlled != CurrentHintCharacter || controlled.GetRole() != Role.None || controlled.IsControllableByPlayer() == false || Session.Instance.Time - CurrentHintStartTime >= HintShowTime )
							ClearCurrentHint();
						break;
					#endregion
					#region Aim when exploring hint
					// Clears uncounted on timeout, or when direct control or the pip bubble
					// changes. It counts when the player asks for lock-on with nothing targeted
					// and no attacker.
					case Hint.AimWhenExploring:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false || controlled.DirectControlled == false || Hud.Instance.SpeechBubbleManager.PipSpeechBubble != null || Session.Instance.Time - CurrentHintStartTime >= HintShowTime )
						{
							ClearCurrentHint();
						}
						else if( Hud.Instance.WantLockOnTarget && Hud.Instance.TargetObject == null && controlled.UnderAttackRefCount == 0 )
						{
							IncrementHintUsedCount( Hint.AimWhenExploring );
							ClearCurrentHint();
						}
						break;
					#endregion
					#region Go to command mode hint
					// Stays until control changes or OnWentIntoCommandMode counts and clears it.
					case Hint.GoToCommandMode:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false )
							ClearCurrentHint();
						break;
					#endregion
					#region Equip toolbox hint
					// Entering the fly camera clears it uncounted; equipping a toolbox counts its
					// use.
					case Hint.EquipToolbox:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false || Session.Instance.GameCamera.FlyCam )
						{
							ClearCurrentHint();
						}
						else if( controlled.EquipedItem as Toolbox != null )
						{
							IncrementHintUsedCount( Hint.EquipToolbox );
							ClearCurrentHint();
						}
						break;
					#endregion
					#region Shoot through fence hint
					case Hint.ShootThroughFence:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false || IsRosettaVisible() == false )
							ClearCurrentHint();
						break;
					#endregion
					#region Move fast in command mode hint
					case Hint.MoveFastInCommandMode:
						if( Session.Instance.GameCamera.FlyCam == false )
							ClearCurrentHint();
						break;
					#endregion
					#region Aim for zombie hints
					case Hint.AimAndPunch:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false || IsFirstZombieInRange( controlled ) == false )
							ClearCurrentHint();
						break;
					// Losing the gun swaps this hint directly for the equip-pistol hint, and the
					// equip-pistol case below swaps back once a gun is equipped. The pair track
					// the weapon without using up either count.
					case Hint.AimAndShoot:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false || IsSecondZombieInRange( controlled ) == false )
						{
							ClearCurrentHint();
						}
						else if( controlled.EquipedItem as Gun == null )
						{
							ClearCurrentHint();
							OnWantEquipPistolToShootZombie( controlled );
						}
						break;
					case Hint.EquipPistolToShootZombie:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false || IsSecondZombieInRange( controlled ) == false )
						{
							ClearCurrentHint();
						}
						else if( controlled.EquipedItem as Gun != null )
						{
							ClearCurrentHint();
							OnWantShoot( controlled );
						}
						break;
					#endregion
					#region Practice road sign hints
					// Clearing and then calling CheckPracticeRoadSign re-picks the step: with a
					// gun now equipped it advances to HoldLTToAim, and out of range it leaves the
					// slot empty.
					case Hint.EquipPistolToShootSign:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false )
						{
							ClearCurrentHint();
						}
						else if( controlled.EquipedItem as Gun != null || IsPracticeRoadSignInRange( controlled ) == false )
						{
							ClearCurrentHint();
							CheckPracticeRoadSign( controlled );
						}
						break;
					// While this hint shows, locking onto the practice sign moves on to an
					// accuracy or crosshair hint. Losing the gun or the range steps back through
					// CheckPracticeRoadSign.
					case Hint.HoldLTToAim:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false )
						{
							ClearCurrentHint();
						}
						else if( controlled.EquipedItem as Gun == null || IsPracticeRoadSignInRange( controlled ) == false )
						{
							ClearCurrentHint();
							CheckPracticeRoadSign( controlled );
						}
						else
						{
							// Make sure Aim has been selected in case the player switched weapons or used up all their ammo.
							TileObject t = Hud.Instance.LockedTargetObject;
							bool isPracticeRoadSign = t != null && t.GetUniqueID() == RoadSignSpeedLimit.UNIQUEID_PracticeRoadSign;
							if( isPracticeRoadSign )
							{
								if( StoryManager.Instance.IsQuestActive( ActiveQuest.QUEST_ShootRoadSignSimple ) )
								{
									if( HasShotLowAccuracy )
										OnWantShootHighAccuracy( controlled );
									else
										OnWantShootLowAccuracy( controlled );
								}
								else
								{
									OnWantWaitForCrosshairToGoRed( controlled );
								}
							}
						}
						break;
					// The final road-sign hints stay while the gun, the range and the
					// practice-sign lock all hold. If any of these fails, CheckPracticeRoadSign
					// restarts the chain at the aim or equip step.
					case Hint.WaitForCrosshairToGoRed:
					case Hint.ShootSignLowAccuracy:
					case Hint.ShootSignHighAccuracy:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false )
						{
							ClearCurrentHint();
						}
						else if( controlled.EquipedItem as Gun == null || IsPracticeRoadSignInRange( controlled ) == false )
						{
							ClearCurrentHint();
							CheckPracticeRoadSign( controlled );
						}
						else
						{
							// Make sure Aim has been selected in case the player switched weapons or used up all their ammo.
							TileObject t = Hud.Instance.LockedTargetObject;
							bool isPracticeRoadSign = t != null && t.GetUniqueID() == RoadSignSpeedLimit.UNIQUEID_PracticeRoadSign;
							if( isPracticeRoadSign == false )
							{
								ClearCurrentHint();
								CheckPracticeRoadSign( controlled );
							}
						}
						break;
					// Ends when control changes or the sign goes out of range; its use is counted
					// by OnShootRoadSignFastQuestFinished.
					case Hint.ShootFast:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false || IsPracticeRoadSignInRange( controlled ) == false )
							ClearCurrentHint();
						break;
					#endregion
					#region Need bandages hint
					// Checks the hint's own character rather than the controlled one, so switching
					// control keeps the hint. OnBandaged is what counts and clears it.
					case Hint.NeedBandages:
						if( CurrentHintCharacter == null || CurrentHintCharacter.IsControllableByPlayer() == false )
							ClearCurrentHint();
						break;
					#endregion
					#region Give thirsty Alice some water hints
					// Counts and clears once the thirsty character holds a drink or no longer
					// exists; clears uncounted if the player takes control of that character.
					case Hint.GiveAliceWater:
						{
							Character alice = GameObjectManager.Instance.GetObjectByUniqueID( Character.UNIQUEID_AliceIvers ) as Character;
							if( alice == null || alice.Inventory.CountDrinkItems() > 0 )
							{
								IncrementHintUsedCount( Hint.GiveAliceWater );
								ClearCurrentHint();
							}
							else if( controlled == alice )
							{
								ClearCurrentHint();
							}
						}
						break;
					// Clears uncounted once the thirsty character holds a drink or is gone; its
					// count comes from OnGiveAliceWaterQuestFinished.
					case Hint.AliceStillThirsty:
						{
							Character alice = GameObjectManager.Instance.GetObjectByUniqueID( Character.UNIQUEID_AliceIvers ) as Character;
							if( alice == null || alice.Inventory.CountDrinkItems() > 0 )
								ClearCurrentHint();
						}
						break;
					#endregion
					#region Find House Inventory hints
					// Clears uncounted when the hint's character leaves that building or stops
					// being controllable.
					case Hint.ViewHouseInventoryFindFood:
						if( CurrentHintCharacter == null || CurrentHintCharacter.IsControllableByPlayer() == false || CurrentHintCharacter.InsideBuilding == null || CurrentHintCharacter.InsideBuilding.GetUniqueID() != House1.UNIQUEID_DejadoHouse1 )
							ClearCurrentHint();
						break;
					#endregion
					#region View Your Inventory hints
					case Hint.ViewYourInventoryEatFood:
						if( CurrentHintCharacter == null || CurrentHintCharacter.IsControllableByPlayer() == false )
							ClearCurrentHint();
						break;
					#endregion
					#region Select quest hints
					// Counts and clears after 30 s, or once QUEST_FortKohai becomes the current
					// quest.
					case Hint.SelectInsulinQuest:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false )
						{
							ClearCurrentHint();
						}
						else if( questUID == ActiveQuest.QUEST_FortKohai || Session.Instance.Time - CurrentHintStartTime >= TimeSpan.FromSeconds( 30 ) )
						{
							IncrementHintUsedCount( Hint.SelectInsulinQuest );
							ClearCurrentHint();
						}
						break;
					// Counts and clears after 30 s, or when either the hardware-store or the
					// backpack quest is current.
					case Hint.SelectDIYQuest:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false )
						{
							ClearCurrentHint();
						}
						else if( questUID == ActiveQuest.QUEST_DejadoHardwareStore || questUID == ActiveQuest.QUEST_GiveIshamBackpack || Session.Instance.Time - CurrentHintStartTime >= TimeSpan.FromSeconds( 30 ) )
						{
							IncrementHintUsedCount( Hint.SelectDIYQuest );
							ClearCurrentHint();
						}
						break;
					#endregion
					#region Kate character hints
					case Hint.KateBarlowGender:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false || Session.Instance.Time - CurrentHintStartTime >= HintShowTime )
							ClearCurrentHint();
						break;
					#endregion
					#region Wrong personality hint
					// Stays while the cursor's main action is TalkTo and the selected speech
					// option is disabled.
					case Hint.WrongPersonality:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false || Hud.Instance.Cursor.GetMainAction() != CursorAction.TalkTo || Hud.Instance.Cursor.IsSelectedSpeechOptionEnabled() == true )
							ClearCurrentHint();
						break;
					#endregion
					#region Double click to run hints
					// Also clears on leaving the fly camera; the count comes only from
					// OnDoubleClickedToRun_CommandMode.
					case Hint.DoubleClickToRun_CommandMode:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false || Session.Instance.GameCamera.FlyCam == false || Session.Instance.Time - CurrentHintStartTime >= HintShowTime )
							ClearCurrentHint();
						break;
					case Hint.DoubleClickToRun_EnteringBuilding:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false || Session.Instance.Time - CurrentHintStartTime >= HintShowTime )
							ClearCurrentHint();
						break;
					#endregion
					#region Targeting hints
					case Hint.Legshot:
					case Hint.Headshot:
					case Hint.SwitchTargets:
						if( controlled != CurrentHintCharacter || controlled.IsControllableByPlayer() == false || Session.Instance.Time - CurrentHintStartTime >= HintShowTime )
							ClearCurrentHint();
						break;
					#endregion
					#region Pause and fastforward hints
					// Clears on unpause or timeout; OnPaused already counted it.
					case Hint.Paused:
						if( Session.Instance.PlaySpeed != PlaySpeed.Paused || Session.Instance.Time - CurrentHintStartTime >= HintShowTime )
							ClearCurrentHint();
						break;
					case Hint.FastForwarded:
						// Stays only while play speed is FastForwardx2 or higher, going by the
						// PlaySpeed order.
						if( Session.Instance.PlaySpeed < PlaySpeed.FastForwardx2 || Session.Instance.Time - CurrentHintStartTime >= HintShowTime )
							ClearCurrentHint();
						break;
					#endregion
				}
				#endregion
			}
			// Moves Transition toward 1 while a hint is current and toward 0 otherwise, by
			// FrameTime / 0.25 per call, clamped to 0..1. With a FrameTime of 1/60, a full slide
			// takes 15 calls.
			Transition = MathHelper.Clamp( Transition + (float)( CurrentHint == Hint.None ? -1 : 1 ) * GameImpl.FrameTime / 0.25f, 0f, 1f );
		}

		/// <summary>
		/// Counts living zombies in the terrain renderer's visible-character list; the
		/// switch-targets, legshot and headshot checks use it.
		/// </summary>
		private int GetNumZombiesOnScreen()
		{
			int num = 0;
			foreach( Character c in Session.TerrainRenderer.VisibleCharacters )
			{
				if( c.Zombie && c.Alive )
					num++;
			}
			return num;
		}

		/// <summary>
		/// Static accessors for ShowHints; a change affects every HintManager at once.
		/// </summary>
		public static bool GetDebugShowHints()
		{
			return ShowHints;
		}

		public static void SetDebugShowHints( bool on )
		{
			ShowHints = on;
		}

		/// <summary>
		/// Draws the banner while any slide remains, with the _sb text wrapped to the viewport
		/// width minus spacing on both sides. The banner is a solid top strip plus a fixed-height
		/// HintBackground strip, and both move up by (1 - Transition) of the banner height.
		/// </summary>
		public void Draw( GraphicsDevice graphicsDevice )
		{
			if( Transition > 0f && ShowHints )
			{
				const float Opacity = 1f;

				Viewport vp = Session.MainViewport;

				float w = vp.Width - Widget.DefaultSpacing * 2;
				Microsoft.Xna.Framework.Vector2 size = GameStringUtil.MeasureString( GameImpl.Instance.MiramonteOutlinedDouble, _sb, w );
				// Dark red backing while the HUD vignette is active, black otherwise.
				Color bg = Hud.Instance.VignetteAmount > 0f ? new Color( 0.25f, 0f, 0f, 1f ) : Color.Black;

				// Banner height is the text height plus 32 converted units. If conversion left 32
				// and 64 unchanged, 40-unit text would give size2 72, extent 64 and a solid strip
				// topH of 8. Text 32 units tall or shorter gives topH of 0 or less, so only the
				// HintBackground strip is drawn.
				float size2 = size.Y + GameImpl.Instance.ConvertOldScreenInt( 32 );
				float transY = ( 1f - Transition ) * size2;
				float extent = GameImpl.Instance.ConvertOldScreenInt( 64 );
				float topH = size2 - extent;

				SpriteBatch spriteBatch = GameImpl.Instance.SpriteBatch;
				spriteBatch.Begin();
				if( topH > 0f )
					spriteBatch.Draw( Widget.White, new Rectangle( 0, -(int)transY - 1, (int)Session.MainViewport.Width, (int)topH ), bg );

				Color c = Color.White * Opacity;
				GameStringUtil.Justify justify = GameStringUtil.Justify.Left;
				float x = Widget.DefaultSpacing;

				spriteBatch.Draw( Hud.HintBackground, new Rectangle( 0, -(int)transY - 1 + (int)topH, (int)Session.MainViewport.Width, (int)extent ), bg );
				// The text slides by extent rather than by the full banner height; at Transition
				// 0.5 with extent 64, it sits 32 units above its resting place.
				GameStringUtil.DrawString( spriteBatch, GameImpl.Instance.MiramonteOutlinedDouble, _sb, w, new Vector2( x, Widget.DefaultSpacing - ( 1f - Transition ) * extent - 1f ), c, justify, 1f );
				spriteBatch.End();
			}
		}

		/// <summary>
		/// Counts on show, so this hint appears at most five times; while it shows, Update may
		/// replace it with the next road-sign step.
		/// </summary>
		public void OnMissedTargetDueToOutOfRange( Character character )
		{
			if( IsHintCurrentlyAllowed( Hint.TargetOutOfRange ) )
			{
				IncrementHintUsedCount( Hint.TargetOutOfRange );
				SetCurrentHint( Hint.TargetOutOfRange, character );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_TargetOutOfRange ) );
			}
		}

		public void OnTargetHasBulletResistantVest( Character character )
		{
			if( IsHintCurrentlyAllowed( Hint.BulletResistantVest ) )
			{
				IncrementHintUsedCount( Hint.BulletResistantVest );
				SetCurrentHint( Hint.BulletResistantVest, character );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_BulletResistantVest ) );
			}
		}

		/// <summary>
		/// Every charge is tallied, but the dodge hint appears only from the fourth charge onward.
		/// It is counted by OnDodgedZombie, not here.
		/// </summary>
		public void OnChargedByZombie( Character character )
		{
			ChargedByZombieCount++;
			if( ChargedByZombieCount > 3 && IsHintCurrentlyAllowed( Hint.DodgeZombies ) )
			{
				SetCurrentHint( Hint.DodgeZombies, character );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_DodgeZombies ) );
			}
		}

		/// <summary>
		/// Every dodge counts toward the cap of 3, whether the hint showed or not; the hint clears
		/// only when it belongs to the dodging character.
		/// </summary>
		public void OnDodgedZombie( Character character )
		{
			IncrementHintUsedCount( Hint.DodgeZombies );
			if( CurrentHint == Hint.DodgeZombies && CurrentHintCharacter == character )
				ClearCurrentHint();
		}

		/// <summary>
		/// Fills %1 with the injured character's display name; the use is counted on bandaging, not
		/// here.
		/// </summary>
		public void OnInjured( Character character )
		{
			if( IsHintCurrentlyAllowed( Hint.NeedBandages ) )
			{
				SetCurrentHint( Hint.NeedBandages, character );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_NeedBandages ) );
				_sb.Replace( "%1", character.GetDisplayNameString() );
			}
		}

		/// <summary>
		/// Counts and clears the bandage hint even if it was not showing, then tries the
		/// healing-time hint. ClearCurrentHint may re-raise NeedBandages for another injured
		/// member, and NeedBandages (46) outranks TakesTimeToHeal (41), so the healing hint is then
		/// refused.
		/// </summary>
		public void OnBandaged( Character character )
		{
			IncrementHintUsedCount( Hint.NeedBandages );
			ClearCurrentHint();

			if( IsHintCurrentlyAllowed( Hint.TakesTimeToHeal ) )
			{
				IncrementHintUsedCount( Hint.TakesTimeToHeal );
				SetCurrentHint( Hint.TakesTimeToHeal, character );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_TakesTimeToHeal ) );
			}
		}

		/// <summary>
		/// Set with no character. It times out after HintShowTime and is never counted, so it can
		/// show every time.
		/// </summary>
		public void OnPressedYWhenDisabled()
		{
			if( IsHintCurrentlyAllowed( Hint.CommandModeIsDisabled ) )
			{
				SetCurrentHint( Hint.CommandModeIsDisabled, null );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_CommandModeIsDisabled ) );
			}
		}

		/// <summary>
		/// Sets the hint without a rank check; Update calls this only after IsHintCurrentlyAllowed
		/// passes.
		/// </summary>
		public void OnEncumbered( Character character )
		{
			SetCurrentHint( Hint.Encumbered, character );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_Encumbered ) );
			_sb.Replace( "%1", character.GetDisplayNameString() );
		}

		public void OnNotEncumbered( Character character )
		{
			IncrementHintUsedCount( Hint.Encumbered );
			ClearCurrentHint();
		}

		public void OnWantSelectDIYQuest( Character character )
		{
			if( IsHintCurrentlyAllowed( Hint.SelectDIYQuest ) )
			{
				SetCurrentHint( Hint.SelectDIYQuest, character );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_SelectDIYQuest ) );
			}
		}

		public void OnWantSelectInsulinQuest( Character character )
		{
			if( IsHintCurrentlyAllowed( Hint.SelectInsulinQuest ) )
			{
				SetCurrentHint( Hint.SelectInsulinQuest, character );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_SelectInsulinQuest ) );
			}
		}

		/// <summary>
		/// Clears the DIY-selection hint and resets its count to 0, so Update can offer it again
		/// for the hardware-store quest.
		/// </summary>
		public void OnBackpackQuestFinished()
		{
			if( CurrentHint == Hint.SelectDIYQuest )
				ClearCurrentHint();
			UsedCount[(int)Hint.SelectDIYQuest] = 0;
		}

		/// <summary>
		/// Counting after the clear retires the DIY hint, since its cap is 1.
		/// </summary>
		public void OnDIYQuestFinished()
		{
			if( CurrentHint == Hint.SelectDIYQuest )
				ClearCurrentHint();
			IncrementHintUsedCount( Hint.SelectDIYQuest );
		}

		public void OnInsulinQuestFinished()
		{
			if( CurrentHint == Hint.SelectInsulinQuest )
				ClearCurrentHint();
			IncrementHintUsedCount( Hint.SelectInsulinQuest );
		}

		/// <summary>
		/// Called from Update; OnWentIntoCommandMode counts the single use.
		/// </summary>
		public void OnCommandModeEnabled( Character character )
		{
			if( IsHintCurrentlyAllowed( Hint.GoToCommandMode ) == true )
			{
				SetCurrentHint( Hint.GoToCommandMode, character );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_GoToCommandMode ) );
			}
		}

		public void OnWentIntoCommandMode()
		{
			IncrementHintUsedCount( Hint.GoToCommandMode );
			ClearCurrentHint();
		}

		/// <summary>
		/// Set without a character and with no clearing rule. It stays until
		/// OnTakeGunsQuestFinished or a higher-ranked hint replaces it, and ClearCurrentHint
		/// re-raises it while that quest is current.
		/// </summary>
		public void OnTakeGunsQuestStarted()
		{
			if( IsHintCurrentlyAllowed( Hint.StoreUnwantedPistols ) )
			{
				SetCurrentHint( Hint.StoreUnwantedPistols, null );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_StoreUnwantedPistols ) );
			}
		}

		/// <summary>
		/// Also retires the search-for-ammo hint, and counts the pistol hint only if it is still on
		/// screen.
		/// </summary>
		public void OnTakeGunsQuestFinished()
		{
			IncrementHintUsedCount( Hint.SearchForAmmo );

			if( CurrentHint == Hint.StoreUnwantedPistols )
			{
				IncrementHintUsedCount( Hint.StoreUnwantedPistols );
				ClearCurrentHint();
			}
		}

		/// <summary>
		/// Maps the character's role to its label key; roles outside these six give 0.
		/// </summary>
		private static int GetRoleName( Character character )
		{
			switch( character.GetRole() )
			{
				case Role.Builder: return HUD_RoleBuilding;
				case Role.Farmer: return HUD_RoleFarming;
				case Role.Gatherer: return HUD_RoleGathering;
				case Role.Guard: return HUD_RoleGuarding;
				case Role.Repairing: return HUD_RoleRepairing;
				case Role.Capturing: return HUD_RoleCapturing;
				default: return 0;
			}
		}

		/// <summary>
		/// Counts on show and remembers the role. It then fills %1 with the display name, %2 with
		/// the role label and %3 with the she/he pronoun chosen from the character's gender.
		/// </summary>
		public void OnRoleInterruptedToDrink( Character character )
		{
			if( IsHintCurrentlyAllowed( Hint.RoleInterruptedToDrink ) )
			{
				IncrementHintUsedCount( Hint.RoleInterruptedToDrink );
				SetCurrentHint( Hint.RoleInterruptedToDrink, character );
				CurrentHintRole = character.GetRole();
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_RoleInterruptedToDrink ) );
				_sb.Replace( "%1", character.GetDisplayNameString() );
				_sb.Replace( "%2", GameImpl.Translate( GetRoleName( character ) ) );
				_sb.Replace( "%3", GameImpl.Translate( character.Appearance.Gender == GenderType.Female ? SpeechBubble.SPEECH_She : SpeechBubble.SPEECH_He ) );
			}
		}

		public void OnRoleInterruptedToEat( Character character )
		{
			if( IsHintCurrentlyAllowed( Hint.RoleInterruptedToEat ) )
			{
				IncrementHintUsedCount( Hint.RoleInterruptedToEat );
				SetCurrentHint( Hint.RoleInterruptedToEat, character );
				CurrentHintRole = character.GetRole();
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_RoleInterruptedToEat ) );
				_sb.Replace( "%1", character.GetDisplayNameString() );
				_sb.Replace( "%2", GameImpl.Translate( GetRoleName( character ) ) );
				_sb.Replace( "%3", GameImpl.Translate( character.Appearance.Gender == GenderType.Female ? SpeechBubble.SPEECH_She : SpeechBubble.SPEECH_He ) );
			}
		}

		public void OnRoleInterruptedToSleep( Character character )
		{
			if( IsHintCurrentlyAllowed( Hint.RoleInterruptedToSleep ) )
			{
				IncrementHintUsedCount( Hint.RoleInterruptedToSleep );
				SetCurrentHint( Hint.RoleInterruptedToSleep, character );
				CurrentHintRole = character.GetRole();
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_RoleInterruptedToSleep ) );
				_sb.Replace( "%1", character.GetDisplayNameString() );
				_sb.Replace( "%2", GameImpl.Translate( GetRoleName( character ) ) );
				_sb.Replace( "%3", GameImpl.Translate( character.Appearance.Gender == GenderType.Female ? SpeechBubble.SPEECH_She : SpeechBubble.SPEECH_He ) );
			}
		}

		/// <summary>
		/// Set without a rank check; the count comes only when the clearing rule sees the player
		/// ask for lock-on.
		/// </summary>
		public void OnExploringNewArea( Character character )
		{
			SetCurrentHint( Hint.AimWhenExploring, character );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_AimWhenExploring ) );
		}

		public void OnWantEquipToolbox( Character character )
		{
			if( IsHintCurrentlyAllowed( Hint.EquipToolbox ) )
			{
				SetCurrentHint( Hint.EquipToolbox, character );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_EquipToolbox ) );
			}
		}

		public void OnWantShootThroughFence( Character character )
		{
			if( IsHintCurrentlyAllowed( Hint.ShootThroughFence ) )
			{
				SetCurrentHint( Hint.ShootThroughFence, character );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_ShootThroughFence ) );
			}
		}

		/// <summary>
		/// Set without a rank check; Update tests allowance first.
		/// </summary>
		public void OnWantShootFast( Character character )
		{
			SetCurrentHint( Hint.ShootFast, character );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_ShootFast ) );
		}

		/// <summary>
		/// Retires the fence hint once the key quest ends, whether or not it showed.
		/// </summary>
		public void OnDejadoKeyQuestFinished()
		{
			IncrementHintUsedCount( Hint.ShootThroughFence );
		}

		public void OnViewHouseInventoryFindFood( Character character )
		{
			SetCurrentHint( Hint.ViewHouseInventoryFindFood, character );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_ViewHouseInventoryFindFood ) );
		}

		public void OnViewYourInventoryEatFood( Character character )
		{
			SetCurrentHint( Hint.ViewYourInventoryEatFood, character );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_ViewYourInventoryEatFood ) );
		}

		public void OnFindFoodQuestFinished()
		{
			IncrementHintUsedCount( Hint.ViewHouseInventoryFindFood );
			if( CurrentHint == Hint.ViewHouseInventoryFindFood )
				ClearCurrentHint();
		}

		public void OnEatQuestFinished()
		{
			IncrementHintUsedCount( Hint.ViewYourInventoryEatFood );
			if( CurrentHint == Hint.ViewYourInventoryEatFood )
				ClearCurrentHint();
		}

		/// <summary>
		/// This setter and the next skip the rank check; Update tests it before calling.
		/// </summary>
		public void OnWantGiveAliceWater( Character character )
		{
			SetCurrentHint( Hint.GiveAliceWater, character );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_GiveAliceWater ) );
		}

		public void OnAliceStillThirsty( Character character )
		{
			SetCurrentHint( Hint.AliceStillThirsty, character );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_AliceStillThirsty ) );
		}

		/// <summary>
		/// Retires both thirst hints and clears whichever one is showing.
		/// </summary>
		public void OnGiveAliceWaterQuestFinished()
		{
			IncrementHintUsedCount( Hint.GiveAliceWater );
			IncrementHintUsedCount( Hint.AliceStillThirsty );

			if( CurrentHint == Hint.GiveAliceWater || CurrentHint == Hint.AliceStillThirsty )
				ClearCurrentHint();
		}

		/// <summary>
		/// Set with no character; the MoveFastInCommandMode clearing rule ends it on leaving the
		/// fly camera.
		/// </summary>
		public void OnWantMoveFastInCommandMode()
		{
			SetCurrentHint( Hint.MoveFastInCommandMode, null );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_MoveFastInCommandMode ) );
		}

		public void OnMovedFastInCommandMode()
		{
			IncrementHintUsedCount( Hint.MoveFastInCommandMode );
			ClearCurrentHint();
		}

		/// <summary>
		/// The punch, shoot and equip-pistol setters skip rank checks; Update and the clearing
		/// rules call them only at the matching step.
		/// </summary>
		public void OnWantPunch( Character character )
		{
			SetCurrentHint( Hint.AimAndPunch, character );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_AimAndPunch ) );
		}

		public void OnWantShoot( Character character )
		{
			SetCurrentHint( Hint.AimAndShoot, character );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_AimAndShoot ) );
		}

		public void OnWantEquipPistolToShootZombie( Character character )
		{
			SetCurrentHint( Hint.EquipPistolToShootZombie, character );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_EquipPistol ) );
		}

		public void OnWantEquipPistolToShootSign( Character character )
		{
			SetCurrentHint( Hint.EquipPistolToShootSign, character );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_EquipPistol ) );
		}

		public void OnWantHoldLTToAim( Character character )
		{
			SetCurrentHint( Hint.HoldLTToAim, character );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_HoldLTToAim ) );
		}

		public void OnWantShootLowAccuracy( Character character )
		{
			SetCurrentHint( Hint.ShootSignLowAccuracy, character );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_ShootLowAccuracy ) );
		}

		/// <summary>
		/// Sets HasShotLowAccuracy, so later simple-quest checks pick this hint over the
		/// low-accuracy one.
		/// </summary>
		public void OnWantShootHighAccuracy( Character character )
		{
			HasShotLowAccuracy = true;

			SetCurrentHint( Hint.ShootSignHighAccuracy, character );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_ShootHighAccuracy ) );
		}

		public void OnWantWaitForCrosshairToGoRed( Character character )
		{
			SetCurrentHint( Hint.WaitForCrosshairToGoRed, character );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_WaitForCrosshairToGoRed ) );
		}

		/// <summary>
		/// Retires the punch hint when its quest ends, shown or not, and clears it if it is on
		/// screen.
		/// </summary>
		public void OnFirstZombieQuestFinished()
		{
			IncrementHintUsedCount( Hint.AimAndPunch );
			if( CurrentHint == Hint.AimAndPunch )
				ClearCurrentHint();
		}

		public void OnSecondZombieQuestFinished()
		{
			IncrementHintUsedCount( Hint.EquipPistolToShootZombie );
			IncrementHintUsedCount( Hint.AimAndShoot );
			if( CurrentHint == Hint.AimAndShoot || CurrentHint == Hint.EquipPistolToShootZombie )
				ClearCurrentHint();
		}

		/// <summary>
		/// Retires all five road-sign steps at once, so none of them returns after the quest.
		/// </summary>
		public void OnShootRoadSignQuestFinished()
		{
			IncrementHintUsedCount( Hint.EquipPistolToShootSign );
			IncrementHintUsedCount( Hint.HoldLTToAim );
			IncrementHintUsedCount( Hint.WaitForCrosshairToGoRed );
			IncrementHintUsedCount( Hint.ShootSignLowAccuracy );
			IncrementHintUsedCount( Hint.ShootSignHighAccuracy );
			if( CurrentHint == Hint.EquipPistolToShootSign || CurrentHint == Hint.HoldLTToAim || CurrentHint == Hint.WaitForCrosshairToGoRed || CurrentHint == Hint.ShootSignLowAccuracy || CurrentHint == Hint.ShootSignHighAccuracy )
				ClearCurrentHint();
		}

		public void OnShootRoadSignFastQuestFinished()
		{
			IncrementHintUsedCount( Hint.ShootFast );
			if( CurrentHint == Hint.ShootFast )
				ClearCurrentHint();
		}

		/// <summary>
		/// Shared setup for the action-disabled messages: checks rank, counts a use, makes the hint
		/// current and empties _sb, leaving the caller to append the message. A false result means
		/// nothing changed and _sb still holds the old text.
		/// </summary>
		private bool ShowActionDisabledMessage( Character character )
		{
			if( IsHintCurrentlyAllowed( Hint.ActionDisabled ) )
			{
				IncrementHintUsedCount( Hint.ActionDisabled );
				SetCurrentHint( Hint.ActionDisabled, character );
				_sb.Length = 0;
				return true;
			}
			return false;
		}

		public void OnGateOwnedByEnemy( Character character )
		{
			if( ShowActionDisabledMessage( character ) )
				_sb.Append( GameImpl.Translate( HINT_CantOpenEnemyGate ) );
		}

		/// <summary>
		/// Looks for whoever holds the key to obj: first the members of the character's community,
		/// then its buildings, stopping at the first match. A member holding the key therefore wins
		/// over a building.
		/// </summary>
		public void OnDontHaveKey( Character character, TileObject obj )
		{
			if( ShowActionDisabledMessage( character ) )
			{
				TileObject o = null;
				foreach( Character c in character.Community.Members )
				{
					if( c.Inventory.HasKey( obj.GetUniqueID() ) )
					{
						o = c;
						break;
					}
				}

				if( o == null )
				{
					foreach( Prop p in character.Community.Buildings )
					{
						if( p.Inventory.HasKey( obj.GetUniqueID() ) )
						{
							o = p;
							break;
						}
					}
				}

				// Three wordings: a member has the key (%1 member name, %2 object name), a
				// building has it (%1 object name), or nobody does (%1 object name).
				if( o as Character != null )
				{
					_sb.Append( GameImpl.Translate( HINT_CommunityMemberHasKey ) );
					_sb.Replace( "%1", ( (Character)o ).GetDisplayNameString() );
					_sb.Replace( "%2", obj.GetDisplayNameString() );
				}
				else if( o as Prop != null )
				{
					_sb.Append( GameImpl.Translate( HINT_YourBaseHasKey ) );
					_sb.Replace( "%1", obj.GetDisplayNameString() );
				}
				else
				{
					_sb.Append( GameImpl.Translate( HINT_DontHaveKey ) );
					_sb.Replace( "%1", obj.GetDisplayNameString() );
				}
			}
		}

		public void OnBuildingBelongsToOtherCommunity( Character character, Building building )
		{
			if( ShowActionDisabledMessage( character ) )
				_sb.Append( GameImpl.Translate( HINT_BuildingOwnedByOtherCommunity ) );
		}

		public void OnBuildingOccupiedByOtherCommunity( Character character, Building building )
		{
			if( ShowActionDisabledMessage( character ) )
				_sb.Append( GameImpl.Translate( HINT_BuildingOccupiedByOtherCommunity ) );
		}

		public void OnBuildingIsFull( Character character, Building building )
		{
			if( ShowActionDisabledMessage( character ) )
				_sb.Append( GameImpl.Translate( HINT_BuildingFull ) );
		}

		public void OnInventoryFull( Character character )
		{
			if( ShowActionDisabledMessage( character ) )
				_sb.Append( GameImpl.Translate( HINT_InventoryFull ) );
		}

		public void OnDontHaveToolbox( Character character )
		{
			if( ShowActionDisabledMessage( character ) )
				_sb.Append( GameImpl.Translate( HINT_DontHaveToolbox ) );
		}

		public void OnAlreadyHasBuilder( Character character, Character builder )
		{
			if( ShowActionDisabledMessage( character ) )
			{
				_sb.Append( GameImpl.Translate( HINT_AlreadyHasBuilder ) );
				_sb.Replace( "%1", builder.GetDisplayNameString() );
			}
		}

		public void OnAlreadyBuildingSomething( Character character )
		{
			if( ShowActionDisabledMessage( character ) )
				_sb.Append( GameImpl.Translate( HINT_AlreadyBuildingSomething ) );
		}

		public void OnConstructionSkillTooLow( Character character )
		{
			if( ShowActionDisabledMessage( character ) )
				_sb.Append( GameImpl.Translate( HINT_ConstructionSkillTooLow ) );
		}

		/// <summary>
		/// Fills %1 with the required skill level as a plain number.
		/// </summary>
		public void OnConstructionSkillTooLowToResume( Character character, int required )
		{
			if( ShowActionDisabledMessage( character ) )
			{
				_sb.Append( GameImpl.Translate( HINT_ConstructionSkillTooLowToResume ) );
				_sb.Replace( "%1", required.ToString() );
			}
		}

		public void OnCantDemolishOccupied( Character character )
		{
			if( ShowActionDisabledMessage( character ) )
				_sb.Append( GameImpl.Translate( HINT_CantDemolishOccupied ) );
		}

		public void OnCantDemolishEquipment( Character character )
		{
			if( ShowActionDisabledMessage( character ) )
				_sb.Append( GameImpl.Translate( HINT_CantDemolishEquipment ) );
		}

		public void OnFarmingSkillTooLow( Character character )
		{
			if( ShowActionDisabledMessage( character ) )
				_sb.Append( GameImpl.Translate( HINT_FarmingSkillTooLow ) );
		}

		public void OnRockyGround( Character character )
		{
			if( ShowActionDisabledMessage( character ) )
				_sb.Append( GameImpl.Translate( HINT_RockyGround ) );
		}

		public void OnWateringCanEmpty( Character character )
		{
			if( ShowActionDisabledMessage( character ) )
				_sb.Append( GameImpl.Translate( HINT_WateringCanEmpty ) );
		}

		public void OnWateringCanFull( Character character )
		{
			if( ShowActionDisabledMessage( character ) )
				_sb.Append( GameImpl.Translate( HINT_WateringCanFull ) );
		}

		/// <summary>
		/// Counts on show, at most five times, and times out after HintShowTime.
		/// </summary>
		public void OnTooTiredToFight( Character character )
		{
			if( IsHintCurrentlyAllowed( Hint.TooTiredToFight ) )
			{
				IncrementHintUsedCount( Hint.TooTiredToFight );
				SetCurrentHint( Hint.TooTiredToFight, character );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_TooTiredToFight ) );
			}
		}

		/// <summary>
		/// 0 selects the first explore hint and any other value the second; each has its own single
		/// use.
		/// </summary>
		public void OnDontExplore( int i )
		{
			Hint h = i == 0 ? Hint.DontExplore : Hint.DontExplore1;
			if( IsHintCurrentlyAllowed( h ) )
			{
				IncrementHintUsedCount( h );
				SetCurrentHint( h, null );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( i == 0 ? HINT_DontExplore : HINT_DontExplore1 ) );
			}
		}

		/// <summary>
		/// Counts on show; the cap is effectively unlimited, and the hint times out after
		/// HintShowTime.
		/// </summary>
		public void OnKateBarlowGender( Character character )
		{
			if( IsHintCurrentlyAllowed( Hint.KateBarlowGender ) )
			{
				IncrementHintUsedCount( Hint.KateBarlowGender );
				SetCurrentHint( Hint.KateBarlowGender, character );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_KateBarlowGender ) );
			}
		}


		/// <summary>
		/// This setter and the next skip rank checks; Update gates them.
		/// </summary>
		public void OnFatigueHigh( Character controlled )
		{
			SetCurrentHint( Hint.FatigueHigh, controlled );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_FatigueHigh ) );
		}

		public void OnWantSearchForAmmo( Character controlled )
		{
			SetCurrentHint( Hint.SearchForAmmo, controlled );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_SearchForAmmo ) );
		}

		/// <summary>
		/// Shown each time speech is refused while allowed; it is never counted, so only rank can
		/// hold it back.
		/// </summary>
		public void OnSpeechDisabled( Character controlled )
		{
			if( IsHintCurrentlyAllowed( Hint.WrongPersonality ) )
			{
				SetCurrentHint( Hint.WrongPersonality, controlled );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_WrongPersonality ) );
				_sb.Replace( "%1", controlled.GetDisplayNameString() );
			}
		}

		public void OnWantLegshot( Character controlled )
		{
			SetCurrentHint( Hint.Legshot, controlled );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_Legshot ) );
		}

		/// <summary>
		/// This and the other success handlers count the use and then empty the hint slot,
		/// whichever hint is showing.
		/// </summary>
		public void OnLegshotSucceeded()
		{
			IncrementHintUsedCount( Hint.Legshot );
			ClearCurrentHint();
		}

		public void OnWantHeadshot( Character controlled )
		{
			SetCurrentHint( Hint.Headshot, controlled );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_Headshot ) );
		}

		public void OnHeadshotSucceeded()
		{
			IncrementHintUsedCount( Hint.Headshot );
			ClearCurrentHint();
		}

		public void OnWantSwitchTargets( Character controlled )
		{
			SetCurrentHint( Hint.SwitchTargets, controlled );
			_sb.Length = 0;
			_sb.Append( GameImpl.Translate( HINT_SwitchTargets ) );
		}

		public void OnSwitchedTargets()
		{
			IncrementHintUsedCount( Hint.SwitchTargets );
			ClearCurrentHint();
		}

		/// <summary>
		/// Needs the quiet gap since the last hint as well as the rank check.
		/// </summary>
		public void OnWantDoubleClickToRun_CommandMode( Character controlled )
		{
			if( IsHintCurrentlyAllowed( Hint.DoubleClickToRun_CommandMode ) && HasBeenAWhileSinceLastHint() )
			{
				SetCurrentHint( Hint.DoubleClickToRun_CommandMode, controlled );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_DoubleClickToRun_CommandMode ) );
			}
		}

		/// <summary>
		/// Counts only if the hint is on screen, so double-clicking before it appears does not use
		/// it up.
		/// </summary>
		public void OnDoubleClickedToRun_CommandMode()
		{
			if( CurrentHint == Hint.DoubleClickToRun_CommandMode )
			{
				IncrementHintUsedCount( Hint.DoubleClickToRun_CommandMode );
				ClearCurrentHint();
			}
		}

		public void OnWantDoubleClickToRun_EnterBuilding( Character controlled )
		{
			// Also held back while the FindFood quest is current.
			if( IsHintCurrentlyAllowed( Hint.DoubleClickToRun_EnteringBuilding ) && HasBeenAWhileSinceLastHint() && StoryManager.Instance.GetCurrentQuestUniqueID() != ActiveQuest.QUEST_FindFood )
			{
				SetCurrentHint( Hint.DoubleClickToRun_EnteringBuilding, controlled );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_DoubleClickToRun_EnterBuilding ) );
			}
		}

		public void OnDoubleClickedToRun_EnterBuilding()
		{
			if( CurrentHint == Hint.DoubleClickToRun_EnteringBuilding )
			{
				IncrementHintUsedCount( Hint.DoubleClickToRun_EnteringBuilding );
				ClearCurrentHint();
			}
		}

		/// <summary>
		/// Counts on show, up to five times, and clears on unpause or timeout.
		/// </summary>
		public void OnPaused()
		{
			if( IsHintCurrentlyAllowed( Hint.Paused ) )
			{
				SetCurrentHint( Hint.Paused, null );
				IncrementHintUsedCount( Hint.Paused );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_Paused ) );
			}
		}

		public void OnFastForwarded()
		{
			if( IsHintCurrentlyAllowed( Hint.FastForwarded ) )
			{
				SetCurrentHint( Hint.FastForwarded, null );
				IncrementHintUsedCount( Hint.FastForwarded );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_FastForwarded ) );
			}
		}

		/// <summary>
		/// FastForwardDisabled (4) outranks PauseDisabled (3), so it is cleared first, or this
		/// message would be refused.
		/// </summary>
		public void OnPauseDisabled()
		{
			if( CurrentHint == Hint.FastForwardDisabled )
				ClearCurrentHint();

			if( IsHintCurrentlyAllowed( Hint.PauseDisabled ) )
			{
				SetCurrentHint( Hint.PauseDisabled, null );
				IncrementHintUsedCount( Hint.PauseDisabled );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_PauseDisabled ) );
			}
		}

		/// <summary>
		/// Clears a showing pause message first. If that clear re-raises the bandage hint, this
		/// message is refused on rank.
		/// </summary>
		public void OnFastForwardDisabled()
		{
			if( CurrentHint == Hint.PauseDisabled )
				ClearCurrentHint();

			if( IsHintCurrentlyAllowed( Hint.FastForwardDisabled ) )
			{
				SetCurrentHint( Hint.FastForwardDisabled, null );
				IncrementHintUsedCount( Hint.FastForwardDisabled );
				_sb.Length = 0;
				_sb.Append( GameImpl.Translate( HINT_FastForwardDisabled ) );
			}
		}

		/// <summary>
		/// The role must still be set when this is called, since the message is chosen from it. The
		/// clearing rule then keeps the hint only while GetRole returns Role.None, for up to
		/// HintShowTime.
		/// </summary>
		public void OnRoleCancelled( Character controlled )
		{
			if( controlled.Role != Role.None && IsHintCurrentlyAllowed( Hint.RoleCancelled ) )
			{
				SetCurrentHint( Hint.RoleCancelled, controlled );
				IncrementHintUsedCount( Hint.RoleCancelled );
				_sb.Length = 0;
				// A role with no case here leaves _sb empty while the hint is current.
				switch( controlled.Role )
				{
					case Role.Gatherer: _sb.Append( GameImpl.Translate( HINT_GatherCancelled ) ); break;
					case Role.Guard: _sb.Append( GameImpl.Translate( HINT_GuardCancelled ) ); break;
					case Role.Farmer: _sb.Append( GameImpl.Translate( HINT_FarmCancelled ) ); break;
					case Role.Builder: _sb.Append( GameImpl.Translate( HINT_BuildCancelled ) ); break;
					case Role.Repairing: _sb.Append( GameImpl.Translate( HINT_RepairCancelled ) ); break;
					case Role.Capturing: _sb.Append( GameImpl.Translate( HINT_CaptureCancelled ) ); break;
				}
			}
		}
	}
}
