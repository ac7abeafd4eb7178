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
		/// Story\Story: no start events, 85 speech lists that are empty but for one greeting (see
		/// Speeches), one Quest per QUEST_ text key (the code looks quests up by the hash of these
		/// keys; GroupHash is the quest's own key so that it has a text), no quest with start
		/// conditions, no triggers, no event buckets.
		/// </summary>
		public static byte[] WriteStory()
		{
			var story = new Story();
			story.StartEvents = new System.Collections.Generic.List<Event>();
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
		/// outside their community (SPEECH_Hello), which is answered (SPEECH_HelloReply), and one
		/// reply for the player to choose (SPEECH_Goodbye). No conditions, events or priorities.
		/// </summary>
		private static void AddSpeeches(Story story)
		{
			Speech hello = NewSpeech(SpeechSituation.Opener, "SPEECH_Hello");
			Speech helloReply = NewSpeech(SpeechSituation.None, "SPEECH_HelloReply");
			Speech goodbye = NewSpeech(SpeechSituation.None, "SPEECH_Goodbye");
			hello.Replies = new SharedResourceList<Speech> { helloReply };
			helloReply.Replies = new SharedResourceList<Speech> { goodbye };
			story.SpeechesBySituation[(int)SpeechSituation.Opener].Add(hello);
			foreach (Speech speech in new[] { hello, helloReply, goodbye })
			{
				story.SpeechesByHash[speech.Hash] = speech;
			}
		}

		/// <summary>
		/// A speech with its text key's hash and empty condition lists (a reply's conditions are
		/// read without a null check, Cursor.cs).
		/// </summary>
		private static Speech NewSpeech(SpeechSituation situation, string key)
		{
			return new Speech
			{
				Hash = StringUtil.JenkinsHash(key),
				Situation = situation,
				Conditions = new System.Collections.Generic.List<Condition>(),
				CancelConditions = new System.Collections.Generic.List<Condition>(),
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
