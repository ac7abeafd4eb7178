/*
 * Shows the sound error as a black menu with a title, a wrapped description and an OK button under
 * the description's measured height. Choosing OK marks both the sound error message and the media
 * player error message as shown in the game, plays the select sound and sets Finished.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
    public class SoundErrorMenu : BaseMenu
    {
        #region Constructors (1)

        public SoundErrorMenu()
        {
        }

        #endregion Constructors

        #region Methods (3)

        public override void Populate()
        {
            PortraitGallery.Instance.ClearPortraits();

            var game = GameImpl.Instance;
            var screenSize = game.GetScreenSize();
            float yPos = 200 * game.OldCoordinateConverter;

            WidgetText title = new WidgetText(GameImpl.Translate("MENU_SoundErrorTitle"), Widget.StyleType.Default);
            title.ScaleFactor = 1.5f;
            // The wrap width is three quarters of the screen width, for example 960 on a 1280-wide
            // screen.
            title.MaxWidth = screenSize.X * 0.75f;
            title.Justify = GameStringUtil.Justify.Centre;
            title.LocalOffset = new Vector2(screenSize.X * 0.5f - title.Size.X * 0.5f, yPos);
            yPos += 100 * game.OldCoordinateConverter;

            WidgetText body = new WidgetText(GameImpl.Translate("MENU_SoundErrorDesc"), Widget.StyleType.Default);
            body.MaxWidth = screenSize.X * 0.75f;
            body.Justify = GameStringUtil.Justify.Centre;
            body.LocalOffset = new Vector2(screenSize.X * 0.5f - body.Size.X * 0.5f, yPos);
            // The button goes below the description's real height plus 70 scaled units. A 120-high
            // description at y = 300 with a converter of 1 puts it at 490.
            yPos += body.Size.Y;
            yPos += 70 * game.OldCoordinateConverter;

            ButtonWidget ok = new ButtonWidget(GameImpl.Translate("HUD_OK"), InputFunction.Menu_MainAction, OnQuit);
            ok.LocalOffset = new Vector2(screenSize.X * 0.5f - ok.Size.X * 0.5f, yPos);

            AddChild(title);
            AddChild(body);
            AddChild(ok);
        }

        private void OnQuit()
        {
            GameImpl.Instance.SoundErrorMessageShown = true;
            // The media player error flag is set here as well, alongside the sound error flag.
            GameImpl.Instance.MediaPlayerErrorMessageShown = true;
            // Both flags are set before the sound plays and before Finished is set.
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            Finished = true;
        }

        public override void DrawImpl(GraphicsDevice graphicsDevice)
        {
            GameImpl g = GameImpl.Instance;
            SpriteBatch spriteBatch = g.SpriteBatch;

            // Black background, then the widgets, then presentation with the Transition value.
            DrawBackgroundCol(graphicsDevice, Color.Black);
            DrawMenuOptions(graphicsDevice);

            g.DrawToBackBuffer(Transition);
        }

        #endregion Methods
    }
}
