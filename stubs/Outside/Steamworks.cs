// Stand-in for the Steamworks.NET client library, which no package registry serves.
// It behaves as a Steam client that is running: Init succeeds, achievements are kept in
// memory for the run, the persona name is the OS user name, callbacks and shutdown do nothing.
using System;
using System.Collections.Generic;
using System.Text;

namespace Steamworks
{
	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public static class SteamAPI
	{
		public static bool Init()
		{
			return true;
		}

		public static void RunCallbacks()
		{
		}

		public static void Shutdown()
		{
		}
	}

	public static class SteamClient
	{
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t hook)
		{
		}
	}

	public static class SteamUserStats
	{
		static readonly HashSet<string> _achieved = new HashSet<string>();

		public static bool GetAchievement(string name, out bool achieved)
		{
			lock (_achieved) {
				achieved = _achieved.Contains(name);
			}
			return true;
		}

		public static bool SetAchievement(string name)
		{
			lock (_achieved) {
				_achieved.Add(name);
			}
			return true;
		}
	}

	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			return Environment.UserName;
		}
	}
}
