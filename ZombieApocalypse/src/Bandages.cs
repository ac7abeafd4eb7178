/*
 * A stackable bandage item. Its price and bandage level are shared static values read by its
 * getters, and Spawn builds a stack of a given size.
 */
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class Bandages : Equipment
    {
        /// <summary>
        /// This is static and mutable, so changing it changes the price that every bandage reports
        /// through GetPrice.
        /// </summary>
        public static float Price = 5f;
        /// <summary>
        /// GetBandageLevel returns this value, which all bandage instances share.
        /// </summary>
        public static int BandageLevel = 5;

        public static int EQUIPMENT_Bandages = CoreLib.StringUtil.JenkinsHash("EQUIPMENT_Bandages");
        public static int DESC_Bandages = CoreLib.StringUtil.JenkinsHash("DESC_Bandages");

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.Bandages;
        }

        public override Texture2D Icon
        {
            get { return BandagesIcon; }
        }

        public override float GetWeight()
        {
            return 1f;
        }

        public override float GetPrice()
        {
            return Price;
        }

        public override int GetBandageLevel()
        {
            return BandageLevel;
        }

        public override void BuildDisplayName( StringBuilder sb, bool noStrangers )
        {
            sb.Append( GameImpl.Translate( EQUIPMENT_Bandages ) );
        }

        public override void BuildDescriptionString( StringBuilder sb )
        {
            sb.Append( GameImpl.Translate( DESC_Bandages ) );
        }

        public override ButtonPromptWidget GetInfoScreenButtonPrompt( Character character )
        {
            // Bandages show the use prompt on the info screen whatever the character.
            return Hud.Instance.ButtonPromptBar.BtnPromptUse;
        }

        public static Bandages Spawn( int count )
        {
            // The amount is set before Init runs, so Init works on an item that already holds its
            // count. For example, Spawn(3) returns an item whose amount is 3.
            var b = new Bandages();
            b.SetNewAmount( count );
            b.Init();
            return b;
        }
    }
}
