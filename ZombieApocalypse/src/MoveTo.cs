using System;
using System.Collections.Generic;

namespace ZombieApocalypse
{
	/// <summary>
	/// Walks the character onto DestTile: asks the path finder for a route (StartAStarRequest),
	/// follows it, and when the route ends checks HasReachedDestination. Success tells the parent
	/// whether the destination was reached. Subclasses change the request and the arrival test.
	/// </summary>
	public class MoveTo : Goal
	{
		/// <summary>
		/// A route that ends short of the destination (something moved into the way) is searched
		/// again this many times before the goal gives up.
		/// </summary>
		static int MaxRetries = 2;
		/// <summary>
		/// How long a walk may go without reaching its next route tile before it looks for a way
		/// again: something (a new crop or fence, a character) came to stand in the route.
		/// </summary>
		static readonly TimeSpan StuckTimeout = TimeSpan.FromSeconds(5);

		enum State
		{
			Start,
			WaitingForRoute,
			Moving,
		}

		public TerrainCoord DestTile = TerrainCoord.Invalid;
		public AStarPriority AStarPriority = AStarPriority.Medium;
		protected bool _dontOpenOurGates;
		protected MovementType _movementType = MovementType.Walk;
		public bool Success;
		State _state = State.Start;
		int _retries;
		int _routeLeft;
		TimeSpan _progressTime;

		public MoveTo()
		{
		}

		public MoveTo(MovementType movementType, TerrainCoord destTile)
		{
			_movementType = movementType;
			this.DestTile = destTile;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.MoveTo;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref this.DestTile);
			reflector.Add(ref this.AStarPriority);
			reflector.Add(ref _dontOpenOurGates);
			reflector.Add(ref _movementType);
			reflector.Add(ref this.Success);
			reflector.Add(ref _state);
			reflector.Add(ref _retries);
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			this.Success = false;
			_state = State.Start;
			_retries = 0;
		}

		public override void OnDeactivate(Character character, Goal parent)
		{
			character.AStarRequester.Cancel();
			if (_state == State.Moving)
				character.HaltMovement();
			base.OnDeactivate(character, parent);
		}

		public override MovementType GetMovementType()
		{
			return _movementType;
		}

		/// <summary>
		/// Changes the pace, also of a walk already under way.
		/// </summary>
		public void SetMovementType(Character character, MovementType movementType)
		{
			_movementType = movementType;
			if (_state == State.Moving)
				character.SetMovementType(movementType);
		}

		/// <summary>
		/// True while the character follows its route (as opposed to waiting for one).
		/// </summary>
		protected bool IsMoving()
		{
			return _state == State.Moving;
		}

		/// <summary>
		/// Throws away the current route and searches again from where the character stands, for
		/// example when the destination moved.
		/// </summary>
		protected void Restart(Character character)
		{
			character.AStarRequester.Cancel();
			_state = State.Start;
		}

		/// <summary>
		/// Searches again, unless it has done so MaxRetries times: then the goal gives up.
		/// </summary>
		void Retry(Character character)
		{
			if (_retries < MaxRetries)
			{
				_retries++;
				Restart(character);
			}
			else
			{
				this.Finished = true;
			}
		}

		public override void Update(Character character, Goal parent)
		{
			base.Update(character, parent);

			switch (_state)
			{
				case State.Start:
					if (HasReachedDestination(character, parent) == MoveToResult.Success)
					{
						this.Success = true;
						this.Finished = true;
						return;
					}
					// A character inside a building steps out of it first.
					if (character.InsideBuilding != null)
						character.InsideBuilding.OnCharacterLeave(character, false, false);
					StartAStarRequest(character, parent);
					_state = State.WaitingForRoute;
					break;

				case State.WaitingForRoute:
					switch (character.AStarRequester.Result)
					{
						case AStarResult.Success:
							// As an AnimationGoal does, the walk takes the character out of the
							// player's direct control (whose idle pose would hold it in place);
							// the next movement key takes it back.
							character.DirectControlled = false;
							character.MoveTo(_movementType, new List<TerrainCoord>(character.AStarRequester.Route));
							_state = State.Moving;
							_routeLeft = -1;
							break;
						case AStarResult.Fail:
							// No way there.
							this.Finished = true;
							break;
						case AStarResult.None:
							// The request was dropped (for example by loading a save): ask again.
							_state = State.Start;
							break;
					}
					break;

				case State.Moving:
					if (character.IsFinishedRoute())
					{
						if (HasReachedDestination(character, parent) == MoveToResult.Success)
						{
							this.Success = true;
							this.Finished = true;
						}
						else
						{
							Retry(character);
						}
					}
					else if (character.GetRouteCount() != _routeLeft)
					{
						_routeLeft = character.GetRouteCount();
						_progressTime = Session.Instance.Time;
					}
					else if (Session.Instance.Time - _progressTime > StuckTimeout)
					{
						Retry(character);
					}
					break;
			}
		}

		/// <summary>
		/// A closed gate in the way: open it if the character may, otherwise look for another way.
		/// </summary>
		public override void OnEncounterGate(Character character, Goal parent, Gate gate)
		{
			if (_dontOpenOurGates || !gate.Open(character))
				Restart(character);
		}

		public virtual void StartAStarRequest(Character character, Goal parent)
		{
			character.AStarRequester.StartRequest(character.Tile, this.DestTile, character, null, this.AStarPriority, _dontOpenOurGates);
		}

		public virtual MoveToResult HasReachedDestination(Character character, Goal parent)
		{
			return character.Tile == this.DestTile ? MoveToResult.Success : MoveToResult.Fail;
		}
	}
}
