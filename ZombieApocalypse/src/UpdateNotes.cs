/*
 * Shows a scrollable screen of release notes built from a fixed list of heading, bullet-point body
 * and spacer lines. On the first draw, CalcLineHeights measures each line's wrapped height and
 * sums the heights into a static scroll limit. HandleInput clamps its scrolling against that
 * limit, so until a draw has run the limit is zero or is left over from an earlier instance. A
 * click, main action or back press ends the screen; otherwise analogue up/down moves YOffset,
 * which DrawImpl subtracts from the text's starting y position. Drawing goes to a full-scene
 * render target that is then handed to the back buffer with the menu's transition.
 */
namespace ZombieApocalypse
{
    using System;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Input.Touch;
    using Microsoft.Xna.Framework.Media;
    using Steamworks;
    /// <summary>
    /// Pairs a skill type with an integer amount. Nothing else in this file reads or writes it.
    /// </summary>
    public struct SkillEffect
    {
        /// <summary>
        /// Plain constructor that stores both values as given, with no range check on the effect
        /// amount.
        /// </summary>
        public SkillEffect(SkillType type, int effect)
        {
            SkillType = type;
            Effect = effect;
        }

        public SkillType SkillType;
        public int Effect;
    }

    /// <summary>
    /// One entry of the notes list. Type decides how DrawImpl renders it and how CalcLineHeights
    /// measures it. Height starts at zero (the struct default) and is filled in lazily on the first
    /// draw.
    /// </summary>
    struct UpdateNotesLine
    {
        /// <summary>
        /// A bullet-point line: drawn gray, indented past a bullet sprite, and wrapped to a
        /// slightly narrower width than a heading.
        /// </summary>
        public static UpdateNotesLine Body(string text)
        {
            return new UpdateNotesLine { Type = LineType.Body, Text = text };
        }

        /// <summary>
        /// A section title, drawn white at the left margin and wrapped to the full text width.
        /// </summary>
        public static UpdateNotesLine Heading(string text)
        {
            return new UpdateNotesLine { Type = LineType.Heading, Text = text };
        }

        /// <summary>
        /// Leaves Text null. Spacers are never measured or drawn as text, so the null is never
        /// passed to the font code; they only add fixed vertical space.
        /// </summary>
        public static UpdateNotesLine Spacer()
        {
            return new UpdateNotesLine { Type = LineType.Spacer };
        }

        public enum LineType
        {
            Body,
            Heading,
            Spacer
        }

        public LineType Type;
        public string Text;
        /// <summary>
        /// Vertical space in pixels that this line takes, including wrapping. It stays zero until
        /// CalcLineHeights runs, and DrawImpl tests the first entry's zero to decide whether
        /// measuring is still needed.
        /// </summary>
        public float Height;
    }

    class UpdateNotes : BaseMenu
    {
        /// <summary>
        /// How far the content is scrolled up, in pixels. 0 shows the top of the list, and
        /// HandleInput keeps it within [0, YOffsetLimit].
        /// </summary>
        float YOffset;
        /// <summary>
        /// Total height of all lines, recomputed by CalcLineHeights. It is static, so every
        /// instance shares it, and any instance can clamp against a value measured by another.
        /// </summary>
        static float YOffsetLimit;

        /// <summary>
        /// Returns true when the input is consumed to close the screen. Scrolling input falls
        /// through to the base handler.
        /// </summary>
        public override bool HandleInput(Input input)
        {
            // Any of the three confirm or cancel actions closes the screen at once. Returning here
            // skips both scrolling and the base class handling for that frame.
            if (input.IsJustPressed(InputFunction.Menu_Click) || input.IsJustPressed(InputFunction.Menu_MainAction) || input.IsJustPressed(InputFunction.Menu_Back))
            {
                Finished = true;
                return true;
            }

            // Up minus down gives a signed axis: holding down raises YOffset, which moves text up
            // the screen, and holding up lowers it. For example, with down fully held (1), Speed
            // 300 and a FrameTime of 1/60, YOffset grows by 5 per frame. The clamp at YOffsetLimit
            // stops scrolling when the bottom of the last line reaches the 10% top margin.
            YOffset = MathHelper.Clamp(YOffset - (input.GetAnalogueState(InputFunction.Menu_Up) - input.GetAnalogueState(InputFunction.Menu_Down)) * GameImpl.FrameTime * Speed,
                0, YOffsetLimit);

            return base.HandleInput(input);
        }

        /// <summary>
        /// Fills every line's Height and rebuilds YOffsetLimit as their sum. The wrap widths here
        /// must match the ones DrawImpl passes to DrawString; otherwise measured heights and drawn
        /// text would disagree and lines would overlap or leave gaps.
        /// </summary>
        void CalcLineHeights(GraphicsDevice graphicsDevice)
        {
            var gameImpl = GameImpl.Instance;

            // Reset before summing, because the field is static and may hold a total from an
            // earlier measurement.
            YOffsetLimit = 0;
            // The increment clause runs after the body has set Lines[a].Height, so each newly
            // measured height is added to the total. For example, heights 40, 30 and 32 give a
            // limit of 102.
            for (int a = 0; a < Lines.Length; YOffsetLimit += Lines[a].Height, a++)
            {
                switch (Lines[a].Type)
                {
                    case UpdateNotesLine.LineType.Heading:
                        // Wrap width is a fraction of the viewport width. For example, a 1280-wide
                        // viewport with MaxWidth 0.8 wraps headings at 1024 pixels.
                        Lines[a].Height = GameStringUtil.MeasureString(gameImpl.Miramonte, Lines[a].Text, graphicsDevice.Viewport.Width * MaxWidth).Y;
                        break;
                    case UpdateNotesLine.LineType.Body:
                        // Body text wraps the border width narrower than headings, matching the
                        // width DrawImpl uses for body lines.
                        Lines[a].Height = GameStringUtil.MeasureString(gameImpl.Miramonte, Lines[a].Text, graphicsDevice.Viewport.Width * MaxWidth - Widget.DefaultBorderWidth).Y;
                        break;
                    case UpdateNotesLine.LineType.Spacer:
                        // Spacers have a fixed height, scaled by the same converter used for the
                        // bullet offset and indent in DrawImpl.
                        Lines[a].Height = 32 * gameImpl.OldCoordinateConverter;
                        break;
                }
            }
        }

        /// <summary>
        /// Renders the visible part of the list into the scene render target, then composites it to
        /// the back buffer.
        /// </summary>
        public override void DrawImpl(GraphicsDevice graphicsDevice)
        {
            var gameImpl = GameImpl.Instance;
            var spriteBatch = gameImpl.SpriteBatch;

            // Lazy measurement needs the viewport, which is only available here. The test relies
            // on the first entry measuring to a nonzero height; if it ever measured zero,
            // measuring would repeat on every draw. Heights are not recomputed afterwards if the
            // viewport size changes. The indexing also requires Lines to have at least one entry.
            if (Lines[0].Height == 0)
                CalcLineHeights(graphicsDevice);

            // Draws into the shared full-scene target rather than straight to the screen, so that
            // DrawToBackBuffer can apply the transition to the finished frame.
            graphicsDevice.SetRenderTarget(gameImpl.EntireSceneRenderTarget);
            graphicsDevice.Clear(Color.Black);

            // Text starts at a 10% margin from the left and top. Subtracting YOffset scrolls all
            // lines together: at YOffset 100, the first line starts 100 pixels above that top
            // margin.
            var pos = new Vector2(graphicsDevice.Viewport.Width * 0.1f, graphicsDevice.Viewport.Height * 0.1f - YOffset);
            spriteBatch.Begin();

            // pos.Y advances by each line's height whether or not the line was drawn, so every
            // line keeps its true position even when lines above it are skipped.
            for (int a = 0; a < Lines.Length; pos.Y += Lines[a].Height, a++)
            {
                // Culls lines with no part on screen. A line is drawn when its bottom edge (pos.Y
                // + Height) is at or below the top edge and its top is at or above the bottom
                // edge. For example, with Height 30, a line at y = -20 is still drawn but one at y
                // = -31 is not. Spacers pass this test but match no case below, so nothing is
                // drawn for them.
                if (pos.Y >= -Lines[a].Height && pos.Y <= graphicsDevice.Viewport.Height)
                {
                    switch (Lines[a].Type)
                    {
                        case UpdateNotesLine.LineType.Heading:
                            // The same width as in CalcLineHeights keeps the wrapping identical to
                            // the measured height.
                            GameStringUtil.DrawString(spriteBatch, gameImpl.Miramonte, Lines[a].Text, graphicsDevice.Viewport.Width * MaxWidth, pos, Color.White, GameStringUtil.Justify.Left, 1f);
                            break;
                        case UpdateNotesLine.LineType.Body:
                            // The bullet sprite sits 4 units below the line's top and is scaled to
                            // 0.75, with both values multiplied by the coordinate converter so it
                            // matches the spacer height and text indent.
                            spriteBatch.Draw(Widget.OpinionGraphPlot, pos + new Vector2(0, 4) * gameImpl.OldCoordinateConverter, null, Color.White, 0, Vector2.Zero, 
                                new Vector2(0.75f * gameImpl.OldCoordinateConverter), SpriteEffects.None, 0);
                            // Body text is indented 24 converted units to clear the bullet and is
                            // drawn gray to set it apart from the white headings. Its wrap width
                            // must stay equal to the one measured in CalcLineHeights.
                            GameStringUtil.DrawString(spriteBatch, gameImpl.Miramonte, Lines[a].Text, graphicsDevice.Viewport.Width * MaxWidth - Widget.DefaultBorderWidth,
                                pos + new Vector2(24 * gameImpl.OldCoordinateConverter, 0), Color.Gray, GameStringUtil.Justify.Left, 1f);
                            break;
                    }
                }
            }
            
            spriteBatch.End();

            // Hands the finished render target to the back buffer, using the menu's current
            // transition.
            gameImpl.DrawToBackBuffer(Transition);
        }

        /// <summary>
        /// Lines are drawn top to bottom in array order, with the newest notes first. Each entry's
        /// Height is filled in at the first draw. Adding, removing or reordering entries needs no
        /// other change, because heights and the scroll limit are all derived from this array.
        /// </summary>
        UpdateNotesLine[] Lines = new UpdateNotesLine[]
        {
            UpdateNotesLine.Heading("Russian Fixes (v38) - Latest Release Version"),
            UpdateNotesLine.Body("Made some corrections to the Russian translation"),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Russian Patch (v37.3)"),
            UpdateNotesLine.Body("Added Russian Translation"),
            UpdateNotesLine.Body("Fix for being unable to get into Felipe's compound without blowing up the gate after he surrenders."),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("XBox Stability Patch (v36)"),
            UpdateNotesLine.Body("Couple of possible fixes to crashes that were reported on XBox 360"),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("New Languages & Music Patch (v34)"),
            UpdateNotesLine.Body("Added tweaks to Spanish translation"),
            UpdateNotesLine.Body("Changed fast-forwarding to stop when someone in your community is in combat"),
            UpdateNotesLine.Body("Fixed Kit Wakeman not surrendering if he is the last surviving member of his gang."),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("New Languages & Music Patch (v33.8)"),
            UpdateNotesLine.Body("Added option to repair damaged buildings, take over vacant ones (To use this, equip Toolbox and target the desired building)."),
            UpdateNotesLine.Body("Added new music tracks from Sounds of Circumstance"),
            UpdateNotesLine.Body("Added 60 fps option"),
            UpdateNotesLine.Body("Added Hungarian translation"),
            UpdateNotesLine.Body("Added Spanish translation"),
            UpdateNotesLine.Body("Changed font to Open Sans"),
            UpdateNotesLine.Body("Changed fail conditions for certain quests that tell you to go to a building to get insulin, to not fail if Alice dies, as the insulin could still be useful to sell"),
            UpdateNotesLine.Body("Changed pathfinding to give up less easily in certain situations (PC)"),
            UpdateNotesLine.Body("Fixed crash in melee attack AI code"),
            UpdateNotesLine.Body("Fixed crash when trying to place fences outside the confines of the world"),
            UpdateNotesLine.Body("Fixed zombies spawning from spawn points that have been built on"),
            UpdateNotesLine.Body("Fixed hunters spawning in enclosed areas"),
            UpdateNotesLine.Body("Fixed people saying they can't afford treatment for wounds when you offered it for free"),
            UpdateNotesLine.Body("Fixed crash when no sound device is found (show an error message instead)"),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Bug Fixing Patch (v32.2)"),
            UpdateNotesLine.Body("Added Buttons to cycle through your current followers on PC (bound to T and Y by default)"),
            UpdateNotesLine.Body("Added option to unload ammo from guns on the Info screen"),
            UpdateNotesLine.Body("Fixed crash when decrypting awardments (PC)"),
            UpdateNotesLine.Body("Fixed crash when no storage device is specified (XBox 360)"),
            UpdateNotesLine.Body("Changed targeting code slightly to try to make you less likely to start a war with looters by accidentally targeting them while fighting zombies"),
            UpdateNotesLine.Body("Fixed prison gates being accidentally opened by communities that own them, if they happen to bump into them"),
            UpdateNotesLine.Body("Fixed everyone saying 'what the hell happened?' at once when Charlie Cashman dies"),
            UpdateNotesLine.Body("Fixed not being able to buy backpacks from traders if they are encumbered"),
            UpdateNotesLine.Body("Fixed followers attacking sparring partners if you go into command mode"),
            UpdateNotesLine.Body("Fixed farmers getting water from wells before they are built"),
            UpdateNotesLine.Body("Fixed headshot/legshot hints appearing even if you don't have a gun equiped"),
            UpdateNotesLine.Body("Fixed 'Internal workings of the mind: Follow the south road' quest not being marked complete if miss the first way-point"),
            UpdateNotesLine.Body("Fixed scripted assassinations not working if you have used shakedowns to take their guns (turns out they were hiding a pistol somewhere)"),
            UpdateNotesLine.Body("Fixed 'I'm out of ammo' sometimes getting spammed if enemy is inaccessible"),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Jim Gallager Patch (v31)"),
            UpdateNotesLine.Body("Fixed not being able to recruit Jim Gallager (which I broke in v29)"),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Stability Patch (v30)"),
            UpdateNotesLine.Body("Fixed crash involving maize and multithreading"),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Regional Threats Patch (v29)"),
            UpdateNotesLine.Body("Added quest arrows to point to the next regional threat, if you are at war, when you select a Complete The Game quest"),
            UpdateNotesLine.Body("Fix for being able to get Jim Gallager to join you before Cassie is dead"),
            UpdateNotesLine.Body("Fix for fire and zombie sounds not being affected by the effects volume slider"),
            UpdateNotesLine.Body("Fix for 'Sarah Slaughter has an easy quest for you' mission not going away if you chose 'au naturel'"),
            UpdateNotesLine.Body("Fix for being able to trade negative items and get free stuff if you are over-encumbered"),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Turkish Crash Patch (v28)"),
            UpdateNotesLine.Body("Fix for game crashing on startup on PCs using the Turkish language"),
            UpdateNotesLine.Body("Fix for being able to activate cheat mode before you were supposed to"),
            UpdateNotesLine.Body("Fix for being able to transfer items to your inventory by dragging them across in the 'Bring Supplies Home' inventory page"),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Steam Patch (v27)"),
            UpdateNotesLine.Body("Added message box telling you if the person you are transferring an item to will want to hold onto it forever"),
            UpdateNotesLine.Body("Added option to stop farmers from planting new crops, so they'll concentrate on watering the existing ones"),
            UpdateNotesLine.Body("Added WASD default controls on PC"),
            UpdateNotesLine.Body("Changed default Quick Load key to F11 (on PC) as F12 is the default screenshot key on Steam"),
            UpdateNotesLine.Body("Added Take All button when scavenging a corpse, on PC"),
            UpdateNotesLine.Body("Added option to skip speech when reading novels etc"),
            UpdateNotesLine.Body("Fixed NPCs moving around whenever you tell them to follow/unfollow you"),
            UpdateNotesLine.Body("Changed Maize and Safflower to be passable and move out the way when pushed"),
            UpdateNotesLine.Body("Fixed bug where people were teleporting to the corners of the map (I think)"),
            UpdateNotesLine.Body("Fixed being able to get Dick Short to join you, breaking the Willard mission"),
            UpdateNotesLine.Body("Added a button to equip ears of corn on the equipment info page"),
            UpdateNotesLine.Body("Added some extra info to late game quests to make them clearer"),
            UpdateNotesLine.Body("Added Steam build that links with Awardments with Steam Achievements"),
            UpdateNotesLine.Body("Added new awardments for recruiting people from various communities"),
            UpdateNotesLine.Body("Fixed various other small things"),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Stability Patch (v26)"),
            UpdateNotesLine.Body("Fixed a couple of crashes related to telling people to follow you"),
            UpdateNotesLine.Body("Fixed crash when sorting inventories on some PCs"),
            UpdateNotesLine.Body("Added god mode to cheat menu"),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Misc Fixes (v25)"),
            UpdateNotesLine.Body("Progress bars on some Awardments"),
            UpdateNotesLine.Body("A bunch of fixes to cheat menu"),
            UpdateNotesLine.Body("A bunch of fixes to combat AI"),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Awardments Patch (v24)"),
            UpdateNotesLine.Body("Awardments"),
            UpdateNotesLine.Body("Cheats made available for people who complete the game"),
            UpdateNotesLine.Body("Made the Fort Kohai folks direct you to Sarah Slaughter to start with"),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Pause/Fast Forward Patch (v23)"),
            UpdateNotesLine.Body("Added Pause/Fast Forward feature"),
            UpdateNotesLine.Body("Added Concrete Watchtowers for builders with Construction Skill level 5"),
            UpdateNotesLine.Body("Added ability to use cloths as low-quality bandages, and to craft bandages from cloth+vodka"),
            UpdateNotesLine.Body("Added ability to tell community members in buildings to follow you with Alternate Action button"),
            UpdateNotesLine.Body("Added some hud elements to try and make it easier to tell who is following you"),
            UpdateNotesLine.Body("Added a warning message if you transfer items to a zombie corpse that could get despawned"),
            UpdateNotesLine.Body("Fixed bug where, if you enclose an area with a fence, zombies could still appear inside it"),
            UpdateNotesLine.Body("Fixed bug where guards would not try to find more ammo if they ran out, and would instead try to melee-attack enemies"),
            UpdateNotesLine.Body("Fixed bug where characters got teleported if you placed a building on top of their own location"),
            UpdateNotesLine.Body("Fixed exploit where you could get more construction materials by demolishing unbuilt buildings"),
            UpdateNotesLine.Body("Fixed exploit where characters could drink from wells that were under construction"),
            UpdateNotesLine.Body("Tweaked AI to make characters on supply runs restock with water etc at the base instead of just anywhere."),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Foreign Language Crash Patch (v22)"),
            UpdateNotesLine.Body("Added feature to return half the building materials to your inventory when you demolish a building"),
            UpdateNotesLine.Body("Fixed crash on the exception handler screen on PCs using languages with unsupported characters"),
            UpdateNotesLine.Body("Fixed floating point inconsistency crash on some PCs when sorting memories"),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Duplicate Items Patch (v21)"),
            UpdateNotesLine.Body("Added Equipment Sorting"),
            UpdateNotesLine.Body("Fixed duplicate items glitch"),
            UpdateNotesLine.Body("Fixed autosaving if Joe (or your controlled character) has the red or white strain"),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Windows Media Player Crash Patch (v20)"),
            UpdateNotesLine.Body("Fix for PC game crashing if Windows Media Player is not installed"),
            UpdateNotesLine.Body("Prevent players from getting the wrappers and propelling charges before the quest wants them to"),
            UpdateNotesLine.Body("Hints for switching targets, headshots and legshots"),
            UpdateNotesLine.Body("Support for switching between different gamepads on a PC, allow game to be controlled by gamepad even when cursor is not in window"),
            UpdateNotesLine.Body("Disable hunger/thirst/sleep for characters from other communities who are following the player on a side quest"),
            UpdateNotesLine.Body("Fixes for some minor animation glitches"),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("PC Release (v19)"),
            UpdateNotesLine.Body("PC control scheme, configurable keyboard and mouse controls"),
            UpdateNotesLine.Body("PC supports changing screen resolution, 1080p etc."),
            UpdateNotesLine.Body("Prettier menus, a bit of frontend re-organisation."),
            UpdateNotesLine.Body("Nicer UI sounds, plus new sounds for gate opening, equiping weapons and more."),
            UpdateNotesLine.Body("Independant volume control for music, UI and game sounds."),
            UpdateNotesLine.Body("Molotov cocktail creation amount dialog."),
            UpdateNotesLine.Body("Fix for accidentally triggering a war with looters during fisticuffs."),
            UpdateNotesLine.Body("Rewrote savegame system."),
            UpdateNotesLine.Body("Various other small fixes too numerous to list here."),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Large Fonts Patch (v18)"),
            UpdateNotesLine.Body("Large fonts!  (You can switch back to small fonts in Settings)"),
            UpdateNotesLine.Body("Fixes for various late-game bugs people have reported that I won't describe here because spoilers"),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Patch 3 (v17)"),
            UpdateNotesLine.Body("Made some looters bare-knuckle boxers."),
            UpdateNotesLine.Body("Made it easier to get respect/approval from trading (again)."),
            UpdateNotesLine.Body("The people in Santa Maddalena and Fort Kohai can be asked for hints about who in their community might be persuaded to join you."),
            UpdateNotesLine.Body("Prevent quitting the info screen while dialogs are up (fix for a crash)."),
            UpdateNotesLine.Body("Fix for crash in late-game quest if you kill a certain person at a certain time."),
            UpdateNotesLine.Body("Fix for wrong amount being paid out sometimes from fisticuffs."),
            UpdateNotesLine.Body("Added red fadey thing and 'in days till death' on hunger/thirst/sleep bars."),
            UpdateNotesLine.Body("Day number display on loading screen and savegame info."),
            UpdateNotesLine.Body("Stop Dan Jackson the Los Ceros gate guard from following people all over the map."),
            UpdateNotesLine.Body("Indicate when certain speech options can't be used due to a character's personality."),
            UpdateNotesLine.Body("Hints to select different quests for Joe and Isham when they split up."),
            UpdateNotesLine.Body("Show more hints in the early tutorial quests that teach you to find and eat food."),
            UpdateNotesLine.Body("Fix for crazy flickering between run and jog animation when following someone."),
            UpdateNotesLine.Body("Show a sign-in screen if the user tries to play with a not signed-in profile."),
            UpdateNotesLine.Body("Fix for zombies occasionally disappearing immediately after you kill them."),
            UpdateNotesLine.Body("Massively toned down the effect where Alice gets hungrier and thirstier quicker when her blood sugar is higher."),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Patch 2 (v16)"),
            UpdateNotesLine.Body("Fixes for a few crashes that were reported."),
            UpdateNotesLine.Body("Fixes for 'The Architect' quest being impossible to complete."),
            UpdateNotesLine.Body("Added health bars to buildings."),
            UpdateNotesLine.Body("Tried to make the early tutorial quest where you give Alice water a bit clearer."),
            UpdateNotesLine.Body("Tried to make the early tutorial quest where you shoot the road sign a bit less wordy and more concise."),
            UpdateNotesLine.Body("Alice warns you when her blood sugar is getting high."),
            UpdateNotesLine.Body("Increased insulin per dose further, so she should need one shot per day now."),
            UpdateNotesLine.Body("Made the skill levels of the 'roaming gangs of raiders' lower in the beginning and tweaked their numbers."),
            UpdateNotesLine.Body("Doubled the amount of respect/approval you get for trading with people."),
            UpdateNotesLine.Body("Fixed bug where if Isham picked up a second toolbox he couldn't drop it."),
            UpdateNotesLine.Body("Made it so enemies always ragdoll if you explicitly target their legs."),
            UpdateNotesLine.Body("Fixed bug where you couldn't buy a backpack to increase your inventory size if your inventory was full."),
            UpdateNotesLine.Body("Fixed some late-game dialog."),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Out of Memory Fix Patch (v15)"),
            UpdateNotesLine.Body("Fixed the out of memory crash that you got after playing for a long time."),
            UpdateNotesLine.Body("Insulin lasts 50% longer and is cheaper.   You can also ask Clay Parker and Sam Deetz (the doctors) to give you clues as to where more insulin might be found."),
            UpdateNotesLine.Body("The file size is smaller.  It turns out there was an option do some compression that I forgot to tick the first time round."),
            UpdateNotesLine.Body("Fixes for a couple of other occasional crashes people reported."),
            UpdateNotesLine.Body("Fix for the game not progressing if you killed Alice's zombie sister in the water tower before talking to Alice."),
            UpdateNotesLine.Body("Moved a late-game quest called Alliance to a bit earlier - this improved some things I vaguely disliked about the way things played out later on, plus it makes some insulin available a bit earlier."),
            UpdateNotesLine.Spacer(),
            UpdateNotesLine.Heading("Original Release (v14)")
        };

        public UpdateNotes()
        {
        }

        /// <summary>
        /// Scroll speed in pixels per unit of FrameTime at full analogue deflection, used only in
        /// HandleInput.
        /// </summary>
        static float Speed = 300;
        /// <summary>
        /// Fraction of the viewport width used as the wrap width. With the 10% left margin from
        /// DrawImpl, this leaves a 10% margin on the right for headings.
        /// </summary>
        static float MaxWidth = 0.8f;
    }
}
