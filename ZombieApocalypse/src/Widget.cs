using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZombieApocalypse;

namespace ZombieApocalypse
{
    /// <summary>
    /// Base node of the widget tree, which represents the stuff in view at any given time.  WidgetContainer derives
    /// from it to hold zero or more child widgets.
    /// </summary>
    public class Widget
    {
        /// <summary>
        /// Rasterizer state shared by every scrollable container; without ScissorTestEnable the
        /// device's ScissorRectangle is ignored and scrolled children would draw outside their
        /// panel.
        /// </summary>
        public static RasterizerState ScissorEnabled;

        public static Texture2D PadButtons;
        public static Texture2D PadButtonsOutlined;
        public static Texture2D KeyIcons;
        public static Texture2D KeyBackground;
        public static Texture2D MouseButtonsOutlined;
        public static Texture2D Arrows;
        public static Texture2D CloseIcon;
        public static Texture2D TakeAllIcon;
        public static Texture2D SliderHandle;
        public static Texture2D DPad;
        public static Texture2D Tick;
        public static Texture2D Cross;
        public static Texture2D QuestDestination;
        public static Texture2D Button;
        public static Texture2D TabCornerLeft;
        public static Texture2D TabCornerRight;
        public static Texture2D White;
        public static Texture2D SkillIcon;
        public static Texture2D VolumeIcon;
        public static Texture2D OpinionGraph;
        public static Texture2D OpinionGraphPlot;
        public static Texture2D TitleTex;
        public static Texture2D SortOrderArrow;
        public static Texture2D SortByTime;
        public static Texture2D SortByWeight;
        public static Texture2D SortByWeightTotal;
        public static Texture2D SortByValue;
        public static Texture2D SortByValueTotal;
        public static Texture2D SortByType;

        // Our parent widget in the tree.  Will only be null for our Root.
        public WidgetContainer Parent;

        // If we are the child of a scrollable parent which is no longer displaying us (e.g. if we have been dragged
        // out of it) we might wish to know where we were i.e. what offset within the root scene our encapsulating
        // parent was at the last time it was rendered.  We therefore store this for convenience.
        public Vector2 ParentOffsetWhenOrphaned;

        // Where we are relative to our parent
        public Vector2 LocalOffset;

        // How big we are
        public Vector2 Size;

        // Whether we are currently highlighted (via e.g. gamepad / keyboard selection)
        public bool IsSelected;

        // Whether we are currently being dragged
        public bool IsBeingDragged;

        // Selection animation value
        private float SelectionAlpha = 0.0f;
        /// <summary>
        /// Seconds for the selection highlight to fade fully in or out; Update moves SelectionAlpha
        /// by FrameTime / 0.25 per frame, so at 0.05s frames it takes five frames.
        /// </summary>
        private const float SelectionFadeTime = 0.25f;

        // Widget style
        public enum StyleType
        {
            Default,
            Button,
            Tab,
            Outline,
            OutlineAndBackground
        }

        /// <summary>
        /// Selects the branch in Draw; Default only draws the selection highlight, so a widget with
        /// no style set shows nothing until it is selected.
        /// </summary>
        public StyleType Style;
        public Color BackgroundCol = Color.Gray;
        public Color BackgroundOutlineCol = Color.White;
        public bool Darken = false;

        /// <summary>
        /// Called at app startup to load assets
        /// </summary>
        /// <param name="graphicsDevice"></param>
        /// <param name="content"></param>
        public static void LoadWidgetContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            // Must run before any scrollable container draws, since its Draw passes this state to
            // SpriteBatch.Begin.
            ScissorEnabled = new RasterizerState { ScissorTestEnable = true };

            PadButtons = content.Load<Texture2D>("Textures\\HUD\\Buttons");
            PadButtonsOutlined = content.Load<Texture2D>("Textures\\HUD\\Buttons_Outlined");
            KeyIcons = content.Load<Texture2D>("Textures\\HUD\\Keys");
            KeyBackground = content.Load<Texture2D>("Textures\\HUD\\KeyBackground");
            MouseButtonsOutlined = content.Load<Texture2D>("Textures\\HUD\\MouseButtons");
            Arrows = content.Load<Texture2D>("Textures\\HUD\\Arrow");
            CloseIcon = content.Load<Texture2D>("Textures\\HUD\\CloseIcon");
            TakeAllIcon = content.Load<Texture2D>("Textures\\HUD\\TakeAllIcon");
            SliderHandle = content.Load<Texture2D>("Textures\\HUD\\SliderHandle");
            DPad = content.Load<Texture2D>("Textures\\HUD\\DPad");
            Tick = content.Load<Texture2D>("Textures\\HUD\\Tick");
            Cross = content.Load<Texture2D>("Textures\\HUD\\Cross");
            QuestDestination = content.Load<Texture2D>("Textures\\HUD\\QuestDestinationIcon");
            Button = content.Load<Texture2D>("Textures\\HUD\\Button");
            TabCornerLeft = content.Load<Texture2D>("Textures\\HUD\\TabCornerLeft");
            TabCornerRight = content.Load<Texture2D>("Textures\\HUD\\TabCornerRight");
            SkillIcon = content.Load<Texture2D>("Textures\\HUD\\SkillIcon");
            VolumeIcon = content.Load<Texture2D>("Textures\\HUD\\VolumeIcon");
            OpinionGraph = content.Load<Texture2D>("Textures\\HUD\\OpinionGraph");
            OpinionGraphPlot = content.Load<Texture2D>("Textures\\HUD\\OpinionGraphPlot");
            // Title art lives under Screens, not HUD, unlike the other widget textures.
            TitleTex = content.Load<Texture2D>("Textures\\Screens\\Title");
            SortOrderArrow = content.Load<Texture2D>("Textures\\HUD\\SortOrder");
            SortByTime = content.Load<Texture2D>("Textures\\Icons\\SortByTime");
            SortByWeight = content.Load<Texture2D>("Textures\\Icons\\SortByWeight");
            SortByWeightTotal = content.Load<Texture2D>("Textures\\Icons\\SortByWeightTotal");
            SortByValue = content.Load<Texture2D>("Textures\\Icons\\SortByValue");
            SortByValueTotal = content.Load<Texture2D>("Textures\\Icons\\SortByValueTotal");
            SortByType = content.Load<Texture2D>("Textures\\Icons\\SortByType");
        }

        /// <summary>
        /// Called at app shutdown to unload assets
        /// </summary>
        public static void UnloadWidgetContent()
        {
        }

        /// <summary>
        /// Compute our current on-screen position (trivial but useful)
        /// </summary>
        public Vector2 GlobalOffset
        {
            get
            {
                // Includes the parent's ContentsOffset, so a child of a scrolled container moves
                // with the scroll; a container's own ContentsOffset does not move the container
                // itself.
                return (Parent != null ? Parent.GlobalOffset + Parent.ContentsOffset : Vector2.Zero) + LocalOffset;
            }
        }

        /// <summary>
        /// Returns our global centre
        /// </summary>
        public Vector2 GlobalCentre
        {
            get
            {
                // Used as the reference point for directional and closest-widget selection
                // searches.
                return GlobalOffset + (Size * 0.5f);
            }
        }

        /// <summary>
        /// Returns the global rect of this widget as an integer rectangle
        /// </summary>
        public Rectangle GlobalRect
        {
            get
            {
                Vector2 globalOffset = GlobalOffset;
                // Position and size are truncated towards zero, so fractional offsets can shift
                // the rectangle by up to a pixel from the drawn one.
                return new Rectangle((int)globalOffset.X, (int)globalOffset.Y, (int)Size.X, (int)Size.Y);
            }
        }

        /// <summary>
        /// Compute our current parent-independent position and set it in ParentOffsetWhenOrphaned (useful when
        /// being dragged around by the user)
        /// </summary>
        public void SetGlobalOffsetWhenOrphaned()
        {
            // Reset first because the loop accumulates; calling this twice without the reset would
            // double the offset.
            ParentOffsetWhenOrphaned = Vector2.Zero;

            for (WidgetContainer w = Parent; w != null; w = w.Parent)
            {
                // Mirrors GlobalOffset but skips our own LocalOffset, so the result is where our
                // parent's contents area begins on screen.
                ParentOffsetWhenOrphaned += w.LocalOffset + w.ContentsOffset;

                // At the top of the chain, any offset the root itself kept from an earlier
                // orphaning is added, so nested detached trees still resolve to screen space.
                if (w.Parent == null)
                {
                    ParentOffsetWhenOrphaned += w.ParentOffsetWhenOrphaned;
                }
            }
        }

        public float Left()
        {
            return LocalOffset.X;
        }

        public float Top()
        {
            return LocalOffset.Y;
        }

        public float Right()
        {
            return LocalOffset.X + Size.X;
        }

        public float Bottom()
        {
            return LocalOffset.Y + Size.Y;
        }

        public Vector2 Centre()
        {
            return LocalOffset + (Size * 0.5f);
        }

        public float CentreX()
        {
            return LocalOffset.X + (Size.X * 0.5f);
        }

        public float CentreY()
        {
            return LocalOffset.Y + (Size.Y * 0.5f);
        }

        public virtual bool IsSelectable()
        {
            return false;
        }

        public virtual bool IsDraggable()
        {
            return false;
        }

        public virtual WidgetSelectionOwner GetSelectionOwner()
        {
            // Walks up until some ancestor overrides this; a widget in a tree with no owner gets
            // null.
            return Parent != null ? Parent.GetSelectionOwner() : null;
        }

        public bool IsSelectionOwnerDragging()
        {
            WidgetSelectionOwner selection = GetSelectionOwner();
            // A drag only counts once the cursor has moved from where it started, so a plain click
            // on a draggable widget is not treated as a drag.
            return selection != null && (selection.Dragging != null && (selection.Dragging.IsDraggable() && (selection.DragCursorStart != Input.Instance.CursorPos)));
        }

        /// <summary>
        /// Base implementation does nothing and returns false; overriden by interactive widgets
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public virtual bool HandleInput(Input input)
        {
            return false;
        }

        /// <summary>
        /// Base implementation just does selection updates; overriden by container widgets that need updates
        /// </summary>
        public virtual void Update()
        {
            // Update selection
            SelectionAlpha = MathHelper.Clamp(SelectionAlpha + (GameImpl.FrameTime / (IsSelected ? SelectionFadeTime : -SelectionFadeTime)), 0.0f, 1.0f);
        }

        /// <summary>
        /// Called to populate the scene with content.  Only end game widgets should override this method (container
        /// widgets should recurse downwards through their children)
        /// </summary>
        public virtual void Populate()
        {
        }

        /// <summary>
        /// Draw this widget's standard style (background, outline and selection highlight)
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="offset"></param>
        public virtual void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
        {
            // Do standard widget styles
            switch (Style)
            {
                case StyleType.Button:
                    // Darken halves the colour by modulating with grey before the caller's tint is
                    // applied.
                    DrawBackground(spriteBatch, offset, MathUtil.Modulate((Darken ? Color.Gray : Color.White), tint), false, false);
                    break;

                case StyleType.Tab:
                    DrawBackground(spriteBatch, offset, MathUtil.Modulate((Darken ? Color.Gray : Color.White), tint), true, false);
                    break;

                case StyleType.Outline:
                    // Selection
                    Rectangle localRect = GetLocalRect(offset);

                    // The background fill is only drawn while dragging, so an Outline widget is
                    // otherwise transparent inside.
                    if (IsBeingDragged)
                    {
                        DrawRect(spriteBatch, localRect, MathUtil.Modulate(BackgroundCol, tint));
                    }

                    if (SelectionAlpha > 0.0f)
                    {
                        // The highlight colour is scaled by SelectionAlpha and a further half, so
                        // a fully selected widget gets at most 50% strength.
                        DrawRect(spriteBatch, localRect, MathUtil.Modulate(Color.CornflowerBlue * SelectionAlpha * 0.5f, tint));
                    }

                    // Outline
                    DrawRectOutline(spriteBatch, localRect, MathUtil.Modulate((Darken ? Color.LightGray : BackgroundOutlineCol), tint));
                    break;

                case StyleType.OutlineAndBackground:
                    Rectangle localRect2 = GetLocalRect(offset);
                    DrawRect(spriteBatch, localRect2, MathUtil.Modulate(BackgroundCol, tint));

                    // Selection
                    if (SelectionAlpha > 0.0f)
                    {
                        DrawRect(spriteBatch, localRect2, MathUtil.Modulate(Color.CornflowerBlue * SelectionAlpha * 0.5f, tint));
                    }

                    // Outline
                    DrawRectOutline(spriteBatch, localRect2, MathUtil.Modulate((Darken ? Color.LightGray : BackgroundOutlineCol), tint));
                    break;

                default:
                    // Basic selection
                    if (SelectionAlpha > 0.0f)
                    {
                        Rectangle localRect3 = GetLocalRect(offset);
                        DrawRect(spriteBatch, localRect3, MathUtil.Modulate(Color.CornflowerBlue * SelectionAlpha * 0.5f, tint));
                    }
                    break;
            }
        }

        /// <summary>
        /// Get the local rectangle of the widget given the offset it is in from the origin.
        /// </summary>
        /// <param name="offset">Offset to the parent</param>
        /// <see cref="GlobalRect"/>
        public Rectangle GetLocalRect(Vector2 offset)
        {
            // offset is the parent's contents origin in screen space; LocalOffset is added here,
            // so callers must not include it themselves.
            return new Rectangle((int)(offset.X + LocalOffset.X), (int)(offset.Y + LocalOffset.Y), (int)Size.X, (int)Size.Y);
        }

        /// <summary>
        /// Get a width in pixels which represents the standard border width on widgets with them.
        /// </summary>
        /// <see cref="DefaultSpacing"/>
        /// <see cref="SmallSpacing"/>
        /// <see cref="ScrollbarWidth"/>
        public static float DefaultBorderWidth { get { return 16.0f * GameImpl.Instance.OldCoordinateConverter; } }

        /// <summary>
        /// Get the default spacing between widgets.
        /// </summary>
        /// <see cref="DefaultBorderWidth"/>
        /// <see cref="SmallSpacing"/>
        public static float DefaultSpacing { get { return 8.0f * GameImpl.Instance.OldCoordinateConverter; } }

        /// <summary>
        /// Get the small spacing between widgets.
        /// </summary>
        /// <see cref="DefaultBorderWidth"/>
        /// <see cref="DefaultSpacing"/>
        public static float SmallSpacing { get { return 4.0f * GameImpl.Instance.OldCoordinateConverter; } }

        /// <summary>
        /// Get the width of a scrollbar chunk (just optically chosen)
        /// </summary>
        public static float ScrollbarWidth { get { return 8.0f * GameImpl.Instance.OldCoordinateConverter; } }

        /// <summary>
        /// Draw a custom background with fixed-size corners, and expanded-edge, centre section.
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="offset">offset to the parent</param>
        /// <param name="col"></param>
        /// <param name="tab"></param>
        /// <param name="skip_top"></param>
        protected void DrawBackground(SpriteBatch spriteBatch, Vector2 offset, Color col, bool tab, bool skip_top)
        {
            Texture2D tex = Widget.Button;
            // The source corners are 16x16 texels while the destination corner is
            // DefaultBorderWidth, so corners scale with the coordinate converter rather than
            // staying texel-sized.
            int e = (int)Widget.DefaultBorderWidth;
            int x = (int)(offset.X + LocalOffset.X);
            int y = (int)(offset.Y + LocalOffset.Y);
            int xe = x + (int)Size.X;
            int ye = y + (int)Size.Y;
            // Width and height of the stretched middle; if Size is under twice the border these go
            // negative and the edges and centre collapse.
            int w = (int)Size.X - e * 2;
            int h = (int)Size.Y - e * 2;

            // Top left corner
            spriteBatch.Draw(tex, new Rectangle(x, y, e, e), new Rectangle(0, 0, 16, 16), col);

            // Top right corner
            spriteBatch.Draw(tex, new Rectangle(xe - e, y, e, e), new Rectangle(48, 0, 16, 16), col);

            // Bottom left corner
            if (tab)
            {
                // Tabs replace the lower corners with separate textures and omit the bottom edge
                // so the tab runs into whatever lies below it.
                spriteBatch.Draw(Widget.TabCornerLeft, new Rectangle(x, ye - e, e, e), new Rectangle(0, 0, 16, 16), col);
            }
            else
            {
                spriteBatch.Draw(tex, new Rectangle(x, ye - e, e, e), new Rectangle(0, 48, 16, 16), col);
            }

            // Bottom right corner
            if (tab)
            {
                spriteBatch.Draw(Widget.TabCornerRight, new Rectangle(xe - e, ye - e, e, e), new Rectangle(0, 0, 16, 16), col);
            }
            else
            {
                spriteBatch.Draw(tex, new Rectangle(xe - e, ye - e, e, e), new Rectangle(48, 48, 16, 16), col);
            }

            // Left edge
            spriteBatch.Draw(tex, new Rectangle(x, y + e, e, h), new Rectangle(0, 16, 16, 32), col);

            // Right edge
            spriteBatch.Draw(tex, new Rectangle(xe - e, y + e, e, h), new Rectangle(48, 16, 16, 32), col);

            // Top edge
            if (!skip_top)
            {
                spriteBatch.Draw(tex, new Rectangle(x + e, y, w, e), new Rectangle(16, 0, 32, 16), col);
            }

            // Bottom edge
            if (!tab)
            {
                spriteBatch.Draw(tex, new Rectangle(x + e, ye - e, w, e), new Rectangle(16, 48, 32, 16), col);
            }

            // Centre
            spriteBatch.Draw(tex, new Rectangle(x + e, y + e, w, h + (tab ? e : 0)), new Rectangle(16, 16, 32, 32), col);
        }

        public static void DrawRect(SpriteBatch spriteBatch, Rectangle rect, Color col)
        {
            spriteBatch.Draw(Widget.White, rect, col);
        }

        public static void DrawRectOutline(SpriteBatch spriteBatch, Rectangle rect, Color col)
        {
            // Right and bottom lines sit at rect.Right and rect.Bottom, one pixel outside the
            // rectangle, so the outline is Width+1 by Height+1.
            spriteBatch.Draw(Widget.White, new Rectangle(rect.Left, rect.Top, 1, rect.Height), col);
            spriteBatch.Draw(Widget.White, new Rectangle(rect.Left, rect.Top, rect.Width, 1), col);
            spriteBatch.Draw(Widget.White, new Rectangle(rect.Right, rect.Top, 1, rect.Height), col);
            spriteBatch.Draw(Widget.White, new Rectangle(rect.Left, rect.Bottom, rect.Width, 1), col);
        }

        public static void DrawRectOutline(SpriteBatch spriteBatch, Rectangle rect, Color col, int thickness)
        {
            // Thickness grows outward from the left and top edges; with thickness 3 the left line
            // starts two pixels left of rect.Left and the height grows by four.
            int offset = thickness - 1; // because we're starting from top-left
            spriteBatch.Draw(Widget.White, new Rectangle(rect.Left - offset, rect.Top - offset, thickness, rect.Height + offset * 2), col);
            spriteBatch.Draw(Widget.White, new Rectangle(rect.Left - offset, rect.Top - offset, rect.Width + offset * 2, thickness), col);
            spriteBatch.Draw(Widget.White, new Rectangle(rect.Right, rect.Top - offset, thickness, rect.Height + offset * 2), col);
            spriteBatch.Draw(Widget.White, new Rectangle(rect.Left - offset, rect.Bottom, rect.Width + offset * 2, thickness), col);
        }
    }
}
