/*
 * Keeps the list of all characters and runs their per-frame work. Update runs each character's
 * Update in a staggered pattern. Think gives each of three priority buckets a share of one time
 * budget and visits characters round-robin. ProcessMovers moves the characters queued with
 * AddToMovers, then adds velocity to push apart overlapping characters and characters inside
 * impassable tiles, repeating while characters are queued again. _movers and _moversProcessing are
 * swapped at the start of each iteration, so characters queued during a pass are handled in the
 * next one.
 */
using System;
using System.Collections.Generic;             // 28/10
using System.Diagnostics;			// 29/10
using Microsoft.Xna.Framework;			// 28/10

using CoreLib;			// 28/10

namespace ZombieApocalypse
{
	public class CharacterManager
	{
		/// <summary>
		/// Returns the same list instance used internally, not a copy.
		/// </summary>
		public List<Character> Characters { get { return _characters; } }
		protected List<Character> _characters = new List<Character>();
		/// <summary>
		/// Characters waiting for ProcessMovers; AddToMovers keeps each character in it at most
		/// once.
		/// </summary>
		protected List<Character> _movers = new List<Character>();
		/// <summary>
		/// Swapped with _movers at the start of each ProcessMovers iteration, so the list being
		/// iterated is not the one AddToMovers appends to during that iteration.
		/// </summary>
		protected List<Character> _moversProcessing = new List<Character>();	// 29/10 Temp store for _movers to avoid constant allocation
		/// <summary>
		/// Filled by callers; the constructor only creates the three empty lists, and Think visits
		/// index 2 first.
		/// </summary>
		public List<Character>[] ThinkBuckets = new List<Character>[3];     // 29/10
		/// <summary>
		/// Per-bucket index of the next character to think, kept between calls so each Think
		/// resumes where the previous one stopped.
		/// </summary>
		public int[] ThinkBucketCursor = new int[3];      // 29/10
		private Stopwatch _timer = new Stopwatch();     // 29/10
		/// <summary>
		/// The stopwatch is not reset between buckets, so these limits are cumulative: bucket 2
		/// stops after 3 ms in total, bucket 1 after 5 ms and bucket 0 after 6 ms.
		/// </summary>
		private TimeSpan[] MaxTimeForBucket = new TimeSpan[3];    // 29/10

		/// <summary>
		/// Scratch list passed to GetObjectsOfTypeInRect for each mover, so no new list is
		/// allocated per character.
		/// </summary>
		private List<TileObject> _nearbyObjects = new List<TileObject>();	// 30/10
		/// <summary>
		/// One in this many characters, chosen by index, is updated every frame whether or not it
		/// is visible.
		/// </summary>
		private static int Skip = 4;
		Vector2[] _tilePush = new Vector2[4];
		bool[] _tileImpassable = new bool[4];

		public CharacterManager()
		{
			for (int i = 0; i < ThinkBuckets.Length; i++)
			{
				ThinkBuckets[i] = new List<Character>();
			}

			MaxTimeForBucket[2] = TimeSpan.FromMilliseconds(3);
			MaxTimeForBucket[1] = TimeSpan.FromMilliseconds(5);
			MaxTimeForBucket[0] = TimeSpan.FromMilliseconds(6);
		}

		public void Unload()
		{
			foreach (Character character in _characters)
			{
				character.StopVoiceSound();
			}
		}

		public void Add(Character character)
		{
			_characters.Add(character);
		}

		public void Remove(Character character)
		{
			_characters.Remove(character);
		}

		public void AddToMovers(Character character)
		{
			if (!_movers.Contains(character))
			{
				_movers.Add(character);
			}
		}

		public void RemoveFromMovers(Character character)
		{
			_movers.Remove(character);
		}

		public void Update()
		{
			// For example, at frame 10 the offset is 2, so indexes 2, 6, 10 and so on always
			// update this frame.
			int skipFrameOffset = Session.Instance.PlaySpeedIndependantUpdateFrame % Skip;

			int iCharacter = 0;
			while (iCharacter < _characters.Count)
			{
				Character character = _characters[iCharacter];

				// On other frames a character still updates if it is visible or ragdolling;
				// otherwise it is skipped.
				if (iCharacter % Skip != skipFrameOffset)
				{
					if (!character.IsVisibleForUpdate() && character.AnimationPlayer.CurrentState != AnimationPlayer.State.Ragdoll)
					{
						iCharacter++;
						continue;
					}
				}

				character.Update();
				if (character.WantDelete)
				{
					character.Delete();
					// This relies on Delete taking the character out of _characters, so the next
					// character moves into this index; otherwise the same index would be visited
					// again.
					continue;	// Do not increment iCharacter!
				}

				iCharacter++;
			}
		}

		public void Think()
		{
			// One stopwatch covers all buckets, so time used by higher buckets leaves less for
			// lower ones.
			_timer.Start();
			for (int i = 2; i >= 0; i--)
			{
				// Skipping empty buckets also keeps the modulo on the next line from dividing by
				// zero.
				if (ThinkBuckets[i].Count == 0) continue;
				// Brings the cursor back into range if the bucket shrank since the last call; a
				// cursor of 7 in a 5-entry bucket resumes at 2.
				ThinkBucketCursor[i] %= ThinkBuckets[i].Count;
				// The start index ends the loop after one full lap, even if time remains.
				int area = ThinkBucketCursor[i];
				do
				{
					ThinkBuckets[i][ThinkBucketCursor[i]].Think();

					// Think can empty the bucket; stopping here avoids a modulo by zero.
					if (ThinkBuckets[i].Count == 0)
					{
						break;       
					}
					ThinkBucketCursor[i] = (ThinkBucketCursor[i] + 1) % ThinkBuckets[i].Count;
				}
				// The time check comes after the call, so every non-empty bucket gets at least one
				// Think even once the budget is spent.
				while (ThinkBucketCursor[i] != area   
					&& _timer.Elapsed < MaxTimeForBucket[i]);
			}
			// Reset stops and zeroes the stopwatch so the next call measures from zero.
			_timer.Reset();
		}

		/// <summary>
		/// 29/10 Fixed separation problem (should only have 1 iteration, but this doesn't reflect detailed collision yet)
		/// </summary>
		/// <param name="maxIterations"></param>
		public void ProcessMovers(int maxIterations)
		{
			Terrain terrain = Terrain.Instance;
			// Half-extent of 0.35 doubled to 0.7 on X and Z, so the tile search rectangle is 1.4
			// units wide around the character.
			Vector3 characterSizeHalf = new Vector3( 0.35f, 0f, 0.35f) * 2f;

			for (int i = 0; i < maxIterations; i++)
			{
				List<Character> temp = _moversProcessing;
				_moversProcessing = _movers; 
				_movers = temp;

				#region Main foreach loop
				foreach (Character character in _moversProcessing)
				{
					// Move character
					Vector2 newPosXZ = character.PosXZ + character.VelocityXZ;

					// ===========================
					// Walls are done here (28/10)
					// ===========================
					float vel2 = character.VelocityXZ.LengthSquared();
					// Only steps of at least 0.45 units are traced against the terrain, along the
					// normalised velocity for a distance equal to the speed; shorter steps apply
					// velocity directly.
					if (vel2 >= 0.45f * 0.45f)
					{
						float vel = (float)Math.Sqrt(vel2);

						newPosXZ = Terrain.Instance.TraceCollisions(new Ray(character.Position, (character.VelocityXZ / vel).ToX0Y()), vel, 0, character, null).ToXZ();
					}

					character.ClearVelocityXZ(i == 0);
					character.SetPosition(newPosXZ.X, newPosXZ.Y);
				}

				#endregion
				// Second pass runs after every mover has moved and resolves overlaps by adding
				// velocity that the next iteration applies.
				foreach (Character character in _moversProcessing)
				{
					Vector2 characterPosXZ = character.PosXZ;

					TerrainCoord startTile = terrain.GetTileCoordForPos(character.Position - characterSizeHalf);
					TerrainCoord endTile = terrain.GetTileCoordForPos(character.Position + characterSizeHalf);

					terrain.GetObjectsOfTypeInRect(startTile, endTile, _nearbyObjects, GameObjectType.Character);
					
					// Dead characters skip separation from other characters but are still pushed
					// out of impassable tiles below.
					if (character.Alive)
					{
						foreach (TileObject to in _nearbyObjects)
						{
							Character c = to as Character;
							// Skips itself, dead characters and its current interaction partner,
							// so two characters in an interaction may overlap.
							if (c != character && c.Alive && character.InteractionCharacter != c)
							{
								Vector2 sep = c.PosXZ - characterPosXZ;
								const float MaxSepDist = 0.35f + 0.35f;
								float distSquared = sep.LengthSquared();
								// Each character has radius 0.35, so two overlap when their
								// centres are closer than 0.7.
								if (distSquared < MaxSepDist * MaxSepDist)
								{
									float dist = (float)Math.Sqrt(distSquared);

									// If the centres coincide, the character's forward direction
									// gives the push a direction.
									Vector2 normDir = dist > 0.001f ? sep / dist : character.Forward.ToXZ();
									// Pushes slightly more than the overlap so it is fully
									// cleared; at distance 0.5 the push is 0.2002.
									float pen = (MaxSepDist - dist) * 1.001f;

									// When the other character is also being processed it pushes
									// itself away by the same rule, so each takes half.
									if (_moversProcessing.Contains(c))
									{
										character.AddVelocityXZ(-normDir * pen * 0.5f);	// HACK poor distribution   
									}
									else
									{
										character.AddVelocityXZ(-normDir * pen);
									}

									character.OnCollisionWithCharacter(c);
								}
							}
						}
					}

					// Tiles pushing characters away
					TerrainCoord tileToPushBy = TerrainCoord.Invalid;
					Vector2 tileVec = Vector2.Zero;
					float tilePen = 0f;

					// Checks every impassable tile under the search rectangle and keeps only the
					// one with the deepest overlap, so at most one tile pushes per character per
					// iteration.
					for (int x = startTile.X; x <= endTile.X; x++)
					{
						for (int y = startTile.Y; y <= endTile.Y; y++)
						{
							if (terrain.IsImpassable(x, y, 0, null))
							{
								TerrainCoord tileCoord = new TerrainCoord(x, y);
								Vector2 tilePosXZ =	terrain.GetTileCentreXZ(tileCoord);
								// Tiles are treated as 1 by 1 squares around their centres.
								Vector2 rectPosHalfWXZ = new Vector2(0.5f, 0.5f);

								Vector2 tangent;
								float depth;
								if (MathUtil.DoesCircleIntersectRect(characterPosXZ, 0.35f, tilePosXZ - rectPosHalfWXZ, (tilePosXZ + rectPosHalfWXZ), out tangent, out depth)
									&& depth > tilePen)
								{
									tileToPushBy = tileCoord;
									tileVec = tangent;
									tilePen = depth;
								}
							}
						}
					}

						if (tileToPushBy != TerrainCoord.Invalid)
						{
							// Pushes along the tangent returned by DoesCircleIntersectRect by the
							// overlap depth.
							character.AddVelocityXZ(tileVec * tilePen * 1.001f);

							// Finally, do any gates
							if (character.GetMovementType() != MovementType.None &&
								character.GetRouteCount() > 0)
							{
								Gate gate = terrain.GetProp(tileToPushBy.X, tileToPushBy.Y) as Gate;
								if (gate != null && gate.GateState != GateState.Open)
								{
									BoundingBox gateBox = gate.GetBoundingBox();

									// Bash the gate if it is in the way
									Vector2 characterDir = terrain.GetTileCentreXZ(character.GetRouteNextNode()) - character.PosXZ;
									// The gate only counts as in the way if the line from the
									// character toward its next route node crosses the gate's box.
									if (MathUtil.DoesRayIntersectRect(character.PosXZ, characterDir, gateBox.Min.ToXZ(), gateBox.Max.ToXZ()))
									{
										character.OnEncounterGate(gate);
									}
								}
							}
						}

				}

				// Cleared so it can take queued characters at the next swap; the loop ends early
				// if nothing was queued during this iteration.
				_moversProcessing.Clear();
				if (_movers.Count == 0) break;
				
			}
		}

		public void OnNewGame()
		{
			foreach (Character character in _characters)
			{
				character.InitialCommunity = character.Community;
				// The current tile becomes both the initial and current hang-out location.
				character.InitialHangOutLocation = character.HangOutLocation = character.Tile;
				if (character.Zombie)
				{
					character.Goal = new ZombieGoal();
				}
				else
				{
					character.Goal = new SurvivorGoal();
				}
			}
		}

		public void OnStart()
		{
			foreach (Character character in _characters)
			{
				character.UpdateVisibleTilesCache();
				character.RegisterWithTriggerZones();
			}
			GameImpl.Instance.UpdateThreadPool.BlockWhileBusy(); //need to wait for all the jobs to be done, most likely VisibleTilesCache calculation
		}

		public Character GetClosestCharacterTo(TerrainCoord tile)
		{
			Character closest = null;
			// Returns null when the list is empty; on equal distances the earlier character in the
			// list is kept.
			float closestDist = float.MaxValue;
			
			foreach (Character character in _characters)
			{
				float dist = character.Tile.GetDistSquared(tile);

				if (dist < closestDist)
				{
					closest = character;
					closestDist = dist;
				}
			}

			return closest;
		}
	}
}
