/*
 * Manages a game character's editable attributes, its lifetime in the session, its save data, and
 * the values derived from its injuries and skills. The adjuster methods step or set enum-backed
 * appearance, infection, role and rank values, clamp them to their enum ranges, and append display
 * names from lookup tables. Spawn builds a character, places it, then calls Init, which registers
 * it with the character manager, think buckets, terrain and trigger zones; Delete undoes each of
 * these. Reflect reads and writes every persistent field in one fixed order, with version checks
 * for older data. The injury queries feed the skill-effect sums, which drive damage, aiming and
 * carry capacity.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    #region Character
    public partial class Character : BasicModelObject
    {
        /// <summary>
        /// Raising the cap never raises the current level, but lowering it pulls the level down:
        /// with Farming at 4, a new cap of 2 leaves Farming at 2.
        /// </summary>
        public void SetFarmingCap(int val)
        {
            Skillset.FarmingCap = val;
            Skillset.Farming = Math.Min(GetFarmingCap(), Skillset.Farming);
        }


        /// <summary>
        /// Same rule as SetFarmingCap: with Medicine at 3, a new cap of 5 keeps 3, and a cap of 1
        /// lowers it to 1.
        /// </summary>
        public void SetMedicineCap(int val)
        {
            Skillset.MedicineCap = val;
            Skillset.Medicine = Math.Min(GetMedicineCap(), Skillset.Medicine);
        }


        #region Appearance
        /// <summary>
        /// Replaces the whole appearance object, so the previous body, hair and variation choices
        /// are all discarded.
        /// </summary>
        public void RandomiseAppearance()
        {
            Appearance = ModelManager.PickRandom();
        }


        /// <summary>
        /// The gender steps up by one and stops at Count - 1, and the whole Appearance is replaced
        /// by ModelManager.PickRandom for that gender. At the last gender the appearance is still
        /// re-picked.
        /// </summary>
        public void IncrementGender()
        {
            Appearance = ModelManager.PickRandom(
                (GenderType)Math.Min((int)Appearance.Gender + 1, (int)GenderType.Count - 1));
        }


        /// <summary>
        /// Mirrors IncrementGender with a floor of 0, so at the first gender the appearance is
        /// still re-picked.
        /// </summary>
        public void DecrementGender()
        {
            Appearance = ModelManager.PickRandom((GenderType)Math.Max((int)Appearance.Gender - 1, 0));
        }


        /// <summary>
        /// The gender's integer value indexes GenderTypeNames directly, so that table needs one
        /// entry per gender value.
        /// </summary>
        public void BuildGenderString(ref StringBuilder value)
        {
            value.Append(CharacterModelManager.GenderTypeNames[(int)Appearance.Gender]);
        }


        /// <summary>
        /// Adding 0.5 and truncating rounds a slider value to the nearest body type: 2.4 becomes 2
        /// and 2.6 becomes 3. The result is then clamped to Male_Suit..Count - 1.
        /// </summary>
        public void SetBodyModelf(float val)
        {
            _appearance.BodyType = (BodyModelType)MathUtil.Clamp((int)(val + 0.5f), (int)BodyModelType.Male_Suit,
                (int)BodyModelType.Count - 1);
            // The clothing variation is lowered to whatever GetMaxClothingVariation returns after
            // the body change, so the stored variation does not exceed that limit.
            _appearance.ClothingVariation = Math.Min(_appearance.ClothingVariation, GetMaxClothingVariation());
        }


        /// <summary>
        /// Returns the enum's integer value as a float, the same scale SetBodyModelf rounds back
        /// from.
        /// </summary>
        public float GetBodyModelf()
        {
            return (int)_appearance.BodyType;
        }


        /// <summary>
        /// Reads through Appearance but writes _appearance, and stops at Count - 1.
        /// </summary>
        public void IncrementBodyModel()
        {
            _appearance.BodyType = (BodyModelType)Math.Min((int)Appearance.BodyType + 1, (int)BodyModelType.Count - 1);
        }


        /// <summary>
        /// Stops at Male_Suit, the lower bound SetBodyModelf also uses.
        /// </summary>
        public void DecrementBodyModel()
        {
            _appearance.BodyType = (BodyModelType)Math.Max((int)Appearance.BodyType - 1, (int)BodyModelType.Male_Suit);
        }


        /// <summary>
        /// Indexes BodyModelTypeNames by the body type's integer value.
        /// </summary>
        public void BuildBodyModelString(ref StringBuilder value)
        {
            value.Append(CharacterModelManager.BodyModelTypeNames[(int)_appearance.BodyType]);
        }


        /// <summary>
        /// Rounds and clamps like SetBodyModelf, but over Male_Short..Count - 1. For example, 0.4
        /// gives 0, then clamps to Male_Short's value.
        /// </summary>
        public void SetHairModelf(float val)
        {
            _appearance.HairType = (HairModelType)MathUtil.Clamp((int)(val + 0.5f),
                (int)HairModelType.Male_Short, (int)HairModelType.Count - 1);
            // The hat variation is capped by GetMaxHatVariation for the new hair type.
            _appearance.HatVariation = Math.Min(_appearance.HatVariation, GetMaxHatVariation());
        }


        /// <summary>
        /// Float form of the hair type, read back by SetHairModelf.
        /// </summary>
        public float GetHairModelf()
        {
            return (int)_appearance.HairType;
        }


        /// <summary>
        /// Steps the hair type up by one, stopping at Count - 1.
        /// </summary>
        public void IncrementHairModel()
        {
            _appearance.HairType = (HairModelType)Math.Min((int)Appearance.HairType + 1, (int)HairModelType.Count - 1);
        }


        /// <summary>
        /// Steps the hair type down by one, stopping at Male_Short.
        /// </summary>
        public void DecrementHairModel()
        {
            _appearance.HairType = (HairModelType)Math.Max((int)Appearance.HairType - 1, (int)HairModelType.Male_Short);
        }


        public void BuildHairModelString(ref StringBuilder value)
        {
            value.Append(CharacterModelManager.HairModelTypeNames[(int)_appearance.HairType]);
        }


        /// <summary>
        /// Rounded and clamped the same way, with Male_Beard as the lower bound. No variation field
        /// depends on it.
        /// </summary>
        public void SetFacialHairTypef(float val)
        {
            _appearance.FacialHairType = (FacialHairType)MathUtil.Clamp((int)(val + 0.5f),
                (int)FacialHairType.Male_Beard, (int)FacialHairType.Count - 1);
        }


        public float GetFacialHairTypef()
        {
            return (int)_appearance.FacialHairType;
        }


        /// <summary>
        /// Steps the facial hair type up by one, stopping at Count - 1.
        /// </summary>
        public void IncrementFacialHairType()
        {
            _appearance.FacialHairType = (FacialHairType)Math.Min((int)Appearance.FacialHairType + 1, (int)FacialHairType.Count - 1);
        }


        public void DecrementFacialHairType()
        {
            _appearance.FacialHairType = (FacialHairType)Math.Max((int)Appearance.FacialHairType - 1, (int)FacialHairType.Male_Beard);
        }


        public void BuildFacialHairTypeString(ref StringBuilder value)
        {
            value.Append(CharacterModelManager.FacialHairTypeNames[(int)_appearance.FacialHairType]);
        }
        #endregion


        #region Infection
        /// <summary>
        /// Ranges over None..Count - 1.
        /// </summary>
        public void IncrementInfectionType()
        {
            Infection = (InfectionType)Math.Min((int)Infection + 1, (int)InfectionType.Count - 1);
        }


        public void DecrementInfectionType()
        {
            Infection = (InfectionType)Math.Max((int)Infection - 1, (int)InfectionType.None);
        }


        /// <summary>
        /// Indexes InfectionTypeNames by the infection's integer value.
        /// </summary>
        public void BuildInfectionTypeString(ref StringBuilder value)
        {
            value.Append(CharacterModelManager.InfectionTypeNames[(int)Infection]);
        }
        #endregion


        #region Role
        /// <summary>
        /// The upper bound here is Role.Count itself, one step past the Count - 1 limit the other
        /// adjusters use.
        /// </summary>
        public void IncrementRole()
        {
            Role = (Role)Math.Min((int)Role + 1, (int)Role.Count);
        }


        public void DecrementRole()
        {
            // Stops at Role.None.
            Role = (Role)Math.Max((int)Role - 1, (int)Role.None);
        }


        public void BuildRoleString(ref StringBuilder value)
        {
            // Indexes Community.RoleNames by the role's integer value.
            value.Append(Community.RoleNames[(int)Role]);
        }
        #endregion


        #region Rank
        /// <summary>
        /// Goes through SetRank rather than assigning Rank, so any work SetRank does also runs.
        /// Range is None..Count.
        /// </summary>
        public void IncrementRank()
        {
            SetRank((Rank)Math.Min((int)Rank + 1, (int)Rank.Count));
        }


        public void DecrementRank()
        {
            // Also routed through SetRank, with a floor of Rank.None.
            SetRank((Rank)Math.Max((int)Rank - 1, (int)Rank.None));
        }


        public void BuildRankString(ref StringBuilder value)
        {
            value.Append(Community.RankNames[(int)Rank]);
        }
        #endregion


        public bool GetDontWander()
        {
            return DontWander;
        }


        public void SetDontWander(bool on)
        {
            DontWander = on;
        }


        public bool GetPlayDead()
        {
            return PlayDead;
        }


        public void SetPlayDead(bool on)
        {
            PlayDead = on;
        }


        private Animation _animation = Animation.None;
        private Animation _upperBodyAnimation = Animation.None;
        /// <summary>
        /// Both timestamps start a year before time zero, so an elapsed-time check against session
        /// time starts out well above a year.
        /// </summary>
        private TimeSpan _lastDirectControlInputActionTime = TimeSpan.FromDays(-365.0);
        private TimeSpan _lastPlayerCommandTime = TimeSpan.FromDays(-365.0);

        public bool PlantNewCrops = true;
        public TerrainCoord HangOutLocation = TerrainCoord.Invalid;
        public TerrainCoord InitialHangOutLocation = TerrainCoord.Invalid;
        public TerrainCoord FarmerCropLocation = TerrainCoord.Invalid;
        public TerrainCoord GuardTowerLocation = TerrainCoord.Invalid;
        public TerrainCoord GathererGatherTarget = TerrainCoord.Invalid;
        public TerrainCoord GathererGatherDepot = TerrainCoord.Invalid;
        /// <summary>
        /// Serialised in Reflect along with the location fields above.
        /// </summary>
        private List<TerrainCoord> _route = new List<TerrainCoord>();

        /// <summary>
        /// The default, Dead, keeps Init and Delete from touching any think bucket. Any other value
        /// indexes ThinkBuckets directly.
        /// </summary>
        public ThinkPriority ThinkPriorityBucket = ThinkPriority.Dead;
        public List<Injury> Injuries = new List<Injury>();
        public List<QueuedSpeech> QueuedSpeeches = new List<QueuedSpeech>();
        public List<SpeechMemory> SpokenSpeeches = new List<SpeechMemory>();
        public List<SpeechEmoticon> SpeakingEmoticons = new List<SpeechEmoticon>();
        /// <summary>
        /// The value -1 means no slot. Init indexes the building's slot definitions with this value
        /// whenever InsideBuilding is set, so it must be a valid index then.
        /// </summary>
        public int InsideBuildingSlotIndex = -1;
        public EquipmentContainer Inventory = new EquipmentContainer();
        /// <summary>
        /// Both icon indices start at -1 and are handed back to their pools, together with Id, in
        /// ReleaseIcons.
        /// </summary>
        public int _iconIndex = -1;
        public int _fullIconIndex = -1;
        public int MaxMemories = 32;

        private List<TileObject> _visibleObjects = new List<TileObject>();
        private int _boneTransformsLastCalculatedInUpdateFrame = -1;
        private float BlinkStartTime = float.MinValue;
        private int _lastUpdateFacialExpressionFrame = int.MinValue;


        #region Construction and Loading
        /// <summary>
        /// Only allocates the per-character containers and defaults: every skill cap starts at 5
        /// and the character starts alive. Registration with the session happens later, in Init.
        /// </summary>
        public Character()
        {
            GraphicsDevice device = GameImpl.Instance.GraphicsDevice;
            ContentManager content = GameImpl.Instance.Content;

            _appearance = new CharacterAppearance();
            _animationPlayer = new AnimationPlayer();

            Targets = new Dictionary<TileObject, Target>();

            Memories = new List<Memory>();

            AStarRequester = new AStarRequester();

            Skillset.StrengthCap = 5;
            Skillset.FirearmsCap = 5;
            Skillset.ConstructionCap = 5;
            Skillset.FarmingCap = 5;
            Skillset.MedicineCap = 5;
            Alive = true;
        }


        /// <summary>
        /// A real name is used only when both name hashes are non-zero. Otherwise the label depends
        /// on whether the character is a zombie.
        /// </summary>
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            if (FirstNameHash != 0 && SurnameHash != 0)
            {
                // The full name is shown if the player knows it, if the caller passes noStrangers,
                // or if the session is in the editor. Otherwise "Stranger" is shown.
                if (NameKnown || noStrangers || Session.Instance.Editor)
                {
                    // Display first and last name
                    sb.Append(GameImpl.Translate(FirstNameHash));
                    // Separator between the translated first name and surname.
                    sb.Append(' ');
                    sb.Append(GameImpl.Translate(SurnameHash));
                }
                else
                {
                    // Display only "Stranger" as name
                    sb.Append(GameImpl.Translate(NAME_Stranger));
                }
            }
            else if (Zombie)
            {
                // Display "Zombie" if we don't know who they are
                sb.Append(GameImpl.Translate(NAME_Zombie));
            }
            else
            {
                // Display "Looter" if we don't know who they are
                sb.Append(GameImpl.Translate(NAME_Looter));
            }
        }


        /// <summary>
        /// A strain label is appended only for infections strictly between None and Invisible. None
        /// and Invisible fall through to the base class text.
        /// </summary>
        public override void BuildSubDisplayName(StringBuilder sb)
        {
            if (Infection > InfectionType.None && Infection < InfectionType.Invisible)
            {
                switch (Infection)
                {
                    case InfectionType.Green:
                        sb.Append(GameImpl.Translate(HUD_GreenStrain));
                        break;

                    case InfectionType.Blue:
                        sb.Append(GameImpl.Translate(HUD_BlueStrain));
                        break;

                    case InfectionType.Red:
                        sb.Append(GameImpl.Translate(HUD_RedStrain));
                        break;

                    case InfectionType.Black:
                        sb.Append(GameImpl.Translate(HUD_WhiteStrain));
                        break;
                }
            }
            else
            {
                base.BuildSubDisplayName(sb);
            }
        }


        /// <summary>
        /// Position, facing and last update time must be set before Init, because Init builds the
        /// world transform and may add the character to the terrain from that position.
        /// </summary>
        public static Character Spawn(TerrainCoord tile, float facing_angle)
        {
            Character character = new Character();
            character._position = Terrain.Instance.GetTileCentrePos(tile);
            // The desired angle matches the current facing, so the character has no turn pending
            // when spawned.
            character._facingAngle = character.DesiredFacingAngle = facing_angle;
            character.LastUpdateTime = Session.Instance.Time;
            character.Init();
            return character;
        }


        /// <summary>
        /// Called both after Spawn and after a loaded character is created. base.Init runs first,
        /// then session registration, then the animation player last.
        /// </summary>
        public override void Init()
        {
            base.Init();

            Session session = Session.Instance;
            session.CharacterManager.Add(this);

            // A character in the Dead bucket is not added to any think bucket, matching the skip
            // in Delete.
            if (ThinkPriorityBucket != ThinkPriority.Dead)
                session.CharacterManager.ThinkBuckets[(int)ThinkPriorityBucket].Add(this);

            // Only a character with no animation gets the idle default. A character restored
            // through Reflect keeps its saved animation.
            if (_animation == Animation.None)
            {
                TryStartAnimation(Animation.Idle1, Animation.CarryEquipment, Reaction.None, null,
                    AnimationVariation.Count);
            }

            UpdateWorldTransformAndBounds();

            // A character goes onto the terrain only if it is outside any building, or in an
            // inhabitant slot marked External, and only if it has not disappeared.
            if (InsideBuilding == null || InsideBuilding.GetInhabitantSlotDefs()[InsideBuildingSlotIndex].External)
            {
                if (!Disappeared)
                    AddToTerrain();
            }

            // Trigger zones are joined only once the session state is Loaded. During loading, this
            // step is skipped here.
            if (session.State == SessionState.Loaded)
                RegisterWithTriggerZones();

            _animationPlayer.Init(this);
        }


        /// <summary>
        /// Each pool receives the character's Id together with the index.
        /// </summary>
        public void ReleaseIcons()
        {
            FaceIconPool.ReleaseRenderTarget(_iconIndex, Id);
            FullIconPool.ReleaseRenderTarget(_fullIconIndex, Id);
        }


        /// <summary>
        /// Reverses Init and Spawn. Goal and speech are cleared, the voice sound is stopped, the
        /// character leaves its community, trigger zones and terrain, then its think bucket and the
        /// manager, its inventory items are deleted, and base.Delete runs last.
        /// </summary>
        public override void Delete()
        {
            Goal = null;

            // Passing true to OnSpeechFinished ends a speech that is still playing while the
            // character is deleted.
            if (Speaking != null)
                OnSpeechFinished(true);

            ClearVelocityXZ();

            ReleaseIcons();

            // The sound instance is stopped before Dispose, and the field is nulled so a second
            // Delete skips it.
            if (_voiceSoundInstance != null)
            {
                _voiceSoundInstance.Stop();
                _voiceSoundInstance.Dispose();
                _voiceSoundInstance = null;
            }

            if (Community != null)
                Community.RemoveMember(this);

            UnregisterFromTriggerZones();
            RemoveFromTerrain();

            if (ThinkPriorityBucket != ThinkPriority.Dead)
                Session.Instance.CharacterManager.ThinkBuckets[(int)ThinkPriorityBucket].Remove(this);

            Session.Instance.CharacterManager.Remove(this);

            Inventory.DeleteAll();

            base.Delete();
        }


        /// <summary>
        /// Used because CharacterKitBashing calls this. Now it doesn't create fake CharacterData objects.
        /// </summary>
        public void SetupFakeCharacter(CharacterData data)
        {
            // The unique ID is stored as the JenkinsHash of the data's string ID, the form
            // _uniqueID is compared in elsewhere, for example in CanBuild.
            _uniqueID = StringUtil.JenkinsHash(data.UniqueID);
            Appearance = data.Appearance;
        }


        /// <summary>
        /// The same method both writes and reads, so the order of Add calls is the save format.
        /// Moving, removing or inserting a call changes how every later field lines up. Newer
        /// fields use AddAfter with a version number, or an explicit IsDeserialising and Version
        /// check.
        /// </summary>
        public override void Reflect(Reflector reflector)
        {
            base.Reflect(reflector);

            reflector.Add(ref _position);
            reflector.Add(ref _oldPosition);
            reflector.Add(ref _velocityXZ);
            reflector.Add(ref _facingAngle);

            // Data older than v230 has no _lastGoodTile entry, so nothing is read for it. The
            // field is filled from Tile, after _position has already been read.
            if (reflector.IsDeserialising && (reflector.Version < GameVersion.v230))
                _lastGoodTile = Tile;
            else
                reflector.Add(ref _lastGoodTile);

            reflector.Add(ref DesiredFacingAngle);
            reflector.Add(ref FirstNameHash);
            reflector.Add(ref SurnameHash);
            reflector.Add(ref NameKnown);

            if (reflector.IsDeserialising)
            {
                // Only when reading data older than version 219, and only for the character with
                // Id 9322 whose name hashes match, is _uniqueID overwritten.
                if ((reflector.Version < 219)
                    && Id == 9322 && FirstNameHash == FIRSTNAME_Hiram && SurnameHash == SURNAME_Parker)
                {
                    _uniqueID = UNIQUEID_HiramParker;
                }
            }

            // The appearance and animation player are passed as existing objects, not by ref, so
            // they are filled in place.
            reflector.Add<CharacterAppearance>(_appearance);
            reflector.Add<AnimationPlayer>(_animationPlayer);
            reflector.Add(ref _animation);
            reflector.Add(ref _upperBodyAnimation);
            reflector.Add(ref _reaction);
            reflector.Add<Character>(ref InteractionCharacter);
            reflector.Add(ref DontSimulateSurvivalFactorsUntilDiscovered);
            reflector.Add(ref DontSimulateSurvivalFactorsUntilJoinCommunity);
            reflector.Add(ref Beheaded);
            reflector.Add(ref Voted);
            reflector.Add(ref EmbargoLifted);
            reflector.Add(ref AskedAboutKitWakeman);
            reflector.Add(ref BackgroundKnown);
            reflector.Add(ref InjuryRemarkedOn);
            reflector.Add(ref InfectionRemarkedOn);
            reflector.Add(ref Trader);
            reflector.Add(ref Boxer);
            reflector.Add<Character>(ref SparringPartner);
            reflector.Add(ref KnownBoxer);

            // In the editor, KnownBoxer is always cleared on load, whatever the saved value was.
            if (reflector.IsDeserialising)
            {
                // Because all sparring can not be done for the in-game, so has to reflect from json. 
                if (Session.Instance.Editor)
                    KnownBoxer = false;

                // If the game is more then weeks, those who are definitly boxers in the json file but boxer property is not true(because it is new feature)
                // set the property explicitely to ensure. 
                if (reflector.Version < GameVersion.v220)
                {
                    // Runs after Boxer has been read, so for data older than v220 it overrides the
                    // saved value with true for the listed Ids. Other Ids keep what was read.
                    switch (Id)
                    {
                        case 11600:
                        case 11667:
                        case 12301:
                        case 12303:
                        case 9915:
                        case 9919:
                        case 14147:
                        case 14151:
                        case 21626:
                        case 21631:
                        case 21652:
                        case 7029:
                        case 7030:
                        case 7290:
                        case 10315:
                        case 10316:
                        case 10317:
                        case 4278:
                        case 22119:
                            Boxer = true;
                            break;
                    }
                }
            }

            reflector.Add(ref ReservedGoldAmount);
            reflector.Add(ref God);
            reflector.Add(ref Encumbered);
            reflector.Add(ref CachedInventoryWeight);

            #region Survival factors
            reflector.Add(ref Sleeping);
            reflector.Add(ref BloodLoss);
            reflector.Add(ref Fatigue);
            reflector.AddAfter(ref Adrenaline, 203);
            reflector.Add(ref Hunger);
            reflector.Add(ref Thirst);
            reflector.Add(ref SleepDeprivation);
            reflector.Add(ref BloodSugar);
            reflector.Add(ref LungCancer);
            reflector.Add(ref InfectionProgression);
            reflector.Add(ref AimingAccuracy);

            reflector.Add(ref Infection);
            reflector.AddAfter(ref InvisibleStrainJustActivated, 217);

            reflector.Add(ref DontWander);
            reflector.Add(ref PlayDead);
            reflector.Add(ref Alive);
            reflector.Add(ref Disappeared);
            reflector.Add(ref TimeOfDeath);

            #region Targets
            // The count is written before the entries. On reading, each Target reflects itself,
            // and only those whose Object is non-null are kept, so Targets can end up with fewer
            // entries than the count. Two entries with the same Object would make Dictionary.Add
            // throw.
            int targetsCount = Targets.Count;
            reflector.Add(ref targetsCount);
            if (reflector.IsDeserialising)
            {
                for (int i = 0; i < targetsCount; ++i)
                {
                    Target target = new Target();
                    target.Reflect(reflector);
                    if (target.Object != null)
                        Targets.Add(target.Object, target);
                }
            }
            else
            {
                // Writing follows the dictionary's enumeration order. Reading adds entries back in
                // that same order.
                foreach (KeyValuePair<TileObject, Target> kvp in Targets)
                    kvp.Value.Reflect(reflector);
            }
            #endregion

            // FaceTarget and _goal are reflected with this character passed as the owner.
            reflector.Add(ref FaceTarget, this);
            reflector.Add<Memory>(ref Memories);
            reflector.Add(ref Personality);
            Skillset.Reflect(reflector);
            reflector.Add<Community>(ref Community);
            reflector.Add<Community>(ref InitialCommunity);
            reflector.Add(ref SquadId);
            reflector.Add(ref Role);
            reflector.AddAfter(ref PlantNewCrops, 231);
            reflector.Add(ref HangOutLocation);
            reflector.Add(ref InitialHangOutLocation);
            reflector.Add(ref FarmerCropLocation);
            reflector.Add(ref GuardTowerLocation);
            reflector.Add(ref GathererGatherTarget);
            reflector.Add(ref GathererGatherDepot);
            reflector.Add(ref GathererResourceType);
            reflector.Add(ref Rank);
            reflector.Add(ref CanFollowPlayer);
            reflector.Add<Character>(ref SquadLeader);
            reflector.AddGameObjectRefList<Character>(ref Followers);
            reflector.Add(ref FollowMeMoveFrame);
            reflector.Add(ref FollowMePosXZ);
            reflector.Add(ref FollowMeDirAngle);
            reflector.Add<TileObject>(ref ScriptedGoalMarker);
            reflector.Add(ref RecentActivityType);
            reflector.Add(ref RecentActivityTime);
            reflector.Add<Character>(ref RecentActivityWith);
            reflector.Add<TerrainCoord>(ref _route);
            reflector.Add(ref _movementType);
            reflector.Add(ref WantAvoidance);
            reflector.Add(ref ThinkPriorityBucket);
            reflector.Add(ref ThinkPriorityBucketTime);
            reflector.Add(ref LastUpdateTime);
            reflector.Add(ref InCombat);
            reflector.Add(ref UnderAttackRefCount);
            reflector.Add<Injury>(ref Injuries);
            reflector.Add<FireEffect>(ref _fireEffect);
            reflector.Add<QueuedSpeech>(ref QueuedSpeeches);
            reflector.Add<SpeechMemory>(ref SpokenSpeeches);
            reflector.Add(ref Speaking);
            reflector.Add(ref SpeechStartTime);
            reflector.Add(ref SpeakingText);
            reflector.Add<SpeechEmoticon>(ref SpeakingEmoticons);
            reflector.Add(ref _speechAnimStarted);
            reflector.Add<Equipment>(ref _equipedItem);
            reflector.Add(ref DesiredEquipedWeaponType);
            // Inventory is passed as an object, not by ref, so its existing container is filled in
            // place.
            reflector.Add<EquipmentContainer>(Inventory);
            reflector.Add(ref RestockTime);
            reflector.Add(ref _goal, this);
            #endregion 

            #region Direct control fields
            // Direct control
            reflector.Add(ref _directControlled);
            reflector.Add(ref _directControlledMajorAIDisabled);
            reflector.Add(ref _lastDirectControlInputActionTime);
            reflector.Add(ref _lastPlayerCommandTime);
            reflector.Add(ref _directControlledUpperBodyState);
            reflector.Add(ref _movementSpeed);

            // Fading in and out
            reflector.Add(ref Fade);
            reflector.Add(ref FadeTarget);
            reflector.Add(ref FadeTime);

            // Building
            reflector.Add<Building>(ref _insideBuilding);
            reflector.Add(ref InsideBuildingSlotIndex);
            #endregion
        }
        #endregion


        #region Infection related helpers

        /// <summary>
        /// Injury infection types are compared by their integer values, so the highest enum value
        /// among the injuries wins. With no injuries, the colour for None is returned.
        /// </summary>
        public Color GetInfectionDisplayColor()
        {
            // Get highest severity of infection from injuries
            InfectionType infectionType = InfectionType.None;
            for (int i = 0; i < Injuries.Count; ++i)
                infectionType = (InfectionType)Math.Max((int)infectionType, (int)Injuries[i].InfectionType);

            return InfectionCol[(int)infectionType];
        }


        /// <summary>
        /// Uses the character's own Infection value, not its injuries' infections, to index
        /// InfectionCol.
        /// </summary>
        public override Color GetSubDisplayCol()
        {
            // Doesn't just get Injuries' infection anymore
            // Check on the type, not the area.

            return InfectionCol[(int)Infection];
        }


        /// <summary>
        /// True as soon as one injury carries any infection other than None.
        /// </summary>
        public bool HasAnyInfectedInjuries()
        {
            for (int i = 0; i < Injuries.Count; ++i)
            {
                if (Injuries[i].InfectionType != InfectionType.None)
                    return true;
            }

            return false;
        }

        public bool HasInjuryWithInfectionType(InfectionType infectionType)
        {
            for (int i = 0; i < Injuries.Count; ++i)
            {
                if (Injuries[i].InfectionType == infectionType)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Counts an injury as unbandaged when its bandage level is below skillLevel. With the
        /// default of 0, only levels below zero, such as -1, count. With skillLevel 3, an injury
        /// bandaged at level 2 still counts.
        /// </summary>
        public bool HasUnbandagedInjury(int skillLevel = 0)
        {
            for (int i = 0; i < Injuries.Count; ++i)
            {
                if (Injuries[i].BandagedSkillLevel < skillLevel)
                    return true;
            }

            return false;
        }


        public bool HasInjury(InjuryLocation location)
        {
            for (int i = 0; i < Injuries.Count; ++i)
            {
                if (Injuries[i].Location == location)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Takes the latest InjuryTime among injuries with bandage level -1 and subtracts it from
        /// the session time. For example, injuries at 10 and 25 minutes with the time at 40 give 15
        /// minutes. With no such injury the start stays at zero, so the full session time is
        /// returned.
        /// </summary>
        public TimeSpan GetNewestUnbandagedInjuryAge()
        {
            TimeSpan newestInjuryTime = TimeSpan.Zero;

            for (int i = 0; i < Injuries.Count; ++i)
            {
                if (Injuries[i].BandagedSkillLevel == -1)
                {
                    TimeSpan injuryTime = Injuries[i].InjuryTime;
                    newestInjuryTime = TimeSpan.FromTicks(Math.Max(injuryTime.Ticks, newestInjuryTime.Ticks));
                }
            }

            return Session.Instance.Time - newestInjuryTime;
        }


        /// <summary>
        /// Same calculation over injuries carrying any infection. Without one, it returns the whole
        /// session time.
        /// </summary>
        public TimeSpan GetNewestInfectedInjuryAge()
        {
            TimeSpan newestInjuryTime = TimeSpan.Zero;

            for (int i = 0; i < Injuries.Count; ++i)
            {
                if (Injuries[i].InfectionType != InfectionType.None)
                {
                    TimeSpan injuryTime = Injuries[i].InjuryTime;
                    newestInjuryTime = TimeSpan.FromTicks(Math.Max(injuryTime.Ticks, newestInjuryTime.Ticks));
                }
            }

            return Session.Instance.Time - newestInjuryTime;
        }


        /// <summary>
        /// True if any single injury is burning.
        /// </summary>
        public override bool IsBurning()
        {
            for (int i = 0; i < Injuries.Count; ++i)
            {
                if (Injuries[i].Burning)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the lowest bandage level among injuries at that location. This is -1 if any of
        /// them is unbandaged, and int.MaxValue if there is no injury there.
        /// </summary>
        public int GetInjuryBandageLevel(InjuryLocation location)
        {
            int bandageLevel = int.MaxValue;

            for (int i = 0; i < Injuries.Count; ++i)
            {
                if (Injuries[i].Location == location
                    && Injuries[i].BandagedSkillLevel < bandageLevel)
                {
                    bandageLevel = Injuries[i].BandagedSkillLevel;
                }
            }

            return bandageLevel;
        }
        #endregion


        #region Skills and Survival Status

        /// <summary>
        /// Either arm counts.
        /// </summary>
        public bool HasArmInjury()
        {
            return HasInjury(InjuryLocation.LeftArm) || HasInjury(InjuryLocation.RightArm);
        }

        /// <summary>
        /// Either leg counts.
        /// </summary>
        public bool HasLegInjury()
        {
            return HasInjury(InjuryLocation.LeftLeg) || HasInjury(InjuryLocation.RightLeg);
        }


        /// <summary>
        /// Only zombies limp; everyone else always gets WalkForward. Only Bullet damage on the
        /// legs counts. For example, a Blue zombie with 0.03 on each leg totals 0.06, which passes
        /// the 0.05 threshold, and ties favour the left leg.
        /// </summary>
        public Animation GetWalkInjuredAnim()
        {
            if (Zombie)
            {
                // zombie can walk even when it was wounded.
                float totalLeftLegInjuryAmount = 0.0f;
                float totalRightLegInjuryAmount = 0.0f;
                for (int i = 0; i < Injuries.Count; ++i)
                {
                    Injury injury = Injuries[i];
                    switch (injury.Location)
                    {
                        case InjuryLocation.LeftLeg:
                            if (Injuries[i].Type == InjuryType.Bullet)
                                totalLeftLegInjuryAmount += Injuries[i].DamageAmount;
                            break;

                        case InjuryLocation.RightLeg:
                            if (Injuries[i].Type == InjuryType.Bullet)
                                totalRightLegInjuryAmount += Injuries[i].DamageAmount;
                            break;
                    }
                }

                // Any infection value not listed below, None included, keeps this default
                // threshold.
                float walkInjuredThreshold = 0.001f;

                switch (Infection)
                {
                    case InfectionType.Green:
                        walkInjuredThreshold = 0.001f;
                        break;

                    case InfectionType.Blue:
                        walkInjuredThreshold = 0.05f;
                        break;

                    case InfectionType.Red:
                        walkInjuredThreshold = 0.1f;
                        break;

                    case InfectionType.Black:
                        walkInjuredThreshold = 0.1f;
                        break;

                    case InfectionType.Invisible:
                        walkInjuredThreshold = 0.5f;
                        break;
                }

                // For example, a Red zombie with 0.04 on the left leg and 0.07 on the right totals
                // 0.11, which reaches 0.1, and gets the right-leg limp.
                if (totalLeftLegInjuryAmount + totalRightLegInjuryAmount >= walkInjuredThreshold)
                {
                    if (totalLeftLegInjuryAmount >= totalRightLegInjuryAmount)
                        return Animation.WalkInjured_LeftLeg; // left leg is at least as injured as the right
                    else
                        return Animation.WalkInjured_RightLeg; // right leg is more injured
                }
            }

            return Animation.WalkForward;
        }


        /// <summary>
        /// Since only zombies can get a limp animation, this is false for every other character.
        /// </summary>
        public bool ShouldLimp()
        {
            return GetWalkInjuredAnim() != Animation.WalkForward;
        }


        /// <summary>
        /// Is able to participate in boxing activity. 
        /// </summary>
        /// <returns></returns>
        public bool IsBoxerReadyToFight()
        {
            // A boxer qualifies only with no blood loss at all and an empty injury list.
            if (!Boxer)
                return false;
            //likely to inflict an injury.
            if (BloodLoss > 0.0f)
                return false;
            //has already got an injury.
            if (Injuries.Count > 0)
                return false;

            return true;
        }


        /// <summary>
        /// The list is cleared first, then filled. Each injured limb adds -1 once, however many
        /// injuries it has: two left-arm wounds give one Firearms -1, and both arms give -2.
        /// Injuries at other locations add nothing. Every inventory item then appends its own
        /// effects.
        /// </summary>
        public void GetSkillEffects(List<SkillEffect> skillEffects)
        {
            skillEffects.Clear();

            bool leftArmAdded = false;
            bool rightArmAdded = false;
            bool leftLegAdded = false;
            bool rightLegAdded = false;

            for (int i = 0; i < Injuries.Count; ++i)
            {
                Injury injury = Injuries[i];
                switch (injury.Location)
                {
                    case InjuryLocation.LeftArm:
                        if (!leftArmAdded)
                            skillEffects.Add(new SkillEffect(SkillType.Firearms, -1));
                        leftArmAdded = true;
                        break;

                    case InjuryLocation.RightArm:
                        if (!rightArmAdded)
                            skillEffects.Add(new SkillEffect(SkillType.Firearms, -1));
                        rightArmAdded = true;
                        break;

                    case InjuryLocation.LeftLeg:
                        if (!leftLegAdded)
                            skillEffects.Add(new SkillEffect(SkillType.Strength, -1));
                        leftLegAdded = true;
                        break;

                    case InjuryLocation.RightLeg:
                        if (!rightLegAdded)
                            skillEffects.Add(new SkillEffect(SkillType.Strength, -1));
                        rightLegAdded = true;
                        break;
                }
            }

            int count = Inventory.Count;
            for (int i = 0; i < count; ++i)
                Inventory.GetItem(i).GetSkillEffects(skillEffects);
        }


        public int GetSkillLevelWithEffects(SkillType skillType)
        {
            return GetSkillLevelWithEffects(skillType, null);
        }


        /// <summary>
        /// Reuses the _skillEffects field as a scratch list, which GetSkillEffects clears, so each
        /// call overwrites it. includeItem's effects are appended after the inventory's. For
        /// example, Firearms level 3 with both arms injured (-2) and an item giving +1 yields 2.
        /// The result is always clamped to 0..cap.
        /// </summary>
        public int GetSkillLevelWithEffects(SkillType skillType, Equipment includeItem)
        {
            // Get level with potential modifier
            int skillLevel = Skillset.GetLevel(skillType);
            int cap = Skillset.GetCap(skillType);

            GetSkillEffects(_skillEffects);

            if (includeItem != null)
                includeItem.GetSkillEffects(_skillEffects);

            int skillInc = 0;

            for (int i = 0; i < _skillEffects.Count; ++i)
            {
                if (_skillEffects[i].SkillType == skillType)
                    skillInc += _skillEffects[i].Effect;
            }

            skillLevel += skillInc;

            return Math.Max(0, Math.Min(skillLevel, cap));
        }


        /// <summary>
        /// The SolarPanelFridge depends only on which character is asking and whether its quest is
        /// discovered. Construction skill is not checked for it.
        /// </summary>
        public bool CanBuild(Buildable buildable)
        {
            if (buildable.Type == GameObjectType.SolarPanelFridge)
            {
                return (_uniqueID == UNIQUEID_AliceIvers || _uniqueID == UNIQUEID_JoeWheeler)
                    && StoryManager.Instance.IsQuestDiscovered(ActiveQuest.QUEST_BuildSolarPanelFridge);
            }
            else
                return GetSkillLevelWithEffects(SkillType.Construction) >= buildable.Level;
        }


        /// <summary>
        /// Nothing happens at the top level. Otherwise the next level's ProgressionToLevel entry is
        /// passed to AddProgress as the amount.
        /// </summary>
        public void IncrementSkillLevel(SkillType skillType)
        {
            int currentSkillLevel = Skillset.GetLevel(skillType);
            if (currentSkillLevel < (int)SkillLevel.Num - 1)
            {
                float bringToProgression = Skillset.ProgressionToLevel[currentSkillLevel + 1];
                Skillset.AddProgress(this, skillType, bringToProgression);
            }
        }


        /// <summary>
        /// The divisor is 6, so Firearms level 0 keeps the full penalty, level 3 halves it, and
        /// level 5 keeps a sixth. A 0.3 penalty at level 3 removes 0.15. Accuracy never goes below
        /// zero.
        /// </summary>
        public void ApplyAimingPenalty(float penalty)
        {
            // 20% aiming increase per level of firearms
            penalty *= (1.0f - GetSkillLevelWithEffects(SkillType.Firearms) / 6.0f);
            AimingAccuracy = Math.Max(AimingAccuracy - penalty, 0.0f);
        }


        public float GetAccuracy()
        {
            return AimingAccuracy;
        }


        /// <summary>
        /// Level 0 gives 1.0, level 5 gives 2.0.
        /// </summary>
        public float GetFirearmsDamageModifier()
        {
            return 1.0f + (GetSkillLevelWithEffects(SkillType.Firearms) / 5.0f);
        }


        /// <summary>
        /// Strength scales much more steeply than firearms: level 2 gives 2.6 and level 5 gives
        /// 5.0. Once fatigue minus adrenaline reaches ExhaustedFatigueLevel, the value drops to a
        /// tenth, so 2.6 becomes 0.26.
        /// </summary>
        public float GetMeleeDamageModifier()
        {
            // Check for exhausted
            float meleeDamageModifier = 1.0f + (GetSkillLevelWithEffects(SkillType.Strength) / 5.0f) * 4.0f;

            if (GetFatigueMinusAdrenaline() >= ExhaustedFatigueLevel)
                meleeDamageModifier *= 0.1f;

            return meleeDamageModifier;
        }
        #endregion


        #region Inventory
        public override EquipmentContainer GetInventory()
        {
            return Inventory;
        }


        /// <summary>
        /// Interpolates by strength / 5, so strength 0 gives the minimum weight and strength 5 the
        /// maximum.
        /// </summary>
        public float GetMaxInventoryWeightWithoutBackpack()
        {
            return MathHelper.Lerp(MaxInventoryWeightAtMinStrength,
                MaxInventoryWeightAtMaxStrength,
                (GetSkillLevelWithEffects(SkillType.Strength) / 5.0f));
        }


        /// <summary>
        /// The carrying limit is the strength-based weight plus the carry effect of the backpack
        /// GetBestBackpack picks for the current strength.
        /// </summary>
        public override float GetMaxInventoryWeight()
        {
            float maxWeight = GetMaxInventoryWeightWithoutBackpack();

            int strength = GetSkillLevelWithEffects(SkillType.Strength);
            Equipment backpack = Inventory.GetBestBackpack(strength);
            if (backpack != null)
                maxWeight += backpack.GetCarryWeightEffect(strength);

            return maxWeight;
        }


        /// <summary>
        /// Same sum as GetMaxInventoryWeight, but ignoreBackpack is also passed to GetBestBackpack.
        /// </summary>
        public float GetMaxInventoryWeightIgnoringBackpack(Equipment ignoreBackpack)
        {
            float maxWeight = GetMaxInventoryWeightWithoutBackpack();

            int strength = GetSkillLevelWithEffects(SkillType.Strength);
            Equipment backpack = Inventory.GetBestBackpack(strength, ignoreBackpack, null);
            if (backpack != null)
                maxWeight += backpack.GetCarryWeightEffect(strength);

            return maxWeight;
        }


        /// <summary>
        /// Strength is computed with includeItem's skill effects, so the base weight is lerped here
        /// from that strength rather than taken from GetMaxInventoryWeightWithoutBackpack, which
        /// would leave the item out.
        /// </summary>
        public override float GetMaxInventoryWeightIncludingBackpack(Equipment includeItem)
        {
            int strength = GetSkillLevelWithEffects(SkillType.Strength, includeItem);
            float maxWeight = MathHelper.Lerp(MaxInventoryWeightAtMinStrength,
                MaxInventoryWeightAtMaxStrength, strength / 5.0f);

            Equipment backpack = Inventory.GetBestBackpack(strength, null, includeItem);
            if (backpack != null)
                maxWeight += backpack.GetCarryWeightEffect(strength);

            return maxWeight;
        }
        #endregion
    }
    #endregion
}
