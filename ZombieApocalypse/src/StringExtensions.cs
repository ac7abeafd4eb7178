using CoreLib;

namespace ZombieApocalypse
{
	/// <summary>
	/// Lets a text key be hashed in place: "QUEST_RescueLou".JenkinsHash().
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// The same hash as StringUtil.JenkinsHash, which keys translations, story entries and
		/// unique ids.
		/// </summary>
		public static int JenkinsHash(this string key)
		{
			return StringUtil.JenkinsHash(key);
		}
	}
}
