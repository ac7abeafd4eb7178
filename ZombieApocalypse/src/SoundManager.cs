using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class SoundManager
    {
        public static float WorldSoundVolume = 1;	// scales volume of all world sounds (0-1)
        public static float MenuSoundVolume = 1;		// scales volume of all menu sounds (0-1)

        #region sound collections
        public static List<SoundEffect> ZombieIdleSounds = new List<SoundEffect>();		// idle sounds
        public static List<SoundEffect> ZombieAlertSounds = new List<SoundEffect>();		// alert sounds
        public static List<SoundEffect> ZombieAttackSounds = new List<SoundEffect>();	// attack sounds
        public static List<SoundEffect> ZombieBiteSounds = new List<SoundEffect>();		// bite sounds
        public static List<SoundEffect> ZombiePainSounds = new List<SoundEffect>();		// pain sounds
        public static List<SoundEffect> ZombieDieSounds = new List<SoundEffect>();		// die sounds
        public static List<SoundEffect> ZombieEatSounds = new List<SoundEffect>();		// eat sounds
        public static List<SoundEffect> FootstepSounds = new List<SoundEffect>();		// footstep sounds, some are walking, some are running
        public static List<SoundEffect> PunchSounds = new List<SoundEffect>();			// gorilla zombie's punch sounds
        public static List<SoundEffect> PunchMissSounds = new List<SoundEffect>();		// gorilla zombie's missed punch sounds
        public static List<SoundEffect> BulletHitSounds = new List<SoundEffect>();		// bullet hit sounds
        public static List<SoundEffect> RicochetSounds = new List<SoundEffect>();		// ricochet sounds
        public static List<SoundEffect> ThrowSounds = new List<SoundEffect>();			// throw sounds
        public static List<SoundEffect> GlassHitSounds = new List<SoundEffect>();		// glass hit sounds
        public static List<SoundEffect> DrinkSounds = new List<SoundEffect>();			// drink sounds
        public static List<SoundEffect> EatSounds = new List<SoundEffect>();			// eat sounds
        public static List<SoundEffect> BandageSounds = new List<SoundEffect>();		// bandage sounds
        public static List<SoundEffect> BurningSounds = new List<SoundEffect>();		// sounds heard while something is burning
        public static List<SoundEffect> DemolishSounds = new List<SoundEffect>();		// sounds heard while demolishing a building with a pickaxe
        #endregion

        #region sound volumes
        public static float MainMaxSoundDist = 30;	// main gameplay view distance cutoff for hearing sounds
        public static float PipMaxSoundDist = 10;	// pip screen distance cutoff for hearing sounds
        #endregion
		
		public static SoundEffect[] PistolFireSound = new SoundEffect[2];		// fire sounds for pistol (more than 1 for variety)
		public static SoundEffect[] ShotgunFireSound = new SoundEffect[1];		// fire sounds for shotgun (more than 1 for variety)
		public static SoundEffect[] AssaultRifleFireSound = new SoundEffect[3];	// fire sounds for assault rifle (more than 1 for variety)
		public static SoundEffect[] SniperRifleFireSound = new SoundEffect[2];	// fire sounds for sniper rifle (more than 1 for variety)
		public static SoundEffect[] RPGFireSound = new SoundEffect[1];			// fire sounds for rpg (more than 1 for variety)
		public static SoundEffect[] ExplosionSound = new SoundEffect[3];		// explosion sounds for rpg (more than 1 for variety)

        public static List<SoundEffect> NotificationSounds = new List<SoundEffect>();	// notification sounds

        public static float WorldScale = 0.5f;	// volume's world scale for the audio listener and audio emitter. Recommended 0.5 .. 1.0

        #region one-shot sounds
        public static SoundEffect DemolitionSound;			// sound heard when demolishing a building with dynamite (last part of it)
        public static SoundEffect HammerSound;				// sound of hammering nails
        public static SoundEffect EnterBuildingSound;		// sound of a character entering a building
        public static SoundEffect ExitBuildingSound;		// sound of a character exiting a building
        public static SoundEffect OpenGateSound;			// sound of opening a gate
        public static SoundEffect CloseGateSound;			// sound of closing a gate
        public static SoundEffect HeartbeatSound;			// sound of a heartbeat, used as warning for low health
        public static SoundEffect PantingSound;				// sound of heavy breathing, used as warning for high exhaustion
        public static SoundEffectInstance HeartBeatSoundInstance;	// sound instance of a heartbeat,  used as warning for low health
        public static SoundEffectInstance PantingSoundInstance;	    // sound instance of heavy breathing,  used as warning for high exhaustion
        public static SoundEffect RPGRocketSound;			// sound of firing of an rpg rocket
        public static SoundEffect PistolReleaseSound;		// sound of releasing clip from pistol
        public static SoundEffect PistolInsertSound;		// sound of inserting clip into pistol
        public static SoundEffect PistolSlideSound;			// sound of sliding pistol's slider
        public static SoundEffect ShotgunPumpSound;			// sound of pumping shotgun
        public static SoundEffect AssaultRifleReleaseSound;	// sound of releasing clip from assault rifle
        public static SoundEffect AssaultRifleInsertSound;	// sound of inserting clip into assault rifle
        public static SoundEffect AssaultRifleSlideSound;	// sound of sliding assault rifle's slider
        public static SoundEffect RPGLoadSound;				// sound of loading an rpg rocket
        public static SoundEffect SniperRifleReleaseSound;	// sound of releasing clip from sniper rifle
        public static SoundEffect SniperRifleInsertSound;	// sound of inserting clip into sniper rifle
        public static SoundEffect GunCockSound;				// sound of cocking a gun
        public static SoundEffect GunUnequipSound;			// sound of unequipping a gun
        public static SoundEffect GunDryFireSound;			// sound of just pulling the trigger on a gun with an empty clip
        #endregion

        #region widget sounds
        public static SoundEffect SelectSound;				// sound of selecting anything within the gui
        public static SoundEffect DenySelectSound;			// sound of denying selecting anything within the gui (e.g. from main menu, typing a name that's already taken)
        public static SoundEffect HudOnSound;				// sound of toggling the hud on
        public static SoundEffect HudOffSound;				// sound of toggling the hud off
        public static SoundEffect MoveSelectSound;			// sound of hovering over anything in the gui (e.g. main menu sliders/checkboxes, back/delete buttons, hud buttons)
        public static SoundEffect CancelSound;				// sound of clicking the cancel button in building related menus (note: not used on the main menu)
        public static SoundEffect DeleteSound;				// sound of clicking the delete button on the building related menus
        public static SoundEffect MakeMolotovSound;			// sound of shaking the molotov cocktail when it is completed in its menu
        public static SoundEffect TabSound;					// sound of switching tabs in the building menu, and the player and target inventories
        public static SoundEffect TargetSound;				// sound of pressing action with the mouse on something in an inventory
        public static SoundEffect HintSound;				// sound of deactivating a hint/tip (e.g. move out of the way of zombie warning)
        public static SoundEffect ThudSound;				// sound of a thud when putting an item into a small box after missing the normal slot
        public static SoundEffect WhooshSound;				// sound of a whoosh when taking an item from a small box after missing the normal slot
		public static SoundEffect HallelujahSound;			// sound of selecting the secret setting of the main menu slider
        #endregion

        #region loading and unloading
        /// <summary>
        /// Loads every sound into the static fields and lists. Any load failure jumps to the catch,
        /// so every sound after the failing one stays null and its list stays partly filled. The
        /// Play methods return -1 on a null effect and on an empty list, so the game keeps running
        /// without those sounds. Calling this twice appends to the lists again, because nothing
        /// clears them first.
        /// </summary>
        public static void LoadSoundContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
			// use my custom content manager for the sounds
			content = GameImpl.Instance.SoundsContent;

			// The content parameter was just replaced, so every load below goes through
			// GameImpl.Instance.SoundsContent. The sounds therefore belong to that manager, not to
			// the one the caller passed in.
			try
			{
				DemolitionSound = content.Load<SoundEffect>("Sounds\\Building\\timerexpl");
				HammerSound = content.Load<SoundEffect>("Sounds\\Equipment\\hammer");
				EnterBuildingSound = content.Load<SoundEffect>("Sounds\\Building\\wooden_door_internal_open_001");
				ExitBuildingSound = content.Load<SoundEffect>("Sounds\\Building\\wooden_door_internal_shut_001");
				OpenGateSound = content.Load<SoundEffect>("Sounds\\Building\\old_horror_gate_open");
				CloseGateSound = content.Load<SoundEffect>("Sounds\\Building\\old_horror_gate_close");

				// demolish sounds list
				for (int i = 1; i <= 3; i++)
					DemolishSounds.Add(content.Load<SoundEffect>("Sounds\\Building\\bustcrate" + i));

				// zombie sounds
				for (int i = 1; i <= 5; i++)
					ZombieIdleSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\zombie\\idle" + i));
				// Zombie kinds share one list per action, so a random pick below can return a
				// sound from any kind. Adding or removing a file here changes the odds for every
				// kind.
				for (int i = 1; i <= 3; i++)
					ZombieAlertSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\zombie\\alert" + i));
				for (int i = 1; i <= 4; i++)
					ZombieAttackSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\zombie\\attack" + i));
				for (int i = 1; i <= 3; i++)
					ZombiePainSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\zombie\\pain" + i));
				for (int i = 1; i <= 2; i++)
					ZombieDieSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\zombie\\die" + i));
				// A single file is added to a list so it can still be played through the
				// list-based random helpers.
				ZombieEatSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\zombie\\eat"));
				ZombieBiteSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\bite"));
				ZombieAttackSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\spx_mature\\attack1"));

				// super zombie sounds
				for (int i = 1; i <= 8; i++)
					ZombieIdleSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\superzombie\\zo_idle" + i));
				for (int i = 1; i <= 3; i++)
					ZombieAlertSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\superzombie\\zo_alert" + i + "0"));
				for (int i = 1; i <= 3; i++)
					ZombieAlertSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\superzombie\\zo_attack" + i));
				ZombieAttackSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\superzombie\\zo_attack4"));
				for (int i = 1; i <= 2; i++)
					ZombiePainSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\superzombie\\zo_pain" + i));
				for (int i = 1; i <= 2; i++)
					ZombieEatSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\superzombie\\eat" + i));

				// gorilla zombie sounds
				for (int i = 1; i <= 3; i++)
					ZombieIdleSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\gorilla\\die" + i));
				for (int i = 1; i <= 3; i++)
					ZombieAttackSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\gorilla\\attack" + i));
				for (int i = 1; i <= 2; i++)
					PunchSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\gorilla\\punch" + i));
				for (int i = 1; i <= 2; i++)
					PunchMissSounds.Add(content.Load<SoundEffect>("Sounds\\Zombie\\zombie\\claw_miss" + i));

				// footstep sounds
				for (int i = 1; i <= 4; i++)
					FootstepSounds.Add(content.Load<SoundEffect>("Sounds\\Character\\pl_dirt" + i));

				// drink sounds
				for (int i = 1; i <= 2; i++)
					DrinkSounds.Add(content.Load<SoundEffect>("Sounds\\Character\\glug" + i));

				// eat sounds
				EatSounds.Add(content.Load<SoundEffect>("Sounds\\Equipment\\funny_bite"));

				// bandage sounds
				BandageSounds.Add(content.Load<SoundEffect>("Sounds\\Equipment\\smallmedkit1"));

				// heartbeat sound
				HeartbeatSound = content.Load<SoundEffect>("Sounds\\Character\\heartbeat");

				// panting sound
				PantingSound = content.Load<SoundEffect>("Sounds\\Character\\panting");

				// create instances of the heartbeat and panting sounds
				HeartBeatSoundInstance = HeartbeatSound.CreateInstance();
				// The instances must be created before IsLooped and Volume are set on them. If
				// either load above fails, CreateInstance is never reached and both instances stay
				// null.
				PantingSoundInstance = PantingSound.CreateInstance();

				// we always want the sounds to be playing on loop during the game, if their volume happens to be zero nobody hears them anyway and they are stopped in the forst place
				HeartBeatSoundInstance.IsLooped = true;
				PantingSoundInstance.IsLooped = true;
				// Panting always starts at half volume, while the heartbeat keeps the default
				// volume.
				PantingSoundInstance.Volume = 0.5f;

				// fire sounds for pistol
				PistolFireSound[0] = content.Load<SoundEffect>("Sounds\\Equipment\\Pistol\\colt_fire1");
				// Each array slot is filled by hand. The array sizes declared on the fields must
				// match the number of files loaded here, or an index goes out of range and the
				// catch ends loading.
				PistolFireSound[1] = content.Load<SoundEffect>("Sounds\\Equipment\\Pistol\\colt_fire2");

				// fire sounds for shotgun
				ShotgunFireSound[0] = content.Load<SoundEffect>("Sounds\\Equipment\\Shotgun\\870_buckshot");

				// fire sounds for assault rifle
				AssaultRifleFireSound[0] = content.Load<SoundEffect>("Sounds\\Equipment\\AssaultRifle\\m16_fire1");
				AssaultRifleFireSound[1] = content.Load<SoundEffect>("Sounds\\Equipment\\AssaultRifle\\m16_fire2");
				AssaultRifleFireSound[2] = content.Load<SoundEffect>("Sounds\\Equipment\\AssaultRifle\\m16_fire3");

				// fire sounds for sniper rifle
				SniperRifleFireSound[0] = content.Load<SoundEffect>("Sounds\\Equipment\\SniperRifle\\m21_shot1");
				SniperRifleFireSound[1] = content.Load<SoundEffect>("Sounds\\Equipment\\SniperRifle\\m21_shot2");

				// fire sounds for rpg
				RPGFireSound[0] = content.Load<SoundEffect>("Sounds\\Equipment\\RPG\\rpg7_fire1");

				// explosion sounds for rpg
				ExplosionSound[0] = content.Load<SoundEffect>("Sounds\\Equipment\\RPG\\explode3");
				ExplosionSound[1] = content.Load<SoundEffect>("Sounds\\Equipment\\RPG\\explode4");
				ExplosionSound[2] = content.Load<SoundEffect>("Sounds\\Equipment\\RPG\\explode5");

				// firing rpg sound
				RPGRocketSound = content.Load<SoundEffect>("Sounds\\Equipment\\RPG\\rocket1");

				// pistol sounds
				PistolReleaseSound = content.Load<SoundEffect>("Sounds\\Equipment\\Pistol\\colt_release");
				PistolInsertSound = content.Load<SoundEffect>("Sounds\\Equipment\\Pistol\\colt_insert");
				PistolSlideSound = content.Load<SoundEffect>("Sounds\\Equipment\\Pistol\\colt_slide");

				// shotgun sounds
				ShotgunPumpSound = content.Load<SoundEffect>("Sounds\\Equipment\\Shotgun\\870_pump");

				// assault rifle sounds
				AssaultRifleReleaseSound = content.Load<SoundEffect>("Sounds\\Equipment\\AssaultRifle\\m16_cliprelease1");
				AssaultRifleInsertSound = content.Load<SoundEffect>("Sounds\\Equipment\\AssaultRifle\\m16_clipinsert1");
				AssaultRifleSlideSound = content.Load<SoundEffect>("Sounds\\Equipment\\AssaultRifle\\m16_slide1");

				// rpg sounds
				RPGLoadSound = content.Load<SoundEffect>("Sounds\\Equipment\\RPG\\rpg_load");

				// sniper rifle sounds
				SniperRifleReleaseSound = content.Load<SoundEffect>("Sounds\\Equipment\\SniperRifle\\m21_clipout");
				SniperRifleInsertSound = content.Load<SoundEffect>("Sounds\\Equipment\\SniperRifle\\m21_clipin");

				// all gun sounds
				GunCockSound = content.Load<SoundEffect>("Sounds\\Equipment\\gun_cock");
				GunUnequipSound = content.Load<SoundEffect>("Sounds\\Equipment\\gun_unequip");
				GunDryFireSound = content.Load<SoundEffect>("Sounds\\Equipment\\gun_dry_fire");

				// bullet hit sounds
				for (int i = 1; i <= 2; i++)
					BulletHitSounds.Add(content.Load<SoundEffect>("Sounds\\Equipment\\bullet_hit" + i));

				// ricochet sounds
				for (int i = 1; i <= 5; i++)
					RicochetSounds.Add(content.Load<SoundEffect>("Sounds\\Equipment\\ric" + i));

				// glass hit sounds
				for (int i = 1; i <= 4; i++)
					GlassHitSounds.Add(content.Load<SoundEffect>("Sounds\\Equipment\\MolotovCocktail\\glass" + i));

				// throw sounds
				for (int i = 1; i <= 2; i++)
					ThrowSounds.Add(content.Load<SoundEffect>("Sounds\\Equipment\\MolotovCocktail\\colt_swing" + i));

				// burning sounds
				for (int i = 1; i <= 5; i++)
					BurningSounds.Add(content.Load<SoundEffect>("Sounds\\Equipment\\MolotovCocktail\\burning_section" + i));

				// widget sounds
				SelectSound = content.Load<SoundEffect>("Sounds\\Widget\\multimedia_button_click_012");
				DenySelectSound = content.Load<SoundEffect>("Sounds\\Widget\\menu_wrong_1");
				HudOnSound = content.Load<SoundEffect>("Sounds\\Widget\\multimedia_maximise_window");
				HudOffSound = content.Load<SoundEffect>("Sounds\\Widget\\multimedia_minimise_window");
				MoveSelectSound = content.Load<SoundEffect>("Sounds\\Widget\\multimedia_rollover_078");
				CancelSound = content.Load<SoundEffect>("Sounds\\Widget\\multimedia_minimise_window_cancel");
				DeleteSound = content.Load<SoundEffect>("Sounds\\Widget\\bustmetal2");
				MakeMolotovSound = content.Load<SoundEffect>("Sounds\\Equipment\\MolotovCocktail\\vodka_in_bottle_movement");
				TabSound = content.Load<SoundEffect>("Sounds\\Widget\\doorstop4");
				TargetSound = content.Load<SoundEffect>("Sounds\\Widget\\fan4");
				HintSound = content.Load<SoundEffect>("Sounds\\Widget\\desk_bell");
				ThudSound = content.Load<SoundEffect>("Sounds\\Widget\\thud");
				WhooshSound = content.Load<SoundEffect>("Sounds\\Widget\\whoosh");
				HallelujahSound = content.Load<SoundEffect>("Sounds\\Widget\\hallelujah");

				// notification sounds
				for (int i = 1; i <= 3; i++)
					NotificationSounds.Add(content.Load<SoundEffect>("Sounds\\Widget\\comedy_bubble_pop_00" + i));
			}
			catch (Exception)
			{
				// mark it that we have an error with the sound while loading
				GameImpl.Instance.SoundError = true;
			}
        }

		// clear out the sound instance array so no sounds are wrongly played after being loaded
		public static void InitMenuSounds()
		{
			// mark every menu sound instance as never used
			for (int i = 0; i < CachedMenuSoundInstances.Length; i++)
			{
				// A value of -1 sorts below any frame number that is zero or more, so a slot never
				// played is chosen before any slot that has played. The instance and sound are
				// left untouched here.
				CachedMenuSoundInstances[i].LastUsedFrame = -1;
			}
		}

		/// <summary>
		/// The field is passed by ref so the caller's static field itself becomes null. A second
		/// call, or a later null check in PlaySound3D or PlayMenuSound, then sees no sound instead
		/// of a disposed one.
		/// </summary>
		private static void UnloadSoundEffect(ref SoundEffect soundEffect)
		{
			if (soundEffect != null)
			{
				soundEffect.Dispose();
				soundEffect = null;
			}
		}

		/// <summary>
		/// Disposes every entry and then sets the caller's field to null, not just empties it.
		/// After this runs, any code that reads Count on the list, or loads into it again, needs
		/// the field recreated first.
		/// </summary>
		private static void UnloadSoundEffects(ref List<SoundEffect> soundEffects)
		{
			for (int i = 0; i < soundEffects.Count; i++)
			{
				if (soundEffects[i] != null)
				{
					soundEffects[i].Dispose();
					soundEffects[i] = null;
				}
			}
			soundEffects = null;
		}

		/// <summary>
		/// Works like the list overload: the static array field itself ends up null, so its fixed
		/// size has to be allocated again before the next load.
		/// </summary>
		private static void UnloadSoundEffects(ref SoundEffect[] soundEffects)
		{
			for (int i = 0; i < soundEffects.Length; i++)
			{
				if (soundEffects[i] != null)
				{
					soundEffects[i].Dispose();
					soundEffects[i] = null;
				}
			}
			soundEffects = null;
		}

		/// <summary>
		/// Frees the menu instance pool and every static sound effect. The 3D pool is freed
		/// separately by the instance Dispose method.
		/// </summary>
		public static void DestroyMenuSounds()
		{
			// stop, dispose, then clear out all the instances
			for (int i = 0; i < CachedMenuSoundInstances.Length; i++)
			{
				if (CachedMenuSoundInstances[i].Instance != null)
				{
                    // The instance is stopped before it is disposed so no sound is still playing
                    // when it is freed.
                    if (CachedMenuSoundInstances[i].Instance.State != SoundState.Stopped)
                        CachedMenuSoundInstances[i].Instance.Stop();
					CachedMenuSoundInstances[i].Instance.Dispose();
					CachedMenuSoundInstances[i].Instance = null;
					// Clearing Sound as well keeps GetBestCachedMenuSoundInstanceIndex from
					// matching a freed effect. Otherwise a new effect loaded later could be
					// compared against a stale reference.
					CachedMenuSoundInstances[i].Sound = null;
				}
			}

			// clear out the sound effects
			UnloadSoundEffect(ref DemolitionSound);
			UnloadSoundEffect(ref HammerSound);
			UnloadSoundEffect(ref EnterBuildingSound);
			UnloadSoundEffect(ref ExitBuildingSound);
			UnloadSoundEffect(ref OpenGateSound);
			UnloadSoundEffect(ref CloseGateSound);
			UnloadSoundEffects(ref DemolishSounds);
			UnloadSoundEffects(ref ZombieIdleSounds);
			UnloadSoundEffects(ref ZombieAlertSounds);
			UnloadSoundEffects(ref ZombieAttackSounds);
			UnloadSoundEffects(ref ZombiePainSounds);
			UnloadSoundEffects(ref ZombieDieSounds);
			UnloadSoundEffects(ref ZombieEatSounds);
			UnloadSoundEffects(ref ZombieBiteSounds);
			UnloadSoundEffects(ref PunchSounds);
			UnloadSoundEffects(ref PunchMissSounds);
			UnloadSoundEffects(ref FootstepSounds);
			UnloadSoundEffects(ref DrinkSounds);
			UnloadSoundEffects(ref EatSounds);
			UnloadSoundEffects(ref BandageSounds);
			UnloadSoundEffect(ref HeartbeatSound);
			UnloadSoundEffect(ref PantingSound);
			// The looped instances are disposed without a Stop call first, unlike the pooled
			// instances above.
			if (HeartBeatSoundInstance != null)
			{
				HeartBeatSoundInstance.Dispose();
				HeartBeatSoundInstance = null;
			}
			if (PantingSoundInstance != null)
			{
				PantingSoundInstance.Dispose();
				PantingSoundInstance = null;
			}
			UnloadSoundEffects(ref PistolFireSound);
			UnloadSoundEffects(ref ShotgunFireSound);
			UnloadSoundEffects(ref AssaultRifleFireSound);
			UnloadSoundEffects(ref SniperRifleFireSound);
			UnloadSoundEffects(ref RPGFireSound);
			UnloadSoundEffects(ref ExplosionSound);
			UnloadSoundEffect(ref RPGRocketSound);
			UnloadSoundEffect(ref PistolReleaseSound);
			UnloadSoundEffect(ref PistolInsertSound);
			UnloadSoundEffect(ref PistolSlideSound);
			UnloadSoundEffect(ref ShotgunPumpSound);
			UnloadSoundEffect(ref AssaultRifleReleaseSound);
			UnloadSoundEffect(ref AssaultRifleInsertSound);
			UnloadSoundEffect(ref AssaultRifleSlideSound);
			UnloadSoundEffect(ref RPGLoadSound);
			UnloadSoundEffect(ref SniperRifleReleaseSound);
			UnloadSoundEffect(ref SniperRifleInsertSound);
			UnloadSoundEffect(ref GunCockSound);
			UnloadSoundEffect(ref GunUnequipSound);
			UnloadSoundEffect(ref GunDryFireSound);
			UnloadSoundEffects(ref BulletHitSounds);
			UnloadSoundEffects(ref RicochetSounds);
			UnloadSoundEffects(ref GlassHitSounds);
			UnloadSoundEffects(ref ThrowSounds);
			UnloadSoundEffects(ref BurningSounds);
			UnloadSoundEffect(ref SelectSound);
			UnloadSoundEffect(ref DenySelectSound);
			UnloadSoundEffect(ref HudOnSound);
			UnloadSoundEffect(ref HudOffSound);
			UnloadSoundEffect(ref MoveSelectSound);
			UnloadSoundEffect(ref CancelSound);
			UnloadSoundEffect(ref DeleteSound);
			UnloadSoundEffect(ref MakeMolotovSound);
			UnloadSoundEffect(ref TabSound);
			UnloadSoundEffect(ref TargetSound);
			UnloadSoundEffect(ref HintSound);
			UnloadSoundEffect(ref ThudSound);
			UnloadSoundEffect(ref WhooshSound);
			UnloadSoundEffects(ref NotificationSounds);

			// Runs a full collection right after everything is released, so the freed sound memory
			// is reclaimed now and not at some later point during play.
			GC.Collect();
		}
        #endregion

        #region 3d world sounds
        // listeners for the main gameplay view and the pip screen
        public AudioListener[] Listeners = new AudioListener[2];

        // array of cached 3d sound instances
        private Cached3DSoundInstance[] Cached3DSoundInstances = new Cached3DSoundInstance[32];

        /// <summary>
        /// Index 0 is the main view listener and index 1 is the pip screen listener, matching how
        /// IsTooFarAwayToHearSound reads them.
        /// </summary>
        public SoundManager()
        {
            for (int i = 0; i < Listeners.Length; i++)
            {
                Listeners[i] = new AudioListener();
            }

            // The pool holds structs, so each element is changed in place through its index.
            // Copying an element into a local variable and setting fields on it would leave the
            // array unchanged.
            for (int i = 0; i < Cached3DSoundInstances.Length; i++)
            {
                Cached3DSoundInstances[i].Emitter = new AudioEmitter();
                // A value of -1 marks the slot as never used, so it is picked before any slot that
                // has played.
                Cached3DSoundInstances[i].LastUsedFrame = -1;
            }
        }

        /// <summary>
        /// Frees only this object's 3D instances. The emitters and listeners hold no unmanaged
        /// resources here and are simply left for the garbage collector.
        /// </summary>
        public void Dispose()
        {
            // stop, dispose, then clear out all the 3d instances
            for (int i = 0; i < Cached3DSoundInstances.Length; i++)
            {
                if (Cached3DSoundInstances[i].Instance != null)
                {
                    if (Cached3DSoundInstances[i].Instance.State != SoundState.Stopped)
                        Cached3DSoundInstances[i].Instance.Stop();
                    Cached3DSoundInstances[i].Instance.Dispose();
                    Cached3DSoundInstances[i].Instance = null;
                    Cached3DSoundInstances[i].Sound = null;
                }
            }
        }

        public void SetListenerPosition(ListenerType listenerType, Vector3 pos, Vector3 forward, Vector3 up, Vector3 vel)
        {
            // The enum value is cast straight to the array index, so ListenerType values must stay
            // within 0..1.
            AudioListener listener = Listeners[(int)listenerType];
            // Position and velocity are scaled into audio space by WorldScale. Emitters use the
            // same factor, so the relative geometry stays the same. With WorldScale 0.5, a world
            // position of (20,0,0) is stored as (10,0,0).
            listener.Position = pos * WorldScale;
            listener.Forward = forward;
            listener.Up = up;
            listener.Velocity = vel * WorldScale;
        }

        /// Gets the index of the cached 3d instance which should be used.
        /// <returns>Index of optimal instance for new sound. -1 if no instance is available.</returns>
        public int GetBestCached3DSoundInstanceIndex(SoundEffect soundEffect)
        {
            // Only stopped or never-created slots are candidates, so a sound that is still playing
            // is never cut off. When all 32 slots are playing, this returns -1 and the new sound
            // is dropped.
            int oldestPlayingSFXIndex = -1;
            int lowestFrame = int.MaxValue;

            for (int i = 0; i < Cached3DSoundInstances.Length; ++i)
            {
                if (Cached3DSoundInstances[i].Instance == null ||
                    Cached3DSoundInstances[i].Instance.State == SoundState.Stopped)
                {
                    // A stopped slot that last held the same effect is taken at once. Its old
                    // instance is still disposed and replaced by the caller, so this only keeps
                    // each effect on a stable slot.
                    if (Cached3DSoundInstances[i].Sound == soundEffect)
                        return i;

                    // Otherwise the stopped slot played longest ago wins. A strict less-than means
                    // that among equal frames the lowest index is kept.
                    if (Cached3DSoundInstances[i].LastUsedFrame < lowestFrame)
                    {
                        oldestPlayingSFXIndex = i;
                        lowestFrame = Cached3DSoundInstances[i].LastUsedFrame;
                    }
                }
            }

            return oldestPlayingSFXIndex;
        }

        // a sound can't be heard if it's too far from both the main view listener and the pip screen listener
        public bool IsTooFarAwayToHearSound(Vector3 pos)
        {
            // The listener position is stored in audio space, so dividing by WorldScale brings it
            // back to world units before comparing. For example, a stored (5,0,0) with scale 0.5
            // is back at (10,0,0). A sound at (35,0,0) is then 25 away, which is within the main
            // range of 30.
            Vector3 mainOffset = pos - Listeners[0].Position / WorldScale;
            // Squared lengths avoid a square root. The main range of 30 compares against 900.
            if (mainOffset.LengthSquared() <= MainMaxSoundDist * MainMaxSoundDist)
                return false;

            // The pip range of 10 compares against 100. A sound is dropped only when it is out of
            // range of both listeners.
            if ((pos - Listeners[1].Position / WorldScale).LengthSquared() <= PipMaxSoundDist * PipMaxSoundDist)
                return false;

            return true;
        }

        public int PlaySound3DFromList(List<SoundEffect> soundEffects, Vector3 pos)
        {
            return PlaySound3DFromList(soundEffects, pos, 1);
        }

        public int PlaySound3DFromList(List<SoundEffect> soundEffects, Vector3 pos, float volume)
        {
            // Random.Next(Count) gives an index from 0 to Count-1. An empty list plays nothing and
            // returns -1 without touching the pool.
            if (soundEffects.Count > 0)
                return PlaySound3D(soundEffects[MathUtil.Rand.Next(soundEffects.Count)], pos, volume);
            else
                return -1;
        }

        public int PlaySound3D(SoundEffect soundEffect, Vector3 pos)
        {
            return PlaySound3D(soundEffect, pos, 1);
        }

        public int PlaySound3D(SoundEffect soundEffect, Vector3 pos, float volume)
        {
            if (soundEffect == null)
            {
                return -1;
            }

            // nobody would hear it anyway
            if (IsTooFarAwayToHearSound(pos))
            {
                return -1;
            }

            // get the instance to play it on
            int soundIndex = GetBestCached3DSoundInstanceIndex(soundEffect);
            if (soundIndex == -1)
            {
                return -1;
            }

            SoundEffectInstance soundInstance = null;
            try
            {
                // The new instance is created before the slot is changed. If creation throws, the
                // slot keeps its previous sound and instance, and nothing is disposed.
                soundInstance = soundEffect.CreateInstance();
            }
            catch (InstancePlayLimitException)
            {
                return -1;
            }

            // set the cached data of the instance
            Cached3DSoundInstances[soundIndex].Sound = soundEffect;
            // The emitter is scaled by the same WorldScale as the listeners, so distance
            // attenuation works on matching units.
            Cached3DSoundInstances[soundIndex].Emitter.Position = pos * WorldScale;
            if (Cached3DSoundInstances[soundIndex].Instance != null)
            {
                // The slot was chosen only because its instance was null or stopped, so disposing
                // the old instance here never cuts off a sound that is playing.
                Cached3DSoundInstances[soundIndex].Instance.Dispose();
            }
            Cached3DSoundInstances[soundIndex].Instance = soundInstance;
            // Apply3D is given both listeners, so panning and attenuation take the main view and
            // the pip view into account together.
            Cached3DSoundInstances[soundIndex].Instance.Apply3D(Listeners, Cached3DSoundInstances[soundIndex].Emitter);
            // The game setting runs on a 0..10 scale, so dividing by 10 maps it to 0..1. For
            // example, 1 * 0.8 * 7 / 10 = 0.56. A per-call volume above 1 can push the product
            // past 1, which Math.Min caps, since an instance volume is limited to 0..1.
            Cached3DSoundInstances[soundIndex].Instance.Volume = Math.Min(1, WorldSoundVolume * volume * GameImpl.Instance.SoundFXVolume / 10);

            Cached3DSoundInstances[soundIndex].Instance.Play();

            // The 3D pool stamps its slots with the session frame, while the menu pool uses the
            // GameImpl frame. Values from the two pools are never compared with each other.
            Cached3DSoundInstances[soundIndex].LastUsedFrame = Session.Instance.Frame;

            return soundIndex;
        }
        #endregion

        /// Gets the index of the cached instance which should be used.
        /// The method won't return instances that are used by other sounds, only instances which
        /// are either not in use or are playing a specific SoundEffect.
        /// <returns>Index of optimal instance for new sound. -1 if no instance is available.</returns>
        public static int GetBestCachedMenuSoundInstanceIndex(SoundEffect soundEffect)
        {
            int oldestPlayingSFXIndex = -1;
            int lowestFrame = int.MaxValue;

            for (int i = 0; i < CachedMenuSoundInstances.Length; ++i)
            {
                // if it equals null (not yet created) or is stopped/finished playing then it's a possible candidate for use
                if (CachedMenuSoundInstances[i].Instance == null ||
                    CachedMenuSoundInstances[i].Instance.State == SoundState.Stopped)
                {
                    // if the sound effect being referenced is the same one requested, and is finished playing, then return the index of this instance
                    // (so the effect can be played again without creating a new instance of the sound effect)
                    // note: sounds returned by this will hopefully be cached, so even new sound effects won't take very long to create
                    if (CachedMenuSoundInstances[i].Sound == soundEffect)
                        return i;

                    // otherwise find the earliest time the effect was played and use that index
                    if (CachedMenuSoundInstances[i].LastUsedFrame < lowestFrame)
                    {
                        oldestPlayingSFXIndex = i;
                        lowestFrame = CachedMenuSoundInstances[i].LastUsedFrame;
                    }
                }
            }

            return oldestPlayingSFXIndex;
        }

		/// <summary>
		/// Play a sound from a list of sounds, chosen at random. Used by the volume slider on the main menu to play a random sound each time moved.
		/// </summary>
		/// <param name="soundEffects">The sounds to randomly choose from, plays nothing if it's empty.</param>
		/// <returns></returns>
		public static int PlayMenuSoundFromList(List<SoundEffect> soundEffects)
		{
			// An empty list returns -1 and leaves the menu pool untouched.
			if (soundEffects.Count > 0)
				return PlayMenuSound(soundEffects[MathUtil.Rand.Next(soundEffects.Count)]);
			else
				return -1;
		}

		public static int PlayMenuSound(SoundEffect soundEffect)
		{
			return PlayMenuSound(soundEffect, 1);
		}

		public static int PlayMenuSound(SoundEffect soundEffect, float volume)
		{
			if (soundEffect == null)
			{
				return -1;
			}

			// get the instance to play it on
			int soundIndex = GetBestCachedMenuSoundInstanceIndex(soundEffect);
			// Returns -1 when all 32 menu slots are still playing. The request is dropped; no
			// playing sound is stopped to make room.
			if (soundIndex == -1)
			{
				// couldn't get a sound index, just quit sound test
				return -1;
			}

			// need to be able to create the instance, it can't be null
			SoundEffectInstance soundInstance = null;
			// Creating the instance before touching the slot means a failure leaves the slot and
			// its old instance exactly as they were.
			try
			{
				soundInstance = soundEffect.CreateInstance();
			}
			catch (InstancePlayLimitException)
			{
				// this shouldn't be happening, but it did once while messing around with sound stuff rapidly during testing,
                // so just return that obviously no sound was played here because we couldn't create an instance for some reason
				return -1;
			}

			// set the cached data of the instance
			CachedMenuSoundInstances[soundIndex].Sound = soundEffect;
			// This instance is known to be null or stopped because of how the slot was chosen, so
			// disposing it cannot cut off a sound that is playing.
			if (CachedMenuSoundInstances[soundIndex].Instance != null)
			{
				CachedMenuSoundInstances[soundIndex].Instance.Dispose();
			}
			CachedMenuSoundInstances[soundIndex].Instance = soundInstance;
			// Same scaling as the world sounds, using the menu settings. For example, with
			// MenuSoundVolume 1, volume 1 and a game setting of 5, the result is 0.5. The result
			// is capped at 1.
			CachedMenuSoundInstances[soundIndex].Instance.Volume = Math.Min(1, MenuSoundVolume * volume * GameImpl.Instance.MenuSoundVolume / 10);

			// play the sound normally
			CachedMenuSoundInstances[soundIndex].Instance.Play();

			// cache the frame number this sound was played on so it doesn't say the same sound is played
			// multiple times in the same frame, or bugs thought it never played if ran too fast
			CachedMenuSoundInstances[soundIndex].LastUsedFrame = GameImpl.Instance.Frame;

			// return the index it was played on for whatever reason needed
			return soundIndex;
		}

        #region private properties
        // caching struct for 3d sound instances
        public struct Cached3DSoundInstance
        {
            /// <summary>
            /// Sound records which effect the slot last played, and lets a stopped slot be matched
            /// to the same effect again.
            /// </summary>
            public SoundEffect Sound;
            public SoundEffectInstance Instance;
            /// <summary>
            /// Each slot keeps its own emitter, created once in the constructor and only moved
            /// after that, so no emitter is allocated per sound.
            /// </summary>
            public AudioEmitter Emitter;

            // the game update frame this sound was played on
            public int LastUsedFrame;
        }

        // caching struct for menu sound instances
        public struct CachedMenuSoundInstance
        {
            /// <summary>
            /// Sound is set to null when the pool is destroyed, so a freed effect is never matched.
            /// </summary>
            public SoundEffect Sound;
            public SoundEffectInstance Instance;

            // the game update frame this sound was played on
            public int LastUsedFrame;
        }
        // array of cached menu sound instances, only 32 are used as most can easily be handled concurrently
        private static CachedMenuSoundInstance[] CachedMenuSoundInstances = new CachedMenuSoundInstance[32];
        #endregion
    }
}
