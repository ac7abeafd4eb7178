using System;
using System.Collections.Generic;
using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// A rectangle of tiles tied to a story trigger. Characters are told to the zone as they enter
	/// and leave its tiles. When the story's conditions are evaluated, each character inside for
	/// whom the trigger's conditions hold sets off the trigger's events, once per visit.
	/// </summary>
	public class TriggerZone : MultiTileObject
	{
		/// <summary>
		/// How high above the ground the zone's box reaches.
		/// </summary>
		const float ZoneHeight = 2f;

		public Trigger Trigger;

		int _triggerHash;
		TerrainCoord _zoneMin;
		TerrainCoord _zoneMax;

		List<Character> _charactersInZone = new List<Character>();
		List<Character> _triggeredBy = new List<Character>();

		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.TriggerZone;
		}

		public override void Init()
		{
			base.Init();

			Trigger trigger = null;
			if (StoryManager.Story != null && StoryManager.Story.TriggersByNameHash != null)
				StoryManager.Story.TriggersByNameHash.TryGetValue(_triggerHash, out trigger);
			Trigger = trigger;

			Terrain terrain = Terrain.Instance;
			BoundingBox box = BoundingBox.CreateMerged(terrain.GetTileBoundingBox(_zoneMin.X, _zoneMin.Y), terrain.GetTileBoundingBox(_zoneMax.X, _zoneMax.Y));
			box.Max.Y += ZoneHeight;
			// Pulled in from the far edges, so the box ends on the last tile and not on the next.
			box.Max.X -= 0.01f;
			box.Max.Z -= 0.01f;
			SetBoundingBox(box);
			AddToTerrain();

			StoryManager.Instance.TriggerZones.Add(this);
		}

		public override void Delete()
		{
			StoryManager.Instance.TriggerZones.Remove(this);
			RemoveFromTerrain();
			_charactersInZone.Clear();
			_triggeredBy.Clear();
			base.Delete();
		}

		/// <summary>
		/// Who is inside is not saved: characters register again once the session has loaded.
		/// </summary>
		public override void Reflect(Reflector reflector)
		{
			base.Reflect(reflector);
			reflector.Add(ref _triggerHash);
			reflector.Add(ref _zoneMin);
			reflector.Add(ref _zoneMax);
		}

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(Trigger != null ? Trigger.Name : "TriggerZone");
		}

		public int GetTriggerHash()
		{
			return _triggerHash;
		}

		public bool IsCharacterInZone(Character c)
		{
			return _charactersInZone.Contains(c);
		}

		public void OnCharacterEntered(Character c)
		{
			if (!_charactersInZone.Contains(c))
				_charactersInZone.Add(c);
			StoryManager.Instance.SetConditionsDirty();
		}

		public void OnCharacterLeft(Character c)
		{
			_charactersInZone.Remove(c);
			_triggeredBy.Remove(c);
			StoryManager.Instance.SetConditionsDirty();
		}

		public void Evaluate()
		{
			if (Trigger == null)
				return;

			for (int i = 0; i < _charactersInZone.Count; ++i)
			{
				Character c = _charactersInZone[i];
				if (_triggeredBy.Contains(c))
					continue;
				if (StoryManager.AreAllConditionsSatisfied(Trigger.Conditions, c, null, 0))
				{
					_triggeredBy.Add(c);
					StoryManager.QueueEvents(Trigger.Events, c, null);
				}
			}
		}
	}
}
