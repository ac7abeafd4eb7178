/*
 * Tracks one discovered quest's lifecycle and ties it into the story, HUD and awardment systems.
 * Spawn builds an instance from a Quest definition, keys it by the quest's hash and runs Init,
 * which records it in the story manager's discovered and active collections and registers its
 * unique ID; Delete undoes these steps in reverse. Complete and Fail move the quest out of Active
 * only once, queue the definition's events, mark conditions dirty, pick a new current quest and
 * fire hint callbacks chosen by comparing Quest.Hash with the static hashes. EvaluateIsCompleted
 * and EvaluateIsFailed check the definition's subquest metrics and conditions.
 */
using System;
using System.Collections.Generic;
using CoreLib;

namespace ZombieApocalypse
{
  /// <summary>
  /// ActiveQuest is an instance of an active or recently completed quest. At any given time, a limited
  /// number of quests are active; active quests are often "invisible" due to some condition that blocks
  /// their description (such as the terrain of the location the hero is in). When the active quests change,
  /// the notification bar will update.
  /// </summary>
  public class ActiveQuest : GameObject
  {
    // Quests to keep track of for special purposes
    public static int QUEST_DefeatFema = StringUtil.JenkinsHash("QUEST_DefeatFema");
    /// <summary>
    /// Each value is StringUtil.JenkinsHash of its own field name. Several are compared with
    /// Quest.Hash in Complete and Fail, so a quest definition matches only if its Hash is computed
    /// the same way from the same string.
    /// </summary>
    public static int QUEST_DefeatLosCeros = StringUtil.JenkinsHash("QUEST_DefeatLosCeros");
    public static int QUEST_RescueLou = StringUtil.JenkinsHash("QUEST_RescueLou");
    public static int QUEST_SearchFelipeForNotepad = StringUtil.JenkinsHash("QUEST_SearchFelipeForNotepad");
    public static int QUEST_SearchFelipeForKey = StringUtil.JenkinsHash("QUEST_SearchFelipeForKey");
    public static int QUEST_TalkToFelipe = StringUtil.JenkinsHash("QUEST_TalkToFelipe");
    public static int QUEST_SearchAdministrator = StringUtil.JenkinsHash("QUEST_SearchAdministrator");
    public static int QUEST_SantaMaddalenaAlliance = StringUtil.JenkinsHash("QUEST_SantaMaddalenaAlliance");
    public static int QUEST_JoeWheelerShootTarget = StringUtil.JenkinsHash("QUEST_JoeWheelerShootTarget");
    public static int QUEST_AliceIversShootTarget = StringUtil.JenkinsHash("QUEST_AliceIversShootTarget");
    public static int QUEST_TakeTurnsShootTarget = StringUtil.JenkinsHash("QUEST_TakeTurnsShootTarget");
    public static int QUEST_BuildSolarPanelFridge = StringUtil.JenkinsHash("QUEST_BuildSolarPanelFridge");
    public static int QUEST_PlantSafflower = StringUtil.JenkinsHash("QUEST_PlantSafflower");
    public static int QUEST_InvestigateTruck = StringUtil.JenkinsHash("QUEST_InvestigateTruck");
    public static int QUEST_TakeBridgetHome = StringUtil.JenkinsHash("QUEST_TakeBridgetHome");
    public static int QUEST_GivePhotographToTobyReed = StringUtil.JenkinsHash("QUEST_GivePhotographToTobyReed");
    public static int QUEST_ReturnToButch = StringUtil.JenkinsHash("QUEST_ReturnToButch");
    public static int QUEST_DeliverNovel = StringUtil.JenkinsHash("QUEST_DeliverNovel");
    public static int QUEST_GatherResources = StringUtil.JenkinsHash("QUEST_GatherResources");
    public static int QUEST_ShootRoadSignSimple = StringUtil.JenkinsHash("QUEST_ShootRoadSignSimple");
    public static int QUEST_ShootRoadSign = StringUtil.JenkinsHash("QUEST_ShootRoadSign");
    public static int QUEST_ShootRoadSignFast = StringUtil.JenkinsHash("QUEST_ShootRoadSignFast");
    public static int QUEST_DejadoHardwareStore = StringUtil.JenkinsHash("QUEST_DejadoHardwareStore");
    public static int QUEST_GiveIshamBackpack = StringUtil.JenkinsHash("QUEST_GiveIshamBackpack");
    public static int QUEST_TakeGuns = StringUtil.JenkinsHash("QUEST_TakeGuns");
    public static int QUEST_BuildFence = StringUtil.JenkinsHash("QUEST_BuildFence");
    public static int QUEST_FindDejadoCarParkKey = StringUtil.JenkinsHash("QUEST_FindDejadoCarParkKey");
    public static int QUEST_TellSethJuanitaDied = StringUtil.JenkinsHash("QUEST_TellSethJuanitaDied");
    public static int QUEST_ReturnToJuanita = StringUtil.JenkinsHash("QUEST_ReturnToJuanita");
    public static int QUEST_KillGrandArmy = StringUtil.JenkinsHash("QUEST_KillGrandArmy");
    public static int QUEST_LearnToFight = StringUtil.JenkinsHash("QUEST_LearnToFight");
    public static int QUEST_LearnToShoot = StringUtil.JenkinsHash("QUEST_LearnToShoot");
    public static int QUEST_KillCassie = StringUtil.JenkinsHash("QUEST_KillCassie");
    public static int QUEST_GiveAliceWater = StringUtil.JenkinsHash("QUEST_GiveAliceWater");
    public static int QUEST_Drink = StringUtil.JenkinsHash("QUEST_Drink");
    public static int QUEST_FindFood = StringUtil.JenkinsHash("QUEST_FindFood");
    public static int QUEST_Eat = StringUtil.JenkinsHash("QUEST_Eat");
    public static int QUEST_FortKohai = StringUtil.JenkinsHash("QUEST_FortKohai");
    public static int QUEST_GoToElectricalStore = StringUtil.JenkinsHash("QUEST_GoToElectricalStore");
    public static int QUEST_GoToGardeningStore = StringUtil.JenkinsHash("QUEST_GoToGardeningStore");
    public static int QUEST_TheValley = StringUtil.JenkinsHash("QUEST_TheValley");
    public static int QUEST_TakeClues = StringUtil.JenkinsHash("QUEST_TakeClues");
    public static int QUEST_SpyOnLosCeros = StringUtil.JenkinsHash("QUEST_SpyOnLosCeros");

    /// <summary>
    /// Active is the first member, so it is the default State of a newly constructed ActiveQuest;
    /// Init relies on that to list spawned quests as active.
    /// </summary>
    public enum EState
    {
      Active,
      Completed,
      Failed,
    }

    /// <summary>
    /// The shared quest definition supplying the hash, events, conditions and subquests that the
    /// methods below read.
    /// </summary>
    public Quest Quest;
    public EState State;
    /// <summary>
    /// Session time when the quest was spawned.
    /// </summary>
    public TimeSpan DiscoveredTime;

    /// <summary>
    /// Zero means no ID is registered; SetUniqueID skips registration and unregistration for zero.
    /// </summary>
    protected int _uniqueID = 0;

    public override GameObjectType GetGameObjectType() { return GameObjectType.ActiveQuest; }

    #region Spawning

    /// <summary>
    /// The order matters: Init must run before the quest becomes CurrentQuest and before
    /// notifications and start events, so the quest is already in DiscoveredQuests and ActiveQuests
    /// when those see it. The unique ID is the definition's hash, so lookups by quest hash find
    /// this instance.
    /// </summary>
    public static ActiveQuest Spawn(Quest quest)
    {
      ActiveQuest q = new ActiveQuest();

      q.Quest = quest;
      q._uniqueID = quest.Hash;
      q.DiscoveredTime = Session.Instance.Time;

      q.Init();

      // Set the current quest
      StoryManager.Instance.CurrentQuest = q;

      // Send a notification
      Hud.Instance.NotificationManager.AddNotification(QuestNotification.NewQuest(q));

      // Queue any events associated with stating the quest
      StoryManager.QueueEvents(quest.StartEvents, Session.Instance.ControlledCharacter, null);

      return q;
    }

    public override void Init()
    {
      base.Init();

      // DiscoveredQuests is keyed by the unique ID, so _uniqueID must be set before Init; Delete
      // removes the same key.
      StoryManager.Instance.DiscoveredQuests.Add(_uniqueID, this);

      GameObjectManager.Instance.RegisterUniqueID(_uniqueID, this);

      // Automatically add active quests; before using, the caller should set the State
      if (State == EState.Active)
        StoryManager.Instance.ActiveQuests.Add(this);
    }

    /// <summary>
    /// Removes from ActiveQuests only while still Active, since Complete and Fail already remove
    /// the quest when it leaves that state.
    /// </summary>
    public override void Delete()
    {
      if (State == EState.Active)
        StoryManager.Instance.ActiveQuests.Remove(this);

      GameObjectManager.Instance.UnregisterUniqueID(_uniqueID, this);

      StoryManager.Instance.DiscoveredQuests.Remove(_uniqueID);

      base.Delete();
    }

    #endregion

    #region Functions

    public override int GetUniqueID() { return _uniqueID; }
    /// <summary>
    /// Moves the GameObjectManager registration from the old ID to the new one.
    /// </summary>
    public override void SetUniqueID(int id)
    {
      if (_uniqueID != 0)
        GameObjectManager.Instance.UnregisterUniqueID(_uniqueID, this);
      _uniqueID = id;
      if (_uniqueID != 0)
        GameObjectManager.Instance.RegisterUniqueID(id, this);
    }

    #endregion

    #region Reflection

    public override void Reflect(Reflector reflector)
    {
      base.Reflect(reflector);

      reflector.Add(ref _uniqueID);
      reflector.Add(ref Quest);
      reflector.Add(ref State);
      reflector.Add(ref DiscoveredTime);
    }

    #endregion

    #region Quest State Transition Events

    /// <summary>
    /// Does nothing unless the quest is still Active, so a second call or a call after Fail queues
    /// no events and fires no hints.
    /// </summary>
    public void Complete()
    {
      if (State == EState.Active)
      {
        // Removed before the current quest is reselected, so GetMostRecentActiveQuest cannot hand
        // this quest back.
        StoryManager.Instance.ActiveQuests.Remove(this);

        State = EState.Completed;

        StoryManager.Instance.SetConditionsDirty();

        StoryManager.QueueEvents(Quest.CompletionEvents, Session.Instance.ControlledCharacter, null);

        // Update the current quest
        if (StoryManager.Instance.CurrentQuest == this)
          StoryManager.Instance.CurrentQuest = StoryManager.Instance.GetMostRecentActiveQuest();

        if (Quest.Hash == QUEST_TakeGuns)
          Hud.Instance.HintManager.OnTakeGunsQuestFinished();

        if (Quest.Hash == QUEST_LearnToFight)
          Hud.Instance.HintManager.OnFirstZombieQuestFinished();

        if (Quest.Hash == QUEST_LearnToShoot)
          Hud.Instance.HintManager.OnSecondZombieQuestFinished();

        // QUEST_ShootRoadSignSimple appears in this test and the next one, so completing it fires
        // both road-sign hint callbacks.
        if (Quest.Hash == QUEST_ShootRoadSign || Quest.Hash == QUEST_ShootRoadSignSimple)
          Hud.Instance.HintManager.OnShootRoadSignQuestFinished();

        if (Quest.Hash == QUEST_ShootRoadSignFast || Quest.Hash == QUEST_ShootRoadSignSimple)
          Hud.Instance.HintManager.OnShootRoadSignFastQuestFinished();

        if (Quest.Hash == QUEST_FindDejadoCarParkKey)
          Hud.Instance.HintManager.OnDejadoKeyQuestFinished();

        // Completing either the drink quest or the give-water quest fires the same hint callback.
        if (Quest.Hash == QUEST_Drink || Quest.Hash == QUEST_GiveAliceWater)
          Hud.Instance.HintManager.OnGiveAliceWaterQuestFinished();

        if (Quest.Hash == QUEST_FindFood)
          Hud.Instance.HintManager.OnFindFoodQuestFinished();

        if (Quest.Hash == QUEST_Eat)
          Hud.Instance.HintManager.OnEatQuestFinished();

        if (Quest.Hash == QUEST_GiveIshamBackpack)
          Hud.Instance.HintManager.OnBackpackQuestFinished();

        if (Quest.Hash == QUEST_DejadoHardwareStore)
          Hud.Instance.HintManager.OnDIYQuestFinished();

        if (Quest.Hash == QUEST_FortKohai)
          Hud.Instance.HintManager.OnInsulinQuestFinished();

        // Runs after State is already Completed, then checks all looter quests. If the counts
        // meet, progress is added on this and any later completion; with no looter quests at all,
        // 0 >= 0 also meets the test.
        int numQuests, numTotalQuests;
        GetNumLooterQuestsCompleted(out numQuests, out numTotalQuests);
        if (numQuests >= numTotalQuests)
          Awardments.Instance.AddAwardmentProgress(Awardment.Complete_AllLooterQuests);
      }
    }

    /// <summary>
    /// Counts looter quests in the story's definition table and how many of them the story manager
    /// reports completed. For example, three looter quests with two completed give completed = 2,
    /// total = 3, and Complete adds no awardment progress.
    /// </summary>
    public static void GetNumLooterQuestsCompleted(out int completed, out int total)
    {
      completed = 0;
      total = 0;

      foreach (KeyValuePair<int, Quest> entry in StoryManager.Story.QuestsByDescriptionHash)
      {
        Quest quest = entry.Value;
        if (quest.LooterQuest)
        {
          if (StoryManager.Instance.IsQuestCompleted(entry.Key))
            completed++;
          total++;
        }
      }
    }

    /// <summary>
    /// Follows the same guarded steps as Complete, but queues the failure events. It fires fewer
    /// hint callbacks: none for the fight, shoot, find-food and eat quests. It ends with a
    /// failed-quest notification, which Complete does not send.
    /// </summary>
    public void Fail()
    {
      if (State == EState.Active)
      {
        StoryManager.Instance.ActiveQuests.Remove(this);

        State = EState.Failed;

        StoryManager.Instance.SetConditionsDirty();

        StoryManager.QueueEvents(Quest.FailureEvents, Session.Instance.ControlledCharacter, null);

        // Update the current quest
        if (StoryManager.Instance.CurrentQuest == this)
          StoryManager.Instance.CurrentQuest = StoryManager.Instance.GetMostRecentActiveQuest();

        if (Quest.Hash == QUEST_TakeGuns)
          Hud.Instance.HintManager.OnTakeGunsQuestFinished();

        if (Quest.Hash == QUEST_ShootRoadSign || Quest.Hash == QUEST_ShootRoadSignSimple)
          Hud.Instance.HintManager.OnShootRoadSignQuestFinished();

        if (Quest.Hash == QUEST_ShootRoadSignFast || Quest.Hash == QUEST_ShootRoadSignSimple)
          Hud.Instance.HintManager.OnShootRoadSignFastQuestFinished();

        if (Quest.Hash == QUEST_FindDejadoCarParkKey)
          Hud.Instance.HintManager.OnDejadoKeyQuestFinished();

        if (Quest.Hash == QUEST_Drink || Quest.Hash == QUEST_GiveAliceWater)
          Hud.Instance.HintManager.OnGiveAliceWaterQuestFinished();

        if (Quest.Hash == QUEST_GiveIshamBackpack)
          Hud.Instance.HintManager.OnBackpackQuestFinished();

        if (Quest.Hash == QUEST_DejadoHardwareStore)
          Hud.Instance.HintManager.OnDIYQuestFinished();

        if (Quest.Hash == QUEST_FortKohai)
          Hud.Instance.HintManager.OnInsulinQuestFinished();

        // Send a notification
        Hud.Instance.NotificationManager.AddNotification(QuestNotification.QuestFailed(this));
      }
    }

    #endregion

    #region Condition Evaluation

    /// <summary>
    /// Returns true only when every subquest metric is fully met and the completion conditions
    /// hold. For example, a subquest metric reporting 3 of 5 returns false at once.
    /// </summary>
    public bool EvaluateIsCompleted()
    {
      // Check if each subquest has all of its conditions satisified, and if the quest do too
      if (Quest.SubQuests != null)
      {
        for (int i = 0; i < Quest.SubQuests.Count; i++)
        {
          int completed, total;
          StoryManager.CalcSubquestMetric(Quest.SubQuests[i].Metric, out completed, out total, false);
          if (completed < total) return false;
        }

        return StoryManager.AreAllConditionsSatisfied(Quest.CompletionConditions, null, null);
      }
      // With no subquests, there must be at least one condition to satisfy
      else if (Quest.CompletionConditions != null && Quest.CompletionConditions.Count != 0)
      {
        return StoryManager.AreAllConditionsSatisfied(Quest.CompletionConditions, null, null);
      }

      return false;
    }

    /// <summary>
    /// One satisfied failure condition is enough, unlike completion, which needs all of its
    /// conditions.
    /// </summary>
    public bool EvaluateIsFailed()
    {
      return StoryManager.AreAnyConditionsSatisfied(Quest.FailureConditions, null, null);
    }

    #endregion
  }
}
