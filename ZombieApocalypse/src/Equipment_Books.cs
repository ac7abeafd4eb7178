/*
 * Defines skill-granting books. An abstract Book base fixes weight 1.0 and price 50.0 for every
 * subclass. Two concrete books add translated names and descriptions and report one skill effect
 * each. Each GetSkillEffects appends to a list the caller supplies, using the item's Amount as the
 * effect's value.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CoreLib;

namespace ZombieApocalypse
{
  public abstract class Book : Equipment
  {
    public override float           GetWeight()                           { return 1.0f; }
    public override float           GetPrice()                            { return 50.0f; }

    /// <summary>
    /// Protected, so only subclasses can be created. The concrete books below declare no
    /// constructors and rely on the implicit parameterless one.
    /// </summary>
    protected Book()
    {
    }
  }


  public class GunFetishistMagazine : Book
  {
    private static int  EQUIPMENT_GunFetishistMagazine = StringUtil.JenkinsHash("EQUIPMENT_GunFetishistMagazine");
    private static int  DESC_GunFetishistMagazine =      StringUtil.JenkinsHash("DESC_GunFetishistMagazine");


    public override GameObjectType  GetGameObjectType()                   { return GameObjectType.GunFetishistMagazine; }
    public override Texture2D       Icon                                  { get { return Equipment.GunFetishistMagazineIcon; } }


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      sb.Append(GameImpl.Translate(EQUIPMENT_GunFetishistMagazine));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_GunFetishistMagazine));
    }


    public override void GetSkillEffects(System.Collections.Generic.List<SkillEffect> skillEffects)
    {
      // Adds to the caller's list, which may already hold other effects, and never replaces them.
      // Amount is passed as the value, so a stack of 2 yields SkillEffect(Firearms, 2).
      skillEffects.Add(new SkillEffect(SkillType.Firearms, this.Amount));
    }
  }


  public class FarmingBook : Book
  {
    private static int  EQUIPMENT_FarmingBook =      StringUtil.JenkinsHash("EQUIPMENT_FarmingBook");
    private static int  DESC_FarmingBook =           StringUtil.JenkinsHash("DESC_FarmingBook");


    public override GameObjectType  GetGameObjectType()                   { return GameObjectType.FarmingBook; }
    public override Texture2D       Icon                                  { get { return Equipment.FarmingBookIcon; } }


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      sb.Append(GameImpl.Translate(EQUIPMENT_FarmingBook));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_FarmingBook));
    }


    public override void GetSkillEffects(System.Collections.Generic.List<SkillEffect> skillEffects)
    {
      // Same pattern as the magazine, for SkillType.Farming.
      skillEffects.Add(new SkillEffect(SkillType.Farming, this.Amount));
    }
  }
}
