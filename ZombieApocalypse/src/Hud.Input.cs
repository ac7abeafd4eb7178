using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// The in-game input the HUD handles: notifications and the info screen first, then the keys
	/// that open info pages, switch control and toggle command mode, then the target under the
	/// cursor (or in front of the controlled character) and the cursor's chosen actions, which
	/// are carried out here when MainAction, AlternateAction or a held AlternateAction is pressed.
	/// </summary>
	public partial class Hud
	{
		/// <summary>
		/// Seconds AlternateAction must be held for its hold action.
		/// </summary>
		const float HoldAlternateActionTime = 0.75f;
		/// <summary>
		/// How far ahead of a directly controlled character a target is looked for, in tiles.
		/// </summary>
		const float DirectControlTargetRange = 20f;
		/// <summary>
		/// How near a directly controlled character must be to a structure to act on it, in tiles.
		/// </summary>
		const float DirectControlInteractRange = 2.5f;

		float _alternateActionHeldTime;
		bool _holdAlternateActionDone;

		/// <summary>
		/// Returns true when the input was used and nothing else should see it.
		/// </summary>
		public bool HandleInput(Input input)
		{
			Session session = Session.Instance;

			if (this.NotificationManager.HandleInput(input)) {
				return true;
			}

			if (this.InfoScreen.Active) {
				// The page keys close the screen again.
				if (this.InfoScreen.DialogStack.Count == 0 && (input.IsJustPressed(InputFunction.Inventory) || input.IsJustPressed(InputFunction.Community) || input.IsJustPressed(InputFunction.Quests) || input.IsJustPressed(InputFunction.Map))) {
					SoundManager.PlayMenuSound(SoundManager.HudOffSound);
					this.InfoScreen.WantClose = true;
					return true;
				}
				return this.InfoScreen.HandleInput(input);
			}

			if (this.HandleInfoPageKeys(input)) {
				return true;
			}

			if (input.IsJustPressed(InputFunction.CommandMode)) {
				this.SetCommandMode(!session.GameCamera.FlyCam);
				return true;
			}

			if (this.HandleSwitchControl(input)) {
				return true;
			}

			if (this.Minimap != null) {
				this.Minimap.HandleInput(input);
			}

			this.UpdateTargets(input);
			this.Cursor.HandleInput(input);
			return this.HandleCursorActions(input);
		}

		/// <summary>
		/// Command mode (the fly-cam) on or off. In command mode the controlled character is no
		/// longer steered by the keys, so its goals (orders, building) move it again.
		/// </summary>
		public void SetCommandMode(bool on)
		{
			Session session = Session.Instance;
			session.GameCamera.SetFlyCamMode(on, false);
			Character controlled = session.ControlledCharacter;
			if (controlled != null) {
				if (on) {
					controlled.OnStopDirectControl();
				} else {
					controlled.OnStartDirectControl();
				}
			}
		}

		/// <summary>
		/// Inventory, Community, Quests and Map open the info screen on the controlled character
		/// at that page.
		/// </summary>
		bool HandleInfoPageKeys(Input input)
		{
			Type pageType = null;
			if (input.IsJustPressed(InputFunction.Inventory)) {
				pageType = CharacterPage.Type;
			} else if (input.IsJustPressed(InputFunction.Community)) {
				pageType = typeof(CommunityPage);
			} else if (input.IsJustPressed(InputFunction.Quests)) {
				pageType = typeof(QuestPage);
			} else if (input.IsJustPressed(InputFunction.Map) || input.IsJustPressed(InputFunction.CommandMode_Map)) {
				pageType = typeof(MapPage);
			}
			if (pageType == null) {
				return false;
			}
			Character controlled = Session.Instance.ControlledCharacter;
			if (controlled == null) {
				return true;
			}
			this.OpenInfoScreen(controlled, pageType);
			return true;
		}

		/// <summary>
		/// Opens the info screen on obj at the given page; a character in a building has the
		/// building's file beneath its own.
		/// </summary>
		public void OpenInfoScreen(BasicModelObject obj, Type pageType)
		{
			this.InfoScreen.OnActivate();
			this.InfoScreen.ClearDialogStack();
			this.InfoScreen.ClearStack();
			Character character = obj as Character;
			if (character != null && character.InsideBuilding != null) {
				this.InfoScreen.Push(InfoFile.Create(character.InsideBuilding, null));
			}
			this.InfoScreen.Push(InfoFile.Create(obj, pageType));
		}

		/// <summary>
		/// ControlPrevious/Next step through the player community, ControlFollowers* through the
		/// controlled character's squad, and ControlPipCharacter takes the character in the Pip.
		/// </summary>
		bool HandleSwitchControl(Input input)
		{
			Session session = Session.Instance;
			Character controlled = session.ControlledCharacter;
			Community player = session.CommunityManager.PlayerCommunity;
			Character next = null;
			// Read once: a key that is just pressed is captured, and then reads as not pressed.
			bool controlNext = input.IsJustPressed(InputFunction.ControlNext);
			bool followersNext = input.IsJustPressed(InputFunction.ControlFollowersNext);

			if (controlNext || input.IsJustPressed(InputFunction.ControlPrevious)) {
				if (player == null) {
					return true;
				}
				next = player.GetNextLivingMember(controlled, controlNext);
			} else if (followersNext || input.IsJustPressed(InputFunction.ControlFollowersPrevious)) {
				next = this.GetNextSquadMember(controlled, followersNext);
			} else if (input.IsJustPressed(InputFunction.ControlPipCharacter)) {
				next = this.Pip.FocusObject as Character;
			} else {
				return false;
			}

			this.TakeControl(next);
			return true;
		}

		/// <summary>
		/// The squad is its leader and the leader's followers, in that order.
		/// </summary>
		Character GetNextSquadMember(Character controlled, bool forwards)
		{
			if (controlled == null) {
				return null;
			}
			Character leader = controlled.SquadLeader ?? controlled;
			List<Character> squad = new List<Character>();
			squad.Add(leader);
			if (leader.Followers != null) {
				foreach (Character follower in leader.Followers) {
					if (follower.IsControllableByPlayer()) {
						squad.Add(follower);
					}
				}
			}
			if (squad.Count < 2) {
				return null;
			}
			int index = squad.IndexOf(controlled);
			index = (index + (forwards ? 1 : squad.Count - 1)) % squad.Count;
			return squad[index];
		}

		/// <summary>
		/// The player controls c from now on; the camera and the HUD follow it.
		/// </summary>
		public void TakeControl(Character c)
		{
			Session session = Session.Instance;
			if (c == null || c == session.ControlledCharacter || !c.IsControllableByPlayer()) {
				SoundManager.PlayMenuSound(SoundManager.DenySelectSound);
				return;
			}
			SoundManager.PlayMenuSound(SoundManager.SelectSound);
			if (session.ControlledCharacter != null) {
				session.ControlledCharacter.OnStopDirectControl();
			}
			session.ControlledCharacter = c;
			this.TargetObject = null;
			this.LockedTargetObject = null;
			this.ShowFocusedCharacterHud();
			StoryManager.Instance.SetConditionsDirty();
		}

		/// <summary>
		/// Aiming locks on to a target; in command mode the target is what the cursor is over, in
		/// direct control the best object in front of the controlled character.
		/// </summary>
		void UpdateTargets(Input input)
		{
			Session session = Session.Instance;
			Character controlled = session.ControlledCharacter;
			Vector2 cursorPos = input.CursorPos - new Vector2(Session.MainViewport.X, Session.MainViewport.Y);
			this.CursorRayCastResult = session.RayCastFromPointOnScreen(cursorPos.X, cursorPos.Y, (int)(RayCastFlags.CharacterBoundingBoxes | RayCastFlags.BuildingBoundingBoxes | RayCastFlags.FenceBoundingBoxes) | (int)RaycastFlags.IgoreAllScenery);

			if (session.GameCamera.FlyCam || controlled == null) {
				this.WantLockOnTarget = false;
				this.WantBlock = false;
				this.LockedTargetObject = null;
				// A ground hit is the terrain, which is no tile object: no target.
				this.TargetObject = this.CursorRayCastResult.HitObject as TileObject;
				return;
			}

			this.WantLockOnTarget = input.IsPressed(InputFunction.Aim);
			bool melee = !(controlled.EquipedItem is Gun);
			this.WantBlock = this.WantLockOnTarget && melee && input.IsPressed(InputFunction.AlternateAction);

			if (this.WantLockOnTarget && this.LockedTargetObject != null && this.LockedTargetObject.IsTargetable()) {
				this.TargetObject = this.LockedTargetObject;
			} else {
				this.TargetObject = this.FindTargetInFront(controlled);
				this.LockedTargetObject = this.WantLockOnTarget ? this.TargetObject : null;
			}

			// Aiming for a body part needs the skill for it.
			if (this.WantLockOnTarget) {
				if (input.IsJustPressed(InputFunction.TargetHead)) {
					this.TargetBodyLocationToAimFor = (this.TargetBodyLocationToAimFor == TargettableBodyLocation.Head) ? TargettableBodyLocation.Torso : TargettableBodyLocation.Head;
				} else if (input.IsJustPressed(InputFunction.TargetLegs)) {
					this.TargetBodyLocationToAimFor = (this.TargetBodyLocationToAimFor == TargettableBodyLocation.Legs) ? TargettableBodyLocation.Torso : TargettableBodyLocation.Legs;
				}
				if (controlled.GetSkillLevelWithEffects(SkillType.Firearms) < GetSkillRequiredToTargetBodyLocation(this.TargetBodyLocationToAimFor)) {
					this.TargetBodyLocationToAimFor = TargettableBodyLocation.Torso;
				}
			} else {
				this.TargetBodyLocationToAimFor = TargettableBodyLocation.Torso;
			}

			// The Pip shows who the controlled character is dealing with.
			Character pipCharacter = this.TargetObject as Character;
			if (pipCharacter == null || !pipCharacter.Alive) {
				pipCharacter = StoryManager.Instance.GetMostInterestingSpeaker();
			}
			this.Pip.FocusObject = pipCharacter;
		}

		/// <summary>
		/// Tiles from the tile to the nearest tile of the object's footprint (0 on it).
		/// </summary>
		static float GetTileDistance(TerrainCoord tile, TileObject obj)
		{
			TerrainCoord min = obj.GetMinTile();
			TerrainCoord max = obj.GetMaxTile();
			int dx = Math.Max(0, Math.Max(min.X - tile.X, tile.X - max.X));
			int dy = Math.Max(0, Math.Max(min.Y - tile.Y, tile.Y - max.Y));
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// The targetable object nearest to straight ahead of c, within range; being close and in
		/// line both count.
		/// </summary>
		TileObject FindTargetInFront(Character c)
		{
			int range = (int)Math.Ceiling(DirectControlTargetRange);
			TerrainCoord tile = c.Tile;
			Terrain.Instance.GetObjectsInRect(tile - new TerrainCoord(range, range), tile + new TerrainCoord(range, range), _potentialTargets);
			Vector2 forward = MathUtil.ToXZ(c.Forward);
			TileObject best = null;
			float bestScore = float.MinValue;
			foreach (TileObject candidate in _potentialTargets) {
				if (candidate == c) {
					continue;
				}
				Vector2 delta = candidate.PosXZ - c.PosXZ;
				float dist = delta.Length();
				if (!candidate.IsTargetable()) {
					// Structures (buildings, gates, crates, fences) are not aimed at, but the one
					// the character stands at is what the actions work on: repair, take over,
					// demolish, open, search. Its nearest tile is what counts.
					if (this.WantLockOnTarget || !(candidate is Prop || candidate is BaseFence) || GetTileDistance(tile, candidate) > DirectControlInteractRange) {
						continue;
					}
					dist = Math.Max(GetTileDistance(tile, candidate), 0.5f);
				}
				if (dist > DirectControlTargetRange || dist < 0.001f) {
					continue;
				}
				float dot = Vector2.Dot(delta / dist, forward);
				// Only what is within 60 degrees either side of straight ahead.
				if (dot < 0.5f) {
					continue;
				}
				float score = dot * 2f - dist / DirectControlTargetRange;
				if (c.IsEnemy(candidate)) {
					score += 0.5f;
				}
				if (score > bestScore) {
					bestScore = score;
					best = candidate;
				}
			}
			_potentialTargets.Clear();
			return best;
		}

		/// <summary>
		/// MainAction (or a click in command mode) carries out the cursor's main action,
		/// AlternateAction its alternate one, and AlternateAction held its hold action.
		/// </summary>
		bool HandleCursorActions(Input input)
		{
			Session session = Session.Instance;
			bool flyCam = session.GameCamera.FlyCam;
			InputFunction main = flyCam ? InputFunction.CommandMode_MainAction : InputFunction.MainAction;
			InputFunction alternate = flyCam ? InputFunction.CommandMode_AlternateAction : InputFunction.AlternateAction;

			CursorAction mainAction = this.Cursor.GetMainAction();
			if (mainAction == CursorAction.Kick) {
				main = InputFunction.Kick;
			}
			CursorAction alternateAction = this.Cursor.GetAlternateAction();
			if (alternateAction == CursorAction.Reload) {
				alternate = InputFunction.Reload;
			}

			if (mainAction != CursorAction.None && input.IsJustPressed(main, false)) {
				if (this.Cursor.IsMainActionDisabled()) {
					SoundManager.PlayMenuSound(SoundManager.DenySelectSound);
				} else {
					input.Capture(main, Input.Captured.UntilReleased);
					this.ExecuteCursorAction(mainAction);
				}
				return true;
			}

			CursorAction holdAction = this.Cursor.GetHoldAlternateAction();
			if (input.IsPressed(alternate, false) && holdAction != CursorAction.None) {
				this._alternateActionHeldTime += GameImpl.FrameTime;
				if (!this._holdAlternateActionDone && this._alternateActionHeldTime >= HoldAlternateActionTime) {
					this._holdAlternateActionDone = true;
					if (this.Cursor.IsHoldAlternateActionDisabled()) {
						SoundManager.PlayMenuSound(SoundManager.DenySelectSound);
						this.ShowWhyHoldActionIsDisabled(holdAction);
					} else {
						this.ExecuteCursorAction(holdAction);
					}
				}
				return true;
			}
			bool released = this._alternateActionHeldTime > 0f && !input.IsPressed(alternate, false);
			bool heldLongEnough = this._holdAlternateActionDone;
			if (released || (holdAction == CursorAction.None && input.IsJustPressed(alternate, false))) {
				this._alternateActionHeldTime = 0f;
				this._holdAlternateActionDone = false;
				if (!heldLongEnough && alternateAction != CursorAction.None) {
					if (this.Cursor.IsAlternateActionDisabled()) {
						SoundManager.PlayMenuSound(SoundManager.DenySelectSound);
					} else {
						this.ExecuteCursorAction(alternateAction);
					}
					return true;
				}
			}
			// Where the cursor offers something else, Reload reloads directly.
			Character controlled = session.ControlledCharacter;
			if (!flyCam && alternateAction != CursorAction.Reload && controlled != null && this.Cursor.CanReload(controlled) && input.IsJustPressed(InputFunction.Reload)) {
				controlled.DirectControlledReload();
				return true;
			}
			return false;
		}

		/// <summary>
		/// A structure that still holds items or people can't be demolished: the hint says which.
		/// </summary>
		void ShowWhyHoldActionIsDisabled(CursorAction holdAction)
		{
			Character controlled = Session.Instance.ControlledCharacter;
			if (holdAction != CursorAction.Demolish || controlled == null) {
				return;
			}
			Building building = this.TargetObject as Building;
			Prop prop = this.TargetObject as Prop;
			if (building != null && building.GetInhabitantCount() > 0) {
				this.HintManager.OnCantDemolishOccupied(controlled);
			} else if (prop != null && prop.Inventory.Count > 0) {
				this.HintManager.OnCantDemolishEquipment(controlled);
			}
		}

		static Character FindInhabitantToTalkTo(Building building, Character speaker)
		{
			foreach (Character inhabitant in building.Inhabitants) {
				if (inhabitant != null && !speaker.IsEnemy(inhabitant)) {
					return inhabitant;
				}
			}
			return null;
		}

		/// <summary>
		/// The building's inhabitants who can follow the leader start or stop following.
		/// </summary>
		static void SetInhabitantsFollowing(Building building, Character leader, bool follow)
		{
			foreach (Character inhabitant in building.Inhabitants) {
				if (inhabitant != null && inhabitant != leader && (inhabitant.IsControllableByPlayer() || inhabitant.CanFollowPlayer)) {
					inhabitant.Follow(follow ? leader : null);
				}
			}
		}

		/// <summary>
		/// Carries out a cursor action on the current target, through the controlled character.
		/// </summary>
		public void ExecuteCursorAction(CursorAction action)
		{
			Session session = Session.Instance;
			Character controlled = session.ControlledCharacter;
			TileObject target = this.TargetObject;
			Character targetCharacter = target as Character;
			Building targetBuilding = target as Building;
			Prop targetProp = target as Prop;
			if (controlled == null && action != CursorAction.Control) {
				return;
			}

			switch (action) {
				case CursorAction.Control:
					this.TakeControl(targetCharacter);
					break;

				case CursorAction.GoTo:
					controlled.SetLeaderCommand(new MoveTo(MovementType.Run, this.CursorRayCastResult.Tile), null, true);
					break;

				case CursorAction.Attack:
					if (targetCharacter != null) {
						controlled.SetLeaderCommand(new Attack(controlled, targetCharacter, true), targetCharacter, true);
					}
					break;

				case CursorAction.Kick:
					controlled.DirectControlledKick();
					break;

				case CursorAction.Reload:
					controlled.DirectControlledReload();
					break;

				case CursorAction.Escape:
					controlled.TryEscapeZombieBite();
					break;

				case CursorAction.TalkTo:
				case CursorAction.TalkToInhabitant:
					if (this.Cursor.IsSelectedSpeechOptionEnabled() || action == CursorAction.TalkToInhabitant) {
						Character listener = targetCharacter ?? (targetBuilding != null ? FindInhabitantToTalkTo(targetBuilding, controlled) : null);
						controlled.PushQueuedSpeech(this.Cursor.GetSelectedSpeechOption().Speech, listener);
						SoundManager.PlayMenuSound(SoundManager.SelectSound);
					}
					break;

				case CursorAction.SkipConversation:
					controlled.SkipSpeech(false);
					if (targetCharacter != null) {
						targetCharacter.SkipSpeech(false);
					}
					break;

				case CursorAction.FollowMe:
					if (targetCharacter != null) {
						targetCharacter.Follow(controlled);
					} else if (targetBuilding != null) {
						SetInhabitantsFollowing(targetBuilding, controlled, true);
					}
					this.ShowFocusedCharacterHud();
					break;

				case CursorAction.StopFollowingMe:
					if (targetCharacter != null) {
						targetCharacter.Follow(null);
					} else if (targetBuilding != null) {
						SetInhabitantsFollowing(targetBuilding, controlled, false);
					}
					this.ShowFocusedCharacterHud();
					break;

				case CursorAction.EnterBuilding:
					if (targetBuilding != null) {
						controlled.SetLeaderCommand(new MoveToAndEnterBuilding(controlled, targetBuilding), targetBuilding, true);
					}
					break;

				case CursorAction.ExitBuilding:
					if (controlled.InsideBuilding != null) {
						controlled.InsideBuilding.OnCharacterLeave(controlled, false, false);
					}
					break;

				case CursorAction.Guard:
					controlled.SetRole(Role.Guard);
					controlled.GuardTowerLocation = target.Tile;
					break;

				case CursorAction.Gather:
					// The gather page chooses what to gather and sets the role.
					if (targetProp != null) {
						this.InfoScreen.OnActivate();
						this.InfoScreen.ClearDialogStack();
						this.InfoScreen.ClearStack();
						this.InfoScreen.Push(InfoFile.CreateGather(targetProp, controlled));
					}
					break;

				case CursorAction.SetGatherTarget:
					controlled.GathererGatherDepot = target.Tile;
					break;

				case CursorAction.Farm:
					controlled.SetRole(Role.Farmer);
					controlled.HangOutLocation = target.Tile;
					break;

				case CursorAction.CancelGuarding:
				case CursorAction.CancelGathering:
				case CursorAction.CancelFarming:
					controlled.SetRole(Role.None);
					controlled.HangOutLocation = controlled.Tile;
					break;

				case CursorAction.Repair:
				case CursorAction.TakeOver:
					controlled.HangOutLocation = target.Tile;
					controlled.SetRole(action == CursorAction.Repair ? Role.Repairing : Role.Capturing);
					break;

				case CursorAction.Build: {
					// Placement starts on the last chosen buildable, or the next one the builder
					// can build, and runs in command mode, where the cursor carries the ghost.
					int index = this.Cursor.GetBuildableIndex();
					if (!controlled.CanBuild(Buildable.Buildables[index])) {
						bool found;
						index = this.Cursor.GetNextValidBuildableIndex(0, 1, out found);
					}
					this.Cursor.SetBuildableIndex(index);
					this.SetCommandMode(true);
					break;
				}

				case CursorAction.BuildHere: {
					TileObject placed = this.Cursor.PlaceGhostBuilding();
					controlled.SetRole(Role.Builder);
					controlled.SetLeaderCommand(null, placed, true);
					break;
				}

				case CursorAction.ResumeBuilding:
					controlled.SetRole(Role.Builder);
					controlled.SetLeaderCommand(null, target, true);
					break;

				case CursorAction.StopBuilding:
					controlled.SetRole(Role.None);
					break;

				case CursorAction.Demolish: {
					// A building sinks away in a cloud of dust; a fence is taken down at once and
					// its neighbours close up their ends.
					BaseFence fence = target as BaseFence;
					if (targetProp != null) {
						targetProp.OnDestroyed(false, targetProp.GetBoundingBoxCentre(), Vector3.Zero);
					} else if (fence != null) {
						DemolitionSmokeEffect.Spawn(fence.GetBoundingBoxCentre());
						fence.Delete();
						fence.RecalcNeighbours();
					}
					break;
				}

				case CursorAction.Abandon:
					// An owned structure that can't be dismantled is given up: it belongs to no
					// community any more, and may be taken over again.
					if (targetProp != null) {
						targetProp.SetCommunity(null);
					} else if (target is BaseFence) {
						((BaseFence)target).SetCommunity(null);
					}
					StoryManager.Instance.SetConditionsDirty();
					break;

				case CursorAction.Open:
				case CursorAction.Close:
				case CursorAction.Lock:
				case CursorAction.Unlock: {
					Gate gate = target as Gate;
					if (gate != null) {
						if (action == CursorAction.Open) {
							gate.Open(controlled);
						} else if (action == CursorAction.Close) {
							gate.Close(controlled);
						} else if (action == CursorAction.Lock) {
							gate.Lock(controlled);
						} else {
							gate.Unlock(controlled);
						}
					}
					break;
				}

				case CursorAction.BrainScan:
					if (targetCharacter != null) {
						this.InfoScreen.OnActivate();
						this.InfoScreen.ClearDialogStack();
						this.InfoScreen.ClearStack();
						this.InfoScreen.Push(InfoFile.CreateBrainScan(targetCharacter));
					}
					break;

				case CursorAction.Take:
				case CursorAction.TakeEmpty:
					if (target is BasicModelObject) {
						this.InfoScreen.OnActivate();
						this.InfoScreen.ClearDialogStack();
						this.InfoScreen.ClearStack();
						this.InfoScreen.Push(InfoFile.CreateTake((BasicModelObject)target, controlled));
					}
					break;

				case CursorAction.Plant:
					controlled.SetLeaderCommand(new PlantCropsAnim(controlled.Tile), null, true);
					break;

				case CursorAction.WaterCrops: {
					WateringCan wateringCan = controlled.EquipedItem as WateringCan;
					if (wateringCan != null && target != null) {
						controlled.SetLeaderCommand(new WaterPlant(target.Tile, wateringCan), target, true);
					}
					break;
				}

				case CursorAction.FillWateringCan: {
					WateringCan wateringCan = controlled.EquipedItem as WateringCan;
					if (wateringCan != null && target is Well) {
						controlled.SetLeaderCommand(new FillWateringCan(controlled, (Well)target, wateringCan), target, true);
					}
					break;
				}

				case CursorAction.FillWaterBottle:
					if (target is Well) {
						controlled.SetLeaderCommand(new FillWaterBottle(controlled, (Well)target, false, 1), target, true);
					}
					break;

				case CursorAction.Harvest:
				case CursorAction.StealCrops:
					if (target is Maize) {
						controlled.SetLeaderCommand(new HarvestCrops((Maize)target), target, true);
					}
					break;
			}
		}
	}
}
