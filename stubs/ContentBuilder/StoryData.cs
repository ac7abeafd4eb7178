// Stands in for the XNA content pipeline and the missing story data: the smallest Story the game
// runs with (content.md §6) and translation tables that map each text key to its own name.
// Written from CoreLib's own types, the way MonoGame's ReflectiveReader reads them.
using System;
using System.Linq;
using CoreLib;

namespace ContentBuilder
{
	public static class StoryData
	{
		/// <summary>
		/// Story\Story: no start events, 85 empty speech lists, one Quest per QUEST_ text key (the
		/// code looks quests up by the hash of these keys; GroupHash is the quest's own key so that
		/// it has a text), no quest with start conditions, no triggers, no event buckets.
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
			var x = new XnbWriter();
			x.WriteObject(story, typeof(Story));
			return x.ToArray();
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
				foreach (string key in Program.DataLines("translation_keys.txt"))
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
