/*
 * Pistol is the concrete Gun type for the pistol. It returns fixed stats, shared model, icon and
 * sound assets, and localized name and description text. Spawn builds a pistol and runs Init on it
 * before handing it out.
 */
namespace ZombieApocalypse {
  using CoreLib;
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Audio;
  using System.Text;

  public class Pistol : Gun {
    public override GameObjectType GetGameObjectType() {
      return GameObjectType.Pistol;
    }

    public override SkinnedModelWrapper EquipedModel {
      get {
        return Equipment.PistolEquipedModel;
      }
    }

    public override Microsoft.Xna.Framework.Graphics.Texture2D Icon {
      get {
        return Equipment.PistolIcon;
      }
    }

    public override AnimationVariation AnimationVariation {
      get { return AnimationVariation.Pistol; }
    }

    public override AmmoType GetAmmoType() {
      return AmmoType.Pistol;
    }

    public override int GetMaxAmmo() {
      return 7;
    }

    public override float GetRange() {
      return 6f;
    }

    public override float GetWeight() {
      return 2.5f;
    }

    public override float GetPrice() {
      return 5;
    }

    public override Vector3 GetBasePoseMuzzlePos() {
      return new Vector3(-0.93f, -0.085f, 1.375f);
    }

    public override SoundEffect GetFireSound() {
      // A fire sound is chosen at random for each shot. Rand.Next(Length) gives an index from 0 to
      // Length - 1, so the shared array must not be empty.
      return SoundManager.PistolFireSound[MathUtil.Rand.Next(SoundManager.PistolFireSound.Length)];
    }

    public override float GetDamage() {
      return 0.2f;
    }

    public override float GetRecoil() {
      return 0.125f;
    }

    public override float GetMaxAimTime() {
      return MaxAimTime;
    }

    public override float GetAimPenaltyWhenMoving() {
      return AimPenaltyWhenMoving;
    }

    public static Pistol Spawn() {
      Pistol pistol = new Pistol();
      // Init runs before Spawn returns, so callers never receive a pistol that has skipped it.
      pistol.Init();
      return pistol;
    }

    /// <summary>
    /// These static fields are shared by every pistol, so changing one changes the aim behaviour of
    /// all of them at once.
    /// </summary>
    public static float MaxAimTime = 1;
    public static float AimPenaltyWhenMoving = 0.125f;

    #region LANGUAGE

    /// <summary>
    /// The hashes are computed once, when the type initializes, and serve as the keys for
    /// Translate.
    /// </summary>
    private static readonly int EQUIPMENT_Pistol = StringUtil.JenkinsHash("EQUIPMENT_Pistol");
    private static readonly int DESC_Pistol = StringUtil.JenkinsHash("DESC_Pistol");

    /// <summary>
    /// The noStrangers flag is ignored here, so the name is the same either way.
    /// </summary>
    public override void BuildDisplayName(StringBuilder sb, bool noStrangers) {
      sb.Append(GameImpl.Translate(EQUIPMENT_Pistol));
    }

    public override void BuildDescriptionString(StringBuilder sb) {
      sb.Append(GameImpl.Translate(DESC_Pistol));
    }

    #endregion LANGUAGE

  }
}
