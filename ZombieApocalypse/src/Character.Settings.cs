/*
 * Holds the static tuning values, lookup keys and shared scratch data of the Character class, plus
 * one instance method that rolls a random personality. Keys for unique characters, names and
 * script variables are ints made by passing the matching string to StringUtil.JenkinsHash when the
 * type is first initialized. Many durations are multiples of Sun.DayLengthSecs, so changing the
 * day length rescales hunger, thirst, sleep, blood sugar and blood recovery together. Static
 * initializers in one file run top to bottom, which matters where one field is computed from
 * another. The static lists, arrays and cameras are shared by every Character instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CoreLib;

namespace ZombieApocalypse
{
    public partial class Character : BasicModelObject
    {
        #region Unique Characters

        #region Trigger Script Activation
        /// <summary>
        /// Each id is StringUtil.JenkinsHash of the identical string and is computed once at type
        /// initialization. Code that matches one of these characters compares ints, and hashing the
        /// same text elsewhere gives the same value.
        /// </summary>
        public static int UNIQUEID_JoeWheeler = StringUtil.JenkinsHash("UNIQUEID_JoeWheeler");
        public static int UNIQUEID_AliceIvers = StringUtil.JenkinsHash("UNIQUEID_AliceIvers");
        public static int UNIQUEID_IkeIvers = StringUtil.JenkinsHash("UNIQUEID_IkeIvers");
        public static int UNIQUEID_IshamSeely = StringUtil.JenkinsHash("UNIQUEID_IshamSeely");
        public static int UNIQUEID_CorneliusChacon = StringUtil.JenkinsHash("UNIQUEID_CorneliusChacon");
        public static int UNIQUEID_MikeDoolin = StringUtil.JenkinsHash("UNIQUEID_MikeDoolin");
        public static int UNIQUEID_FelipeEspinosa = StringUtil.JenkinsHash("UNIQUEID_FelipeEspinosa");
        public static int UNIQUEID_ClaraAllison = StringUtil.JenkinsHash("UNIQUEID_ClaraAllison");
        public static int UNIQUEID_LouMarchbanks = StringUtil.JenkinsHash("UNIQUEID_LouMarchbanks");
        public static int UNIQUEID_AnnieDillinger = StringUtil.JenkinsHash("UNIQUEID_AnnieDillinger");
        public static int UNIQUEID_KitWakeman = StringUtil.JenkinsHash("UNIQUEID_KitWakeman");
        public static int UNIQUEID_BridgetCassidy = StringUtil.JenkinsHash("UNIQUEID_BridgetCassidy");
        public static int UNIQUEID_CassieShort = StringUtil.JenkinsHash("UNIQUEID_CassieShort");
        public static int UNIQUEID_JimGallager = StringUtil.JenkinsHash("UNIQUEID_JimGallager");
        public static int UNIQUEID_BatJacobs = StringUtil.JenkinsHash("UNIQUEID_BatJacobs");
        public static int UNIQUEID_ConnieReed = StringUtil.JenkinsHash("UNIQUEID_ConnieReed");
        public static int UNIQUEID_TomCatt = StringUtil.JenkinsHash("UNIQUEID_TomCatt");
        public static int UNIQUEID_KateBarlow = StringUtil.JenkinsHash("UNIQUEID_KateBarlow");
        public static int UNIQUEID_JosephineJackson = StringUtil.JenkinsHash("UNIQUEID_JosephineJackson");
        public static int UNIQUEID_JohnnyCasey = StringUtil.JenkinsHash("UNIQUEID_JohnnyCasey");
        public static int UNIQUEID_SamDeetz = StringUtil.JenkinsHash("UNIQUEID_SamDeetz");
        public static int UNIQUEID_EdHutchinson = StringUtil.JenkinsHash("UNIQUEID_EdHutchinson");
        public static int UNIQUEID_EmArcine = StringUtil.JenkinsHash("UNIQUEID_EmArcine");
        public static int UNIQUEID_ElfegoArcine = StringUtil.JenkinsHash("UNIQUEID_ElfegoArcine");
        public static int UNIQUEID_NedJackson = StringUtil.JenkinsHash("UNIQUEID_NedJackson");
        public static int UNIQUEID_SethCermeno = StringUtil.JenkinsHash("UNIQUEID_SethCermeno");
        public static int UNIQUEID_RobertFink = StringUtil.JenkinsHash("UNIQUEID_RobertFink");
        public static int UNIQUEID_VincenteAlvarez = StringUtil.JenkinsHash("UNIQUEID_VincenteAlvarez");
        public static int UNIQUEID_CharlieCashman = StringUtil.JenkinsHash("UNIQUEID_CharlieCashman");
        public static int UNIQUEID_JuanitaBaca = StringUtil.JenkinsHash("UNIQUEID_JuanitaBaca");
        public static int UNIQUEID_WillardWilliams = StringUtil.JenkinsHash("UNIQUEID_WillardWilliams");
        public static int UNIQUEID_FirstZombie = StringUtil.JenkinsHash("UNIQUEID_FirstZombie");
        public static int UNIQUEID_SecondZombie = StringUtil.JenkinsHash("UNIQUEID_SecondZombie");
        public static int UNIQUEID_CharleyParkhurst = StringUtil.JenkinsHash("UNIQUEID_CharleyParkhurst");
        public static int UNIQUEID_AlMartin = StringUtil.JenkinsHash("UNIQUEID_AlMartin");
        public static int UNIQUEID_RachaelScull = StringUtil.JenkinsHash("UNIQUEID_RachaelScull");
        public static int UNIQUEID_AmeliaMurphy = StringUtil.JenkinsHash("UNIQUEID_AmeliaMurphy");
        public static int UNIQUEID_BudAnderson = StringUtil.JenkinsHash("UNIQUEID_BudAnderson");
        #endregion Trigger Script Activation

        // Generation of icons
        static List<Character> NeedIconGenerated = new List<Character>();
        /// <summary>
        /// Both icon lists are static, so one pair of lists serves every Character, and membership
        /// in one list is independent of the other.
        /// </summary>
        static List<Character> NeedFullIconGenerated = new List<Character>();

        #region Name Components
        /// <summary>
        /// Name and strain label keys, hashed like the ids above. These are private, while the
        /// Hiram and Parker keys below are public.
        /// </summary>
        static int NAME_Stranger = StringUtil.JenkinsHash("NAME_Stranger");
        static int NAME_Zombie = StringUtil.JenkinsHash("NAME_Zombie");
        static int NAME_Looter = StringUtil.JenkinsHash("NAME_Looter");
        static int HUD_GreenStrain = StringUtil.JenkinsHash("HUD_GreenStrain");
        static int HUD_BlueStrain = StringUtil.JenkinsHash("HUD_BlueStrain");
        static int HUD_RedStrain = StringUtil.JenkinsHash("HUD_RedStrain");
        static int HUD_WhiteStrain = StringUtil.JenkinsHash("HUD_WhiteStrain");
        /// <summary>
        /// FIRSTNAME_Hiram and SURNAME_Parker also appear as plain strings in MaleNames and
        /// Surnames; here they are stored as ready-made hashes.
        /// </summary>
        public static int FIRSTNAME_Hiram = StringUtil.JenkinsHash("FIRSTNAME_Hiram");
        public static int SURNAME_Parker = StringUtil.JenkinsHash("SURNAME_Parker");
        #endregion Name Components

        #region Opening Cutscene
        /// <summary>
        /// Hashed the same way as the other UNIQUEID_ fields, so it shares their id space and has
        /// to differ from each of them for lookups by id to stay unambiguous.
        /// </summary>
        public static int UNIQUEID_HiramParker = StringUtil.JenkinsHash("UNIQUEID_HiramParker");
        #endregion Opening Cutscene
        #endregion Unique Characters

        #region Appearance
        #region Colour
        /// <summary>
        /// Six entries, with gray at both index 0 and index 5. Reading any index outside 0 to 5
        /// throws IndexOutOfRangeException. The array is public and its elements are writable, so
        /// changing one changes the colour for every reader.
        /// </summary>
        public static Color[] InfectionCol = { Color.Gray, new Color(184, 230, 26), new Color(0, 255, 255), new Color(255, 0, 128), Color.White, Color.Gray }; // gray, green, cyan, pink, white, gray
        #endregion Colour
        #endregion Appearance

        #region Skills
        /// <summary>
        /// One static list for the whole class, not one per character; whatever is added stays
        /// until it is removed.
        /// </summary>
        public static List<SkillEffect> _skillEffects = new List<SkillEffect>();
        #endregion Skills

        #region Script Variables
        /// <summary>
        /// Script variable and event bucket keys, hashed like the ids above so they compare equal
        /// to ints produced from the same strings.
        /// </summary>
        static int VAR_LearnedAboutVaccine = StringUtil.JenkinsHash("VAR_LearnedAboutVaccine");
        static int EVENTBUCKET_GameOver = StringUtil.JenkinsHash("EVENTBUCKET_GameOver");
        #endregion Script Variables

        #region Personality
        /// <summary>
        /// Rebuilds the instance's Personality flags using MathUtil.Rand. Each of the seven paired
        /// rolls calls Next(4), which returns 0 to 3: 0 picks the first trait, 1 the second, and 2
        /// or 3 pick neither, giving chances of 25%, 25% and 50%. This method therefore never sets
        /// both traits of one pair.
        /// </summary>
        public void SetRandomPersonality()
        {
            // Cleared first because the paired rolls only ever pass true; without this reset, pair
            // traits set before the call would stay on alongside the new ones.
            Personality = 0;
            // Compassionate or detatched, or neither.
            switch (MathUtil.Rand.Next(4))
            {
            // Example: a roll of 3 matches neither case, so this pair is left unset.
            case 0:
                SetPersonality(PersonalityType.Compassionate, true);
                break;
            case 1:
                SetPersonality(PersonalityType.Detatched, true);
                break;
            }

            // Idealistic or cynical, or neither.
            switch (MathUtil.Rand.Next(4))
            {
            case 0:
                SetPersonality(PersonalityType.Idealistic, true);
                break;
            case 1:
                SetPersonality(PersonalityType.Cynical, true);
                break;
            }

            // Intelligent or thick, or neither.
            switch (MathUtil.Rand.Next(4))
            {
            case 0:
                SetPersonality(PersonalityType.Intelligent, true);
                break;
            case 1:
                SetPersonality(PersonalityType.Thick, true);
                break;
            }

            // Friendly or withdrawn, or neither.
            switch (MathUtil.Rand.Next(4))
            {
            case 0:
                SetPersonality(PersonalityType.Friendly, true);
                break;
            case 1:
                SetPersonality(PersonalityType.Withdrawn, true);
                break;
            }

            // Loyal or fickle, or neither.
            switch (MathUtil.Rand.Next(4))
            {
            case 0:
                SetPersonality(PersonalityType.Loyal, true);
                break;
            case 1:
                SetPersonality(PersonalityType.Fickle, true);
                break;
            }

            // Bully or dominant, or neither.
            switch (MathUtil.Rand.Next(4))
            {
            // Bully and Dominant are handled as a pair like the others, so this roll never gives a
            // character both.
            case 0:
                SetPersonality(PersonalityType.Bully, true);
                break;
            case 1:
                SetPersonality(PersonalityType.Dominant, true);
                break;
            }

            // Submissive or bold, or neither.
            switch (MathUtil.Rand.Next(4))
            {
            case 0:
                SetPersonality(PersonalityType.Submissive, true);
                break;
            case 1:
                SetPersonality(PersonalityType.Bold, true);
                break;
            }

            // The traits from here on are rolled independently, each with its own chance, so any
            // mix of them can occur. Three of these rolls use the instance's MinBlinkTime as their
            // chance, and chocoholic below does the same.
            SetPersonality(PersonalityType.Nervous, MathUtil.RandomChoice(MinBlinkTime));
            SetPersonality(PersonalityType.Sociopathic, MathUtil.RandomChoice(MinBlinkTime));
            SetPersonality(PersonalityType.Enthusiastic, MathUtil.RandomChoice(MinBlinkTime));
            // Fixed chances: 0.125 is one in eight and 0.0625 is one in sixteen. Each roll is
            // separate, so a character can receive several of these traits or none.
            SetPersonality(PersonalityType.Pretentious, MathUtil.RandomChoice(0.125f));
            SetPersonality(PersonalityType.Weird, MathUtil.RandomChoice(0.125f));
            SetPersonality(PersonalityType.Gay, MathUtil.RandomChoice(0.125f));
            SetPersonality(PersonalityType.Religious, MathUtil.RandomChoice(0.0625f));
            SetPersonality(PersonalityType.Nerd, MathUtil.RandomChoice(0.0625f));
            SetPersonality(PersonalityType.Joker, MathUtil.RandomChoice(0.0625f));
            SetPersonality(PersonalityType.Smoker, MathUtil.RandomChoice(0.0625f));
            // The gender test picks the chance: for males it is the instance's Radius, for
            // everyone else a fixed 0.15.
            SetPersonality(PersonalityType.Alcoholic, MathUtil.RandomChoice(Appearance.Gender == GenderType.Male ? Radius : 0.15f));
            SetPersonality(PersonalityType.Chocoholic, MathUtil.RandomChoice(MinBlinkTime));
            // This is the reverse of the alcoholic roll: males use 0.15 and everyone else uses
            // Radius.
            SetPersonality(PersonalityType.SexAddict, MathUtil.RandomChoice(Appearance.Gender == GenderType.Male ? 0.15f : Radius));
            // Rolled on its own, with no link to the Gay roll above, even though both use 0.125.
            SetPersonality(PersonalityType.Homophobic, MathUtil.RandomChoice(0.125f));
        }
        #endregion Personality

        #region Lots of settings and stuff
        /// <summary>
        /// Private and not readonly, so only code inside Character can change these two vest
        /// values.
        /// </summary>
        static float DamageToVestFactor = 1f;
        static float DamageAbsorbtionByVest = 0f;

        #region Character Impact Environment Collisions (Explosions, Melee, Burned, Shotgun, Bullet)
        // Hitboxes
        public static float ExplosionHitRadius = 1f;
        /// <summary>
        /// Explosions use the largest radius at 1, shotguns 0.5, and melee, burning and bullets all
        /// share 0.25.
        /// </summary>
        public static float BurnedHitRadius = 0.25f;
        public static float MeleeHitRadius = 0.25f;
        public static float ShotgunHitRadius = 0.5f;
        public static float BulletHitRadius = 0.25f;

        // Physics
        public static float MeleeHitForce = 300f;
        /// <summary>
        /// Melee and burning push with the same 300. Explosion force has its own minimum and
        /// maximum, so ExplosionMinHitForce needs to stay below ExplosionMaxHitForce for that range
        /// to make sense.
        /// </summary>
        public static float BurnedHitForce = 300f;
        public static float ExplosionMaxHitForce = 2000f;
        public static float ExplosionMinHitForce = 1000f;
        #endregion Character Impact Environment Collisions

        #region Fitness & Vitality
        #region Blood
        public static float CriticalBloodLossLevel = 0.9f;
        #endregion Blood

        #region Fatigue
        public static float ExhaustedFatigueLevel = 0.9f;
        #endregion Fatigue

        #region Speed by Fitness
        /// <summary>
        /// Speeds rise in order: ZombieWalkInjuredSpeed 0.75, ZombieWalkSpeed 1, WalkSpeed 1.5,
        /// JogSpeed 3, OutOfBreathRunSpeed 4, RunSpeed 6. Keeping that order keeps each gait slower
        /// than the next.
        /// </summary>
        public static float WalkSpeed = 1.5f;
        public static float ZombieWalkSpeed = 1f;
        public static float ZombieWalkInjuredSpeed = 0.75f;
        public static float JogSpeed = 3f;
        public static float OutOfBreathRunSpeed = 4f;
        public static float RunSpeed = 6f;

        /// <summary>
        /// Pi * 4 radians per second is 720 degrees per second.
        /// </summary>
        public static float RotSpeed = MathHelper.Pi * 4f; // half a second for a full rotation

        /// <summary>
        /// Sized so that carrying one extra pound for 30 in-game days adds exactly
        /// Skillset.ProgressionToLevel[1] of progression. Example: carrying ten extra pounds
        /// reaches the same amount in 3 days. Evaluating it during Character's type initialization
        /// reads the Skillset and Sun statics, so those classes are initialized first.
        /// </summary>
        public static float FitnessProgressionRateForEachExtraPoundCarriedPerSecond = Skillset.ProgressionToLevel[1] / (Sun.DayLengthSecs * 30);
        #endregion Speed by Fitness

        #region Recovery/Consumption/Damage Rates
        public static float FatigueRecoverRate = 0.05f;
        public static float RunningFatigueRate = 0.05f;
        public static float BloodLossRate = 0.002f;
        /// <summary>
        /// A full 1.0 of blood loss takes Sun.DayLengthSecs * 2.5 seconds, two and a half in-game
        /// days, to recover at this rate.
        /// </summary>
        public static float BloodLossRecoverRate = 1.0f / (Sun.DayLengthSecs * 2.5f);
        /// <summary>
        /// Zombies burn at 0.2, twice the 0.1 used for everyone else.
        /// </summary>
        public static float BurningDamageRate = 0.1f;
        public static float ZombieBurningDamageRate = 0.2f;
        #endregion Recovery/Consumption/Damage Rates
        #endregion Fitness & Vitality

        #region Blood Sugar, Sleep, & Hunger
        #region Hungry

        /// <summary>
        /// Thresholds in seconds as multiples of Sun.DayLengthSecs: hungry after 1 day, critical
        /// after 3, death after 7. Each stage has to stay below the next for the stages to occur in
        /// that order.
        /// </summary>
        public static float HungryTime = Sun.DayLengthSecs * 1f;
        public static float HungerCriticalTime = Sun.DayLengthSecs * 3f;
        public static float HungerDieTime = Sun.DayLengthSecs * 7f;
        #endregion Hungry

        #region Thirsty

        /// <summary>
        /// Thirst stages are shorter than hunger stages: 0.5, 1 and 2 days.
        /// </summary>
        public static float ThirstyTime = Sun.DayLengthSecs * 0.5f;
        public static float ThirstCriticalTime = Sun.DayLengthSecs * 1f;
        public static float ThirstDieTime = Sun.DayLengthSecs * 2f;
        #endregion Thirsty

        #region Sleepy

        /// <summary>
        /// Sleep deprivation stages fall at 0.75, 2 and 7 days.
        /// </summary>
        public static float SleepyTime = Sun.DayLengthSecs * 0.75f;
        public static float SleepDeprivationCriticalTime = Sun.DayLengthSecs * 2f;
        public static float SleepDeprivationDieTime = Sun.DayLengthSecs * 7f;
        public static float SleepRecoverRate = 3f; // How many times faster than awake you are at recovering when you are asleep
        #endregion Sleepy

        #region Blood Sugar

        /// <summary>
        /// Blood sugar limits use the same 1, 2 and 7 day multipliers as hunger.
        /// </summary>
        public static float BloodSugarHyperglycemiaLevel = Sun.DayLengthSecs * 1f;
        public static float BloodSugarCriticalLevel = Sun.DayLengthSecs * 2f;
        public static float BloodSugarDieLevel = Sun.DayLengthSecs * 7f; 
        #endregion Blood Sugar
        #endregion Blood Sugar, Sleep, & Hunger

        #region Threats
        #region Gatherer AI

        public static float GathererCloseToHomeDist = 50f;
        #endregion Gatherer AI

        #region Infection and Zombification

        public static float InfectionProgressionCriticalLevel = 0.75f;

        /// <summary>
        /// How long Adrenaline takes to wear off.
        /// </summary>
        public static float AdrenalineTimeout = 10;
        #endregion Infection and Zombification
        #endregion Threats

        #region AI, Navigation, and Respawn
        /// <summary>
        /// SortMemoriesByPriorityDescending has no fields, so this single shared instance serves
        /// every sort.
        /// </summary>
        public static Character.SortMemoriesByPriorityDescending MemorySorter = new Character.SortMemoriesByPriorityDescending();

        /// <summary>
        /// Orders memories with the highest Score first. Compare returns 1 when a scores lower, so
        /// a sort places a after b, and -1 when a scores higher. Example: scores 2, 5, 3 sort to 5,
        /// 3, 2. Equal scores return 0, and List.Sort is unstable, so their relative order is not
        /// kept.
        /// </summary>
        public class SortMemoriesByPriorityDescending : IComparer<Memory>
        {
            /// <summary>
            /// Implemented explicitly, so it is reachable only through an IComparer&lt;Memory&gt;
            /// reference, which is how List.Sort calls it.
            /// </summary>
            int IComparer<Memory>.Compare(Memory a, Memory b)
            {
                if (a.Score < b.Score)
                    return 1;
                else if (a.Score > b.Score)
                    return -1;
                else
                    return 0;
            }
        }
        #region Think Buckets

        /// <summary>
        /// 1 / 10f is float division and gives 0.1; written as 1 / 10 it would be integer division
        /// and give 0. ZombificationRate below relies on the same 1f.
        /// </summary>
        public static float MeleeAttackDamage = 1 / 10f;

        static TimeSpan MinDropThinkPriorityBucketTime = TimeSpan.FromSeconds(2);
        #endregion Think Buckets

        public static bool VisibleThinkBucketDebug = false;

        #region AI Zombification
        // Zombie AI
        static float ZombificationRate = 1f / 10;

        /// <summary>
        /// To simulate the minimum reanimation time.
        /// </summary>
        static TimeSpan MinZombificationTime = TimeSpan.FromSeconds(10);
        #endregion AI Zombification
        #endregion AI, Navigation, and Respawn

        #region Body life cycle and combat

        #region Ambient Life Cycle
        static TimeSpan AmbientCorpseFadeOutTime = TimeSpan.FromSeconds(60);
        #endregion Ambient Life Cycle

        #region Death
        static TimeSpan BurnoutTime = TimeSpan.FromSeconds(5);
        #endregion Death

        #region Unarmed Combat
        /// <summary>
        /// The 0.75 here is below CriticalBloodLossLevel of 0.9.
        /// </summary>
        static float FisticuffsWinBloodLoss = 0.75f;

        /// <summary>
        /// How near to the player they must be to not cancel fisticuffs
        /// </summary>
        static float FisticuffsCancelDist = 30f;
        #endregion Unarmed Combat
        #endregion Body life cycle and combat
        #endregion Lots of settings and stuff

        #region Reveal Fog of War
        #region Profilers
        /// <summary>
        /// Static, so each profiler name has one Profiler for the whole class rather than one per
        /// character.
        /// </summary>
        static Profiler _lookTimer = new Profiler("Update.Character.Look");
        static Profiler _thinkTimer = new Profiler("Update.Character.Think");
        #endregion

        #region Forget Fog of War
        /// <summary>
        /// Lose Fog of War if you've been dead for this length.
        /// </summary>
        static TimeSpan LoseFogOfWarAfterDeathTime = TimeSpan.FromSeconds(15);
        #endregion

        #region Vision
        /// <summary>
        /// A single static scratch list used by every Character; items left in it stay there until
        /// it is cleared.
        /// </summary>
        static List<TileObject> _deleteList = new List<TileObject>();

        /// <summary>
        /// Sight ranges are ints: zombies get 8, one more than the base 7.
        /// </summary>
        public static int BaseSightRange = 7;
        public static int ZombieSightRange = 8;

        /// <summary>
        /// cos 60 degrees is 0.5. As a dot-product limit this marks 60 degrees either side of a
        /// direction, 120 degrees in all.
        /// </summary>
        static float MinVisibleDot =  // field of view
            (float)Math.Cos(MathHelper.ToRadians(60));
        #endregion Vision
        #endregion Reveal Fog of War

        #region Scripting Triggers
        /// <summary>
        /// Both trigger zone lists are static, so every Character works with the same two lists,
        /// and anything left in them is still there on the next use.
        /// </summary>
        static List<TriggerZone> _oldTriggerZones = new List<TriggerZone>();

        static List<TriggerZone> _newTriggerZones = new List<TriggerZone>();
        #endregion Scripting Triggers

        #region Rendering Body
        #region Reading

        /// <summary>
        /// Kept in degrees, unlike the radian angles elsewhere in this file.
        /// </summary>
        static float ReadingEyeRotVertDeg = 5f;
        #endregion Reading

        #region Rendering Bodies
        /// <summary>
        /// The model usually needs scaling.
        /// </summary>
        static float SkeletonScale = 0.1f;

        #region Special effects

        /// <summary>
        /// The specular colour
        /// </summary>
        static Vector3 EyeSpecularCol = new Vector3(1.5f, 1.5f, 1.5f);

        /// <summary>
        /// Stored in radians. The next field reads it, so it has to stay declared above
        /// MaxEyeSpecularHorizDot; static initializers in one file run top to bottom.
        /// </summary>
        static float MaxEyeSpecularHorizAngle = MathHelper.ToRadians(30);

        /// <summary>
        /// cos 30 degrees, about 0.866.
        /// </summary>
        static float MaxEyeSpecularHorizDot = (float)Math.Cos(MaxEyeSpecularHorizAngle);

        static float MaxEyeSpecularVert = 0.1f;

        /// <summary>
        /// White at 1 per channel, while EyeSpecularCol uses 1.5 per channel.
        /// </summary>
        static Vector3 HazmatSpecularCol = new Vector3(1f, 1f, 1f);
        #endregion Special effects
        #endregion Rendering Bodies

        #region Separate screenshot rendering
        static float[] oldFaceMorphAmounts = new float[10];
        static FaceMorph[] oldFaceMorphs = new FaceMorph[10];

        /// <summary>
        /// Eleven slots, one more than the ten held by each of the two face morph arrays above.
        /// </summary>
        static VertexBufferBinding[] FaceMorphVertexBufferBindings = new VertexBufferBinding[11];

        static Profiler _characterMainPassDrawTimer = new Profiler("Draw.Character.MainPass");
        /// <summary>
        /// Corners of a 2.4 by 2.4 square from x -1.2 to 1.2 and y 0 to 2.4, all at z 1, listed
        /// top-right, top-left, bottom-right, bottom-left; that order forms two triangles when
        /// drawn as a triangle strip. Texture v is 1 on the top edge and 0 on the bottom.
        /// </summary>
        static VertexPositionTexture[] BgVertices = new VertexPositionTexture[] 
        {
            new VertexPositionTexture(new Vector3( 1.2f, 2.4f, 1f), new Vector2(1f, 1f)),
            new VertexPositionTexture(new Vector3(-1.2f, 2.4f, 1f), new Vector2(0f, 1f)),
            new VertexPositionTexture(new Vector3( 1.2f,   0f, 1f), new Vector2(1f, 0f)),
            new VertexPositionTexture(new Vector3(-1.2f,   0f, 1f), new Vector2(0f, 0f)),
        };
        #endregion Separate screenshot rendering

        #region Statics
        /// <summary>
        /// Two cameras built with identical arguments. They are public and static, so every
        /// Character shares them.
        /// </summary>
        public static PerspectiveCamera _statelessCam = new PerspectiveCamera(MathHelper.ToRadians(45), 1f, 0.1f, 10f);
        public static PerspectiveCamera _statelessSunCam = new PerspectiveCamera(MathHelper.ToRadians(45), 1f, 0.1f, 10f);
        public static Vector3 _statelessSunOffset = new Vector3(-1f, 2f, -1f);

        /// <summary>
        /// Both offsets have zero height: the sun offset points toward negative x and z, the fill
        /// offset toward positive x.
        /// </summary>
        public static Vector3 GameOfThronesSunOffset = new Vector3(-1f, 0, -0.4f);

        public static Vector3 GameOfThronesFillOffset = new Vector3(1f, 0, -0f);

        static Vector3 _statelessHeadAngles = Vector3.Zero;

        static float _statelessEyeRotVert = MathHelper.ToRadians(-4);
        #endregion Statics

        #region eSleeping
        static float SleepCamTargetHeight = 0.5f;

        static float SleepCamTargetOffsetX = 0.3f;

        static float SleepCamTargetDist = 1.25f;
        #endregion eSleeping

        #region eScreenshotting
        static Vector3 SleepBgOffset = new Vector3(0, -0.25f, -0.75f);
        static float ScreenshotCamTargetDist = 4f;
        static float ScreenshotCamTargetHeight = 1.4f;
        static OrthoCamera FullBodyCam = new OrthoCamera(2f, 2f, 0.1f, 10f);
        #endregion eScreenshotting

        #region eScreenshottingJoeWheeler

        /// <summary>
        /// Head angle pitch.
        /// </summary>
        static float JoeWheelerScreenshotHeadAngle = 0.075f;

        /// <summary>
        /// Eyes looking up or down
        /// </summary>
        static float JoeWheelerScreenshotEyeRot = -0.035f;

        static float JoeWheelerScreenshotEyebrows = 0.75f;

        static float JoeWheelerScreenshotMouth = 0.5f;
        #endregion eScreenshottingJoeWheeler

        public static bool DebugDisplayGoals = false;
        /// <summary>
        /// 100 is only the initial capacity; the builder grows if more is appended.
        /// </summary>
        static StringBuilder GoalString = new StringBuilder(100);
        #endregion Rendering Body

        #region AI Hit Detection
        /// <summary>
        /// Eleven boxes, each pairing a Bone with an axis-aligned BoundingBox given by its min and
        /// max corners. Left and right limbs use identical boxes. Example: the spine2 box spans 0.3
        /// in x, 0.4 in y and 0.2 in z.
        /// </summary>
        static Character.HitBox[] _hitBoxes = new[] 
        {
            new HitBox(Bone.head, new BoundingBox(new Vector3(-0.1f, -0.05f, -0.15f), new Vector3(0.1f, 0.15f, 0.1f))),
            new HitBox(Bone.spine2, new BoundingBox(new Vector3(-0.15f, -0.1f, -0.05f), new Vector3(0.15f, 0.3f, 0.15f))),
            new HitBox(Bone.pelvis, new BoundingBox(new Vector3(-0.15f, -0.1f, -0.1f), new Vector3(0.15f, 0.1f, 0.15f))),
            new HitBox(Bone.shoulder_L, new BoundingBox(new Vector3(-0.07f, -0.05f, -0.07f), new Vector3(0.07f, 0.25f, 0.07f))),
            new HitBox(Bone.shoulder_R, new BoundingBox(new Vector3(-0.07f, -0.05f, -0.07f), new Vector3(0.07f, 0.25f, 0.07f))),
            new HitBox(Bone.elbow_L, new BoundingBox(new Vector3(-0.06f, 0f, -0.06f), new Vector3(0.06f, 0.4f, 0.06f))),
            new HitBox(Bone.elbow_R, new BoundingBox(new Vector3(-0.06f, 0f, -0.06f), new Vector3(0.06f, 0.4f, 0.06f))),
            new HitBox(Bone.upperleg_L, new BoundingBox(new Vector3(-0.08f, 0.05f, -0.08f), new Vector3(0.08f, 0.45f, 0.08f))),
            new HitBox(Bone.upperleg_R, new BoundingBox(new Vector3(-0.08f, 0.05f, -0.08f), new Vector3(0.08f, 0.45f, 0.08f))),
            new HitBox(Bone.knee_L, new BoundingBox(new Vector3(-0.08f, 0f, -0.08f), new Vector3(0.08f, 0.5f, 0.08f))),
            new HitBox(Bone.knee_R, new BoundingBox(new Vector3(-0.08f, 0f, -0.08f), new Vector3(0.08f, 0.5f, 0.08f))),
        };

        /// <summary>
        /// One static array of 58 matrices used by every Character; values from one use remain
        /// until they are overwritten.
        /// </summary>
        static Matrix[] _tempBoneTransforms = new Matrix[58];

        static float ForgivingRadius = 0.95f;
        static float ForgivingHeight = 3f;

        /// <summary>
        /// HitBox is a value type, so reading an element of _hitBoxes gives a copy, and changing
        /// that copy leaves the array unchanged.
        /// </summary>
        struct HitBox
        {
            public Bone Bone;
            public BoundingBox Box;
            public HitBox(Bone bone, BoundingBox box) { Bone = bone; Box = box; }
        }
        #endregion AI Hit Detection


        #region Chargen
        /// <summary>
        /// Keys rather than display text, each prefixed FIRSTNAME_. The list is not strictly
        /// alphabetical (Dorcas follows Etta), so a binary search over it would not work.
        /// </summary>
        public static string[] FemaleNames = new[] { 
            "FIRSTNAME_Abigail", "FIRSTNAME_Alice", "FIRSTNAME_Alfrida", "FIRSTNAME_Amelia", 
            "FIRSTNAME_Ann", "FIRSTNAME_Annie", "FIRSTNAME_Ashley", "FIRSTNAME_Belle", 
            "FIRSTNAME_Bonnie", "FIRSTNAME_Bridget", "FIRSTNAME_Camila", "FIRSTNAME_Carrie", 
            "FIRSTNAME_Cassie", "FIRSTNAME_Cathay", "FIRSTNAME_Charley", "FIRSTNAME_Clara", 
            "FIRSTNAME_Connie", "FIRSTNAME_Charlotte", "FIRSTNAME_Cynthia", "FIRSTNAME_Eleanore",
            "FIRSTNAME_Eliza", "FIRSTNAME_Elizabeth", "FIRSTNAME_Em", "FIRSTNAME_Etta",
            "FIRSTNAME_Dorcas", "FIRSTNAME_Francesca", "FIRSTNAME_Harriet", "FIRSTNAME_Hazel",
            "FIRSTNAME_Ida", "FIRSTNAME_Jane", "FIRSTNAME_Jennie", "FIRSTNAME_Josephine",
            "FIRSTNAME_Josie", "FIRSTNAME_Juanita", "FIRSTNAME_Kaitchkona", "FIRSTNAME_Kate",
            "FIRSTNAME_Kitty", "FIRSTNAME_Laura", "FIRSTNAME_Lillie", "FIRSTNAME_Lola",
            "FIRSTNAME_Louise", "FIRSTNAME_Lucretia", "FIRSTNAME_Mahalia", "FIRSTNAME_Manuela",
            "FIRSTNAME_Marian", "FIRSTNAME_Martha", "FIRSTNAME_Mary", "FIRSTNAME_Maud",
            "FIRSTNAME_Mollie", "FIRSTNAME_Natawista", "FIRSTNAME_Nellie", "FIRSTNAME_Pearl",
            "FIRSTNAME_Phillis", "FIRSTNAME_Phoebe", "FIRSTNAME_Rachael", "FIRSTNAME_Rebecca",
            "FIRSTNAME_Rose", "FIRSTNAME_Rosetta", "FIRSTNAME_Sally", "FIRSTNAME_Sarah",
            "FIRSTNAME_Susan", "FIRSTNAME_Susannah", "FIRSTNAME_Tricksie", "FIRSTNAME_Zee",
        };

        /// <summary>
        /// Male first-name keys; FIRSTNAME_Hiram here is the same string that is hashed into the
        /// public FIRSTNAME_Hiram field above.
        /// </summary>
        public static string[] MaleNames = new[] { 
            "FIRSTNAME_Al", "FIRSTNAME_Alonzo", "FIRSTNAME_Augustine", "FIRSTNAME_Bat",
            "FIRSTNAME_Bill", "FIRSTNAME_Billy", "FIRSTNAME_Bob", "FIRSTNAME_Bud", 
            "FIRSTNAME_Butch", "FIRSTNAME_Clay", "FIRSTNAME_Clyde", "FIRSTNAME_Charlie", 
            "FIRSTNAME_Chris", "FIRSTNAME_Cornelius", "FIRSTNAME_Dan", "FIRSTNAME_Dick", 
            "FIRSTNAME_Ed", "FIRSTNAME_Elfego", "FIRSTNAME_Felipe", "FIRSTNAME_Frank", 
            "FIRSTNAME_Fred", "FIRSTNAME_George", "FIRSTNAME_Harry", "FIRSTNAME_Henry", 
            "FIRSTNAME_Hernando", "FIRSTNAME_Hiram", "FIRSTNAME_Isham", "FIRSTNAME_Ike", 
            "FIRSTNAME_Jack", "FIRSTNAME_Jacob", "FIRSTNAME_James", "FIRSTNAME_Jefferson", 
            "FIRSTNAME_Jesse", "FIRSTNAME_Jesus", "FIRSTNAME_Jim", "FIRSTNAME_Joe", 
            "FIRSTNAME_John", "FIRSTNAME_Johnny", "FIRSTNAME_Juan", "FIRSTNAME_Kit", 
            "FIRSTNAME_Lawrence", "FIRSTNAME_Lou", "FIRSTNAME_Luke", "FIRSTNAME_Manuel", 
            "FIRSTNAME_McClelland", "FIRSTNAME_Mike", "FIRSTNAME_Miles", "FIRSTNAME_Nat", 
            "FIRSTNAME_Ned", "FIRSTNAME_Ollie", "FIRSTNAME_Richard", "FIRSTNAME_Robert", 
            "FIRSTNAME_Sam", "FIRSTNAME_Seth", "FIRSTNAME_Tiloukait", "FIRSTNAME_Toby", 
            "FIRSTNAME_Tom", "FIRSTNAME_Vasco", "FIRSTNAME_Vincente", "FIRSTNAME_Will", 
            "FIRSTNAME_Willard", "FIRSTNAME_Wyatt",
        };

        /// <summary>
        /// Surname keys shared by both name lists. SURNAME_Parker matches the hashed SURNAME_Parker
        /// field, and surnames from the unique ids above, such as Wheeler and Ivers, also appear
        /// here.
        /// </summary>
        public static string[] Surnames = new[] { 
            "SURNAME_Adams", "SURNAME_Aird", "SURNAME_Allison", "SURNAME_Alvarez", "SURNAME_Anderson", 
            "SURNAME_Arcine", "SURNAME_Avott", "SURNAME_Baca", "SURNAME_Barlow", "SURNAME_Barnett",
            "SURNAME_Barton", "SURNAME_Bassett", "SURNAME_Bebee", "SURNAME_Belonger", "SURNAME_Bennett", 
            "SURNAME_Billington", "SURNAME_Bishop", "SURNAME_Bradshaw", "SURNAME_Bridger", "SURNAME_Brooks", 
            "SURNAME_Bullion", "SURNAME_Bullock", "SURNAME_Burns", "SURNAME_Cabrillo", "SURNAME_Carson", 
            "SURNAME_Casey", "SURNAME_Cashman", "SURNAME_Cassidy", "SURNAME_Catt", "SURNAME_Cermeno", 
            "SURNAME_Chacon", "SURNAME_Chadwick", "SURNAME_Champion", "SURNAME_Christianson", "SURNAME_Daly", 
            "SURNAME_Dart", "SURNAME_Davis", "SURNAME_Day", "SURNAME_deVere", "SURNAME_Deetz", 
            "SURNAME_Dillinger", "SURNAME_Dodge", "SURNAME_Doherty", "SURNAME_Donahue", "SURNAME_Doolin", 
            "SURNAME_Doyle", "SURNAME_Earhart", "SURNAME_Earp", "SURNAME_Espinosa", "SURNAME_Evans", 
            "SURNAME_Fimbres", "SURNAME_Fink", "SURNAME_Flores", "SURNAME_Ford", "SURNAME_Franklin", 
            "SURNAME_Gallager", "SURNAME_Gilbert", "SURNAME_Goode", "SURNAME_Graybill", "SURNAME_Gregg", 
            "SURNAME_Hanks", "SURNAME_Hart", "SURNAME_Hicks", "SURNAME_Holliday", "SURNAME_Howe", 
            "SURNAME_Huddleston", "SURNAME_Hutchinson", "SURNAME_Ivers", "SURNAME_Ingalls", "SURNAME_Jackson", 
            "SURNAME_Jacobs", "SURNAME_Kane", "SURNAME_Kinney", "SURNAME_Langtry", "SURNAME_Leroy", 
            "SURNAME_Levy", "SURNAME_Longabaugh", "SURNAME_Love", "SURNAME_Lynch", "SURNAME_Marchbanks", 
            "SURNAME_Martin", "SURNAME_Masterson", "SURNAME_McCarty", "SURNAME_Mercer", "SURNAME_Midkiff", 
            "SURNAME_Miller", "SURNAME_Milligan", "SURNAME_Mimms", "SURNAME_Montez", "SURNAME_Moses", 
            "SURNAME_Murphy", "SURNAME_Musgrave", "SURNAME_Newcomen", "SURNAME_Newman", "SURNAME_Nixon", 
            "SURNAME_Nurse", "SURNAME_Oakley", "SURNAME_OKelley", "SURNAME_Parker", "SURNAME_Parkhurst", 
            "SURNAME_Place", "SURNAME_Plummer", "SURNAME_Powers", "SURNAME_Randolph", "SURNAME_Reed", 
            "SURNAME_Riddle", "SURNAME_Rogers", "SURNAME_Ross", "SURNAME_Ruggles", "SURNAME_Schieffelin", 
            "SURNAME_Scull", "SURNAME_Seely", "SURNAME_Short", "SURNAME_Silva", "SURNAME_Slaughter", 
            "SURNAME_Simpson", "SURNAME_Smith", "SURNAME_Sontag", "SURNAME_Starr", "SURNAME_Standish", 
            "SURNAME_Stockton", "SURNAME_Swearengen", "SURNAME_Taggart", "SURNAME_Tracy", "SURNAME_Tubbs", 
            "SURNAME_Vermillion", "SURNAME_Waite", "SURNAME_Wakeman", "SURNAME_Walker", "SURNAME_West", 
            "SURNAME_Wheatley", "SURNAME_Wheeler", "SURNAME_Wilder", "SURNAME_Williams", "SURNAME_Winema", 
            "SURNAME_Yantis", 
        };


        #endregion Chargen
    }
}
