/*
 * Shows a black full-screen menu with a large centred title, a centred message below it and a
 * single OK button, stacked down from a fixed starting height. Populate builds and positions the
 * three widgets, DrawImpl paints them over a black background each frame, and OnQuit runs when the
 * OK button is chosen, playing the select sound and setting Finished.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
    public class DemoTimeoutMenu : BaseMenu
    {
        #region Constructors (1)

        public DemoTimeoutMenu()
        {
        }

        #endregion Constructors

        #region Methods (3)

        public override void Populate()
        {
            PortraitGallery.Instance.ClearPortraits();

            var game = GameImpl.Instance;
            var screenSize = game.GetScreenSize();
            // Layout distances are written in an older coordinate space and scaled by
            // OldCoordinateConverter; each row moves down a fixed 100 scaled units whatever the
            // text's height.
            float yPos = 200 * game.OldCoordinateConverter;

            WidgetText title = new WidgetText(GameImpl.Translate("MENU_DemoOver"), Widget.StyleType.Default);
            title.ScaleFactor = 1.5f;
            title.MaxWidth = 500 * game.OldCoordinateConverter;
            title.Justify = GameStringUtil.Justify.Centre;
            // The title is centred horizontally from its measured width. For example, a 1280-wide
            // screen and a 400-wide title give X = 640 - 200 = 440. ScaleFactor and MaxWidth are
            // set before Size is read.
            title.LocalOffset = new Vector2(screenSize.X * 0.5f - title.Size.X * 0.5f, yPos);
            yPos += 100 * game.OldCoordinateConverter;

            WidgetText body = new WidgetText(GameImpl.Translate("MENU_BuyTheFullGame"), Widget.StyleType.Default);
            body.MaxWidth = 500 * game.OldCoordinateConverter;
            body.Justify = GameStringUtil.Justify.Centre;
            body.LocalOffset = new Vector2(screenSize.X * 0.5f - body.Size.X * 0.5f, yPos);
            yPos += 100 * game.OldCoordinateConverter;

            // The button is bound to the main-action input, and OnQuit is its callback.
            ButtonWidget ok = new ButtonWidget(GameImpl.Translate("HUD_OK"), InputFunction.Menu_MainAction, OnQuit);
            ok.LocalOffset = new Vector2(screenSize.X * 0.5f - ok.Size.X * 0.5f, yPos);

            AddChild(title);
            AddChild(body);
            AddChild(ok);
        }

        private void OnQuit()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            // OnQuit signals completion only through Finished and changes no other game state.
            Finished = true;
        }

        public override void DrawImpl(GraphicsDevice graphicsDevice)
        {
            GameImpl g = GameImpl.Instance;
            SpriteBatch spriteBatch = g.SpriteBatch;

            // The background is cleared to black before the widgets are drawn. The frame is then
            // presented with the current Transition value.
            DrawBackgroundCol(graphicsDevice, Color.Black);
            DrawMenuOptions(graphicsDevice);

            g.DrawToBackBuffer(Transition);
        }

        #endregion Methods
    }
}
