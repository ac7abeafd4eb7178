/*
 * Implements one menu row that can be a plain button, a link, a checkbox or a ten-step volume bar,
 * chosen by IsLink, Checkbox and Volume. Selection and cursor moves are passed on to delegates
 * supplied by the caller. Update animates a selection scale with a pulse and a slide-in transition
 * each frame, and Draw reads those values. CalcSize reserves width for the largest scale so the
 * pulsing text stays within its rect. CalcSize reads Parent, so it needs the item to be attached
 * first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class MenuItem : Widget
    {
        private const float MaxScale = 1.5f;

        public string Caption;
        public MenuItemSelected SelectedEvent;
        public MenuItemCursorMoved CursorLeftEvent;
        public MenuItemCursorMoved CursorRightEvent;

        public Color Col = Color.White;
        public bool Enabled;
        public bool IsLink;
        public bool Checkbox;
        /// <summary>
        /// -1 marks a non-volume item; any other value switches CalcSize, PulseScale, HandleInput
        /// and Draw to the bar layout and is drawn as that many lit segments out of ten.
        /// </summary>
        public int Volume = -1;
        public Language Language = GameImpl.LanguageDefault;

        public float Scale = 1.0f;
        public bool CheckboxVal;

        public bool TransitionIn = false;
        public float Transition = 0;
        public Vector2 TransitionFromDir = Vector2.Zero;

        private float SelectedTransition;
        private float SelectedPulse;

        /// <summary>
        /// Frame number of the last accepted bar click, used by HandleInput to throttle repeated
        /// clicks.
        /// </summary>
        private int LastClickedFrame;

        public MenuItem(string caption, MenuItemSelected selectedEvent)
        {
            Caption = caption;
            SelectedEvent = selectedEvent;
            // An item built without a handler starts disabled, so it is drawn gray and
            // IsSelectable returns false.
            Enabled = selectedEvent != null;
        }

        public MenuItem(string caption, MenuItemSelected selectedEvent, bool enabled)
        {
            Caption = caption;
            SelectedEvent = selectedEvent;
            Enabled = enabled;
        }

        public static MenuItem CreateLanguage(string caption, MenuItemSelected selectedEvent,
            Language language)
        {
            // Ticks the box when the game's current language is this one; English is also ticked
            // while the game is still on the default language.
            return new MenuItem(caption, selectedEvent)
            {
                Checkbox = true,
                CheckboxVal = GameImpl.Instance.Language == language || (language == Language.English && GameImpl.Instance.Language == GameImpl.LanguageDefault),
                Language = language
            };
        }

        public static MenuItem CreateLink(string caption, MenuItemSelected selectedEvent)
        {
            return new MenuItem(caption, selectedEvent)
            {
                IsLink = true
            };
        }

        public void SetCaption(string caption)
        {
            Caption = caption;
            CalcSize();
        }

        public void CalcSize()
        {
            float defaultScale = GameImpl.MiramonteOutlinedDoubleDefaultScale;
            Size = GameImpl.Instance.MiramonteOutlinedDouble.MeasureString(Caption) * defaultScale;
            if (Volume != -1)
            {
                // A volume bar needs room for the caption plus spacing and ten icons as tall as
                // the text; doubling gives that room to each half of the centered layout.
                Size.X = System.Math.Max(Size.X, Widget.DefaultSpacing + Size.Y * 10.0f) * 2.0f;
            }
            else if (Checkbox)
            {
                Size.X = System.Math.Max(Size.X, Widget.DefaultSpacing + Size.Y) * 2.0f;
            }
            // Widens by the largest scale Update can reach, 1.5 + 0.125 = 1.625 for normal items
            // and 1.5 for volume bars, so a 100-pixel caption reserves 162.5; the height is left
            // unscaled. The item is then centered horizontally in Parent.
            Size.X *= MaxScale + PulseScale;
            LocalOffset.X = Parent.Size.X * 0.5f - Size.X * 0.5f;
        }

        public override bool IsSelectable()
        {
            return Enabled;
        }

        public virtual void OnSelected()
        {
            if (SelectedEvent != null)
            {
                SelectedEvent();
            }
        }

        public virtual bool OnCursorLeft()
        {
            if (CursorLeftEvent == null)
            {
                return false;
            }
            return CursorLeftEvent();
        }

        public virtual bool OnCursorRight()
        {
            if (CursorRightEvent == null)
            {
                return false;
            }
            return CursorRightEvent();
        }

        /// <summary>
        /// Amplitude of the selected pulse; volume bars get 0, so they hold steady at MaxScale when
        /// selected.
        /// </summary>
        float PulseScale
        {
            get
            {
                if (Volume != -1)
                {
                    return 0.0f;
                }
                return 0.125f;
            }
        }

        public override bool HandleInput(Input input)
        {
            // A click on a volume bar is accepted at most once per tenth of a second of frames,
            // e.g. once every 6 frames at 60 frames per second.
            if (Volume != -1 && MathUtil.Contains(GlobalRect, input.CursorPos) &&
                input.IsPressed(InputFunction.Menu_Click) &&
                GameImpl.Instance.Frame - LastClickedFrame >= (GameImpl.FramesPerSecond / 10))
            {
                LastClickedFrame = GameImpl.Instance.Frame;
                float defaultScale = GameImpl.MiramonteOutlinedDoubleDefaultScale;
                Vector2 size = GameImpl.Instance.MiramonteOutlinedDouble.MeasureString(Caption) * defaultScale;
                float h = size.Y * Scale;
                // Maps the cursor to a segment count measured from one icon-width left of the bar
                // start, so a click inside icon i gives i + 1: half an icon past the bar start
                // gives (0.5h + h) / h = 1.5, truncated to 1. The result is clamped to 0..10.
                int newVolume = MathUtil.Clamp((int)((input.CursorPosX - (GlobalRect.Center.X - h + Widget.DefaultSpacing)) / h), 0, 10);
                // Only the direction is passed on: one left or right event fires however far away
                // the click lands, and a click on the current value fires none but still consumes
                // the input.
                if (newVolume < Volume)
                {
                    if (CursorLeftEvent != null)
                    {
                        CursorLeftEvent();
                    }
                }
                if (newVolume > Volume)
                {
                    if (CursorRightEvent != null)
                    {
                        CursorRightEvent();
                    }
                }
                return true;
            }
            if (IsLink && MathUtil.Contains(GlobalRect, input.CursorPos))
            {
                // Hovering a link only raises a game-wide flag; the input still goes on to the
                // base widget handling.
                GameImpl.Instance.HoveringOverLink = true;
            }
            return base.HandleInput(input);
        }

        public override void Update()
        {
            base.Update();

            // Eases the selection amount toward 1 while selected and toward 0 otherwise, with
            // FrameTime / 0.25 as the step passed to MathUtil.Delt.
            SelectedTransition = MathUtil.Delt(SelectedTransition,
                IsSelected ? 1.0f : 0.0f, GameImpl.FrameTime / 0.25f);
            // The pulse clock runs only once the item is fully selected and resets only once it is
            // fully deselected, so a partly faded item keeps its phase.
            if (SelectedTransition >= 1.0f)
            {
                SelectedPulse += GameImpl.FrameTime;
            }
            else if (SelectedTransition <= 0.0f)
            {
                SelectedPulse = 0.0f;
            }
            // Blends from rest size 1 to 1.5 plus a sine wobble of one cycle per second of pulse
            // time; at SelectedTransition 0.5 with no wobble the scale is 1.25.
            Scale = MathHelper.Lerp(1.0f, MaxScale + (float)System.Math.Sin(SelectedPulse * MathHelper.TwoPi) * PulseScale,
                SelectedTransition);
            // Slides Transition toward 1 when TransitionIn is set and toward 0 otherwise, covering
            // the full range in half a second, clamped to 0..1.
            Transition = MathHelper.Clamp(Transition + (TransitionIn ? 1.0f : -1.0f) * GameImpl.FrameTime / 0.5f, 0.0f, 1.0f);
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
        {
            // Moves the draw position to the item's center, which every DrawString below uses as
            // its anchor.
            offset += LocalOffset + new Vector2(Size.X * 0.5f, Size.Y * 0.5f);

            // At Transition 0 the item is shifted by the whole TransitionFromDir; at 1 it sits at
            // rest.
            offset += (1.0f - Transition) * TransitionFromDir;

            GameImpl gameImpl = GameImpl.Instance;
            float defaultScale = GameImpl.MiramonteOutlinedDoubleDefaultScale;
            Vector2 size = gameImpl.MiramonteOutlinedDouble.MeasureString(Caption) * defaultScale;
            // Disabled takes priority: gray, then red when selected, else the item's own color.
            Color color = Enabled ? (IsSelected ? Color.Red : this.Col) : Color.Gray;
            if (Volume != -1)
            {
                // The origin is in unscaled font units, hence the division by defaultScale;
                // placing it at the caption's right end plus spacing makes the text end left of
                // center, leaving the right side for the icons.
                spriteBatch.DrawString(gameImpl.MiramonteOutlinedDouble, Caption, offset, color, 0.0f, new Vector2(size.X / defaultScale + Widget.DefaultSpacing, size.Y * 0.5f / defaultScale), defaultScale * Scale, SpriteEffects.None, 0.0f);
                float h = size.Y * Scale;
                float h2 = size.Y * Scale;
                // Draws ten icons, each h wide, starting just right of center; the first Volume of
                // them take the text color and the rest are gray, so Volume 3 lights icons 0, 1
                // and 2.
                for (int i = 0; i < 10; ++i)
                {
                    spriteBatch.Draw(Widget.VolumeIcon,
                        new Rectangle((int)(offset.X + Widget.DefaultSpacing + h * i), (int)(offset.Y - h2 * 0.5f), (int)h, (int)h2), i < Volume ? color : Color.Gray);
                }
            }
            else if (Checkbox)
            {
                spriteBatch.DrawString(gameImpl.MiramonteOutlinedDouble, Caption, offset, color, 0.0f, new Vector2(size.X / defaultScale + 10.0f, size.Y * 0.5f / defaultScale), defaultScale * Scale, SpriteEffects.None, 0.0f);
                float w = size.Y * Scale;
                float h2 = size.Y * Scale;
                // The box reuses the volume icon texture and is drawn white whether or not the
                // item is enabled.
                spriteBatch.Draw(Widget.VolumeIcon,
                    new Rectangle((int)(offset.X + Widget.DefaultSpacing), (int)(offset.Y - h2 * 0.5f), (int)w, (int)h2), Color.White);
                if (CheckboxVal)
                {
                    const float tickPadding = 4.0f;
                    // The tick overhangs the box by tickPadding on every side.
                    spriteBatch.Draw(Widget.Tick,
                        new Rectangle((int)(offset.X + Widget.DefaultSpacing - tickPadding), (int)(offset.Y - h2 * 0.5f - tickPadding), (int)(w + tickPadding * 2.0f), (int)(h2 + tickPadding * 2.0f)), Color.White);
                }
            }
            else
            {
                // Plain items are drawn centered on the item center.
                spriteBatch.DrawString(gameImpl.MiramonteOutlinedDouble, Caption, offset, color, 0.0f, size * 0.5f / defaultScale, defaultScale * Scale, SpriteEffects.None, 0.0f);
            }
        }
    }
}
