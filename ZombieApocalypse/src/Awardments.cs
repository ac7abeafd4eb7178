/*
 * Tracks progress toward each in-game award, saves it to an encrypted file in the storage
 * container, mirrors unlocked awards to Steam achievements, and shows unlock pop-ups one at a
 * time. LoadContent must run first: it loads the icon texture, creates the single Instance and
 * calls Setup, which fills hashes, sort order and required counts before Load reads saved
 * progress. AddAwardmentProgress raises progress, sets Dirty and signals the autosave event, and
 * Save and Load both pass the award array through Reflect so reading and writing share one layout.
 * The file also holds AISound, a plain sound-event record, and TexturePool, which lends a fixed
 * set of square render targets to objects by id and reclaims the least recently used one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using CoreLib;
using Steamworks;

namespace ZombieApocalypse
{
    public class Awardments
    {
        const string AwardmentsFilename = "awardments.dat";
        /// <summary>
        /// Used as the key for both Encryption.Encrypt and Encryption.Decrypt; changing it makes
        /// existing files unreadable, which Load handles by resetting all progress to zero.
        /// </summary>
        const string AwardmentsKey = "AWARDMENTS_KEY_PLACEHOLDER";

        /// <summary>
        /// Set to true here whenever progress changes, and nothing in this class clears it;
        /// volatile so a read on another thread sees the latest write.
        /// </summary>
        public volatile bool Dirty;

        /// <summary>
        /// Indexed by (int)Awardment; the elements are structs, so Setup and Load write their
        /// fields in place.
        /// </summary>
        public AwardmentInfo[] AwardmentInfo = new AwardmentInfo[(int)Awardment.Count];

        /// <summary>
        /// Pending unlock pop-ups; only the front widget is updated and drawn, and the rest wait
        /// their turn.
        /// </summary>
        List<AwardmentWidget> AwardedQueue = new List<AwardmentWidget>();
        
        // Order of awardments in screen
        static Awardment[] AwardmentSortOrder =
        {
            Awardment.LegshotCripple10Zombies,
            Awardment.Headshot10Enemies,
            Awardment.WatchTowerLegshot,
            Awardment.OneShotKillWhiteStrain,
            Awardment.BareKnuckleChamp,
            Awardment.BurnDown10Buildings,
            Awardment.BlowUp10Buildings,
            Awardment.StarveThemOut,
            Awardment.Craft_MolotovCocktail,
            Awardment.Craft_Bandage,
            Awardment.Construct_Pillbox,
            Awardment.Construct_ConcreteWatchTower,
            Awardment.EncloseAnAreaWithFences,
            Awardment.Maximum_Respect,
            Awardment.Maximum_Approval,
            Awardment.Recruit_ALooter,
            Awardment.Recruit_AnyFortKohai,
            Awardment.Recruit_AnySantaMaddalena,
            Awardment.Recruit_AnyMcCoys,
            Awardment.Recruit_AnyFatNeils,
            Awardment.Recruit_JimGallager,
            Awardment.Recruit_ConnieReed,
            Awardment.Recruit_BatJacobs,
            Awardment.Recruit_AllMcCoys,
            Awardment.Recruit_AllFatNeils,
            Awardment.Find_AnniesLocket,
            Awardment.Find_ForgottenHeist,
            Awardment.Find_BrainScanner,
            Awardment.Find_AllInsulin,
            Awardment.Find_AllCrates,
            Awardment.Complete_WhiteKnightsWithoutRansom,
            Awardment.Complete_GrandArmyWithoutRansom,
            Awardment.Complete_AllLooterQuests,
            Awardment.DeactivateHollowRockFarmIED,
            Awardment.CompleteTheGame_Money,
            Awardment.CompleteTheGame_Power,
            Awardment.CompleteTheGame_Love,
            Awardment.CompleteTheGame_ExtraLove,
            Awardment.CompleteTheGame_Principles,
            Awardment.L33T,
        };

        /// <summary>
        /// Shared icon sheet, loaded once by LoadContent.
        /// </summary>
        public static Texture2D Icons;

        public static List<int> AwardmentNameHashes = StringUtil.GetEnumNameHashes<Awardment>();
        /// <summary>
        /// Both lists follow enum order, so index i belongs to (Awardment)i; the names also serve
        /// as the Steam achievement identifiers.
        /// </summary>
        public static string[] AwardmentNames = StringUtil.GetEnumNames<Awardment>();
        
        /// <summary>
        /// Must run before anything touches Instance, since it is the only place in this class that
        /// creates it.
        /// </summary>
        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            Icons = content.Load<Texture2D>(@"Textures\HUD\Awardments");
            Instance = new Awardments();
            Instance.Setup();
        }

        /// <summary>
        /// Every award starts with Required 1; awards absent from the sort list keep SortOrder 0.
        /// </summary>
        void Setup()
        {
            for (int i = 0; i < (int)Awardment.Count; ++i)
            {
                // For L33T, for example, the hashed keys are "AWARDMENT_NAME_L33T" and
                // "AWARDMENT_DESC_L33T".
                AwardmentInfo[i].NameHash = StringUtil.JenkinsHash("AWARDMENT_NAME_" + AwardmentNames[i]);
                AwardmentInfo[i].DescHash = StringUtil.JenkinsHash("AWARDMENT_DESC_" + AwardmentNames[i]);
                AwardmentInfo[i].Required = 1;
            }

            for (int i = 0; i < AwardmentSortOrder.Length; ++i)
            {
                // The list position becomes SortOrder: LegshotCripple10Zombies gets 0 and L33T,
                // the fortieth entry, gets 39.
                AwardmentInfo[(int)AwardmentSortOrder[i]].SortOrder = i;
            }

            // 10 constructions required for both the pillbox and concrete watchtower
            AwardmentInfo[(int)Awardment.Construct_Pillbox].Required = 10;
            AwardmentInfo[(int)Awardment.Construct_ConcreteWatchTower].Required = 10;

            // Find 10 insulin or crate
            AwardmentInfo[(int)Awardment.Find_AllInsulin].Required = 10;
            AwardmentInfo[(int)Awardment.Find_AllCrates].Required = 10;

            // Runs after every Required value is set, because Load compares Progress against
            // Required and copies Required into Progress for awards already unlocked on Steam.
            Load();
        }

        public void AddAwardmentProgress(Awardment awardment)
        {
            // Sessions flagged as cheated never advance any award.
            if (Session.Instance != null && Session.Instance.Cheated)
                return;

            int required = AwardmentInfo[(int)awardment].Required;
            int oldProgress = AwardmentInfo[(int)awardment].Progress;
            // Progress is clamped, so the unlock branch runs only once: with Required 10 and
            // progress 9 it becomes 10 and unlocks, and a later call gives Min(11, 10) = 10, equal
            // to the old value, so nothing happens.
            int newProgress = Math.Min(oldProgress + 1, required);
            if (oldProgress != newProgress)
            {
                AwardmentInfo[(int)awardment].Progress = newProgress;
                Dirty = true;
                GameImpl.Instance._autosaveEvent.Set();

                if (newProgress == required)
                {
                    // L33T is never reported to Steam, here or in Load.
                    if (GameImpl.Instance.SteamInitialized && awardment != Awardment.L33T)
                    {
                        SteamUserStats.SetAchievement(AwardmentNames[(int)awardment]);
                    }

                    AwardmentWidget widget = new AwardmentWidget(awardment, AwardmentWidget.Type.Unlocked);
                    widget.Populate();
                    AwardedQueue.Add(widget);
                    // The sound plays only if the queue was empty; otherwise Update plays it when
                    // this widget reaches the front.
                    if (AwardedQueue.Count == 1)
                    {
                        SoundManager.PlayMenuSound(SoundManager.HallelujahSound, 2.0f);
                    }
                }
            }
        }

        /// <summary>
        /// An award counts as obtained once Progress reaches Required.
        /// </summary>
        public bool IsObtained(Awardment awardment)
        {
            return AwardmentInfo[(int)awardment].Progress >= AwardmentInfo[(int)awardment].Required;
        }

        /// <summary>
        /// Only L33T is ever hidden, and only until it is obtained; hidden awards are left out of
        /// both counts in GetNumAwarded.
        /// </summary>
        public bool IsHidden(Awardment awardment)
        {
            return awardment == Awardment.L33T && !IsObtained(Awardment.L33T);
        }

        /// <summary>
        /// Secret awards stay secret until their prerequisite is obtained: ExtraLove waits on Love,
        /// and the Hollow Rock IED award waits on the Money ending.
        /// </summary>
        public bool IsSecret(Awardment awardment)
        {
            switch (awardment)
            {
            case Awardment.CompleteTheGame_ExtraLove:
                return !IsObtained(Awardment.CompleteTheGame_Love);
            case Awardment.DeactivateHollowRockFarmIED:
                return !IsObtained(Awardment.CompleteTheGame_Money);
            default:
                return false;
            }
        }

        /// <summary>
        /// During a session the three "all" awards always show a metric; otherwise a metric shows
        /// only for counted awards, so Complete_AllLooterQuests, with Required 1, shows one only in
        /// a session.
        /// </summary>
        public bool HasMetric(Awardment awardment)
        {
            int index = (int)awardment;

            if (Session.Instance != null)
            {
                switch (awardment)
                {
                case Awardment.Complete_AllLooterQuests:
                case Awardment.Find_AllCrates:
                case Awardment.Find_AllInsulin:
                    return true;
                }
            }

            return AwardmentInfo[index].Required > 1;
        }

        public float GetMetricFraction(Awardment awardment)
        {
            int index = (int)awardment;
            int progress = AwardmentInfo[index].Progress;
            int required = AwardmentInfo[index].Required;

            // Inside a session the three "all" awards replace the stored numbers with live counts
            // from the game; other awards use stored values, for example Pillbox progress 4 of 10
            // gives 0.4.
            if (Session.Instance != null)
            {
                switch (awardment)
                {
                case Awardment.Complete_AllLooterQuests:
                    ActiveQuest.GetNumLooterQuestsCompleted(out progress, out required);
                    break;
                case Awardment.Find_AllCrates:
                    Prop.GetNumCratesInvestigated(out progress, out required);
                    break;
                case Awardment.Find_AllInsulin:
                    EquipmentContainer.GetInsulinCollected(out progress, out required);
                    break;
                }
            }

            return (float)progress / (float)required;
        }

        /// <summary>
        /// Counts over all enum values, skipping hidden ones in both totals, so L33T adds to
        /// neither count until it is obtained.
        /// </summary>
        public void GetNumAwarded(out int awarded, out int total)
        {
            awarded = 0;
            total = 0;
            for (int i = 0; i < (int)Awardment.Count; ++i)
            {
                Awardment awardment = (Awardment)i;
                if (IsHidden(awardment))
                    continue;
                
                if (IsObtained(awardment))
                    ++awarded;
                ++total;
            }
        }

        /// <summary>
        /// Rebuilds each queued widget so its content matches the new font mode.
        /// </summary>
        public void OnFontModeChanged()
        {
            foreach (AwardmentWidget widget in AwardedQueue)
            {
                widget.Populate();
            }
        }

        public void Update()
        {
            if (AwardedQueue.Count > 0)
            {
                AwardedQueue[0].Update();

                if (AwardedQueue[0].IsFinished())
                {
                    // When the front widget finishes it is removed, and the next one gets its own
                    // sound as it becomes visible.
                    AwardedQueue.RemoveAt(0);
                    if (AwardedQueue.Count > 0)
                    {
                        SoundManager.PlayMenuSound(SoundManager.HallelujahSound, 2.0f);
                    }
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (AwardedQueue.Count > 0)
            {
                GameImpl impl = GameImpl.Instance;
                Vector2 screenSize = impl.GetScreenSize();
                AwardmentWidget widget = AwardedQueue[0];
                // During a running session the pop-up is centred over the main viewport, otherwise
                // over the whole screen.
                float x = (GameImpl.Instance.GetState() == GameState.RunningSession ? Session.MainViewport.Width * 0.5f : screenSize.X * 0.5f) - widget.Size.X * 0.5f;
                // Sits 64 units, scaled by OldCoordinateConverter, above the bottom edge.
                float y = screenSize.Y - impl.OldCoordinateConverter * 64.0f - widget.Size.Y;
                
                spriteBatch.Begin();
                widget.Draw(spriteBatch, new Vector2(x, y), Color.White);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// Reads saved progress only when a storage device is connected, then merges with Steam in
        /// both directions.
        /// </summary>
        public void Load()
        {
            GameImpl impl = GameImpl.Instance;
            if (impl.Device != null && impl.Device.IsConnected)
            {
                try
                {
                    var async = impl.Device.BeginOpenContainer("Survivalist - Saved Data", null, null);
                    // Blocks until the container is open, so Load runs synchronously.
                    async.AsyncWaitHandle.WaitOne();
                    using (var storageContainer = impl.Device.EndOpenContainer(async))
                    {
                        async.AsyncWaitHandle.Close();
                        
                        if (storageContainer.FileExists(AwardmentsFilename))
                        {
                            using (Stream stream = storageContainer.OpenFile(AwardmentsFilename, FileMode.Open))
                            {
                                byte[] encryptedBuffer = new byte[stream.Length];
                                // The whole file is read into memory, decrypted, and handed to
                                // Reflect as a reader.
                                stream.Read(encryptedBuffer, 0, encryptedBuffer.Length);

                                byte[] buffer = Encryption.Decrypt(encryptedBuffer, encryptedBuffer.Length, AwardmentsKey);
                                CustomBinaryReaderFromMemory reader = new CustomBinaryReaderFromMemory(buffer);
                                Reflect(reader);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including a version rejected by Reflect, resets Progress for
                    // every award while keeping the Required counts.
                    for (int i = 0; i < AwardmentInfo.Length; ++i)
                    {
                        AwardmentInfo[i].Progress = 0;
                    }
                    GameImpl.ShowNonBlockingErrorMessage(e.Message, "Unable to load awardments.dat");
                }
            }

            // Steam sync: local unlocks are pushed to Steam, and awards unlocked on Steam but not
            // locally are marked complete here.
            if (GameImpl.Instance.SteamInitialized)
            {
                for (int i = 0; i < (int)Awardment.Count; ++i)
                {
                    Awardment awardment = (Awardment)i;

                    if (awardment == Awardment.L33T)
                        continue;
                    if (IsObtained(awardment))
                    {
                        // The first failed push ends the loop, so no award after it is synced in
                        // either direction.
                        if (!SteamUserStats.SetAchievement(AwardmentNames[i]))
                            break;
                    }
                    else
                    {
                        bool achieved;
                        if (SteamUserStats.GetAchievement(AwardmentNames[i], out achieved))
                        {
                            if (achieved)
                            {
                                AwardmentInfo[i].Progress = AwardmentInfo[i].Required;
                                Dirty = true;
                            }
                        }
                    }
                }

                // Dirty may already be true from earlier changes, so this can also signal autosave
                // for progress not made during this sync.
                if (Dirty)
                {
                    GameImpl.Instance._autosaveEvent.Set();
                }
            }
        }

        /// <summary>
        /// Does nothing without a connected device; errors are shown to the player and not
        /// rethrown, and Dirty is left as it is.
        /// </summary>
        public void Save()
        {
            GameImpl impl = GameImpl.Instance;
            if (impl.Device == null || !impl.Device.IsConnected)
                return;

            try
            {
                // 16384 is the writer's starting buffer size; only the first _index bytes, the
                // part actually written, are encrypted.
                CustomBinaryWriterToMemory writer = new CustomBinaryWriterToMemory(16384);
                Reflect(writer);

                byte[] buffer = Encryption.Encrypt(writer._buffer, writer._index, AwardmentsKey);

                var async = impl.Device.BeginOpenContainer("Survivalist - Saved Data", null, null);
                async.AsyncWaitHandle.WaitOne();
                using (var storageContainer = impl.Device.EndOpenContainer(async))
                {
                    async.AsyncWaitHandle.Close();
                    // CreateFile replaces any existing file with the new contents.
                    using (Stream stream = storageContainer.CreateFile(AwardmentsFilename))
                    {
                        stream.Write(buffer, 0, buffer.Length);
                    }
                }
            }
            catch (Exception e)
            {
                GameImpl.ShowNonBlockingErrorMessage(e.Message, "Unable to save awardments.dat");
            }
        }

        /// <summary>
        /// One method serves both directions: each reflector.Add reads into or writes from the ref
        /// argument, depending on whether a reader or a writer is passed, so field order must stay
        /// the same for both.
        /// </summary>
        public void Reflect(Reflector reflector)
        {
            reflector.Add(ref reflector.Version);
            // Versions above 233 throw; during Load the catch block then resets all progress.
            if (reflector.Version > 233) // If true, then trying to read a save from the future....
            {
                throw new Exception("Unsupported version: " + reflector.Version);
            }

            int numAwardments = (int)Awardment.Count;
            // When writing, this stores the current enum count; when reading, it is replaced by
            // the count stored in the file, and the loop uses that number.
            reflector.Add(ref numAwardments);

            for (int i = 0; i < numAwardments; ++i)
            {
                AwardmentInfo[i].Reflect(reflector);
            }
        }

        /// <summary>
        /// Created by LoadContent.
        /// </summary>
        static public Awardments Instance;
    }

    /// <summary>
    /// Holds a sound event's type, position, radius, the character that made it and an optional
    /// target object.
    /// </summary>
    public struct AISound
    {
        public AISoundType Type;
        public Vector3 Pos;
        public float Radius;
        public Character Source;
        public TileObject Target;

        public AISound(AISoundType type, Vector3 pos, float radius, Character source, TileObject target)
        {
            Type = type;
            Pos = pos;
            Radius = radius;
            Source = source;
            Target = target;
        }
    }

    /// <summary>
    /// Each slot records the object that owns it and the frame it was last used, so slots can be
    /// reclaimed from objects that stop asking for them.
    /// </summary>
    public class TexturePool
    {
        TexturePoolSlot[] _renderTargets;

        public TexturePool(SurfaceFormat surfaceFormat, int imageSize, int count)
        {
            _renderTargets = new TexturePoolSlot[count];

            for (int i = 0; i < count; ++i)
            {
                _renderTargets[i].RenderTarget = new RenderTarget2D(GameImpl.Instance.GraphicsDevice, imageSize, imageSize, false, surfaceFormat, DepthFormat.Depth24);
                // -1000 marks a slot as long unused, so AddRenderTarget can hand it out at once.
                _renderTargets[i].LastUsedFrame = -1000;
            }
        }

        /// <summary>
        /// Frees every render target; the pool must not be used afterwards.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < _renderTargets.Length; ++i)
            {
                _renderTargets[i].RenderTarget.Dispose();
            }
        }

        /// <summary>
        /// Returns the target only while objectId still owns the slot and refreshes its frame to
        /// keep it from being reclaimed; null means the slot was lost or the index is negative, and
        /// the caller must call AddRenderTarget again.
        /// </summary>
        public RenderTarget2D GetRenderTarget(int index, int objectId)
        {
            if (index >= 0 && _renderTargets[index].ObjectId == objectId)
            {
                _renderTargets[index].LastUsedFrame = GameImpl.Instance.Frame;
                return _renderTargets[index].RenderTarget;
            }
            return null;
        }

        /// <summary>
        /// Picks the slot with the oldest LastUsedFrame that is strictly below Frame - 1; at frame
        /// 100, slots last used at 98 and 50 qualify and 50 wins, while slots used at 99 or 100 are
        /// skipped. Returns -1 when no slot qualifies.
        /// </summary>
        public int AddRenderTarget(int objectId)
        {
            int index = -1;
            int lastUsedFrame = GameImpl.Instance.Frame - 1; // One frame to use this plus one frame to be sure it's not being used in a render pass.

            // The scan starts at 1, so slot 0 is never returned.
            for (int i = 1; i < _renderTargets.Length; ++i)
            {
                if (_renderTargets[i].LastUsedFrame < lastUsedFrame)
                {
                    index = i;
                    lastUsedFrame = _renderTargets[i].LastUsedFrame;
                }
            }
            if (index != -1)
            {
                _renderTargets[index].ObjectId = objectId;
                _renderTargets[index].LastUsedFrame = GameImpl.Instance.Frame;
            }
            return index;
        }

        /// <summary>
        /// Only the current owner can release a slot; it is marked free with -1000 so the next
        /// AddRenderTarget picks it first.
        /// </summary>
        public void ReleaseRenderTarget(int index, int objectId)
        {
            if (index >= 0 && _renderTargets[index].ObjectId == objectId)
            {
                _renderTargets[index].LastUsedFrame = -1000;
                _renderTargets[index].ObjectId = 0;
            }
        }

        /// <summary>
        /// Marks every slot free without disposing any render target, so the pool can be used again
        /// right away.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < _renderTargets.Length; ++i)
            {
                _renderTargets[i].LastUsedFrame = -1000;
                _renderTargets[i].ObjectId = 0;
            }
        }
    }
}
