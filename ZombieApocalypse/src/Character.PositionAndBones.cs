/*
 * Places an animated character on the terrain, keeps its world matrices, bounds and trigger-zone
 * membership in step with its position, works out where it should aim at a target, and drives its
 * face morphs each render frame. Position changes run in a fixed order: the old Tile is read,
 * _position is written, UpdateWorldTransformAndBounds rebuilds _world, _modelWorld and the box,
 * and OnMoved compares old and new tiles. Vertical placement comes from CalcYPos, which follows
 * the terrain except during zombie bite animations, when it blends toward InteractionCharacter's
 * height. Bone transforms are computed at most once per update frame or render frame through the
 * animation player's PreDraw, and aiming and hit-box drawing read them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;
using System;
using System.Linq;
using CoreLib;

namespace ZombieApocalypse
{
	// Represents a character, which can be animated.

	public partial class Character : BasicModelObject
	{
		//--------------------
		// Implementation
		//--------------------

		public float CalcYPos(float x, float z)
		{
			// Terrain tile height is the default; only the zombie bite animations listed below
			// replace it, and every other animation returns it unchanged.
			float y = Terrain.Instance.GetTileHeightAtPos(x, z);

			switch (_animation)
			{
				case Animation.ZombieBiteStart:
				case Animation.ZombieJumpBiteStart:
				{
					// Fraction of the current animation already played, clamped to 0..1. At 250 ms
					// of a 1000 ms animation fTime is 0.25, so y = 0.75 * tile height + 0.25 *
					// partner's Y, rising from the ground toward the bitten character as the start
					// animation plays.
					float fTime = (float)_animationPlayer.AnimTime.TotalMilliseconds / (float)_animationPlayer.Anim.Duration.TotalMilliseconds;
					fTime = MathHelper.Clamp(fTime, 0.0f, 1.0f);
					y = y * (1.0f - fTime) + InteractionCharacter.Position.Y * fTime;
					break;
				}
				case Animation.ZombieBitePrepare:
				case Animation.ZombieBiteLoop:
				case Animation.ZombieJumpBitePrepare:
				case Animation.ZombieJumpBiteLoop:
					// While preparing or looping the bite, the character sits exactly at the
					// partner's height with no blend.
					y = InteractionCharacter.Position.Y;
					break;
				case Animation.ZombieBiteFail:
				case Animation.ZombieBiteFinish:
				case Animation.ZombieJumpBiteFail:
				case Animation.ZombieJumpBiteFinish:
				{
					float fTime = (float)_animationPlayer.AnimTime.TotalMilliseconds / (float)_animationPlayer.Anim.Duration.TotalMilliseconds;
					fTime = MathHelper.Clamp(fTime, 0.0f, 1.0f);
					// Reverse of the start blend: at fTime 0 y is the partner's Y, at 1 it is back
					// on the tile. At fTime 0.25, y = 0.25 * tile height + 0.75 * partner's Y.
					y = y * fTime + InteractionCharacter.Position.Y * (1.0f - fTime);
					break;
				}
			}

			return y;
		}

		/// <summary>
		/// Clamps x and z to within one unit of the terrain edge, then derives Y through CalcYPos
		/// so bite blending applies. With HalfSize 64 the range is -63..63 and x = 70 becomes 63;
		/// the Vector3 overload then clamps again, which changes nothing.
		/// </summary>
		public void SetPosition(float x, float z)
		{
			// Clamp position to the terrain
			float fMaxXZ = Terrain.Instance.HalfSize - 1.0f;
			x = MathHelper.Clamp(x, -fMaxXZ, fMaxXZ);
			z = MathHelper.Clamp(z, -fMaxXZ, fMaxXZ);

			float newY = CalcYPos(x, z);
			SetPosition(new Vector3(x, newY, z));
		}

		public void SetPosition(Vector3 pos)
		{
			// Clamp position
			float fMaxXZ = Terrain.Instance.HalfSize - 1.0f;
			pos.X = MathHelper.Clamp(pos.X, -fMaxXZ, fMaxXZ);
			pos.Z = MathHelper.Clamp(pos.Z, -fMaxXZ, fMaxXZ);

			// The comparison uses the tile held before _position is overwritten further down, so
			// the visible-tile cache is marked dirty only when the move crosses into another tile.
			if (VisibleTilesCache != null)
			{
				if (Tile != Terrain.Instance.GetTileCoordForPos(pos))
					VisibleTilesCache.Dirty = true;
			}

			ParticleRagdoll ragdoll = _animationPlayer.GetRagdoll();
			if (ragdoll != null)
			{
				// The delta must be taken from the old _position before it is replaced; the
				// ragdoll particles shift by the same XZ amount so the body moves with the
				// character.
				Vector3 delta = pos - _position;
				delta.Y = 0.0f;		// Only change x-z as we don't want to change the ragdoll position's height
				ragdoll.MoveParticles(delta);
			}

			// Captured before the assignment so OnMoved can tell whether a tile boundary was
			// crossed.
			TerrainCoord oldTile = Tile;
			_position = pos;
			UpdateWorldTransformAndBounds();
			OnMoved(oldTile, Tile);
		}

		/// <summary>
		/// Velocity adds up over calls until ClearVelocityXZ resets it; each call also registers
		/// the character with the CharacterManager movers, which ClearVelocityXZ undoes.
		/// </summary>
		public void AddVelocityXZ(Vector2 velXZ, bool setFollowMeDir = false)
		{
			_velocityXZ += velXZ;
			Session session = Session.Instance;
			session.CharacterManager.AddToMovers(this);
			if (setFollowMeDir)
			{
				// The follow-me record is refreshed only if it was last set within FramesPerSecond
				// / 6 frames (10 frames at 60 fps, integer division) or the character is at least
				// CalcMaxFollowerDist away from FollowMePosXZ; the distance test compares squares
				// to avoid a square root.
				if (FollowMeMoveFrame >= (session.Frame - GameImpl.FramesPerSecond / 6) || (FollowMePosXZ - PosXZ).LengthSquared() >= MathUtil.Square(FollowGoal.CalcMaxFollowerDist(this)))
				{
					FollowMeMoveFrame = session.Frame;
					// Records the point this frame's velocity heads to, along with the frame and
					// the direction angle derived from velXZ and DesiredFacingAngle.
					FollowMePosXZ = PosXZ + velXZ;
					FollowMeDirAngle = MathUtil.GetAngleFromDir(velXZ, DesiredFacingAngle);
				}
			}
		}

		public void ClearVelocityXZ()
		{
			// Default keeps the _oldPosition snapshot in step with clearing velocity.
			ClearVelocityXZ(true);
		}

		public void ClearVelocityXZ(bool clearOldPosition)
		{
			// Passing false keeps the earlier _oldPosition, so the displacement measured later
			// spans more than this call.
			if (clearOldPosition)
				_oldPosition = _position;	// This is so we can find out our total velocity XZ from this update call, later

			_velocityXZ = Vector2.Zero;
			Session.Instance.CharacterManager.RemoveFromMovers(this);
		}

		// This is called to set the position and bounding box based on the ragdoll. SetPosition is a misnomer
		// but just taking the y value out of the position causes odd things to happen.
		//
		public void SetBoundingBoxFromRagdoll(Vector3 pos, BoundingBox bounds)
		{
			// Unlike SetPosition there is no XZ clamping, no visible-tile cache check and no
			// ragdoll particle shift. The box is set before UpdateWorldTransformAndBounds, which
			// returns early in the Ragdoll state and so keeps it; in any other state that call
			// replaces it with the animation box.
			TerrainCoord oldTile = Tile;
			_position = pos;
			SetBoundingBox(bounds);
			UpdateWorldTransformAndBounds();
			OnMoved(oldTile, Tile);
		}

		public void UpdateYPos()
		{
			// Only Y is recomputed, so OnMoved is not called: the tile cannot change when X and Z
			// stay the same.
			_position.Y = CalcYPos(_position.X, _position.Z);
			UpdateWorldTransformAndBounds();
		}

		public override void OnTerrainHeightChanged()
		{
			// Re-seats the character whenever the ground under it changes height.
			UpdateYPos();
		}

		//--------------------
		// Callbacks
		//--------------------

		public void OnMoved(TerrainCoord oldTile, TerrainCoord newTile)
		{
			// Nothing happens while the character stays on one tile. On a tile change both scratch
			// lists are refilled; a zone on both tiles gets neither callback, a zone only on the
			// old tile gets OnCharacterLeft, and one only on the new tile gets OnCharacterEntered.
			if (oldTile != newTile)
			{
				// Remove any leaving trigger zones
				_oldTriggerZones.Clear();
				_newTriggerZones.Clear();
				Terrain.Instance.GetTriggerZonesOnTile(oldTile, _oldTriggerZones);
				Terrain.Instance.GetTriggerZonesOnTile(newTile, _newTriggerZones);
				for (int i = 0; i < _oldTriggerZones.Count; i++)
				{
					// IndexOf is a linear search, which keeps the list difference simple for the
					// few zones a tile holds.
					if (_newTriggerZones.IndexOf(_oldTriggerZones[i]) == -1)
						_oldTriggerZones[i].OnCharacterLeft(this);
				}
				// Add any entering trigger zones
				for (int i = 0; i < _newTriggerZones.Count; i++)
				{
					if (_oldTriggerZones.IndexOf(_newTriggerZones[i]) == -1)
						_newTriggerZones[i].OnCharacterEntered(this);
				}

				// Only the directly controlled character moving outside any building updates
				// HangOutLocation, to the tile it has just entered.
				if (DirectControlled)
				{
					if (InsideBuilding == null)
					{
						// If the DirectControlled is character moves outside a Building's bounds, set the
						// HangOutLocation for any NPCs. Although even if they approach the building, if they
						// aren't travelling inside it before it disappears, they won't last long.
						HangOutLocation = newTile;
					}
				}
			}
		}

		/// <summary>
		/// Sends OnCharacterLeft to every zone on the current tile, reusing the _oldTriggerZones
		/// scratch list; RegisterWithTriggerZones below is its counterpart and fires
		/// OnCharacterEntered for every zone on the tile on each call.
		/// </summary>
		public void UnregisterFromTriggerZones()
		{
			_oldTriggerZones.Clear();
			Terrain.Instance.GetTriggerZonesOnTile(Tile, _oldTriggerZones);
			for (int i = 0; i < _oldTriggerZones.Count; i++)
			{
				_oldTriggerZones[i].OnCharacterLeft(this);
			}
		}

		public void RegisterWithTriggerZones()
		{
			_newTriggerZones.Clear();
			Terrain.Instance.GetTriggerZonesOnTile(Tile, _newTriggerZones);
			for (int i = 0; i < _newTriggerZones.Count; i++)
			{
				_newTriggerZones[i].OnCharacterEntered(this);
			}
		}

		private void UpdateWorldTransformAndBounds()
		{
			// Rotation about Y by the facing angle comes before translation, so the model turns
			// around its own feet; _modelWorld prepends FBXToModelSpaceTransform to move the mesh
			// into model space.
			_world = Matrix.CreateRotationY(_facingAngle) * Matrix.CreateTranslation(_position);
			_modelWorld = FBXToModelSpaceTransform * _world;

			if (_animationPlayer.CurrentState == AnimationPlayer.State.Ragdoll)
			{
				// The ragdoll will set our bounding box via SetBoundingBoxFromRagdoll
				return;
			}

			// The box is a square of half-width MaxAnimRadius around the feet, rising to Scale *
			// 2.5; with Scale 1 it is 2.5 units tall, enough headroom for any animated pose.
			SetBoundingBox(new BoundingBox(_position - new Vector3(MaxAnimRadius, 0, MaxAnimRadius),
				_position + new Vector3(MaxAnimRadius, _appearance.Scale * 2.5f, MaxAnimRadius)));

			// 2.5f gives plenty of height even for zombies
		}

		private BoundingBox GetStandingBoundingBox()
		{
			// A tighter box than the animation one: half-width Radius and height Scale *
			// StandardMaleHeight.
			return new BoundingBox(_position - new Vector3(Radius, 0, Radius),
				_position + new Vector3(Radius, _appearance.Scale * StandardMaleHeight, Radius));
		}

		public override Vector3 GetCentreTop()
		{
			// Top of a standing figure of this character's scale, directly above its position.
			return Position + new Vector3(0, _appearance.Scale * StandardMaleHeight, 0);
		}

		public void MarkVisible()
		{
			// The lock lets several views call this for the same render frame while PreDraw runs
			// only once; _lastVisibleFrame is the stamp that IsVisibleInAnyView and
			// IsVisibleForUpdate compare against.
			int currFrame = Session.Instance.RenderFrame;
			lock (this)
			{
				if (_lastVisibleFrame < currFrame)
				{
					PreDraw();

					_lastVisibleFrame = currFrame;
				}
			}
		}

		public bool IsVisibleInAnyView()
		{
			int currFrame = Session.Instance.RenderFrame;
			// True only when MarkVisible has already run during the current render frame.
			return _lastVisibleFrame == currFrame;
		}

		public bool IsVisibleForUpdate()
		{
			int currFrame = Session.Instance.RenderFrame;
			return _lastVisibleFrame == currFrame;
		}

		public void CalcBoneTransformsInUpdate()
		{
			// Keyed on the update frame counter rather than RenderFrame, so bones asked for during
			// game logic are computed once per update even for characters nobody drew; this stamp
			// is separate from _lastVisibleFrame.
			int updateFrame = Session.Instance.Frame;
			if (_boneTransformsLastCalculatedInUpdateFrame != updateFrame)
			{
				_animationPlayer.PreDraw(this);
				_boneTransformsLastCalculatedInUpdateFrame = updateFrame;
			}
		}

		// This is now called only in MarkVisible (which is called first thing common to all drawing)
		//
		private void PreDraw()
		{
			// Call once per frame
			_animationPlayer.PreDraw(this);
		}

		/// <summary>
		/// Makes sure bones are current for this update frame, then takes the bone's transform by
		/// its enum value as an index and carries it into world space with ModelWorld.
		/// </summary>
		public Matrix GetBoneTransform(Bone bone)
		{
			CalcBoneTransformsInUpdate();
			return _animationPlayer.GetWorldTransforms()[(int)bone] * ModelWorld;
		}

		public Vector3 GetTargetAimPos(Target target, bool fast)
		{
			InjuryLocation dummy;
			// Overload for callers that don't need the chosen body location.
			return GetTargetAimPos(target, fast, out dummy);
		}

		public Vector3 GetTargetAimPos(Target target, bool fast, out InjuryLocation targetBodyLocation)
		{
			// Torso is the default location; only the directly controlled character's HUD choice
			// changes it.
			targetBodyLocation = InjuryLocation.Torso;

			if (target == null || target.Object == null)
			{
				// With no target object the aim point is six units straight ahead at gun height.
				return Position + Forward * 6.0f + new Vector3(0.0f, ApproxGunHeight, 0.0f);
			}

			Character targetCharacter = target.Object as Character;
			if (targetCharacter != null)
			{
				if (DirectControlled)
				{
					switch (Hud.Instance.TargetBodyLocationToAimFor)
					{
					case TargettableBodyLocation.AutoDetect:
						break;
					case TargettableBodyLocation.Head:
						targetBodyLocation = InjuryLocation.Head;
						break;
					case TargettableBodyLocation.Torso:
						break;
					case TargettableBodyLocation.Legs:
						// The offset from the target to the shooter is dotted with the target's
						// right vector; a negative result means the shooter stands on the target's
						// left, so the nearer left leg is chosen, otherwise the right.
						targetBodyLocation = Vector2.Dot(this.PosXZ - targetCharacter.PosXZ, MathUtil.ToXZ(targetCharacter.World.Right)) < 0 ?
							InjuryLocation.LeftLeg : InjuryLocation.RightLeg;
						break;
					default:
						Debug.Fail("Missing a case statemement somewhere");
						break;
					}
				}

				// A visible ragdolled target is aimed at through its ragdoll limb, because the
				// skeleton bones no longer follow the body; non-controlled shooters always use the
				// torso limb.
				if (targetCharacter.AnimationPlayer.CurrentState == AnimationPlayer.State.Ragdoll && target.Visible)
				{
					ParticleRagdoll rdCtrl = targetCharacter.AnimationPlayer.GetRagdoll();
					LimbId correspondingLimb = LimbId.Torso;
					if (DirectControlled)
					{
						switch (targetBodyLocation)
						{
						case InjuryLocation.Torso:
							correspondingLimb = LimbId.Torso;
							break;
						case InjuryLocation.Head:
							correspondingLimb = LimbId.Head;
							break;
						case InjuryLocation.LeftArm:
							correspondingLimb = LimbId.ElbowLeft;
							break;
						case InjuryLocation.RightArm:
							correspondingLimb = LimbId.ElbowRight;
							break;
						case InjuryLocation.LeftLeg:
							correspondingLimb = LimbId.KneeLeft;
							break;
						case InjuryLocation.RightLeg:
							correspondingLimb = LimbId.KneeRight;
							break;
						default:
							Debug.Fail("Missing a case statemement somewhere");
							break;
						}
					}
					return (rdCtrl.GetPosition(correspondingLimb));
				}

				// When speed matters or the target can't be seen, the last known position is used
				// without reading bones, lifted by gun height scaled by this character's own
				// appearance.
				if (fast || !target.Visible)
				{
					// Return last known position plus height of gun
					// This will be jumpy as gun will go from approx height to nearest body part
					return target.LastKnownPosition + new Vector3(0.0f, ApproxGunHeight * _appearance.Scale, 0.0f);
				}

				Bone correspondingBone = Bone.spine1;
				if (DirectControlled)
				{
					switch (targetBodyLocation)
					{
					case InjuryLocation.Torso:
						correspondingBone = Bone.spine1;
						break;
					case InjuryLocation.Head:
						correspondingBone = Bone.head;
						break;
					case InjuryLocation.LeftArm:
						correspondingBone = Bone.elbow_L;
						break;
					case InjuryLocation.RightArm:
						correspondingBone = Bone.elbow_R;
						break;
					case InjuryLocation.LeftLeg:
						correspondingBone = Bone.knee_L;
						break;
					case InjuryLocation.RightLeg:
						correspondingBone = Bone.knee_R;
						break;
					default:
						Debug.Fail("Missing a case statemement somewhere");
						break;
					}
				}
				// Reading the target's bone may trigger its bone computation for this update frame
				// through GetBoneTransform.
				return targetCharacter.GetBoneTransform(correspondingBone).Translation;
			}
			else
			{
				// Non-character target
				BoundingBox targetCharacterBounds = target.Object.GetBoundingBox();
				// For props the aim starts from the prop tile nearest the shooter, at gun height
				// above that tile's centre.
				Prop targetProp = target.Object as Prop;
				if (targetProp != null)
				{
					// Scale the target pos to the nearest tile position of the prop (incase it's on a table or something)
					TerrainCoord propTile = targetProp.GetNearestTileTo(this.Tile);
					Vector3 scaledTargetPos = Terrain.Instance.GetTileCentrePos(propTile) + new Vector3(0.0f, ApproxGunHeight, 0.0f);

					// The Y is kept inside the prop's box, inset at both ends by MinBlinkTime or
					// half the box height, whichever is smaller; for a box 1 unit tall the inset
					// is at most 0.5, so Y stays inside the box.
					float min = Math.Min(MinBlinkTime, (targetCharacterBounds.Max.Y - targetCharacterBounds.Min.Y) * 0.5f);
					scaledTargetPos.Y = MathHelper.Clamp(scaledTargetPos.Y, targetCharacterBounds.Min.Y + min, targetCharacterBounds.Max.Y - min);

					return scaledTargetPos;
				}
				else
				{
					// Adds half the box's height to the last known position, not to the box
					// minimum.
					return (target.LastKnownPosition + new Vector3(0.0f, (targetCharacterBounds.Max.Y - targetCharacterBounds.Min.Y) * 0.5f, 0.0f));
				}
			}
		}

		/// <summary>
		/// Uses the fast aim point and ignores height: an offset of (3, 5, 4) gives 3² + 4² = 25.
		/// </summary>
		public float Get2DDistSqToTargetAimPos(Target target)
		{
			Vector3 targetPos = GetTargetAimPos(target, true);
			return MathUtil.ToXZ(targetPos - _position).LengthSquared();
		}

		public float Get2DDistToTargetAimPos(Target target)
		{
			// Same as the squared version with a square root taken, for callers that need the real
			// distance.
			return (float)Math.Sqrt(Get2DDistSqToTargetAimPos(target));
		}

		public void SetSparringPartner(Character sparringPartner)
		{
			// Work is done only on a real change of partner. When the old partner is being
			// attacked directly through an Attack goal, that goal is finished so the new partner
			// can be taken on; the assignment below happens in every case.
			if (sparringPartner != this.SparringPartner)
			{
				if (this.SparringPartner != null)
				{
					// Should be a sparring partner since it's the job of this function to maintain this invariant
					var atk = this.FindActiveGoal(GoalType.Attack) as Attack;
					if (atk != null)
					{
						if (atk.GetTargetCharacter() == this.SparringPartner)
						{
							// The player was attacking their old sparring partner directly, not indirectly through some 
							// other sparring I suppose. So cancel this attack, we'll start attacking the new one soon.
							atk.Finished = true;
						}
					}
				}
			}

			this.SparringPartner = sparringPartner;
		}

		public void UpdateFacialExpression()
		{
			// Stamped with the render frame; if the previous call was not in the frame just before
			// this one (or there was none), resetMorphs is set and values snap to their targets.
			// Last frame 10 and now 11 gives false; now 12 gives true.
			int currFrame = Session.Instance.RenderFrame;

			int lastUpdateFrame = _lastUpdateFacialExpressionFrame;
			_lastUpdateFacialExpressionFrame = currFrame;

			TimeSpan sessTime = Session.Instance.Time;			
			float sessTimeF = (float)sessTime.TotalSeconds;
			float timeDelta = GameImpl.FrameTime * Session.Instance.GetFramesPerFrame();
			bool resetMorphs = lastUpdateFrame < currFrame - 1;

			// Set eye rotation

			float desiredEyeRotVert = MathHelper.ToRadians(-4.0f);
			// Eyes look down 4 degrees by default. Jogging adds 2 more; MoveForward scales the
			// extra 2 by a ramp that is 0 at WalkSpeed, 1 at JogSpeed and back to 0 at RunSpeed,
			// so halfway between walk and jog adds 1 degree.
			switch (_animation)
			{
				case Animation.JogForward:
						desiredEyeRotVert += MathHelper.ToRadians(-2.0f);
						break;
				case Animation.MoveForward:
						desiredEyeRotVert += MathHelper.ToRadians(-2.0f) * MathHelper.Clamp((_movementSpeed <= JogSpeed) ? ((_movementSpeed - WalkSpeed) / (JogSpeed - WalkSpeed)) : ((RunSpeed - _movementSpeed) / (RunSpeed - JogSpeed)), 0.0f, 1.0f);
						break;
				case Animation.ReadLoop:
						desiredEyeRotVert += MathHelper.ToRadians(ReadingEyeRotVertDeg);
						break;
				default:
						break;
			}
			// MathUtil.Delt is given a rate of 2π radians on a reset and 1 degree per call
			// otherwise.
			_animationPlayer.EyeRotVert = MathUtil.Delt(_animationPlayer.EyeRotVert, desiredEyeRotVert, resetMorphs ? (float)Math.PI * 2.0f : MathHelper.ToRadians(1.0f));


			// Blink?

			float blink = 0.0f;
			// Zombies never blink and sleepers keep their eyes shut. During a blink the amount
			// follows a raised cosine, 0 at the start, 1 at half of BlinkTime and 0 again at the
			// end.
			if (!Zombie)
			{
				if (Sleeping)
				{
					// Sleeping
					blink = 1.0f;
				}
				else
				{
					float blinkT = sessTimeF - BlinkStartTime;
					if (blinkT < BlinkTime)
					{
						blink = 0.5f - (float)Math.Cos(blinkT / BlinkTime * MathHelper.TwoPi) * 0.5f;
					}
					else
					{
						if (Alive)
						{
							// Each frame has a chance of 1 / (FramesPerSecondf * 2.5) to start a
							// blink, and only while Alive; a new BlinkTime falls between
							// MinBlinkTime and twice MinBlinkTime.
							if (MathUtil.RandomChoice(1.0f / (GameImpl.FramesPerSecondf * 2.5f)))
							{
								// Approx. one blink every 2.5 seconds
								BlinkStartTime = sessTimeF;
								BlinkTime = MinBlinkTime + MathUtil.RandomFloat() * MinBlinkTime;
							}
						}
					}
				}
			}

			// The blink slot is written on every call, with no smoothing.
			Appearance.FaceMorphs[(int)MorphSlots.Blink].Type = FaceMorphType.Blink;
			Appearance.FaceMorphs[(int)MorphSlots.Blink].Amount = blink;


			// Which mood are we using?

			Mood mood = Mood.Neutral;
			float moodT = 0.0f;

			// If speaking then use emotions in speech to determine mood.

			bool done = false;
			// Speech progress t / f is compared with each emoticon's SplitPos as a fraction of the
			// text length. The loop stops at the first emoticon not yet reached, so the last one
			// passed wins: for 100 characters, f = 4 s and t = 2 s, progress is 0.5, and emoticons
			// at 20 and 70 give the first one's mood.
			if (Speaking != null)
			{
				// Use speech expression

				float t = (float)(sessTime - SpeechStartTime).TotalSeconds;
				float f = StoryManager.GetSpeechLipsMoveTime(SpeakingText);

				// If the current character pronountion is at or after an emotion in the text, then use this
				// emotion.

				for (var i = 0; i < SpeakingEmoticons.Count; i++)
				{
					if (t / f < (float)SpeakingEmoticons[i].SplitPos / (float)SpeakingText.Length)
						break;

					mood = (Mood)SpeakingEmoticons[i].Emoticon;
					moodT = 1.0f;
					done = true;
				}
			}

			// Reached when not speaking, or when speaking but no emoticon has been passed yet. The
			// snarl test sets a mood first; the animation switch replaces it only in the cases
			// that assign one.
			if (!done)
			{
				// Use automatic expression

				// Zombie in combat and making noise -> snarl

				if (Zombie && InCombat && IsVoiceSoundPlaying())
				{
					mood = Mood.Snarl;
					moodT = 1.0f;
				}

				switch (_animation)
				{
					case Animation.Run:
						if (Zombie)
						{
							mood = Mood.Snarl;
							moodT = 1.0f;
						}
						break;
					case Animation.ZombieJump:
					case Animation.ZombieBiteStart:
					case Animation.ZombieBitePrepare:
					case Animation.ZombieBiteFail:
					case Animation.ZombieBiteFinish:
					case Animation.ZombieJumpBiteStart:
					case Animation.ZombieJumpBitePrepare:
					case Animation.ZombieJumpBiteFail:
					case Animation.ZombieJumpBiteFinish:
						mood = Mood.Snarl;
						moodT = 1.0f;
						break;
					case Animation.ZombieBiteLoop:
					case Animation.ZombieJumpBiteLoop:
						mood = Mood.Snarl;
						// During the bite loop the snarl eases in and out once per loop: 1 at the
						// start, 0 halfway, 1 again at the end.
						moodT = (float)Math.Cos(_animationPlayer.AnimTimeFrac * MathHelper.TwoPi) * 0.5f + 0.5f;
						break;
					case Animation.HeartAttack:
						mood = Mood.Dismayed;
						moodT = 1.0f;
						break;
					case Animation.ZombieEatCorpse:
					case Animation.ZombieFrustration:
					default:
						// Exhaustion shows only when fatigue minus adrenaline reaches
						// ExhaustedFatigueLevel and the character is not speaking.
						if (GetFatigueMinusAdrenaline() >= Character.ExhaustedFatigueLevel && Speaking == null)
						{
							mood = Mood.Exhausted;
							moodT = 1.0f;
						}
						break;
				}
			}


			// Set face morphs

			// M = neutral
			FaceMorphType mouthType = FaceMorphType.MouthSmile;
			// Default types and zero amounts give the neutral face; each mood below picks mouth
			// and eyebrow types and scales them by moodT. The lip values set here are kept only
			// when speaking without an active lip-sync pass, because the mouth movement below
			// otherwise overwrites them.
			FaceMorphType eyebrowType = FaceMorphType.EyebrowsAngry;
			float mouthAmount = 0.0f;
			float eyebrowAmount = 0.0f;
			float lipsOpen = 0.0f;
			float lipsPursed = 0.0f;
			switch (mood)
			{
				case Mood.Neutral: mouthAmount = 0.0f; eyebrowAmount = 0.0f; break;
				case Mood.Happy: mouthType = FaceMorphType.MouthSmile; mouthAmount = moodT; eyebrowAmount = 0.0f; break;
				case Mood.Threatening: mouthType = FaceMorphType.MouthSneer; mouthAmount = moodT; eyebrowAmount = 0.0f; break;
				case Mood.Unhappy: mouthType = FaceMorphType.MouthSad; mouthAmount = moodT; eyebrowAmount = 0.0f; break;
				case Mood.Suspicious: eyebrowType = FaceMorphType.EyebrowsAngry; eyebrowAmount = moodT * 0.75f; mouthAmount = 0.0f; break;
				case Mood.Angry: mouthType = FaceMorphType.MouthSneer; eyebrowType = FaceMorphType.EyebrowsAngry; mouthAmount = moodT; eyebrowAmount = moodT; break;
				case Mood.Aggressive: mouthType = FaceMorphType.MouthSmile; eyebrowType = FaceMorphType.EyebrowsAngry; mouthAmount = moodT; eyebrowAmount = moodT; break;
				case Mood.Resentful: mouthType = FaceMorphType.MouthSad; eyebrowType = FaceMorphType.EyebrowsAngry; mouthAmount = moodT; eyebrowAmount = moodT; break;
				case Mood.Wistful: eyebrowType = FaceMorphType.EyebrowsSad; mouthAmount = 0.0f; eyebrowAmount = moodT; break;
				case Mood.Sad: mouthType = FaceMorphType.MouthSad; eyebrowType = FaceMorphType.EyebrowsSad; mouthAmount = moodT; eyebrowAmount = moodT; break;
				case Mood.Moved: mouthType = FaceMorphType.MouthSmile; eyebrowType = FaceMorphType.EyebrowsSad; mouthAmount = moodT; eyebrowAmount = moodT; break;
				case Mood.Hurt: mouthType = FaceMorphType.MouthSneer; eyebrowType = FaceMorphType.EyebrowsSad; mouthAmount = moodT; eyebrowAmount = moodT; break;
				case Mood.Surprised: eyebrowType = FaceMorphType.EyebrowsSurprised; eyebrowAmount = moodT; mouthAmount = 0.0f; lipsOpen = MinBlinkTime * moodT; lipsPursed = 0.5f * moodT; break;
				case Mood.Scared: eyebrowType = FaceMorphType.EyebrowsSurprised; eyebrowAmount = moodT * 0.5f; mouthAmount = 0.0f; break;
				case Mood.Dismayed: mouthType = FaceMorphType.MouthSad; eyebrowType = FaceMorphType.EyebrowsSurprised; mouthAmount = moodT; eyebrowAmount = moodT * 0.75f; break;
				case Mood.Delighted: mouthType = FaceMorphType.MouthSmile; eyebrowType = FaceMorphType.EyebrowsSurprised; mouthAmount = moodT; eyebrowAmount = moodT * 0.75f; break;
				case Mood.Shocked: mouthType = FaceMorphType.MouthSneer; eyebrowType = FaceMorphType.EyebrowsSurprised; mouthAmount = moodT; eyebrowAmount = moodT * 0.75f; break;
				// The exhausted mouth pulses once per second between 0.375 and 0.625 times moodT.
				case Mood.Exhausted: mouthType = FaceMorphType.MouthExhausted; mouthAmount = moodT * (0.5f + (float)Math.Sin(sessTimeF * MathHelper.TwoPi) * 0.125f); break;
				case Mood.Snarl: mouthType = FaceMorphType.MouthSnarl; mouthAmount = moodT; eyebrowType = FaceMorphType.EyebrowsSnarl; eyebrowAmount = moodT; break;
				default: break;
			}

			// After a gap in updates, types and amounts are written directly so no stale
			// expression fades out.
			if (resetMorphs)
			{
				Appearance.FaceMorphs[(int)MorphSlots.Mouth0].Type = mouthType;
				Appearance.FaceMorphs[(int)MorphSlots.Mouth0].Amount = mouthAmount;

				Appearance.FaceMorphs[(int)MorphSlots.Eyebrows0].Type = eyebrowType;
				Appearance.FaceMorphs[(int)MorphSlots.Eyebrows0].Amount = eyebrowAmount;
			}
			else
			{
				// Move the two facial morphs we are allowed to change towards target types and amounts

				float timeToGetSat = ((mouthAmount == 0.0f) && (eyebrowAmount == 0.0f)) ? 1.0f : MinBlinkTime;
				float morphToMaxTime = 2.0f * timeDelta / timeToGetSat;
				float oldMouthAmount = Appearance.FaceMorphs[(int)MorphSlots.Mouth0].Amount;
				float oldEyebrowAmount = Appearance.FaceMorphs[(int)MorphSlots.Eyebrows0].Amount;

				// A slot changes type only after its amount has been driven to exactly 0, so one
				// mouth shape fades out before the next fades in rather than swapping while
				// visible.
				if (Appearance.FaceMorphs[(int)MorphSlots.Mouth0].Type != mouthType)
				{
					Appearance.FaceMorphs[(int)MorphSlots.Mouth0].Amount = MathUtil.Delt(oldMouthAmount, 0.0f, morphToMaxTime);
					if (Appearance.FaceMorphs[(int)MorphSlots.Mouth0].Amount == 0.0f)
						Appearance.FaceMorphs[(int)MorphSlots.Mouth0].Type = mouthType;
				}
				else
				{
					Appearance.FaceMorphs[(int)MorphSlots.Mouth0].Amount = MathUtil.Delt(oldMouthAmount, mouthAmount, morphToMaxTime);
				}

				if (Appearance.FaceMorphs[(int)MorphSlots.Eyebrows0].Type != eyebrowType)
				{
					Appearance.FaceMorphs[(int)MorphSlots.Eyebrows0].Amount = MathUtil.Delt(oldEyebrowAmount, 0.0f, morphToMaxTime);
					if (Appearance.FaceMorphs[(int)MorphSlots.Eyebrows0].Amount == 0.0f)
						Appearance.FaceMorphs[(int)MorphSlots.Eyebrows0].Type = eyebrowType;
				}
				else
				{
					Appearance.FaceMorphs[(int)MorphSlots.Eyebrows0].Amount = MathUtil.Delt(oldEyebrowAmount, eyebrowAmount, morphToMaxTime);
				}
			}


			// Mouth movement

			if (Speaking != null)
			{
				// Use speech expression
				float t = (float)(sessTime - SpeechStartTime).TotalSeconds;
				float f = StoryManager.GetSpeechLipsMoveTime(SpeakingText);

				// Lip sync runs only while the lips are still due to move and the speech bubble
				// can be found.
				if (t <= f)
				{
					// Find the speech bubble for this character to determine the state of it's letters
					SpeechBubble sb = Hud.Instance.SpeechBubbleManager.FindSpeechBubble(this);
					if (sb != null)
					{
						string txt = sb.Text; //whole speech text
						float fScaledTime = t / f;
						// The character being pronounced is the progress fraction times the text
						// length; the window covers up to three characters on each side, clipped
						// to the text.
						int iPos = (int)(fScaledTime * txt.Length);

						for (int i = Math.Max(0, iPos - 3); i <= Math.Min(txt.Length - 1, iPos + 3); i++) // This is the current character pronounciation position, at any time there are seven characters pronounced
						{
							// Weight falls off with a letter's distance from the current progress,
							// about 0.5 near it. For a 10-character text at progress 0.5, iPos is
							// 5 and letters 2..8 are read; an 'a' at index 5 adds 0.8 * 0.5 = 0.4
							// to lipsOpen.
							float fFactor = (1.0f - Math.Abs((float)i / (float)txt.Length - fScaledTime)) / 2.0f;

							float fOpen = 0.0f;
							float fPursed = 0.0f;

							switch (txt[i])
							{
							// This could use a proper phonetic check function; at least Hungarian and Russian characters are listed here

							case 'A':
							case 'a':
							case 'Á':
							case 'á':
							case 'А':
							case 'а':
							case 'Я':
							case 'я':
									fOpen = 0.8f;
									fPursed = 0.0f;
									break;

							case 'E':
							case 'e':
							case 'É':
							case 'é':
							case 'Ё':
							case 'ё':
							case 'Е':
							case 'е':
							case 'Э':
							case 'э':
									fOpen = 0.6f;
									fPursed = 0.2f;
									break;

							case 'I':
							case 'i':
							case 'Í':
							case 'í':
							case 'И':
							case 'и':
									fOpen = 0.5f;
									fPursed = 0.1f;
									break;

							case 'O':
							case 'o':
							case 'Ó':
							case 'ó':
							case 'Ö':
							case 'ö':
							case 'Ő':
							case 'ő':
							case 'О':
							case 'о':
									fOpen = 0.0f;
									fPursed = 0.8f;
									break;

							case 'U':
							case 'u':
							case 'Ú':
							case 'ú':
							case 'Ü':
							case 'ü':
							case 'Ű':
							case 'ű':
							case 'У':
							case 'у':
							case 'Ы':
							case 'ы':
							case 'Ю':
							case 'ю':
									fOpen = 0.1f;
									fPursed = 0.5f;
									break;

							}

							// Letters not in the vowel table add nothing; both sums are capped at
							// 1.
							lipsOpen = Math.Min(lipsOpen + fOpen * fFactor, 1.0f);
							lipsPursed = Math.Min(lipsPursed + fPursed * fFactor, 1.0f);
						}
					}
				}
			}
			else if (IsVoiceSoundPlaying())
			{
				// While a voice sound plays without speech text, the lips drift toward sine and
				// cosine waves of session time, each ranging 0..1, at a rate of timeDelta /
				// MinBlinkTime.
				lipsOpen = MathUtil.Delt(Appearance.FaceMorphs[(int)MorphSlots.MouthOpen].Amount, (float)Math.Sin(sessTimeF) * 0.5f + 0.5f, timeDelta / MinBlinkTime);
				lipsPursed = MathUtil.Delt(Appearance.FaceMorphs[(int)MorphSlots.MouthOpenPursed].Amount, (float)Math.Cos(sessTimeF) * 0.5f + 0.5f, timeDelta / MinBlinkTime);
			}
			else
			{
				// Silent characters have both lip morphs eased back toward closed at the same
				// rate.
				lipsOpen = MathUtil.Delt(Appearance.FaceMorphs[(int)MorphSlots.MouthOpen].Amount, 0.0f, timeDelta / MinBlinkTime);
				lipsPursed = MathUtil.Delt(Appearance.FaceMorphs[(int)MorphSlots.MouthOpenPursed].Amount, 0.0f, timeDelta / MinBlinkTime);
			}

			// Both lip slots are written on every call, so they always hold the mouth-open types.
			Appearance.FaceMorphs[(int)MorphSlots.MouthOpen].Type = FaceMorphType.MouthOpen;
			Appearance.FaceMorphs[(int)MorphSlots.MouthOpen].Amount = lipsOpen;

			Appearance.FaceMorphs[(int)MorphSlots.MouthOpenPursed].Type = FaceMorphType.MouthOpenPursed;
			Appearance.FaceMorphs[(int)MorphSlots.MouthOpenPursed].Amount = lipsPursed;
		}

		//--------------------
		// Graphics Debug
		//--------------------

		public static void SetDebugDrawSkeletons(bool on)
		{
			// Static, so the flag applies to every character at once.
			DrawSkeletons = on;
		}

		public static void SetDebugDrawHitBoxes(bool on)
		{
			DrawHitBoxes = on;
		}

		public static bool GetDebugDrawSkeletons()
		{
			return DrawSkeletons;
		}

		public static bool GetDebugDrawHitBoxes()
		{
			return DrawHitBoxes;
		}

		public void DrawSkeleton(GraphicsDevice graphicsDevice, Camera camera)
		{
			// Drawing with _modelWorld * ViewProj lets bone transforms be used in model space as
			// they are; depth testing is off so the skeleton shows through the mesh.
			DebugGraphics.StartDrawLines(graphicsDevice, _modelWorld * camera.ViewProj, DepthStencilState.None);
			Matrix[] boneTr = _animationPlayer.GetWorldTransforms();
			var skelHierarchy = AnimationManager.Instance.SkinningData.SkeletonHierarchy;
			for (var i = 0; i < boneTr.Length; i++)
			{
				// Bones whose hierarchy entry is -1 are skipped; every other bone gets red, green
				// and blue lines along its right, up and backward axes, SkeletonScale long.
				if (skelHierarchy[i] != -1)
				{
					DebugGraphics.DrawLine(graphicsDevice, boneTr[i].Translation, boneTr[i].Translation + boneTr[i].Right * SkeletonScale, Color.Red);
					DebugGraphics.DrawLine(graphicsDevice, boneTr[i].Translation, boneTr[i].Translation + boneTr[i].Up * SkeletonScale, Color.Green);
					DebugGraphics.DrawLine(graphicsDevice, boneTr[i].Translation, boneTr[i].Translation + boneTr[i].Backward * SkeletonScale, Color.Blue);
				}
			}

			// A one-unit red line up from the model-space origin marks the character's root.
			DebugGraphics.DrawLine(graphicsDevice, new Vector3(0, 0, 0), new Vector3(0, 1, 0), Color.Red);

			DebugGraphics.EndDrawLines(graphicsDevice);
		}

		public void DebugDrawHitBoxes(GraphicsDevice graphicsDevice, Camera camera)
		{
			Matrix[] boneTr = _animationPlayer.GetWorldTransforms();
			Matrix worldViewProj = this._modelWorld * camera.ViewProj;

			for (int i = 0; i < _hitBoxes.Length; i++)
			{
				HitBox hitBox = _hitBoxes[i];
				// Each hit box is an oriented box in its bone's space, carried through that bone's
				// transform and then the world-view-projection.
				DebugGraphics.DrawOBB(graphicsDevice, boneTr[(int)hitBox.Bone] * worldViewProj, hitBox.Box, Color.Red);
			}
		}

		private void CacheAppearanceEffectParams()
		{
		}

		public override void Draw(ref DrawParams drawParams)
		{
			// Don't draw ourselves if fading away
			if (Fade > 0.0f)
				return;

			DrawMainPass(ref drawParams, Pip.DrawUsage.Main);
		}
	}
}
