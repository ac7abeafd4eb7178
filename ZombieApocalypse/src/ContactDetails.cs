/*
 * Provides a small menu of outbound contact links plus a Back entry, and arranges three character
 * portraits behind it. Each link opens its address through the operating system's default handler
 * and plays the menu select sound.
 */
namespace ZombieApocalypse {
    using System.Diagnostics;

    public class ContactDetails : BaseMenu {

        public ContactDetails() {
            // The items are added in display order: three external links first, then Back as a
            // plain menu item.
            this.Items.Add( MenuItem.CreateLink( GameImpl.Translate( "MENU_Email" ), new MenuItemSelected( this.OnEmail ) ) );
            this.Items.Add( MenuItem.CreateLink( GameImpl.Translate( "MENU_Blog" ), new MenuItemSelected( this.OnBlog ) ) );
            this.Items.Add( MenuItem.CreateLink( GameImpl.Translate( "MENU_IndieDB" ), new MenuItemSelected( this.OnIndieDB ) ) );
            this.Items.Add( new MenuItem( GameImpl.Translate( "HUD_Back" ), new MenuItemSelected( this.OnBack ) ) );
        }

        public override void Populate() {
            base.Populate();
            // Each portrait slot gets a character ID, a tint colour and a direction vector. All
            // three slots are set before SetupPanels and GeneratePortraits use them.
            PortraitGallery.Instance.SetPortrait( 0, "UNIQUEID_SarahSlaughter", new Microsoft.Xna.Framework.Color( 237, 107, 81 ), new Microsoft.Xna.Framework.Vector2( 0, -1 ) );
            PortraitGallery.Instance.SetPortrait( 1, "UNIQUEID_ClayParker", new Microsoft.Xna.Framework.Color( 126, 92, 189 ), new Microsoft.Xna.Framework.Vector2( 0, 1 ) );
            PortraitGallery.Instance.SetPortrait( 2, "UNIQUEID_CharlieCashman", new Microsoft.Xna.Framework.Color( 241, 174, 121 ), new Microsoft.Xna.Framework.Vector2( 0, -1 ) );
            PortraitGallery.Instance.SetupPanels( 0, 680, 40, 730, 420, 850, 390, 870 );
            PortraitGallery.Instance.GeneratePortraits();
        }

        public void OnEmail() {
            SoundManager.PlayMenuSound( SoundManager.SelectSound );
            // UseShellExecute = true hands the address to the operating system's registered
            // handler. Without it, Process.Start on .NET Core would try to run the address as an
            // executable.
            Process.Start( new ProcessStartInfo( "mailto:feedback@studio.example" ) { UseShellExecute = true } );
        }

        public void OnBlog() {
            SoundManager.PlayMenuSound( SoundManager.SelectSound );
            Process.Start( new ProcessStartInfo( "http://www.devblog.example" ) { UseShellExecute = true } );
        }

        public void OnIndieDB() {
            SoundManager.PlayMenuSound( SoundManager.SelectSound );
            Process.Start( new ProcessStartInfo( "http://www.indiedb.com/games/survivalist" ) { UseShellExecute = true } );
        }


        private void OnBack() {
            SoundManager.PlayMenuSound( SoundManager.SelectSound );
            // The menu-item path plays the select sound before closing. Back, the generic back
            // action, closes silently.
            this.Finished = true;
        }

        public override void Back() {
            this.Finished = true;
        }

    }
}
