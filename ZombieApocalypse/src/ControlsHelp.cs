/*
 * Shows a two-page gamepad controls help screen, one page for direct control and one for fly mode,
 * each with its own background texture and translated labels at fixed layout positions.
 * CurrentPage is the state both halves share. HandleInput flips it on the CommandMode button and
 * rebuilds the prompt bar through BuildPromptBar. DrawImpl reads it every frame to pick the
 * background and the set of labels. Most labels go through DrawStringAboveLine, which scales
 * layout coordinates and lifts text that would pass a given bottom line; click, main action or
 * back input marks the screen Finished.
 */
using System;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    /// <summary>
    /// Uses inherited members for closing, prompts and transitions: Finished, Transition,
    /// BtnPromptBar, DrawBackgroundTex and DrawButtonPromptBar.
    /// </summary>
    class ControlsHelp : BaseMenu
    {
        /// <summary>
        /// The two help pages. BuildPromptBar, HandleInput and DrawImpl each switch over both
        /// values, so a third value would need a case in all three; an unmatched value draws no
        /// background and no page labels.
        /// </summary>
        private enum Page
        {
            DirectControl,
            Fly
        };

        /// <summary>
        /// Starts on the direct-control page for each new instance and changes only through the
        /// CommandMode branch of HandleInput.
        /// </summary>
        private Page CurrentPage = Page.DirectControl;

        public ControlsHelp()
        {
            // Built here so the bar exists before the first draw; it is rebuilt on every page
            // change.
            BuildPromptBar();
        }
        
        /// <summary>
        /// Makes a new prompt bar with a CommandMode prompt, labelled with the page that button
        /// switches to, followed by a Back prompt.
        /// </summary>
        private void BuildPromptBar()
        {
            // A new widget is made on every call, so the old page's prompts are dropped rather
            // than added to.
            BtnPromptBar = new ButtonPromptBarWidget();

            switch (CurrentPage)
            {
                case Page.DirectControl:
                    // On the direct-control page the prompt names fly mode, because pressing
                    // CommandMode goes there; the Fly case below mirrors this.
                    BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_FlyMode"),
                        InputFunction.CommandMode));
                    break;
                case Page.Fly:
                    BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_DirectControlMode"),
                        InputFunction.CommandMode));
                    break;
            }
            
            // Added after the switch, so both pages show Back after their page-switch prompt.
            BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_Back"),
                InputFunction.Menu_Back));
        }

        /// <summary>
        /// Returns true when it switches page or closes the screen; any other input goes to the
        /// base HandleInput.
        /// </summary>
        public override bool HandleInput(Input input)
        {
            // Example: on DirectControl, a CommandMode press sets Fly, rebuilds the bar so its
            // prompt now names direct-control mode, and returns before the close checks below run.
            if (input.IsJustPressed(InputFunction.CommandMode))
            {
                switch (CurrentPage)
                {
                    case Page.DirectControl:
                        CurrentPage = Page.Fly;
                        break;
                    case Page.Fly:
                        CurrentPage = Page.DirectControl;
                        break;
                }
                
                // Needed because the page prompt's label depends on CurrentPage; without it the
                // bar would keep naming the page just left.
                BuildPromptBar();
                return true;
            }

            // Any of these three inputs closes the screen; setting Finished is the only closing
            // step, and CurrentPage is left as it is.
            if (input.IsJustPressed(InputFunction.Menu_Click) ||
                input.IsJustPressed(InputFunction.Menu_MainAction) ||
                input.IsJustPressed(InputFunction.Menu_Back))
            {
                Finished = true;
                return true;
            }

            return base.HandleInput(input);
        }

        /// <summary>
        /// Does the same as the Menu_Back input in HandleInput: it only sets Finished.
        /// </summary>
        public override void Back()
        {
            Finished = true;
        }

        /// <summary>
        /// Each label key is hashed once, when the type initialises. The int is passed to
        /// GameImpl.Translate in place of the key string, so DrawImpl does no hashing per frame.
        /// Shoulders, Start and Back are shared by both pages; HoldStart appears only in cheat
        /// mode.
        /// </summary>
        private static int GAMEPAD_Shoulders = StringUtil.JenkinsHash("GAMEPAD_Shoulders");
        private static int GAMEPAD_HoldStart = StringUtil.JenkinsHash("GAMEPAD_HoldStart");
        private static int GAMEPAD_Start = StringUtil.JenkinsHash("GAMEPAD_Start");
        private static int GAMEPAD_Back = StringUtil.JenkinsHash("GAMEPAD_Back");

        /// <summary>
        /// Keys drawn only on the direct-control page.
        /// </summary>
        private static int GAMEPAD_DIRECT_LeftTrigger = StringUtil.JenkinsHash("GAMEPAD_DIRECT_LeftTrigger");
        private static int GAMEPAD_DIRECT_RightTrigger = StringUtil.JenkinsHash("GAMEPAD_DIRECT_RightTrigger");
        private static int GAMEPAD_DIRECT_A = StringUtil.JenkinsHash("GAMEPAD_DIRECT_A");
        private static int GAMEPAD_DIRECT_X = StringUtil.JenkinsHash("GAMEPAD_DIRECT_X");
        private static int GAMEPAD_DIRECT_Y = StringUtil.JenkinsHash("GAMEPAD_DIRECT_Y");
        private static int GAMEPAD_DIRECT_LeftStick = StringUtil.JenkinsHash("GAMEPAD_DIRECT_LeftStick");
        private static int GAMEPAD_DIRECT_RightStick = StringUtil.JenkinsHash("GAMEPAD_DIRECT_RightStick");
        private static int GAMEPAD_DIRECT_DPadLeftRight = StringUtil.JenkinsHash("GAMEPAD_DIRECT_DPadLeftRight");
        private static int GAMEPAD_DIRECT_DPadUpDown = StringUtil.JenkinsHash("GAMEPAD_DIRECT_DPadUpDown");

        /// <summary>
        /// Keys drawn only on the fly page.
        /// </summary>
        private static int GAMEPAD_COMMAND_RightTrigger = StringUtil.JenkinsHash("GAMEPAD_COMMAND_RightTrigger");
        private static int GAMEPAD_COMMAND_A = StringUtil.JenkinsHash("GAMEPAD_COMMAND_A");
        private static int GAMEPAD_COMMAND_X = StringUtil.JenkinsHash("GAMEPAD_COMMAND_X");
        private static int GAMEPAD_COMMAND_Y = StringUtil.JenkinsHash("GAMEPAD_COMMAND_Y");
        private static int GAMEPAD_COMMAND_LeftStick = StringUtil.JenkinsHash("GAMEPAD_COMMAND_LeftStick");
        private static int GAMEPAD_COMMAND_RightStick = StringUtil.JenkinsHash("GAMEPAD_COMMAND_RightStick");
        private static int GAMEPAD_COMMAND_DPadUp = StringUtil.JenkinsHash("GAMEPAD_COMMAND_DPadUp");
        private static int GAMEPAD_COMMAND_DPadDown = StringUtil.JenkinsHash("GAMEPAD_COMMAND_DPadDown");

        /// <summary>
        /// Takes maxWidth, aboveLineHeight and position in unscaled layout units and multiplies all
        /// three by OldCoordinateConverter itself. Callers must pass raw layout numbers, not scaled
        /// ones.
        /// </summary>
        private void DrawStringAboveLine(SpriteBatch spriteBatch, SpriteFont font, string text, float maxWidth, float aboveLineHeight, Vector2 position, Color color, GameStringUtil.Justify justify, float transition, float scale)
        {
            float coordinateScale = GameImpl.Instance.OldCoordinateConverter;
            position *= coordinateScale;
            maxWidth *= coordinateScale;
            aboveLineHeight *= coordinateScale;

            // Measured with the same font, width and scale later given to DrawString, so the
            // height used for the shift matches the drawn text.
            Vector2 sizeOfAll = GameStringUtil.MeasureString(font, text, maxWidth, scale);
            // Moves the text up by however far its bottom would pass aboveLineHeight, and never
            // moves it down. Example at a coordinate scale of 1: with position.Y 122 and a line at
            // 162, text 30 high ends at 152 and stays put. Text 60 high would end at 182, so Y
            // becomes 102 and the bottom sits on 162.
            position.Y = position.Y - Math.Max(0f, (position.Y + sizeOfAll.Y) - (aboveLineHeight));

            GameStringUtil.DrawString(spriteBatch, font, text, maxWidth, position, color, justify, transition, scale);
        }

        /// <summary>
        /// The order of drawing matters. The page background comes first, then every label inside
        /// one SpriteBatch Begin/End pair, then the button prompt bar. DrawToBackBuffer is called
        /// last with the menu's Transition.
        /// </summary>
        public override void DrawImpl(GraphicsDevice graphicsDevice)
        {
            var gameImpl = GameImpl.Instance;
            SpriteBatch spriteBatch = gameImpl.SpriteBatch;

            switch (CurrentPage)
            {
                case Page.DirectControl:
                    DrawBackgroundTex(graphicsDevice, gameImpl.ControlsHelpDirect);
                    break;
                case Page.Fly:
                    DrawBackgroundTex(graphicsDevice, gameImpl.ControlsHelpFly);
                    break;
            }

            // Used only by the shoulders label, which calls GameStringUtil.DrawString directly and
            // so scales its own width and position. The DrawStringAboveLine calls do their scaling
            // inside.
            float coordinateScale = GameImpl.Instance.OldCoordinateConverter;
            spriteBatch.Begin();

            // Labels use 1.25 times the default Miramonte scale, or 1.0 times for Russian and
            // Hungarian. The same scale is used for every label below, including the cheat-mode
            // hint.
            float scale = GameImpl.MiramonteDefaultScale * 1.25f;

            if (gameImpl.Language == Language.Russian ||
                gameImpl.Language == Language.Hungarian)
            {
                scale = GameImpl.MiramonteDefaultScale * 1.0f;
            }

            // Shoulders top
            GameStringUtil.DrawString(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_Shoulders),
                288f * coordinateScale, new Vector2(632f, 80f) * coordinateScale, Color.White,
                GameStringUtil.Justify.Centre, 1.0f, scale);

            // Each call passes maxWidth, the bottom line and the top-left position in layout
            // units. The fly page gives the shared Start and Back labels different positions and
            // lines from the direct page.
            switch (CurrentPage)
            {
                case Page.DirectControl:
                    // Start on left
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_Start),
                        288f, 162f, new Vector2(61, 122), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // Back on left
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_Back),
                        288f, 261f, new Vector2(63, 222), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);

                    // Trigger bottom left
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_DIRECT_LeftTrigger),
                        283f, 66f, new Vector2(57f, 30f), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // Trigger bottom right
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_DIRECT_RightTrigger),
                        320f, 66f, new Vector2(942f, 30f), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // Y on right top
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_DIRECT_Y),
                        320f, 159f, new Vector2(944f, 120f), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // A on right middle
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_DIRECT_A),
                        320f, 398f, new Vector2(942f, 230f), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // X on right bottom
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_DIRECT_X),
                        320f, 644f, new Vector2(942f, 482f), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // L stick left under
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_DIRECT_LeftStick),
                        220f, 396f, new Vector2(55f, 316f), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // R stick right under
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_DIRECT_RightStick),
                        320f, 644f, new Vector2(542f, 525f), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // DPad Left Right above
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_DIRECT_DPadLeftRight),
                        265f, 500f, new Vector2(107f, 462f), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // DPad Up Down below
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_DIRECT_DPadUpDown),
                        310f, 644f, new Vector2(107f, 550f), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);

                    break;

                case Page.Fly:
                    
                    // Start on left
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_Start),
                        288f, 168f, new Vector2(61, 130), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // Back on left
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_Back),
                        288f, 284f, new Vector2(64, 246), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // Trigger top right
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_COMMAND_RightTrigger),
                        320f, 105f, new Vector2(942f, 20f), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // Y on right top
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_COMMAND_Y),
                        320f, 227f, new Vector2(944f, 180f), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // A on right middle
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_COMMAND_A),
                        320f, 435f, new Vector2(942f, 260f), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // X on right bottom
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_COMMAND_X),
                        320f, 618f, new Vector2(942f, 482f), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // L stick left under
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_COMMAND_LeftStick),
                        220f, 441f, new Vector2(55f, 360f), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // R stick right under
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_COMMAND_RightStick),
                        320f, 611f, new Vector2(542f, 562f), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // DPad Up above
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_COMMAND_DPadUp),
                        265f, 534f, new Vector2(64, 492), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);
                    // DPad Down below
                    DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_COMMAND_DPadDown),
                        310f, 597f, new Vector2(64, 556), Color.White, GameStringUtil.Justify.Left, 1.0f, scale);

                    break;
            }

            // In cheat mode the HoldStart text is drawn in hot pink near the top; otherwise a
            // black rectangle is drawn over that top band.
            if (GameImpl.Instance.IsCheatModeEnabled())
            {
                DrawStringAboveLine(spriteBatch, gameImpl.Miramonte, GameImpl.Translate(GAMEPAD_HoldStart),
                    494f, 80f, new Vector2(395, 20), Color.HotPink, GameStringUtil.Justify.Left, 1.0f, scale);
            }
            else
            {
                // The rectangle is given in old screen coordinates and converted by
                // ConvertOldScreenRect. It spans x 330 to 830 and y 16 to 64, overlapping where
                // the hint text would start at 395, 20.
                spriteBatch.Draw(Widget.White, gameImpl.ConvertOldScreenRect(new Rectangle(330, 16, 500, 48)), Color.Black);
            }

            spriteBatch.End();

            // Drawn after the label batch ends, so the prompt bar goes on top of the page.
            DrawButtonPromptBar(graphicsDevice);
            
            GameImpl.Instance.DrawToBackBuffer(Transition);
        }
    }
}
