/*
 * Declares the shared enums, small data structs and delegates that the rest of the game refers to;
 * none of them hold logic. Many enums end in a Count member which, because numbering starts at
 * zero, equals the number of real members, so it can size arrays or bound loops. Where the first
 * member is -1 (Invalid, None or Dead), that sentinel is left out of the count. A few enums are
 * bit masks meant to be combined with bitwise OR. The structs are plain field bags, and copying
 * SettingsData or MappedInput shares their List references rather than duplicating the lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace ZombieApocalypse
{
    #region Enums

    /// <summary>
    /// Invalid is 0, so a zero-initialised MemoryType reads as Invalid; the members run from 0 to
    /// Betrayed at 64, which makes Count 65.
    /// </summary>
    public enum MemoryType
    {
        Invalid,
        AccidentallyHurt,
        IntentionallyHurt,
        Killed,
        KilledZombie,
        Trespassed,
        Begged,
        ThreatenedSuccessfully,
        ThreatenedUnsuccessfully,
        GaveGift,
        GaveInappropriateGift,
        SelfPitied,
        Helped,
        FailedToHelp,
        WorkedFor,
        FailedWorkFor,
        CausedDeath,
        Bandaged,
        BandagedForFree,
        Angry,
        Sneered,
        Encouraged,
        Insulted,
        Supported,
        DisagreedWith,
        Sympathised,
        Insensitive,
        Protective,
        Callous,
        Cowardly,
        NegotiatedSuccessfully,
        NegotiatedUnsuccessfully,
        Robbed,
        CausedInfection,
        FlirtedWith,
        HungOutWith,
        PositiveApprovalHistory,
        NegativeApprovalHistory,
        PositiveRespectHistory,
        NegativeRespectHistory,
        Partner,
        Sibling,
        Brave,
        SavedLife,
        SoldTo,
        BoughtFrom,
        LeadershipCausedDeath,
        LeadershipCausedThirst,
        LeadershipCausedHunger,
        LeadershipCausedSleepDeprivation,
        LeadershipCausedHighBloodSugar,
        LeadershipCausedLackOfHygiene,
        LeadershipCausedLackOfSpace,
        LeadershipBuiltWaterTower,
        LeadershipBuiltFridge,
        KickedFromCommunity,
        KilledLooter,
        LeadershipGaveGift,
        LeftCommunity,
        LeadershipDefeated,
        WonFisticuffs,
        LostFisticuffs,
        MadeParanoid,
        DeclaredWar,
        Betrayed,

        /// <summary>
        /// Count must stay last so that it keeps equal to the number of members; inserting a member
        /// anywhere above renumbers every later member.
        /// </summary>
        Count
    }

    /// <summary>
    /// Main is 0 and Pip is 1, which makes Count 2.
    /// </summary>
    public enum ViewType
    {
        Main,
        Pip,

        Count
    }
    /// <summary>
    /// None is 0 and FinalDie is 13, which makes Count 14.
    /// </summary>
    public enum Reaction
    {
        None,
        HandsUp,
        Movement,
        DirectControl,
        Attack,
        Hugged,
        Damaged,
        SpeechAnim,
        GetUp,
        Bitten,
        StruggleFree,
        DamagedRagdoll,
        Die,
        FinalDie,

        /// <summary>
        /// Count (14) is declared before the alias below, so the alias, which shares
        /// DamagedRagdoll's value 11, is not counted; Enum.GetValues still yields 11 twice, and
        /// turning 11 back into a name may give either one.
        /// </summary>
        Count,

        /// <summary>
        /// Reactions below this one may be replaced by any other once their animation has finished
        /// (a looped one, such as a hug or a bite, never finishes): a hit, a speech, getting up or
        /// struggling free ends with its clip. From the ragdoll up they hold until the code ends them.
        /// </summary>
        FirstWholeBodyReaction = DamagedRagdoll
    }

    /// <summary>
    /// Neutral is 0, so a default Mood is Neutral; Snarl is 18, which makes Count 19.
    /// </summary>
    public enum Mood
    {
        Neutral,
        Happy,
        Unhappy,
        Threatening,
        Suspicious,
        Aggressive,
        Resentful,
        Angry,
        Wistful,
        Moved,
        Sad,
        Hurt,
        Surprised,
        Scared,
        Delighted,
        Dismayed,
        Shocked,
        Exhausted,
        Snarl,

        Count
    }

    /// <summary>
    /// None is 0 in both squad enums, so a default value means no action or no behaviour.
    /// </summary>
    public enum SquadAction
    {
        None,
        AttackThreat,
        Pillage
    }

    public enum SquadBehaviour
    {
        None,
        Defend,
        Hunt
    }

    /// <summary>
    /// Backed by uint. Sand1 is 0 and Debris is 26, so Count is 27; the Road2 corner pieces come in
    /// blocks of four: inside 14–17, outside 18–21, mid 22–25.
    /// </summary>
    public enum TerrainTex : uint
    {
        Sand1 = 0,
        Rock1,
        Rock2,
        Sand2,
        Sand3,
        Rock3,
        Road1,
        Road2,
        Road2left,
        Road2right,
        Road2mid,
        Road2verttop,
        Road2vertbottom,
        Road2vertmid,
        Road2insidecornertopleft,
        Road2insidecornertopright,
        Road2insidecornerbottomleft,
        Road2insidecornerbottomright,
        Road2outsidecornertopleft,
        Road2outsidecornertopright,
        Road2outsidecornerbottomleft,
        Road2outsidecornerbottomright,
        Road2midcornertopleft,
        Road2midcornertopright,
        Road2midcornerbottomleft,
        Road2midcornerbottomright,
        Debris,

        Count
    }

    /// <summary>
    /// A byte-sized bit set in which the seven flags use 0x1 through 0x40, leaving only 0x80 free;
    /// test a flag with (flags &amp; TileFlags.Impassable) != 0.
    /// </summary>
    [Flags]
    public enum TileFlags : byte
    {
        TriFlipped = 0x1,
        Impassable = 0x2,
        Grass = 0x4,
        BuiltOn = 0x8,
        Spawnable = 0x10,
        Enclosed = 0x20,
        HasEncloseAreaObject = 0x40
    }

    /// <summary>
    /// A coarser four-way grouping that is a separate type from TerrainTex; no mapping between the
    /// two is declared here.
    /// </summary>
    public enum TerrainType
    {
        Sand,
        Rock,
        Road,
        Debris
    }

    /// <summary>
    /// A bit mask without [Flags], using bits 0–12. TerrainOnly is 0, so it sets no bits and adding
    /// it to a mask changes nothing. AllTileObjects sets all 32 bits, which includes option bits
    /// such as IgnoreFriendlyCharacters and IsProjectile.
    /// </summary>
    public enum RayCastFlags : uint
    {
        CharacterBoundingBoxes = 1 << 0,
        CharacterMeshes = 1 << 1,
        BuildingBoundingBoxes = 1 << 2,
        BuildingMeshes = 1 << 3,
        FenceBoundingBoxes = 1 << 4,
        FenceMeshes = 1 << 5,
        FencesUnderConstruction = 1 << 6,
        SpawnPoints = 1 << 7,
        TriggerZones = 1 << 8,
        IncludeCharactersInBuildings = 1 << 9,
        IgnoreFriendlyCharacters = 1 << 10,
        IncludeFenceWire = 1 << 11,
        IsProjectile = 1 << 12,
        TerrainOnly = 0,
        AllTileObjects = 0xFFFFFFFF
    }

    /// <summary>
    /// The values start at bit 2 (4 and 8), so bits 0 and 1 are free here; no member is 0, so
    /// default(TargetFlags) has no name.
    /// </summary>
    public enum TargetFlags
    {
        Lost = 1 << 2,
        Inaccessible = 1 << 3
    }

    /// <summary>
    /// None is 0, so a default ThreadAction asks for nothing.
    /// </summary>
    public enum ThreadAction
    {
        None,
        PerformTask,
        Quit
    }

    public enum ListenerType
    {
        Main,
        Pip,
        Count
    }

    public enum StructureDamageType
    {
        Impact,
        Fire
    }

    /// <summary>
    /// Upright is 0, so it is the default angle; Count is 3.
    /// </summary>
    public enum VehicleAngle
    {
        Upright,
        OnSide,
        Overturned,
        Count
    }

    /// <summary>
    /// AutoDetect comes after the three real locations and has no Count member.
    /// </summary>
    public enum TargettableBodyLocation
    {
        Torso,
        Head,
        Legs,
        AutoDetect
    }

    /// <summary>
    /// The values rise from Low 0 to High 2, so a numeric comparison orders them by priority; Count
    /// is 3.
    /// </summary>
    public enum SpecialEffectPriority
    {
        Low,
        Normal,
        High,
        Count
    }

    /// <summary>
    /// Paused is 0, so a default PlaySpeed is paused; FastForwardx4 is 3, which makes Count 4.
    /// </summary>
    public enum PlaySpeed
    {
        Paused,
        Normal,
        FastForwardx2,
        FastForwardx4,
        Count
    }

    /// <summary>
    /// None is -1, so Left is 0 and default(MouseButtons) is Left rather than None; MoveRight is
    /// 12, which makes Count 13.
    /// </summary>
    public enum MouseButtons
    {
        None = -1,
        Left,
        Right,
        Middle,
        Extra1,
        Extra2,
        Wheel,
        Move,
        WheelUp,
        WheelDown,
        MoveUp,
        MoveDown,
        MoveLeft,
        MoveRight,
        Count
    }

    /// <summary>
    /// Default is 0, so an unset Language field reads as Default rather than English.
    /// </summary>
    public enum Language
    {
        Default,
        English,
        Hungarian,
        Spanish,
        Polish,
        Russian
    }

    public enum SortBy
    {
        Time,
        Weight,
        WeightTotal,
        Value,
        ValueTotal,
        Type,
        Count
    }

    public enum SortOrder
    {
        Ascending,
        Descending,
        Count
    }

    /// <summary>
    /// Dead is -1, so Count (3) covers only Idle, InCombat and Visible.
    /// </summary>
    public enum ThinkPriority
    {
        Dead = -1,
        Idle,
        InCombat,
        Visible,
        Count
    }

    public enum RecentActivityType
    {
        None,
        Conversation,
        Doorbell,
        Combat,
        SpeakToSelf,
        TalkTo
    }

    /// <summary>
    /// Invalid is -1, so a zero-initialised ResourceType is Cement; Fridge is 6, which makes Count
    /// 7.
    /// </summary>
    public enum ResourceType
    {
        Invalid = -1,
        Cement,
        ChickenWire,
        CorrugatedIron,
        Wood,
        SolarPanel,
        Battery,
        Fridge,
        Count
    }

    /// <summary>
    /// None is -1, so MainAction is 0 and DebugStep is 93.
    /// </summary>
    public enum InputFunction
    {
        None = -1,
        MainAction,
        AlternateAction,
        Kick,
        Reload,
        CommandMode,
        Fire,
        Aim,
        ControlPrevious,
        ControlNext,
        ControlFollowersPrevious,
        ControlFollowersNext,
        EquipPrevious,
        EquipNext,
        SpeechPrevious,
        SpeechNext,
        RotateBuildingAntiClockwise,
        RotateBuildingClockwise,
        MoveForward,
        MoveBackward,
        MoveLeft,
        MoveRight,
        RotateCameraLeft,
        RotateCameraRight,
        TargetLeft,
        TargetRight,
        TargetHead,
        TargetLegs,
        Sprint,
        ControlPipCharacter,
        Weapon_Fists,
        Weapon_Pistol,
        Weapon_Shotgun,
        Weapon_AssaultRifle,
        Weapon_SniperRifle,
        Weapon_RPG,
        Weapon_MolotovCocktail,
        Weapon_Toolbox,
        Weapon_WateringCan,
        Weapon_Corn,
        Weapon_BrainScanner,
        CommandMode_MoveFast,
        CommandMode_Map,
        CommandMode_MainAction,
        CommandMode_AlternateAction,
        CommandMode_RotateCameraLeft,
        CommandMode_RotateCameraRight,
        CommandMode_IncreasePlaySpeed,
        CommandMode_DecreasePlaySpeed,
        Menu_MainAction,
        Menu_AlternateAction,
        Menu_Info,
        Menu_Back,
        Menu_Up,
        Menu_Down,
        Menu_Left,
        Menu_Right,
        Menu_Increment,
        Menu_IncrementFaster,
        Menu_IncrementFastest,
        Menu_Decrement,
        Menu_DecrementFaster,
        Menu_DecrementFastest,
        Menu_Click,
        Menu_ScrollUp,
        Menu_ScrollDown,
        Menu_IncrementSortBy,
        Menu_DecrementSortBy,
        Menu_SortAscending,
        Menu_SortDescending,
        Menu_CraftOption1,
        Menu_CraftOption2,
        TitleMenu,
        Inventory,
        Community,
        Quests,
        Map,
        CheatMenu,
        QuickSave,
        QuickLoad,
        MapZoom_In,
        MapZoom_Out,
        TabLeft,
        TabRight,
        DebugMenu,
        DebugMenuUp,
        DebugMenuDown,
        DebugMenuLeft,
        DebugMenuRight,
        DebugMenuDecrement,
        DebugMenuIncrement,
        DebugMenuClick,
        DebugMenuRightClick,
        DebugPause,
        DebugStep,

        /// <summary>
        /// Move through Menu_SortOrder take the values 94 to 104, after all the single-key
        /// functions, so Count is 105 and includes them.
        /// </summary>
        Move,
        RotateCamera,
        Target,
        Control,
        ControlFollowers,
        Equip,
        Speech,
        Menu_Scroll,
        MapZoom,
        Menu_SortBy,
        Menu_SortOrder,

        Count
    }

    /// <summary>
    /// None is 0, so a default SessionState is None.
    /// </summary>
    public enum SessionState
    {
        None,
        Loaded,
        Started,
        Finished,
        Unloaded
    }

    /// <summary>
    /// Pelvis is 0 and HandRightInner is 25, so NumLimbs is 26 and serves as this enum's count.
    /// </summary>
    public enum LimbId
    {
        Invalid = -1,
        Pelvis,
        Torso,
        TorsoLeft,
        TorsoRight,
        Collar,
        Head,
        CalfLeft,
        CalfRight,
        KneeLeft,
        KneeRight,
        KneeLeftInner,
        KneeRightInner,
        ShoulderLeft,
        ShoulderRight,
        ElbowLeft,
        ElbowRight,
        ElbowLeftInner,
        ElbowRightInner,
        FootLeft,
        FootRight,
        FootLeftInner,
        FootRightInner,
        HandLeft,
        HandRight,
        HandLeftInner,
        HandRightInner,

        NumLimbs
    }

    /// <summary>
    /// The status of a move-to function.
    /// </summary>
    public enum MoveToResult
    {
        /// <summary>
        /// Working is 0, so a default MoveToResult reads as still in progress.
        /// </summary>
        Working,
        Success,
        Fail
    }

    /// <summary>
    /// Caucasian is 0 and African is 7, which makes Count 8.
    /// </summary>
    public enum SkinToneType
    {
        Caucasian,
        Caucasian_Freckles,
        Caucasian_Tanned,
        Caucasian_Pale,
        Chinese,
        Hispanic,
        Indian,
        African,
        Count
    }

    public enum InteractionType
    {
        ApplyBandage,
        GiveGreenAntigen,
        GiveBlueAntigen,
        GiveRedAntigen,
        GiveAllGold,
        GiveAllSupplies,
        Hug,
        HugShoot
    }

    public enum MovementType
    {
        None,
        Walk,
        Jog,
        Run,
        JogAndAim
    }

    public enum SFXTex
    {
        MuzzleFlash,
        Bullet,
        Smoke,
        Blood,
        Splosion,
        Flame,

        Count
    }

    /// <summary>
    /// None is 0 and counted, so Count is 7.
    /// </summary>
    public enum Role
    {
        None,
        Farmer,
        Gatherer,
        Guard,
        Builder,
        Repairing,
        Capturing,
        Count
    }

    /// <summary>
    /// Invalid is -1, so Count (5) covers Strength through Medicine.
    /// </summary>
    public enum SkillType
    {
        Invalid = -1,
        Strength,
        Firearms,
        Construction,
        Farming,
        Medicine,
        Count
    }

    /// <summary>
    /// The values rise from None 0 to Leader 3 in listed order, so a numeric comparison orders the
    /// ranks; Count is 4.
    /// </summary>
    public enum Rank
    {
        None,
        OuterCircle,
        InnerCircle,
        Leader,
        Count
    }

    #endregion // Enums

    #region Structs

    /// <summary>
    /// Holds a height range: a lower bound in MinHeight and an upper bound in MaxHeight.
    /// </summary>
    public struct QuadTreeNode
    {
        public float MinHeight;
        public float MaxHeight;
    }

    /// <summary>
    /// A terrain point that pairs a TerrainTex with a height and a surface normal.
    /// </summary>
    public struct TerrainVertex
    {
        public TerrainTex Tex;
        public float Height;
        public Vector3 Normal;
    }

    /// <summary>
    /// Because this is a struct, default(SettingsData) leaves OverriddenControls null, and copying
    /// one shares the same list between both copies.
    /// </summary>
    public struct SettingsData
    {
        public int Version;

        public float ScreenSize;
        public int SoundFXVolume;
        public int MenuSoundVolume;
        public int MusicVolume;
        public Language Language;
        public bool FullScreen;
        public bool Is60Fps;
        public float MouseSensitivity;
        public int DisplaySizeX;
        public int DisplaySizeY;
        public bool DefaultWASD;
        /// <summary>
        /// Each entry pairs one InputFunction with a replacement key or mouse button.
        /// </summary>
        public List<OverriddenInput> OverriddenControls;
    }

    /// <summary>
    /// Timestamp is a DateTime, while GameTimeTicks is a separate tick count; a default value has
    /// Cheated false.
    /// </summary>
    public struct SaveGameData
    {
        public DateTime Timestamp;
        public long GameTimeTicks;
        public int CommunitySize;
        public int ActiveQuests;
        public int CompletedQuests;
        public int FailedQuests;
        public int CurrentQuestHash;
        public bool Cheated;
    }

    /// <summary>
    /// Each bound has its own strength and its own use count for the current frame.
    /// </summary>
    public struct RagdollConstraintStrength
    {
        public float LowerBoundStrength;
        public float UpperBoundStrength;
        public int LowerBoundUseCountThisFrame;
        public int UpperBoundUseCountThisFrame;
    }

    /// <summary>
    /// A function can map to several pad buttons but only one key and one mouse button; since
    /// MouseButton defaults to Left (0), an unset field does not mean None.
    /// </summary>
    public struct MappedInput
    {
        public List<Buttons> PadButtons;
        public Keys Key;
        public MouseButtons MouseButton;
        public bool DefaultOverridden;
    }

    public struct OverriddenInput
    {
        public InputFunction InputFunction;
        public Keys Key;
        public MouseButtons MouseButton;
    }

    /// <summary>
    /// An internal slot that pairs a render target with the frame it was last used and an object
    /// id.
    /// </summary>
    internal struct TexturePoolSlot
    {
        public RenderTarget2D RenderTarget;
        public int LastUsedFrame;
        public int ObjectId;
    }

    #endregion // Structs

    #region Delegates

    /// <summary>
    /// All three delegates take no arguments; only MenuItemCursorMoved returns a value, a bool.
    /// </summary>
    public delegate void TaskFunc();
    public delegate void MenuItemSelected();
    public delegate bool MenuItemCursorMoved();

    #endregion // Delegates
}
