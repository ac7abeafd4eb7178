/*
 * Implements three guns on top of Gun: an automatic rifle with burst-aware aiming, a long-range
 * rifle that keeps Gun's own firing, and a rocket launcher that spawns a projectile instead of a
 * bullet. Where OnFired is overridden, it spends one round and takes accuracy, range and damage
 * from the character. It then builds a direction with GetFireDir, spawns the bullet or projectile,
 * and applies recoil through ApplyAimingPenalty. The assault rifle keeps per-burst aim state in
 * fields registered by Reflect.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using CoreLib;

namespace ZombieApocalypse
{
  public class AssaultRifle : Gun
  {
    private static float  BulletHitForceAmount =   600.0f;
    private static float  MaxAimTime =             1.75f;

    private static int    EQUIPMENT_AssaultRifle = StringUtil.JenkinsHash("EQUIPMENT_AssaultRifle");
    private static int    DESC_AssaultRifle =      StringUtil.JenkinsHash("DESC_AssaultRifle");
    
    /// <summary>
    /// Extra deflection in degrees, applied to every shot after the stored inaccuracy. OnFired
    /// converts it to radians.
    /// </summary>
    private static float  Spread =                 5.0f; //Degrees

    /// <summary>
    /// Per-burst state, set on the first (non-burst) shot and reused by the rest. Every round in a
    /// burst therefore gets the same deviation direction and angle.
    /// </summary>
    private float         _perpAngle;
    private float         _spreadAngle;
    private Vector3       _targetPos;
    /// <summary>
    /// Id of the object aimed at when the burst began, or 0 when there was no target object. Later
    /// burst shots re-aim only while the target still has this id.
    /// </summary>
    private int           _targetId;
    private InjuryLocation _targetBodyLocation;

    public override GameObjectType  GetGameObjectType()             { return GameObjectType.AssaultRifle; }
    public override SkinnedModelWrapper EquipedModel                { get { return Equipment.AssaultRifleEquipedModel; } }
    public override Texture2D       Icon                            { get { return Equipment.AssaultRifleIcon; } }
    public override AnimationVariation AnimationVariation           { get { return AnimationVariation.AssaultRifle; } }
    public override AmmoType        GetAmmoType()                   { return AmmoType.AssaultRifle; }
    public override int             GetMaxAmmo()                    { return 30; }
    public override float           GetRange()                      { return 7.0f; }
    public override float           GetWeight()                     { return 8.0f; }
    public override float           GetPrice()                      { return 15.0f; }
    public override Vector3         GetBasePoseMuzzlePos()          { return new Vector3(-1.45f, -0.1175f, 1.375f); }
    public override SoundEffect     GetFireSound()                  { return SoundManager.AssaultRifleFireSound[MathUtil.Rand.Next(SoundManager.AssaultRifleFireSound.Length)]; }

    public override float  GetDamage()                      { return 0.3f; }
    public override float  GetRecoil()                      { return 0.25f; }
    public override float  GetBulletHitForceAmount()        { return BulletHitForceAmount; }
    public override float  GetMaxAimTime()                  { return MaxAimTime; }


    public static AssaultRifle Spawn()
    {
      AssaultRifle assaultRifle = new AssaultRifle();
      assaultRifle.Init();
      return assaultRifle;
    }


    public AssaultRifle()
    {
    }


    public override void Reflect(Reflector reflector)
    {
      // Base state is registered first and the five burst fields after it, so a burst in progress
      // keeps its angles, aim point, target id and body location along with the rest of the gun.
      base.Reflect(reflector);

      reflector.Add(ref _perpAngle);
      reflector.Add(ref _spreadAngle);
      reflector.Add(ref _targetPos);
      reflector.Add(ref _targetId);
      reflector.Add(ref _targetBodyLocation);
    }


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      sb.Append(GameImpl.Translate(EQUIPMENT_AssaultRifle));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_AssaultRifle));
    }


    public override void OnFired(Character character, Target target, bool burst, bool assassinate, bool secret)
    {
      // With an empty magazine the call does nothing: no round spent, no sound, no recoil.
      if (CurrentAmmo == 0)
        return;

      // Assassination shots count as perfect accuracy, which drives the random inaccuracy below to
      // zero.
      float accuracy =  assassinate ? 1.0f : character.GetAccuracy();
      float range =     this.GetRangeIncludingEffects(character);
      float damage =    this.GetDamage() * character.GetFirearmsDamageModifier();

      if (!burst)
      {
        _perpAngle =    MathUtil.RandomFloat() * MathHelper.TwoPi;
        // The deviation angle shrinks linearly with accuracy. At accuracy 0.75 it is at most a
        // quarter of GetMaxInaccuracyAngle; at accuracy 1 it is 0. _perpAngle picks the direction
        // around the aim line in which the deviation is applied.
        _spreadAngle =  MathUtil.RandomFloat() * this.GetMaxInaccuracyAngle() * (1.0f - accuracy);
        _targetId =     target != null && target.Object != null ? target.Object.Id : 0;
      }

      CurrentAmmo--;

      // && binds tighter than ||, so the aim point is refreshed on a first shot, or on a burst
      // shot only while the same target object is still aimed at. If the target changed or
      // vanished mid-burst, the remaining rounds keep going toward the last stored point.
      if (!burst || target != null && target.Object != null && target.Object.Id == _targetId)
      {
        _targetPos =  character.GetTargetAimPos(target, false, out _targetBodyLocation);
      }

      Vector3 muzzlePos, rayStartPos;
      // _targetPos is passed by ref, so this call may change the stored point that the next burst
      // shot reuses.
      GetMuzzlePosAndRayStartPos(character, ref _targetPos, out rayStartPos, out muzzlePos);
      
      Vector3 dir =           MathUtil.SafeNormalize(_targetPos - rayStartPos, character.Forward);
      // Two deflections stack: first the burst's stored inaccuracy, then the fixed 5-degree Spread
      // through the other GetFireDir overload, which is called again on every shot.
      dir =                   GetFireDir(character, dir, _perpAngle, _spreadAngle);
      dir =                   GetFireDir(character, dir, MathHelper.ToRadians(Spread));

      MuzzleFlashEffect.Spawn(muzzlePos);
      // The body location is the one stored when the aim point was last refreshed, so it stays
      // matched to _targetPos during a burst.
      FireBullet(character, rayStartPos, muzzlePos, dir, range, damage, this.GetBulletHitForceAmount(), Character.BulletHitRadius, target, assassinate, secret, _targetBodyLocation);
      Session.Instance.SoundManager.PlaySound3D(GetFireSound(), rayStartPos);
      character.ApplyAimingPenalty(GetRecoil());
    }
  }


  public class SniperRifle : Gun
  {
    private static float  BulletHitForceAmount =    800.0f;

    private static int    EQUIPMENT_SniperRifle =   StringUtil.JenkinsHash("EQUIPMENT_SniperRifle");
    private static int    DESC_SniperRifle =        StringUtil.JenkinsHash("DESC_SniperRifle");


    public override GameObjectType  GetGameObjectType()             { return GameObjectType.SniperRifle; }
    public override SkinnedModelWrapper EquipedModel                { get { return Equipment.SniperRifleEquipedModel; } }
    public override Texture2D       Icon                            { get { return Equipment.SniperRifleIcon; } }
    public override AnimationVariation AnimationVariation           { get { return AnimationVariation.SniperRifle; } }
    public override AmmoType        GetAmmoType()                   { return AmmoType.SniperRifle; }
    /// <summary>
    /// Four-round capacity. This class does not override OnFired, so firing uses Gun's
    /// implementation.
    /// </summary>
    public override int             GetMaxAmmo()                    { return 4; }
    public override float           GetRange()                      { return 10.0f; }
    public override float           GetWeight()                     { return 12.0f; }
    public override float           GetPrice()                      { return 20.0f; }
    public override Vector3         GetBasePoseMuzzlePos()          { return new Vector3(-1.6f, -0.1f, 1.375f); }
    public override SoundEffect     GetFireSound()                  { return SoundManager.SniperRifleFireSound[MathUtil.Rand.Next(SoundManager.SniperRifleFireSound.Length)]; }

    public override float  GetDamage()                      { return 1.5f; }
    public override float  GetRecoil()                      { return 2.0f; }
    public override int    GetSightRangeModifierWhenEquiped() { return 3; }
    public override float  GetBulletHitForceAmount()        { return BulletHitForceAmount; }


    public static SniperRifle Spawn()
    {
      SniperRifle sniperRifle = new SniperRifle();
      sniperRifle.Init();
      return sniperRifle;
    }


    public SniperRifle()
    {
    }


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      sb.Append(GameImpl.Translate(EQUIPMENT_SniperRifle));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_SniperRifle));
    }
  }


  public class RPG : Gun
  {
    private static int    EQUIPMENT_RPG =   StringUtil.JenkinsHash("EQUIPMENT_RPG");
    private static int    DESC_RPG =        StringUtil.JenkinsHash("DESC_RPG");


    public override GameObjectType  GetGameObjectType()             { return GameObjectType.RPG; }
    /// <summary>
    /// The model follows the loaded state. With a one-round capacity, firing drops CurrentAmmo to 0
    /// and the unloaded model shows until the gun holds a round again.
    /// </summary>
    public override SkinnedModelWrapper EquipedModel                { get { return CurrentAmmo > 0 ? Equipment.RPGEquipedLoadedModel : Equipment.RPGEquipedUnloadedModel; } }
    public override Texture2D       Icon                            { get { return Equipment.RPGIcon; } }
    public override AnimationVariation AnimationVariation           { get { return AnimationVariation.RPG; } }
    public override AmmoType        GetAmmoType()                   { return AmmoType.RPG; }
    public override int             GetMaxAmmo()                    { return 1; }
    public override float           GetRange()                      { return 6.0f; }
    public override float           GetWeight()                     { return 15.0f; }
    public override float           GetPrice()                      { return 100.0f; }
    public override Vector3         GetBasePoseMuzzlePos()          { return new Vector3(-0.99f, -0.12f, 1.375f); }
    public override SoundEffect     GetFireSound()                  { return SoundManager.RPGFireSound[MathUtil.Rand.Next(SoundManager.RPGFireSound.Length)]; }

    public override float  GetDamage()                      { return 8.0f; }
    public override float  GetRecoil()                      { return 2.0f; }
    public override int    GetSightRangeModifierWhenEquiped() { return 1; }


    public static RPG Spawn()
    {
      RPG rpg = new RPG();
      rpg.Init();
      return rpg;
    }


    public RPG()
    {
    }


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      sb.Append(GameImpl.Translate(EQUIPMENT_RPG));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_RPG));
    }


    public override void OnFired(Character character, Target target, bool burst, bool assassinate, bool secret)
    {
      if (CurrentAmmo == 0)
        return;

      float accuracy =    assassinate ? 1.0f : character.GetAccuracy();
      float range =       this.GetRangeIncludingEffects(character);
      float damage =      this.GetDamage() * character.GetFirearmsDamageModifier();

      CurrentAmmo--;

      InjuryLocation bodyLocation;
      Vector3 muzzlePos =     GetWorldMuzzlePos(character, this.GetBasePoseMuzzlePos());
      Vector3 targetAimPos =  character.GetTargetAimPos(target, false, out bodyLocation);
      // Keeps the horizontal distance and the height difference, but swaps the horizontal
      // direction for the character's facing, so the rocket always leaves straight ahead. Example:
      // a target offset 3 across, 4 along and 1 up from the muzzle, with the character facing
      // along X, gives a horizontal distance of 5 and a new offset of 5 along X and 1 up.
      targetAimPos =          muzzlePos + MathUtil.ToXZY(MathUtil.ToXZ(character.Forward) * MathUtil.ToXZ(targetAimPos - muzzlePos).Length(), targetAimPos.Y - muzzlePos.Y);

      Vector3 dir =           MathUtil.SafeNormalize(targetAimPos - muzzlePos, character.Forward);
      // Only accuracy-based deviation applies here; the rocket has no fixed spread.
      dir =                   GetFireDir(character, dir, GetMaxInaccuracyAngle() * (1.0f - accuracy));      

      // The target object, or null when there is none, is handed to the projectile along with
      // range and damage.
      RPGProjectile.Spawn(character, target != null ? target.Object : null, muzzlePos, dir, range, damage);

      character.ApplyAimingPenalty(GetRecoil());
    }
  }
}
