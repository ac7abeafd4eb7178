/*
 * Draws the on-screen prompt icon for a game input function. When no gamepad is in use, or pad
 * icons are suppressed, it draws a mouse or keyboard glyph; otherwise it draws a gamepad button
 * glyph. A widget instance keeps one input function and draws it through the shared static
 * DrawIcon. DrawIcon reads that function's binding from Input.Instance.InputMappings and copies a
 * 128x128 cell from the matching sprite sheet. If no binding or known cell applies, nothing is
 * drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Color = Microsoft.Xna.Framework.Color;

namespace ZombieApocalypse
{
    public class WidgetButtonIcon : Widget
    {
        /// <summary>
        /// Function whose current binding is shown; SetInputFunction can swap it without rebuilding
        /// the widget.
        /// </summary>
        InputFunction InputFunction;
        /// <summary>
        /// When true, Draw always shows the keyboard/mouse glyph, even while a pad is in use.
        /// </summary>
        public bool NeverPad;

        public WidgetButtonIcon( InputFunction inputFunction )
        {
            InputFunction = inputFunction;
            // Default size is 48x48 in old screen coordinates, scaled to the current screen.
            Size = GameImpl.Instance.ConvertOldScreenPos( new Vector2( 48.0f, 48.0f ) );
        }

        public void SetInputFunction(InputFunction inputFunction)
        {
            InputFunction = inputFunction;
        }

        public override void Draw( SpriteBatch spriteBatch, Vector2 offset, Color tint )
        {
            // Screen rectangle is the parent offset plus this widget's LocalOffset, truncated to
            // whole pixels.
            Rectangle rect = new Rectangle( ( int )( offset.X + LocalOffset.X ), ( int )( offset.Y + LocalOffset.Y ), ( int )Size.X, ( int )Size.Y );
            
            // A darkened widget draws gray, and that colour is then modulated by the caller's
            // tint.
            Color col = ( Darken == true ) ? Color.Gray : Color.White;
            DrawIcon(InputFunction, spriteBatch, rect, MathUtil.Modulate(col, tint), false, NeverPad);
        }
        
        /// <summary>
        /// Overload that never forces keyboard/mouse, so a pad glyph appears whenever a pad is in
        /// use.
        /// </summary>
        public static void DrawIcon(InputFunction inputFunction, SpriteBatch spriteBatch, Rectangle rect, Color col, bool outlined = false)
        {
            DrawIcon(inputFunction, spriteBatch, rect, col, outlined, false);
        }

        public static void DrawIcon(InputFunction inputFunction, SpriteBatch spriteBatch, Rectangle rect, Color col, bool outlined, bool neverPad)
        {

            Input input = Input.Instance;

	        if(( input.IsUsingPad == false ) || neverPad)
	        {
	            // On this path a None function draws nothing.
	            if( inputFunction != InputFunction.None )
	            {
	                MouseButtons mouseButton = input.InputMappings[( int )inputFunction].MouseButton;
	                Keys key = input.InputMappings[( int )inputFunction].Key;

	                // A mouse binding takes precedence over a key binding when both are set.
	                if( mouseButton != MouseButtons.None )
	                {
                        // Directional wheel and move bindings share one icon each, so they
                        // collapse to Wheel or Move before indexing.
                        switch (mouseButton)
                        {                   
                            case MouseButtons.WheelUp:
                            case MouseButtons.WheelDown:
                                mouseButton = MouseButtons.Wheel;
                                break;
                            case MouseButtons.MoveUp:
                            case MouseButtons.MoveDown:
                            case MouseButtons.MoveLeft:
                            case MouseButtons.MoveRight:
                                mouseButton = MouseButtons.Move;
                                break;
                        }

                        // The mouse sheet is 4 cells wide; for example, index 5 gives column 1,
                        // row 1, so the source is at (128,128).
                        int iconIndex = (int)mouseButton;
                        spriteBatch.Draw(MouseButtonsOutlined, rect, new Rectangle((iconIndex % 4) * 128, (iconIndex / 4) * 128, 128, 128), col);
	                }
                    else if (key != (Keys)0x0)
	                {
                        // Raises the key cap by 10% of its height; a height of 48 gives 4 pixels
                        // (4.8 truncated).
                        rect.Y -= (int)(rect.Height * 0.1f);

                        // The key glyph is inset to 80% of the rect and centred with a 10% margin;
                        // a width of 48 gives a size of 38 and an offset of 2.
                        Vector2 size = (new Vector2(rect.Width, rect.Height)) * 0.8f;
                        Vector2 offset = (new Vector2(rect.Width, rect.Height)) * 0.2f * 0.5f;

                        Rectangle rect2 = new Rectangle(rect.X + (int)(offset.X), rect.Y + (int)(offset.Y), (int)(size.X), (int)(size.Y));

                        // The Keys enum value indexes a 16-column sheet; Keys.A (65) gives column
                        // 1, row 4, so the source is at (128,512).
                        int iconIndex = (int)key;

                        // The key background fills the full rect first, then the lighter-gray
                        // glyph is drawn on top.
                        spriteBatch.Draw(KeyBackground, rect, col);
                        spriteBatch.Draw(KeyIcons, rect2, new Rectangle((iconIndex % 16) * 128, (iconIndex / 16) * 128, 128, 128), MathUtil.Modulate(col, Color.LightGray));
	                }
	            }
	        }
	        else
	        {
	            // rect2 stays null when no single cell applies, and the method then returns
	            // without drawing.
	            Rectangle? rect2 = null;
                bool onItsSide = false;
	            // Only the first pad button of a binding is shown.
	            if( inputFunction != InputFunction.None && input.InputMappings[( int )inputFunction].PadButtons != null )
	            {
	                switch( input.InputMappings[( int )inputFunction].PadButtons[0] )
	                {
		                // Pad sheet columns hold face buttons (0), shoulders and triggers (1),
		                // D-pad (2), and back, start and sticks (3), with rows 128 pixels apart.
		                case Buttons.A: rect2 = new Rectangle(   0 + (128*0),   0,         128, 128 ); break;
		                case Buttons.B: rect2 = new Rectangle(   0 + (128*0), 128,		   128, 128 ); break;
		                case Buttons.X: rect2 = new Rectangle(   0 + (128*0), 256,		   128, 128 ); break;
		                case Buttons.Y: rect2 = new Rectangle(   0 + (128*0), 384,		   128, 128 ); break;

		                case Buttons.LeftShoulder:  rect2 = new Rectangle(   0 + (128*1),   0,		   128, 128 ); break;
		                case Buttons.RightShoulder: rect2 = new Rectangle(   0 + (128*1), 128,		   128, 128 ); break;
		                case Buttons.LeftTrigger:   rect2 = new Rectangle(   0 + (128*1), 256,		   128, 128 ); break;
		                case Buttons.RightTrigger:  rect2 = new Rectangle(   0 + (128*1), 384,		   128, 128 ); break;

		                case Buttons.DPadRight: rect2 = new Rectangle(   0 + (128*2),   0,		   128, 128 ); break;
		                case Buttons.DPadLeft:  rect2 = new Rectangle(   0 + (128*2), 128,		   128, 128 ); break;
		                case Buttons.DPadUp:    rect2 = new Rectangle(   0 + (128*2), 256,		   128, 128 ); break;
		                case Buttons.DPadDown:  rect2 = new Rectangle(   0 + (128*2), 384,		   128, 128 ); break;
		                
		                case Buttons.Back:         rect2 = new Rectangle(   0 + (128*3),   0,		   128, 128 ); break;
		                case Buttons.Start:        rect2 = new Rectangle(   0 + (128*3), 128,		   128, 128 ); break;
		                case Buttons.LeftStick:    rect2 = new Rectangle(   0 + (128*3), 256,		   128, 128 ); onItsSide = true;  break;
		                case Buttons.RightStick:   rect2 = new Rectangle(   0 + (128*3), 384,		   128, 128 ); onItsSide = true; break;

		                // Thumbstick directions reuse the stick cells but skip the onItsSide
		                // offset.
		                case Buttons.LeftThumbstickUp:
		                case Buttons.LeftThumbstickDown:
		                case Buttons.LeftThumbstickLeft:
		                case Buttons.LeftThumbstickRight: rect2 = new Rectangle(   0 + (128*3), 256,		   128, 128 ); break;

		                case Buttons.RightThumbstickUp:
		                case Buttons.RightThumbstickDown:
		                case Buttons.RightThumbstickLeft:
		                case Buttons.RightThumbstickRight: rect2 = new Rectangle(   0 + (128*3), 384,		   128, 128 ); break;
	                }
	            }
	            else
	            {
	                // Without a pad binding, a few functions map to fixed icons; any other
	                // function leaves rect2 null.
	                switch( inputFunction )
	                {
		                case InputFunction.Move:                rect2 = new Rectangle(   0 + (128*3), 256,		   128, 128 ); break;
		                case InputFunction.RotateCamera:        rect2 = new Rectangle(   0 + (128*3), 384,		   128, 128 ); break;
		                case InputFunction.Target:              rect2 = new Rectangle(   0 + (128*3), 384,		   128, 128 ); break;
		                
		                case InputFunction.Community:           rect2 = new Rectangle(   0 + (128*3), 0,		   128, 128 ); break;
		                case InputFunction.Quests:              rect2 = new Rectangle(   0 + (128*3), 0,		   128, 128 ); break;
		                case InputFunction.Map:                 rect2 = new Rectangle(   0 + (128*3), 0,		   128, 128 ); break;

		                // Draws a split icon at once: the left half of the DPadLeft cell in the
		                // left half of rect, and the right half of the DPadRight cell in the right
		                // half.
		                case InputFunction.Menu_SortBy:
			                // SORT-BY
			                spriteBatch.Draw( outlined ? PadButtonsOutlined : PadButtons, new Rectangle( rect.X, rect.Y, rect.Width / 2, rect.Height ), new Rectangle( 0 + (128*2), 128, 64, 128 ), col );
			                spriteBatch.Draw( outlined ? PadButtonsOutlined : PadButtons, new Rectangle( rect.X + rect.Width / 2, rect.Y, rect.Width / 2, rect.Height ), new Rectangle( 0 + (128*2) + 64, 0, 64, 128 ), col );
			                break;

		                // Draws the top half of the DPadUp cell over the bottom half of the
		                // DPadDown cell (row 384 + 64 = 448).
		                case InputFunction.Menu_SortOrder:
			                // SORT-ORDER
			                spriteBatch.Draw( outlined ? PadButtonsOutlined : PadButtons,  new Rectangle( rect.X, rect.Y, rect.Width, rect.Height / 2 ), new Rectangle( 0 + (128*2), 256, 128, 64 ), col );
			                spriteBatch.Draw( outlined ? PadButtonsOutlined : PadButtons, new Rectangle( rect.X, rect.Y + rect.Height / 2, rect.Width, rect.Height / 2 ), new Rectangle( 0 + (128*2), 448, 128, 64 ), col );
			                break;
	                }
	            }

	            // The sort cases reach this point with rect2 still null, so they return after
	            // their own draws.
	            if( rect2.HasValue == false )
	            {
                    return;
	            }

                // Stick-click icons are shifted vertically by the session's offset minus 2, but
                // only while a session exists.
                if (onItsSide && Session.Instance != null)
                {
                    rect.Y += Session.Instance.GetStickClickIconOffset() - 2;
                }

                // The outlined flag picks the outlined variant of the pad sheet.
                spriteBatch.Draw(outlined ? PadButtonsOutlined : PadButtons, rect, rect2, col);
	        }
        }
    }
}
