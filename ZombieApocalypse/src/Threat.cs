using System;
using System.Collections.Generic;
using CoreLib;

namespace ZombieApocalypse
{
	/// <summary>
	/// Enemies a community has met: the characters seen, the community they belong to and when they
	/// were last met. Kept by Community.OnEncounteredThreat and dropped a day after the last meeting.
	/// </summary>
	public class Threat
	{
		public List<Character> ThreatMembers = new List<Character>();
		public Community ThreatCommunity;
		public TimeSpan LastEncounteredTime;
	}
}
