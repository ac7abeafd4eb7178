using System;
using System.Collections.Generic;
using CoreLib;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// Noises the AI can react to, such as blows and explosions. Sounds are collected as they are
	/// made and handed out once a frame, in Update, to every living character within a sound's
	/// radius that is awake, other than the one who made it.
	/// </summary>
	public class AISoundManager
	{
		List<AISound> _sounds = new List<AISound>();
		List<AISound> _delivering = new List<AISound>();

		public void AddSound(AISound sound)
		{
			lock (_sounds)
				_sounds.Add(sound);
		}

		public void Update()
		{
			lock (_sounds)
			{
				_delivering.Clear();
				_delivering.AddRange(_sounds);
				_sounds.Clear();
			}
			if (_delivering.Count == 0)
				return;

			List<Character> characters = Session.Instance.CharacterManager.Characters;
			foreach (AISound sound in _delivering)
			{
				float radiusSq = sound.Radius * sound.Radius;
				for (int i = 0; i < characters.Count; ++i)
				{
					Character listener = characters[i];
					if (listener == sound.Source || !listener.Alive || listener.IsSleeping() || !listener.InTerrain)
						continue;
					if (Vector3.DistanceSquared(listener.Position, sound.Pos) <= radiusSq)
						listener.OnHearSound(sound.Type, sound.Source, sound.Target);
				}
			}
			_delivering.Clear();
		}
	}
}
