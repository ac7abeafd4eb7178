/*
 * Implements the shotgun. Each shot spends one shell and fires eight pellets through FireBullet,
 * each along its own spread direction around a common aimed direction. Sound, muzzle flash and
 * recoil happen once per shot, not per pellet.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using CoreLib;

namespace ZombieApocalypse
{
  public class Shotgun : Gun
  {
    private static float  BulletHitForceAmount =   800.0f;
    private static float  MaxAimTime =             1.5f;

    private static int    EQUIPMENT_Shotgun =      StringUtil.JenkinsHash("EQUIPMENT_Shotgun");
    private static int    DESC_Shotgun =           StringUtil.JenkinsHash("DESC_Shotgun");

    /// <summary>
    /// Per-pellet deflection in degrees, three times the assault rifle's 5.
    /// </summary>
    private static float  Spread =                 15.0f;   //Degrees


    public override GameObjectType  GetGameObjectType()             { return GameObjectType.Shotgun; }
    public override SkinnedModelWrapper EquipedModel                { get { return Equipment.ShotgunEquipedModel; } }
    public override Texture2D       Icon                            { get { return Equipment.ShotgunIcon; } }
    public override AnimationVariation AnimationVariation           { get { return AnimationVariation.Shotgun; } }
    public override AmmoType        GetAmmoType()                   { return AmmoType.Shotgun; }
    public override int             GetMaxAmmo()                    { return 8; }
    public override float           GetRange()                      { return 5.0f; }
    public override float           GetWeight()                     { return 7.0f; }
    public override float           GetPrice()                      { return 10.0f; }
    public override Vector3         GetBasePoseMuzzlePos()          { return new Vector3(-1.5f, -0.1f, 1.375f); }
    public override SoundEffect     GetFireSound()                  { return SoundManager.ShotgunFireSound[MathUtil.Rand.Next(SoundManager.ShotgunFireSound.Length)]; }

    /// <summary>
    /// Damage per pellet. The 8 pellets together carry 8 × 0.15 = 1.2 before the character's
    /// firearms modifier, against the sniper rifle's 1.5 for a single bullet.
    /// </summary>
    public override float  GetDamage()                      { return 0.15f; }
    public override float  GetRecoil()                      { return 1.0f; }
    public override float  GetBulletHitForceAmount()        { return BulletHitForceAmount; }
    public override float  GetMaxAimTime()                  { return MaxAimTime; }


    public static Shotgun Spawn()
    {
      Shotgun shotgun = new Shotgun();
      shotgun.Init();
      return shotgun;
    }


    public Shotgun()
    {
    }


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      sb.Append(GameImpl.Translate(EQUIPMENT_Shotgun));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_Shotgun));
    }


    public override void OnFired(Character character, Target target, bool burst, bool assassinate, bool secret)
    {
      if (CurrentAmmo == 0)
        return;

      float accuracy =  assassinate ? 1.0f : character.GetAccuracy();
      float range =     this.GetRangeIncludingEffects(character);
      float damage =    this.GetDamage() * character.GetFirearmsDamageModifier();
      float forceAmount = this.GetBulletHitForceAmount();

      // One shell pays for the whole volley, however many pellets follow.
      CurrentAmmo--;

      InjuryLocation bodyLocation;
      Vector3 targetAimPos =  character.GetTargetAimPos(target, false, out bodyLocation);

      Vector3 muzzlePos, rayStartPos;
      GetMuzzlePosAndRayStartPos(character, ref targetAimPos, out rayStartPos, out muzzlePos);

      Vector3 dir =           MathUtil.SafeNormalize(targetAimPos - rayStartPos, character.Forward);
      // Accuracy deviation is applied once, to the shared centre direction, so poor accuracy
      // shifts the whole cone rather than each pellet.
      dir =                   GetFireDir(character, dir, GetMaxInaccuracyAngle() * (1.0f - accuracy));

      MuzzleFlashEffect.Spawn(muzzlePos);

      for (int ii = 0; ii < 8; ii++)
      {
        // Each pellet calls GetFireDir separately with the 15-degree spread, always starting from
        // the same centre direction.
        Vector3 spreadDir =   GetFireDir(character, dir, MathHelper.ToRadians(Spread));

        // Every pellet uses the larger ShotgunHitRadius, the body location from the single aim,
        // and the force value read once before the loop.
        FireBullet(character, rayStartPos, muzzlePos, spreadDir, range, damage, forceAmount, Character.ShotgunHitRadius, target, assassinate, secret, bodyLocation);
      }

      Session.Instance.SoundManager.PlaySound3D(GetFireSound(), rayStartPos);
      character.ApplyAimingPenalty(GetRecoil());
    }
  }
}
