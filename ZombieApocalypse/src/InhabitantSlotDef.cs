using System;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// One place a character can take in a building. Internal slots hide the occupant inside;
	/// external slots (watch tower platforms) keep the occupant visible at Pos, in the building's
	/// local space, and change how far the occupant sees and shoots from there.
	/// </summary>
	public struct InhabitantSlotDef
	{
		public bool External;
		public Vector3 Pos;
		/// <summary>
		/// Added to a weapon's range while shooting from this slot.
		/// </summary>
		public float WeaponRangeModifier;
		/// <summary>
		/// Added to the occupant's sight range.
		/// </summary>
		public int SightRangeModifier;
		/// <summary>
		/// The third value the building gives an external slot. It is kept with the slot; no code
		/// in this game reads it.
		/// </summary>
		public int MinSightRange;
		/// <summary>
		/// Weapon range from this slot never drops below this, whatever the modifier.
		/// </summary>
		public int MinWeaponRange;

		/// <summary>
		/// An inside slot: the occupant is hidden and nothing about sight or range changes.
		/// </summary>
		public static InhabitantSlotDef CreateInternal()
		{
			InhabitantSlotDef def = new InhabitantSlotDef();
			def.External = false;
			def.Pos = Vector3.Zero;
			return def;
		}

		public static InhabitantSlotDef CreateExternal(Vector3 pos, float weaponRangeModifier, int sightRangeModifier, int minSightRange, int minWeaponRange)
		{
			InhabitantSlotDef def = new InhabitantSlotDef();
			def.External = true;
			def.Pos = pos;
			def.WeaponRangeModifier = weaponRangeModifier;
			def.SightRangeModifier = sightRangeModifier;
			def.MinSightRange = minSightRange;
			def.MinWeaponRange = minWeaponRange;
			return def;
		}
	}
}
