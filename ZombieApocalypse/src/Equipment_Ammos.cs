/*
 * Defines the five ammunition item types. Each is a small Ammo subclass that fixes its object
 * type, ammo type, weight, price and icon as constants, and adds translated name and description
 * text. Each class hashes a pair of string keys into int keys when the type is first initialized.
 * BuildDisplayName and BuildDescriptionString pass those keys to GameImpl.Translate and append the
 * result to the caller's StringBuilder. An instance is made either through Spawn, which constructs
 * with an amount and then calls Init, or through a bare constructor. Only Spawn calls Init, so
 * code that constructs directly does not get that call.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CoreLib;

namespace ZombieApocalypse
{
  public class PistolAmmo : Ammo
  {
    /// <summary>
    /// Hashed translation key for the display name. The text is looked up through
    /// GameImpl.Translate on every BuildDisplayName call, so no translated string is cached here.
    /// </summary>
    private static int  EQUIPMENT_PistolAmmo =   StringUtil.JenkinsHash("EQUIPMENT_PistolAmmo");
    private static int  DESC_PistolAmmo =        StringUtil.JenkinsHash("DESC_PistolAmmo");


    public override GameObjectType  GetGameObjectType()                 { return GameObjectType.PistolAmmo; }
    /// <summary>
    /// GetAmmoType is what ties this item to guns whose own GetAmmoType returns AmmoType.Pistol.
    /// Weight 0.04 and price 0.0625 are flat constants, and this class does not scale them by the
    /// amount.
    /// </summary>
    public override AmmoType        GetAmmoType()                       { return AmmoType.Pistol; }
    public override float           GetWeight()                         { return 0.04f; }
    public override float           GetPrice()                          { return 0.0625f; }
    public override Texture2D       Icon                                { get { return Equipment.PistolAmmoIcon; } }


    /// <summary>
    /// Constructs with the given amount and calls Init before returning, so the caller never sees
    /// an uninitialized object. Every ammo class below follows the same order.
    /// </summary>
    public static PistolAmmo Spawn(int amount)
    {
      PistolAmmo equipment = new PistolAmmo(amount);
      equipment.Init();
      return equipment;
    }


    /// <summary>
    /// Leaves the amount at Ammo's default. Like the other constructor, it does not call Init.
    /// </summary>
    public PistolAmmo()
    {
    }


    public PistolAmmo(int amount)
    {
      // Sets the stack size through SetNewAmount rather than a direct field write. This is the
      // same method Matches and MolotovCocktail use.
      this.SetNewAmount(amount);
    }


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      // Appends the translated name without clearing sb, so the name can follow text the caller
      // already wrote.
      sb.Append(GameImpl.Translate(EQUIPMENT_PistolAmmo));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_PistolAmmo));
    }
  }


  public class ShotgunShell : Ammo
  {
    private static int  EQUIPMENT_ShotgunAmmo =   StringUtil.JenkinsHash("EQUIPMENT_ShotgunAmmo");
    private static int  DESC_ShotgunAmmo =        StringUtil.JenkinsHash("DESC_ShotgunAmmo");


    public override GameObjectType  GetGameObjectType()                 { return GameObjectType.ShotgunShell; }
    public override AmmoType        GetAmmoType()                       { return AmmoType.Shotgun; }
    /// <summary>
    /// 0.1 per shell against the pistol round's 0.04, and double the pistol price at 0.125.
    /// </summary>
    public override float           GetWeight()                         { return 0.1f; }
    public override float           GetPrice()                          { return 0.125f; }
    public override Texture2D       Icon                                { get { return Equipment.ShotgunAmmoIcon; } }


    public static ShotgunShell Spawn(int amount)
    {
      ShotgunShell equipment = new ShotgunShell(amount);
      equipment.Init();
      return equipment;
    }


    public ShotgunShell()
    {
    }


    public ShotgunShell(int amount)
    {
      this.SetNewAmount(amount);
    }


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      sb.Append(GameImpl.Translate(EQUIPMENT_ShotgunAmmo));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_ShotgunAmmo));
    }
  }


  public class AssaultRifleAmmo : Ammo
  {
    private static int  EQUIPMENT_AssaultRifleAmmo =   StringUtil.JenkinsHash("EQUIPMENT_AssaultRifleAmmo");
    private static int  DESC_AssaultRifleAmmo =        StringUtil.JenkinsHash("DESC_AssaultRifleAmmo");


    public override GameObjectType  GetGameObjectType()                 { return GameObjectType.AssaultRifleAmmo; }
    public override AmmoType        GetAmmoType()                       { return AmmoType.AssaultRifle; }
    public override float           GetWeight()                         { return 0.05f; }
    /// <summary>
    /// Same price as a shotgun shell, 0.125, but lighter at 0.05.
    /// </summary>
    public override float           GetPrice()                          { return 0.125f; }
    public override Texture2D       Icon                                { get { return Equipment.AssaultRifleAmmoIcon; } }


    public static AssaultRifleAmmo Spawn(int amount)
    {
      AssaultRifleAmmo equipment = new AssaultRifleAmmo(amount);
      equipment.Init();
      return equipment;
    }


    public AssaultRifleAmmo()
    {
    }


    public AssaultRifleAmmo(int amount)
    {
      this.SetNewAmount(amount);
    }


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      sb.Append(GameImpl.Translate(EQUIPMENT_AssaultRifleAmmo));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_AssaultRifleAmmo));
    }
  }


  public class SniperRifleAmmo : Ammo
  {
    private static int  EQUIPMENT_SniperRifleAmmo =   StringUtil.JenkinsHash("EQUIPMENT_SniperRifleAmmo");
    private static int  DESC_SniperRifleAmmo =        StringUtil.JenkinsHash("DESC_SniperRifleAmmo");


    public override GameObjectType  GetGameObjectType()                 { return GameObjectType.SniperRifleAmmo; }
    public override AmmoType        GetAmmoType()                       { return AmmoType.SniperRifle; }
    public override float           GetWeight()                         { return 0.0625f; }
    /// <summary>
    /// Twice the assault rifle round's price: 0.25 against 0.125.
    /// </summary>
    public override float           GetPrice()                          { return 0.25f; }
    public override Texture2D       Icon                                { get { return Equipment.SniperRifleAmmoIcon; } }


    public static SniperRifleAmmo Spawn(int amount)
    {
      SniperRifleAmmo equipment = new SniperRifleAmmo(amount);
      equipment.Init();
      return equipment;
    }


    public SniperRifleAmmo()
    {
    }


    public SniperRifleAmmo(int amount)
    {
      this.SetNewAmount(amount);
    }


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      sb.Append(GameImpl.Translate(EQUIPMENT_SniperRifleAmmo));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_SniperRifleAmmo));
    }
  }


  public class RPGAmmo : Ammo
  {
    private static int  EQUIPMENT_RPGAmmo =   StringUtil.JenkinsHash("EQUIPMENT_RPGAmmo");
    private static int  DESC_RPGAmmo =        StringUtil.JenkinsHash("DESC_RPGAmmo");


    public override GameObjectType  GetGameObjectType()                 { return GameObjectType.RPGAmmo; }
    public override AmmoType        GetAmmoType()                       { return AmmoType.RPG; }
    /// <summary>
    /// By far the heaviest and dearest ammo. Weight 5.0 is 125 times a pistol round's 0.04, and
    /// price 10.0 is 160 times its 0.0625.
    /// </summary>
    public override float           GetWeight()                         { return 5.0f; }
    public override float           GetPrice()                          { return 10.0f; }
    public override Texture2D       Icon                                { get { return Equipment.RPGAmmoIcon; } }


    /// <summary>
    /// As in the other ammo classes, the amount is applied in the constructor before Init runs.
    /// </summary>
    public static RPGAmmo Spawn(int amount)
    {
      RPGAmmo equipment = new RPGAmmo(amount);
      equipment.Init();
      return equipment;
    }


    public RPGAmmo()
    {
    }


    public RPGAmmo(int amount)
    {
      this.SetNewAmount(amount);
    }


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      sb.Append(GameImpl.Translate(EQUIPMENT_RPGAmmo));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_RPGAmmo));
    }
  }
}
