/*
 * Weapon gives each weapon a base range and a heuristic score used to pick one against a target.
 * Ammo is a stackable item that answers the inventory's ammo queries. GetScore returns 0 to rule a
 * weapon out and otherwise multiplies a base of 1 by type bonuses. Ammo.TakeAmmoOfType lowers a
 * shared remaining-need counter, so a caller can draw from several stacks in turn.
 */
namespace ZombieApocalypse {
  using System;
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Graphics;

  public abstract class Weapon : Equipment {
    public abstract float GetRange();

    /// <summary>
    /// The building's modifier is added first, and the result is then raised to the slot's minimum.
    /// For example, base 6 with a modifier of -3 and a minimum of 4 gives 3, which is raised to 4.
    /// </summary>
    public float GetRangeIncludingEffects(Character character) {
      float range = this.GetRange();
      if (character.InsideBuilding != null) {
        range += character.InsideBuilding.GetInhabitantSlotDef(character).WeaponRangeModifier;
        range = Math.Max(range, (float)character.InsideBuilding.GetInhabitantSlotDef(character).MinWeaponRange);
      }
      return range;
    }

    public virtual float GetScore(Character character, TileObject target) {
      float score = 1;

      Gun gun = this as Gun;
      // Passing includeAmmoInGuns: false means ammo already loaded in other guns does not save an
      // empty gun from scoring 0.
      if (gun != null && character.IsControllableByPlayer() && gun.CurrentAmmo == 0 && character.Inventory.GetAmmoCountOfType(gun.GetAmmoType(), includeAmmoInGuns: false) == 0) {
        return 0;
      }

      // Characters are always a valid target. A Molotov also accepts flammable targets, and an RPG
      // also accepts targets that are not explosion-proof.
      bool isRightType = target is Character;
      if (this is MolotovCocktail && target.IsFlammable()) {
        isRightType = true;
      }
      if (this is RPG && !target.IsExplosionProof()) {
        isRightType = true;
      }
      if (!isRightType) {
        return 0;
      }

      if (this is Shotgun) {
        score *= 1.1f;
      }
      if (this is AssaultRifle) {
        score *= 1.2f;
      }

      if (target is Character) {
        if (this is RPG) {
          score *= 0.25f;
        }
        if (this is MolotovCocktail) {
          score *= 0.75f;
        }
      }

      // The object cast makes this a reference comparison. For example, an equipped AssaultRifle
      // against a Character scores 1 × 1.2 × 1.5 = 1.8.
      if ((object)character.EquipedItem == this) {
        score *= 1.5f;
      }

      return score;
    }
  }

  public abstract class Ammo : Equipment {
    public abstract AmmoType GetAmmoType();

    public override int GetAmmoCountOfType(AmmoType ammoType, bool includeAmmoInGuns) {
      if (this.GetAmmoType() != ammoType) {
        return 0;
      }
      return this.Amount;
    }

    /// <summary>
    /// deleteMe is set before IncrementAmount changes Amount. For example, Amount 5 with a need of
    /// 8 takes 5, leaves a need of 3 and sets deleteMe to true. Amount 10 with a need of 3 takes 3
    /// and leaves 7 in the stack.
    /// </summary>
    public override int TakeAmmoOfType(AmmoType ammoType, ref int requiredAmount, out bool deleteMe) {
      if (this.GetAmmoType() == ammoType) {
        int decrement = Math.Min(this.Amount, requiredAmount);
        requiredAmount -= decrement;
        deleteMe = this.Amount == decrement;
        IncrementAmount(-decrement);
        return decrement;
      } else {
        deleteMe = false;
        return 0;
      }
    }
  }
}
