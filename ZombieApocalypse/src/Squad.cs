using System;
using System.Collections.Generic;
using CoreLib;

namespace ZombieApocalypse
{
	/// <summary>
	/// A group of a community's members that move and fight together. Each member's SquadId holds
	/// the squad's Id.
	/// </summary>
	public class Squad
	{
		public int Id;
		public List<Character> Members = new List<Character>();

		/// <summary>
		/// The living member that follows nobody else in the squad; the first living member when
		/// every one of them follows someone.
		/// </summary>
		public Character GetLeader()
		{
			Character firstAlive = null;
			foreach (Character c in Members)
			{
				if (!c.Alive)
					continue;
				if (firstAlive == null)
					firstAlive = c;
				if (c.SquadLeader == null || !Members.Contains(c.SquadLeader))
					return c;
			}
			return firstAlive ?? (Members.Count > 0 ? Members[0] : null);
		}

		public void Reflect(Reflector reflector)
		{
			reflector.Add(ref Id);
			reflector.AddGameObjectRefList(ref Members);
		}
	}
}
