/*
 * Builds a one-time registry of character animations from a single loaded model, then answers
 * lookups into it. The constructor loads the skinned model and adds a one-frame bind-pose clip. It
 * then fills a fixed table of AnimationType slots and runs a long script of SetupAnim calls, each
 * followed by any AddAnimEvent calls for that same animation. SetupAnim stores each new
 * AnimationWrapper twice: in the table, keyed by animation and variation, and in a dictionary
 * keyed by clip name. It also remembers the wrapper in LastAnim, and AddAnimEvent and the
 * AnimationDrivenMovement writes act on that remembered wrapper, so the order of calls decides
 * where every event lands. A static Instance exposes the manager until Dispose clears it, and
 * BuildCharacterDecalMatrix uses the loaded bind pose to place decals on a character's body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZombieApocalypse;

namespace ZombieApocalypse
{
    /// <summary>
    /// Owns the loaded animation model and its two lookup tables. After construction the tables
    /// change only through further public SetupAnim or AddAnimEvent calls.
    /// </summary>
    public class AnimationManager
    {
        /// <summary>
        /// Set by the constructor to the newest manager and cleared by Dispose. A second
        /// construction replaces the earlier reference, and Dispose on any instance sets it to
        /// null.
        /// </summary>
        public static AnimationManager Instance { get; private set; }

        /// <summary>
        /// The model loaded from "Anims\\Animations-Base". Its Tag supplies SkinningData, and the
        /// constructor adds a "BindPose" clip to that data's AnimationClips.
        /// </summary>
        public Model AnimationsModel;
        /// <summary>
        /// Taken from the model's Tag with an "as" cast, so it is null when the Tag holds some
        /// other type; the constructor uses it on the very next statement.
        /// </summary>
        public SkinningData SkinningData;

        /// <summary>
        /// Computed once, when the type is first used, by passing the Animation enum to
        /// StringUtil.GetEnumNameHashes.
        /// </summary>
        public static List<int> AnimationNameHashes = StringUtil.GetEnumNameHashes<Animation>();
        /// <summary>
        /// One slot per Animation value cast to int, sized 93. The constructor fills every slot
        /// with an empty AnimationType before any SetupAnim call, so indexing Variations never
        /// meets a null slot. An Animation whose int value is 93 or more throws
        /// IndexOutOfRangeException here and in Get.
        /// </summary>
        AnimationType[] AnimTypes = new AnimationType[93];
        /// <summary>
        /// Keyed by the clip name given to SetupAnim. Several setups reuse one name, and the later
        /// one wins: "Take" ends up holding the LockGate wrapper, "GetUp" the PlayDead wrapper, and
        /// "BindPose" the Zombie variation of BindPose.
        /// </summary>
        Dictionary<string, AnimationWrapper> AnimsByName = new Dictionary<string, AnimationWrapper>();
        /// <summary>
        /// The wrapper created by the most recent SetupAnim call. AddAnimEvent appends to it and
        /// the constructor sets flags on it, so each such call applies to whatever animation was
        /// set up just before. It is null until the first SetupAnim.
        /// </summary>
        AnimationWrapper LastAnim;

        /// <summary>
        /// Indexes the table by the animation's int value and leaves the choice of variation to
        /// AnimationType.Get. Every slot below 93 exists, so what comes back for a pair never set
        /// up depends only on AnimationType.Get.
        /// </summary>
        public AnimationWrapper Get(Animation anim, AnimationVariation variation)
        {
            return AnimTypes[(int)anim].Get(variation);
        }

        public AnimationWrapper GetByName(string name)
        {
            AnimationWrapper result;
            // TryGetValue leaves result at null when no setup used this name. For a reused name
            // the result is the wrapper from the last setup registered under it.
            AnimsByName.TryGetValue(name, out result);
            return result;
        }

        public int GetBoneLastDescendant(int rootBone)
        {
            // Indices of 58 and above return 0 without touching the array. Negative indices pass
            // this check and go on to the lookup.
            if (rootBone >= 58)
                return 0;
            return SkinningData.BoneLastDescendants[rootBone];
        }

        /// <summary>
        /// Requires GameImpl.Instance and its AnimationsContent to exist, because the model is
        /// loaded through them and not through the parameters.
        /// </summary>
        public AnimationManager(GraphicsDevice graphicsDevice, ContentManager content)
        {
            // Published before anything is loaded, so Instance already refers to this object while
            // the rest of the constructor runs.
            Instance = this;

            AnimationsModel = GameImpl.Instance.AnimationsContent.Load<Model>("Anims\\Animations-Base");
            // Every later step reads SkinningData: the bind pose, the clip collection, and
            // BoneLastDescendants and AbsoluteBindPose in the other methods.
            SkinningData = AnimationsModel.Tag as SkinningData;

            // special clip that is an exact copy of the bind pose
            AnimationFrame frame = new AnimationFrame(SkinningData.BindPose, new TimeSpan());
            // The clip holds one bind-pose frame at time zero. new TimeSpan(60) is 60 ticks, or 6
            // microseconds, so the clip's duration is tiny but still positive.
            List<AnimationFrame> frames = new List<AnimationFrame>();
            frames.Add(frame);
            AnimationClip clip = new AnimationClip(new TimeSpan(60), frames);
            // Added under "BindPose" before the BindPose setups below, which pass that same name.
            SkinningData.AnimationClips.Add("BindPose", clip);

            // Creates every slot, including those of animations never set up, so Get and SetupAnim
            // can index any value from 0 to 92 without finding a null.
            for (int i = 0; i < 93; i++)
            {
                AnimTypes[i] = new AnimationType();
            }

            // BindPose gets the same looped, blend-paused setup for every listed variation, so the
            // table returns it whichever of these variations is asked for. Each call overwrites
            // AnimsByName["BindPose"].
            SetupAnim(Animation.BindPose, AnimationVariation.Default, true, false, 1.0, true, "BindPose");
            SetupAnim(Animation.BindPose, AnimationVariation.Pistol, true, false, 1.0, true, "BindPose");
            SetupAnim(Animation.BindPose, AnimationVariation.Shotgun, true, false, 1.0, true, "BindPose");
            SetupAnim(Animation.BindPose, AnimationVariation.AssaultRifle, true, false, 1.0, true, "BindPose");
            SetupAnim(Animation.BindPose, AnimationVariation.SniperRifle, true, false, 1.0, true, "BindPose");
            SetupAnim(Animation.BindPose, AnimationVariation.RPG, true, false, 1.0, true, "BindPose");
            SetupAnim(Animation.BindPose, AnimationVariation.MolotovCocktail, true, false, 1.0, true, "BindPose");
            SetupAnim(Animation.BindPose, AnimationVariation.WateringCan, true, false, 1.0, true, "BindPose");
            SetupAnim(Animation.BindPose, AnimationVariation.Hammer, true, false, 1.0, true, "BindPose");
            SetupAnim(Animation.BindPose, AnimationVariation.Zombie, true, false, 1.0, true, "BindPose");

            SetupAnim(Animation.Idle1, AnimationVariation.Default, true, false, 1.0, false, "Idle1");
            SetupAnim(Animation.Idle1, AnimationVariation.Zombie, true, false, 1.0, false, "Idle1_Zombie");

            // The Default carry entry reuses "Idle1" with Bone.Count as its root. Because it
            // registers that name after the Idle1 Default entry, GetByName("Idle1") returns this
            // CarryEquipment wrapper. The weapon variants pass hand_L, clavicle_L or shoulder_L as
            // the layering root.
            SetupAnim(Animation.CarryEquipment, AnimationVariation.Default, true, false, 1.0, false, "Idle1", Bone.Count);
            SetupAnim(Animation.CarryEquipment, AnimationVariation.Pistol, true, false, 1.0, false, "Idle1_Pistol", Bone.hand_L);
            SetupAnim(Animation.CarryEquipment, AnimationVariation.Shotgun, true, false, 1.0, false, "Idle1_Shotgun", Bone.hand_L);
            SetupAnim(Animation.CarryEquipment, AnimationVariation.AssaultRifle, true, false, 1.0, false, "Idle1_AssaultRifle", Bone.hand_L);
            SetupAnim(Animation.CarryEquipment, AnimationVariation.SniperRifle, true, false, 1.0, false, "Idle1_SniperRifle", Bone.hand_L);
            SetupAnim(Animation.CarryEquipment, AnimationVariation.RPG, true, false, 1.0, false, "Idle1_RPG", Bone.clavicle_L);
            SetupAnim(Animation.CarryEquipment, AnimationVariation.MolotovCocktail, true, false, 1.0, false, "Idle1_Molotov", Bone.shoulder_L);
            SetupAnim(Animation.CarryEquipment, AnimationVariation.WateringCan, true, false, 1.0, false, "Idle1_WateringCan", Bone.shoulder_L);
            SetupAnim(Animation.CarryEquipment, AnimationVariation.Hammer, true, false, 1.0, false, "Idle1_Hammer", Bone.shoulder_L);

            // Each locomotion clip gets footstep events at 0.25 and 0.75 seconds of clip time.
            // AddAnimEvent divides these by the wrapper's Speed, so if that holds the 1.5 passed
            // here they fire at about 0.167 and 0.5 seconds.
            SetupAnim(Animation.WalkForward, AnimationVariation.Default, true, true, 1.5, false, "Walk_Forward");
            AddAnimEvent(AnimationEventType.Footstep, 0.25f);
            AddAnimEvent(AnimationEventType.Footstep, 0.75f);
            SetupAnim(Animation.WalkBackward, AnimationVariation.Default, true, true, 1.5, false, "Walk_Backward");
            AddAnimEvent(AnimationEventType.Footstep, 0.25f);
            AddAnimEvent(AnimationEventType.Footstep, 0.75f);
            SetupAnim(Animation.WalkLeft, AnimationVariation.Default, true, true, 1.5, false, "Walk_Left");
            AddAnimEvent(AnimationEventType.Footstep, 0.25f);
            AddAnimEvent(AnimationEventType.Footstep, 0.75f);
            SetupAnim(Animation.WalkRight, AnimationVariation.Default, true, true, 1.5, false, "Walk_Right");
            AddAnimEvent(AnimationEventType.Footstep, 0.25f);
            AddAnimEvent(AnimationEventType.Footstep, 0.75f);
            SetupAnim(Animation.JogForward, AnimationVariation.Default, true, true, 1.5, false, "Jog_Forward");
            AddAnimEvent(AnimationEventType.Footstep, 0.25f);
            AddAnimEvent(AnimationEventType.Footstep, 0.75f);
            SetupAnim(Animation.JogBackward, AnimationVariation.Default, true, true, 1.5, false, "Jog_Backward");
            AddAnimEvent(AnimationEventType.Footstep, 0.25f);
            AddAnimEvent(AnimationEventType.Footstep, 0.75f);
            SetupAnim(Animation.JogLeft, AnimationVariation.Default, true, true, 1.5, false, "Jog_Left");
            AddAnimEvent(AnimationEventType.Footstep, 0.25f);
            AddAnimEvent(AnimationEventType.Footstep, 0.75f);
            SetupAnim(Animation.JogRight, AnimationVariation.Default, true, true, 1.5, false, "Jog_Right");
            AddAnimEvent(AnimationEventType.Footstep, 0.25f);
            AddAnimEvent(AnimationEventType.Footstep, 0.75f);
            SetupAnim(Animation.Run, AnimationVariation.Default, true, true, 1.5, false, "Run");
            AddAnimEvent(AnimationEventType.Footstep, 0.25f);
            AddAnimEvent(AnimationEventType.Footstep, 0.75f);

            // Only the Zombie variation is set for these three animations. The two injured walks
            // run at speed 1.0, so their footstep times stay at 0.25 and 0.75 seconds.
            SetupAnim(Animation.WalkForward, AnimationVariation.Zombie, true, true, 1.5, false, "Walk_Zombie");
            AddAnimEvent(AnimationEventType.Footstep, 0.25f);
            AddAnimEvent(AnimationEventType.Footstep, 0.75f);
            SetupAnim(Animation.WalkInjured_LeftLeg, AnimationVariation.Zombie, true, true, 1.0, false, "WalkInjuredLL_Zombie");
            AddAnimEvent(AnimationEventType.Footstep, 0.25f);
            AddAnimEvent(AnimationEventType.Footstep, 0.75f);
            SetupAnim(Animation.WalkInjured_RightLeg, AnimationVariation.Zombie, true, true, 1.0, false, "WalkInjuredRL_Zombie");
            AddAnimEvent(AnimationEventType.Footstep, 0.25f);
            AddAnimEvent(AnimationEventType.Footstep, 0.75f);

            // The Move entries pass two extra names, which this overload forwards as clip1Name
            // ("Run") and clipMinus1Name (the matching walk). The main name "Jog_Forward" replaces
            // the JogForward wrapper in AnimsByName, while the table keeps both.
            SetupAnim(Animation.MoveForward, AnimationVariation.Default, true, true, 1.5, false, "Jog_Forward", "Run", "Walk_Forward");
            AddAnimEvent(AnimationEventType.Footstep, 0.25f);
            AddAnimEvent(AnimationEventType.Footstep, 0.75f);
            SetupAnim(Animation.MoveBackward, AnimationVariation.Default, true, true, 1.5, false, "Jog_Backward", "Run", "Walk_Backward");
            AddAnimEvent(AnimationEventType.Footstep, 0.25f);
            AddAnimEvent(AnimationEventType.Footstep, 0.75f);
            SetupAnim(Animation.MoveLeft, AnimationVariation.Default, true, true, 1.5, false, "Jog_Left", "Run", "Walk_Left");
            AddAnimEvent(AnimationEventType.Footstep, 0.25f);
            AddAnimEvent(AnimationEventType.Footstep, 0.75f);
            SetupAnim(Animation.MoveRight, AnimationVariation.Default, true, true, 1.5, false, "Jog_Right", "Run", "Walk_Right");
            AddAnimEvent(AnimationEventType.Footstep, 0.25f);
            AddAnimEvent(AnimationEventType.Footstep, 0.75f);

            // Firearm Aim entries pass an Up clip as clip1Name, a Down clip as clipMinus1Name, and
            // spine3 as the layering root. Melee and Molotov aiming take only the main clip.
            SetupAnim(Animation.Aim, AnimationVariation.Default, true, false, 1.0, false, "Aim_Melee", Bone.spine3);
            SetupAnim(Animation.Aim, AnimationVariation.Pistol, true, false, 1.0, false, "Aim_Pistol", "Aim_Pistol_Up", "Aim_Pistol_Down", Bone.spine3);
            SetupAnim(Animation.Aim, AnimationVariation.Shotgun, true, false, 1.0, false, "Aim_Shotgun", "Aim_Shotgun_Up", "Aim_Shotgun_Down", Bone.spine3);
            SetupAnim(Animation.Aim, AnimationVariation.AssaultRifle, true, false, 1.0, false, "Aim_AssaultRifle", "Aim_AssaultRifle_Up", "Aim_AssaultRifle_Down", Bone.spine3);
            SetupAnim(Animation.Aim, AnimationVariation.SniperRifle, true, false, 1.0, false, "Aim_SniperRifle", "Aim_SniperRifle_Up", "Aim_SniperRifle_Down", Bone.spine3);
            SetupAnim(Animation.Aim, AnimationVariation.RPG, true, false, 1.0, false, "Aim_RPG", "Aim_RPG_Up", "Aim_RPG_Down", Bone.spine3);
            SetupAnim(Animation.Aim, AnimationVariation.MolotovCocktail, true, false, 1.0, false, "Aim_Molotov", Bone.spine3);
            SetupAnim(Animation.Block, AnimationVariation.Default, true, false, 1.0, false, "Block_Melee", Bone.spine3);

            // Speed 2.0 halves event times, so the HeavyPunch given at 0.4 seconds is stored at
            // 0.2 seconds.
            SetupAnim(Animation.Attack, AnimationVariation.Default, false, false, 2.0, false, "Punch1", Bone.spine3);
            AddAnimEvent(AnimationEventType.HeavyPunch, 0.4);

            // The two light punches, given at 0.4 and 0.7 seconds, are stored at 0.2 and 0.35
            // seconds.
            SetupAnim(Animation.Attack2, AnimationVariation.Default, false, false, 2.0, false, "Punch2", Bone.spine3);
            AddAnimEvent(AnimationEventType.LightPunch1, 0.4);
            AddAnimEvent(AnimationEventType.LightPunch2, 0.7);

            // Each firearm Attack adds a Fire event at time zero, which stays zero after the
            // division by speed.
            SetupAnim(Animation.Attack, AnimationVariation.Pistol, false, false, 1.0, true, "Fire_Pistol", "Fire_Pistol_Up", "Fire_Pistol_Down", Bone.spine3);
            AddAnimEvent(AnimationEventType.Fire, 0.0f);
            SetupAnim(Animation.Attack, AnimationVariation.Shotgun, false, false, 1.0, true, "Fire_Shotgun", "Fire_Shotgun_Up", "Fire_Shotgun_Down", Bone.spine3);
            AddAnimEvent(AnimationEventType.Fire, 0.0f);
            // The assault rifle adds two BurstFire events after its Fire event, at 0.066 and 0.133
            // seconds with speed 1.0.
            SetupAnim(Animation.Attack, AnimationVariation.AssaultRifle, false, false, 1.0, true, "Fire_AssaultRifle", "Fire_AssaultRifle_Up", "Fire_AssaultRifle_Dwn", Bone.spine3);
            AddAnimEvent(AnimationEventType.Fire, 0.0f);
            AddAnimEvent(AnimationEventType.BurstFire, 0.066f);
            AddAnimEvent(AnimationEventType.BurstFire, 0.133f);
            SetupAnim(Animation.Attack, AnimationVariation.SniperRifle, false, false, 1.0, true, "Fire_SniperRifle", "Fire_SniperRifle_Up", "Fire_SniperRifle_Down", Bone.spine3);
            AddAnimEvent(AnimationEventType.Fire, 0.0f);
            SetupAnim(Animation.Attack, AnimationVariation.RPG, false, false, 1.0, true, "Fire_RPG", "Fire_RPG_Up", "Fire_RPG_Down", Bone.spine3);
            AddAnimEvent(AnimationEventType.Fire, 0.0f);
            // The throw given at 0.333 seconds is stored at about 0.167 seconds, because this
            // setup runs at speed 2.0.
            SetupAnim(Animation.Attack, AnimationVariation.MolotovCocktail, false, false, 2.0, true, "Fire_Molotov", Bone.spine3);
            AddAnimEvent(AnimationEventType.ThrowMolotovCocktail, 0.333);
            SetupAnim(Animation.Attack, AnimationVariation.WateringCan, false, false, 1.0, true, "Use_WateringCan", Bone.spine3);
            AddAnimEvent(AnimationEventType.WaterPlantsStart, 0.25);
            AddAnimEvent(AnimationEventType.WaterPlantsEnd, 1.75);
            // Hammer Attack is looped and names no layering root, so the shorter overload fills in
            // Bone.Skeleton. Its Build event sits at 2.0 seconds.
            SetupAnim(Animation.Attack, AnimationVariation.Hammer, true, false, 1.0, true, "Use_Hammer");
            AddAnimEvent(AnimationEventType.HammerSound, 0.0);
            AddAnimEvent(AnimationEventType.Build, 2.0);

            // Speed 1.0 leaves Repair's three HammerSound events at 1.0, 2.5 and 4.5 seconds.
            SetupAnim(Animation.Repair, AnimationVariation.Hammer, false, false, 1.0, true, "Repair");
            AddAnimEvent(AnimationEventType.HammerSound, 1.0);
            AddAnimEvent(AnimationEventType.HammerSound, 2.5);
            AddAnimEvent(AnimationEventType.HammerSound, 4.5);

            SetupAnim(Animation.Kick, AnimationVariation.Default, false, false, 2.0, false, "Kick");
            AddAnimEvent(AnimationEventType.Kick, 0.4);

            // Pistol reload runs at speed 2.0, so its times halve. The release at one sixth of a
            // second moves to about 0.083 seconds, insert and Reload both land at one third of a
            // second, and the slide lands at about 0.608 seconds. Events that share a time are
            // added in the order written.
            SetupAnim(Animation.Reload, AnimationVariation.Pistol, false, false, 2.0, true, "Reload_Pistol", Bone.spine3);
            AddAnimEvent(AnimationEventType.PistolRelease, 0.16666666666666666);
            AddAnimEvent(AnimationEventType.PistolInsert, 0.6666666666666666);
            AddAnimEvent(AnimationEventType.Reload, 0.6666666666666666);
            AddAnimEvent(AnimationEventType.PistolSlide, 1.2166666666666666);
            // The remaining reloads run at 1.5, so an event given at 0.6667 seconds is stored at
            // about 0.444 seconds.
            SetupAnim(Animation.Reload, AnimationVariation.Shotgun, false, false, 1.5, true, "Reload_Shotgun", Bone.spine3);
            AddAnimEvent(AnimationEventType.Reload, 0.6666666666666666);
            AddAnimEvent(AnimationEventType.ShotgunPump, 0.8333333333333334);
            SetupAnim(Animation.Reload, AnimationVariation.AssaultRifle, false, false, 1.5, true, "Reload_AssaultRifle", Bone.spine3);
            AddAnimEvent(AnimationEventType.AssaultRifleRelease, 0.16666666666666666);
            AddAnimEvent(AnimationEventType.AssaultRifleInsert, 0.6666666666666666);
            AddAnimEvent(AnimationEventType.Reload, 0.6666666666666666);
            AddAnimEvent(AnimationEventType.AssaultRifleSlide, 1.2166666666666666);
            SetupAnim(Animation.Reload, AnimationVariation.SniperRifle, false, false, 1.5, true, "Reload_SniperRifle", Bone.spine3);
            AddAnimEvent(AnimationEventType.SniperRifleRelease, 0.16666666666666666);
            AddAnimEvent(AnimationEventType.SniperRifleInsert, 0.6666666666666666);
            AddAnimEvent(AnimationEventType.Reload, 0.6666666666666666);
            AddAnimEvent(AnimationEventType.AssaultRifleSlide, 1.2166666666666666);
            SetupAnim(Animation.Reload, AnimationVariation.RPG, false, false, 1.5, true, "Reload_RPG", Bone.spine3);
            AddAnimEvent(AnimationEventType.RPGLoad, 0.6666666666666666);
            AddAnimEvent(AnimationEventType.Reload, 0.6666666666666666);
            SetupAnim(Animation.Reload, AnimationVariation.WateringCan, false, false, 1.5, true, "Refill_WateringCan", Bone.spine3);
            AddAnimEvent(AnimationEventType.FillWateringCan, 0.5);

            // Each Equip setup adds one Equip event at 0.25 seconds, which stays 0.25 at speed
            // 1.0.
            SetupAnim(Animation.Equip, AnimationVariation.Pistol, false, false, 1.0, true, "Equip_Pistol", Bone.spine3);
            AddAnimEvent(AnimationEventType.Equip, 0.25);
            SetupAnim(Animation.Equip, AnimationVariation.Shotgun, false, false, 1.0, true, "Equip_Shotgun", Bone.spine3);
            AddAnimEvent(AnimationEventType.Equip, 0.25);
            SetupAnim(Animation.Equip, AnimationVariation.AssaultRifle, false, false, 1.0, true, "Equip_AssaultRifle", Bone.spine3);
            AddAnimEvent(AnimationEventType.Equip, 0.25);
            SetupAnim(Animation.Equip, AnimationVariation.SniperRifle, false, false, 1.0, true, "Equip_SniperRifle", Bone.spine3);
            AddAnimEvent(AnimationEventType.Equip, 0.25);
            SetupAnim(Animation.Equip, AnimationVariation.RPG, false, false, 1.0, true, "Equip_RPG", Bone.spine3);
            AddAnimEvent(AnimationEventType.Equip, 0.25);
            SetupAnim(Animation.Equip, AnimationVariation.MolotovCocktail, false, false, 1.0, true, "Equip_Molotov", Bone.spine3);
            AddAnimEvent(AnimationEventType.Equip, 0.25);
            SetupAnim(Animation.Equip, AnimationVariation.WateringCan, false, false, 1.0, true, "Equip_WateringCan", Bone.spine3);
            AddAnimEvent(AnimationEventType.Equip, 0.25);
            SetupAnim(Animation.Equip, AnimationVariation.Hammer, false, false, 1.0, true, "Equip_Hammer", Bone.spine3);
            AddAnimEvent(AnimationEventType.Equip, 0.25);

            // Unequip mirrors Equip: one event at 0.25 seconds per weapon variation, all at speed
            // 1.0.
            SetupAnim(Animation.Unequip, AnimationVariation.Pistol, false, false, 1.0, true, "Unequip_Pistol", Bone.spine3);
            AddAnimEvent(AnimationEventType.Unequip, 0.25);
            SetupAnim(Animation.Unequip, AnimationVariation.Shotgun, false, false, 1.0, true, "Unequip_Shotgun", Bone.spine3);
            AddAnimEvent(AnimationEventType.Unequip, 0.25);
            SetupAnim(Animation.Unequip, AnimationVariation.AssaultRifle, false, false, 1.0, true, "Unequip_AssaultRifle", Bone.spine3);
            AddAnimEvent(AnimationEventType.Unequip, 0.25);
            SetupAnim(Animation.Unequip, AnimationVariation.SniperRifle, false, false, 1.0, true, "Unequip_SniperRifle", Bone.spine3);
            AddAnimEvent(AnimationEventType.Unequip, 0.25);
            SetupAnim(Animation.Unequip, AnimationVariation.RPG, false, false, 1.0, true, "Unequip_RPG", Bone.spine3);
            AddAnimEvent(AnimationEventType.Unequip, 0.25);
            SetupAnim(Animation.Unequip, AnimationVariation.MolotovCocktail, false, false, 1.0, true, "Unequip_Molotov", Bone.spine3);
            AddAnimEvent(AnimationEventType.Unequip, 0.25);
            SetupAnim(Animation.Unequip, AnimationVariation.WateringCan, false, false, 1.0, true, "Unequip_WateringCan", Bone.spine3);
            AddAnimEvent(AnimationEventType.Unequip, 0.25);
            SetupAnim(Animation.Unequip, AnimationVariation.Hammer, false, false, 1.0, true, "Unequip_Hammer", Bone.spine3);
            AddAnimEvent(AnimationEventType.Unequip, 0.25);

            // The struggle clips loop and carry no events. Each Free clip adds one StruggleFree
            // event, and PinnedFree's event at time zero stays zero despite its speed of 1.5.
            SetupAnim(Animation.BittenFrontStruggle, AnimationVariation.Default, true, false, 1.0, false, "FrontStruggle");
            SetupAnim(Animation.BittenFrontFree, AnimationVariation.Default, false, false, 1.0, false, "FrontFree");
            AddAnimEvent(AnimationEventType.StruggleFree, 0.1);
            SetupAnim(Animation.BittenRearStruggle, AnimationVariation.Default, true, false, 1.0, false, "RearStruggle");
            SetupAnim(Animation.BittenRearFree, AnimationVariation.Default, false, false, 1.0, false, "RearFree");
            AddAnimEvent(AnimationEventType.StruggleFree, 0.25);
            SetupAnim(Animation.BittenPinnedStruggle, AnimationVariation.Default, true, false, 1.0, false, "PinnedStruggle");
            SetupAnim(Animation.BittenPinnedFree, AnimationVariation.Default, false, false, 1.5, false, "PinnedFree");
            AddAnimEvent(AnimationEventType.StruggleFree, 0f);

            // ZombieFrustration spaces five GrrArgh events 0.5 seconds apart, from 0.25 to 2.25
            // seconds.
            SetupAnim(Animation.ZombieEatCorpse, AnimationVariation.Default, true, false, 1.0, false, "ZombieEatCorpse");
            AddAnimEvent(AnimationEventType.EatCorpse, 1.25);
            SetupAnim(Animation.ZombieFrustration, AnimationVariation.Default, false, false, 1.0, false, "ZombieFrustration");
            AddAnimEvent(AnimationEventType.GrrArgh, 0.25);
            AddAnimEvent(AnimationEventType.GrrArgh, 0.75);
            AddAnimEvent(AnimationEventType.GrrArgh, 1.25);
            AddAnimEvent(AnimationEventType.GrrArgh, 1.75);
            AddAnimEvent(AnimationEventType.GrrArgh, 2.25);

            // The values 10 through 14 are cast to AnimationVariation. A value that matches a
            // listed strain gets that strain's speeds, and any other value keeps the defaults of
            // 1.0 for bites and 2.0 for the jump. For example, BlueStrainZombie ends with a bite
            // speed of 1.5 and a jump speed of 2.0, so its Bite event at 0.5 is stored at about
            // 0.333 seconds.
            for (int i = 10; i <= 14; i++)
            {
                AnimationVariation variation = (AnimationVariation)(i);
                double startBiteSpeed = 1.0;
                double jumpSpeed = 2.0;
                switch (variation)
                {
                    case AnimationVariation.GreenStrainZombie:
                        startBiteSpeed = 1.0;
                        jumpSpeed = 1.5;
                        break;
                    case AnimationVariation.BlueStrainZombie:
                        startBiteSpeed = 1.5;
                        break;
                    case AnimationVariation.RedStrainZombie:
                        startBiteSpeed = 2.0;
                        break;
                    case AnimationVariation.WhiteStrainZombie:
                        startBiteSpeed = 2.0;
                        break;
                    case AnimationVariation.InvisibleStrainZombie:
                        startBiteSpeed = 1.0;
                        jumpSpeed = 1.5;
                        break;
                }
                // Each pass registers the same clip names again. AnimsByName therefore keeps the
                // wrappers from the last pass, where i is 14, while the table keeps one wrapper
                // per variation.
                SetupAnim(Animation.ZombieJump, variation, false, true, jumpSpeed, false, "ZombieJump");
                SetupAnim(Animation.ZombieBiteStart, variation, false, false, startBiteSpeed, false, "ZombieBiteStart");
                SetupAnim(Animation.ZombieBitePrepare, variation, false, false, startBiteSpeed, false, "ZombieBitePrepare");
                SetupAnim(Animation.ZombieBiteLoop, variation, true, false, startBiteSpeed, false, "ZombieBiteLoop");
                // These three events attach to the loop wrapper created just above, not to the
                // Start or Prepare wrappers.
                AddAnimEvent(AnimationEventType.BiteLoopStart, 0.0);
                AddAnimEvent(AnimationEventType.Bite, 0.5);
                AddAnimEvent(AnimationEventType.BiteLoopEnd, 0.9);

                SetupAnim(Animation.ZombieJumpBiteStart, variation, false, false, startBiteSpeed, false, "ZombieJumpBiteStart");
                SetupAnim(Animation.ZombieJumpBitePrepare, variation, false, false, startBiteSpeed, false, "ZombieJumpBitePrepare");
                SetupAnim(Animation.ZombieJumpBiteLoop, variation, true, false, startBiteSpeed, false, "ZombieJumpBiteLoop");
                AddAnimEvent(AnimationEventType.BiteLoopStart, 0.0);
                AddAnimEvent(AnimationEventType.Bite, 0.5);
                AddAnimEvent(AnimationEventType.BiteLoopEnd, 0.9);
            }
            // The fail and finish clips are set up under Default only, outside the loop. The flag
            // on the next line is written to LastAnim, which at that point is the fail wrapper
            // just created.
            SetupAnim(Animation.ZombieBiteFail, AnimationVariation.Default, false, true, 1.25, false, "ZombieBiteFail2");
            LastAnim.AnimationDrivenMovement = true;
            SetupAnim(Animation.ZombieBiteFinish, AnimationVariation.Default, false, false, 1.0, false, "ZombieBiteFinish");

            SetupAnim(Animation.ZombieJumpBiteFail, AnimationVariation.Default, false, true, 1.25, false, "ZombieJumpBiteFail");
            LastAnim.AnimationDrivenMovement = true;
            SetupAnim(Animation.ZombieJumpBiteFinish, AnimationVariation.Default, false, false, 1.0, false, "ZombieJumpBiteFinish");

            // Several actions share the "Take" or "TakeCorpse" clip but each gets its own wrapper.
            // Their events therefore stay separate, because events are added to each new wrapper's
            // Events and not to the name.
            SetupAnim(Animation.PlantCrops, AnimationVariation.Default, false, false, 1.0, false, "TakeCorpse");
            AddAnimEvent(AnimationEventType.PlantCrops, 0.5);
            SetupAnim(Animation.HarvestCrops, AnimationVariation.Default, false, false, 1.0, false, "Take");
            AddAnimEvent(AnimationEventType.HarvestCrops, 0.5);
            SetupAnim(Animation.Scavenge, AnimationVariation.Default, false, false, 1.0, false, "Take");
            AddAnimEvent(AnimationEventType.Take, 0.5);
            SetupAnim(Animation.ScavengeCorpse, AnimationVariation.Default, false, false, 1.0, false, "TakeCorpse");
            AddAnimEvent(AnimationEventType.Take, 0.5);
            SetupAnim(Animation.ApplyBandage, AnimationVariation.Default, false, false, 1.0, false, "Take");
            AddAnimEvent(AnimationEventType.ApplyBandage, 0.5);
            SetupAnim(Animation.ApplyBandageToSelf, AnimationVariation.Default, false, false, 1.0, false, "Bandage");
            AddAnimEvent(AnimationEventType.StartApplyBandageToSelf, 0.5);
            AddAnimEvent(AnimationEventType.FinishApplyBandageToSelf, 1.5);
            SetupAnim(Animation.AdministerInjection, AnimationVariation.Default, false, false, 1.0, false, "Take");
            AddAnimEvent(AnimationEventType.AdministerInjection, 0.5);
            // Self-injection adds Equip at 0.25 and 1.35 seconds around the injection at 1.0, all
            // at speed 1.0, so the times stay as written.
            SetupAnim(Animation.AdministerInjectionToSelf, AnimationVariation.Default, false, false, 1.0, false, "InjectSelf");
            AddAnimEvent(AnimationEventType.Equip, 0.25);
            AddAnimEvent(AnimationEventType.AdministerInjectionToSelf, 1.0);
            AddAnimEvent(AnimationEventType.Equip, 1.35);
            

            SetupAnim(Animation.Eat, AnimationVariation.Default, false, false, 1.0, false, "Eat");
            AddAnimEvent(AnimationEventType.Eat, 0.66);
            SetupAnim(Animation.Drink, AnimationVariation.Default, false, false, 1.0, false, "Drink");
            // Drink and Smoke open with Equip and close with Unequip, with their action events in
            // between.
            AddAnimEvent(AnimationEventType.Equip, 0.25);
            AddAnimEvent(AnimationEventType.StartDrink, 0.75);
            AddAnimEvent(AnimationEventType.FinishDrink, 1.0);
            AddAnimEvent(AnimationEventType.Unequip, 1.5);
            SetupAnim(Animation.Smoke, AnimationVariation.Default, false, false, 1.0, false, "Smoke");
            AddAnimEvent(AnimationEventType.Equip, 0.25);
            AddAnimEvent(AnimationEventType.Smoke, 1.33);
            AddAnimEvent(AnimationEventType.Unequip, 1.84);
            // Reading is split into a start wrapper, a looping middle wrapper and a finish
            // wrapper. Only the finish carries an event.
            SetupAnim(Animation.ReadStart, AnimationVariation.Default, false, false, 1.0, false, "ReadStart");
            SetupAnim(Animation.ReadLoop, AnimationVariation.Default, true, false, 1.0, false, "ReadLoop");
            SetupAnim(Animation.ReadFinish, AnimationVariation.Default, false, false, 1.0, false, "ReadFinish");
            AddAnimEvent(AnimationEventType.FinishReading, 0.33);
            SetupAnim(Animation.FillWaterBottle, AnimationVariation.Default, false, false, 1.0, false, "Take");
            AddAnimEvent(AnimationEventType.FillWaterBottle, 0.5);
            // HeartAttack sends ForceUnequip at time zero and Die at 2.0 seconds.
            SetupAnim(Animation.HeartAttack, AnimationVariation.Default, false, false, 1.0, false, "HeartAttack");
            AddAnimEvent(AnimationEventType.ForceUnequip, 0.0);
            AddAnimEvent(AnimationEventType.Die, 2.0);

            SetupAnim(Animation.Sleep, AnimationVariation.Default, true, false, 1.0, false, "Sleep");
            SetupAnim(Animation.InjuryPose, AnimationVariation.Default, true, false, 1.0, false, "InjuryPose");
            SetupAnim(Animation.AdjustTie, AnimationVariation.Default, true, false, 1.0, false, "AdjustTie");

            SetupAnim(Animation.Pose_Shotgun, AnimationVariation.Default, true, false, 1.0, false, "Pose_Shotgun");
            SetupAnim(Animation.Pose_Shotgun2, AnimationVariation.Default, true, false, 1.0, false, "Pose_Shotgun2");
            SetupAnim(Animation.Pose_ArmsFolded, AnimationVariation.Default, true, false, 1.0, false, "Pose_ArmsFolded");
            SetupAnim(Animation.Pose_Pistol, AnimationVariation.Default, true, false, 1.0, false, "Pose_Pistol");
            SetupAnim(Animation.Pose_AssaultRifle, AnimationVariation.Default, true, false, 1.0, false, "Pose_AssaultRifle");
            SetupAnim(Animation.Pose_SniperRifle, AnimationVariation.Default, true, false, 1.0, false, "Pose_SniperRifle");

            SetupAnim(Animation.Panic, AnimationVariation.Default, true, false, 1.0, false, "Panic");
            SetupAnim(Animation.GetUp, AnimationVariation.Default, false, false, 1.0, true, "GetUp");
            SetupAnim(Animation.GetUp, AnimationVariation.Zombie, false, false, 1.0, true, "GetUp_Zombie");
            // PlayDead reuses the "GetUp" clip with speed 0.0 and looping on. It is registered
            // after GetUp Default, so GetByName("GetUp") returns this wrapper. No events are added
            // to it.
            SetupAnim(Animation.PlayDead, AnimationVariation.Default, true, false, 0.0, true, "GetUp");
            SetupAnim(Animation.Damaged_Head, AnimationVariation.Default, false, false, 1.0, false, "Damaged_Head");
            SetupAnim(Animation.Damaged_LeftArm, AnimationVariation.Default, false, false, 1.0, false, "Damaged_LeftArm");
            SetupAnim(Animation.Damaged_LeftLeg, AnimationVariation.Default, false, false, 1.0, false, "Damaged_LeftLeg");
            SetupAnim(Animation.Damaged_RightArm, AnimationVariation.Default, false, false, 1.0, false, "Damaged_RightArm");
            SetupAnim(Animation.Damaged_RightLeg, AnimationVariation.Default, false, false, 1.0, false, "Damaged_RightLeg");
            SetupAnim(Animation.Damaged_Torso, AnimationVariation.Default, false, false, 1.0, false, "Damaged_Torso");

            SetupAnim(Animation.OpenGate, AnimationVariation.Default, false, false, 1.0, false, "Take");
            AddAnimEvent(AnimationEventType.OpenGate, 0.5);
            SetupAnim(Animation.CloseGate, AnimationVariation.Default, false, false, 1.0, false, "Take");
            AddAnimEvent(AnimationEventType.CloseGate, 0.5);
            SetupAnim(Animation.LockGate, AnimationVariation.Default, false, false, 1.0, false, "Take");
            AddAnimEvent(AnimationEventType.LockGate, 0.5);

            SetupAnim(Animation.CrouchStart, AnimationVariation.Default, false, false, 1.0, false, "Crouch_Start");
            // The crouch idle loops at half speed, between non-looped start and end wrappers.
            SetupAnim(Animation.CrouchIdle, AnimationVariation.Default, true, false, 0.5, false, "Crouch_Idle");
            SetupAnim(Animation.CrouchEnd, AnimationVariation.Default, false, false, 1.0, false, "Crouch_End");

            SetupAnim(Animation.HandsUp, AnimationVariation.Default, true, false, 1.0, false, "HandsUp");
            // BlockEars adds a ForceUnequip event at time zero.
            SetupAnim(Animation.BlockEars, AnimationVariation.Default, false, false, 1.0, false, "BlockEars");
            AddAnimEvent(AnimationEventType.ForceUnequip, 0.0);
            
            SetupAnim(Animation.HugStart, AnimationVariation.Default, false, false, 1.0, false, "HugStart");
            SetupAnim(Animation.HugLoop, AnimationVariation.Default, true, false, 1.0, false, "HugLoop");
            SetupAnim(Animation.HugFinish, AnimationVariation.Default, false, false, 1.0, false, "HugFinish");
            SetupAnim(Animation.HugShoot, AnimationVariation.Default, false, false, 1.0, false, "HugShoot");
            AddAnimEvent(AnimationEventType.Equip, 0.25);
            AddAnimEvent(AnimationEventType.Fire, 0.5);
            // Hugged is the last setup, so once the constructor returns LastAnim refers to it. A
            // later public AddAnimEvent call with no SetupAnim first would attach to Hugged.
            SetupAnim(Animation.Hugged, AnimationVariation.Default, true, false, 1.0, false, "Hugged");
        }

        /// <summary>
        /// Shortest overload: no alternate clips, with Bone.Skeleton as the layering root.
        /// </summary>
        public void SetupAnim(Animation type, AnimationVariation variation, bool looped, bool ignorePelvisXZMovement, double speed, bool blendPaused, string name)
        {
            SetupAnim(type, variation, looped, ignorePelvisXZMovement, speed, blendPaused, name, null, null, Bone.Skeleton);
        }
        /// <summary>
        /// Adds the two alternate clip names and keeps Bone.Skeleton as the root.
        /// </summary>
        public void SetupAnim(Animation type, AnimationVariation variation, bool looped, bool ignorePelvisXZMovement, double speed, bool blendPaused, string name, string clip1Name, string clipMinus1Name)
        {
            SetupAnim(type, variation, looped, ignorePelvisXZMovement, speed, blendPaused, name, clip1Name, clipMinus1Name, Bone.Skeleton);
        }
        /// <summary>
        /// Adds a layering root and passes null for both alternate clips.
        /// </summary>
        public void SetupAnim(Animation type, AnimationVariation variation, bool looped, bool ignorePelvisXZMovement, double speed, bool blendPaused, string name, Bone rootBoneForLayeredAnims)
        {
            SetupAnim(type, variation, looped, ignorePelvisXZMovement, speed, blendPaused, name, null, null, rootBoneForLayeredAnims);
        }
        /// <summary>
        /// Every overload ends here. It builds a new wrapper and writes it into the table slot for
        /// the animation and variation and under its name, replacing any earlier wrapper in either
        /// place. It also makes the wrapper LastAnim for the AddAnimEvent calls that follow. The
        /// Variations index is the variation's int value, so its valid range depends on how
        /// AnimationType sizes that array.
        /// </summary>
        public void SetupAnim(Animation type, AnimationVariation variation, bool looped, bool ignorePelvisXZMovement, double speed, bool blendPaused, string name, string clip1Name, string clipMinus1Name, Bone rootBoneForLayeredAnims)
        {
            LastAnim = new AnimationWrapper(looped, ignorePelvisXZMovement, speed, blendPaused, name, clip1Name, clipMinus1Name, rootBoneForLayeredAnims);
            AnimTypes[(int)type].Variations[(int)variation] = LastAnim;
            AnimsByName[name] = LastAnim;
        }

        /// <summary>
        /// Attaches an event to LastAnim, so it must follow the SetupAnim of the animation it
        /// belongs to; before any SetupAnim, LastAnim is null and the call throws
        /// NullReferenceException. The time is given in clip seconds and divided by the wrapper's
        /// Speed to get the stored time.
        /// </summary>
        public void AddAnimEvent(AnimationEventType eventType, double time_secs)
        {
            // Only the event types listed in the switch are marked local; every other type is
            // added with isLocal false.
            bool isLocal = false;
            switch (eventType)
            {
                case AnimationEventType.Equip:
                case AnimationEventType.Unequip:
                case AnimationEventType.Reload:
                case AnimationEventType.Fire:
                case AnimationEventType.BurstFire:
                case AnimationEventType.ThrowMolotovCocktail:
                case AnimationEventType.Eat:
                case AnimationEventType.StartDrink:
                case AnimationEventType.FinishDrink:
                case AnimationEventType.PistolRelease:
                case AnimationEventType.PistolInsert:
                case AnimationEventType.PistolSlide:
                case AnimationEventType.ShotgunPump:
                case AnimationEventType.AssaultRifleRelease:
                case AnimationEventType.AssaultRifleInsert:
                case AnimationEventType.AssaultRifleSlide:
                case AnimationEventType.RPGLoad:
                case AnimationEventType.SniperRifleRelease:
                case AnimationEventType.SniperRifleInsert:
                case AnimationEventType.HeavyPunch:
                case AnimationEventType.LightPunch1:
                case AnimationEventType.LightPunch2:
                    isLocal = true;
                    break;
            }
            // Example: a Footstep at 0.25 on a wrapper whose Speed is 1.5 is stored as
            // TimeSpan.FromSeconds(0.1667). Events are appended with Add in call order.
            LastAnim.Events.Add(new AnimationEvent(eventType, TimeSpan.FromSeconds(time_secs / LastAnim.Speed), isLocal));
            
        }

        /// <summary>
        /// Only sets the static Instance to null, whether or not it refers to this object. The
        /// model and tables stay on this object.
        /// </summary>
        public void Dispose()
        {
            Instance = null;
        }

        /// <summary>
        /// Build a transformation matrix for character decal on character base on it's bone.
        /// </summary>
        /// <param name="bone">Character bone. Character decal will be placed on body part of this bone.</param>
        /// <param name="posInBoneSpace">Position in bone space</param>
        /// <param name="scale">Decal scale in meter</param>
        /// <param name="angle">Rotation angle in radian</param>
        public Matrix BuildCharacterDecalMatrix(Bone bone, Vector3 posInBoneSpace, float scale, float angle)
        {
            // The absolute bind pose maps bone-space points into model space, so pos is the
            // decal's spot on the unposed body.
            Matrix boneTran = SkinningData.AbsoluteBindPose[(int)bone];
            Vector3 pos = Vector3.Transform(posInBoneSpace, boneTran);

            // Points on spine2 higher than 1.35 in model Z are retagged as clavicle_R when X is
            // positive, and as clavicle_L when X is zero or negative.
            if (bone == Bone.spine2 && pos.Z > 1.35f)
            {
                if (pos.X > 0.0f)
                    bone = Bone.clavicle_R;
                else
                    bone = Bone.clavicle_L;
            }

            // The center is the point the decal faces toward. For the head it is a fixed
            // model-space point. For other bones it is what MathUtil.GetClosestPointOnRayToPoint
            // returns for pos, given the bone's translation as origin and its Up vector as
            // direction.
            Vector3 centerOfBone;
            if (bone == Bone.head) // head is special
                centerOfBone = new Vector3(0.0f, -0.05f, 1.62f);
            else
                centerOfBone = MathUtil.GetClosestPointOnRayToPoint(boneTran.Translation, boneTran.Up, pos);
            // front runs from the surface spot in toward the center, so the decal faces into the
            // body. UnitY is handed to SafeNormalize as its fallback direction.
            Vector3 front = MathUtil.SafeNormalize(centerOfBone - pos, Vector3.UnitY);
            // UnitZ is the first choice of helper axis. When front lies within about 8 degrees of
            // it (|dot| of 0.99 or more), UnitX is used instead so the cross product below keeps a
            // usable length.
            Vector3 right = Vector3.UnitZ;
            if (Math.Abs(Vector3.Dot(front, right)) >= 0.99f) // prevent divide by 0 issue
                right = Vector3.UnitX;
            // Two cross products give right and up that are perpendicular to front and to each
            // other: right from front crossed with the helper axis, then up from right crossed
            // with front.
            right = Vector3.Normalize(Vector3.Cross(front, right));
            Vector3 up = Vector3.Normalize(Vector3.Cross(right, front));

            // rotate decal
            Matrix rotMatrix = Matrix.CreateFromAxisAngle(front, angle);
            // Turning right and up about front by the given angle spins the decal within its own
            // plane without changing which way it faces.
            right = Vector3.TransformNormal(right, rotMatrix);
            up = Vector3.TransformNormal(up, rotMatrix);

            // All three axes take the scale, so a scale of 0.2 gives a 0.2 by 0.2 square with a
            // depth of 0.2 along front.
            right *= scale;
            up *= scale;
            front *= scale;

            Matrix worldMatrix = Matrix.Identity;
            // Stepping back half of right and half of up puts pos at the decal's middle. With a
            // scale of 0.2 the corner sits 0.1 along each axis from pos.
            worldMatrix.Translation = pos - right * 0.5f - up * 0.5f;
            worldMatrix.Right = right;
            // XNA's Forward setter stores the negated vector in the third row, so that row ends up
            // holding minus front.
            worldMatrix.Forward = front;
            worldMatrix.Up = up;
            return worldMatrix;
        }
    }
}
