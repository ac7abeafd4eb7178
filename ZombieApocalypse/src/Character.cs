#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace ZombieApocalypse
{
    //*****************************
    // Class Character
    //*****************************
    public partial class Character : BasicModelObject
    {
        #region MAIN FUNCTIONS
        //*****************************
        // Function LoadCharacterContent
        //*****************************
        public static void LoadCharacterContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            // Each StopWatchMarker lives only for the scope of its using block, so it brackets
            // just the one construction inside that block, and the two labels time the model
            // manager and the animation manager separately.
            using (StopWatchMarker marker = new StopWatchMarker("CharacterModelManager Load Time"))
            {
                ModelManager = new CharacterModelManager(graphicsDevice, content);
            }

            using (StopWatchMarker marker = new StopWatchMarker("AnimationManager Load Time"))
            {
                AnimationManager = new AnimationManager(graphicsDevice, content);
            }

            // These effects are static fields, so one instance of each is shared by every
            // character.
            _shadowEffect = new SkinnedModelShadowEffect();
            _zOnlyEffect = new SkinnedModelEffect();
            _normalAndDepthEffect = new SkinnedModelEffect();
            _copyEffect = new CopyEffectWrapper();

            // Face icons use a Color surface and full icons use a ColorSRgb surface; both pools
            // are static and must exist before GetIcon or GetFullIcon is called.
            FaceIconPool = new TexturePool(SurfaceFormat.Color, 128, 16);
            FullIconPool = new TexturePool(SurfaceFormat.ColorSRgb, 256, 4);
        }

        //*****************************
        // Function UnloadCharacterContent
        //*****************************
        public static void UnloadCharacterContent()
        {
            // Only the animation manager and the two icon pools are disposed here; ModelManager
            // and the static effects are left untouched.
            AnimationManager.Dispose();
            FaceIconPool.Dispose();
            FullIconPool.Dispose();
        }
        #endregion

        #region VIRTUALS
        //*****************************
        // Function GetGameObjectType
        //*****************************
        public override GameObjectType GetGameObjectType() { return GameObjectType.Character; }

        //*****************************
        // Function IsDestroyed
        //*****************************
        public override bool IsDestroyed() { return !Alive; }

        //*****************************
        // Function IsFlammable
        //*****************************
        public override bool IsFlammable() { return true; }

        //*****************************
        // Function IsExplosionProof
        //*****************************
        public override bool IsExplosionProof() { return false; }
        #endregion

        #region COMMUNITY STATE MANAGEMENT
        //*****************************
        // Function GetCommunityId
        //*****************************
        public override int GetCommunityId()
        {
            // Returns 0 when the character belongs to no community.
            if (Community == null)
                return 0;
            return Community.Id;
        }

        //*****************************
        // Function GetCommunityUniqueID
        //*****************************
        public int GetCommunityUniqueID()
        {
            // The same 0 fallback applies to the community's unique ID when there is no community.
            if (Community == null)
                return 0;
            return Community.GetUniqueID();
        }

        //*****************************
        // Function GetCommunity
        //*****************************
        public override Community GetCommunity()
        {
            return Community;
        }

        //*****************************
        // Function SetCommunity
        //*****************************
        public override void SetCommunity(Community community)
        {
            // Membership changes only through Community.AddMember and RemoveMember, and this
            // method never writes the Community field itself. Passing a new community while
            // already in one calls AddMember on the new one only, with no RemoveMember call on the
            // old one here. Passing null when the character has no community does nothing.
            if (community != null)
            {
                community.AddMember(this);
            }
            else
            {
                if (Community != null)
                {
                    Community.RemoveMember(this);
                }
            }
        }

        //*****************************
        // Function GetRole
        //*****************************
        public Role GetRole()
        {
            return Role;
        }

        //*****************************
        // Function SetRole
        //*****************************
        public void SetRole(Role role) { SetRole(role, false); }
        /// <summary>
        /// The change first undoes whatever the old role committed the goal system to, and only
        /// then stores the new role.
        /// </summary>
        public void SetRole(Role role, bool fromBuildGoal)
        {
            // Setting the same role again returns at once, so no remembered building is dropped.
            if (Role == role)
                return;

            // When leaving the Builder role, a running BuildGoal sub-goal is swapped for the
            // survivor goal's BoredGoal sub-goal, unless fromBuildGoal is true, in which case the
            // running sub-goal stays in place. In both cases the build goal forgets its chosen
            // buildings.
            if (Role == Role.Builder)
            {
                // helper to forget the building decided in the build goal.
                SurvivorGoal surv = _goal as SurvivorGoal;
                // If the character's goal is not a SurvivorGoal, the as-cast yields null, so this
                // cleanup is skipped and the character simply takes the new role.
                if (surv != null)
                {
                    BuildGoal b = surv.FindSubGoalByType(GoalType.BuildGoal) as BuildGoal;
                    if (b != null)
                    {
                        if (b.Active && !fromBuildGoal)
                            surv.SetSubGoal(this, null, surv.FindSubGoalByType(GoalType.BoredGoal));
                        b.ForgetBuildings();
                    }
                }
            }
            else if (Role == Role.Repairing || Role == Role.Capturing)
            {
                // helper to forget the to-be-repaired building decided in the repair goal.
                SurvivorGoal surv = _goal as SurvivorGoal;
                // Repairing and Capturing both use the RepairGoal sub-goal. Its chosen building is
                // cleared through ClearBuilding, which also receives the survivor goal.
                if (surv != null)
                {
                    RepairGoal b = surv.FindSubGoalByType(GoalType.RepairGoal) as RepairGoal;
                    if (b != null)
                    {
                        b.ClearBuilding(this, surv);
                    }
                }
            }

            // The role is assigned only after the cleanup above, because those checks must read
            // the previous role.
            Role = role;
        }

        //*****************************
        // Function GetRank
        //*****************************
        public Rank GetRank()
        {
            return Rank;
        }

        //*****************************
        // Function SetRank
        //*****************************
        public void SetRank(Rank rank)
        {
            // Setting an unchanged rank is a no-op, so the leader slot is not touched.
            if (Rank == rank)
                return;

            // When stepping down from Leader, the community's Leader slot is set to null without
            // checking who currently holds it.
            if (Rank == Rank.Leader)
            {
                if (Community != null)
                    Community.Leader = null;
            }

            Rank = rank;

            // When becoming Leader, any other member recorded as Community.Leader is demoted to
            // Rank.None. Because the Leader slot is compared against each member, that recursive
            // SetRank sees the member's own Leader rank and nulls its community's slot, and this
            // character then takes the slot. Example: A leads and B is promoted; the loop finds A,
            // A.SetRank(None) clears the slot, and B is stored as Leader.
            if (Rank == Rank.Leader)
            {
                // With no community the new rank is still stored, but no leader slot is updated.
                if (Community != null)
                {
                    foreach (Character member in Community.Members)
                    {
                        if (member != this && member == Community.Leader)
                        {
                            member.SetRank(Rank.None);
                        }
                    }
                    Community.Leader = this;
                }
            }
        }
        #endregion
        #region RECENT ACTIVITY
        //*****************************
        // Function SetRecentActivity
        //*****************************
        public void SetRecentActivity(RecentActivityType type, Character with)
        {
            // Records what the character last did, who it was with, and the session time at which
            // it was set.
            RecentActivityType = type;
            RecentActivityTime = Session.Instance.Time;
            RecentActivityWith = with;
        }

        //*****************************
        // Function ClearRecentActivity
        //*****************************
        public void ClearRecentActivity()
        {
            RecentActivityType = RecentActivityType.None;
            // Clearing still stamps the current session time, so RecentActivityTime then records
            // when the activity was cleared.
            RecentActivityTime = Session.Instance.Time;
            RecentActivityWith = null;
        }
        #endregion

        #region PROPERTIES
        //*****************************
        // Function Appearance
        //*****************************
        public CharacterAppearance Appearance
        {
            get { return _appearance; }
            set { _appearance = value; }
        }

        //*****************************
        // Function Zombie
        //*****************************
        public bool Zombie
        {
            // Any infection type other than None makes the character a zombie, whatever the value
            // of Alive.
            get { return Infection != InfectionType.None; }
        }

        //*****************************
        // Function AliveAndNotZombie
        //*****************************
        public bool AliveAndNotZombie
        {
            get { return Alive && !Zombie; }
        }

        //*****************************
        // Function DirectControlledUpperBodyState
        //*****************************
        public DirectControlledUpperBodyState DirectControlledUpperBodyState
        {
            get { return _directControlledUpperBodyState; }
        }

        //*****************************
        // Function Targets
        //*****************************
        public Dictionary<TileObject, Target> Targets { get; private set; }

        //*****************************
        // Function GetInsideBuilding
        //*****************************
        public Building InsideBuilding
        {
            get { return _insideBuilding; }
            private set
            {
                // A change of building marks the visible-tile cache dirty. The null check covers a
                // character whose cache has not been created.
                _insideBuilding = value;
                if (VisibleTilesCache != null)
                    VisibleTilesCache.Dirty = true;
            }
        }

        //*****************************
        // Function EquipedItem
        //*****************************
        public Equipment EquipedItem
        {
            get { return _equipedItem; }
            set
            {
                // Changing the equipped item also marks the visible-tile cache dirty, with the
                // same null guard.
                _equipedItem = value;
                if (VisibleTilesCache != null)
                    VisibleTilesCache.Dirty = true;
            }
        }

        //*****************************
        // Function DesiredEquipedItem
        //*****************************
        public Equipment DesiredEquipedItem
        {
            get
            {
                // When the desired weapon type differs from what is held, the item comes from the
                // inventory, and a desired type of Invalid means nothing, so the result is null.
                // When the types match, the held item is returned, which is null when nothing is
                // held and nothing is desired. Example: holding a pistol with desired type Invalid
                // returns null; with a shotgun type it returns whatever FindItemOfType finds, or
                // null.
                if (CurrentEquipedWeaponType != DesiredEquipedWeaponType)
                {
                    return DesiredEquipedWeaponType != GameObjectType.Invalid ?
                        Inventory.FindItemOfType(DesiredEquipedWeaponType) : null;
                }
                else
                {
                    return EquipedItem;
                }
            }
        }

        //*****************************
        // Function CurrentEquipedWeaponType
        //*****************************
        public GameObjectType CurrentEquipedWeaponType
        {
            get
            {
                // Invalid stands for nothing equipped, which lets this value be compared directly
                // with DesiredEquipedWeaponType.
                return _equipedItem == null ?
                    GameObjectType.Invalid : _equipedItem.GetGameObjectType();
            }
        }
        #endregion

        #region OPERATIONS
        //*****************************
        // Function SetupRestockTime
        //*****************************
        public void SetupRestockTime()
        {
            // Schedules the next restock one in-game day, Sun.DayLength, after the current session
            // time.
            RestockTime = Session.Instance.Time + Sun.DayLength;
        }

        //*****************************
        // Function Restock
        //*****************************
        public void Restock()
        {
            // Stacks are added only while total weight stays 5 below GetMaxInventoryWeight.
            // Traders get 10 random draws and doubled ammo caps; everyone else gets 2. An
            // inventory already at or over that limit receives nothing, but RestockTime is still
            // reset at the end.
            float max_weight = GetMaxInventoryWeight() - 5.0f;
            float cur_weight = Inventory.GetWeight();
            int num_additions = Trader ? 10 : 2;
            if (cur_weight < max_weight)
            {
                for (int i = 0; i < num_additions; i++)
                {
                    Equipment restock_item = null;
                    int max_amt = int.MaxValue;
                    // Rand.Next(7) returns 0 to 6, so each of the seven categories below has an
                    // equal chance on each draw.
                    int rnd = MathUtil.Rand.Next(7);
                    switch (rnd)
                    {
                        case 0:
                            restock_item = new PistolAmmo();
                            // Ammo caps double for traders; for example, pistol ammo allows 70
                            // rounds per draw for a trader and 35 for anyone else.
                            max_amt = Trader ? 35 * 2 : 35;
                            break;

                        case 1:
                            restock_item = new ShotgunShell();
                            max_amt = Trader ? 32 * 2 : 32;
                            break;

                        case 2:
                            restock_item = new AssaultRifleAmmo();
                            max_amt = Trader ? 60 * 2 : 60;
                            break;

                        case 3:
                            restock_item = new SniperRifleAmmo();
                            max_amt = Trader ? 20 * 2 : 20;
                            break;

                        case 4:
                            restock_item = new Gold();
                            // The gold cap is random: Next(2, 30) gives 2 to 29 pieces.
                            max_amt = MathUtil.Rand.Next(2, 30);
                            break;

                        case 5:
                            {
                                max_amt = 1;
                                // Out of ten: 0 to 3 gives bandages (40%, two or three of them,
                                // since Next(2, 4) excludes 4), 4 to 6 gives a green antigen
                                // (30%), 7 to 8 blue (20%) and 9 red (10%). Antigens are capped at
                                // one.
                                int rnd3 = MathUtil.Rand.Next(10);
                                if (rnd3 < 4)
                                {
                                    restock_item = new Bandages();
                                    max_amt = MathUtil.Rand.Next(2, 4);
                                }
                                else if (rnd3 < 7)
                                {
                                    restock_item = new Antigen_Green();
                                }
                                else if (rnd3 < 9)
                                {
                                    restock_item = new Antigen_Blue();
                                }
                                else
                                {
                                    restock_item = new Antigen_Red();
                                }
                                break;
                            }

                        case 6:
                            {
                                // Each of the nine comfort items has an equal chance and is capped
                                // at one.
                                int rnd3 = MathUtil.Rand.Next(9);
                                switch (rnd3)
                                {
                                    case 0: restock_item = new Bible(); break;
                                    case 1: restock_item = new DetectiveNovel(); break;
                                    case 2: restock_item = new ClassicNovel(); break;
                                    case 3: restock_item = new RomanceNovel(); break;
                                    case 4: restock_item = new TastefulEroticaNovel(); break;
                                    case 5: restock_item = new SciFiNovel(); break;
                                    case 6: restock_item = new Cigarettes(); break;
                                    case 7: restock_item = new Wine(); break;
                                    case 8: restock_item = new Chocolates(); break;
                                }
                                max_amt = 1;

                                // Ex: the Whites will buy chocolates for thousands and thousands of gold.
                                // Prevent accumulating piles and piles of chocolates.
                                if (LikesGift(restock_item.GetGameObjectType()))
                                    restock_item = null;

                                break;
                            }
                    }

                    // A draw that produced nothing, such as a gift the character likes, is skipped
                    // and the loop continues to the next draw.
                    if (restock_item != null)
                    {
                        // Each stack gets a weight budget between 2 and 10 (Lerp over
                        // RandomFloat), limited by the remaining room. The budget is then turned
                        // into a count by dividing by the per-unit weight and capping at max_amt.
                        // Example: with 4 kg of room, a random budget of 7 and a unit weight of
                        // 0.1 kg, the 4 kg gives 40 units, capped at 35 for a non-trader's pistol
                        // ammo.
                        float amt_to_add = Math.Min(max_weight - cur_weight, MathHelper.Lerp(2, 10, MathUtil.RandomFloat()));
                        int amt = (int)(amt_to_add / restock_item.GetWeight());
                        amt = Math.Min(amt, max_amt);
                        // If not even one unit fits, break ends the whole restock loop, not just
                        // this draw, so later and possibly lighter draws are not tried.
                        if (amt <= 0)
                            break;
                        restock_item.SetNewAmount(amt);
                        restock_item.Init();
                        this.Inventory.Add(this, restock_item);

                        // The running weight advances by restock_item.Amount as it stands after
                        // SetNewAmount and Init, keeping the room check for the next draw in line
                        // with what was added.
                        cur_weight += restock_item.Amount * restock_item.GetWeight();
                    }
                }
            }

            // RestockTime is reset to zero whether or not anything was added.
            RestockTime = TimeSpan.Zero;
        }
        #endregion
        #region COSMETIC ATTRIBUTES
        /// <summary>
        /// Method-style accessors that read and write the matching public fields directly, with no
        /// checks or side effects.
        /// </summary>
        public bool GetGod() {
            return God;
        }
        public bool GetNameKnown() {
            return NameKnown;
        }
        public bool GetTrader() {
            return Trader;
        }
        public bool GetBoxer() {
            return Boxer;
        }
        public bool GetDontSimulateSurvivalFactorsUntilDiscovered() {
            return DontSimulateSurvivalFactorsUntilDiscovered;
        }
        public bool GetDontSimulateSurvivalFactorsUntilJoinCommunity() {
            return DontSimulateSurvivalFactorsUntilJoinCommunity;
        }
        /// <summary>
        /// Overrides the base member to report this character's ReservedGoldAmount field.
        /// </summary>
        public override int GetReservedGoldAmount() {
            return ReservedGoldAmount;
        }

        public void SetGod(bool v) {
            God = v;
        }
        public void SetNameKnown(bool v) {
            NameKnown = v;
        }
        public void SetTrader(bool v) {
            Trader = v;
        }
        public void SetBoxer(bool v) {
            Boxer = v;
        }
        public void SetDontSimulateSurvivalFactorsUntilDiscovered(bool v) {
            DontSimulateSurvivalFactorsUntilDiscovered = v;
        }
        public void SetDontSimulateSurvivalFactorsUntilJoinCommunity(bool v) {
            DontSimulateSurvivalFactorsUntilJoinCommunity = v;
        }
        public void SetReservedGoldAmount(int v) {
            ReservedGoldAmount = v;
        }
        #endregion

        #region SURVIVAL FACTORS
        const float MaxInventoryWeightAtMinStrength = 20.0f; // kg
        const float MaxInventoryWeightAtMaxStrength = 30.0f; // kg
        public bool Encumbered;
        public float CachedInventoryWeight;
        bool Sleeping;
        public bool IsSleeping() { return Sleeping; }
        /// <summary>
        /// The plain setters below do not bound these meters. Smoke caps LungCancer at 1, Eat caps
        /// BloodSugar at BloodSugarDieLevel, and Eat, Drink and InjectInsulin floor their meters at
        /// 0.
        /// </summary>
        float Fatigue;
        float Adrenaline;
        float BloodLoss;
        float Hunger;
        float Thirst;
        float SleepDeprivation;
        float BloodSugar;
        float LungCancer;
        float InfectionProgression;
        /// <summary>
        /// Approval and respect ratings are bounded to the range -100 to 100 by these constants.
        /// </summary>
        public const float MaxApprovalRating = 100;
        public const float MinApprovalRating = -100;
        public const float MaxRespectRating = 100;
        public const float MinRespectRating = -100;
        public float GetBloodLoss() {
            return this.BloodLoss;
        }
        public float GetFatigue() {
            return this.Fatigue;
        }
        public float GetAdrenaline() {
            return this.Adrenaline;
        }
        public float GetFatigueMinusAdrenaline() {
            // Any positive adrenaline hides fatigue completely rather than being subtracted from
            // it. Fatigue 0.7 with Adrenaline 0.1 gives 0; with Adrenaline 0 it gives 0.7.
            if (this.Adrenaline > 0)
                return 0;
            return this.Fatigue;
        }
        public float GetHunger() {
            return this.Hunger;
        }
        public float GetThirst() {
            return this.Thirst;
        }
        public float GetSleepDeprivation() {
            return this.SleepDeprivation;
        }
        public float GetBloodSugar() {
            return this.BloodSugar;
        }
        public float GetLungCancer() {
            return this.LungCancer;
        }
        public float GetInfectionProgression() {
            return this.InfectionProgression;
        }

        public bool HasDiabetes() {
            // Diabetes belongs to one specific character unique ID, and it is what makes Eat track
            // blood sugar.
            return _uniqueID == UNIQUEID_AliceIvers;
        }

        /// <summary>
        /// These setters store raw values with no clamping, so a caller can place a meter outside
        /// the ranges the consumption methods keep.
        /// </summary>
        public void SetBloodLoss(float v) {
            BloodLoss = v;
        }
        public void SetFatigue(float v) {
            Fatigue = v;
        }
        public void SetHunger(float v) {
            Hunger = v;
        }
        public void SetThirst(float v) {
            Thirst = v;
        }
        public void SetSleepDeprivation(float v) {
            SleepDeprivation = v;
        }
        public void SetBloodSugar(float v) {
            BloodSugar = v;
        }
        public void SetLungCancer(float v) {
            LungCancer = v;
        }
        public void SetInfectionProgression(float v) {
            InfectionProgression = v;
        }

        float AimingAccuracy;

        //*****************************
        // Function WantToAvoidCommunity
        //*****************************
        public bool WantToAvoidCommunity(Community community)
        {
            // A null community, a character with no community, and the character's own community
            // are never avoided.
            if (community == null || Community == null || community == Community)
                return false;

            // For one specific character, one particular community is avoided once a given quest
            // is discovered, whatever the relationship.
            if (_uniqueID == UNIQUEID_JuanitaBaca)
            {
                if ((community.GetUniqueID() == Community.COMMUNITY_LosCeros) &&
                    StoryManager.Instance.IsQuestDiscovered(ActiveQuest.QUEST_TellSethJuanitaDied))
                {
                    return true;
                }
            }

            // Otherwise, avoidance needs both a Hostile relationship from this character's
            // community to the other one and at least one living non-zombie member there, so a
            // hostile community that has been wiped out or overrun is not avoided.
            return (Session.Instance.CommunityManager.GetRelationship(Community, community) == CommunityRelationshipType.Hostile &&
                    community.GetLivingNonZombieMemberCount() > 0);
        }

        //*****************************
        // Function Eat
        //*****************************
        public void Eat(Equipment food, bool playSound)
        {
            // Hunger drops by the food's nutrition and is floored at 0; for example, Hunger 3 with
            // nutrition 5 ends at 0.
            float nutrition = food.GetNuitrition();
            Hunger = Math.Max(0, Hunger - nutrition);
            if (this.HasDiabetes())
            {
                // The doubling happens after Hunger has already been reduced, so chocolates count
                // double only toward blood sugar.
                if (food is Chocolates)
                {
                    nutrition *= 2.0f; // just to make it more evident that "it says on the package".
                }

                float old = BloodSugar;
                BloodSugar += nutrition;
                // Reaching BloodSugarDieLevel clamps the value and kills the character. The early
                // return then skips the eating sound and the conditions-dirty call.
                if (BloodSugar >= BloodSugarDieLevel)
                {
                    BloodSugar = BloodSugarDieLevel;
                    OnDie(0, Vector3.Zero, Vector3.Zero);
                    return;
                }
                else if (BloodSugar >= BloodSugarCriticalLevel)
                {
                    // At the critical level, an insulin warning is queued only when the rise
                    // crosses a multiple of Sun.DayLengthSecs, no such warning is already queued,
                    // and the character carries no insulin. Example with a divisor of 600: going
                    // from 1150 to 1250 crosses 1200 (floors 1 and 2) and warns, while going from
                    // 1250 to 1300 does not.
                    if (Math.Floor(BloodSugar / Sun.DayLengthSecs) > Math.Floor(old / Sun.DayLengthSecs) &&
                        !HasQueuedSpeechOfType(CoreLib.SpeechSituation.InsulinWarning) &&
                        this.Inventory.FindItemOfType(GameObjectType.Insulin) == null)
                    {
                        // If no speech exists for this situation, seek is null and nothing is
                        // queued.
                        CoreLib.Speech seek = StoryManager.Instance.GetSpeechForSituation(this, null, CoreLib.SpeechSituation.InsulinWarning);
                        if (seek != null)
                            PushQueuedSpeech(seek, null);
                    }
                }
            }
            if (playSound)
                Session.Instance.SoundManager.PlaySound3DFromList(SoundManager.EatSounds, EyePosition);
            // Story conditions are marked dirty only after a meal the character survives.
            StoryManager.Instance.SetConditionsDirty();
        }

        //*****************************
        // Function Drink
        //*****************************
        public void Drink(float water, bool playSound)
        {
            // Thirst drops by the water amount and is floored at 0; the sound and conditions-dirty
            // steps match Eat, with no blood sugar tracking.
            Thirst = Math.Max(0, Thirst - water);
            if (playSound)
                Session.Instance.SoundManager.PlaySound3DFromList(SoundManager.DrinkSounds, EyePosition);
            StoryManager.Instance.SetConditionsDirty();
        }

        //*****************************
        // Function Smoke
        //*****************************
        public void Smoke()
        {
            // Each call adds 0.05. Starting from 0, it takes about twenty calls to reach 1.0,
            // which clamps the value and kills the character. Unlike Eat, this does not mark story
            // conditions dirty.
            LungCancer += 0.05f;
            if (LungCancer >= 1.0f)
            {
                LungCancer = 1.0f;
                OnDie(0, Vector3.Zero, Vector3.Zero);
            }
        }

        //*****************************
        // Function InjectInsulin
        //*****************************
        public void InjectInsulin(float insulin)
        {
            // Blood sugar drops by the insulin amount and is floored at 0.
            BloodSugar = Math.Max(0, BloodSugar - insulin);
            StoryManager.Instance.SetConditionsDirty();
        }

        //*****************************
        // Function InjectAntigen
        //*****************************
        public void InjectAntigen(Character injector, InfectionType infectionType)
        {
            // stillHasInfection records injuries that carry a different, non-None infection type;
            // only those keep InfectionProgression from being reset.
            bool stillHasInfection = false;

            bool usedOn = false;
            for (int i = 0; i < Injuries.Count; i++)
            {
                if (Injuries[i].InfectionType == infectionType)
                {
                    // ApplyAntigen returns a new injury value, and that value is written back into
                    // the list slot.
                    Injuries[i] = Injuries[i].ApplyAntigen(infectionType);
                    usedOn = true;
                }
                else if (Injuries[i].InfectionType != InfectionType.None)
                {
                    stillHasInfection = true;
                }
            }
            // The injector earns 10 Medicine progress only if at least one injury matched the
            // antigen's type.
            if (usedOn)
                injector.Skillset.AddProgress(injector, SkillType.Medicine, 10);
            // With no other infection left, progression resets to 0, which also happens when no
            // injury matched at all.
            if (!stillHasInfection)
                InfectionProgression = 0;
            // InfectionRemarkedOn is cleared on every injection, whatever the outcome.
            InfectionRemarkedOn = false;
            StoryManager.Instance.SetConditionsDirty();
        }
        #endregion
        #region SUBSYSTEMS
        public AStarRequester AStarRequester
        {
            get;
            private set;
        }
        #endregion
        #region AI
        /// <summary>
        /// Public flag that GetGod and SetGod also read and write.
        /// </summary>
        public bool God;

        //*****************************
        // Function ApplyBandage
        //*****************************
        public void ApplyBandage(Character applier, bool playSound, int bandageLevel)
        {
            InjuryLocation handleLocation = InjuryLocation.Count; // "unset"
            // The bandaging cap is the lower of the applier's effective Medicine skill and the
            // bandage's level, so a low-skilled applier can't use a high-level bandage fully.
            int maxBandageThisCanHandle = Math.Min(applier.GetSkillLevelWithEffects(SkillType.Medicine), bandageLevel);
            int bandageLevelHandled = maxBandageThisCanHandle;

            int i;
            // The first pass finds the location of the least-bandaged injury below the cap. The
            // strict < comparison against the running minimum means the first injury found at the
            // lowest level wins ties.
            for (i = 0; i < Injuries.Count; i++)
            {
                if (Injuries[i].BandagedSkillLevel < bandageLevelHandled)
                {
                    // this helps decide which one needs to me modified.
                    handleLocation = Injuries[i].Location;
                    bandageLevelHandled = Injuries[i].BandagedSkillLevel;
                }
            }

            if (handleLocation != InjuryLocation.Count)
            {
                // The second pass raises every injury at that location that is still below the
                // cap, so one call treats one location. Example: with cap 3 and injuries arm at 2,
                // leg at 0 and leg at 1, the first pass settles on the leg, and both leg injuries
                // rise to 3 while the arm stays at 2 until a later call.
                for (i = 0; i < Injuries.Count; i++)
                {
                    if (Injuries[i].Location == handleLocation && Injuries[i].BandagedSkillLevel < maxBandageThisCanHandle)
                    {
                        Injuries[i] = Injuries[i].ApplyBandage(maxBandageThisCanHandle);
                    }
                }

                // The sound and the applier's 10 Medicine progress happen only when a location was
                // actually treated.
                if (playSound)
                    Session.Instance.SoundManager.PlaySound3DFromList(SoundManager.BandageSounds, EyePosition);

                applier.Skillset.AddProgress(applier, SkillType.Medicine, 10);
            }

            // The all-bandaged check runs even when nothing was treated. A call with nothing left
            // to bandage still resets the remark flag, adrenaline, vignette and hint.
            if (!HasUnbandagedInjury())
            {
                InjuryRemarkedOn = false;
                Adrenaline = 0;
                // The HUD vignette is cleared only when this is the character under player
                // control.
                if (this == Session.Instance.ControlledCharacter)
                    Hud.Instance.VignetteAmount = 0;

                // The bandage hint is closed only when it is the current hint and it concerns this
                // character.
                if (Hud.Instance.HintManager.CurrentHint == Hint.NeedBandages &&
                    Hud.Instance.HintManager.CurrentHintCharacter == this)
                {
                    Hud.Instance.HintManager.OnBandaged(this);
                }
            }

            StoryManager.Instance.SetConditionsDirty();
        }
        #endregion
        #region EQUIPMENT/INVENTORY MANAGEMENT
        #endregion
        #region MOVEMENT AND PHYSICS
        //*****************************
        // Function Position
        //*****************************
        public override Vector3 Position { get { return _position; } }

        //*****************************
        // Function PosXZ
        //*****************************
        public override Vector2 PosXZ { get { return new Vector2(_position.X, _position.Z); } }

        //*****************************
        // Function VelocityXZ
        //*****************************
        public Vector2 VelocityXZ { get { return _velocityXZ; } }

        //*****************************
        // Function EyePosition
        //*****************************
        public Vector3 EyePosition { get { return _position + new Vector3(0, StandardMaleEyeHeight * _appearance.Scale, 0); } }

        //*****************************
        // Function GetFacingAngleRad
        //*****************************
        public float GetFacingAngleRad() { return _facingAngle; }

        //*****************************
        // Function Tile
        //*****************************
        public TerrainCoord Tile { get { return Terrain.Instance.GetTileCoordForPos(_position); } }

        //*****************************
        // Function MapColor
        //*****************************
        public override Color MapColor
        {
            // The checks run in order: hidden by fog, disappeared, dead (gray), infected, player
            // community (green), hostile (red, hidden again by fog), and orange for everyone else,
            // including characters with no community.
            get
            {
                TerrainCoord myTile = Tile;

                // A known name normally keeps a character visible under fog, except for one unique
                // ID whose name never counts as known here.
                bool hasNameKnown = NameKnown && _uniqueID != UNIQUEID_CharleyParkhurst;
                // The fog test applies only while FogOfWar.DebugFogOfWarEnabled is set; otherwise
                // a character whose name is unknown is shown anyway.
                if (!hasNameKnown && !Terrain.Instance.FogOfWar.IsTileVisible(myTile.X, myTile.Y) &&
                    FogOfWar.DebugFogOfWarEnabled)
                { return Color.Transparent; }

                if (Disappeared)
                    return Color.Transparent;

                if (!Alive)
                    return Color.Gray;

                // Infected characters are colored by indexing InfectionCol with the enum value,
                // limited to values strictly between None and Count.
                if (Infection > InfectionType.None && Infection < InfectionType.Count)
                {
                    return InfectionCol[(int)Infection];
                }

                if (Community != null)
                {
                    CommunityManager cmap = Session.Instance.CommunityManager;
                    if (Community == cmap.PlayerCommunity)
                    {
                        return Color.Green;
                    }
                    // This fog check ignores NameKnown, so a hostile character under fog is hidden
                    // even when its name is known.
                    if (cmap.GetRelationship(Community, cmap.PlayerCommunity) == CommunityRelationshipType.Hostile)
                    {
                        // don't show hostile characters that you haven't met yet.
                        if (!Terrain.Instance.FogOfWar.IsTileVisible(myTile.X, myTile.Y) && FogOfWar.DebugFogOfWarEnabled)
                            return Color.Transparent;

                        return Color.Red;
                    }
                }

                return Color.Orange;
            }
        }

        //*****************************
        // Function GetQuestDestinationMarkerPos
        //*****************************
        public override Vector3 GetQuestDestinationMarkerPos()
        {
            // Note: if a character is "inside" building, then they're not in the 1st-person POV or clickable.
            if (InsideBuilding == null)
                return Position;

            // A character inside a building reports the building's marker position instead of its
            // own.
            return InsideBuilding.GetQuestDestinationMarkerPos();
        }

        //*****************************
        // Function GetQuestDestinationMarkerArrowOffset
        //*****************************
        public override float GetQuestDestinationMarkerArrowOffset()
        {
            // Outside a building, the arrow sits at standard height times appearance scale; a
            // scale of 1.1 gives 1.98 above the position.
            if (InsideBuilding == null)
                return StandardMaleHeight * _appearance.Scale;

            return InsideBuilding.GetQuestDestinationMarkerArrowOffset();
        }

        const float AverageTimeBetweenBlinks = 2.5f;
        const float MinBlinkTime = 0.25f;
        const float MaxBlinkTime = 0.5f;
        float BlinkTime;
        #endregion
        #region ANIMATION
        /*************************
         * GetIcon
         ************************/
        public override RenderTarget2D GetIcon()
        {
            // A missing render target queues the character once for GenerateIcons (IndexOf
            // prevents duplicates) and returns null for this call, so callers must handle null
            // until the icon has been drawn.
            RenderTarget2D tex = FaceIconPool.GetRenderTarget(_iconIndex, Id);
            if (tex == null && NeedIconGenerated.IndexOf(this) == -1)
                NeedIconGenerated.Add(this);
            return tex;
        }

        /*************************
         * GetFullIcon
         ************************/
        public RenderTarget2D GetFullIcon()
        {
            // The full-body icon follows the same pattern, using its own pool, index and queue.
            RenderTarget2D tex = FullIconPool.GetRenderTarget(_fullIconIndex, Id);
            if (tex == null && NeedFullIconGenerated.IndexOf(this) == -1)
                NeedFullIconGenerated.Add(this);
            return tex;
        }

        //*****************************
        // Function GenerateIcons
        //*****************************
        public static void GenerateIcons(GraphicsDevice graphicsDevice)
        {
            // Draws every queued face icon and then every full icon, clearing each list after its
            // loop so that later requests queue afresh.
            foreach (Character c in NeedIconGenerated)
            {
                c.DrawForIcon(graphicsDevice);
            }
            NeedIconGenerated.Clear();

            foreach (Character c in NeedFullIconGenerated)
            {
                c.DrawForFullIcon(graphicsDevice);
            }
            NeedFullIconGenerated.Clear();
        }


        /*************************
         * GetFirstName
         ************************/
        public int GetFirstName()
        {
            // Names are stored as int hashes, not strings, and these getters return the hash.
            return FirstNameHash;
        }

        /*************************
         * GetSurname
         ************************/
        public int GetSurname()
        {
            return SurnameHash;
        }

        /*************************
         * GetFacingAngleDeg
         ************************/
        public float GetFacingAngleDeg()
        {
            // The facing angle is stored in radians; the Deg getters and setters convert at the
            // boundary.
            return MathHelper.ToDegrees(_facingAngle);
        }

        /*************************
         * GetEyeRotVertDeg
         ************************/
        public float GetEyeRotVertDeg()
        {
            // Eye and head angles are read from the animation player in radians and reported in
            // degrees.
            return MathHelper.ToDegrees(_animationPlayer.EyeRotVert);
        }

        /*************************
         * GetEyeRotHorizDeg
         ************************/
        public float GetEyeRotHorizDeg()
        {
            return MathHelper.ToDegrees(_animationPlayer.EyeRotHoriz);
        }

        /*************************
         * GetHeadPitchDeg
         ************************/
        public float GetHeadPitchDeg()
        {
            return MathHelper.ToDegrees(_animationPlayer.HeadAngles.X);
        }

        /*************************
         * GetHeadYawDeg
         ************************/
        public float GetHeadYawDeg()
        {
            return MathHelper.ToDegrees(_animationPlayer.HeadAngles.Y);
        }

        /*************************
         * GetHeadRollDeg
         ************************/
        public float GetHeadRollDeg()
        {
            return MathHelper.ToDegrees(_animationPlayer.HeadAngles.Z);
        }

        /*************************
         * GetScale
         ************************/
        public float GetScale()
        {
            return _appearance.Scale;
        }

        /*************************
         * GetSkinTone
         ************************/
        public float GetSkinTone()
        {
            return _appearance.SkinTone;
        }

        /*************************
         * GetEyeTone
         ************************/
        public float GetEyeTone()
        {
            return _appearance.EyeTone;
        }

        /*************************
         * GetWrinkles
         ************************/
        public float GetWrinkles()
        {
            return _appearance.Wrinkles;
        }

        /*************************
         * GetHairTone
         ************************/
        public float GetHairTone()
        {
            return _appearance.HairTone;
        }

        /*************************
         * GetMaxHairTone
         ************************/
        public float GetMaxHairTone()
        {
            return 6;
        }

        /*************************
         * GetClothingVariation
         ************************/
        public int GetClothingVariation()
        {
            return _appearance.ClothingVariation;
        }

        /*************************
         * GetClothingVariationf
         ************************/
        public float GetClothingVariationf()
        {
            // Float form of the int index; SetClothingVariationf rounds a float back to an int.
            return _appearance.ClothingVariation;
        }

        /*************************
         * GetMaxClothingVariation
         ************************/
        public int GetMaxClothingVariation()
        {
            // Gives the highest valid clothing index for the body model: texture count minus one,
            // floored at 0. Four textures allow 0 to 3, and an empty list still yields 0.
            return Math.Max(0, ModelManager.BodyModels[(int)_appearance.BodyType].Textures.Count - 1);
        }

        /*************************
         * GetMaxClothingVariationf
         ************************/
        public float GetMaxClothingVariationf()
        {
            return GetMaxClothingVariation();
        }

        /*************************
         * GetHatVariation
         ************************/
        public int GetHatVariation()
        {
            return _appearance.HatVariation;
        }

        /*************************
         * GetHatVariationf
         ************************/
        public float GetHatVariationf()
        {
            return _appearance.HatVariation;
        }

        /*************************
         * GetMaxHatVariation
         ************************/
        public int GetMaxHatVariation()
        {
            // Gives the highest valid hat index, using the hat textures of the current hair model,
            // with the same floor at 0.
            return Math.Max(0, ModelManager.HairModels[(int)_appearance.HairType].HatTextures.Count - 1);
        }

        /*************************
         * GetMaxHatVariationf
         ************************/
        public float GetMaxHatVariationf()
        {
            return GetMaxHatVariation();
        }
        #endregion
        #region PROGRESSION
        /// <summary>
        /// Skill values and caps are read straight from Skillset.
        /// </summary>
        public int GetStrength() { return this.Skillset.Strength; }
        public int GetFirearms() { return this.Skillset.Firearms; }
        public int GetConstruction() { return this.Skillset.Construction; }
        public int GetFarming() { return this.Skillset.Farming; }
        public int GetMedicine() { return this.Skillset.Medicine; }

        public int GetStrengthCap() { return this.Skillset.StrengthCap; }
        public int GetFirearmsCap() { return this.Skillset.FirearmsCap; }
        public int GetConstructionCap() { return this.Skillset.ConstructionCap; }
        public int GetFarmingCap() { return this.Skillset.FarmingCap; }
        public int GetMedicineCap() { return this.Skillset.MedicineCap; }

        /*************************
         * SetFirstName
         ************************/
        public void SetFirstName(int val)
        {
            FirstNameHash = val;
        }

        /*************************
         * SetSurname
         ************************/
        public void SetSurname(int val)
        {
            SurnameHash = val;
        }

        /*************************
         * SetFacingAngle
         ************************/
        public void SetFacingAngle(float val)
        {
            // Both the current and the desired angle take the value, and then the world transform
            // and bounds are rebuilt so the new facing applies at once.
            _facingAngle = DesiredFacingAngle = val;
            UpdateWorldTransformAndBounds();
        }

        /*************************
         * SetFacingAngleDeg
         ************************/
        public void SetFacingAngleDeg(float val)
        {
            SetFacingAngle(MathHelper.ToRadians(val));
        }

        /*************************
         * SetEyeRotVertDeg
         ************************/
        public void SetEyeRotVertDeg(float val)
        {
            // The eye and head setters take degrees and store radians on the animation player.
            _animationPlayer.EyeRotVert = MathHelper.ToRadians(val);
        }

        /*************************
         * SetEyeRotHorizDeg
         ************************/
        public void SetEyeRotHorizDeg(float val)
        {
            _animationPlayer.EyeRotHoriz = MathHelper.ToRadians(val);
        }

        /*************************
         * SetHeadPitchDeg
         ************************/
        public void SetHeadPitchDeg(float val)
        {
            _animationPlayer.HeadAngles.X = MathHelper.ToRadians(val);
        }

        /*************************
         * SetHeadYawDeg
         ************************/
        public void SetHeadYawDeg(float val)
        {
            _animationPlayer.HeadAngles.Y = MathHelper.ToRadians(val);
        }

        /*************************
         * SetHeadRollDeg
         ************************/
        public void SetHeadRollDeg(float val)
        {
            _animationPlayer.HeadAngles.Z = MathHelper.ToRadians(val);
        }

        /*************************
         * SetScale
         ************************/
        public void SetScale(float val)
        {
            // The appearance setters write straight into _appearance with no range checks.
            _appearance.Scale = val;
        }

        /*************************
         * SetSkinTone
         ************************/
        public void SetSkinTone(float val)
        {
            _appearance.SkinTone = val;
        }

        /*************************
         * SetEyeTone
         ************************/
        public void SetEyeTone(float val)
        {
            _appearance.EyeTone = val;
        }

        /*************************
         * SetWrinkles
         ************************/
        public void SetWrinkles(float val)
        {
            _appearance.Wrinkles = val;
        }

        /*************************
         * SetHairTone
         ************************/
        public void SetHairTone(float val)
        {
            _appearance.HairTone = val;
        }

        /*************************
         * SetClothingVariation
         ************************/
        public void SetClothingVariation(int val)
        {
            _appearance.ClothingVariation = val;
        }

        /*************************
         * SetClothingVariationf
         ************************/
        public void SetClothingVariationf(float val)
        {
            // Rounds by adding 0.5 and truncating: 2.4 gives 2 and 2.5 gives 3.
            _appearance.ClothingVariation = (int)(val + 0.5f);
        }

        /*************************
         * SetHatVariation
         ************************/
        public void SetHatVariation(int val)
        {
            _appearance.HatVariation = val;
        }

        /*************************
         * SetHatVariationf
         ************************/
        public void SetHatVariationf(float val)
        {
            // Rounds the hat index the same way as the clothing variation.
            _appearance.HatVariation = (int)(val + 0.5f);
        }

        /*************************
         * SetStrength
         ************************/
        public void SetStrength(int val) { this.Skillset.Strength = Math.Min(GetStrengthCap(), val); }

        /*************************
         * SetFirearms
         ************************/
        public void SetFirearms(int val) { this.Skillset.Firearms = Math.Min(GetFirearmsCap(), val); }

        /*************************
         * SetConstruction
         ************************/
        public void SetConstruction(int val) { this.Skillset.Construction = Math.Min(GetConstructionCap(), val); }

        /*************************
         * SetFarming
         ************************/
        public void SetFarming(int val) { this.Skillset.Farming = Math.Min(GetFarmingCap(), val); }

        /*************************
         * SetMedicine
         ************************/
        public void SetMedicine(int val) { this.Skillset.Medicine = Math.Min(GetMedicineCap(), val); }

        /*************************
         * SetStrengthCap
         ************************/
        public void SetStrengthCap(int val)
        {
            // Lowering a cap pulls the current skill down to it: moving the cap from 5 to 3 with
            // Strength 4 leaves Strength at 3. Raising a cap leaves the skill unchanged.
            this.Skillset.StrengthCap = val;
            this.Skillset.Strength = Math.Min(GetStrengthCap(), this.Skillset.Strength);
        }

        /*************************
         * SetFirearmsCap
         ************************/
        public void SetFirearmsCap(int val)
        {
            // Firearms is clamped to its new cap in the same way.
            this.Skillset.FirearmsCap = val;
            this.Skillset.Firearms = Math.Min(GetFirearmsCap(), this.Skillset.Firearms);
        }

        /*************************
         * SetConstructionCap
         ************************/
        public void SetConstructionCap(int val)
        {
            // Construction is clamped to its new cap in the same way.
            this.Skillset.ConstructionCap = val;
            this.Skillset.Construction = Math.Min(GetConstructionCap(), this.Skillset.Construction);
        }
        #endregion
        #region PERSONAL DATA
        /// <summary>
        /// Name hashes, read and written by GetFirstName, GetSurname, SetFirstName and SetSurname.
        /// </summary>
        public int FirstNameHash;
        public int SurnameHash;
        #endregion
        #region MATHEMATICAL STATE
        #endregion
        #region PRIVATE HELPERS
        // hack to avoid issue where deletion of building
        // is detected in the standard way at the wrong time, resulting
        // in a crash.  Should really make this more robust, but
        // this is the minimal fix for the ship at GDC 2012.
        // This won't trigger the walk-out from the scene of the crime
        // in that case, but at least it won't crash.
        public void OnThingIWasBuildingGotDeleted(TileObject obj)
        {
            // The deletion is passed on only when the goal is a SurvivorGoal that has a BuildGoal
            // sub-goal; otherwise it is ignored here.
            SurvivorGoal surv = _goal as SurvivorGoal;
            if (surv != null)
            {
                BuildGoal b = surv.FindSubGoalByType(GoalType.BuildGoal) as BuildGoal;
                if (b != null)
                {
                    b.OnBuildingGotDeleted(this, surv, obj);
                }
            }
        }
        #endregion
        #region INTERNAL STATE
        /// <summary>
        /// Backs Position, PosXZ, EyePosition and Tile.
        /// </summary>
        Vector3 _position;
        Vector3 _oldPosition;
        Vector2 _velocityXZ;
        float _facingAngle;
        /// <summary>
        /// SetFacingAngle keeps this value equal to _facingAngle.
        /// </summary>
        public float DesiredFacingAngle;
        CharacterAppearance _appearance;

        public int Personality;

        public Skillset Skillset;

        AnimationPlayer _animationPlayer;

        Reaction _reaction;
        #region Interaction Variables
        public Character InteractionCharacter;
        TimeSpan InteractionStartedTime;
        #endregion
        /// <summary>
        /// Any value other than None makes Zombie true and decides the map color.
        /// </summary>
        public InfectionType Infection;

        public bool InvisibleStrainJustActivated;
        public bool DontWander;
        public bool PlayDead;
        /// <summary>
        /// Read by IsDestroyed, AliveAndNotZombie and MapColor, where a dead character shows gray.
        /// </summary>
        public bool Alive;
        public bool Disappeared;

        public TimeSpan TimeOfDeath;
        #endregion
        #region AI-related internal state
        Goal _goal;
        #endregion
        #region USER INPUT INTERNAL STATE
        bool _directControlled;
        bool _directControlledMajorAIDisabled;
        DirectControlledUpperBodyState _directControlledUpperBodyState;
        #endregion
        #region INTERNAL MATH STATE
        public const float Radius = 0.35f;
        const float MaxAnimRadius = 0.95f;

        /// <summary>
        /// Height constants are multiplied by appearance Scale in EyePosition and in the quest
        /// arrow offset.
        /// </summary>
        public const float StandardMaleHeight = 1.8f;
        public const float StandardMaleEyeHeight = 1.6f;
        public const float ApproxGunHeight = 1.3f; // approximately where the gun shoots from.
        const float MaxAnimHeight = 2.5f;

        const float VisionConeDeg = 60;

        float _movementSpeed;
        #endregion

        #region COMMUNITY INTERNAL STATE
        public List<Memory> Memories;
        /// <summary>
        /// Written through the Community's membership methods, not by SetCommunity itself;
        /// GetCommunityId, SetRank and MapColor all read it.
        /// </summary>
        public Community Community;
        public Community InitialCommunity;
        public int SquadId;
        public Role Role;

        // For Gatherer jobs: alternate between (nearest) farms and orchards.
        public GameObjectType GathererResourceType;

        /// <summary>
        /// Private, so SetRank is the only way shown to change it, and SetRank keeps the
        /// community's leader slot consistent.
        /// </summary>
        Rank Rank;
        #endregion
        #region CROWD CONTROL STATE
        public bool CanFollowPlayer;
        public Character SquadLeader;
        public List<Character> Followers;
        public int FollowMeMoveFrame;
        public Vector2 FollowMePosXZ;
        public float FollowMeDirAngle;
        public TileObject ScriptedGoalMarker;
        #endregion
        #region RECENT ACTIVITY
        /// <summary>
        /// Written by SetRecentActivity and ClearRecentActivity.
        /// </summary>
        public RecentActivityType RecentActivityType;
        public TimeSpan RecentActivityTime;
        public Character RecentActivityWith;
        #endregion
        //Visual stuff, that initially I planned to put in a separate class, but
        // it turned out to be not that independent from the character logic
        #region INTERNAL RENDERING STATE
        static SkinnedModelShadowEffect _shadowEffect;
        /// <summary>
        /// Created once by LoadCharacterContent and shared by all characters.
        /// </summary>
        static SkinnedModelEffect _zOnlyEffect;
        static SkinnedModelEffect _normalAndDepthEffect;

        MovementType _movementType;

        public bool WantAvoidance;

        public TimeSpan ThinkPriorityBucketTime;

        public TimeSpan LastUpdateTime;


        public bool InCombat;
        public int UnderAttackRefCount;

        public bool DontSimulateSurvivalFactorsUntilDiscovered;
        public bool DontSimulateSurvivalFactorsUntilJoinCommunity;

        public bool Beheaded;
        public int Voted;

        public CoreLib.Speech Speaking;
        public TimeSpan SpeechStartTime;
        public string SpeakingText;
        int _speechAnimStarted;

        /// <summary>
        /// Backing fields for InsideBuilding and EquipedItem; setting them through the properties
        /// marks the visible-tile cache dirty.
        /// </summary>
        Building _insideBuilding;
        Equipment _equipedItem;

        public GameObjectType DesiredEquipedWeaponType;

        public bool EmbargoLifted;
        public bool AskedAboutKitWakeman;

        public bool BackgroundKnown;
        public bool InjuryRemarkedOn;
        public bool InfectionRemarkedOn;
        public bool NameKnown;
        public bool Trader;
        /// <summary>
        /// SetupRestockTime sets this one day ahead, and Restock resets it to zero.
        /// </summary>
        TimeSpan RestockTime;

        public Target FaceTarget;

        /// <summary>
        /// May be null; the InsideBuilding and EquipedItem setters check it before marking it
        /// dirty.
        /// </summary>
        public VisibleTilesCache VisibleTilesCache;

        AudioEmitter _voiceEmitter;
        SoundEffectInstance _voiceSoundInstance;

        FireEffect _fireEffect;

        public Boolean Boxer;
        public Boolean KnownBoxer;
        public Character SparringPartner;
        public int ReservedGoldAmount;

        TerrainCoord _lastGoodTile;
        int _lastVisibleFrame;

        static bool DrawSkeletons;
        static bool DrawHitBoxes;
        #endregion

        #region FADE FIELDS
        float Fade;
        float FadeTarget;
        float FadeTime;
        #endregion

        #region CONSTANTS

        #region MODEL CONSTANTS
        private const string HatStr = "Hat";
        private const string TransparentStr = "Transparent";
        #endregion
        #region IN GAME CONSTANTS
        private const float BgWidth = 2.4f;

        private const float BgDepth = 1.0f;
        #endregion
        #endregion

        /// <summary>
        /// Static managers created by LoadCharacterContent; GetMaxClothingVariation and
        /// GetMaxHatVariation read ModelManager's model lists.
        /// </summary>
        public static CharacterModelManager ModelManager;
        public static AnimationManager AnimationManager;

        public static CopyEffectWrapper _copyEffect;
        /// <summary>
        /// Shared icon pools. GetIcon and GetFullIcon look up render targets by the character's
        /// pool index together with its Id.
        /// </summary>
        public static TexturePool FaceIconPool;
        public static TexturePool FullIconPool;
    }
}
