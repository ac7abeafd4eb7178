// Stands in for the XNA content pipeline and the missing story data: the smallest Story the game
// runs with and translation tables that map each text key to its own name.
// Written from CoreLib's own types, the way MonoGame's ReflectiveReader reads them.
using System;
using System.Linq;
using CoreLib;

namespace ContentBuilder
{
	public static class StoryData
	{
		/// <summary>
		/// Story\Story: start events that discover two quests (so that the one not current can be
		/// made current) and enable follower commands (and with them the map page), 85 speech lists
		/// that are empty but for a few lines (see AddSpeeches), one Quest per QUEST_ text key (the
		/// code looks quests up by the hash of these keys; GroupHash is the quest's own key so that
		/// it has a text), no quest with start conditions, no triggers, no event buckets.
		/// </summary>
		public static byte[] WriteStory()
		{
			var story = new Story();
			story.StartEvents = new System.Collections.Generic.List<Event>
			{
				new Event { Type = EventType.DiscoverQuest, SubjectHash = StringUtil.JenkinsHash("QUEST_InvestigateTruck") },
				new Event { Type = EventType.DiscoverQuest, SubjectHash = StringUtil.JenkinsHash("QUEST_TalkToFelipe") },
				new Event { Type = EventType.SetFollowerCommandsEnabled },
			};
			foreach (string key in QuestKeys())
			{
				int hash = StringUtil.JenkinsHash(key);
				story.QuestsByDescriptionHash[hash] = new Quest { Hash = hash, GroupHash = hash };
			}
			AddSpeeches(story);
			var x = new XnbWriter();
			x.WriteObject(story, typeof(Story));
			return x.ToArray();
		}

		/// <summary>
		/// The text keys of the speeches below; the English translation maps them like the others.
		/// </summary>
		private static readonly string[] SpeechKeys = { "SPEECH_Hello", "SPEECH_HelloReply", "SPEECH_Goodbye" };

		/// <summary>
		/// The smallest conversation a player can hold: an opener anyone may say to anyone
		/// outside their community (SPEECH_Hello), which is answered (SPEECH_HelloReply), and two
		/// replies for the player to choose: SPEECH_Goodbye, or the one that ends the story
		/// (GameComplete). Besides, outside the community, a trade line that opens the trade screen
		/// with the listener; and to anyone, member or not, with an injury the speaker can bandage,
		/// a line by which the speaker goes to bandage it (ActorApplyBandageToTarget). Events act
		/// with the speaker as actor and the listener as target.
		/// </summary>
		private static void AddSpeeches(Story story)
		{
			Speech hello = NewSpeech(SpeechSituation.Opener, "SPEECH_Hello");
			Speech helloReply = NewSpeech(SpeechSituation.None, "SPEECH_HelloReply");
			Speech goodbye = NewSpeech(SpeechSituation.None, "SPEECH_Goodbye");
			Speech end = NewSpeech(SpeechSituation.None, "MENU_GameComplete", EventType.GameComplete);
			Speech trade = NewSpeech(SpeechSituation.Trade, "HUD_Buy", EventType.OpenTradeScreen);
			Speech bandage = NewSpeech(SpeechSituation.QuestInfo, "HUD_UseAsBandage", EventType.ActorApplyBandageToTarget);
			bandage.Conditions.Add(new Condition { Type = ConditionType.TargetHasInjuryActorCanBandage });
			hello.Replies = new SharedResourceList<Speech> { helloReply };
			helloReply.Replies = new SharedResourceList<Speech> { goodbye, end };
			foreach (Speech speech in new[] { hello, helloReply, goodbye, end, trade, bandage })
			{
				story.SpeechesByHash[speech.Hash] = speech;
			}
			foreach (Speech speech in new[] { hello, trade, bandage })
			{
				story.SpeechesBySituation[(int)speech.Situation].Add(speech);
			}
		}

		/// <summary>
		/// A speech with its text key's hash, empty condition lists (a reply's conditions are
		/// read without a null check, Cursor.cs) and the events it fires when said, if any.
		/// </summary>
		private static Speech NewSpeech(SpeechSituation situation, string key, params EventType[] events)
		{
			return new Speech
			{
				Hash = StringUtil.JenkinsHash(key),
				Situation = situation,
				Conditions = new System.Collections.Generic.List<Condition>(),
				CancelConditions = new System.Collections.Generic.List<Condition>(),
				Events = events.Length > 0 ? events.Select(t => new Event { Type = t }).ToList() : null,
			};
		}

		private static string[] QuestKeys()
		{
			return Program.DataLines("translation_keys.txt").Where(k => k.StartsWith("QUEST_")).ToArray();
		}

		/// <summary>
		/// Translations\English maps every text key to the key's own name (and hash 0 to an empty
		/// text); the other languages are empty and fall back to English.
		/// </summary>
		public static byte[] WriteTranslation(string assetName)
		{
			var t = new Translation();
			if (assetName.EndsWith("English", StringComparison.OrdinalIgnoreCase))
			{
				t.Keys[0] = "";
				foreach (string key in Program.DataLines("translation_keys.txt").Concat(SpeechKeys))
				{
					t.Keys[StringUtil.JenkinsHash(key)] = key;
				}
			}
			var x = new XnbWriter();
			x.WriteObject(t, typeof(Translation));
			return x.ToArray();
		}
	}
}
