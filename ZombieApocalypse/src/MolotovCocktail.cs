/*
 * Implements the throwable firebomb as a Weapon stack used up one unit per throw. OnThrown first
 * unequips it. It computes a launch point from a fixed hand offset and a landing point straight
 * ahead at the target's horizontal distance, resting on the terrain. It then spawns the
 * projectile, updates the stack, and removes the item once the stack is empty.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using CoreLib;

namespace ZombieApocalypse
{
  public class MolotovCocktail : Weapon
  {
    public static int EQUIPMENT_MolotovCocktail = StringUtil.JenkinsHash("EQUIPMENT_MolotovCocktail");
    public static int DESC_MolotovCocktail =  StringUtil.JenkinsHash("DESC_MolotovCocktail");


    public override GameObjectType  GetGameObjectType()       { return GameObjectType.MolotovCocktail; }
    public override SkinnedModelWrapper EquipedModel          { get { return Equipment.MolotovCocktailEquipedModel; } }
    public override Texture2D       Icon                      { get { return Equipment.MolotovCocktailIcon; } }
    public override AnimationVariation AnimationVariation     { get { return AnimationVariation.MolotovCocktail; } }
    public override float           GetRange()                { return 6.0f; }
    public override float           GetWeight()               { return 2.0f; }
    public override float           GetPrice()                { return 4.0f; }


    public static MolotovCocktail Spawn(int amount)
    {
      MolotovCocktail equipment = new MolotovCocktail(amount);
      equipment.Init();
      return equipment;
    }


    public MolotovCocktail()
    {
    }


    public MolotovCocktail(int amount)
    {
      this.SetNewAmount(amount);
    }


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      sb.Append(GameImpl.Translate(EQUIPMENT_MolotovCocktail));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_MolotovCocktail));
    }


    public void OnThrown(Character character, Target target)
    {
      // Unequips before anything else, so the character stops holding it even if units remain in
      // the stack.
      if (character.EquipedItem == this)
        character.EquipedItem = null;

      InjuryLocation bodyLocation;
      Vector3 muzzlePos =       Gun.GetWorldMuzzlePos(character, new Vector3(-0.8f, -0.05f, 1.275f));
      Vector3 targetAimPos =    character.GetTargetAimPos(target, false, out bodyLocation);
      targetAimPos =            muzzlePos + MathUtil.ToXZY(MathUtil.ToXZ(character.Forward) * MathUtil.ToXZ(targetAimPos - muzzlePos).Length(), targetAimPos.Y - muzzlePos.Y);
      // Snaps the landing point to the terrain height beneath it, so the projectile aims at the
      // ground rather than at the target's body height.
      targetAimPos.Y =          Terrain.Instance.GetTileHeightAtPos(targetAimPos.X, targetAimPos.Z);

      MolotovCocktailProjectile.Spawn(character, target != null ? target.Object : null, muzzlePos, targetAimPos, this.GetRangeIncludingEffects(character));

      // Only player-controllable characters spend a unit and refresh their cached encumbrance.
      // Other characters throw without the stack shrinking.
      if (character.IsControllableByPlayer())
      {
        IncrementAmount(-1);
        character.Inventory.CacheEncumbered(character);
      }

      if (this.Amount == 0)
      {
        character.Inventory.Remove(character, this);
        this.Delete();

        // Cleared after removal so the character stops asking to equip a weapon type it no longer
        // has.
        if (character.DesiredEquipedWeaponType == GameObjectType.MolotovCocktail)
          character.DesiredEquipedWeaponType = GameObjectType.Invalid;
      }
    }
  }
}
