/*
 * Shows the game-over screen with a title, a message and two side-by-side buttons: one to reload
 * the latest save and one to go to the main menu. Both buttons end the menu through Finished.
 * LoadLatestSave is set only by the reload choice, so together with Finished it tells which button
 * ended the menu. DrawImpl draws the widgets on a black background each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
    public class GameOverMenu : BaseMenu
    {
        #region Fields (1)

        /// <summary>
        /// This flag stays false when the menu is left through OnQuit and becomes true only in
        /// OnReload.
        /// </summary>
        public bool LoadLatestSave;

        #endregion Fields

        #region Constructors (1)

        public GameOverMenu()
        {
        }

        #endregion Constructors

        #region Methods (4)

        public override void Populate()
        {
            PortraitGallery.Instance.ClearPortraits();

            var game = GameImpl.Instance;
            var screenSize = game.GetScreenSize();
            float yPos = 200 * game.OldCoordinateConverter;

            WidgetText title = new WidgetText(GameImpl.Translate("MENU_GameOver"), Widget.StyleType.Default);
            title.ScaleFactor = 1.5f;
            title.MaxWidth = 500 * game.OldCoordinateConverter;
            title.Justify = GameStringUtil.Justify.Centre;
            title.LocalOffset = new Vector2(screenSize.X * 0.5f - title.Size.X * 0.5f, yPos);
            yPos += 100 * game.OldCoordinateConverter;

            WidgetText body = new WidgetText(GameImpl.Translate("MENU_JoeWheelerDied"), Widget.StyleType.Default);
            body.MaxWidth = 500 * game.OldCoordinateConverter;
            body.Justify = GameStringUtil.Justify.Centre;
            body.LocalOffset = new Vector2(screenSize.X * 0.5f - body.Size.X * 0.5f, yPos);
            yPos += 100 * game.OldCoordinateConverter;

            ButtonWidget yes = new ButtonWidget(GameImpl.Translate("HUD_LoadLatestSavegame"), InputFunction.Menu_MainAction, OnReload);
            // The main-menu button is bound to Menu_Back rather than the main action, so each
            // choice has its own input.
            ButtonWidget no = new ButtonWidget(GameImpl.Translate("HUD_MainMenu"), InputFunction.Menu_Back, OnQuit);
            // Both buttons, with a gap of twice DefaultSpacing between them, are centred as one
            // row. For example, widths of 300 and 200, spacing 10 and a 1280 screen give xPos =
            // 640 - (300 + 20 + 200) / 2 = 380. The second button then starts at 380 + 300 + 20 =
            // 700.
            float xPos = screenSize.X * 0.5f - (yes.Size.X + Widget.DefaultSpacing * 2.0f + no.Size.X) * 0.5f;
            yes.LocalOffset = new Vector2(xPos, yPos);
            xPos += yes.Size.X + Widget.DefaultSpacing * 2.0f;
            no.LocalOffset = new Vector2(xPos, yPos);

            AddChild(title);
            AddChild(body);
            AddChild(yes);
            AddChild(no);
        }

        private void OnReload()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            Finished = true;
            // LoadLatestSave is set together with Finished, so the reload choice is already
            // recorded once the menu reports it has finished.
            LoadLatestSave = true;
        }

        private void OnQuit()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            // LoadLatestSave keeps its value here, which is false unless OnReload ran.
            Finished = true;
        }

        public override void DrawImpl(GraphicsDevice graphicsDevice)
        {
            GameImpl g = GameImpl.Instance;
            SpriteBatch spriteBatch = g.SpriteBatch;

            // Opaque black background, then the buttons and texts, then presentation with
            // Transition.
            DrawBackgroundCol(graphicsDevice, Color.Black);
            DrawMenuOptions(graphicsDevice);

            g.DrawToBackBuffer(Transition);
        }

        #endregion Methods
    }
}
