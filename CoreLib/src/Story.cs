/*
 * Defines the in-memory shape of story data: conditions and events, quests built from lists of
 * them, speeches with replies and priority terms, triggers, event buckets, and the Story
 * container. The container indexes speeches and quests by hash and by situation. The types hold
 * plain fields with no loading logic. Speech and quest collections use SharedResourceList and
 * SharedResourceDictionary, so their content readers resolve entries through ReadSharedResource.
 * Each type that carries an enum also keeps a static array of that enum's member names, built by
 * StringUtil.GetEnumNames.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System;
using System.Collections.Generic;

namespace CoreLib
{
	public struct Event
	{
		public EventType     Type;
		public int           SubjectHash;
		public int           ObjectHash;
		public float         Data;
		public bool          Secret;
		public TimeSpan      Delay;
		public List<Condition> Conditions;

        /// <summary>
        /// Static, so one array is shared by every Event value rather than stored in each struct.
        /// The same holds for the name arrays of the other types.
        /// </summary>
        public static string[] TypeNames = StringUtil.GetEnumNames<EventType>();
	}

	public struct Condition
	{
		public ConditionType Type;
		public int SubjectHash;
		public int ObjectHash;
		public float Data;
		public float Data2;
		public bool  Not;

        public static string[] TypeNames = StringUtil.GetEnumNames<ConditionType>();
	}

	public struct SubQuest
	{
		public int            DescriptionHash;
		public SubQuestMetric Metric;

        public static string[] MetricNames = StringUtil.GetEnumNames<SubQuestMetric>();
	}

	public class Quest
	{
		public int Hash;
		public int GroupHash;
		public HideDestMarkerCondition HideDestMarkerCondition;
		public bool LooterQuest;
		public List<Condition>   StartConditions;
		public List<Condition>   CompletionConditions;
		public List<Condition>   FailureConditions;
		public List<Event>       StartEvents;
		public List<Event>       CompletionEvents;
		public List<Event>       FailureEvents;
		public List<Int32>       DestUniqueIds;
		public List<SubQuest>    SubQuests;

        public static string[] HideDestMarkerConditionNames = StringUtil.GetEnumNames<HideDestMarkerCondition>();
	}

	public struct SpeechParam
	{
		public SpeechParamType Type;
		public int            SubjectHash;

        public static string[] TypeNames = StringUtil.GetEnumNames<SpeechParamType>();
	}

	public struct PriorityTerm
	{
		public PriorityTermType Type;
		public int              SubjectHash;
		public int              ObjectHash;
		public float            Factor;

		public static string[] TypeNames = StringUtil.GetEnumNames<PriorityTermType>();
	}

	public class Speech
	{
		public int             Hash;
		public SpeechSituation Situation;
		public int             Flags;
		public short           Range;
		public short           MaxRange;
		public int             Interestingness;
		public int             AnimationHash;
		public int             RepeatTime;
		public List<SpeechParam>         Params;
		public List<PriorityTerm>        PriorityTerms;
		/// <summary>
		/// These lists are SharedResourceList, so when read through SharedResourceListReader, one
		/// Speech can appear in several reply lists and in SpeechesByHash as the same object.
		/// </summary>
		public SharedResourceList<Speech>            Replies;
		public SharedResourceList<Speech>            Continues;
		public SharedResourceList<Speech>            NoReply;
		public List<Condition>           Conditions;
		public List<Condition>           CancelConditions;
		public List<Event>               Events;
		public List<Event>               UninterruptibleEvents;

        public static string[] SituationNames = StringUtil.GetEnumNames<SpeechSituation>();

		/// <summary>
		/// Each flag property tests one bit of Flags, from 1 up to 512. Example: Flags = 5 sets
		/// bits 1 and 4, so MustFinish and Run are true and the other eight are false.
		/// </summary>
		public bool MustFinish            { get { return (Flags & 1  ) != 0; } }
		public bool CanTalkOutOfRange     { get { return (Flags & 2  ) != 0; } }
		public bool Run                   { get { return (Flags & 4  ) != 0; } }
		public bool Shakedown             { get { return (Flags & 8  ) != 0; } }
		public bool Introduction          { get { return (Flags & 16 ) != 0; } }
		public bool Once                  { get { return (Flags & 32 ) != 0; } }
		public bool ShowBrainScan         { get { return (Flags & 64 ) != 0; } }
		public bool SuccessfulResponse    { get { return (Flags & 128) != 0; } }
		public bool ForceFailResponse     { get { return (Flags & 256) != 0; } }
		public bool VisibleEvenIfDisabled { get { return (Flags & 512) != 0; } }
	};

  public class Trigger
  {
    public String           Name;
    public List<Condition>  Conditions;
    public List<Event>      Events;
  }

  public class EventBucket
  {
    public Int32 Hash;
    public List<Condition> Conditions;
    public List<Event>     Events;
  }

  public class Story
  {
    public List<Event>                        StartEvents;
    public SharedResourceDictionary<Int32, Speech> SpeechesByHash = new SharedResourceDictionary<Int32, Speech>();
    /// <summary>
    /// The array has a fixed 85 slots. The constructor puts an empty list in each, so any index
    /// from 0 to 84 returns a list rather than null, and a larger index throws.
    /// </summary>
    public SharedResourceList<Speech>[]            SpeechesBySituation = new SharedResourceList<Speech>[85];
    public SharedResourceDictionary<Int32, Quest>  QuestsByDescriptionHash = new SharedResourceDictionary<Int32, Quest>();
    public SharedResourceList<Quest>               QuestsWithStartConditions = new SharedResourceList<Quest>();
    /// <summary>
    /// TriggersByNameHash and EventBucketsByHash are plain Dictionaries, so they do not go through
    /// SharedResourceDictionaryReader.
    /// </summary>
    public Dictionary<Int32, Trigger>         TriggersByNameHash = new Dictionary<Int32, Trigger>();
    public Dictionary<Int32, EventBucket>     EventBucketsByHash = new Dictionary<Int32, EventBucket>();

    public static string[] PersonalityTypeNames = StringUtil.GetEnumNames<PersonalityType>();

    public Story()
    {
      for (int i = 0; i < SpeechesBySituation.Length; ++i)
      {
        SpeechesBySituation[i] = new SharedResourceList<Speech>();
      }
    }
  }
}
