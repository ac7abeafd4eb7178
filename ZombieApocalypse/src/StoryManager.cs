/*
 * Runs the story layer of the game. It holds the loaded story data and checks its conditions,
 * events, quests and dialogue against the current session. A change to story state sets a dirty
 * flag through SetConditionsDirty. The next Update then evaluates trigger zones, settles active
 * quests, discovers new quests and queues the events of active event buckets. Queued events keep
 * their actor, target and queue time, and TriggerEvent carries each one out once its delay has
 * passed; many events change variables, quests or relationships and so mark conditions dirty
 * again. Dialogue scores speeches with CalcSpeechPriority, sorts them and picks at random among
 * the top ties, using one scratch list that every lookup must leave empty.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using System.Collections;
using EasyPak;using CoreLib;

namespace ZombieApocalypse
{
    /// <summary>
    /// Performs evaluation on story data
    /// </summary>
    public class StoryManager : IReflectable
    {
        // special unique ids
        public static int VAR_McCoysCropsStolen = StringUtil.JenkinsHash("VAR_McCoysCropsStolen");
        /// <summary>
        /// Each id is computed once, when the class is first used, by hashing its name string.
        /// GetVariable and the variable conditions match it against the NameHash stored in each
        /// Variable, so story data must use exactly the same name to refer to the same variable.
        /// </summary>
        public static int VAR_FatNeilsCropsStolen = StringUtil.JenkinsHash("VAR_FatNeilsCropsStolen");
        public static int VAR_AliceIversInsulin = StringUtil.JenkinsHash("VAR_AliceIversInsulin");
        /// <summary>
        /// The FollowYourHeart sub-quest metric reads this variable, cast to int, as its progress
        /// out of 5.
        /// </summary>
        public static int VAR_AliceIversProgress = StringUtil.JenkinsHash("VAR_AliceIversProgress");
        /// <summary>
        /// The RegionalThreats metric reads this variable. A nonzero value together with a
        /// ceasefire counts that community's threat as dealt with, and while it is 0 during a
        /// ceasefire the leader gets a marker.
        /// </summary>
        public static int VAR_FemaSurrendered = StringUtil.JenkinsHash("VAR_FemaSurrendered");
        public static int VAR_LosCerosSurrendered = StringUtil.JenkinsHash("VAR_LosCerosSurrendered");
        public static int VAR_HeyJoe = StringUtil.JenkinsHash("VAR_HeyJoe");
        public static int VAR_ShootingPracticeTakeTurns = StringUtil.JenkinsHash("VAR_ShootingPracticeTakeTurns");
        public static int VAR_LearnedAboutAntigenColours = StringUtil.JenkinsHash("VAR_LearnedAboutAntigenColours");
        public static int VAR_SafflowerPlanted = StringUtil.JenkinsHash("VAR_SafflowerPlanted");
        /// <summary>
        /// GameComplete requires this variable to read 0 before the principles award can be
        /// granted. Any nonzero value blocks the award, whatever else holds.
        /// </summary>
        public static int VAR_TriggeredHatFieldsAndMcCoysWar = StringUtil.JenkinsHash("VAR_TriggeredHatFieldsAndMcCoysWar");
        /// <summary>
        /// GameComplete reads this variable. While it is 0, one character's survival does not
        /// affect the award. Once it is nonzero, that character must be dead, a zombie or missing
        /// for the award to go ahead.
        /// </summary>
        public static int VAR_AssassinateAlonzoMusgrave = StringUtil.JenkinsHash("VAR_AssassinateAlonzoMusgrave");

        /// <summary>
        /// The comparer has no state, so this single static instance serves every sort of
        /// InterestingSpeakers in every StoryManager.
        /// </summary>
        static SortInterestingSpeakersDescending InterestingSpeakerSorter = new SortInterestingSpeakersDescending();

        /// <summary>
        /// Singleton
        /// </summary>
   		static StoryManager _instance;

        /// <summary>
        /// Singleton Accessor
        /// </summary>
   		public static StoryManager Instance { get { return _instance; } }

        /// <summary>
        /// These special hashes in event or condition data refer to the current actor or target
        /// instead of a unique ID.
        /// </summary>
        static int ACTOR = StringUtil.JenkinsHash("ACTOR");
        /// <summary>
        /// GetObjectParam compares a parameter hash against these two values before it looks up any
        /// unique ID. A game object whose unique ID happened to equal one of these hashes could
        /// therefore not be reached by ID through that helper.
        /// </summary>
        static int TARGET = StringUtil.JenkinsHash("TARGET");

        /// <summary>
        /// This is the wager for each Strength level from 0 to 5. A win pays twice the wager.
        /// </summary>
        public static int[] BoxerWagerAmount = new int[] { 1, 5, 10, 25, 50, 100 };

        /// <summary>
        /// This comparer is used for every dialogue option sort. The order it gives decides which
        /// options form the leading top-priority run that GetReply, GetContinue, GetNoReply and
        /// GetSpeechForSituation pick from.
        /// </summary>
        class SortSpeechOptionsByPriorityDescending : IComparer<SpeechWithCachedPriority>
        {
            /// <summary>
            /// Orders by CachedPriority from high to low, then by BaseOrder from low to high.
            /// List.Sort is unstable, so BaseOrder is what makes the order of equal priorities
            /// deterministic.
            /// </summary>
            int IComparer<SpeechWithCachedPriority>.Compare(SpeechWithCachedPriority a, SpeechWithCachedPriority b)
            {
                // Returning 1 when a has the lower priority places higher priorities first. For
                // example, options with priorities 2 and 7 sort as 7, then 2.
                if (a.CachedPriority < b.CachedPriority)
                    return 1;
                if (a.CachedPriority > b.CachedPriority)
                    return -1;

                // Among equal priorities, the lower BaseOrder comes first. For example, two
                // options at priority 5 with BaseOrder 0 and 3 stay in the order 0, 3.
                if (a.BaseOrder < b.BaseOrder)
                    return -1;
                if (a.BaseOrder > b.BaseOrder)
                    return 1;

                // Only entries equal in both keys compare as equal. Their final order is then left
                // to the sort.
                return 0;
            }
        }

  		/// <summary>
  		/// Loaded story data shared by every instance: speeches by hash and by situation, triggers,
  		/// event buckets, quests and start events. It stays null until LoadContent runs, and most
  		/// lookups in this class index it without a null test, so LoadContent must come first.
  		/// </summary>
  		public	static	Story	Story;

        /// <summary>
        /// Contains a collection of quests that are (or have been) active.
        /// </summary>
        public Dictionary<int, ActiveQuest> DiscoveredQuests = new Dictionary<int, ActiveQuest>(); // group-hash, ActiveQuest

        /// <summary>
        /// The order of this list matters, because GetMostRecentActiveQuest returns its last entry.
        /// The quest pass in Update walks it by index while Fail and Complete change it.
        /// </summary>
        public List<ActiveQuest> ActiveQuests = new List<ActiveQuest>();
        /// <summary>
        /// The CurrentQuest setter is the normal way to change this field, because it rebuilds
        /// markers. Reflect writes the field directly, so loading a save restores the quest without
        /// a rebuild, and the markers come from the saved marker list.
        /// </summary>
        ActiveQuest _currentQuest;
        /// <summary>
        /// The dirty condition pass evaluates these zones, and the trigger-zone conditions search
        /// them by hash or by name. Reflect does not save this list.
        /// </summary>
        public List<TriggerZone> TriggerZones = new List<TriggerZone>();

        /// <summary>
        /// Buckets whose events are queued on every dirty pass while their conditions hold.
        /// ActivateEventBucket keeps each hash at most once, and Reflect saves this list before
        /// anything else.
        /// </summary>
        public List<EventBucket> ActiveEventBuckets = new List<EventBucket>();

        /// <summary>
        /// Set by the DramaticDeath and ActivateInvisibleStrain events. Update clears it once the
        /// character has stopped being a ragdoll for long enough, so readers see null after that.
        /// </summary>
        public Character DramaticDeathCharacter;
        /// <summary>
        /// Session time of the latest Update on which the dramatic-death character was a ragdoll.
        /// Update compares it with the current session time to decide when to drop the character.
        /// </summary>
        public TimeSpan DramaticDeathLastRagdollTime;

        /// <summary>
        /// Set by SetConditionsDirty and cleared at the start of the condition pass in Update.
        /// Reflect does not save it, so a freshly loaded manager waits until something marks it
        /// dirty.
        /// </summary>
        bool WantEvaluateConditions;

        /// <summary>
        /// Gives 0 when no quest is current, so callers can compare quest ids without a null test
        /// of their own.
        /// </summary>
        public int GetCurrentQuestUniqueID()
        {
            if (_currentQuest == null)
                return 0;

            return _currentQuest.GetUniqueID();
        }

        public ActiveQuest CurrentQuest
        {
            get { return _currentQuest; }
            set
            {
                // Markers are rebuilt only when the quest actually changes. Setting the same quest
                // again leaves its markers as they are.
                if (_currentQuest != value)
                {
                    // The field is assigned before the refresh, because RefreshQuestMarkers reads
                    // _currentQuest to decide which markers to spawn. Refreshing first would
                    // rebuild the markers of the old quest.
                    _currentQuest = value;
                    RefreshQuestMarkers();
                }
            }
        }

        /// <summary>
        /// Existing markers are deleted before the list is cleared. The RegionalThreats pass
        /// below adds its own markers again through CalcSubquestMetric.
        /// </summary>
        public void RefreshQuestMarkers()
        {
            foreach (QuestDestination destMarker in CurrentQuestDestinationMarkers)
                destMarker.Delete();

            CurrentQuestDestinationMarkers.Clear();

            // With no current quest, the marker list stays empty after the clear.
            if (_currentQuest != null)
            {
                // A quest with null DestUniqueIds gets no destination markers, though its
                // sub-quests can still add some below.
                if (_currentQuest.Quest.DestUniqueIds != null)
                {
                    for (int i = 0; i < _currentQuest.Quest.DestUniqueIds.Count; i++)
                    {
                        // A destination can resolve to a tile object, which gets one marker, or to
                        // a community, which gets one marker per member.
                        GameObject targetObject = GameObjectManager.Instance.GetObjectByUniqueID(_currentQuest.Quest.DestUniqueIds[i]);

                        // An ID that resolves to nothing, or to an object that is neither a
                        // TileObject nor a Community, adds no marker.
                        TileObject targetTileObject = targetObject as TileObject;
                        if (targetTileObject != null)
                        {
                            // The quest's HideDestMarkerCondition is passed to every marker the
                            // quest spawns, both for tile objects and for community members.
                            CurrentQuestDestinationMarkers.Add(QuestDestination.Spawn(targetTileObject, _currentQuest.Quest.HideDestMarkerCondition));
                        }

                        Community targetCommunity = targetObject as Community;
                        if (targetCommunity != null)
                        {
                            // No alive or zombie test is made here, so every listed member gets a
                            // marker whatever its state.
                            foreach (Character character in targetCommunity.Members)
                                CurrentQuestDestinationMarkers.Add(QuestDestination.Spawn(character, _currentQuest.Quest.HideDestMarkerCondition));
                        }
                    }
                }

                if (_currentQuest.Quest.SubQuests != null)
                {
                    for (int i = 0; i < _currentQuest.Quest.SubQuests.Count; i++)
                    {
                        SubQuest subquest = _currentQuest.Quest.SubQuests[i];
                        // Only the RegionalThreats metric places markers. Every other sub-quest
                        // metric is passed over in this refresh.
                        if (subquest.Metric == SubQuestMetric.RegionalThreats)
                        {
                            int amount;
                            int full;
                            // This call is made only for its side effect of adding markers; amount
                            // and full are not used.
                            CalcSubquestMetric(subquest.Metric, out amount, out full, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Besides scheduling a condition pass, this asks the cursor to rebuild its speech options,
        /// since those depend on the same conditions.
        /// </summary>
        public void SetConditionsDirty()
        {
            // Setting the flag several times before the next Update still causes only one
            // condition pass.
            WantEvaluateConditions = true;

            // Hud.Instance is read without a null test, so this must not be called before the HUD
            // exists.
            Hud.Instance.Cursor.WantRefreshSpeechOptions = true;
        }

        public bool HasQueuedEventsForThisFrame()
        {
            for (int i = 0; i < QueuedEvents.Count; i++)
            {
                // This uses the same delay test as Update, so it is true exactly when an Update
                // now would fire at least one event.
                if (Session.Instance.Time - QueuedEvents[i].QueuedTime >= QueuedEvents[i].Event.Delay)
                    return true;
            }

            // An empty queue, or one whose entries are all still waiting, gives false.
            return false;
        }

        /// <summary>
        /// Reports whether an end-of-boxing-match event is still pending for this actor, whether or
        /// not its delay has passed.
        /// </summary>
        public bool HasQueuedBoxingMatchEvents(Character actor)
        {
            // Only entries whose actor is this character count. An entry that has the character as
            // its target does not.
            for (int i = 0; i < QueuedEvents.Count; i++)
            {
                if (QueuedEvents[i].Actor == actor)
                {
                    switch (QueuedEvents[i].Event.Type)
                    {
                        case EventType.LoseBoxingMatch:
                        case EventType.WinBoxingMatch:
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Walks every condition or event type in the story data. The listed types need no extra
        /// handling.
        /// </summary>
        public static void SanityCheckConditions(List<Condition> conditions)
        {
            // A null list is skipped. Each type listed below is simply matched and left as it is.
            if (conditions == null)
                return;

            for (int j = 0; j < conditions.Count; ++j)
            {
                switch (conditions[j].Type)
                {
                    case ConditionType.CommunityHasNItemsOfType:
                    case ConditionType.CommunityHasBackpack:
                    case ConditionType.BuildingIsOccupiedByCommunity:
                    case ConditionType.GameObjectHasNItemsOfType:
                    case ConditionType.ActorHasNItemsOfType:
                    case ConditionType.LikesGift:
                    case ConditionType.QuestIsActive:
                    case ConditionType.QuestIsDiscovered:
                    case ConditionType.QuestIsCompleted:
                    case ConditionType.QuestIsFailed:
                    case ConditionType.ActorCanAffordItemFromTarget:
                    case ConditionType.BuildingOfTypeIsOnMarker:
                    case ConditionType.CommunityHasBuildingOfType:
                    case ConditionType.AreAllSubquestsCompleteExceptFollowYourHeart:
                    case ConditionType.IsEquiped:
                    case ConditionType.IsGatheringFrom:
                    case ConditionType.IsGatheringResourceType:
                        break;
                }
            }
        }

        /// <summary>
        /// Same walk as SanityCheckConditions, over event lists. A null list returns at once, and
        /// the listed event types are matched and left as they are.
        /// </summary>
        public static void SanityCheckEvents(List<Event> events)
        {
            if (events == null)
                return;

            for (int j = 0; j < events.Count; ++j)
            {
                switch (events[j].Type)
                {
                    case EventType.DiscoverQuest:
                    case EventType.CompleteQuest:
                    case EventType.CompleteQuestIfItIsDiscovered:
                    case EventType.FailQuest:
                    case EventType.FailQuestIfItIsDiscovered:
                    case EventType.GiveEquipment:
                    case EventType.TakeEquipment:
                    case EventType.SpawnEquipment:
                    case EventType.Awardment:
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the type of every priority term in the list. A null list returns at once.
        /// </summary>
        public static void SanityCheckPriorityTerms(List<PriorityTerm> factors)
        {
            if (factors == null)
                return;

            for (int j = 0; j < factors.Count; ++j)
            {
                PriorityTermType type = factors[j].Type;
            }
        }

        /// <summary>
        /// Walks the story data once. The Translate call looks up each speech's text by its hash.
        /// </summary>
        public static void SanityCheckStory()
        {
            // Each speech contributes six lists: its priority terms, its conditions and cancel
            // conditions, and its normal and uninterruptible events.
            foreach (KeyValuePair<int, Speech> kvp in Story.SpeechesByHash)
            {
                GameImpl.Translate(kvp.Value.Hash);
                SanityCheckPriorityTerms(kvp.Value.PriorityTerms);
                SanityCheckConditions(kvp.Value.Conditions);
                SanityCheckConditions(kvp.Value.CancelConditions);
                SanityCheckEvents(kvp.Value.Events);
                SanityCheckEvents(kvp.Value.UninterruptibleEvents);
            }

            // Triggers, event buckets and quests follow, each with its own condition and event
            // lists.
            foreach (KeyValuePair<int, Trigger> kvp in Story.TriggersByNameHash)
            {
                SanityCheckConditions(kvp.Value.Conditions);
                SanityCheckEvents(kvp.Value.Events);
            }

            foreach (KeyValuePair<int, EventBucket> kvp in Story.EventBucketsByHash)
            {
                SanityCheckConditions(kvp.Value.Conditions);
                SanityCheckEvents(kvp.Value.Events);
            }

            foreach (KeyValuePair<int, Quest> kvp in Story.QuestsByDescriptionHash)
            {
                SanityCheckConditions(kvp.Value.StartConditions);
                SanityCheckConditions(kvp.Value.CompletionConditions);
                SanityCheckConditions(kvp.Value.FailureConditions);
                SanityCheckEvents(kvp.Value.StartEvents);
                SanityCheckEvents(kvp.Value.CompletionEvents);
                SanityCheckEvents(kvp.Value.FailureEvents);
            }
        }

        /// <summary>
        /// Load all resources for the story package
        /// </summary>
        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            // Story is static and shared by every StoryManager. It must be loaded before any
            // instance evaluates anything.
            Story = GameImpl.Instance.StoryContent.Load<Story>("Story\\Story");

            // The marker assets are loaded after the story, with the same graphics device and
            // content manager that were passed in.
            QuestDestination.LoadContent(graphicsDevice, content);

            // The loaded story must have exactly 85 situation lists. Any other count stops
            // loading, so story data and this code have to change together.
            if (Story.SpeechesBySituation.Length != 85)
                throw new Exception("Data out of date!");
        }

        /// <summary>
        /// Free all story package resources
        /// </summary>
        public static void UnloadContent()
        {
        }

        /// <summary>
        /// Initialize story package
        /// </summary>
        public StoryManager()
        {
            // The latest constructed instance becomes the singleton. Static helpers such as
            // QueueEvents and TriggerEvent reach state through Instance, so one must exist before
            // they run.
            _instance = this;
        }

        /// <summary>
        /// Starts a new game's story by queuing the start events.
        /// </summary>
        public void OnNewGame()
        {
            // The controlled character is the actor and there is no target. Each start event's own
            // conditions are tested now. Because this runs outside Update, even a zero-delay event
            // fires on the next Update.
            QueueEvents(Story.StartEvents, Session.Instance.ControlledCharacter, null);
        }

        /// <summary>
        /// Release story package.
        /// </summary>
        public void Dispose()
        {
            // After Dispose, Instance is null and the static helpers that use it will throw.
            _instance = null;
        }

        public void Reflect(Reflector reflector)
        {
            // This is the order in which state is saved and loaded. Reordering or inserting
            // entries changes the saved layout.
            reflector.AddEventBucketList(ref ActiveEventBuckets);
         
            // Queued events are saved with their queue times, so pending delays carry across a
            // save.
            reflector.Add<QueuedEvent>(ref QueuedEvents);
 
            // The current quest is restored straight into the field, bypassing the CurrentQuest
            // setter, so no marker rebuild happens during a load.
            reflector.Add<ActiveQuest>(ref _currentQuest);

            // Markers are saved as references to game objects, so they load as the same objects
            // and not as copies.
            reflector.AddGameObjectRefList<QuestDestination>(ref CurrentQuestDestinationMarkers);

            reflector.Add<Variable>(ref Variables);
            // Variables, once-spoken speech hashes and interesting speakers all survive a save.
            // DiscoveredQuests, ActiveQuests, TriggerZones and the dirty flag are not written
            // here.
            reflector.AddIntList(ref SpokenOnce);

            // Interesting speakers are saved with their countdowns, so an entry that is expiring
            // keeps its progress after loading.
            reflector.Add<InterestingSpeaker>(ref InterestingSpeakers);

            reflector.Add<Character>(ref DramaticDeathCharacter);

            // The ragdoll time is saved together with the character, so the two-second wait
            // resumes correctly after a load.
            reflector.Add(ref DramaticDeathLastRagdollTime);
        }

        /// <summary>
        /// Sets a story variable to the specified value.
        /// </summary>
        public void SetVariable(Variable var)
        {
            for (int i = 0; i < Variables.Count; i++)
                if (Variables[i].NameHash == var.NameHash)
                    Variables[i] = var;

            Variables.Add(var);

            // Any variable change can flip a variable condition, so a condition pass is scheduled
            // for the next Update.
            SetConditionsDirty();
        }

        public void IncrementVariable(int nameHash, float amount)
        {
            // An unknown variable reads as 0, so incrementing it starts from 0.
            float currAmount = GetVariable(nameHash);

            // The new total is written back through SetVariable, which also schedules a condition
            // pass. For example, a variable at 2 incremented by 0.5 becomes 2.5.
            SetVariable(Variable.Create(nameHash, currAmount + amount));
        }

        /// <summary>
        /// Searches the list in order, and the first entry whose NameHash matches supplies the
        /// value.
        /// </summary>
        public float GetVariable(int nameHash)
        {
            for (int i = 0; i < Variables.Count; i++)
                if (Variables[i].NameHash == nameHash)
                    return Variables[i].Value;

            // A missing variable reads as 0, and conditions that compare against 0 treat it as
            // unset.
            return 0;
        }

        /// <summary>
        /// Story variables as pairs of name hash and float value, searched one by one. SetVariable
        /// writes them and Reflect saves them.
        /// </summary>
        private List<Variable> Variables = new List<Variable>();

        /// <summary>
        /// Hashes of once-only speeches that have been said. CalcSpeechPriority rejects a Once
        /// speech whose hash appears here.
        /// </summary>
        private List<int> SpokenOnce = new List<int>();

        /// <summary>
        /// Sorted so that index 0 has the highest interestingness. Each entry also carries a finish
        /// countdown that Update ages and uses to remove the entry.
        /// </summary>
        private List<InterestingSpeaker> InterestingSpeakers = new List<InterestingSpeaker>();

        /// <summary>
        /// Matches by speech hash, so any two Speech objects that share a hash count as the same
        /// speech.
        /// </summary>
        public bool HasSpokenOnce(Speech speech)
        {
            return SpokenOnce.Contains(speech.Hash);
        }

        /// <summary>
        /// Appends the hash. HasSpokenOnce needs only one match, so the list is not searched before
        /// adding.
        /// </summary>
        public void RememberSpokenOnce(Speech speech)
        {
            SpokenOnce.Add(speech.Hash);
        }

        /// <summary>
        /// A speaker's countdown of -1 means they are still talking. A repeated start overwrites
        /// the existing entry instead of adding a second one.
        /// </summary>
        public void OnInterestingSpeechStarted(Character speaker, int interestingness)
        {
            int index = FindInterestingSpeaker(speaker);
            if (index != -1)
            {
                // Restarting puts the countdown back to -1, so an entry that had begun to expire
                // is kept again and no longer aged by Update.
                InterestingSpeakers[index] = InterestingSpeaker.Create(speaker, -1, interestingness);
            }
            else
            {
                InterestingSpeakers.Add(InterestingSpeaker.Create(speaker, -1, interestingness));
            }

            // The list is kept sorted, so index 0 is always the most interesting speaker.
            InterestingSpeakers.Sort(InterestingSpeakerSorter);
        }

        /// <summary>
        /// A speaker with no entry in the list is ignored. Nothing is added for it.
        /// </summary>
        public void OnInterestingSpeechFinished(Character speaker)
        {
            int index = FindInterestingSpeaker(speaker);
            if (index != -1)
            {
                // Setting the countdown to 0 starts the expiry. Update then removes the entry once
                // the countdown reaches 15.
                InterestingSpeakers[index] = InterestingSpeaker.Create(speaker, 0, InterestingSpeakers[index].Interestingness);
            }
        }

        /// <summary>
        /// Returns the index of the first entry for this speaker, or -1 when the speaker has no
        /// entry.
        /// </summary>
        int FindInterestingSpeaker(Character speaker)
        {
            for (int i = 0; i < InterestingSpeakers.Count; i++)
            {
                if (InterestingSpeakers[i].Speaker == speaker)
                    return i;
            }

            return -1;
        }

        public Character GetMostInterestingSpeaker()
        {
            if (InterestingSpeakers.Count == 0)
                return null;

            // A top speaker with interestingness 3 or less counts only when the player can control
            // them. Otherwise no one is returned, even when lower entries exist.
            if (InterestingSpeakers[0].Interestingness <= 3 && !InterestingSpeakers[0].Speaker.IsControllableByPlayer())
                return null;

            return InterestingSpeakers[0].Speaker;
        }

        /// <summary>
        /// Update the story
        /// </summary>
        public void Update(TimeSpan dt)
        {
            // Each Update call advances the countdowns by one call, not by elapsed time. An entry
            // whose countdown started at 0 is removed on the sixteenth call after that.
            for (int i = 0; i < InterestingSpeakers.Count; i++)
            {
                // Entries still speaking have a countdown of -1 and are skipped, so only finished
                // speakers are aged.
                if (InterestingSpeakers[i].FinishedCountdown >= 0)
                {
                    if (InterestingSpeakers[i].FinishedCountdown >= 15)
                    {
                        InterestingSpeakers.RemoveAt(i);
                        // Stepping the index back after RemoveAt keeps the next element from being
                        // skipped.
                        --i;
                    }
                    else
                    {
                        // The entry is rebuilt with Create, keeping its speaker and
                        // interestingness and adding one to the countdown. Removing an entry keeps
                        // the rest in order, so the list needs no re-sort here.
                        InterestingSpeakers[i] = InterestingSpeaker.Create(InterestingSpeakers[i].Speaker,
                                                            InterestingSpeakers[i].FinishedCountdown + 1,
                                                            InterestingSpeakers[i].Interestingness);
                    }
                }
            }

            // Condition work runs only after something marked the state dirty, and the flag is
            // cleared first. Anything that marks it dirty during this pass schedules another pass
            // on the next Update.
            if (WantEvaluateConditions == true)
            {
                WantEvaluateConditions = false;

                // Gathering state is refreshed at the start of every dirty pass, before zones and
                // quests are evaluated.
                Session.Instance.UpdateGatherEnabled();

                // Zones are evaluated before quests, so any state a zone changes directly is
                // already seen by the quest checks later in this same pass.
                foreach (TriggerZone triggerZone in TriggerZones)
                    triggerZone.Evaluate();

                // Fail and Complete are expected to take the quest out of ActiveQuests, and the
                // index steps back to match. If either ever left the quest in the list, that quest
                // would be evaluated again right away.
                for (int i = 0; i < ActiveQuests.Count; ++i)
                {
                    ActiveQuest quest = ActiveQuests[i];
                    // Quests in any state other than Active are passed over.
                    if (quest.State == ActiveQuest.EState.Active)
                    {
                        // Failure is checked before completion, so a quest that meets both is
                        // failed.
                        if (quest.EvaluateIsFailed())
                        {
                            quest.Fail();
                            --i;
                        }
                        else if (quest.EvaluateIsCompleted())
                        {
                            quest.Complete();
                            --i;
                        }
                    }
                }

                // Quests are discovered here only after the active quests have been settled, so a
                // quest that becomes discoverable this pass is not evaluated for completion until
                // the next pass.
                List<CoreLib.Quest> questsWithStartConditions = Story.QuestsWithStartConditions;
                foreach (CoreLib.Quest quest in questsWithStartConditions)
                {
                    // Quests already discovered are skipped, so this pass discovers each quest at
                    // most once.
                    if (IsQuestDiscovered(quest.Hash) == false)
                    {
                        // Start conditions run with no actor or target, so conditions that need
                        // them evaluate without one.
                        if (AreAllConditionsSatisfied(quest.StartConditions, null, null, 0))
                        {
                            // Discovery creates the ActiveQuest through GetOrCreateActiveQuest,
                            // which marks conditions dirty again, so another pass runs on the next
                            // Update.
                            DiscoverQuest(quest.Hash);
                        }
                    }
                }

                // Every bucket runs with the controlled character as its actor and no target.
                foreach (EventBucket eventBucket in ActiveEventBuckets)
                {
                    // Bucket events are queued every dirty pass while the conditions hold. A
                    // bucket that should fire only once has to be deactivated by its own events.
                    if (AreAllConditionsSatisfied(eventBucket.Conditions, Session.Instance.ControlledCharacter, null, 0))
                    {
                        QueueEvents(eventBucket.Events, Session.Instance.ControlledCharacter, null);
                    }
                }
            }

            // The session is read once for the queue loop below.
            Session session = Session.Instance;

            // An event fires once the time since it was queued reaches its Delay. A Delay of zero
            // fires in the same Update that queued it.
            for (int i = 0; i < QueuedEvents.Count; ++i)
            {
                if (session.Time - QueuedEvents[i].QueuedTime >= QueuedEvents[i].Event.Delay)
                {
                    // The event is triggered before it is removed. Events queued by the trigger
                    // are appended to the end and can fire later in this same loop.
                    TriggerEvent(QueuedEvents[i].Event, QueuedEvents[i].Actor, QueuedEvents[i].Target);
                    // Anything the trigger queued sits after index i, so removing index i still
                    // removes this event. The index then steps back, so the entry that moved into
                    // place i is checked next.
                    QueuedEvents.RemoveAt(i);
                    --i;
                }
            }

            // The loop runs backwards. If any marker asks to be removed, all markers are rebuilt
            // and the loop stops, because the rebuild replaces the list.
            for (int i = CurrentQuestDestinationMarkers.Count - 1; i >= 0; i--)
            {
                bool wantRemove = false;
                // Each marker reports through the out parameter whether it wants to be removed.
                CurrentQuestDestinationMarkers[i].Update(dt, out wantRemove);

                if (wantRemove)
                {
                    RefreshQuestMarkers();
                    break;
                }
            }

            // The dramatic-death character is kept while the ragdoll lasts, then for 2 seconds
            // after the last ragdoll frame, or after it was deleted.
            if (DramaticDeathCharacter != null)
            {
                // A deleted character no longer refreshes the time, so the two-second wait then
                // counts from its last ragdoll frame.
                if (!DramaticDeathCharacter.Deleted && DramaticDeathCharacter.AnimationPlayer.CurrentState == AnimationPlayer.State.Ragdoll)
                    DramaticDeathLastRagdollTime = Session.Instance.Time;

                // For example, if the last ragdoll frame was at 10 seconds of session time, the
                // reference is cleared on the first Update at 12 seconds or later.
                if (Session.Instance.Time - DramaticDeathLastRagdollTime >= TimeSpan.FromSeconds(2.0))
                    DramaticDeathCharacter = null;
            }
        }

        /// <summary>
        /// Markers for the current quest's destinations. RefreshQuestMarkers rebuilds this list and
        /// the RegionalThreats metric appends to it, and DeleteObject removes the markers that
        /// point at a deleted object.
        /// </summary>
        public List<QuestDestination> CurrentQuestDestinationMarkers = new List<QuestDestination>();

        /// <summary>
        /// Events waiting for their delay. QueueEvents appends to it, and Update fires and removes
        /// the entries whose delay has passed, walking the list in order.
        /// </summary>
        public List<QueuedEvent> QueuedEvents = new List<QueuedEvent>();

        /// <summary>
        /// Each event's own conditions are tested when it is queued, not when it fires, so the
        /// state may have changed by the time its delay runs out.
        /// </summary>
        public static void QueueEvents(List<Event> events, Character actor, Character target)
        {
            // A null event list queues nothing.
            if (events != null)
            {
                for (int i = 0; i < events.Count; ++i)
                {
                    // An event whose conditions fail at this moment is dropped. It is not kept for
                    // another try later.
                    if (AreAllConditionsSatisfied(events[i].Conditions, actor, target, 0))
                    {
                        // The queue time comes from session time. Delay is measured from this
                        // moment.
                        Instance.QueuedEvents.Add(QueuedEvent.Create(events[i], actor, target, Session.Instance.Time));
                    }
                }
            }
        }

        /// <summary>
        /// Carries out one event at once for the given actor and target. The switch on the event
        /// type picks the effect, and a type with no case here does nothing. Cases that change
        /// state read by conditions mark conditions dirty, either directly or through the helpers
        /// they call.
        /// </summary>
        public static void TriggerEvent(Event e, Character actor, Character target)
        {
            switch (e.Type)
            {
                case EventType.DiscoverCharacterName:
                    {
                        // A SubjectHash of 0 means the event acts on the actor. Any other value
                        // names the character by unique ID. Many cases below follow this same
                        // fallback.
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        // A subject that cannot be found, or is not a character, is ignored.
                        if (subjectCharacter != null)
                        {
                            subjectCharacter.NameKnown = true;
                            Instance.SetConditionsDirty();
                        }
                        break;
                    }

                case EventType.DiscoverCharacterBackground:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        if (subjectCharacter != null)
                        {
                            subjectCharacter.BackgroundKnown = true;
                            Instance.SetConditionsDirty();
                        }
                        break;
                    }

                // DiscoverQuest indexes QuestsByDescriptionHash directly, so SubjectHash must be a
                // known quest hash.
                case EventType.DiscoverQuest:
                    Instance.DiscoverQuest(e.SubjectHash);
                    break;

                // CompleteQuest creates the quest first when it was never discovered, so it can be
                // completed directly.
                case EventType.CompleteQuest:
                    Instance.CompleteQuest(e.SubjectHash);
                    break;

                // This variant leaves a quest that was never discovered untouched, and creates
                // nothing.
                case EventType.CompleteQuestIfItIsDiscovered:
                    Instance.CompleteQuestIfItIsDiscovered(e.SubjectHash);
                    break;

                case EventType.FailQuest:
                    {
                        // FailQuest creates the quest if it was never discovered, so it ends up
                        // recorded as failed. FailQuestIfItIsDiscovered leaves undiscovered quests
                        // alone.
                        ActiveQuest quest = Instance.GetOrCreateActiveQuest(Story.QuestsByDescriptionHash[e.SubjectHash]);
                        quest.Fail();
                        break;
                    }
                case EventType.FailQuestIfItIsDiscovered:
                    {
                        // GetActiveQuest returns null for a quest that was never discovered, and
                        // then nothing is failed.
                        ActiveQuest quest = Instance.GetActiveQuest(Story.QuestsByDescriptionHash[e.SubjectHash]);
                        if (quest != null)
                        {
                            quest.Fail();
                        }
                        break;
                    }

                case EventType.DeleteTriggerZones:
                    {
                        StoryManager storyManager = Instance;
                        // Stepping back after Delete assumes that Delete removes the zone from
                        // TriggerZones.
                        for (int i = 0; i < storyManager.TriggerZones.Count; ++i)
                        {
                            TriggerZone triggerZone = storyManager.TriggerZones[i];
                            // Every zone whose hash matches is deleted, not only the first one.
                            if (triggerZone.GetTriggerHash() == e.SubjectHash)
                            {
                                triggerZone.Delete();
                                --i;
                            }
                        }
                    }
                    break;

                case EventType.DeleteObject:
                    {
                        // Here SubjectHash is looked up only by unique ID, with no fallback to the
                        // actor.
                        GameObject gameObject = GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash);
                        if (gameObject != null)
                        {
                            gameObject.Delete();

                            // Any marker that points at the deleted object is removed, so no
                            // marker is left on a deleted target.
                            for (int i = Instance.CurrentQuestDestinationMarkers.Count - 1; i >= 0; i--)
                            {
                                QuestDestination marker = Instance.CurrentQuestDestinationMarkers[i];
                                if (marker.Target == gameObject)
                                {
                                    marker.Delete();
                                    Instance.CurrentQuestDestinationMarkers.RemoveAt(i);
                                }
                            }
                        }
                    }
                    break;

                case EventType.SellFood:
                    // Both sides must exist and be living non-zombies. Otherwise nothing changes
                    // and no notification is shown.
                    if (actor != null && target != null && actor.AliveAndNotZombie && target.AliveAndNotZombie)
                    {
                        // The target buys and must hold gold. The actor sells and must hold food.
                        Equipment targetGold = target.Inventory.GetGold();
                        Equipment actorFood = actor.Inventory.GetFood(actor, actor, false);
                        if (targetGold != null && actorFood != null)
                        {
                            // The price is one gold for one food item. The cast to int keeps 1.
                            float goldValue = 1;

                            // The notifications are raised before the items move, naming the same
                            // items and amounts.
                            Session.Instance.Hud.NotificationManager.AddEquipmentNotification(target, actor, targetGold, (int)goldValue);
                            Session.Instance.Hud.NotificationManager.AddEquipmentNotification(actor, target, actorFood, 1);

                            // Gold moves from target to actor and one food item moves from actor
                            // to target, only when both items exist.
                            actor.Inventory.Add(actor, target.Inventory.Take(target, targetGold, (int)goldValue), null);
                            // Take returns the part it removed from one inventory, and Add puts
                            // that item into the other inventory.
                            target.Inventory.Add(target, actor.Inventory.Take(actor, actorFood, 1));
                        }
                    }
                    break;

                // Same exchange as SellFood, with a drink item from GetDrink in place of food.
                case EventType.SellDrink:
                    if (actor != null && target != null && actor.AliveAndNotZombie && target.AliveAndNotZombie)
                    {
                        Equipment targetGold = target.Inventory.GetGold();
                        Equipment actorDrink = actor.Inventory.GetDrink();

                        if (targetGold != null && actorDrink != null)
                        {
                            float goldValue = 1;

                            Session.Instance.Hud.NotificationManager.AddEquipmentNotification(target, actor, targetGold, (int)goldValue);
                            Session.Instance.Hud.NotificationManager.AddEquipmentNotification(actor, target, actorDrink, 1);

                            actor.Inventory.Add(actor, target.Inventory.Take(target, targetGold, (int)goldValue), null);
                            target.Inventory.Add(target, actor.Inventory.Take(actor, actorDrink, 1));
                        }
                    }
                    break;

                // One food item moves from actor to target with no payment. A notification is
                // shown first.
                case EventType.GiveFood:
                    if (actor != null && target != null && actor.AliveAndNotZombie && target.AliveAndNotZombie)
                    {
                        Equipment actorFood = actor.Inventory.GetFood(actor, actor, false);
                        if (actorFood != null)
                        {
                            Session.Instance.Hud.NotificationManager.AddEquipmentNotification(actor, target, actorFood, 1);
                            target.Inventory.Add(target, actor.Inventory.Take(actor, actorFood, 1));
                        }
                    }
                    break;

                // Same as GiveFood, with a drink item from GetDrink.
                case EventType.GiveDrink:
                    if (actor != null && target != null && actor.AliveAndNotZombie && target.AliveAndNotZombie)
                    {
                        Equipment actorDrink = actor.Inventory.GetDrink();

                        if (actorDrink != null)
                        {
                            Session.Instance.Hud.NotificationManager.AddEquipmentNotification(actor, target, actorDrink, 1);
                            target.Inventory.Add(target, actor.Inventory.Take(actor, actorDrink, 1));
                        }
                    }
                    break;

                // Data is stored as the variable's value, and SetVariable schedules a condition
                // pass.
                case EventType.SetVariable:
                    Instance.SetVariable(Variable.Create(e.SubjectHash, e.Data));
                    break;

                // Data is added to the current value. A variable that was never set starts from 0.
                case EventType.IncrementVariable:
                    Instance.IncrementVariable(e.SubjectHash, e.Data);
                    break;

                // Both characters must exist and be living non-zombies before the trade screen
                // opens.
                case EventType.OpenTradeScreen:
                    if (actor != null && target != null && actor.AliveAndNotZombie && target.AliveAndNotZombie)
                    {
                        Session.Instance.Hud.InfoScreen.ActivateTrade(actor, target);
                    }
                    break;


                // Opens the swap screen through ActivateTake, under the same living non-zombie
                // test as trading.
                case EventType.OpenSwapSuppliesScreen:
                    if (actor != null && target != null && actor.AliveAndNotZombie && target.AliveAndNotZombie)
                    {
                        Session.Instance.Hud.InfoScreen.ActivateTake(actor, target);
                    }
                    break;

                case EventType.SpawnEquipment:
                    if (actor != null)
                    {
                        // The item type is the index of the hash in TypeNameHashes. An unknown
                        // hash gives -1.
                        GameObjectType itemType = (GameObjectType)GameObject.TypeNameHashes.IndexOf(e.ObjectHash);
                        // If Create does not give back Equipment, nothing is added to the actor's
                        // inventory.
                        Equipment item = GameObjectManager.Create(itemType) as Equipment;
                        if (item != null)
                        {
                            // Data is the amount to give, with at least 1, so 0 or a negative
                            // amount still gives one item.
                            item.SetNewAmount(Math.Max(1, (int)e.Data));
                            // Init runs after the amount is set, so the item starts with its final
                            // amount.
                            item.Init();
                                
                            actor.Inventory.Add(actor, item, null);
                        }
                    }
                    break;

                // The actor hands up to Data of an item of the given type to the target, and then
                // reserved gold is adjusted.
                case EventType.GiveEquipment:
                    if (actor != null && target != null)
                    {
                        GameObjectType itemType = (GameObjectType)GameObject.TypeNameHashes.IndexOf(e.ObjectHash);

                        // An actor with no item of that type gives nothing, but the reserved-gold
                        // step below still runs.
                        var item = actor.Inventory.FindItemOfType(itemType);
                        if (item != null)
                        {
                            // Data is how many to take. The amount that was actually taken is what
                            // the notification reports.
                            var item2 = actor.Inventory.Take(actor, item, (int)e.Data);
                            Session.Instance.Hud.NotificationManager.AddEquipmentNotification(actor, target, item2, item2.Amount);

                            // The giver is passed to Add as the third argument, unlike the sales
                            // above, which pass null.
                            target.Inventory.Add(target, item2, actor);
                        }

                        if (itemType == GameObjectType.Gold)
                        {
                            // Reserved gold drops by the amount passed and never goes below 0.
                            actor.ReservedGoldAmount = Math.Max(0, actor.ReservedGoldAmount - (int)e.Data);
                        }
                    }
                    break;

                // Mirror image of GiveEquipment: the target gives the item and the actor receives
                // it, and the target's reserved gold is the one reduced.
                case EventType.TakeEquipment:
                    if (actor != null && target != null)
                    {
                        GameObjectType itemType = (GameObjectType)GameObject.TypeNameHashes.IndexOf(e.ObjectHash);

                        var item = target.Inventory.FindItemOfType(itemType);
                        if (item != null)
                        {
                            var item2 = target.Inventory.Take(target, item, (int)e.Data);
                            Session.Instance.Hud.NotificationManager.AddEquipmentNotification(target, actor, item2, item2.Amount);

                            actor.Inventory.Add(actor, item2, target);
                        }

                        // This runs even when the target held no gold item. For example, reserved
                        // gold 5 with Data 8 drops to 0.
                        if (itemType == GameObjectType.Gold)
                        {
                            target.ReservedGoldAmount = Math.Max(0, target.ReservedGoldAmount - (int)e.Data);
                        }
                    }
                    break;

                // Forces the actor's death and records the actor for the dramatic-death tracking
                // in Update.
                case EventType.DramaticDeath:
                    {
                        if (actor != null)
                        {
                            // The death is forced only if the actor is still alive. The actor is
                            // recorded either way, so Update keeps tracking the ragdoll.
                            if (actor.Alive)
                                actor.OnDie(0.0f, Vector3.Zero, Vector3.Zero);

                            Instance.DramaticDeathCharacter = actor;
                        }
                    }
                    break;

                // Only a living character with an active PlayDead goal is woken. In any other case
                // nothing happens.
                case EventType.WakeUpZombie:
                    {
                        Character character = GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character;
                        if (character != null && character.Alive)
                        {
                            Goal goal;
                            // FindActiveGoal also returns the goal that owns the PlayDead state,
                            // and WakeUp needs both.
                            PlayDead playDeadGoal = character.FindActiveGoal(GoalType.PlayDead, out goal) as PlayDead;
                            if (playDeadGoal != null)
                            {
                                playDeadGoal.WakeUp(character, goal);
                            }
                        }
                    }
                    break;

                case EventType.ActorSpeakToCharacter:
                    {
                        // Despite the local name, the character from SubjectHash is the listener.
                        // The speech is pushed onto the actor, with that character as the second
                        // argument.
                        Character speaker = GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character;
                        Speech speech = Instance.GetSpeechByHash(e.ObjectHash);

                        if (actor != null && speech != null && speaker != null)
                        {
                            // This speaker is allowed to queue speech even when dead or a zombie.
                            if (speaker.AliveAndNotZombie || speaker.GetUniqueID() == Character.UNIQUEID_CassieShort)
                                actor.PushQueuedSpeech(speech, speaker);
                        }
                    }
                    break;

                // The actor says the speech from SubjectHash to the target. The target must be a
                // living non-zombie.
                case EventType.ActorSpeakToTarget:
                    {
                        Speech speech = Instance.GetSpeechByHash(e.SubjectHash);

                        if (actor != null && speech != null && target != null)
                        {
                            if (target.AliveAndNotZombie)
                                actor.PushQueuedSpeech(speech, target);
                        }
                    }
                    break;

                // The character from SubjectHash says the speech from ObjectHash to the target,
                // who must be a living non-zombie.
                case EventType.CharacterSpeakToTarget:
                    {
                        Character speaker = GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character;
                        Speech speech = Instance.GetSpeechByHash(e.ObjectHash);

                        if (target != null && speech != null && speaker != null)
                        {
                            if (target.AliveAndNotZombie)
                                speaker.PushQueuedSpeech(speech, target);
                        }
                    }
                    break;

                // The target says the speech from ObjectHash to the character from SubjectHash,
                // who must be a living non-zombie.
                case EventType.TargetSpeakToCharacter:
                    {
                        Character listener = GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character;
                        Speech speech = Instance.GetSpeechByHash(e.ObjectHash);

                        if (target != null && speech != null && listener != null)
                        {
                            if (listener.AliveAndNotZombie)
                                target.PushQueuedSpeech(speech, listener);
                        }
                    }
                    break;


                // The character from SubjectHash says the speech from ObjectHash to the actor, who
                // must be a living non-zombie.
                case EventType.SpeakToActor:
                    {
                        Character speaker = GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character;
                        Speech speech = Instance.GetSpeechByHash(e.ObjectHash);

                        if (speaker != null && speech != null && actor != null)
                        {
                            if (actor.AliveAndNotZombie)
                                speaker.PushQueuedSpeech(speech, actor);
                        }
                    }
                    break;

                case EventType.SpeakToNearestPlayerControllerCharacter:
                    {
                        // A SubjectHash of 0 makes the actor the speaker.
                        Character speaker = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        Speech speech = Instance.GetSpeechByHash(e.ObjectHash);

                        if (speaker != null)
                        {
                            // The speech goes to the nearest living member of the player community
                            // other than the speaker, measured on the ground plane. Nothing is
                            // said when there is no such member.
                            Character closestCharacter = null;
                            float closestDistanceSq = float.MaxValue;
                            foreach (Character ch in Session.Instance.CommunityManager.PlayerCommunity.Members)
                            {
                                if (ch.AliveAndNotZombie)
                                {
                                    if (ch != speaker)
                                    {
                                        float distSq = (speaker.PosXZ - ch.PosXZ).LengthSquared();
                                        if (distSq < closestDistanceSq)
                                        {
                                            closestCharacter = ch;
                                            closestDistanceSq = distSq;
                                        }
                                    }
                                }
                            }

                            if (closestCharacter != null)
                            {
                                speaker.PushQueuedSpeech(speech, closestCharacter);
                            }
                        }
                    }
                    break;

                // The character from SubjectHash says the speech with no listener. No alive test
                // is made.
                case EventType.SpeakToSelf:
                    {
                        Character speaker = GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character;
                        Speech speech = Instance.GetSpeechByHash(e.ObjectHash);
                        if (speaker != null && speech != null)
                        {
                            speaker.PushQueuedSpeech(speech, null);
                        }
                    }
                    break;

                case EventType.ActorSpeakToSelf:
                    {
                        Speech speech = Instance.GetSpeechByHash(e.ObjectHash);
                        if (actor != null && speech != null)
                        {
                            actor.PushQueuedSpeech(speech, null);
                        }
                    }
                    break;


                // e.Secret is passed through to the membership change, as in the other community
                // join and leave cases.
                case EventType.ActorJoinCommunity:
                    {
                        // The community is the one named by hash, or else the target's community.
                        Community community = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Community : target != null ? target.Community : null;
                        if (actor != null && community != null)
                        {
                            community.AddMemberWithNotifications(actor, e.Secret);
                        }
                    }
                    break;

                // Same as ActorJoinCommunity, except that both the joining character and the
                // community can be named by hash.
                case EventType.CharacterJoinCommunity:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        Community requiredCommunity = e.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as Community : target != null ? target.Community : null;
                        if (subjectCharacter != null && requiredCommunity != null)
                        {
                            requiredCommunity.AddMemberWithNotifications(subjectCharacter, e.Secret);
                        }
                    }
                    break;

                // Removes the subject from whatever community it is in. A subject with no
                // community is left alone.
                case EventType.CharacterLeaveCommunity:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        Community community = subjectCharacter != null ? subjectCharacter.Community : null;
                        if (subjectCharacter != null && community != null)
                        {
                            community.RemoveMemberWithNotifications(subjectCharacter, e.Secret);
                        }
                    }
                    break;

                // Does the same as CharacterLeaveCommunity: the subject, or the actor, leaves its
                // current community.
                case EventType.ActorLeaveCommunity:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;

                        if (subjectCharacter != null && subjectCharacter.Community != null)
                        {
                            subjectCharacter.Community.RemoveMemberWithNotifications(subjectCharacter, e.Secret);
                        }
                    }
                    break;

                // Returns the subject to its initial community and its initial hang-out tile. A
                // subject with no initial community just leaves its current one.
                case EventType.ActorRejoinInitialCommunity:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;

                        if (subjectCharacter != null)
                        {
                            if (subjectCharacter.InitialCommunity != null)
                            {
                                subjectCharacter.InitialCommunity.AddMemberWithNotifications(subjectCharacter);
                                subjectCharacter.HangOutLocation = subjectCharacter.InitialHangOutLocation;
                            }
                            else if (subjectCharacter.Community != null)
                            {
                                subjectCharacter.Community.RemoveMemberWithNotifications(subjectCharacter);
                            }
                        }
                    }
                    break;

                // Moves each eligible member of the subject community into the object community.
                // Either community can fall back to the actor's or the target's community.
                case EventType.CommunityJoinCommunity:
                    {
                        Community subjectCommunity = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Community : actor != null ? actor.Community : null;
                        Community objectCommunity = e.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as Community : target != null ? target.Community : null;
                        if (subjectCommunity != null && objectCommunity != null)
                        {
                            Character newLeader = null;
                            // The new leader is whichever of target and actor already belongs to
                            // the object community, with the target checked first. If neither
                            // belongs, there is no leader.
                            if (target != null && target.Community == objectCommunity)
                            {
                                newLeader = target;
                            }
                            else if (actor != null && actor.Community == objectCommunity)
                            {
                                newLeader = actor;
                            }

                            // The loop runs backwards because members are moved to another
                            // community, which may remove them from this list while it is being
                            // walked.
                            for (int i = subjectCommunity.Members.Count - 1; i >= 0; i--)
                            {
                                Character member = subjectCommunity.Members[i];
                                // Some named characters are never moved. Two others move only once
                                // their quest has been discovered.
                                if (member.AliveAndNotZombie && member.GetUniqueID() != Character.UNIQUEID_KitWakeman && member.GetUniqueID() != Character.UNIQUEID_KateBarlow)
                                {
                                    if ((member.GetUniqueID() != Character.UNIQUEID_BridgetCassidy || Instance.IsQuestDiscovered(ActiveQuest.QUEST_TakeBridgetHome))
                                     && (member.GetUniqueID() != Character.UNIQUEID_WillardWilliams || Instance.IsQuestDiscovered(ActiveQuest.QUEST_KillGrandArmy)))
                                    {
                                        objectCommunity.AddMemberWithNotifications(member);

                                        // Moved members follow the new leader when there is one.
                                        // Otherwise they only change community.
                                        if (newLeader != null)
                                            member.Follow(newLeader);
                                    }
                                }
                            }
                        }
                    }
                    break;

                case EventType.StopFollowing:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        if (subjectCharacter != null)
                        {
                            // Each follower is detached one at a time until none are left. This
                            // relies on Follow(null) removing the follower from the list.
                            while (subjectCharacter.Followers != null && subjectCharacter.Followers.Count > 0)
                                subjectCharacter.Followers[0].Follow((Character)null);

                            // After its followers are released, the subject also stops following
                            // its own leader.
                            subjectCharacter.Follow((Character)null);
                        }
                    }
                    break;

                // Both the subject and the target must be living non-zombies.
                case EventType.ActorFollowTarget:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        if (subjectCharacter != null && target != null && subjectCharacter.AliveAndNotZombie && target.AliveAndNotZombie)
                        {
                            subjectCharacter.Follow(target);
                        }
                    }
                    break;

                // Both communities can be named by hash, or else they are the actor's and the
                // target's.
                case EventType.Introduce:
                    {
                        Community community1 = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Community : actor != null ? actor.Community : null;
                        Community community2 = e.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as Community : target != null ? target.Community : null;
                        if (community1 != null && community2 != null)
                        {
                            CommunityRelationshipType relationship = Session.Instance.CommunityManager.GetRelationship(community1, community2);
                            // The relationship is only raised to Known, never lowered.
                            if (relationship < CommunityRelationshipType.Known)
                            {
                                Session.Instance.CommunityManager.SetRelationship(community1, community2, CommunityRelationshipType.Known);
                            }
                        }
                    }
                    break;

                // Closes an introduction that did not finish: any other relationship is kept as it
                // is.
                case EventType.IntroductionFinished:
                    {
                        Community community1 = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Community : actor != null ? actor.Community : null;
                        Community community2 = e.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as Community : target != null ? target.Community : null;
                        if (community1 != null && community2 != null)
                        {
                            CommunityRelationshipType relationship = Session.Instance.CommunityManager.GetRelationship(community1, community2);
                            // Only a relationship at Introducing is reset to Unknown.
                            if (relationship == CommunityRelationshipType.Introducing)
                            {
                                Session.Instance.CommunityManager.SetRelationship(community1, community2, CommunityRelationshipType.Unknown);
                            }
                        }
                    }
                    break;

                // War is declared whatever the relationship was before, with no test on it.
                case EventType.DeclareWar:
                    {
                        Community community1 = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Community : actor != null ? actor.Community : null;
                        Community community2 = e.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as Community : target != null ? target.Community : null;
                        if (community1 != null && community2 != null)
                        {
                            Session.Instance.CommunityManager.SetRelationship(community1, community2, CommunityRelationshipType.Hostile);
                        }
                    }
                    break;

                // The relationship is set first, and then each community is told of the ceasefire
                // with the other.
                case EventType.CeaseFire:
                    {
                        Community community1 = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Community : actor != null ? actor.Community : null;
                        Community community2 = e.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as Community : target != null ? target.Community : null;
                        if (community1 != null && community2 != null)
                        {
                            Session.Instance.CommunityManager.SetRelationship(community1, community2, CommunityRelationshipType.Ceasefire);
                            community1.OnCeaseFire(community2);
                            community2.OnCeaseFire(community1);

                            // Of the pair, the community that is not the player's is taken. The
                            // spread below happens only when that community is a looter community.
                            Community looters = community1.CommunityType == CommunityType.Player ? community2 : community2.CommunityType == CommunityType.Player ? community1 : null;
                            if (looters != null && looters.CommunityType == CommunityType.Looter)
                            {
                                // The looters also call a ceasefire with every other community
                                // that is hostile to them and has a living member who can follow
                                // the player.
                                foreach (Character ch in Session.Instance.CharacterManager.Characters)
                                {
                                    // Each character stands for its community, so a community with
                                    // several such members may be handled again. By then it is at
                                    // Ceasefire and the hostile test fails.
                                    if (ch.CanFollowPlayer && ch.Community != null && ch.Community != looters)
                                    {
                                        if (ch.AliveAndNotZombie && Session.Instance.CommunityManager.GetRelationship(looters, ch.Community) == CommunityRelationshipType.Hostile)
                                        {
                                            Session.Instance.CommunityManager.SetRelationship(looters, ch.Community, CommunityRelationshipType.Ceasefire);
                                            looters.OnCeaseFire(ch.Community);
                                            ch.Community.OnCeaseFire(looters);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                // The subject greets the character from ObjectHash with a PayRespects speech.
                // Nothing is said when no speech qualifies.
                case EventType.PayRespectsToCharacter:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        Character objectCharacter = GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as Character;
                        if (subjectCharacter != null && objectCharacter != null)
                        {
                            // GetSpeechForSituation uses the shared scratch list, which is empty
                            // between lookups.
                            Speech greeting = Instance.GetSpeechForSituation(subjectCharacter, objectCharacter, SpeechSituation.PayRespects);
                            if (greeting != null)
                            {
                                subjectCharacter.PushQueuedSpeech(greeting, objectCharacter);
                            }
                        }
                    }
                    break;

                // The actor records the speech from SubjectHash as spoken to the target. A
                // SubjectHash of 0 gives a null speech, which is passed on as it is.
                case EventType.RememberSpokenSpeech:
                    if (actor != null)
                    {
                        Speech speech = Instance.GetSpeechByHash(e.SubjectHash);
                        actor.RememberSpokenSpeech(speech, target);
                    }
                    break;

                // These cases give an order through SetLeaderCommand: the giver moves to the
                // receiver and interacts with it, here with a price of 0.
                case EventType.ActorApplyBandageToTarget:
                    if (actor != null && target != null)
                    {
                        actor.SetLeaderCommand(new MoveToAndInteractGoal(actor, InteractionType.ApplyBandage, 0), target);
                    }
                    break;

                case EventType.TargetApplyBandageToActor:
                    if (actor != null && target != null)
                    {
                        target.SetLeaderCommand(new MoveToAndInteractGoal(target, InteractionType.ApplyBandage, 0), actor);
                    }
                    break;

                case EventType.TargetApplyBandageToActorInExchangeForCashMoney:
                    if (actor != null && target != null)
                    {
                        // The target charges its bandaging price for this actor, and the price
                        // goes to the goal.
                        int price = target.GetPriceToBandage(actor);

                        target.SetLeaderCommand(new MoveToAndInteractGoal(target, InteractionType.ApplyBandage, price), actor);
                    }
                    break;

                // Each antigen case orders the giver to walk over and hand an antigen of that
                // colour to the receiver, free of charge.
                case EventType.ActorGiveGreenAntigenToTarget:
                    if (actor != null && target != null)
                    {
                        actor.SetLeaderCommand(new MoveToAndInteractGoal(actor, InteractionType.GiveGreenAntigen, 0), target);
                    }
                    break;

                case EventType.ActorGiveBlueAntigenToTarget:
                    if (actor != null && target != null)
                    {
                        actor.SetLeaderCommand(new MoveToAndInteractGoal(actor, InteractionType.GiveBlueAntigen, 0), target);
                    }
                    break;

                case EventType.ActorGiveRedAntigenToTarget:
                    if (actor != null && target != null)
                    {
                        actor.SetLeaderCommand(new MoveToAndInteractGoal(actor, InteractionType.GiveRedAntigen, 0), target);
                    }
                    break;


                // The target is the giver and the actor the receiver, the reverse of the cases
                // above.
                case EventType.TargetGiveGreenAntigenToActor:
                    if (actor != null && target != null)
                    {
                        target.SetLeaderCommand(new MoveToAndInteractGoal(target, InteractionType.GiveGreenAntigen, 0), actor);
                    }
                    break;

                case EventType.TargetGiveBlueAntigenToActor:
                    if (actor != null && target != null)
                    {
                        target.SetLeaderCommand(new MoveToAndInteractGoal(target, InteractionType.GiveBlueAntigen, 0), actor);
                    }
                    break;

                case EventType.TargetGiveRedAntigenToActor:
                    if (actor != null && target != null)
                    {
                        target.SetLeaderCommand(new MoveToAndInteractGoal(target, InteractionType.GiveRedAntigen, 0), actor);
                    }
                    break;


                case EventType.TargetGiveGreenAntigenToActorInExchangeForCashMoney:
                    if (actor != null && target != null)
                    {
                        Antigen greenAntigen = target.Inventory.GetAntigen(InfectionType.Green);
                        if (greenAntigen != null)
                        {
                            // The sale price is cast down to int. For example, a price of 12.7
                            // becomes 12.
                            int price = (int)target.GetPriceToSell(greenAntigen, actor);
                            target.SetLeaderCommand(new MoveToAndInteractGoal(target, InteractionType.GiveGreenAntigen, price), actor);
                        }
                    }
                    break;

                case EventType.TargetGiveBlueAntigenToActorInExchangeForCashMoney:
                    if (actor != null && target != null)
                    {
                        Antigen blueAntigen = target.Inventory.GetAntigen(InfectionType.Blue);
                        if (blueAntigen != null)
                        {
                            int price = (int)target.GetPriceToSell(blueAntigen, actor);
                            target.SetLeaderCommand(new MoveToAndInteractGoal(target, InteractionType.GiveBlueAntigen, price), actor);
                        }
                    }
                    break;

                case EventType.TargetGiveRedAntigenToActorInExchangeForCashMoney:
                    if (actor != null && target != null)
                    {
                        Antigen redAntigen = target.Inventory.GetAntigen(InfectionType.Red);
                        if (redAntigen != null)
                        {
                            int price = (int)target.GetPriceToSell(redAntigen, actor);
                            target.SetLeaderCommand(new MoveToAndInteractGoal(target, InteractionType.GiveRedAntigen, price), actor);
                        }
                    }
                    break;

                case EventType.Notification:
                    {
                        // ObjectHash is the text to translate. SubjectHash is passed to the
                        // notification as its first argument.
                        WidgetText text = new WidgetText(GameImpl.Translate(e.ObjectHash), Widget.StyleType.Outline);
                        text.Border = new Vector2(Widget.DefaultSpacing, Widget.DefaultSpacing);
                        // The text is kept 48 scaled units narrower than the notification width.
                        text.MaxWidth = Notification.CalcWidth() - 48 * GameImpl.Instance.OldCoordinateConverter;

                        Notification notification = new Notification(e.SubjectHash, 0, null, text);
                        Session.Instance.Hud.NotificationManager.AddNotification(notification);
                    }
                    break;

                // The whole gold item moves rather than a split part, so the notification shows
                // its full amount.
                case EventType.ActorGiveAllGoldToTarget:
                    if (actor != null && target != null)
                    {
                        Equipment wallet = actor.Inventory.GetGold();
                        if (wallet != null)
                        {
                            Session.Instance.Hud.NotificationManager.AddEquipmentNotification(actor, target, wallet, wallet.Amount);
                            // The item is removed and then added, so the same object changes
                            // owner.
                            actor.Inventory.Remove(actor, wallet);
                            target.Inventory.Add(target, wallet);
                        }
                    }
                    break;

                case EventType.ActorGiveAllSuppliesToTarget:
                    if (actor != null && target != null)
                    {
                        // The loop runs backwards so that removing an item does not shift the
                        // items still to be visited.
                        for (int i = actor.Inventory.Count - 1; i >= 0; --i)
                        {
                            Equipment e2 = actor.Inventory.GetItem(i);
                            // Items the actor wants to keep stay. Every other item moves whole,
                            // with a notification.
                            if (actor.CanTransferEquipmentAway(e2) != CantTransferReason.WantToKeepMe)
                            {
                                Session.Instance.Hud.NotificationManager.AddEquipmentNotification(actor, target, e2, e2.Amount);
                                actor.Inventory.Remove(actor, e2);
                                target.Inventory.Add(target, e2);
                            }
                        }
                    }
                    break;

                // Walks the subject to the marker. The false flag keeps the scripted move on after
                // the marker is reached, whereas the _DisableOnReachedTarget variants pass true.
                // Data is passed as the last argument.
                case EventType.EnableScriptedMove:
                    {
                        Character sender = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        TileObject marker = GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as TileObject;
                        if (sender != null && marker != null)
                        {
                            sender.SetScriptedGoalMarker(marker, MovementType.Walk, false, e.Data);
                        }
                    }
                    break;

                // Walking move that passes true, so the move turns off on reaching the marker.
                case EventType.EnableScriptedMove_DisableOnReachedTarget:
                    {
                        Character sender = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        TileObject marker = GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as TileObject;
                        if (sender != null && marker != null)
                        {
                            sender.SetScriptedGoalMarker(marker, MovementType.Walk, true, e.Data);
                        }
                    }
                    break;

                case EventType.EnableScriptedMove_Run:
                    {
                        Character sender = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        TileObject marker = GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as TileObject;
                        if (sender != null && marker != null)
                        {
                            sender.SetScriptedGoalMarker(marker, MovementType.Run, false, e.Data);
                        }
                    }
                    break;

                case EventType.EnableScriptedMove_Run_DisableOnReachedTarget:
                    {
                        Character sender = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        TileObject marker = GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as TileObject;
                        if (sender != null && marker != null)
                        {
                            sender.SetScriptedGoalMarker(marker, MovementType.Run, true, e.Data);
                        }
                    }
                    break;

                // With ObjectHash 0, any scripted move is cleared. Otherwise only a move to that
                // marker is cleared.
                case EventType.DisableScriptedMove:
                    {
                        Character sender = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        TileObject marker = e.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as TileObject : null;
                        if (sender != null)
                        {
                            // Clearing means setting a null marker with Walk, false and 0.
                            if (marker == null || sender.GetScriptedGoalMarker() == marker)
                                sender.SetScriptedGoalMarker(null, MovementType.Walk, false, 0);
                        }
                    }
                    break;

                case EventType.EnableCanFollowPlayer:
                    {
                        // With SubjectHash 0, obj is null and the actor is used as it is.
                        GameObject obj = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) : null;
                        Character character = obj as Character;
                        Community community = obj as Community;
                        if (character != null)
                        {
                            // A character named by hash replaces the actor. A community named by
                            // hash unlocks its living members and leaves the case.
                            actor = character;
                        }
                        else if (community != null)
                        {
                            foreach (Character member in community.Members)
                            {
                                if (member.AliveAndNotZombie)
                                    member.CanFollowPlayer = true;
                            }

                            break;
                        }

                        if (actor != null)
                        {
                            actor.CanFollowPlayer = true;
                        }
                    }
                    break;

                case EventType.DisableCanFollowPlayer:
                    {
                        GameObject obj = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) : null;
                        Character character = obj as Character;
                        Community community = obj as Community;
                        if (character != null)
                        {
                            // A character from SubjectHash replaces the actor for the steps below.
                            actor = character;
                        }
                        else if (community != null)
                        {
                            // Every member is locked, dead ones included, and any member led by a
                            // player-controlled leader stops following.
                            foreach (Character member in community.Members)
                            {
                                member.CanFollowPlayer = false;
                                if (member.SquadLeader != null && member.SquadLeader.IsControllableByPlayer())
                                    member.Follow((Character)null);
                            }

                            break;
                        }

                        if (actor != null)
                        {
                            actor.CanFollowPlayer = false;

                            // The subject stops following only when its squad leader can be
                            // controlled by the player.
                            if (actor.SquadLeader != null && actor.SquadLeader.IsControllableByPlayer())
                                actor.Follow((Character)null);
                        }
                    }
                    break;

                case EventType.SetRank:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        if (subjectCharacter != null)
                        {
                            // The rank is the index of the hash in RankNameHashes.
                            subjectCharacter.SetRank((Rank)Community.RankNameHashes.IndexOf(e.ObjectHash));
                        }
                    }
                    break;

                // Same rank lookup as SetRank, applied to the target.
                case EventType.SetTargetRank:
                    if (target != null)
                    {
                        target.SetRank((Rank)Community.RankNameHashes.IndexOf(e.ObjectHash));
                    }
                    break;

                case EventType.SetVoted:
                    if (actor != null)
                    {
                        // Data holds the vote. VoteMajorityAchieved counts 1 as yes and 2 as
                        // no.
                        actor.Voted = (int)e.Data;
                        Instance.SetConditionsDirty();
                    }
                    break;

                // Subject and object can each be named by hash. Otherwise they are the actor and
                // the target.
                case EventType.Attack:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        Character objectCharacter = e.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as Character : target;

                        if (subjectCharacter != null && objectCharacter != null)
                        {
                            subjectCharacter.SetLeaderCommand(new Attack(subjectCharacter, objectCharacter, false), objectCharacter);
                        }
                    }
                    break;

                // A subject with no gun gets a pistol first, so the ranged attack has a weapon.
                case EventType.Assassinate:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        Character objectCharacter = e.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as Character : target;

                        if (subjectCharacter != null && objectCharacter != null)
                        {
                            if (!subjectCharacter.Inventory.HasAnyGuns())
                                subjectCharacter.Inventory.Add(subjectCharacter, Pistol.Spawn());

                            subjectCharacter.SetLeaderCommand(new RangedAttack(MovementType.Run, true, e.Secret, false), objectCharacter);
                        }
                    }
                    break;

                case EventType.ActivateInvisibleStrain:
                    // This case uses actor without a null test, so the event needs an actor.
                    if (actor.Community != null)
                        actor.Community.RemoveMemberWithNotifications(actor);
                    actor.Infection = InfectionType.Invisible;
                    actor.InvisibleStrainJustActivated = true;
                    // The zombie goal replaces whatever goal the actor had.
                    actor.Goal = new ZombieGoal();
                    Instance.DramaticDeathCharacter = actor;
                    Instance.SetConditionsDirty();
                    break;

                // The flee goal is given as a leader command with no target.
                case EventType.CharacterFleeAndDisappear:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        if (subjectCharacter != null)
                        {
                            subjectCharacter.SetLeaderCommand(new FleeAndDisappearGoal(), null);
                        }
                    }
                    break;

                // Sets the flag that the IsEmbargoLifted condition reads, and schedules a
                // condition pass.
                case EventType.LiftEmbargo:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        if (subjectCharacter != null)
                        {
                            subjectCharacter.EmbargoLifted = true;
                            Instance.SetConditionsDirty();
                        }
                    }
                    break;

                // Sets the flag that the TargetHasBeenAskedAboutKitWakeman condition reads, and
                // schedules a condition pass.
                case EventType.SetAskedAboutKitWakeman:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        if (subjectCharacter != null)
                        {
                            subjectCharacter.AskedAboutKitWakeman = true;
                            Instance.SetConditionsDirty();
                        }
                    }
                    break;

                // An unknown or already active bucket hash changes nothing.
                case EventType.ActivateEventBucket:
                    Instance.ActivateEventBucket(e.SubjectHash);
                    break;

                // Only the first matching bucket is removed.
                case EventType.DeactivateEventBucket:
                    Instance.DeactivateEventBucket(e.SubjectHash);
                    break;

                case EventType.IncrementFirearmsSkill:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        // These skill cases call the character without a null test, so the subject
                        // must resolve.
                        subjectCharacter.IncrementSkillLevel(SkillType.Firearms);
                        break;
                    }

                // Fitness is raised through the Strength skill.
                case EventType.IncrementFitnessSkill:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        subjectCharacter.IncrementSkillLevel(SkillType.Strength);
                        break;
                    }

                case EventType.IncrementConstructionSkill:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        subjectCharacter.IncrementSkillLevel(SkillType.Construction);
                        break;
                    }

                case EventType.IncrementFarmingSkill:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        subjectCharacter.IncrementSkillLevel(SkillType.Farming);
                        break;
                    }

                case EventType.GameComplete:
                    {
                        // The game-complete menu is requested first. The award check below never
                        // changes that request.
                        Session.Instance.WantFinish = Session.WantFinishState.GameCompleteMenu;

                        // The principles award needs all of these story states. For example, every
                        // listed story character must be dead or gone.
                        if (Instance.GetVariable(VAR_TriggeredHatFieldsAndMcCoysWar) == 0
                         && !Instance.IsQuestCompleted(StringUtil.JenkinsHash("QUEST_KillTomAndButch")) && !Instance.IsQuestCompleted(StringUtil.JenkinsHash("QUEST_KillTomAndButchForInsulin"))
                         && (!Instance.IsQuestDiscovered(StringUtil.JenkinsHash("QUEST_RedSandsInsulin")) || Instance.GetVariable(StringUtil.JenkinsHash("VAR_SantaMaddalenaDestroyed")) != 1)
                         && !IsCharacterAlive(Character.UNIQUEID_FelipeEspinosa) && !IsCharacterAlive(Character.UNIQUEID_MikeDoolin)
                         && !IsCharacterAlive(Character.UNIQUEID_ClaraAllison) && (Instance.GetVariable(VAR_AssassinateAlonzoMusgrave) == 0 || !IsCharacterAlive(Character.UNIQUEID_JuanitaBaca))
                         && (Instance.GetVariable(StringUtil.JenkinsHash("VAR_AssassinateWyattIngalls")) == 0 || !IsCharacterAlive(StringUtil.JenkinsHash("UNIQUEID_IdaMarchbanks"))))
                        {
                            bool havePreviouslyDiscoveredCommunityDifferentFromOthersThatAreStillAlive = false;
                            CommunityManager communityManager = Session.Instance.CommunityManager;
                            foreach (Community community in communityManager.Communities)
                            {
                                // Any remaining normal community that is not exempt and relates to
                                // the player at Hostile or above blocks the award.
                                if (community.CommunityType == CommunityType.Normal
                                     && community.GetUniqueID() != Community.COMMUNITY_FEMA
                                     && community.GetUniqueID() != Community.COMMUNITY_LosCeros
                                     && community.GetUniqueID() != Community.COMMUNITY_MonkeyWrenchGulch
                                     && community.GetUniqueID() != StringUtil.JenkinsHash("COMMUNITY_CorneliusChacon")
                                     && communityManager.GetRelationship(community, communityManager.PlayerCommunity) >= CommunityRelationshipType.Hostile)
                                    havePreviouslyDiscoveredCommunityDifferentFromOthersThatAreStillAlive = true;
                            }

                            if (!havePreviouslyDiscoveredCommunityDifferentFromOthersThatAreStillAlive)
                                Awardments.Instance.AddAwardmentProgress(Awardment.CompleteTheGame_Principles);
                        }
                    }
                    break;

                case EventType.GameOver:
                    Session.Instance.WantFinish = Session.WantFinishState.GameOverMenu;
                    break;

                case EventType.Awardment:
                    {
                        // The award is the index of the hash in AwardmentNameHashes.
                        Awardment awardment = (Awardment)Awardments.AwardmentNameHashes.IndexOf(e.SubjectHash);
                        Awardments.Instance.AddAwardmentProgress(awardment);
                    }
                    break;

                // Each notepad case adds a new, initialised notepad to one fixed character's
                // inventory when that character exists.
                case EventType.SpawnFelipeNotepad:
                    {
                        Character felipe = GameObjectManager.Instance.GetObjectByUniqueID(Character.UNIQUEID_FelipeEspinosa) as Character;
                        {
                            if (felipe != null)
                            {
                                // Init runs before the notepad is added to the inventory.
                                FelipeNotepad notepad = new FelipeNotepad();
                                notepad.Init();

                                felipe.Inventory.Add(felipe, notepad);
                            }
                        }
                    }
                    break;

                case EventType.SpawnClaraNotepad:
                    {
                        Character clara = GameObjectManager.Instance.GetObjectByUniqueID(Character.UNIQUEID_ClaraAllison) as Character;
                        {
                            if (clara != null)
                            {
                                ClaraNotepad notepad = new ClaraNotepad();
                                notepad.Init();

                                clara.Inventory.Add(clara, notepad);
                            }
                        }
                    }
                    break;

                case EventType.SpawnAlMartinNotepad:
                    {
                        Character almartin = GameObjectManager.Instance.GetObjectByUniqueID(Character.UNIQUEID_AlMartin) as Character;
                        {
                            if (almartin != null)
                            {
                                AlMartinNotepad notepad = new AlMartinNotepad();
                                notepad.Init();

                                almartin.Inventory.Add(almartin, notepad);
                            }
                        }
                    }
                    break;

                // A SubjectHash of 0 means the hug has no speech with it.
                case EventType.ActorHugTarget:
                    {
                        if (actor != null && target != null)
                        {
                            Speech hugSpeech = e.SubjectHash != 0 ? Instance.GetSpeechByHash(e.SubjectHash) : null;
                            actor.SetLeaderCommand(new MoveToAndInteractGoal(actor, InteractionType.Hug, 0, hugSpeech), target);
                        }
                    }
                    break;

                case EventType.ActorHugCharacter:
                    {
                        if (actor != null)
                        {
                            Speech hugSpeech = e.SubjectHash != 0 ? Instance.GetSpeechByHash(e.SubjectHash) : null;
                            // The hugged character comes from ObjectHash. Nothing happens if it
                            // does not resolve.
                            Character hugTarget = GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as Character;
                            if (hugTarget != null)
                            {
                                actor.SetLeaderCommand(new MoveToAndInteractGoal(actor, InteractionType.Hug, 0, hugSpeech), hugTarget);
                            }
                        }
                    }
                    break;

                case EventType.ActorHugShootTarget:
                    {
                        if (actor != null && target != null)
                        {
                            Speech hugSpeech = e.SubjectHash != 0 ? Instance.GetSpeechByHash(e.SubjectHash) : null;

                            // An actor with no gun gets a pistol before the interaction is
                            // ordered.
                            if (!actor.Inventory.HasAnyGuns())
                                actor.Inventory.Add(actor, Pistol.Spawn());

                            actor.SetLeaderCommand(new MoveToAndInteractGoal(actor, InteractionType.HugShoot, 0, hugSpeech), target);
                        }
                    }
                    break;

                // SubjectHash names the character credited for the blast and may resolve to null.
                // The explosion still happens at the marker.
                case EventType.ExplodeMarker:
                    {
                        Character actor_ = GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character;
                        Marker marker = GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as Marker;

                        if (marker != null)
                        {
                            // Data is passed to Splosion.Spawn with the marker's centre.
                            Splosion.Spawn(actor_, null, marker.GetBoundingBoxCentre(), e.Data, true);
                        }
                    }
                    break;

                case EventType.ExplodeBuilding:
                    {
                        Character actor_ = GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character;
                        Building target_ = GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as Building;
                        if (target_ != null)
                        {
                            // The damage is one more than the building's maximum, then each
                            // inhabitant is hurt separately.
                            target_.OnExplosionImpact(actor_, target_, target_.GetBoundingBoxCentre(), target_.GetMaxDamage() + 1, 10.0f, true);

                            // Empty inhabitant slots are null and are skipped.
                            for (int i = 0; i < target_.Inhabitants.Length; ++i)
                            {
                                Character character = target_.Inhabitants[i];

                                // damageScale is reset for each inhabitant, because OnDamaged
                                // takes it by ref and may change it.
                                float damageScale = 10;
                                if (character != null)
                                    character.OnDamaged(actor_, character, InjuryType.Explosion, SkillType.Construction, ref damageScale, Character.ExplosionHitRadius, character.GetBoundingBoxCentre(), target_.ModelWorld.Forward, Bone.spine2, Vector3.Zero, false, false, false);
                            }
                        }
                    }
                    break;

                // These flags feed the matching RemarkedOn conditions. Nothing here sets them back
                // to false.
                case EventType.SetActorInjuryRemarkedOn:
                    if (actor != null)
                    {
                        actor.InjuryRemarkedOn = true;
                    }
                    break;

                case EventType.SetActorInfectionRemarkedOn:
                    if (actor != null)
                    {
                        actor.InfectionRemarkedOn = true;
                    }
                    break;

                case EventType.SetTargetInjuryRemarkedOn:
                    if (target != null)
                    {
                        target.InjuryRemarkedOn = true;
                    }
                    break;

                case EventType.SetTargetInfectionRemarkedOn:
                    if (target != null)
                    {
                        target.InfectionRemarkedOn = true;
                    }
                    break;

                case EventType.TakeGoldForHostage:
                    if (actor != null && target != null)
                    {
                        Equipment gold = target.Inventory.GetGold();
                        // The ransom is taken only if the target holds at least the full price.
                        // Partial payment never happens.
                        int goldRequired = actor.GetPriceForHostage(target);
                        if (gold != null && gold.Amount >= goldRequired)
                        {
                            // For example, with 30 gold and a price of 20, 20 gold moves to the
                            // actor and 10 stays with the target.
                            Equipment gold2 = target.Inventory.Take(target, gold, goldRequired);
                            Session.Instance.Hud.NotificationManager.AddEquipmentNotification(target, actor, gold2, gold2.Amount);

                            actor.Inventory.Add(actor, gold2, target);
                        }
                    }
                    break;

                // The hang-out tile comes from the marker named by ObjectHash.
                case EventType.SetHangOutLocation:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        Marker objectMarker = GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as Marker;
                        if (subjectCharacter != null && objectMarker != null)
                        {
                            // The tile becomes both the current and the initial hang-out location,
                            // so rejoining the first community returns the character here.
                            subjectCharacter.HangOutLocation = subjectCharacter.InitialHangOutLocation = objectMarker.Tile;
                        }
                    }
                    break;

                // Both delays on survival simulation are lifted at once.
                case EventType.StartSimulatingSurvivalFactors:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        if (subjectCharacter != null)
                        {
                            subjectCharacter.DontSimulateSurvivalFactorsUntilDiscovered = false;
                            subjectCharacter.DontSimulateSurvivalFactorsUntilJoinCommunity = false;
                        }
                    }
                    break;

                // Both communities must be named by hash. There is no fallback to the actor or
                // target.
                case EventType.SetCommunityInvasionTarget:
                    {
                        Community community1 = GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Community;
                        Community community2 = GameObjectManager.Instance.GetObjectByUniqueID(e.ObjectHash) as Community;

                        if (community1 != null && community2 != null)
                        {
                            community1.SetInvasionTarget(community2);
                        }
                    }
                    break;

                case EventType.StartBoxingMatch:
                    {
                        if (actor != null && target != null)
                        {
                            Equipment wallet = actor.Inventory.GetGold();
                            // The wager is indexed by the target's Strength skill, so the skill
                            // must lie within 0 to 5. For example, skill 3 gives a wager of 25.
                            int wagerAmount = StoryManager.BoxerWagerAmount[target.Skillset.Strength];
                            if (wallet != null && wallet.Amount >= wagerAmount)
                            {
                                // The player's character is switched to direct control with
                                // nothing equipped, but not while the fly camera is on.
                                if (actor == Session.Instance.ControlledCharacter && !Session.Instance.GameCamera.FlyCam)
                                {
                                    actor.DirectControlled = true;
                                    actor.DesiredEquipedWeaponType = GameObjectType.Invalid;
                                }

                                // Each fighter records the other as its sparring partner. The lose
                                // and win events clear both.
                                actor.SetSparringPartner(target);
                                target.SetSparringPartner(actor);

                                Session.Instance.Hud.NotificationManager.AddEquipmentNotification(actor, target, wallet, wagerAmount);
                                // The wager moves from actor to target once the match is set up.
                                target.Inventory.Add(target, actor.Inventory.Take(actor, wallet, wagerAmount), null);
                            }
                        }
                    }
                    break;

                // Clears both partners and records a LostFisticuffs memory, passing the target
                // first and the actor second.
                case EventType.LoseBoxingMatch:
                    {
                        if (actor != null && target != null)
                        {
                            actor.SetSparringPartner(null);
                            target.SetSparringPartner(null);

                            Memory.OnMemorableEvent(MemoryType.LostFisticuffs, target, actor, 1, false);
                        }
                    }
                    break;

                case EventType.WinBoxingMatch:
                    {
                        if (actor != null && target != null)
                        {
                            actor.SetSparringPartner(null);
                            target.SetSparringPartner(null);

                            Memory.OnMemorableEvent(MemoryType.WonFisticuffs, target, actor, 1, false);

                            Gold wallet = actor.Inventory.GetGold();
                            // The payout is twice the wager for the actor's Strength. For example,
                            // skill 2 pays 20.
                            int winAmount = StoryManager.BoxerWagerAmount[actor.Skillset.Strength] * 2;
                            // The wallet is first topped up so it holds the payout plus reserved
                            // gold. The payout is then moved to the target, so reserved gold stays
                            // covered.
                            if (wallet == null)
                            {
                                wallet = Gold.Spawn(winAmount + actor.ReservedGoldAmount);
                                actor.Inventory.Add(actor, wallet);
                            }
                            else if (winAmount + actor.ReservedGoldAmount > wallet.Amount)
                                wallet.IncrementAmount((winAmount + actor.ReservedGoldAmount) - wallet.Amount);

                            Session.Instance.Hud.NotificationManager.AddEquipmentNotification(actor, target, wallet, winAmount);
                            // After the top-up, the payout moves from actor to target.
                            target.Inventory.Add(target, actor.Inventory.Take(actor, wallet, winAmount), null);

                            // The award needs a Strength skill of 5 or more.
                            if (actor.Skillset.Strength >= 5)
                                Awardments.Instance.AddAwardmentProgress(Awardment.BareKnuckleChamp);
                        }
                    }
                    break;

                // Only characters already flagged as boxers become known boxers.
                case EventType.SetKnownBoxer:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        if (subjectCharacter != null)
                        {
                            if (subjectCharacter.Boxer)
                                subjectCharacter.KnownBoxer = true;
                        }
                    }
                    break;

                // Marks the community's first ready boxer as known, if that character is a boxer.
                case EventType.SetFirstCommunityBoxerReadyToFightKnown:
                    {
                        Community subjectCommunity = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Community : actor != null ? actor.Community : null;
                        if (subjectCommunity != null)
                        {
                            Character boxer = subjectCommunity.GetFirstBoxerReadyToFight();
                            if (boxer != null)
                            {
                                if (boxer.Boxer)
                                    boxer.KnownBoxer = true;
                            }
                        }
                    }
                    break;

                // A subject that cannot be resolved leaves the controlled character unchanged.
                case EventType.SetControlledCharacter:
                    {
                        Character character = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        if (character != null)
                            Session.Instance.ControlledCharacter = character;
                    }
                    break;

                // This event only turns follower commands on. No case here turns them off.
                case EventType.SetFollowerCommandsEnabled:
                    Session.Instance.FollowerCommandsEnabled = true;
                    break;

                // Speak takes the speech alone, with no listener.
                case EventType.Speak:
                    {
                        Character subjectCharacter = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Character : actor;
                        Speech speech = e.ObjectHash != 0 ? Instance.GetSpeechByHash(e.ObjectHash) : null;
                        if (subjectCharacter != null && speech != null)
                        {
                            subjectCharacter.Speak(speech);
                        }
                    }
                    break;

                // Data is cast to int for the hint.
                case EventType.HintDontExplore:
                    Hud.Instance.HintManager.OnDontExplore((int)e.Data);
                    break;

                // The target is passed to the hint manager as it is, with no null test.
                case EventType.HintKateBarlowGender:
                    Hud.Instance.HintManager.OnKateBarlowGender(target);
                    break;

                case EventType.RealiseJuanitaBacaIsAlive:
                    {
                        Community community = e.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(e.SubjectHash) as Community : actor != null ? actor.Community : null;
                        // This loop does not check community for null, so the subject must resolve
                        // to a community.
                        foreach (Character member in community.Members)
                        {
                            if (member.AliveAndNotZombie)
                                member.DeleteMemory(MemoryType.CausedDeath, Character.UNIQUEID_JuanitaBaca);
                        }
                    }
                    break;

                // The memory events all go through OnMemorableEvent, each with its own memory
                // type.
                case EventType.AccidentallyHurt:
                    OnMemorableEvent(MemoryType.AccidentallyHurt, e, actor, target);
                    break;

                case EventType.IntentionallyHurt:
                    OnMemorableEvent(MemoryType.IntentionallyHurt, e, actor, target);
                    break;

                case EventType.Killed:
                    OnMemorableEvent(MemoryType.Killed, e, actor, target);
                    break;

                // Kills of zombies pass no target, so an ObjectHash of 0 resolves to no third
                // party.
                case EventType.KilledZombie:
                    OnMemorableEvent(MemoryType.KilledZombie, e, actor, null);
                    break;

                case EventType.KilledLooter:
                    OnMemorableEvent(MemoryType.KilledLooter, e, actor, null);
                    break;


                case EventType.Trespassed:
                    OnMemorableEvent(MemoryType.Trespassed, e, actor, target);
                    break;

                case EventType.Begged:
                    OnMemorableEvent(MemoryType.Begged, e, actor, target);
                    break;

                case EventType.ThreatenedSuccessfully:
                    OnMemorableEvent(MemoryType.ThreatenedSuccessfully, e, actor, target);
                    break;

                case EventType.ThreatenedUnsuccessfully:
                    OnMemorableEvent(MemoryType.ThreatenedUnsuccessfully, e, actor, target);
                    break;

                case EventType.GaveGift:
                    OnMemorableEvent(MemoryType.GaveGift, e, actor, target);
                    break;

                case EventType.GaveInappropriateGift:
                    OnMemorableEvent(MemoryType.GaveInappropriateGift, e, actor, target);
                    break;

                case EventType.SelfPitied:
                    OnMemorableEvent(MemoryType.SelfPitied, e, actor, target);
                    break;

                case EventType.Helped:
                    OnMemorableEvent(MemoryType.Helped, e, actor, target);
                    break;

                case EventType.FailedToHelp:
                    OnMemorableEvent(MemoryType.FailedToHelp, e, actor, target);
                    break;

                case EventType.WorkedFor:
                    OnMemorableEvent(MemoryType.WorkedFor, e, actor, target);
                    break;

                case EventType.FailedWorkFor:
                    OnMemorableEvent(MemoryType.FailedWorkFor, e, actor, target);
                    break;

                case EventType.CausedDeath:
                    OnMemorableEvent(MemoryType.CausedDeath, e, actor, target);
                    break;

                case EventType.Bandaged:
                    OnMemorableEvent(MemoryType.Bandaged, e, actor, target);
                    break;

                case EventType.BandagedForFree:
                    OnMemorableEvent(MemoryType.BandagedForFree, e, actor, target);
                    break;

                case EventType.Angry:
                    OnMemorableEvent(MemoryType.Angry, e, actor, target);
                    break;

                case EventType.Sneered:
                    OnMemorableEvent(MemoryType.Sneered, e, actor, target);
                    break;

                case EventType.Encouraged:
                    OnMemorableEvent(MemoryType.Encouraged, e, actor, target);
                    break;

                case EventType.Insulted:
                    OnMemorableEvent(MemoryType.Insulted, e, actor, target);
                    break;

                case EventType.Supported:
                    OnMemorableEvent(MemoryType.Supported, e, actor, target);
                    break;

                case EventType.DisagreedWith:
                    OnMemorableEvent(MemoryType.DisagreedWith, e, actor, target);
                    break;

                case EventType.Sympathised:
                    OnMemorableEvent(MemoryType.Sympathised, e, actor, target);
                    break;

                case EventType.Insensitive:
                    OnMemorableEvent(MemoryType.Insensitive, e, actor, target);
                    break;

                case EventType.Protective:
                    OnMemorableEvent(MemoryType.Protective, e, actor, target);
                    break;

                case EventType.Callous:
                    OnMemorableEvent(MemoryType.Callous, e, actor, target);
                    break;

                case EventType.Cowardly:
                    OnMemorableEvent(MemoryType.Cowardly, e, actor, target);
                    break;

                case EventType.NegotiatedSuccessfully:
                    OnMemorableEvent(MemoryType.NegotiatedSuccessfully, e, actor, target);
                    break;

                case EventType.NegotiatedUnsuccessfully:
                    OnMemorableEvent(MemoryType.NegotiatedUnsuccessfully, e, actor, target);
                    break;

                case EventType.Robbed:
                    OnMemorableEvent(MemoryType.Robbed, e, actor, target);
                    break;

                case EventType.CausedInfection:
                    OnMemorableEvent(MemoryType.CausedInfection, e, actor, target);
                    break;

                case EventType.FlirtedWith:
                    OnMemorableEvent(MemoryType.FlirtedWith, e, actor, target);
                    break;

                case EventType.HungOutWith:
                    OnMemorableEvent(MemoryType.HungOutWith, e, actor, target);
                    break;

                case EventType.PositiveApprovalHistory:
                    OnMemorableEvent(MemoryType.PositiveApprovalHistory, e, actor, target);
                    break;

                case EventType.NegativeApprovalHistory:
                    OnMemorableEvent(MemoryType.NegativeApprovalHistory, e, actor, target);
                    break;

                case EventType.PositiveRespectHistory:
                    OnMemorableEvent(MemoryType.PositiveRespectHistory, e, actor, target);
                    break;

                case EventType.NegativeRespectHistory:
                    OnMemorableEvent(MemoryType.NegativeRespectHistory, e, actor, target);
                    break;

                case EventType.Partner:
                    OnMemorableEvent(MemoryType.Partner, e, actor, target);
                    break;

                case EventType.Sibling:
                    OnMemorableEvent(MemoryType.Sibling, e, actor, target);
                    break;

                case EventType.Brave:
                    OnMemorableEvent(MemoryType.Brave, e, actor, target);
                    break;

                case EventType.SavedLife:
                    OnMemorableEvent(MemoryType.SavedLife, e, actor, target);
                    break;

                case EventType.SoldTo:
                    OnMemorableEvent(MemoryType.SoldTo, e, actor, target);
                    break;

                case EventType.BoughtFrom:
                    OnMemorableEvent(MemoryType.BoughtFrom, e, actor, target);
                    break;

                case EventType.LeadershipCausedDeath:
                    OnMemorableEvent(MemoryType.LeadershipCausedDeath, e, actor, target);
                    break;

                case EventType.LeadershipCausedThirst:
                    OnMemorableEvent(MemoryType.LeadershipCausedThirst, e, actor, target);
                    break;

                case EventType.LeadershipCausedHunger:
                    OnMemorableEvent(MemoryType.LeadershipCausedHunger, e, actor, target);
                    break;

                case EventType.LeadershipCausedSleepDeprivation:
                    OnMemorableEvent(MemoryType.LeadershipCausedSleepDeprivation, e, actor, target);
                    break;

                case EventType.LeadershipCausedHighBloodSugar:
                    OnMemorableEvent(MemoryType.LeadershipCausedHighBloodSugar, e, actor, target);
                    break;

                case EventType.LeadershipCausedLackOfHygiene:
                    OnMemorableEvent(MemoryType.LeadershipCausedLackOfHygiene, e, actor, target);
                    break;

                case EventType.LeadershipCausedLackOfSpace:
                    OnMemorableEvent(MemoryType.LeadershipCausedLackOfSpace, e, actor, target);
                    break;


                case EventType.LeadershipBuiltWaterTower:
                    OnMemorableEvent(MemoryType.LeadershipBuiltWaterTower, e, actor, target);
                    break;

                case EventType.LeadershipBuiltFridge:
                    OnMemorableEvent(MemoryType.LeadershipBuiltFridge, e, actor, target);
                    break;

                case EventType.LeadershipGaveGift:
                    OnMemorableEvent(MemoryType.LeadershipGaveGift, e, actor, target);
                    break;

                case EventType.KickedFromCommunity:
                    OnMemorableEvent(MemoryType.KickedFromCommunity, e, actor, target);
                    break;

                // No target is passed, so an ObjectHash of 0 gives no third party.
                case EventType.LeftCommunity:
                    OnMemorableEvent(MemoryType.LeftCommunity, e, actor, null);
                    break;

                case EventType.LeadershipDefeated:
                    OnMemorableEvent(MemoryType.LeadershipDefeated, e, actor, target);
                    break;

                case EventType.WonFisticuffs:
                    OnMemorableEvent(MemoryType.WonFisticuffs, e, actor, target);
                    break;

                case EventType.LostFisticuffs:
                    OnMemorableEvent(MemoryType.LostFisticuffs, e, actor, target);
                    break;


                case EventType.MadeParanoid:
                    OnMemorableEvent(MemoryType.MadeParanoid, e, actor, target);
                    break;

                case EventType.DeclaredWar:
                    OnMemorableEvent(MemoryType.DeclaredWar, e, actor, target);
                    break;

                case EventType.Betrayed:
                    OnMemorableEvent(MemoryType.Betrayed, e, actor, target);
                    break;            
            }
        }

        /// <summary>
        /// False for a missing object, an object that is not a character, a dead character and a
        /// zombie alike.
        /// </summary>
        static bool IsCharacterAlive(int uniqueID)
        {
            Character character = GameObjectManager.Instance.GetObjectByUniqueID(uniqueID) as Character;
            return character != null && character.AliveAndNotZombie;
        }

        /// <summary>
        /// Resolves an event or condition parameter. The special hashes ACTOR and TARGET map to the
        /// actor or target, any other non-zero hash is looked up by unique ID, and 0 falls back to
        /// the actor when i is 0 or the target when i is 1.
        /// </summary>
        static GameObject GetObjectParam(int i, int hash, Character actor, Character target)
        {
            if (hash != 0)
            {
                if (hash == ACTOR)
                    return actor;

                if (hash == TARGET)
                    return target;

                return GameObjectManager.Instance.GetObjectByUniqueID(hash);
            }

            // For example, OnMemorableEvent resolves its third party with i set to 1, so an
            // ObjectHash of 0 gives the target.
            if (i == 0)
                return actor;

            if (i == 1)
                return target;

            // Any other index with a hash of 0 gives null.
            return null;
        }

        static void OnMemorableEvent(MemoryType memoryType, Event e, Character actor, Character target)
        {
            // The third party is resolved before actor is overwritten, so the ACTOR and TARGET
            // hashes still refer to the original pair.
            GameObject thirdParty = GetObjectParam(1, e.ObjectHash, actor, target);
            // The subject replaces actor. With a SubjectHash of 0 it stays the actor.
            actor = GetObjectParam(0, e.SubjectHash, actor, target) as Character;

            // A Killed memory is dropped while the victim is still alive.
            if (memoryType == MemoryType.Killed && thirdParty is Character && (thirdParty as Character).AliveAndNotZombie)
                return;

            if (memoryType == MemoryType.LeadershipDefeated)
            {
                // The defeated party is recorded as the victim's community, not the victim.
                if (thirdParty is Character)
                    thirdParty = (thirdParty as Character).Community;
                // Leadership defeat is remembered by the actor's community leader, so the actor
                // needs a community.
                actor = actor.Community.Leader;
            }

            // A Data value of 0 counts as 1.
            Memory.OnMemorableEvent(memoryType, actor, thirdParty, e.Data != 0 ? e.Data : 1, e.Secret);
        }

        /// <summary>
        /// Determines whether any one of the conditions is satisfied for the actor and target.
        /// </summary>
        public static bool AreAnyConditionsSatisfied(List<Condition> conditions, Character actor, Character target, int param = 0)
        {
            // A null or empty list is never satisfied, unlike AreAllConditionsSatisfied.
            if (conditions != null)
            {
                // The first satisfied condition ends the search.
                for (int i = 0; i < conditions.Count; ++i)
                    if (IsConditionSatisfied(conditions[i], actor, target, param))
                        return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether all conditions are satisfied for the specified actor and target.
        /// </summary>
        public static bool AreAllConditionsSatisfied(List<Condition> conditions, Character actor, Character target, int param = 0)
        {
            // A null or empty list is always satisfied.
            if (conditions != null)
            {
                // The first failed condition ends the search.
                for (int i = 0; i < conditions.Count; ++i)
                    if (!IsConditionSatisfied(conditions[i], actor, target, param))
                        return false;
            }
            
            return true;
        }

        /// <summary>
        /// Determines whether the specified condition and actor parameter is satisfied.
        /// </summary>
        public static bool IsConditionSatisfied(Condition condition, Character actor, Character target, int param)
        {
            // Not inverts every condition type, including cases that fell through to false because
            // of a missing actor.
            bool isSatisfied = IsConditionSatisfiedEx(ref condition, actor, target, param);

            if (condition.Not)
                isSatisfied = !isSatisfied;

            return isSatisfied;
        }

        /// <summary>
        /// Determines whether the specified condition and actor parameter is satisfied.
        /// </summary>
        public static bool IsConditionSatisfiedEx(ref Condition condition, Character actor, Character target, int param)
        {
            // Each case returns its own answer. The Not flag is applied by IsConditionSatisfied,
            // not here.
            switch (condition.Type)
            {
                case ConditionType.CharacterIsDead:
                    {
                        Character c = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character;
                        // A character that cannot be found counts as dead.
                        return c == null || !c.Alive;
                    }

                case ConditionType.CharacterIsDeadOrZombie:
                    {
                        Character c = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character;
                        // Missing, dead and zombie all count.
                        return c == null || !c.Alive || c.Zombie;
                    }

                case ConditionType.CharacterIsSleeping:
                    {
                        Character c = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character;
                        // A character that cannot be found is not sleeping.
                        return c != null && c.IsSleeping();
                    }

                case ConditionType.ActorIsControllableByPlayer:
                    // Only the actor is tested. SubjectHash is not used.
                    return actor != null && actor.IsControllableByPlayer();

                case ConditionType.CommunityHasNFoodItems:
                    {
                        Community c = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community;
                        // Data is the minimum count. For example, Data 3 is met by 3 or more food
                        // items.
                        return c != null && c.CountFoodItems() >= condition.Data;
                    }

                case ConditionType.CommunityHasNDrinkItems:
                    {
                        Community c = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community;
                        return c != null && c.CountDrinkItems() >= condition.Data;
                    }

                case ConditionType.CommunityHasNItemsOfType:
                    {
                        Community c = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community;
                        GameObjectType itemType = (GameObjectType)GameObject.TypeNameHashes.IndexOf(condition.ObjectHash);
                        return c != null && c.CountInventoryItemsOfType(itemType) >= condition.Data;
                    }

                case ConditionType.CommunityHasBackpack:
                    {
                        Community c = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community;
                        return c != null && c.CountBackpacks() >= condition.Data;
                    }

                case ConditionType.BuildingIsOccupiedByCommunity:
                    {
                        Building b = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Building;
                        Community c = GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Community;
                        return c != null && b != null && b.GetOccupiedByCommunity() == c;
                    }

                case ConditionType.GameObjectHasNItemsOfType:
                    {
                        // Any BasicModelObject with an inventory qualifies, not only characters.
                        BasicModelObject bmo = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as BasicModelObject;
                        GameObjectType itemType = (GameObjectType)GameObject.TypeNameHashes.IndexOf(condition.ObjectHash);
                        return bmo != null && bmo.GetInventory().CountItemsOfType(itemType) >= condition.Data;
                    }

                case ConditionType.ActorHasNItemsOfType:
                    {
                        GameObjectType itemType = (GameObjectType)GameObject.TypeNameHashes.IndexOf(condition.ObjectHash);
                        return actor != null && actor.Inventory.CountItemsOfType(itemType) >= condition.Data;
                    }

                case ConditionType.LikesGift:
                    {
                        // When SubjectHash is set, it replaces the actor as the character whose
                        // taste is tested.
                        if (condition.SubjectHash != 0)
                            actor = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character;
                        GameObjectType itemType = (GameObjectType)GameObject.TypeNameHashes.IndexOf(condition.ObjectHash);
                        return actor != null && actor.LikesGift(itemType);
                    }

                case ConditionType.ActorHasId:
                    return actor != null && actor.GetUniqueID() == condition.SubjectHash;

                case ConditionType.TargetHasId:
                    return target != null && target.GetUniqueID() == condition.SubjectHash;

                case ConditionType.TargetNameIsKnown:
                    return target != null && target.NameKnown;

                case ConditionType.CharacterNameIsKnown:
                    {
                        Character subjectCharacter = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character;
                        return subjectCharacter != null && subjectCharacter.NameKnown;
                    }

                case ConditionType.TargetBackgroundIsKnown:
                    return target != null && target.BackgroundKnown;

                case ConditionType.ActorHasGold:
                    // For example, Data 10 is met by 10 or more gold.
                    return actor != null && actor.Inventory.GetGoldAmount() >= condition.Data;

                case ConditionType.ActorHasBackpack:
                    // A backpack counts only if GetBestBackpack returns one for the actor's
                    // effective Strength.
                    return actor != null && actor.Inventory.GetBestBackpack(actor.GetSkillLevelWithEffects(SkillType.Strength)) != null;

                case ConditionType.CharacterHasBackpack:
                    {
                        Character subjectCharacter = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character;
                        return subjectCharacter != null && subjectCharacter.Inventory.GetBestBackpack(subjectCharacter.GetSkillLevelWithEffects(SkillType.Strength)) != null;
                    }

                case ConditionType.ActorIsMemberOf:
                    return actor != null && actor.Community != null && actor.Community.GetUniqueID() == condition.SubjectHash;

                case ConditionType.TargetIsMemberOf:
                    return target != null && target.Community != null && target.Community.GetUniqueID() == condition.SubjectHash;

                case ConditionType.CharacterIsMemberOf:
                    {
                        Character character = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character;
                        Community required = GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Community;
                        return character != null && required != null && character.Community == required;
                    }

                case ConditionType.ActorAndTargetAreMembersOfSameCommunity:
                    // Two characters with no community do not count as the same community, because
                    // the actor's community must not be null.
                    return actor != null && target != null && actor.Community != null && actor.Community == target.Community;

                case ConditionType.VariableEquals:
                    // The comparison is exact float equality. A variable that was never set reads
                    // 0, so Data 0 matches it.
                    return Instance.GetVariable(condition.SubjectHash) == condition.Data;

                case ConditionType.VariableIsGreaterThanOrEqual:
                    return Instance.GetVariable(condition.SubjectHash) >= condition.Data;

                case ConditionType.VariableEqualsOrActorDoesNotHaveId:
                    // Met if the variable matches, or if there is no actor, or if the actor is
                    // anyone other than the character named by ObjectHash.
                    return Instance.GetVariable(condition.SubjectHash) == condition.Data || actor == null || actor.GetUniqueID() != condition.ObjectHash;

                case ConditionType.VariableEqualsAndCharacterIsDeadOrZombie:
                    {
                        Character characterToTest = GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Character;
                        return Instance.GetVariable(condition.SubjectHash) == condition.Data
                            && (characterToTest == null || !characterToTest.Alive || characterToTest.Zombie);
                    }

                case ConditionType.ActorHasIdAndQuestIsActive:
                    return actor != null && actor.GetUniqueID() == condition.SubjectHash && Instance.IsQuestActive(condition.ObjectHash);

                case ConditionType.QuestIsActive:
                    return Instance.IsQuestActive(condition.SubjectHash);

                case ConditionType.QuestIsDiscovered:
                    return Instance.IsQuestDiscovered(condition.SubjectHash);

                case ConditionType.QuestIsCompleted:
                    return Instance.IsQuestCompleted(condition.SubjectHash);

                case ConditionType.QuestIsFailed:
                    return Instance.IsQuestFailed(condition.SubjectHash);

                // Met if any discovered quest in the group has failed. The other quests in the
                // group do not matter.
                case ConditionType.QuestGroupIsFailed:
                    foreach (KeyValuePair<int, ActiveQuest> kvp in Instance.DiscoveredQuests)
                    {
                        if (kvp.Value.Quest.GroupHash == condition.SubjectHash)
                        {
                            if (kvp.Value.State == ActiveQuest.EState.Failed)
                            {
                                return true;
                            }
                        }
                    }
                    return false;


                case ConditionType.ActorHasWrinkles:
                    return actor != null && actor.Appearance.Wrinkles >= condition.Data;

                case ConditionType.GateIsOpen:
                    {
                        Gate gateObject = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Gate;
                        // A gate that cannot be found counts as open.
                        return gateObject == null || gateObject.GateState == GateState.Open;
                    }

                case ConditionType.CommunityMemberCount:
                    {
                        // Counts living non-zombie members. The community falls back to the
                        // actor's.
                        Community c = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community : actor != null ? actor.Community : null;
                        return c != null && c.GetLivingNonZombieMemberCount() >= condition.Data;
                    }

                case ConditionType.CharacterIsUsable:
                    {
                        Character c = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character;
                        // Usable means alive, not a zombie and in a player-type community.
                        return c != null && c.AliveAndNotZombie && c.Community != null && c.Community.CommunityType == CommunityType.Player;
                    }

                case ConditionType.ActorIsDirectControlled:
                    return actor != null && actor.DirectControlled;

                case ConditionType.TargetIsDirectControlled:
                    return target != null && target.DirectControlled;

                case ConditionType.ActorIsControlledCharacter:
                    return actor != null && actor == Session.Instance.ControlledCharacter;

                case ConditionType.TargetIsControlledCharacter:
                    return target != null && target == Session.Instance.ControlledCharacter;

                case ConditionType.ActorHasUnbandagedInjury:
                    return actor != null && actor.HasUnbandagedInjury(0);

                case ConditionType.ActorHasInjuryTargetCanBandage:
                    // The injury only counts if it is beyond what the target can treat, which is
                    // the lower of their Medicine skill and their best bandage level.
                    return actor != null && target != null && actor.HasUnbandagedInjury(Math.Min(target.GetSkillLevelWithEffects(SkillType.Medicine), Math.Max(0, target.Inventory.FindHighestBandageLevel())));

                case ConditionType.TargetHasUnbandagedInjury:
                    return target != null && target.HasUnbandagedInjury(0);

                case ConditionType.TargetHasInjuryActorCanBandage:
                    // Same test with the roles swapped: the actor's Medicine skill and best
                    // bandage decide the level.
                    return actor != null && target != null && target.HasUnbandagedInjury(Math.Min(actor.GetSkillLevelWithEffects(SkillType.Medicine), actor.Inventory.FindHighestBandageLevel()));

                case ConditionType.ActorCanAffordMedicalAttentionFromTarget:
                    return actor != null && target != null && actor.Inventory.GetGoldAmount() >= target.GetPriceToBandage(actor);

                case ConditionType.ActorHasLegInjury:
                    return actor != null && actor.HasLegInjury();

                case ConditionType.ActorHasArmInjury:
                    return actor != null && actor.HasArmInjury();

                case ConditionType.ActorHasHeadInjury:
                    return actor != null && actor.HasInjury(InjuryLocation.Head);

                case ConditionType.ActorHasTorsoInjury:
                    return actor != null && actor.HasInjury(InjuryLocation.Torso);

                case ConditionType.ActorHasInfectedInjury:
                    return actor != null && actor.HasAnyInfectedInjuries();

                case ConditionType.ActorHasInfectedInjuryGreenStrain:
                    return actor != null && actor.HasInjuryWithInfectionType(InfectionType.Green);

                case ConditionType.ActorHasInfectedInjuryBlueStrain:
                    return actor != null && actor.HasInjuryWithInfectionType(InfectionType.Blue);

                case ConditionType.ActorHasInfectedInjuryRedStrain:
                    return actor != null && actor.HasInjuryWithInfectionType(InfectionType.Red);

                case ConditionType.ActorHasInfectedInjuryWhiteStrain:
                    // This case tests InfectionType.Black.
                    return actor != null && actor.HasInjuryWithInfectionType(InfectionType.Black);

                case ConditionType.TargetHasInfectedInjury:
                    return target != null && target.HasAnyInfectedInjuries();

                case ConditionType.TargetHasInfectedInjuryGreenStrain:
                    return target != null && target.HasInjuryWithInfectionType(InfectionType.Green);

                case ConditionType.TargetHasInfectedInjuryBlueStrain:
                    return target != null && target.HasInjuryWithInfectionType(InfectionType.Blue);

                case ConditionType.TargetHasInfectedInjuryRedStrain:
                    return target != null && target.HasInjuryWithInfectionType(InfectionType.Red);

                case ConditionType.TargetInfectionProgression:
                    // For example, Data 0.5 is met when progression reaches 0.5 or more.
                    return target != null && target.GetInfectionProgression() >= condition.Data;

                case ConditionType.CharacterHasInfectedInjuryGreenStrain:
                    {
                        Character subjectCharacter = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character;
                        return subjectCharacter != null && subjectCharacter.HasInjuryWithInfectionType(InfectionType.Green);
                    }

                case ConditionType.ActorHasAntigenForTarget:
                    return actor != null && target != null && actor.Inventory.HasAntigenForInjuries(target);

                case ConditionType.ActorCanAffordItemFromTarget:
                    // Without both actor and target, this breaks out and ends at the final false.
                    if (actor != null && target != null)
                    {
                        GameObjectType itemType = (GameObjectType)GameObject.TypeNameHashes.IndexOf(condition.ObjectHash);
                        Equipment e0 = target.Inventory.FindItemOfType(itemType);
                        // The target's price for the item it finds must be no more than the
                        // actor's gold.
                        return e0 != null && target.GetPriceToSell(e0, actor) <= actor.Inventory.GetGoldAmount();
                    }
                    break;

                case ConditionType.CharacterIsSelected:
                    {
                        if (condition.SubjectHash != 0)
                            actor = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character;

                        // With a SubjectHash of 0 the actor is compared. A null actor matches only
                        // when no character is controlled.
                        return Session.Instance.ControlledCharacter == actor;
                    }

                case ConditionType.CharacterIsInAGroup:
                    {
                        Character subjectCharacter = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character;
                        // In a group means having a squad leader or at least one follower.
                        return subjectCharacter != null && (subjectCharacter.SquadLeader != null || (subjectCharacter.Followers != null && subjectCharacter.Followers.Count > 0));
                    }

                case ConditionType.CharacterIsInACommunity:
                    {
                        if (condition.SubjectHash != 0)
                            actor = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character;

                        // Met when the character belongs to any community.
                        return actor != null && actor.Community != null;
                    }

                case ConditionType.BuildingOfTypeIsOnMarker:
                    {
                        Marker marker = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Marker;
                        GameObjectType objectType = (GameObjectType)GameObject.TypeNameHashes.IndexOf(condition.ObjectHash);
                        if (marker != null)
                        {
                            // Only objects in the lookup square of the marker's tile are searched.
                            List<TileObject> objects = Terrain.Instance.GetObjectsInLookupSquare(marker.Tile.X, marker.Tile.Y);
                            if (objects != null)
                            {
                                foreach (TileObject obj in objects)
                                {
                                    if (obj.GetGameObjectType() == objectType)
                                    {
                                        TerrainCoord tile = marker.Tile;
                                        // The object must cover the marker's tile, not merely
                                        // share its lookup square.
                                        if (tile.IsWithinBounds(obj.GetMinTile(), obj.GetMaxTile()))
                                        {
                                            // The first matching object still under construction
                                            // returns false at once, without looking further.
                                            if (obj.GetUnderConstructionInfo() != null)
                                                return false;

                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    return false;

                case ConditionType.CommunityHasBuildingOfType:
                    {
                        Community community = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community;
                        GameObjectType objectType = (GameObjectType)GameObject.TypeNameHashes.IndexOf(condition.ObjectHash);
                        if (community != null)
                        {
                            foreach (Prop building in community.Buildings)
                            {
                                // Buildings still under construction are skipped, and any finished
                                // building of the type is enough.
                                if (building.GetUnderConstructionInfo() == null && building.GetGameObjectType() == objectType)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    return false;

                case ConditionType.CommunityHasMaizePatch:
                    {
                        Community communityDestination = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community;
                        if (communityDestination == null)
                            return false;

                        // The maize count is looked up by the community's Id, not by its unique
                        // ID.
                        return Session.Instance.MaizeManager.GetCommunityMaizeCount(communityDestination.Id) >= condition.Data;
                    }

                case ConditionType.CommunityIntroductionHasStarted:
                    {
                        Community community1 = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community : actor != null ? actor.Community : null;
                        // When either community cannot be resolved, this condition counts as met.
                        Community community2 = condition.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Community : target != null ? target.Community : null;
                        if (community1 == null)
                            return true;
                        if (community2 == null)
                            return true;

                        // Any relationship ranked at or above Introducing counts.
                        return Session.Instance.CommunityManager.GetRelationship(community1, community2) >= CommunityRelationshipType.Introducing;
                    }

                case ConditionType.CommunityIsIntroduced:
                    {
                        Community community1 = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community : actor != null ? actor.Community : null;
                        Community community2 = condition.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Community : target != null ? target.Community : null;
                        if (community1 == null)
                            return true;
                        if (community2 == null)
                            return true;

                        return Session.Instance.CommunityManager.GetRelationship(community1, community2) >= CommunityRelationshipType.Known;
                    }

                case ConditionType.CommunityIsAtWar:
                    {
                        Community community1 = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community : actor != null ? actor.Community : null;
                        Community community2 = condition.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Community : target != null ? target.Community : null;
                        // When either community cannot be resolved, this condition is not met.
                        if (community1 == null)
                            return false;
                        if (community2 == null)
                            return false;

                        // Only an exact Hostile relationship counts.
                        return Session.Instance.CommunityManager.GetRelationship(community1, community2) == CommunityRelationshipType.Hostile;
                    }

                case ConditionType.CommunityHasCeasedFire:
                    {
                        Community community1 = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community : actor != null ? actor.Community : null;
                        Community community2 = condition.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Community : target != null ? target.Community : null;
                        if (community1 == null)
                            return false;
                        if (community2 == null)
                            return false;

                        return Session.Instance.CommunityManager.GetRelationship(community1, community2) == CommunityRelationshipType.Ceasefire;
                    }

                case ConditionType.CommunityIsDefeated:
                    {
                        Community community = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community : actor != null ? actor.Community : null;
                        if (community == null)
                            return false;

                        // Defeated means no living non-zombie members, or a ceasefire with the
                        // player community.
                        return community.GetLivingNonZombieMemberCount() == 0 || Session.Instance.CommunityManager.GetRelationship(community, Session.Instance.CommunityManager.PlayerCommunity) == CommunityRelationshipType.Ceasefire;
                    }

                case ConditionType.CommunityIsAtWarOrDefeated:
                    {
                        Community community = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community : actor != null ? actor.Community : null;
                        if (community == null)
                            return false;

                        // Here any relationship ranked at or above Hostile counts as at war.
                        return community.GetLivingNonZombieMemberCount() == 0 || Session.Instance.CommunityManager.GetRelationship(community, Session.Instance.CommunityManager.PlayerCommunity) >= CommunityRelationshipType.Hostile;
                    }

                case ConditionType.IsLooter:
                    {
                        Character character = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        if (character != null)
                        {
                            if (character.Community != null)
                                return character.Community.IsLooterCommunity();

                            // A character with no community counts as a looter when its first name
                            // or surname hash is 0.
                            return character.FirstNameHash == 0 || character.SurnameHash == 0;
                        }
                    }
                    return false;

                case ConditionType.TargetIsLooter:
                    {
                        if (target != null)
                        {
                            // Only the two looter community types count here. They are checked
                            // directly, not through IsLooterCommunity.
                            if (target.Community != null)
                                return target.Community.CommunityType == CommunityType.AmbientLooter || target.Community.CommunityType == CommunityType.Looter;

                            return target.FirstNameHash == 0 || target.SurnameHash == 0;
                        }
                    }
                    return false;

                case ConditionType.ScriptedMoveHasFinished:
                    {
                        Character subjectCharacter = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        ScriptedGoal subjectGoal = subjectCharacter != null ? subjectCharacter.GetScriptedGoal() : null;
                        // A missing, dead or zombie subject counts as finished.
                        if (subjectCharacter == null || !subjectCharacter.AliveAndNotZombie)
                            return true;

                        if (subjectGoal == null)
                            return false;

                        return subjectGoal.IsMoveFinished();
                    }

                case ConditionType.ScriptedMoveHasSucceeded:
                    {
                        Character subjectCharacter = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        TileObject objectMarker = condition.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as TileObject : null;
                        ScriptedGoal subjectGoal = subjectCharacter != null ? subjectCharacter.GetScriptedGoal() : null;
                        if (subjectCharacter == null || !subjectCharacter.AliveAndNotZombie)
                            return true;

                        if (subjectGoal != null)
                        {
                            // When ObjectHash is set, the goal must be heading to that marker.
                            if (objectMarker != null && subjectCharacter.ScriptedGoalMarker != objectMarker)
                                return false;

                            return subjectGoal.Success;
                        }

                        return false;
                    }

                case ConditionType.BuildingIsDestroyed:
                    // Any object missing by unique ID counts as destroyed, whatever its type.
                    return GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) == null;

                case ConditionType.RankEquals:
                    {
                        Character character = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        Rank rank = (Rank)Community.RankNameHashes.IndexOf(condition.ObjectHash);
                        return character != null && character.GetRank() == rank;
                    }

                case ConditionType.RoleEquals:
                    {
                        Character character = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        // The role is the index of the hash in RoleNameHashes.
                        Role role = (Role)Community.RoleNameHashes.IndexOf(condition.ObjectHash);
                        return character != null && character.GetRole() == role;
                    }

                case ConditionType.TargetHasVoted:
                    // Any nonzero vote counts as having voted.
                    return target != null && target.Voted != 0;

                case ConditionType.VoteMajorityAchieved:
                    {
                        Community community = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community;
                        if (community != null)
                        {
                            int numMembers = 0;
                            int yesVotes = 0;
                            int noVotes = 0;
                            foreach (Character character in community.Members)
                            {
                                if (character.AliveAndNotZombie)
                                {
                                    ++numMembers;

                                    if (character.Voted == 1)
                                        ++yesVotes;
                                    else if (character.Voted == 2)
                                        ++noVotes;
                                }
                            }

                            // numMembers / 2 is integer division, so a majority needs strictly
                            // more than half. For example, 5 members need 3 yes votes.
                            if (yesVotes > (numMembers / 2) && condition.Data != ((int)Character.VoteType.No))
                                return true;

                            if (noVotes > (numMembers / 2) && condition.Data != ((int)Character.VoteType.Yes))
                                return true;

                            // When everyone has voted without a majority, the result counts unless
                            // No was required.
                            if (yesVotes + noVotes == numMembers && condition.Data != (int)(Character.VoteType.No))
                                return true;
                        }
                    }
                    // For example, 4 members with 1 yes and 1 no vote meet none of the branches
                    // above and end here.
                    return false;

                case ConditionType.IsEmbargoLifted:
                    {
                        Character character = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        if (character == null)
                            return false;

                        return character.EmbargoLifted;
                    }

                case ConditionType.IsControlledCharacterOrFollower:
                    {
                        Character character = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        return character != null && (character == Session.Instance.ControlledCharacter || character.SquadLeader == Session.Instance.ControlledCharacter);
                    }

                case ConditionType.AreAllSubquestsCompleteExceptFollowYourHeart:
                    {
                        // Only sub-quests whose metric is measured count. The safflower delivery
                        // metric is skipped.
                        ActiveQuest quest = Instance.GetActiveQuest(Story.QuestsByDescriptionHash[condition.SubjectHash]);
                        if (quest == null)
                            return false;

                        if (quest.Quest.SubQuests != null)
                        {
                            for (int i = 0; i < quest.Quest.SubQuests.Count; ++i)
                            {
                                if (quest.Quest.SubQuests[i].Metric != SubQuestMetric.FollowYourHeart)
                                {
                                    int amount;
                                    int full;
                                    // Metrics are computed without adding markers.
                                    CalcSubquestMetric(quest.Quest.SubQuests[i].Metric, out amount, out full, false);
                                    // Any unfinished metric fails the whole check. For example, 3
                                    // of 5 skills fails.
                                    if (amount < full)
                                        return false;
                                }
                            }
                        }

                        return true;
                    }

                case ConditionType.CharacterIsUsableAndApproves:
                    {
                        Character subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        Character target_ = condition.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Character : target;

                        // approvalRating starts at 0, so it has a value even when there is no
                        // subject.
                        float approvalRating = 0f;
                        float respectRating;
                        if (subject != null)
                            subject.CalcApprovalRating(target_, out approvalRating, out respectRating);

                        // Besides the rating test, the subject must be usable: alive, not a zombie
                        // and in the player community.
                        return subject != null && subject.AliveAndNotZombie && subject.Community != null && subject.Community.CommunityType == CommunityType.Player
                            && approvalRating >= condition.Data;
                    }

                case ConditionType.ActorIsMale:
                    {
                        Character character = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        return character != null && character.Appearance.Gender == GenderType.Male;
                    }

                case ConditionType.ActorIsFemale:
                    {
                        Character character = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        return character != null && character.Appearance.Gender == GenderType.Female;
                    }

                case ConditionType.TargetIsMale:
                    return target != null && target.Appearance.Gender == GenderType.Male;

                case ConditionType.TargetIsFemale:
                    return target != null && target.Appearance.Gender == GenderType.Female;

                case ConditionType.SameGender:
                    return actor != null && target != null && actor.Appearance.Gender == target.Appearance.Gender;

                case ConditionType.WantJoinCommunity:
                    {
                        Character subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        Character target_ = condition.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Character : target;

                        // Both characters must resolve before WantJoinCommunity is asked.
                        return subject != null && target_ != null && subject.WantJoinCommunity(target_);
                    }

                case ConditionType.WantLeaveCommunity:
                    {
                        Character subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        Community required = condition.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Community : target != null ? target.Community : null;

                        // The community falls back to the target's community.
                        return subject != null && required != null && subject.WantLeaveCommunity(required);
                    }

                case ConditionType.ActorBloodLoss:
                    {
                        Character subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;

                        // Data is compared with blood loss directly, with no scaling to days.
                        return subject != null && subject.GetBloodLoss() >= condition.Data;
                    }

                case ConditionType.ActorFatigue:
                    {
                        Character subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;

                        return subject != null && subject.GetFatigue() >= condition.Data;
                    }

                case ConditionType.ActorHunger:
                    {
                        Character subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;

                        // Data is in days and is turned into seconds with Sun.DayLengthSecs. For
                        // example, 1.5 days is 1.5 times the day length.
                        return subject != null && subject.GetHunger() >= (float)condition.Data * Sun.DayLengthSecs;
                    }

                case ConditionType.ActorThirst:
                    {
                        Character subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;

                        return subject != null && subject.GetThirst() >= (float)condition.Data * Sun.DayLengthSecs;
                    }

                case ConditionType.ActorSleepDeprivation:
                    {
                        Character subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;

                        return subject != null && subject.GetSleepDeprivation() >= (float)condition.Data * Sun.DayLengthSecs;
                    }

                case ConditionType.ActorBloodSugar:
                    {
                        Character subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;

                        return subject != null && subject.GetBloodSugar() >= (float)condition.Data * Sun.DayLengthSecs;
                    }

                case ConditionType.ActorInfectionProgression:
                    {
                        Character subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;

                        return subject != null && subject.GetInfectionProgression() >= condition.Data;
                    }

                case ConditionType.ActorDistanceToTargetIsLessThan:
                    {
                        Character subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        Character subject2 = condition.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Character : target;

                        // Distances are compared squared on the ground plane, so Data is the
                        // radius. For example, 10 means within 10 units.
                        return subject != null && subject2 != null && (subject.PosXZ - subject2.PosXZ).LengthSquared() <= condition.Data * condition.Data;
                    }

                case ConditionType.IsCharacterInTriggerZone:
                    {
                        Character subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        // The zone is named by ObjectHash.
                        return subject != null && Instance.IsCharacterInTriggerZone(subject, condition.ObjectHash);
                    }

                case ConditionType.TargetIsAmbient:
                    // The target must be in an ambient community.
                    return target != null && target.Community != null && target.Community.IsAmbientCommunity();

                case ConditionType.CommunityIsUnhygienic:
                    return actor != null && actor.Community != null && actor.Community.IsUnhygienic();

                case ConditionType.CommunityLacksSpace:
                    return actor != null && actor.Community != null && actor.Community.LacksSpace();

                case ConditionType.HasFood:
                    return actor != null && actor.Inventory.GetFood(actor, actor, false) != null;

                case ConditionType.HasDrink:
                    return actor != null && actor.Inventory.GetDrink() != null;

                case ConditionType.HasGunWithAmmo:
                    return actor != null && actor.Inventory.GetBestGunForIdle(actor) != null;

                case ConditionType.IsBuilt:
                    {
                        TileObject obj = GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as TileObject;
                        // Built means found and not under construction.
                        return obj != null && obj.GetUnderConstructionInfo() == null;
                    }

                case ConditionType.ActorInjuryIsRemarkedOn:
                    return actor != null && actor.InjuryRemarkedOn;

                case ConditionType.ActorInfectionIsRemarkedOn:
                    return actor != null && actor.InfectionRemarkedOn;

                case ConditionType.TargetInjuryIsRemarkedOn:
                    return target != null && target.InjuryRemarkedOn;

                case ConditionType.TargetInfectionIsRemarkedOn:
                    return target != null && target.InfectionRemarkedOn;

                case ConditionType.TargetUnbandagedInjuryIsOlderThan:
                    // Here Data is in seconds, not days.
                    return target != null && target.GetNewestUnbandagedInjuryAge() >= TimeSpan.FromSeconds((double)condition.Data);

                case ConditionType.TargetInfectedInjuryIsOlderThan:
                    return target != null && target.GetNewestInfectedInjuryAge() >= TimeSpan.FromSeconds((double)condition.Data);

                case ConditionType.IsShowingDialogueOptions:
                    // Met while the cursor's main action is TalkTo.
                    return Hud.Instance.Cursor.GetMainAction() == CursorAction.TalkTo;

                case ConditionType.TargetIsZombie:
                    return target != null && target.Zombie;

                case ConditionType.TargetHasBeenAskedAboutKitWakeman:
                    {
                        // Falls back to the target, not the actor.
                        Character subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : target;
                        return subject != null && subject.AskedAboutKitWakeman;
                    }

                case ConditionType.ActorHasGoldForHostage:
                    {
                        Character actor_ = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        Character target_ = condition.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Character : target;
                        // The hostage price is asked of the object character.
                        return actor_ != null && target_ != null && actor_.Inventory.GetGoldAmount() >= target_.GetPriceForHostage(actor_);
                    }

                case ConditionType.IsBoxer:
                    {
                        Character actor_ = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        return actor_ != null && actor_.Boxer;
                    }

                case ConditionType.IsBoxerReadyToFight:
                    {
                        Character actor_ = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        return actor_ != null && actor_.IsBoxerReadyToFight();
                    }

                case ConditionType.TargetIsBoxer:
                    return target != null && target.Boxer;

                case ConditionType.TargetIsKnownBoxer:
                    return target != null && target.KnownBoxer;

                case ConditionType.IsKnownBoxer:
                    {
                        Character actor_ = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        return actor_ != null && actor_.KnownBoxer;
                    }

                case ConditionType.HasEnoughGoldForBoxerWager:
                    {
                        Character actor_ = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        Character target_ = condition.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Character : target;
                        // The wager is picked by the target's Strength, as in StartBoxingMatch.
                        return actor_ != null && target_ != null && actor_.Inventory.GetGoldAmount() >= BoxerWagerAmount[target_.Skillset.Strength];
                    }

                case ConditionType.CommunityHasAnyBoxersReadyToFight:
                    {
                        // The community falls back to the actor's community.
                        Community community = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community : actor != null ? actor.Community : null; ;
                        return community != null && community.HasAnyBoxersReadyToFight();
                    }

                case ConditionType.IsEquiped:
                    {
                        Character actor_ = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        GameObjectType itemType = (GameObjectType)GameObject.TypeNameHashes.IndexOf(condition.ObjectHash);
                        return actor_ != null && actor_.EquipedItem != null && actor_.EquipedItem.GetGameObjectType() == itemType;
                    }

                case ConditionType.IsGatheringFrom:
                    {
                        Character actor_ = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;
                        Prop prop = GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Prop;

                        // Only characters with the Gatherer role can match.
                        if (actor_.GetRole() == Role.Gatherer)
                        {
                            GatherGoal gatherGoal = actor_.FindActiveGoal(GoalType.GatherGoal) as GatherGoal;
                            if (gatherGoal != null)
                            {
                                Prop buildingToGatherFrom = gatherGoal.GetBuildingToGatherSuppliesFrom(actor_);
                                // Met when the gather goal's chosen building is the Prop from
                                // ObjectHash.
                                return buildingToGatherFrom == prop;
                            }
                        }
                    }
                    return false;

                case ConditionType.IsGatheringResourceType:
                    {
                        Character actor_ = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Character : actor;

                        // Compares the gatherer's resource type with the type from ObjectHash.
                        return actor_.GetRole() == Role.Gatherer && actor_.GathererResourceType == (GameObjectType)GameObject.TypeNameHashes.IndexOf(condition.ObjectHash);
                    }

                case ConditionType.IsAnyoneFarming:
                    {
                        // Only the player community is searched, and dead or zombie members are
                        // skipped.
                        foreach (Character character in Session.Instance.CommunityManager.PlayerCommunity.Members)
                        {
                            if (!character.AliveAndNotZombie)
                                continue;
                            if (character.GetRole() == Role.Farmer)
                                return true;
                        }
                    }
                    return false;

                case ConditionType.WantToDeclareWar:
                    return actor != null && target != null && actor.WantToDeclareWar(target);

                case ConditionType.Compassionate:
                    // Personality tests resolve their subject through GetObjectParam, so ACTOR,
                    // TARGET or a unique ID can name it.
                    return HasPersonality(ref condition, actor, target, PersonalityType.Compassionate);
                case ConditionType.Detatched:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Detatched);
                case ConditionType.Idealistic:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Idealistic);
                case ConditionType.Cynical:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Cynical);
                case ConditionType.Intelligent:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Intelligent);
                case ConditionType.Thick:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Thick);
                case ConditionType.Friendly:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Friendly);
                case ConditionType.Withdrawn:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Withdrawn);
                case ConditionType.Loyal:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Loyal);
                case ConditionType.Fickle:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Fickle);
                case ConditionType.Bully:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Bully);
                case ConditionType.Dominant:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Dominant);
                case ConditionType.Submissive:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Submissive);
                case ConditionType.Bold:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Bold);
                case ConditionType.Nervous:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Nervous);
                case ConditionType.Sociopathic:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Sociopathic);
                case ConditionType.Enthusiastic:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Enthusiastic);
                case ConditionType.Pretentious:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Pretentious);
                case ConditionType.Weird:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Weird);
                case ConditionType.Gay:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Gay);
                case ConditionType.Religious:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Religious);
                case ConditionType.Nerd:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Nerd);
                case ConditionType.Joker:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Joker);
                case ConditionType.Smoker:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Smoker);
                case ConditionType.Alcoholic:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Alcoholic);
                case ConditionType.Chocoholic:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Chocoholic);
                case ConditionType.SexAddict:
                    return HasPersonality(ref condition, actor, target, PersonalityType.SexAddict);
                case ConditionType.Homophobic:
                    return HasPersonality(ref condition, actor, target, PersonalityType.Homophobic);

                case ConditionType.Strength:
                    // Skill tests compare the effective level with Data.
                    return HasSkill(ref condition, actor, target, SkillType.Strength);
                case ConditionType.Firearms:
                    return HasSkill(ref condition, actor, target, SkillType.Firearms);
                case ConditionType.Construction:
                    return HasSkill(ref condition, actor, target, SkillType.Construction);
                case ConditionType.Farming:
                    return HasSkill(ref condition, actor, target, SkillType.Farming);
                case ConditionType.Medicine:
                    return HasSkill(ref condition, actor, target, SkillType.Medicine);

                case ConditionType.Approval:
                    {
                        // With no hashes, the subject is the actor and the object is the target.
                        Character subject = GetObjectParam(0, condition.SubjectHash, actor, target) as Character;
                        Character object_ = GetObjectParam(1, condition.ObjectHash, actor, target) as Character;
                        if (subject != null && object_ != null)
                        {
                            float approvalRating;
                            float respectRating;
                            subject.CalcApprovalRating(object_, out approvalRating, out respectRating);

                            // Data and Data2 are passed to ApprovalExceeds.
                            return Character.ApprovalExceeds(approvalRating, respectRating, condition.Data, condition.Data2);
                        }
                    }
                    break;

                case ConditionType.Respect:
                    {
                        Character subject = GetObjectParam(0, condition.SubjectHash, actor, target) as Character;
                        Character object_ = GetObjectParam(1, condition.ObjectHash, actor, target) as Character;
                        if (subject != null && object_ != null)
                        {
                            float approvalRating;
                            float respectRating;
                            subject.CalcApprovalRating(object_, out approvalRating, out respectRating);

                            // Same inputs, passed to RespectExceeds instead.
                            return Character.RespectExceeds(approvalRating, respectRating, condition.Data, condition.Data2);
                        }
                    }
                    break;

                case ConditionType.ApprovalRespectAngleBetween:
                    {
                        Character subject = GetObjectParam(0, condition.SubjectHash, actor, target) as Character;
                        Character object_ = GetObjectParam(1, condition.ObjectHash, actor, target) as Character;
                        if (subject != null && object_ != null)
                        {
                            float approvalTopOffset;
                            float approvalRightOffset;
                            subject.CalcApprovalRating(object_, out approvalTopOffset, out approvalRightOffset);
                            // The two approval outputs give an angle with atan2, in degrees from 0
                            // up to 360. The condition needs Data ≤ angle < Data2.
                            float degrees = MathHelper.ToDegrees(MathUtil.ClampAngleBetween0AndTwoPi((float)Math.Atan2((double)approvalTopOffset, (double)approvalRightOffset)));
                            return degrees >= condition.Data && degrees < condition.Data2;
                        }
                    }
                    break;

                case ConditionType.ApprovalRespectAmountBetween:
                    {
                        Character subject = GetObjectParam(0, condition.SubjectHash, actor, target) as Character;
                        Character object_ = GetObjectParam(1, condition.ObjectHash, actor, target) as Character;
                        if (subject != null && object_ != null)
                        {
                            float approvalTopOffset;
                            float approvalRightOffset;
                            subject.CalcApprovalRating(object_, out approvalTopOffset, out approvalRightOffset);
                            // The length of the pair must lie in the half-open range from Data up
                            // to Data2. For example, outputs of 3 and 4 give 5.
                            float magnitude = new Vector2(approvalTopOffset, approvalRightOffset).Length();
                            return magnitude >= condition.Data && magnitude < condition.Data2;
                        }
                    }
                    break;

                case ConditionType.ApprovalRespectAbsoluteSum:
                    {
                        Character actor_ = GetObjectParam(0, condition.SubjectHash, actor, target) as Character;
                        Character object_ = GetObjectParam(1, condition.ObjectHash, actor, target) as Character;
                        if (actor_ != null && object_ != null)
                        {
                            float approvalRating = 0, respectRating = 0;
                            actor_.CalcAbsApprovalRating(object_, out approvalRating, out respectRating);
                            // The absolute ratings are summed. For example, 20 and 15 give 35,
                            // which meets Data 30.
                            return ((approvalRating + respectRating) >= (condition.Data));
                        }
                    }
                    break;

                case ConditionType.CommunityApproval:
                    {
                        Community subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community : actor != null ? actor.Community : null;
                        Community object_ = condition.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Community : target != null ? target.Community : null;
                        if (subject != null && object_ != null)
                        {
                            float approvalRating;
                            float respectRating;
                            subject.CalcApprovalRating(object_, out approvalRating, out respectRating);
                            // Only the approval output is compared with Data.
                            return approvalRating >= condition.Data;
                        }
                    }
                    break;

                case ConditionType.CommunityRespect:
                    {
                        Community subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community : actor != null ? actor.Community : null;
                        Community object_ = condition.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Community : target != null ? target.Community : null;
                        if (subject != null && object_ != null)
                        {
                            float approvalRating;
                            float respectRating;
                            subject.CalcApprovalRating(object_, out approvalRating, out respectRating);
                            // Only the respect output is compared with Data.
                            return respectRating >= condition.Data;
                        }
                    }
                    break;

                case ConditionType.CommunityApprovalRespectAngleBetween:
                    {
                        Community subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community : actor != null ? actor.Community : null;
                        Community object_ = condition.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Community : target != null ? target.Community : null;
                        if (subject != null && object_ != null)
                        {
                            float approvalTopOffset;
                            float approvalRightOffset;
                            subject.CalcApprovalRating(object_, out approvalTopOffset, out approvalRightOffset);
                            // For example, outputs of 1 and 1 give 45 degrees, which is met when
                            // Data is at most 45 and Data2 is above 45.
                            float degrees = MathHelper.ToDegrees(MathUtil.ClampAngleBetween0AndTwoPi((float)Math.Atan2((double)approvalTopOffset, (double)approvalRightOffset)));
                            return degrees >= condition.Data && degrees < condition.Data2;
                        }
                    }
                    break;

                case ConditionType.CommunityApprovalRespectAmountBetween:
                    {
                        Community subject = condition.SubjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.SubjectHash) as Community : actor != null ? actor.Community : null;
                        Community object_ = condition.ObjectHash != 0 ? GameObjectManager.Instance.GetObjectByUniqueID(condition.ObjectHash) as Community : target != null ? target.Community : null;
                        if (subject != null && object_ != null)
                        {
                            float approvalTopOffset;
                            float approvalRightOffset;
                            subject.CalcApprovalRating(object_, out approvalTopOffset, out approvalRightOffset);
                            float magnitude = new Vector2(approvalTopOffset, approvalRightOffset).Length();
                            return magnitude >= condition.Data && magnitude < condition.Data2;
                        }
                    }
                    break;

                case ConditionType.MemoryType:
                    if (actor != null)
                    {
                        // param selects which memory to test, and an index past the end fails.
                        if (param < actor.Memories.Count)
                            return (int)actor.Memories[param].Type == Memory.TypeNameHashes.IndexOf(condition.ObjectHash);
                    }
                    break;

                case ConditionType.MemoryObjectIsMe:
                    if (actor != null)
                    {
                        if (param < actor.Memories.Count)
                            return actor.Memories[param].Object == actor;
                    }
                    break;

                case ConditionType.MemoryApprovalBetween:
                    if (actor != null)
                    {
                        if (param < actor.Memories.Count)
                            return actor.Memories[param].ApprovalContribution >= condition.Data && actor.Memories[param].ApprovalContribution < condition.Data2;
                    }
                    break;

                case ConditionType.MemoryRespectBetween:
                    if (actor != null)
                    {
                        if (param < actor.Memories.Count)
                            return actor.Memories[param].RespectContribution >= condition.Data && actor.Memories[param].RespectContribution < condition.Data2;
                    }
                    break;

                case ConditionType.MemoryQuantityFactorBetween:
                    if (actor != null)
                    {
                        if (param < actor.Memories.Count)
                            return actor.Memories[param].QuantityFactor >= condition.Data && actor.Memories[param].QuantityFactor < condition.Data2;
                    }
                    break;

                case ConditionType.MemoryIsRecent:
                    if (actor != null)
                    {
                        if (param < actor.Memories.Count)
                            return actor.Memories[param].Time >= Session.Instance.Time - TimeSpan.FromSeconds(condition.Data * (float)Sun.DayLengthSecs); ;
                    }
                    break;
            }

            // Types that are not listed, and cases that break without returning, end up false
            // here.
            return false;
        }

        /// <summary>
        /// Reports one sub-quest's progress as amount out of full. Both start at 0, so a metric
        /// with no case here reports 0 of 0. When addQuestMarkers is true, RegionalThreats also
        /// adds markers for the first threat still open.
        /// </summary>
        public static void CalcSubquestMetric(SubQuestMetric metric, out int amount, out int full, bool addQuestMarkers)
        {
            amount = 0;
            full = 0;

            switch (metric)
            {
                case SubQuestMetric.Buildings:
                    {
                        const int maxWatchTowers = 4;
                        int numWatchTowers = 0;
                        const int maxWells = 1;
                        int numWells = 0;
                        int numInhabitants = 0;
                        int numMembers = 0;
                        int numOuthouses = 0;
                        int allowedOuthouses = 0;
                        Community playerCommunity = Session.Instance.CommunityManager.PlayerCommunity;
                        if (playerCommunity != null)
                        {
                            foreach (Prop b in playerCommunity.Buildings)
                            {
                                // Buildings that are unfinished or destroyed are not counted.
                                if (b.GetUnderConstructionInfo() == null && !b.IsDestroyed())
                                {
                                    switch (b.GetGameObjectType())
                                    {
                                        case GameObjectType.WatchTower:
                                        case GameObjectType.Pillbox:
                                        case GameObjectType.ConcreteWatchTower:
                                            ++numWatchTowers;
                                            break;

                                        case GameObjectType.Well:
                                            ++numWells;
                                            break;

                                        case GameObjectType.Outhouse:
                                            ++numOuthouses;
                                            break;

                                        // Any other finished building adds its inhabitant slot
                                        // count.
                                        default:
                                            Building building = b as Building;
                                            if (building != null)
                                                numInhabitants += building.GetInhabitantSlotDefs().Length;
                                            break;
                                    }
                                }
                            }

                            numMembers = playerCommunity.GetLivingNonZombieMemberCount();
                            // One outhouse is allowed for each 4 members beyond the first. For
                            // example, 9 members allow 2.
                            allowedOuthouses = Math.Max(0, numMembers - 1) / 4;
                        }
                        // Each kind counts up to its cap. For example, with 6 members the full
                        // score is 4 towers + 6 beds + 1 outhouse + 1 well = 12.
                        amount = Math.Min(numWatchTowers, maxWatchTowers) + Math.Min(numInhabitants, numMembers)
                            + Math.Min(numOuthouses, allowedOuthouses) + Math.Min(numWells, maxWells);
                        // full grows with the member count, so recruiting raises the target.
                        full = maxWatchTowers + numMembers + allowedOuthouses + maxWells;
                    }
                    break;

                case SubQuestMetric.PlantCrops:
                    Community community = Session.Instance.CommunityManager.PlayerCommunity;
                    // Planted maize is measured against the desired count.
                    amount = community.GetCurrentMaizeCropCount();
                    full = community.GetDesiredMaizeCropCount(true);
                    break;

                case SubQuestMetric.SkillLevels:
                    {
                        int numFirearms = 0;
                        int numStrength = 0;
                        int numConstruction = 0;
                        int numFarming = 0;
                        int numMedicine = 0;

                        Community playerCommunity = Session.Instance.CommunityManager.PlayerCommunity;
                        if (playerCommunity != null)
                        {
                            foreach (Character character in playerCommunity.Members)
                            {
                                if (character.AliveAndNotZombie)
                                {
                                    // Each skill counts once if any living member has it at level
                                    // 5 or more, so the total is at most 5.
                                    if (character.GetSkillLevelWithEffects(SkillType.Strength) >= 5)
                                        numStrength = 1;
                                    if (character.GetSkillLevelWithEffects(SkillType.Firearms) >= 5)
                                        numFirearms = 1;
                                    if (character.GetSkillLevelWithEffects(SkillType.Construction) >= 5)
                                        numConstruction = 1;
                                    if (character.GetSkillLevelWithEffects(SkillType.Farming) >= 5)
                                        numFarming = 1;
                                    if (character.GetSkillLevelWithEffects(SkillType.Medicine) >= 5)
                                        numMedicine = 1;
                                }
                            }
                        }

                        amount = numFirearms + numStrength + numConstruction + numFarming + numMedicine;
                        // The five skills give the fixed total.
                        full = 5;
                    }
                    break;

                case SubQuestMetric.RegionalThreats:
                    CommunityManager cm = Session.Instance.CommunityManager;

                    Community playerCommunity_ = cm.PlayerCommunity;
                    foreach (Community otherCommunity in cm.Communities)
                    {
                        // The player community never counts as a threat to itself.
                        if (otherCommunity == playerCommunity_)
                            continue;

                        // The relationship is read from the other community toward the player.
                        CommunityRelationshipType relationship = cm.GetRelationship(otherCommunity, playerCommunity_);

                        switch (otherCommunity.CommunityType)
                        {
                            default:
                                break;

                            case CommunityType.Looter:
                            case CommunityType.Psycho:
                                // Looter and psycho communities count only while hostile. They are
                                // done once no living members are left.
                                if (relationship == CommunityRelationshipType.Hostile)
                                {
                                    if (otherCommunity.GetLivingNonZombieMemberCount() == 0)
                                    {
                                        ++amount;
                                    }
                                    else
                                    {
                                        // Markers are placed only on the first unfinished
                                        // community, because addQuestMarkers is cleared after use.
                                        if (addQuestMarkers)
                                        {
                                            foreach (Character character in otherCommunity.Members)
                                                Instance.CurrentQuestDestinationMarkers.Add(QuestDestination.Spawn(character, HideDestMarkerCondition.None));
                                            addQuestMarkers = false;
                                        }
                                    }
                                    // Each hostile community of these types adds one to full,
                                    // whether or not it is done.
                                    ++full;
                                }
                                break;

                            case CommunityType.Normal:
                                if (otherCommunity.GetUniqueID() == Community.COMMUNITY_LosCeros)
                                {
                                    // Done after a ceasefire or once no living members remain, not
                                    // counting kidnapped members.
                                    if (relationship == CommunityRelationshipType.Ceasefire || otherCommunity.GetLivingNonZombieMemberCountNotIncludingKidnappedMembers() == 0)
                                    {
                                        ++amount;
                                    }
                                    else
                                    {
                                        // Its members are marked only while hostile.
                                        if (addQuestMarkers && relationship == CommunityRelationshipType.Hostile)
                                        {
                                            foreach (Character character in otherCommunity.Members)
                                                Instance.CurrentQuestDestinationMarkers.Add(QuestDestination.Spawn(character, HideDestMarkerCondition.None));

                                            addQuestMarkers = false;
                                        }
                                    }
                                    ++full;
                                }
                                else if (otherCommunity.GetUniqueID() == Community.COMMUNITY_FEMA)
                                {
                                    // && binds tighter than ||. FEMA counts as done after a
                                    // ceasefire plus surrender, or when no living members remain.
                                    if (relationship == CommunityRelationshipType.Ceasefire && Instance.GetVariable(VAR_FemaSurrendered) != 0 || otherCommunity.GetLivingNonZombieMemberCount() == 0)
                                    {
                                        ++amount;
                                    }
                                    else
                                    {
                                        if (addQuestMarkers)
                                        {
                                            if (relationship == CommunityRelationshipType.Hostile)
                                            {
                                                foreach (Character character in otherCommunity.Members)
                                                    Instance.CurrentQuestDestinationMarkers.Add(QuestDestination.Spawn(character, HideDestMarkerCondition.None));
                                            }
                                            else if (relationship == CommunityRelationshipType.Ceasefire && Instance.GetVariable(VAR_FemaSurrendered) == 0 && otherCommunity.Leader != null && otherCommunity.Leader.AliveAndNotZombie)
                                            {
                                                // During a ceasefire without surrender, only the
                                                // living leader is marked, with a hide condition of
                                                // its own.
                                                Instance.CurrentQuestDestinationMarkers.Add(QuestDestination.Spawn(otherCommunity.Leader, HideDestMarkerCondition.FEMASurrendered));
                                            }

                                            addQuestMarkers = false;
                                        }
                                    }
                                    ++full;
                                }
                                else if (relationship == CommunityRelationshipType.Hostile)
                                {
                                    if (otherCommunity.GetLivingNonZombieMemberCount() == 0)
                                    {
                                        ++amount;
                                    }
                                    else
                                    {
                                        if (addQuestMarkers)
                                        {
                                            foreach (Character character in otherCommunity.Members)
                                                Instance.CurrentQuestDestinationMarkers.Add(QuestDestination.Spawn(character, HideDestMarkerCondition.None));
                                            addQuestMarkers = false;
                                        }
                                    }
                                    ++full;
                                }
                                break;
                        }
                    }
                    break;

                case SubQuestMetric.CollectGold:
                    amount = Session.Instance.CommunityManager.PlayerCommunity.CountInventoryItemsOfType(GameObjectType.Gold);
                    // The target is a fixed 100000 gold.
                    full = 100000;
                    break;

                case SubQuestMetric.Convince:
                    cm = Session.Instance.CommunityManager;

                    // amount is the number of the player community's living members.
                    amount = cm.PlayerCommunity.GetLivingNonZombieMemberCount();
                    foreach (Community otherCommunity in cm.Communities)
                    {
                        switch (otherCommunity.CommunityType)
                        {
                            default:
                                // Every community except the ambient types adds its living
                                // members, the player community included.
                                full += otherCommunity.GetLivingNonZombieMemberCount();
                                break;
                            case CommunityType.AmbientZombie:
                                break;
                            case CommunityType.AmbientLooter:
                                break;
                        }
                    }

                    // The target is PercentConvince percent of all non-ambient living characters.
                    // The player community is included. For example, a total of 50 at 80 percent
                    // needs 40.
                    full = full * PercentConvince / 100;
                    break;

                case SubQuestMetric.FollowYourHeart:
                    // The variable is truncated to int. For example, 3.6 gives 3 of 5.
                    amount = (int)Instance.GetVariable(VAR_AliceIversProgress);
                    full = 5;
                    break;
            }
        }


        /// <summary>
        /// The subject may be named by ACTOR, TARGET or a unique ID. Otherwise it is the actor.
        /// </summary>
        public static bool HasPersonality(ref Condition condition, Character actor, Character target, PersonalityType personalityType)
        {
            actor = GetObjectParam(0, condition.SubjectHash, actor, target) as Character;
            return actor != null && actor.HasPersonality(personalityType);
        }

        public static bool HasSkill(ref Condition condition, Character actor, Character target, SkillType skillType)
        {
            actor = GetObjectParam(0, condition.SubjectHash, actor, target) as Character;
            // For example, Data 3 is met by an effective level of 3 or higher.
            return actor != null && actor.GetSkillLevelWithEffects(skillType) >= condition.Data;
        }

        /// <summary>
        /// Scores a speech for a speaker and target. float.MinValue means it is unavailable;
        /// otherwise the score is the sum of its priority terms.
        /// </summary>
        public static float CalcSpeechPriority(Character speaker, Character target, Speech speech, int param)
        {
            // With no terms, the score is 0.
            float priority = 0.0f;

            // float.MinValue marks a speech as unavailable. This is the result when a once-only
            // line was already said, when it was said too recently, or when its conditions fail.
            if (speech.Once && Instance.HasSpokenOnce(speech))
                return float.MinValue;

            // A RepeatTime of 0 turns the recent-repeat check off.
            if (speech.RepeatTime != 0 && speaker.HasSpokenSpeechRecently(speech, target, speech.RepeatTime))
                return float.MinValue;

            // param is passed on, so memory conditions can test a chosen memory.
            if (speech.Conditions != null && !StoryManager.AreAllConditionsSatisfied(speech.Conditions, speaker, target, param))
                return float.MinValue;

            if (speech.PriorityTerms != null)
            {
                for (int i = 0; i < speech.PriorityTerms.Count; ++i)
                {
                    PriorityTerm term = speech.PriorityTerms[i];
                    // Factor is the weight of the term. For personality and skill terms it scales
                    // a measured value, and for the other terms it is added as it is.
                    float addPriority = term.Factor;

                    switch (term.Type)
                    {
                        case PriorityTermType.ActorHasId:
                            // continue skips this term only, and the remaining terms are still
                            // summed.
                            if (speaker == null || speaker.GetUniqueID() != term.SubjectHash)
                                continue;

                            priority += addPriority;
                            break;

                        case PriorityTermType.ActorAndTargetAreMembersOfSameCommunity:
                            // The term adds its factor only when the two characters share a
                            // community.
                            if (speaker == null || target == null || speaker.Community == null || speaker.Community != target.Community)
                                continue;

                            priority += addPriority;
                            break;

                        case PriorityTermType.ActorHasIdAndQuestIsNotCompleted:
                            // Counts only while the quest named by ObjectHash is not completed.
                            if (speaker == null || speaker.GetUniqueID() != term.SubjectHash || Instance.IsQuestCompleted(term.ObjectHash))
                                continue;

                            priority += addPriority;
                            break;

                        case PriorityTermType.Compassionate:
                            // The personality value is multiplied by the factor. This dereferences
                            // speaker, so speaker must not be null here, unlike the ActorHasId
                            // terms.
                            priority += (float)speaker.GetPersonality(PersonalityType.Compassionate) * addPriority;
                            break;

                        case PriorityTermType.Detatched:
                            priority += (float)speaker.GetPersonality(PersonalityType.Detatched) * addPriority;
                            break;

                        case PriorityTermType.Idealistic:
                            priority += (float)speaker.GetPersonality(PersonalityType.Idealistic) * addPriority;
                            break;

                        case PriorityTermType.Cynical:
                            priority += (float)speaker.GetPersonality(PersonalityType.Cynical) * addPriority;
                            break;

                        case PriorityTermType.Intelligent:
                            priority += (float)speaker.GetPersonality(PersonalityType.Intelligent) * addPriority;
                            break;

                        case PriorityTermType.Thick:
                            priority += (float)speaker.GetPersonality(PersonalityType.Thick) * addPriority;
                            break;

                        case PriorityTermType.Friendly:
                            priority += (float)speaker.GetPersonality(PersonalityType.Friendly) * addPriority;
                            break;

                        case PriorityTermType.Withdrawn:
                            priority += (float)speaker.GetPersonality(PersonalityType.Withdrawn) * addPriority;
                            break;

                        case PriorityTermType.Loyal:
                            priority += (float)speaker.GetPersonality(PersonalityType.Loyal) * addPriority;
                            break;

                        case PriorityTermType.Fickle:
                            priority += (float)speaker.GetPersonality(PersonalityType.Fickle) * addPriority;
                            break;

                        case PriorityTermType.Bully:
                            priority += (float)speaker.GetPersonality(PersonalityType.Bully) * addPriority;
                            break;

                        case PriorityTermType.Dominant:
                            priority += (float)speaker.GetPersonality(PersonalityType.Dominant) * addPriority;
                            break;

                        case PriorityTermType.Submissive:
                            priority += (float)speaker.GetPersonality(PersonalityType.Submissive) * addPriority;
                            break;

                        case PriorityTermType.Bold:
                            priority += (float)speaker.GetPersonality(PersonalityType.Bold) * addPriority;
                            break;

                        case PriorityTermType.Nervous:
                            priority += (float)speaker.GetPersonality(PersonalityType.Nervous) * addPriority;
                            break;

                        case PriorityTermType.Sociopathic:
                            priority += (float)speaker.GetPersonality(PersonalityType.Sociopathic) * addPriority;
                            break;

                        case PriorityTermType.Enthusiastic:
                            priority += (float)speaker.GetPersonality(PersonalityType.Enthusiastic) * addPriority;
                            break;

                        case PriorityTermType.Pretentious:
                            priority += (float)speaker.GetPersonality(PersonalityType.Pretentious) * addPriority;
                            break;

                        case PriorityTermType.Weird:
                            priority += (float)speaker.GetPersonality(PersonalityType.Weird) * addPriority;
                            break;

                        case PriorityTermType.Gay:
                            priority += (float)speaker.GetPersonality(PersonalityType.Gay) * addPriority;
                            break;

                        case PriorityTermType.Religious:
                            priority += (float)speaker.GetPersonality(PersonalityType.Religious) * addPriority;
                            break;

                        case PriorityTermType.Nerd:
                            priority += (float)speaker.GetPersonality(PersonalityType.Nerd) * addPriority;
                            break;

                        case PriorityTermType.Joker:
                            priority += (float)speaker.GetPersonality(PersonalityType.Joker) * addPriority;
                            break;

                        case PriorityTermType.Smoker:
                            priority += (float)speaker.GetPersonality(PersonalityType.Smoker) * addPriority;
                            break;

                        case PriorityTermType.Alcoholic:
                            priority += (float)speaker.GetPersonality(PersonalityType.Alcoholic) * addPriority;
                            break;

                        case PriorityTermType.Chocoholic:
                            priority += (float)speaker.GetPersonality(PersonalityType.Chocoholic) * addPriority;
                            break;

                        case PriorityTermType.SexAddict:
                            priority += (float)speaker.GetPersonality(PersonalityType.SexAddict) * addPriority;
                            break;

                        case PriorityTermType.Homophobic:
                            priority += (float)speaker.GetPersonality(PersonalityType.Homophobic) * addPriority;
                            break;

                        case PriorityTermType.Strength:
                            // The skill level is divided by 5 and then weighted. For example,
                            // level 3 with a factor of 10 adds 6.
                            priority += (float)speaker.GetSkillLevelWithEffects(SkillType.Strength) / 5.0f * addPriority;
                            break;

                        case PriorityTermType.Firearms:
                            priority += (float)speaker.GetSkillLevelWithEffects(SkillType.Firearms) / 5.0f * addPriority;
                            break;

                        case PriorityTermType.Construction:
                            priority += (float)speaker.GetSkillLevelWithEffects(SkillType.Construction) / 5.0f * addPriority;
                            break;

                        case PriorityTermType.Farming:
                            priority += (float)speaker.GetSkillLevelWithEffects(SkillType.Farming) / 5.0f * addPriority;
                            break;

                        case PriorityTermType.Medicine:
                            priority += (float)speaker.GetSkillLevelWithEffects(SkillType.Medicine) / 5.0f * addPriority;
                            break;

                        case PriorityTermType.Approval:
                            {
                                float verticalOffset = 0.0f, horizontalOffset = 0.0f;
                                speaker.CalcApprovalRating(target, out verticalOffset, out horizontalOffset);

                                // The first approval output is divided by 100. For example, an
                                // offset of 50 with a factor of 4 adds 2.
                                priority += ((float)verticalOffset / 100.0f) * addPriority;
                            }
                            break;

                        case PriorityTermType.Respect:
                            {
                                float verticalOffset = 0.0f, horizontalOffset = 0.0f;
                                speaker.CalcApprovalRating(target, out verticalOffset, out horizontalOffset);

                                // This uses the second approval output instead of the first, with
                                // the same division by 100.
                                priority += ((float)horizontalOffset / 100.0f) * addPriority;
                            }
                            break;

                        case PriorityTermType.Wrinkles:
                            // Wrinkles are weighted directly, with no scaling.
                            priority += speaker.Appearance.Wrinkles * addPriority;
                            break;

                        case PriorityTermType.Const:
                            // This adds its factor without any test.
                            priority += addPriority;
                            break;
                    }
                }
            }

            // Terms of a type not handled above add nothing.
            return priority;
        }

        /// <summary>
        /// Scores each reply, keeps the visible ones and sorts the results.
        /// </summary>
        void EvaluateReplies(Character speaker, Character target, List<SpeechWithCachedPriority> results, List<Speech> replies)
        {
            if (replies != null)
            {
                for (int i = 0; i < replies.Count; ++i)
                {
                    // Replies are scored with param 0.
                    float priority = CalcSpeechPriority(speaker, target, replies[i], 0);
                    // Here BaseOrder is the index within the replies list, and it is used to break
                    // ties in the sort.
                    SpeechWithCachedPriority newHolder = new SpeechWithCachedPriority(replies[i], priority, i, speaker);

                    // Hidden options are dropped. Whether an option is visible is decided by
                    // SpeechWithCachedPriority.
                    if (newHolder.Visible)
                    {
                        results.Add(newHolder);
                    }
                }

                // This sorts the whole results list, including anything already in it. Unlike
                // EvaluateSpeechOptions, it does not keep earlier blocks in place.
                results.Sort(SpeechOptionSorter);
            }
        }

        void EvaluateSpeechOptions(Character speaker, Character target, List<SpeechWithCachedPriority> results, List<Speech> speeches, int param, bool ignoreIfHasNoReplies)
        {
            if (speeches == null)
                return;

            // Several situations append to the same list. Only the block added by this call gets
            // sorted, so the order of earlier blocks stays as it was.
            int firstAdd = results.Count;
            bool multipleOptions;
            bool multipleOptionsWithSamePriority;
            foreach (Speech speech in speeches)
            {
                // Every speech in the situation is scored with the same param.
                float priority = CalcSpeechPriority(speaker, target, speech, param);
                // BaseOrder is the list position at insert time. It breaks priority ties so that
                // equal options keep their authored order.
                SpeechWithCachedPriority newHolder = new SpeechWithCachedPriority(speech, priority, results.Count, speaker);

                if (newHolder.Visible)
                {
                    // Only when ignoreIfHasNoReplies is set, an option is kept just if something
                    // would follow it: events, a continuation, or a reply from the target.
                    // GetContinue and GetReply each fill and clear _tmpSpeechOptions, while the
                    // caller's results list is separate. When GetSpeechForSituation passes
                    // _tmpSpeechOptions itself, it always passes false here, so the two never
                    // share the list.
                    if (!ignoreIfHasNoReplies || newHolder.Speech.Events != null || newHolder.Speech.UninterruptibleEvents != null || GetContinue(speaker, target, newHolder.Speech) != null || GetReply(target, speaker, newHolder.Speech, out multipleOptions, out multipleOptionsWithSamePriority) != null)
                    {
                        results.Add(newHolder);
                    }
                }
            }

            // The range sort keeps each situation's options grouped in call order while ranking
            // within the group. This is why the order of the calls in GetSpeechOptions decides the
            // order shown.
            if (results.Count > firstAdd)
                results.Sort(firstAdd, results.Count - firstAdd, SpeechOptionSorter);
        }

        public Speech GetReply(Character replier, Character originalSpeaker, Speech speech, out bool multipleOptions, out bool multipleOptionsWithSamePriority)
        {
            Speech result = null;

            // This fills _tmpSpeechOptions, which must be empty on entry because EvaluateReplies
            // appends to it and sorts all of it.
            EvaluateReplies(replier, originalSpeaker, _tmpSpeechOptions, speech.Replies);
            // For example, three visible replies set multipleOptions even when only one has the
            // top priority.
            multipleOptions = _tmpSpeechOptions.Count > 1;

            int numWithSamePriority = 0; // no other speeches have the same priority (nor do any have higher)
            // The options are sorted by priority, highest first. This counts the leading run that
            // shares the top priority and stops at the first disabled entry, so only enabled
            // top-priority options are drawn from. For example, with priorities 5, 5, 5, 3 and the
            // third one disabled, the count is 2.
            while (numWithSamePriority < _tmpSpeechOptions.Count && _tmpSpeechOptions[numWithSamePriority].CachedPriority == _tmpSpeechOptions[0].CachedPriority && _tmpSpeechOptions[numWithSamePriority].Enabled)
                ++numWithSamePriority;

            if (numWithSamePriority > 0)
            {
                // The choice is uniform among the tied options, so with two tied options each is
                // picked half the time.
                result = _tmpSpeechOptions[MathUtil.Rand.Next(numWithSamePriority)].Speech;
            }

            // This is true only when the random pick had more than one candidate. It is separate
            // from multipleOptions, which counts every visible reply whatever its priority.
            multipleOptionsWithSamePriority = numWithSamePriority > 1;

            // _tmpSpeechOptions is a shared scratch list, so it must be empty before any other
            // lookup uses it.
            _tmpSpeechOptions.Clear();
            // Null when the list is empty or its first entry is disabled.
            return result;
        }

        /// <summary>
        /// Same selection as GetReply, over the speech's Continues list and without the
        /// multiple-option flags.
        /// </summary>
        public Speech GetContinue(Character speaker, Character target, Speech speech)
        {
            Speech result = null;
            
            EvaluateReplies(speaker, target, _tmpSpeechOptions, speech.Continues);

            int numWithSamePriority = 0; // no other speeches have the same priority (nor do any have higher)
            while (numWithSamePriority < _tmpSpeechOptions.Count && _tmpSpeechOptions[numWithSamePriority].CachedPriority == _tmpSpeechOptions[0].CachedPriority && _tmpSpeechOptions[numWithSamePriority].Enabled)
                ++numWithSamePriority;

            if (numWithSamePriority > 0)
            {
                result = _tmpSpeechOptions[MathUtil.Rand.Next(numWithSamePriority)].Speech;
            }

            _tmpSpeechOptions.Clear();
            return result;
        }

        /// <summary>
        /// Same selection, over the speech's NoReply list.
        /// </summary>
        public Speech GetNoReply(Character speaker, Character target, Speech speech)
        {
            Speech result = null;

            EvaluateReplies(speaker, target, _tmpSpeechOptions, speech.NoReply);

            int numWithSamePriority = 0; // no other speeches have the same priority (nor do any have higher)
            while (numWithSamePriority < _tmpSpeechOptions.Count && _tmpSpeechOptions[numWithSamePriority].CachedPriority == _tmpSpeechOptions[0].CachedPriority && _tmpSpeechOptions[numWithSamePriority].Enabled)
                ++numWithSamePriority;

            if (numWithSamePriority > 0)
            {
                result = _tmpSpeechOptions[MathUtil.Rand.Next(numWithSamePriority)].Speech;
            }

            _tmpSpeechOptions.Clear();
            return result;
        }

        /// <summary>
        /// Builds the options that speaker can say to target, in display order. The early returns
        /// stand for special scenes that offer a reduced menu.
        /// </summary>
        public void GetSpeechOptions(Character speaker, Character target, List<SpeechWithCachedPriority> speechOptions, Speech lastSpeechToReplyTo)
        {
            // With no speaker, nothing is added.
            if (speaker == null)
                return;

            // While answering a previous line, only its replies are offered, and the situation
            // menus are skipped.
            if (lastSpeechToReplyTo != null && lastSpeechToReplyTo.Replies != null)
            {
                EvaluateReplies(speaker, target, speechOptions, lastSpeechToReplyTo.Replies);
                return;
            }

            // && binds tighter than ||. So Lou always gets the reduced menu, and Bridget and
            // Willard get it only while their quest is undiscovered.
            if (target.GetUniqueID() == Character.UNIQUEID_LouMarchbanks
             || target.GetUniqueID() == Character.UNIQUEID_BridgetCassidy && !Instance.IsQuestDiscovered(ActiveQuest.QUEST_TakeBridgetHome)
             || target.GetUniqueID() == Character.UNIQUEID_WillardWilliams && !Instance.IsQuestDiscovered(ActiveQuest.QUEST_KillGrandArmy))
            {
                EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.Opener], 0, false);
                return;
            }

            // Another named target, while its quest is not completed and it has an infected
            // injury, offers only the Threat group, limited to options that have a follow-up.
            if (target.GetUniqueID() == Character.UNIQUEID_TomCatt && !Instance.IsQuestCompleted(ActiveQuest.QUEST_ReturnToButch) && target.HasAnyInfectedInjuries())
            {
                EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.Threat], 0, true);
                return;
            }

            // The leader order group is added first, so it appears above the dinner-scene groups.
            if ((target.IsControllableByPlayer() && Session.Instance.FollowerCommandsEnabled) || target.CanFollowPlayer)
            {
                // The group depends on the squad: StayHere when the two are already together,
                // FollowMe otherwise.
                bool inSameSquad = speaker.IsInSameSquad(target);
                EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)(inSameSquad ? SpeechSituation.StayHere : SpeechSituation.FollowMe)], 0, false);
            }

            // The dinner-scene groups are evaluated for every target that reaches this point.
            // Their own conditions decide whether they show.
            EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.QuestInfo], 0, false);
            EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.Attacking], 0, false);
            EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.TakingCover], 0, false);
            EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.Fleeing], 0, false);

            // A player-controllable target gets a short menu, and the general menu below is never
            // added for it.
            if (target.IsControllableByPlayer())
            {
                // One named speaker gets a wider menu for a player-controllable target.
                if (speaker.GetUniqueID() == Character.UNIQUEID_JoeWheeler)
                {
                    EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.LeaveCommunity], 0, false);
                    EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.Opener], 0, false);
                    EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.AskName], 0, false);
                    EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.Threat], 0, true);
                    EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.AskToJoinCommunity], 0, true);
                    EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.Swap], 0, false);
                    EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.QuestTopic], 0, false);

                    // Racing is offered only while follower commands are on.
                    if (Session.Instance.FollowerCommandsEnabled)
                    {
                        EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.Racing], 0, false);
                    }
                }
                else
                {
                    // Any other speaker may only ask the target to leave the community.
                    EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.LeaveCommunity], 0, false);
                }

                return;
            }

            bool shouldSayHungry = false;
            bool shouldSayThirsty = false;
            // The critical hunger or thirst groups come before the chat groups, so they are listed
            // first.
            shouldSayHungry |= speaker.GetHunger() >= Character.HungerCriticalTime;
            shouldSayThirsty |= speaker.GetThirst() >= Character.ThirstCriticalTime;

            if (shouldSayHungry)
                EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.AskForFood], 0, false);              

            if (shouldSayThirsty)
                EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.AskForDrink], 0, false);

            EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.Opener], 0, false);
            EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.AskName], 0, false);
            EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.Memory], 0, false);

            // Threat, Trade and AskToJoinCommunity pass true, so their options show only when
            // something follows them.
            EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.Threat], 0, true);
            EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.Trade], 0, true);
            EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.Gossip], 0, false);
            EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.AskBackground], 0, false);
            EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.AskToJoinCommunity], 0, true);
            EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.Swap], 0, false);
            EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.QuestTopic], 0, false);
            EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.Moving], 0, false);
            // LookingForWork is the last group shown.
            EvaluateSpeechOptions(speaker, target, speechOptions, Story.SpeechesBySituation[(int)SpeechSituation.LookingForWork], 0, false);
        }

        public static TimeSpan GetSpeechTime(string text)
        {
            // The speech time is one second plus 0.05 s per character. For example, a 40-character
            // line lasts 3 s.
            return TimeSpan.FromSeconds(1.0f + (float)text.Length * 0.05f);
        }

        /// <summary>
        /// For example, a 20-character line lasts 2 seconds, so the lips move for 1 second.
        /// </summary>
        public static float GetSpeechLipsMoveTime(string text)
        {
            // The lips move for half of the speech time, so that 40-character line gives 1.5 s.
            return (float)StoryManager.GetSpeechTime(text).TotalSeconds / 2.0f;
        }

        public Speech GetSpeechByHash(int hash)
        {
            // A hash of 0 means no speech. Any other hash indexes the dictionary directly and
            // throws if the hash is unknown.
            if (hash == 0)
                return null;

            return Story.SpeechesByHash[hash];
        }

        /// <summary>
        /// This overload uses a param of 0.
        /// </summary>
        public Speech GetSpeechForSituation(Character speaker, Character target, SpeechSituation sit)
        {
            return GetSpeechForSituation(speaker, target, sit, 0);
        }

        public Speech GetSpeechForSituation(Character speaker, Character target, SpeechSituation sit, int param)
        {
            // Any situation index must lie below the array length. LoadContent requires that
            // length to be exactly 85.
            List<Speech> speeches = Story.SpeechesBySituation[(int)sit];
            // An empty situation list returns null at once.
            if (speeches.Count == 0)
                return null;

            Speech result = null;

            // This reuses _tmpSpeechOptions, which must be empty on entry. ignoreIfHasNoReplies is
            // false, so no nested lookup touches the list while it is being filled.
            EvaluateSpeechOptions(speaker, target, _tmpSpeechOptions, speeches, param, false);

            int numWithSamePriority = 0; // no other speeches have the same priority (nor do any have higher)
            while (numWithSamePriority < _tmpSpeechOptions.Count && _tmpSpeechOptions[numWithSamePriority].CachedPriority == _tmpSpeechOptions[0].CachedPriority && _tmpSpeechOptions[numWithSamePriority].Enabled)
                ++numWithSamePriority;

            if (numWithSamePriority > 0)
            {
                result = _tmpSpeechOptions[MathUtil.Rand.Next(numWithSamePriority)].Speech;
            }
            
            // This empties the shared scratch list before returning.
            _tmpSpeechOptions.Clear();
            return result;
        }

        /// <summary>
        /// Looks the quest up by its hash. TryGetValue leaves null when the quest is not there.
        /// </summary>
        public ActiveQuest GetActiveQuest(Quest quest)
        {
            ActiveQuest activeQuest = null;
            DiscoveredQuests.TryGetValue(quest.Hash, out activeQuest);
            return activeQuest;
        }

        /// <summary>
        /// Marks conditions dirty only when a new quest is created.
        /// </summary>
        public ActiveQuest GetOrCreateActiveQuest(Quest quest)
        {
            // An existing quest is returned as it is, with no dirty mark.
            ActiveQuest activeQuest = GetActiveQuest(quest);
            if (activeQuest != null)
            {
                return activeQuest;
            }

            SetConditionsDirty();
            // A quest that does not exist yet is spawned. It is looked up through
            // DiscoveredQuests, which Spawn is expected to fill.
            return ActiveQuest.Spawn(quest);
        }

        /// <summary>
        /// Returns the last entry of ActiveQuests, or null when the list is empty.
        /// </summary>
        public ActiveQuest GetMostRecentActiveQuest()
        {
            if (ActiveQuests.Count > 0)
                return ActiveQuests[ActiveQuests.Count - 1];

            return null;
        }

        /// <summary>
        /// Discovering a quest that is already known changes nothing.
        /// </summary>
        public void DiscoverQuest(int hash)
        {
            GetOrCreateActiveQuest(Story.QuestsByDescriptionHash[hash]);
        }

        /// <summary>
        /// Complete is called whatever state the quest is in.
        /// </summary>
        public void CompleteQuest(int hash)
        {
            ActiveQuest quest = Instance.GetOrCreateActiveQuest(Story.QuestsByDescriptionHash[hash]);
            quest.Complete();
        }

        /// <summary>
        /// Quests that were never discovered are left alone.
        /// </summary>
        public void CompleteQuestIfItIsDiscovered(int hash)
        {
            ActiveQuest quest = Instance.GetActiveQuest(Story.QuestsByDescriptionHash[hash]);
            if (quest != null)
            {
                quest.Complete();
            }
        }

        public bool IsQuestDiscovered(int hash)
        {
            // Every quest query indexes QuestsByDescriptionHash directly, so an unknown hash
            // throws.
            ActiveQuest quest = Instance.GetActiveQuest(Story.QuestsByDescriptionHash[hash]);
            return quest != null;
        }

        /// <summary>
        /// Active means discovered and in the Active state.
        /// </summary>
        public bool IsQuestActive(int hash)
        {
            ActiveQuest quest = Instance.GetActiveQuest(Story.QuestsByDescriptionHash[hash]);
            return quest != null && quest.State == ActiveQuest.EState.Active;
        }

        public bool IsQuestCompleted(int hash)
        {
            ActiveQuest quest = Instance.GetActiveQuest(Story.QuestsByDescriptionHash[hash]);
            return quest != null && quest.State == ActiveQuest.EState.Completed;
        }

        public bool IsQuestFailed(int hash)
        {
            ActiveQuest quest = Instance.GetActiveQuest(Story.QuestsByDescriptionHash[hash]);
            return quest != null && quest.State == ActiveQuest.EState.Failed;
        }

        /// <summary>
        /// Compares bucket hashes, one entry at a time.
        /// </summary>
        public bool IsEventBucketActive(int hash)
        {
            for (int i = 0; i < ActiveEventBuckets.Count; i++)
            {
                if (ActiveEventBuckets[i].Hash == hash)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the bucket that matches the hash in the story data.
        /// </summary>
        public void ActivateEventBucket(int hash)
        {
            // A bucket is added once only, and unknown hashes are ignored.
            if (!IsEventBucketActive(hash))
            {
                EventBucket e = null;
                if (Story.EventBucketsByHash.TryGetValue(hash, out e))
                    ActiveEventBuckets.Add(e);
            }
        }

        /// <summary>
        /// Only the first matching bucket is removed.
        /// </summary>
        public void DeactivateEventBucket(int hash)
        {
            for (int i = 0; i < ActiveEventBuckets.Count; i++)
            {
                if (ActiveEventBuckets[i].Hash == hash)
                {
                    ActiveEventBuckets.RemoveAt(i);
                    break;
                }
            }
        }

        public bool IsCharacterInTriggerZone(Character character, int triggerZoneNameHash)
        {
            // Only the first zone with a matching hash is tested.
            foreach (TriggerZone tirgger in TriggerZones)
            {
                if (tirgger.GetTriggerHash() == triggerZoneNameHash)
                    return tirgger.IsCharacterInZone(character);
            }

            return false;
        }

        /// <summary>
        /// Matches by the trigger's Name string and skips zones with no trigger. Only the first
        /// match is tested.
        /// </summary>
        public bool IsCharacterInTriggerZone(Character character, string triggerZoneName)
        {
            foreach (TriggerZone tirgger in TriggerZones)
            {
                if (tirgger.Trigger != null && tirgger.Trigger.Name == triggerZoneName)
                    return tirgger.IsCharacterInZone(character);
            }

            return false;
        }

        /// <summary>
        /// Comparer that orders interesting speakers from the highest interestingness to the
        /// lowest.
        /// </summary>
        class SortInterestingSpeakersDescending : IComparer<InterestingSpeaker>
        {
            /// <summary>
            /// Orders by Interestingness from high to low. Ties have no set order because List.Sort
            /// is unstable.
            /// </summary>
            int IComparer<InterestingSpeaker>.Compare(InterestingSpeaker a, InterestingSpeaker b)
            {
                // For example, interestingness values 2 and 5 sort as 5, then 2.
                if (a.Interestingness < b.Interestingness)
                    return 1;
                if (a.Interestingness > b.Interestingness)
                    return -1;

                return 0;
            }
        }

        /// <summary>
        /// A comparer object for sorting speech options.
        /// </summary>
        private SortSpeechOptionsByPriorityDescending SpeechOptionSorter = new SortSpeechOptionsByPriorityDescending();
        /// <summary>
        /// Scratch list shared by GetReply, GetContinue, GetNoReply and GetSpeechForSituation. Each
        /// of them fills it and clears it before returning.
        /// </summary>
        private List<SpeechWithCachedPriority> _tmpSpeechOptions = new List<SpeechWithCachedPriority>();

        /// <summary>
        /// This is the percentage of all characters needed by the casino metric.
        /// </summary>
        static int PercentConvince = 80;
    }
}
