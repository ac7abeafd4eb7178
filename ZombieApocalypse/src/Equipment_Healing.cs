/*
 * Defines consumable and utility items: a rag usable as a bandage, matches, two foods and vodka.
 * Each class fixes weight, price and icon as constants and appends translated name and description
 * text from hashed keys. Food and drink values are fractions of Sun.DayLengthSecs, so they change
 * with the day length rather than being fixed seconds.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CoreLib;

namespace ZombieApocalypse
{
  public class Rag : Equipment
  {
    /// <summary>
    /// Public, static and mutable. Every Rag reads this one value through GetBandageLevel on each
    /// call, so changing it affects all rags at once, including ones already held.
    /// </summary>
    public static int BandageLevel =           0;
    private static int  EQUIPMENT_Rag =        StringUtil.JenkinsHash("EQUIPMENT_Rag");
    private static int  DESC_Rag =             StringUtil.JenkinsHash("DESC_Rag");


    public override GameObjectType  GetGameObjectType()                       { return GameObjectType.Rag; }
    public override Texture2D       Icon                                      { get { return Equipment.RagIcon; } }
    public override float           GetWeight()                               { return 0.1f; }
    public override float           GetPrice()                                { return 0.0625f; }
    public override int             GetBandageLevel()                         { return BandageLevel; }


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      sb.Append(GameImpl.Translate(EQUIPMENT_Rag));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_Rag));
    }


    public override ButtonPromptWidget GetInfoScreenButtonPrompt(Character character)
    {
      // Returns the shared prompt instance from the HUD's prompt bar rather than creating a
      // widget.
      return Hud.Instance.ButtonPromptBar.BtnPromptUseAsBandage;
    }
  }


  public class Matches : Equipment
  {
    /// <summary>
    /// Matches has no Spawn helper, and neither constructor calls Init. The amount form sets the
    /// stack size through SetNewAmount.
    /// </summary>
    public Matches()
    {
    }


    public Matches(int amount)
    {
      this.SetNewAmount(amount);
    }


    public override GameObjectType  GetGameObjectType()                   { return GameObjectType.Matches; }
    public override Texture2D       Icon                                  { get { return Equipment.MatchesIcon; } }
    public override float           GetWeight()                           { return 0.01f; }
    public override float           GetPrice()                            { return 0.25f; }


    /// <summary>
    /// These are declared after the members that use them. As static field initializers they run
    /// before any instance can be created, so their position does not matter.
    /// </summary>
    private static int  EQUIPMENT_Matches =     StringUtil.JenkinsHash("EQUIPMENT_Matches");
    private static int  DESC_Matches =          StringUtil.JenkinsHash("DESC_Matches");


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      sb.Append(GameImpl.Translate(EQUIPMENT_Matches));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_Matches));
    }
  }


  public class Crisps : Equipment
  {
    private static int  EQUIPMENT_Crisps =      StringUtil.JenkinsHash("EQUIPMENT_Crisps");
    private static int  DESC_Crisps =           StringUtil.JenkinsHash("DESC_Crisps");


    public override GameObjectType  GetGameObjectType()                   { return GameObjectType.Crisps; }
    public override Texture2D       Icon                                  { get { return Equipment.CrispsIcon; } }
    public override float           GetWeight()                           { return 0.5f; }
    public override float           GetPrice()                            { return 1.0f; }
    /// <summary>
    /// A quarter of a day's length in seconds. For example, a 600-second day gives 150.
    /// </summary>
    public override float           GetNuitrition()                       { return Sun.DayLengthSecs * 0.25f; }


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      sb.Append(GameImpl.Translate(EQUIPMENT_Crisps));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_Crisps));
    }
  }


  public class CannedFood : Equipment
  {
    private static int  EQUIPMENT_CannedFood =  StringUtil.JenkinsHash("EQUIPMENT_CannedFood");
    private static int  DESC_CannedFood =       StringUtil.JenkinsHash("DESC_CannedFood");


    public override GameObjectType  GetGameObjectType()                   { return GameObjectType.CannedFood; }
    public override Texture2D       Icon                                  { get { return Equipment.CannedFoodIcon; } }
    public override float           GetWeight()                           { return 1.0f; }
    public override float           GetPrice()                            { return 2.0f; }
    /// <summary>
    /// Three times the crisps value (0.75 against 0.25 of a day), at twice the crisps' weight and
    /// price.
    /// </summary>
    public override float           GetNuitrition()                       { return Sun.DayLengthSecs * 0.75f; }


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      sb.Append(GameImpl.Translate(EQUIPMENT_CannedFood));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_CannedFood));
    }
  }


  public class Vodka : Equipment
  {
    private static int  EQUIPMENT_Vodka =     StringUtil.JenkinsHash("EQUIPMENT_Vodka");
    private static int  DESC_Vodka =          StringUtil.JenkinsHash("DESC_Vodka");


    public override GameObjectType  GetGameObjectType()                   { return GameObjectType.Vodka; }
    public override Texture2D       Icon                                  { get { return Equipment.VodkaIcon; } }
    public override float           GetWeight()                           { return 2.0f; }
    public override float           GetPrice()                            { return 2.0f; }
    /// <summary>
    /// Negative: minus a quarter of a day's length. The water figure this item reports is a loss,
    /// unlike the positive nutrition of the foods.
    /// </summary>
    public override float           GetWater()                            { return -Sun.DayLengthSecs * 0.25f; }


    public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
    {
      sb.Append(GameImpl.Translate(EQUIPMENT_Vodka));
    }


    public override void BuildDescriptionString(StringBuilder sb)
    {
      sb.Append(GameImpl.Translate(DESC_Vodka));
    }
  }
}
