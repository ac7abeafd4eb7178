/*
 * Title screen that draws the menu background, then a centred "press start" prompt at 1.5 times
 * the outlined font's default scale. The prompt sits at half the viewport width and 62.5% of its
 * height, and DrawToBackBuffer is then called with the screen's Transition.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
    class StartScreen : BaseMenu
    {
        /// <summary>
        /// Translated once when the screen is constructed, so a later language change does not
        /// alter this instance's text.
        /// </summary>
        private string MENU_PressStart = GameImpl.Translate("MENU_PressStart");

        public override void UpdateImpl()
        {
            base.UpdateImpl();
        }

        public override void DrawImpl(GraphicsDevice graphicsDevice)
        {
            var gameImpl = GameImpl.Instance;
            SpriteBatch spriteBatch = gameImpl.SpriteBatch;

            DrawBackground(graphicsDevice);

            // For an 800 by 600 viewport this gives (400, 375); centre justification with the full
            // viewport width as maxWidth keeps the text centred on that x.
            Vector2 position = new Vector2(graphicsDevice.Viewport.Width * 0.5f,
                graphicsDevice.Viewport.Height * 0.625f);
            
            spriteBatch.Begin();

            GameStringUtil.DrawString(spriteBatch, gameImpl.MiramonteOutlinedDouble, MENU_PressStart, graphicsDevice.Viewport.Width,
                position, Color.White, GameStringUtil.Justify.Centre, 1.0f,
                GameImpl.MiramonteOutlinedDoubleDefaultScale * 1.5f);

            spriteBatch.End();

            gameImpl.DrawToBackBuffer(Transition);
        }
    }
}
