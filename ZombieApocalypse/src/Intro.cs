/*
 * Shows a four-line intro that types itself out one character per update, pausing for HoldTime
 * after each line. After the pause on the last line a Continue prompt bar appears, and the next
 * main-action or click press sets Finished so the base class fades the screen out. A press before
 * the bar appears jumps straight to the fully typed end. Drawing centres the whole text block and
 * passes Transition on so the scene fades.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    class Intro : BaseMenu
    {
        /// <summary>
        /// Translation keys; each line is translated again wherever it is measured, typed or drawn.
        /// </summary>
        private String[] Lines = new String[] { "INTRO_Line1", "INTRO_Line2", "INTRO_Line3", "INTRO_Line4" };

        /// <summary>
        /// Pause after a line is fully typed, in GameImpl.FrameTime units.
        /// </summary>
        private static float HoldTime = 1.0f;
        /// <summary>
        /// Gap added between lines in both measuring and drawing, so the centred block and the
        /// drawn text line up.
        /// </summary>
        private static float LineSpaceHeight = 26.0f;
        private float HoldTimer;
        private int CurrentLine;
        private int CurrentChar;

        /// <summary>
        /// Replaces the base input handling and consumes every input. The first press jumps to the
        /// end: the last line is fully typed and HoldTimer already equals HoldTime, so the next
        /// update creates the prompt bar. A press once the bar exists finishes the intro.
        /// </summary>
        public override bool HandleInput(Input input)
        {
            if (input.IsJustPressed(InputFunction.Menu_MainAction) || input.IsJustPressed(InputFunction.Menu_Click))
            {
                if (BtnPromptBar != null)
                {
                    Finished = true;
                }
                else
                {
                    CurrentLine = Lines.Length - 1;
                    CurrentChar = GameImpl.Translate(Lines[CurrentLine]).Length;
                    HoldTimer = HoldTime;
                }
            }
            return true;
        }

        public override void UpdateImpl()
        {
            base.UpdateImpl();

            // A 40-character line takes 40 updates to type; HoldTimer then counts up to HoldTime
            // before the next line starts at character 0.
            if (CurrentChar < GameImpl.Translate(Lines[CurrentLine]).Length)
            {
                CurrentChar++;
            }
            else
            {
                if (CurrentLine < Lines.Length - 1)
                {
                    HoldTimer += GameImpl.FrameTime;
                    if (HoldTimer >= HoldTime)
                    {
                        CurrentLine++;
                        CurrentChar = 0;
                        HoldTimer = 0.0f;
                    }
                }
                else
                {
                    // On the last line the prompt bar appears once the hold has elapsed; HoldTimer
                    // is not reset in this branch.
                    HoldTimer += GameImpl.FrameTime;
                    if (HoldTimer >= HoldTime)
                    {
                        BtnPromptBar = new ButtonPromptBarWidget();
                        BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_Continue"), InputFunction.Menu_MainAction));
                    }
                }
            }
        }

        public override void DrawImpl(GraphicsDevice graphicsDevice)
        {
            GameImpl game = GameImpl.Instance;
            SpriteBatch sb = game.SpriteBatch;
            graphicsDevice.SetRenderTarget(game.EntireSceneRenderTarget);
            graphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);

            // Every line is measured, visible or not, so the block is centred on its final size
            // and does not shift as lines appear; lines wrap at half the viewport width.
            float colWidth = graphicsDevice.Viewport.Width * 0.5f;
            float longestWidth = 0.0f;
            float totalHeight = 0.0f;
            for (int i = 0; i < Lines.Length; i++)
            {
                String str = GameImpl.Translate(Lines[i]);
                Microsoft.Xna.Framework.Vector2 strSize = GameStringUtil.MeasureString(game.Miramonte, str, colWidth);
                longestWidth = Math.Max(longestWidth, strSize.X);
                totalHeight += strSize.Y;
                if (i < Lines.Length - 1)
                {
                    totalHeight += LineSpaceHeight;
                }
            }

            Microsoft.Xna.Framework.Vector2 pos = new Microsoft.Xna.Framework.Vector2(graphicsDevice.Viewport.Width * 0.5f - longestWidth * 0.5f, graphicsDevice.Viewport.Height * 0.5f - totalHeight * 0.5f);

            sb.Begin();
            float offsetY = 0.0f;
            for (int i = 0; i <= CurrentLine; i++)
            {
                String str = GameImpl.Translate(Lines[i]);
                // Earlier lines are drawn whole; the current line shows the typed fraction, so 10
                // of 40 characters gives 0.25.
                float fraction = i < CurrentLine ? 1.0f : CurrentChar / (float)str.Length;
                Microsoft.Xna.Framework.Vector2 strSize = GameStringUtil.DrawString(sb, game.Miramonte, str, colWidth, new Microsoft.Xna.Framework.Vector2(pos.X, pos.Y + offsetY), Microsoft.Xna.Framework.Color.White, GameStringUtil.Justify.Left, fraction);
                offsetY += strSize.Y;
                if (i < Lines.Length - 1)
                {
                    offsetY += LineSpaceHeight;
                }
            }
            sb.End();

            DrawButtonPromptBar(graphicsDevice);

            // The fade level goes to DrawToBackBuffer, where BaseMenu.DrawImpl passes a fixed 1.
            game.DrawToBackBuffer(Transition);
        }
    }
}
