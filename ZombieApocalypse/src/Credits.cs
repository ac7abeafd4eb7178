/*
 * Shows a scrolling credits screen. A fixed table of two-column rows is drawn around a split down
 * the middle of the viewport, with headings in white and body rows in gray. UpdateImpl moves the
 * shared YOffset upward at a constant speed each update, and DrawImpl reads YOffset to place the
 * first row. The menu finishes when the scroll has covered the full height of the table, or when
 * the player presses click, main action or back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using CoreLib;

namespace ZombieApocalypse
{
    /// <summary>
    /// One row of the credits table. Left is drawn right-aligned to the left of the centre split,
    /// and Right is drawn left-aligned to its right. Rows are built only through the three factory
    /// methods below, so Type always matches how the strings are used.
    /// </summary>
    internal struct CreditsLine
    {
        /// <summary>
        /// DrawImpl draws Body in gray and Heading in white. Spacer has no case there, so it draws
        /// nothing but still takes up one LineHeight of vertical space.
        /// </summary>
        public enum LineType
        {
            Body,
            Heading,
            Spacer,
        };

        public LineType Type;
        public string Left;
        public string Right;

        public static CreditsLine Body(string left, string right)
        {
            CreditsLine creditsLine;
            creditsLine.Type = LineType.Body;
            creditsLine.Left = left;
            creditsLine.Right = right;
            return creditsLine;
        }

        public static CreditsLine Heading(string left, string right)
        {
            CreditsLine creditsLine;
            creditsLine.Type = LineType.Heading;
            creditsLine.Left = left;
            creditsLine.Right = right;
            return creditsLine;
        }

        /// <summary>
        /// Null strings are harmless here because DrawImpl never reaches DrawString for a Spacer
        /// row.
        /// </summary>
        public static CreditsLine Spacer()
        {
            CreditsLine creditsLine;
            creditsLine.Type = LineType.Spacer;
            creditsLine.Left = null;
            creditsLine.Right = null;
            return creditsLine;
        }
    };

    internal class Credits : BaseMenu
    {
        /// <summary>
        /// Scroll rate in pixels per second. UpdateImpl and DrawImpl multiply both this rate and
        /// LineHeight by OldCoordinateConverter, so that factor cancels out. The whole table
        /// therefore always takes Lines.Length * LineHeight / Speed seconds to scroll; for example,
        /// 100 rows take 100 * 32 / 60 ≈ 53 seconds.
        /// </summary>
        private static float Speed = 60.0f; // pixels per second
        private static float LineHeight = 32.0f;
        /// <summary>
        /// Gap between the centre split and each column, in unscaled font units. It is applied
        /// through the DrawString origin, which SpriteBatch scales, so the visible gap on each side
        /// is LineSplit * MiramonteDefaultScale.
        /// </summary>
        private static float LineSplit = 16.0f;
        /// <summary>
        /// Rows are drawn top to bottom in array order, one LineHeight apart. The array length also
        /// sets how far the text scrolls before the screen ends. An empty Right string simply
        /// leaves the right column blank for that row.
        /// </summary>
        private CreditsLine[] Lines = new CreditsLine[] {
            CreditsLine.Heading("Mayang's Free Texture Library", "http://mayang.com"),
              CreditsLine.Spacer(),
            CreditsLine.Heading("TurboSquid", "http://www.turbosquid.com"),
              CreditsLine.Body("WatchTower",             "Northgate Models"),
              CreditsLine.Body("Well4",                  "stonekeep"),
              CreditsLine.Body("High Definition Billboard", "brightpanel"),
              CreditsLine.Body("One Story House 03 SAMPLE", "roofline"),
              CreditsLine.Body("Sandbags",               "sandmodeler"),
              CreditsLine.Body("Bunker",                 "bunkerbuild7"),
              CreditsLine.Body("House Hut Shed",         "shedcrafter"),
              CreditsLine.Body("Outhouse",               "woodhut22"),
              CreditsLine.Body("Solar Panel",            "sunpanelist"),
              CreditsLine.Body("Battery",                "cellmaker"),
              CreditsLine.Body("Rural Stall Game Ready", "StallSmith"),
              CreditsLine.Body("k1 swing",               "swingmodels.example"),
              CreditsLine.Body("lowpoly church",         "Tomas Veldt"),
              CreditsLine.Body("Hammer",                 "toolbench"),
              CreditsLine.Body("BACKPAK",                "packrat"),
              CreditsLine.Body("Runway warning",         "SignWorks"),
              CreditsLine.Body("bw_sign_25mph",          "roadsignfan"),
              CreditsLine.Body("Army car",               "convoyart"),
              CreditsLine.Body("PoliceCar",              "PatrolModeler"),
              CreditsLine.Body("Shoot Target",           "Marcus Lind"),
              CreditsLine.Body("Wood Crate",             "cratecutter"),
              CreditsLine.Body("Fridge - Game Ready",    "ColdBoxArt"),
              CreditsLine.Body("Cigarette",              "smokeprop"),
              CreditsLine.Body("trash_can",              "Peter Hollis"),
              CreditsLine.Spacer(),
            CreditsLine.Heading("Tutorials for Blender 3D", "http://www.tutorialsforblender3d.com"),
              CreditsLine.Body("Pickup Truck",           "Alan Brooks"),
              CreditsLine.Body("Barrel Cactus",          "Alan Brooks"),
              CreditsLine.Body("Pear Cactus",            "Alan Brooks"),
              CreditsLine.Body("Sagauro Cactus",         "Alan Brooks"),
              CreditsLine.Body("Yucca Whipplei",         "Alan Brooks"),
              CreditsLine.Spacer(),
            CreditsLine.Heading("Undead Studios", "http://www.3dlands.com"),
              CreditsLine.Body("Water Tower",            ""),
              CreditsLine.Spacer(),
            CreditsLine.Heading("BlendSwap", "http://www.blendswap.com"),
              CreditsLine.Body("Car",                    "wheelsmith"),
              CreditsLine.Body("Low Poly House",         "Owen Marsh"),
              CreditsLine.Spacer(),
            CreditsLine.Heading("ShareCg", "http://www.sharecg.com"),
              CreditsLine.Body("gasstation",             "Lena Vaara"),
              CreditsLine.Spacer(),
            CreditsLine.Heading("FreeDigitalPhotos.net", "http://www.freedigitalphotos.net"),
              CreditsLine.Body("Fried Chicken Leg",       "foodshots"),
              CreditsLine.Body("Fried Chicken",           "crispyphoto"),
              CreditsLine.Body("Fast Food",               "Mira Sol"),
              CreditsLine.Body("Cheeseburger On Wooden Board", "Henry Falk"),
              CreditsLine.Spacer(),
            CreditsLine.Heading("XBMC", "http://wiki.xbmc.org/"),
              CreditsLine.Body("XBox 360 Controller",   "Carl Wynn"),
              CreditsLine.Spacer(),
            CreditsLine.Heading("Icon Archive", "http://www.iconarchive.com"),
              CreditsLine.Body("Mouse Icon",      "Oxygen Icons"),
              CreditsLine.Body("Auction Hammer Icon",      "IconLeak"),
              CreditsLine.Spacer(),
            CreditsLine.Heading("FreeSound", "http://www.freesound.org"),
              CreditsLine.Body("car burning.wav",       "flamesound"),
              CreditsLine.Body("hammering12.wav",       "knockrec"),
              CreditsLine.Body("Breathing.wav",     "breathtaker"),
              CreditsLine.Body("thud bassy slam.aiff",    "thudmaker"),
              CreditsLine.Body("another whoosh pair.flac",    "whooshlab"),
              CreditsLine.Body("Hallelujah",    "choirloops"),
              CreditsLine.Spacer(),
            CreditsLine.Heading("FreeSFX", "http://www.freesfx.co.uk"),
              CreditsLine.Body("Dog Powerful Attack",    "barkrecorder"),
              CreditsLine.Body("Funny Bite",    "chompfx"),
              CreditsLine.Body("heart beat",    "pulsefx"),
              CreditsLine.Body("Comedy Bubble Pop",    "foleybench"),
              CreditsLine.Body("Gun Cock",    "foleybench"),
              CreditsLine.Body("Gun Dry Fire",    "foleybench"),
              CreditsLine.Body("Multimedia Sounds",    "foleybench"),
              CreditsLine.Body("Wooden Door",    "foleybench"),
              CreditsLine.Body("Desk Bell",    "bellringer"),
              CreditsLine.Body("Menu Wrong 1",    "bellringer"),
              CreditsLine.Body("Old Horror Gate",    "gatecreak"),
              CreditsLine.Body("Financial Manager",    "Neil Porter"),
              CreditsLine.Body("Buying Power",    "Neil Porter"),
              CreditsLine.Body("Vodka In Bottle Movement",    "glassclink"),
              CreditsLine.Spacer(),
            CreditsLine.Heading("Example Soundworks", "http://sounds.example"),
              CreditsLine.Body("Survivalists 1",           "Drumwell"),
              CreditsLine.Body("Survivalists 2",           "Drumwell"),
              CreditsLine.Body("Survivalists 3",           "Drumwell"),
              CreditsLine.Body("Survivalists 4",           "Drumwell"),
              CreditsLine.Spacer(),
            CreditsLine.Heading("IndieGameMusic", "http://www.indiegamemusic.com"),
              CreditsLine.Body("Alive For One Day",           "Ivan Tarrow"),
              CreditsLine.Body("Crystal Stars",                 "Rob 'tempo' Hale - http://tempo.example"),
              CreditsLine.Body("Break Down in the Cold",    "Simon Crane - http://music.example"),
              CreditsLine.Body("The True Meaning of Life",    "Simon Crane - http://music.example"),
              CreditsLine.Body("Well-Meant Arson",    "Victor Lane"),
              CreditsLine.Body("The Last Prophecy",    "KeyForge - http://www.keyforge.example"),
              CreditsLine.Body("Missing you",    "Erik Dahl"),
              CreditsLine.Body("Never",    "Gloom Composer"),
              CreditsLine.Body("No Light",    "Gloom Composer"),
              CreditsLine.Body("The End",    "Gloom Composer"),
              CreditsLine.Body("When There Is No Tomorrow",    "Gloom Composer"),
              CreditsLine.Spacer(),
            CreditsLine.Heading("Sound Effects",      "Martin Rowe"),
              CreditsLine.Spacer(),
            CreditsLine.Heading("Spanish Translator", "Pablo Ortega Ruiz"),
              CreditsLine.Spacer(),
            CreditsLine.Heading("Példa Magyarítások", "http://translations.example"),
              CreditsLine.Body("Hungarian Translator",  "Gábor 'wanderer' Kiss"),
              CreditsLine.Spacer(),
            CreditsLine.Heading("Russian Translator", "translator@mail.example"),
              CreditsLine.Body("Перевод на русский",    "Иван Петров"),
              CreditsLine.Spacer(),
            CreditsLine.Heading("Google Fonts", "https://www.google.com/fonts"),
              CreditsLine.Body("'Open Sans'", "Frank Dorsey"),
              CreditsLine.Body("Using the Apache license", "http://www.apache.org/licenses/LICENSE-2.0.html")
        };
        /// <summary>
        /// Distance scrolled so far, already scaled by OldCoordinateConverter. At zero, the first
        /// row sits on the vertical centre of the viewport.
        /// </summary>
        private float YOffset = 0.0f;

        public override bool HandleInput(Input input)
        {
            // Any of these three presses ends the credits at once and reports the input as
            // consumed, so BaseMenu never sees it. Every other input falls through to the base
            // handler.
            if (input.IsJustPressed(InputFunction.Menu_Click) ||
                input.IsJustPressed(InputFunction.Menu_MainAction) ||
                input.IsJustPressed(InputFunction.Menu_Back))
            {
                Finished = true;
                return true;
            }

            return base.HandleInput(input);
        }

        public override void UpdateImpl()
        {
            base.UpdateImpl();
            GameImpl game = GameImpl.Instance;
            // Scaled by frame time, so the scroll speed doesn't depend on the frame rate.
            YOffset += GameImpl.FrameTime * Speed * game.OldCoordinateConverter;
            // Stops once the offset equals the full table height. At that point the last row is
            // drawn at centre - YOffset + (N - 1) * LineHeight, which is one line height above the
            // vertical centre, so the final rows are still on screen when the menu finishes.
            if (YOffset >= Lines.Length * LineHeight * game.OldCoordinateConverter)
            {
                Finished = true;
            }
        }

        public override void DrawImpl(GraphicsDevice graphicsDevice)
        {
            GameImpl game = GameImpl.Instance;
            SpriteBatch spriteBatch = game.SpriteBatch;

            // All drawing goes into the shared scene render target, which DrawToBackBuffer below
            // copies out using the menu's transition. Clearing to black removes whatever the
            // previous screen left in that target.
            graphicsDevice.SetRenderTarget(game.EntireSceneRenderTarget);
            graphicsDevice.Clear(Color.Black);

            // The horizontal centre is the column split. The vertical start moves up as YOffset
            // grows, and that movement is what produces the scroll.
            Vector2 pos = new Vector2(graphicsDevice.Viewport.Width * 0.5f, graphicsDevice.Viewport.Height * 0.5f - YOffset);
            spriteBatch.Begin();
            // pos.Y advances for every entry, including Spacer rows, so spacing is uniform per
            // array entry. Rows that are off-screen are still submitted for drawing.
            for (int i = 0; i != Lines.Length; ++i, pos.Y += LineHeight * game.OldCoordinateConverter)
            {
                switch (Lines[i].Type)
                {
                case CreditsLine.LineType.Body:
                    // An origin of (width + LineSplit, 0) makes the text's right edge end
                    // LineSplit units left of pos. For example, a 200-unit-wide string with
                    // LineSplit 16 spans pos.X - 216 to pos.X - 16 before scaling. MeasureString
                    // returns unscaled units, which matches the origin.
                    Vector2 size = game.Miramonte.MeasureString(Lines[i].Left);
                    spriteBatch.DrawString(game.Miramonte, Lines[i].Left,  pos, Color.Gray, 0.0f, new Vector2(size.X + LineSplit, 0.0f), GameImpl.MiramonteDefaultScale, SpriteEffects.None, 0.0f);
                    // A negative origin shifts the right column LineSplit units to the right of
                    // pos, so it starts just past the split.
                    spriteBatch.DrawString(game.Miramonte, Lines[i].Right, pos, Color.Gray, 0.0f, new Vector2(    -LineSplit, 0.0f), GameImpl.MiramonteDefaultScale, SpriteEffects.None, 0.0f);
                    break;
                case CreditsLine.LineType.Heading:
                    size = game.Miramonte.MeasureString(Lines[i].Left);
                    // Same layout as a Body row; only the colour differs.
                    spriteBatch.DrawString(game.Miramonte, Lines[i].Left,  pos, Color.White, 0.0f, new Vector2(size.X + LineSplit, 0.0f), GameImpl.MiramonteDefaultScale, SpriteEffects.None, 0.0f);
                    spriteBatch.DrawString(game.Miramonte, Lines[i].Right, pos, Color.White, 0.0f, new Vector2(    -LineSplit, 0.0f), GameImpl.MiramonteDefaultScale, SpriteEffects.None, 0.0f);
                    break;
                }
            }
            spriteBatch.End();

            game.DrawToBackBuffer(Transition);
        }
    }
}
