using System;

namespace ZombieApocalypse
{
	/// <summary>
	/// The gatherer role: fetches supplies of one type (Character.GathererResourceType) from the
	/// gather target (Character.GathererGatherTarget) as long as there are any and they fit, and
	/// carries them to the depot (Character.GathererGatherDepot, or else a community building with
	/// room) where they are put away. A failed round waits MinTimeBetweenAttempts before the next.
	/// </summary>
	public class GatherGoal : StateMachineGoal
	{
		public static TimeSpan MinTimeBetweenAttempts = TimeSpan.FromSeconds(10);

		/// <summary>
		/// A year back, so the first attempt is not held up.
		/// </summary>
		TimeSpan _lastAttemptedTime = TimeSpan.FromDays(-365);
		bool _depositing;

		public GatherGoal()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.GatherGoal;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref _lastAttemptedTime);
			reflector.Add(ref _depositing);
		}

		#region Queries
		/// <summary>
		/// Weight of the gathered supplies the character carries.
		/// </summary>
		public static float GetGatheredItemWeight(Character c)
		{
			Equipment item = c.Inventory.FindItemOfType(c.GathererResourceType);
			return item != null ? item.GetWeight() * c.Inventory.CountItemsOfType(c.GathererResourceType) : 0.0f;
		}

		/// <summary>
		/// Where the gathered supplies go: the chosen depot if it has room for weight, otherwise the
		/// nearest building of the character's community that has.
		/// </summary>
		public static Building GetBuildingToStoreSuppliesIn(Character c, float weight)
		{
			TerrainCoord depotTile = c.GathererGatherDepot;
			if (depotTile != TerrainCoord.Invalid)
			{
				Building depot = Terrain.Instance.GetProp(depotTile.X, depotTile.Y) as Building;
				if (depot != null && depot.HasInventorySpaceFor(weight))
					return depot;
			}

			Building best = null;
			float bestDistSq = float.MaxValue;
			foreach (Prop prop in Session.Instance.BuildingManager.Buildings)
			{
				Building building = prop as Building;
				if (building == null || c.Community == null || building.Community != c.Community || building.GetUnderConstructionInfo() != null)
					continue;
				if (!building.HasInventorySpaceFor(weight))
					continue;
				float distSq = (building.PosXZ - c.PosXZ).LengthSquared();
				if (distSq < bestDistSq)
				{
					best = building;
					bestDistSq = distSq;
				}
			}
			return best;
		}

		public Prop GetBuildingToGatherSuppliesFrom(Character c)
		{
			TerrainCoord tile = c.GathererGatherTarget;
			if (tile == TerrainCoord.Invalid)
				return null;
			return Terrain.Instance.GetProp(tile.X, tile.Y);
		}

		public bool HasGatheredItems(Character c)
		{
			return c.GathererResourceType != GameObjectType.Invalid && c.Inventory.CountItemsOfType(c.GathererResourceType) > 0;
		}

		public void ResetLastAttemptedTime()
		{
			_lastAttemptedTime = TimeSpan.FromDays(-365);
		}
		#endregion

		public override bool IsPossible(Character character, Goal parent)
		{
			if (character.Role != Role.Gatherer || character.Community == null)
				return false;
			if (!character.CanBreakOutOfDirectControlForMinorAI())
				return false;
			if (!this.Active && Session.Instance.Time - _lastAttemptedTime < MinTimeBetweenAttempts)
				return false;
			if (GetBuildingToGatherSuppliesFrom(character) == null && !HasGatheredItems(character))
				return false;
			return base.IsPossible(character, parent);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			_depositing = false;
			Goal next = CalcNextStep(character, parent);
			if (next != null)
				SetSubGoal(character, parent, next);
			else
				GiveUp();
		}

		void GiveUp()
		{
			_lastAttemptedTime = Session.Instance.Time;
			this.Finished = true;
		}

		/// <summary>
		/// Without a chosen type, the first thing found at the gather target is gathered.
		/// </summary>
		void PickResourceType(Character character, Prop source)
		{
			if (character.GathererResourceType != GameObjectType.Invalid || source == null)
				return;
			EquipmentContainer inventory = source.GetInventory();
			if (inventory.Count > 0)
				character.GathererResourceType = inventory.GetItem(0).GetGameObjectType();
		}

		Goal CalcNextStep(Character character, Goal parent)
		{
			Prop source = GetBuildingToGatherSuppliesFrom(character);
			PickResourceType(character, source);
			GameObjectType type = character.GathererResourceType;
			if (type == GameObjectType.Invalid)
				return null;

			Equipment available = source != null ? source.GetInventory().FindItemOfType(type) : null;
			bool fits = available != null && character.HasInventorySpaceFor(available.GetWeight());

			if (HasGatheredItems(character) && !fits)
			{
				// Full (or nothing more to fetch): take it home.
				Building depot = GetBuildingToStoreSuppliesIn(character, GetGatheredItemWeight(character));
				if (depot == null)
					return null;
				_depositing = true;
				SetTarget(character, parent, character.GetOrCreateTarget(depot));
				return new MoveAdjacentToTarget(MovementType.Walk);
			}

			if (fits)
			{
				int amount = available.GetWeight() > 0.0f ? (int)(character.GetAvailableInventorySpace() / available.GetWeight()) : available.Amount;
				return new MoveToAndTake(character, source, available, Math.Max(1, amount), false, MovementType.Walk);
			}
			return null;
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			if (_depositing)
			{
				MoveAdjacentToTarget move = this.SubGoal as MoveAdjacentToTarget;
				if (move != null)
				{
					if (!move.Success)
					{
						GiveUp();
						return null;
					}
					return new TurnToTarget(0.1f);
				}
				if (this.SubGoal is TurnToTarget)
					return new AnimationGoal(Animation.Scavenge, Animation.None);

				// Put away: go for more.
				_depositing = false;
				SetTarget(character, parent, null);
			}
			else
			{
				MoveToAndTake take = this.SubGoal as MoveToAndTake;
				if (take != null && take.AmountRetrieved == 0 && !HasGatheredItems(character))
				{
					GiveUp();
					return null;
				}
			}

			Goal next = CalcNextStep(character, parent);
			if (next == null)
				GiveUp();
			return next;
		}

		/// <summary>
		/// The Take event of the put-away animation moves all gathered supplies into the depot.
		/// </summary>
		public override bool OnAnimationEvent(Character character, Goal parent, AnimationEvent animEvent)
		{
			if (_depositing && animEvent.EventType == AnimationEventType.Take)
			{
				Prop depot = this.Target != null ? this.Target.Object as Prop : null;
				if (depot != null)
				{
					Equipment item;
					while ((item = character.Inventory.FindItemOfType(character.GathererResourceType)) != null)
					{
						if (character.EquipedItem == item)
							character.EquipedItem = null;
						Equipment taken = character.Inventory.Take(character, item, item.Amount);
						if (taken == null)
							break;
						depot.GetInventory().Add(depot, taken, character);
					}
				}
				return true;
			}
			return base.OnAnimationEvent(character, parent, animEvent);
		}
	}
}
