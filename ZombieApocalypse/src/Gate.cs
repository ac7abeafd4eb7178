using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// A one-tile gate set in a line of fence of its fence type. Deg0 and Deg180 gates run north
	/// to south (they join fences above and below), Deg90 and Deg270 gates run east to west. A gate
	/// is open, closed or locked: an open gate lets everyone through, a closed one only those who
	/// can open it, and a locked one only its own community's members and holders of its key.
	/// </summary>
	public abstract class Gate : Prop
	{
		public GateState GateState = GateState.Closed;

		/// <summary>
		/// The fence type this gate joins up with.
		/// </summary>
		public abstract GameObjectType GetFenceType();

		public override TerrainCoord ExtentsMin
		{
			get { return new TerrainCoord(0, 0); }
		}

		public override TerrainCoord ExtentsMax
		{
			get { return new TerrainCoord(0, 0); }
		}

		public override float Height
		{
			get { return 2.0f; }
		}

		/// <summary>
		/// Whether the character may open (or close) this gate. The living members of another
		/// community keep their gates shut to outsiders; a locked gate opens only for its own
		/// community and for holders of a key to it. Zombies and the dead open nothing. With
		/// showHints the player is told why not.
		/// </summary>
		public bool CanOpenMe(Character c, bool showHints)
		{
			if (!c.AliveAndNotZombie)
				return false;

			if (Community != null && Community != c.Community && Community.GetLivingNonZombieMemberCountNotIncludingKidnappedMembers() > 0)
			{
				if (showHints)
					Hud.Instance.HintManager.OnGateOwnedByEnemy(c);
				return false;
			}

			if (GateState == GateState.Locked && (Community == null || Community != c.Community) && !c.Inventory.HasKey(GetUniqueID()))
			{
				if (showHints)
					Hud.Instance.HintManager.OnDontHaveKey(c, this);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Opens the gate for the character if they may; returns whether it is open.
		/// </summary>
		public bool Open(Character c)
		{
			if (GateState != GateState.Open)
			{
				if (!CanOpenMe(c, c.IsControllableByPlayer()))
					return false;

				SetGateState(GateState.Open, SoundManager.OpenGateSound);
			}
			return true;
		}

		/// <summary>
		/// Shuts an open gate; a locked gate stays locked.
		/// </summary>
		public void Close(Character c)
		{
			if (GateState == GateState.Open)
				SetGateState(GateState.Closed, SoundManager.CloseGateSound);
		}

		/// <summary>
		/// Shuts the gate (if open) and locks it, when the character may handle it.
		/// </summary>
		public bool Lock(Character c)
		{
			if (GateState == GateState.Locked)
				return true;

			if (!CanOpenMe(c, c.IsControllableByPlayer()))
				return false;

			SetGateState(GateState.Locked, GateState == GateState.Open ? SoundManager.CloseGateSound : null);
			return true;
		}

		/// <summary>
		/// A locked gate becomes merely closed, for those who may open it.
		/// </summary>
		public bool Unlock(Character c)
		{
			if (GateState != GateState.Locked)
				return true;

			if (!CanOpenMe(c, c.IsControllableByPlayer()))
				return false;

			GateState = GateState.Closed;
			return true;
		}

		private void SetGateState(GateState state, Microsoft.Xna.Framework.Audio.SoundEffect sound)
		{
			GateState = state;

			if (InTerrain)
			{
				UpdateWorldTransformAndBounds();
				if (sound != null)
					Session.Instance.SoundManager.PlaySound3D(sound, GetBoundingBoxCentre());
			}
		}

		/// <summary>
		/// An open gate is swung a quarter turn about its hinge at the tile's edge.
		/// </summary>
		protected override Matrix GetCustomModelTransform()
		{
			if (GateState != GateState.Open)
				return Matrix.Identity;

			return Matrix.CreateTranslation(0, 0, 0.5f) * Matrix.CreateRotationY(-MathHelper.PiOver2) * Matrix.CreateTranslation(0, 0, -0.5f);
		}

		/// <summary>
		/// Lets the fences next to the gate pick their models again, so they join up with it.
		/// </summary>
		public void RecalcFenceNeighbours()
		{
			Terrain terrain = Terrain.Instance;
			GameObjectType fenceType = GetFenceType();
			for (int x = MinTile.X; x <= MaxTile.X; ++x)
			{
				for (int y = MinTile.Y; y <= MaxTile.Y; ++y)
				{
					BaseFence.RecalcFenceAt(terrain, x - 1, y, fenceType);
					BaseFence.RecalcFenceAt(terrain, x + 1, y, fenceType);
					BaseFence.RecalcFenceAt(terrain, x, y - 1, fenceType);
					BaseFence.RecalcFenceAt(terrain, x, y + 1, fenceType);
				}
			}
		}

		/// <summary>
		/// An open gate blocks only when open gates are asked about (placing things, standing).
		/// A shut gate lets through those who may open it, unless told not to open one's own
		/// gates; route planning that ignores burnable or explodable defences goes through it too.
		/// </summary>
		public override bool IsImpassable(Character requester, int options, TerrainCoord tile, CompressedTerrainCoord from)
		{
			if (GateState == GateState.Open)
				return (options & (int)ImpassableOptions.CheckOpenGates) != 0;

			if ((options & (int)ImpassableOptions.IgnoreFlammableDefences) != 0 && IsFlammable())
				return false;
			if ((options & (int)ImpassableOptions.IgnoreExplodableDefences) != 0 && !IsExplosionProof())
				return false;

			if (requester != null && (options & (int)ImpassableOptions.DontOpenOurGates) == 0 && CanOpenMe(requester, false))
				return false;

			return true;
		}

		/// <summary>
		/// Gates answer ray casts as fences do.
		/// </summary>
		public override float? Raycast(Ray ray, int flags, ref Vector3 normal, ref Bone bone, ref Vector3 hitPosInBoneSpace, Character source, TileObject target)
		{
			if ((flags & (int)RayCastFlags.FenceBoundingBoxes) != 0)
				return ray.Intersects(GetBoundingBox());

			if ((flags & (int)RayCastFlags.FenceMeshes) != 0)
				return RaycastModel(ray, ref normal);

			return null;
		}

		public override void Reflect(Reflector reflector)
		{
			base.Reflect(reflector);
			reflector.Add(ref GateState);
		}
	}
}
