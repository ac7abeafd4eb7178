using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZombieApocalypse;

namespace ZombieApocalypse
{
    /// <summary>
    /// A container widget which holds child widgets as its contents
    /// </summary>
    public class WidgetContainer : Widget
    {
        // Our list of child widget pointers
        public List<Widget> Children = new List<Widget>();

        // Whether we are scrollable or not when we get more children than we can show
        public bool Scrollable;
        /// <summary>
        /// Only moves the drawn scroll bar; the contents area is not narrowed, so children may draw
        /// under it.
        /// </summary>
        public bool ScrollBarOnLeft;
        /// <summary>
        /// Not read here; it is consulted by whatever moves the selection between containers.
        /// </summary>
        public bool AllowCursorUpDownToLeaveMe;

        // The size of the contents in our local space
        public Vector2 ContentsSize;

        // How much we scroll the contents around (generally only used for scrollers)
        public Vector2 ContentsOffset;

        /// <summary>
        /// Trivial constructor
        /// </summary>
        public WidgetContainer()
        {
        }

        /// <summary>
        /// Trivial constructor taking size
        /// </summary>
        /// <param name="size"></param>
        public WidgetContainer(Vector2 size)
        {
            Size = size;
        }

        /// <summary>
        /// Get the number of child widgets we have
        /// </summary>
        /// <returns></returns>
        public int GetNumChildren()
        {
            return Children.Count;
        }

        /// <summary>
        /// Get one of the child widgets by its index
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public Widget GetChild(int i)
        {
            return Children[i];
        }

        /// <summary>
        /// Tell what index child is.
        /// </summary>
        /// <returns>Index of child or -1 if not found</returns>
        /// <param name="child">Child.</param>
        public int IndexOfChild(Widget child)
        {
            return Children.IndexOf(child);
        }

        /// <summary>
        /// Add a child to the end of our child set (also updates its parent pointer appropriately).
        /// </summary>
        /// <param name="child"></param>
        /// <see cref="InsertChild"/>
        public void AddChild(Widget child)
        {
            Children.Add(child);

            child.Parent = this;
        }

        /// <summary>
        /// Insert a new widget at an index in the child list.
        /// </summary>
        /// <param name="child">Child.</param>
        /// <param name="i">Index.</param>
        public void InsertChild(Widget child, int i)
        {
            Children.Insert(i, child);

            child.Parent = this;
        }

        /// <summary>
        /// Delete one of our child widgets (also updates its parent to null)
        /// </summary>
        /// <param name="child"></param>
        public void DeleteChild(Widget child)
        {
            Children.Remove(child);
            // The offset is captured while Parent is still set; clearing Parent first would make
            // the walk see no ancestors.
            child.SetGlobalOffsetWhenOrphaned();
            child.Parent = null;
        }

        /// <summary>
        /// Delete all child widgets (also updates parents to null)
        /// </summary>
        public void DeleteAllChildren()
        {
            // Each child's offset is stored before the list is cleared, for the same reason as in
            // DeleteChild.
            foreach (Widget widget in Children)
            {
                widget.SetGlobalOffsetWhenOrphaned();
                widget.Parent = null;
            }

            Children.Clear();
        }

        /// <summary>
        /// Handle input; we iterate over our child widgets and call HandleInput on them returning true if
        /// any of them return true, otherwise we return false
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public override bool HandleInput(Input input)
        {
            foreach (var child in Children)
            {
                // Children scrolled wholly out of view are skipped, so clicks cannot reach items
                // hidden by the scissor.
                if (Scrollable)
                {
                    if (ContentsOffset.Y + child.LocalOffset.Y > Size.Y || ContentsOffset.Y + child.LocalOffset.Y + child.Size.Y < 0)
                    {
                        continue;
                    }
                }

                // First child to consume the input stops the loop, so earlier children in the list
                // take priority.
                if (child.HandleInput(input))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Update function; our base implementation just updates our children
        /// </summary>
        public override void Update()
        {
            // If we're scrollable and using the gamepad or keyboard and we have a selection, smooth-follow it
            if (Scrollable)
            {
                // Assumes a scrollable container always has a selection owner; GetSelectionOwner
                // returns null otherwise and this would throw.
                if (!GetSelectionOwner().UsingMouse)
                {
                    Widget selected = GetSelectionOwner().Selected;

                    // Only follows a direct child; a selected grandchild inside a nested container
                    // does not scroll this one.
                    if (selected != null && selected.Parent == this)
                    {
                        // Target offset centres the selection, clamped so the list never scrolls
                        // past either end; if contents fit, the range is just 0.
                        float destOffset = MathHelper.Clamp(Size.Y * 0.5f - selected.LocalOffset.Y - (selected.Size.Y * 0.5f), Math.Min(0, Size.Y - ContentsSize.Y), 0);
                        // Speed scales with distance: 1000 px/s when close, rising towards 10000
                        // px/s at a gap of 1000, so long jumps settle quickly.
                        float amount = MathHelper.Lerp(1000.0f, 10000.0f, Math.Abs((destOffset - ContentsOffset.Y) / 1000.0f)) * GameImpl.FrameTime;
                        ContentsOffset.Y = MathUtil.Delt(ContentsOffset.Y, destOffset, amount);
                    }
                }
            }

            // The base call is needed to animate this container's own selection highlight.
            base.Update();

            foreach (Widget child in Children)
            {
                child.Update();
            }
        }

        /// <summary>
        /// Populate our children
        /// </summary>
        public override void Populate()
        {
            foreach (Widget child in Children)
            {
                child.Populate();
            }
        }

        /// <summary>
        /// Scroll by the given amount, clamping the contents within the bounds of our size
        /// </summary>
        /// <param name="amount"></param>
        public void Scroll(float amount)
        {
            // The lower bound is negative content overflow; with Size.Y 200 and ContentsSize.Y 500
            // the offset stays in [-300, 0].
            ContentsOffset.Y = MathHelper.Clamp(ContentsOffset.Y + amount, Math.Min(0, Size.Y - ContentsSize.Y), 0);
        }

        /// <summary>
        /// Returns the local scroll rect in a Rectangle struct
        /// </summary>
        /// <returns></returns>
        public Rectangle GetScrollBarRect(Vector2 offset)
        {
            int w = (int)Widget.ScrollbarWidth;
            // The thumb's top is the fraction scrolled times the visible height; offset 200 of
            // contents 400 with Size.Y 100 puts it 50 down with height 25. ContentsSize.Y must be
            // non-zero.
            return new Rectangle((int)(offset.X + (ScrollBarOnLeft ? 0.0f : Size.X - w)),
                                 (int)(offset.Y + (Size.Y * (-ContentsOffset.Y / ContentsSize.Y))),
                                 w,
                                 (int)(Size.Y * (Size.Y / ContentsSize.Y)));
        }

        /// <summary>
        /// Draw this widget and those of its children which are visible within our (possibly scrolled) contents area
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="offset"></param>
        public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
        {
            // Our own background is drawn before scissoring so it is not clipped by our own
            // rectangle.
            base.Draw(spriteBatch, offset, tint);

            GraphicsDevice graphicsDevice = GameImpl.Instance.GraphicsDevice;
            Rectangle scissorRectangle = Rectangle.Empty;

            // Turn on custom scissoring if we're scrollable
            if (Scrollable)
            {
                // End the spritebatch
                Rectangle localRect = GetLocalRect(offset);
                // The scissor rectangle only takes effect when a batch begins, so the current
                // batch must be flushed before it changes.
                spriteBatch.End();

                // Tell the graphics device to scissor to our viewport
                scissorRectangle = graphicsDevice.ScissorRectangle;
                // Intersected with the current scissor so a scroller nested inside another stays
                // clipped by both.
                graphicsDevice.ScissorRectangle = Rectangle.Intersect(scissorRectangle, localRect);
                spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.LinearWrap, null, ScissorEnabled);

                // Draw the scroll bar if we have more contents than size
                if (ContentsSize.Y > Size.Y)
                {
                    int scrollWidth = (int)Widget.ScrollbarWidth;
                    Widget.DrawRect(spriteBatch, new Rectangle(ScrollBarOnLeft ? localRect.Left : localRect.Right - scrollWidth, localRect.Y, scrollWidth, localRect.Height), MathUtil.Modulate(new Color(0.25f, 0.25f, 0.25f, 0.25f), tint));
                    Widget.DrawRectOutline(spriteBatch, new Rectangle(ScrollBarOnLeft ? localRect.Left : localRect.Right - scrollWidth, localRect.Y, scrollWidth, localRect.Height), tint);
                    // LocalOffset is added because GetScrollBarRect only adds the given offset,
                    // unlike GetLocalRect.
                    Widget.DrawRect(spriteBatch, GetScrollBarRect(LocalOffset + offset), tint);
                }
            }

            // Now add in our contents offset on top
            offset += (LocalOffset + ContentsOffset);

            // Now draw child widgets (which may be widget containers and hence recurse)
            foreach (Widget child in Children)
            {
                if (Scrollable)
                {
                    // The same visibility test as HandleInput; partially visible children are
                    // drawn and left to the scissor to clip.
                    if (((ContentsOffset.Y + child.LocalOffset.Y) > Size.Y) || ((ContentsOffset.Y + child.LocalOffset.Y + child.Size.Y) < 0))
                    {
                        continue;
                    }
                }

                // A dragged child is left out here so it can be drawn elsewhere on top, following
                // the cursor.
                if (!child.IsBeingDragged)
                {
                    child.Draw(spriteBatch, offset, tint);
                }
            }

            // Undo custom scissoring if we put it on
            if (Scrollable)
            {
                // The previous scissor is restored so siblings drawn after this container are not
                // clipped to it.
                spriteBatch.End();
                graphicsDevice.ScissorRectangle = scissorRectangle;
                // The batch resumes with scissoring on and the restored rectangle, which is
                // expected to cover the area the caller was drawing in.
                spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.LinearWrap, null, ScissorEnabled);
            }
        }

        /// <summary>
        /// Get the top-left-most selectable widget that is a descendant of this widget.
        /// </summary>
        /// <returns>Selectable widget or null</returns>
        public Widget GetFirstSelectableDescendant()
        {
            // Depth-first in child order, so the result is first in list order; it is top-left
            // only if children are added in layout order.
            foreach (Widget child in Children)
            {
                if (child.IsSelectable())
                {
                    return child;
                }
                else
                {
                    WidgetContainer childAsContainer = child as WidgetContainer;

                    if (childAsContainer != null)
                    {
                        Widget selectable = childAsContainer.GetFirstSelectableDescendant();

                        if (selectable != null)
                        {
                            return selectable;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Find the best selectable widget that is a descendant of a given position in global space, in the given
        /// direction (used when the user hits left, right, up or down on a joystick/dpad whilst no widget is selected)
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="dir"></param>
        /// <param name="bestDist"></param>
        /// <returns></returns>
        Widget FindBestSelectableDescendantInDir(Vector2 pos, Vector2 dir, ref float bestDist)
        {
            Widget newBestWidget = null;

            foreach (var child in Children)
            {
                // See if this one is better
                if (child.IsSelectable())
                {
                    if (Scrollable)
                    {
                        // Hacky heuristic to skip children that are scrolled off-screen
                        if ((ContentsOffset.Y + child.LocalOffset.Y > Size.Y) || (ContentsOffset.Y + child.LocalOffset.Y + child.Size.Y < 0))
                        {
                            continue;
                        }
                    }

                    Vector2 childCentre = child.GlobalCentre - pos;
                    float dist = childCentre.Length();

                    // Skips the widget sitting at pos, normally the current selection, so movement
                    // cannot select it again.
                    if (dist < 0.001f)
                    {
                        continue;
                    }

                    childCentre /= dist;

                    // Accepts candidates within 60 degrees either side of dir (dot with the unit
                    // vector at least 0.5), keeping the nearest.
                    if (dist < bestDist &&
                        Vector2.Dot(dir, childCentre) >= Math.Cos(MathHelper.ToRadians(60.0f)))
                    {
                        newBestWidget = child;
                        bestDist = dist;
                    }
                }

                // See if one of our descendents is better
                WidgetContainer asContainer = child as WidgetContainer;

                if (asContainer != null)
                {
                    // Recursion gets a copy of the best distance so the child only returns widgets
                    // that beat it, and we adopt them only if they do.
                    float childBestDist = bestDist;
                    Widget childBestWidget = asContainer.FindBestSelectableDescendantInDir(pos, dir, ref childBestDist);

                    if (childBestWidget != null && childBestDist < bestDist)
                    {
                        newBestWidget = childBestWidget;
                        bestDist = childBestDist;
                    }
                }
            }

            return newBestWidget;
        }

        /// <summary>
        /// Boilerplate wrapper around the recursive version of FindBestSelectableDescendantInDir
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        public Widget FindBestSelectableDescendantInDir(Vector2 pos, Vector2 dir)
        {
            float dist = float.MaxValue;
            return FindBestSelectableDescendantInDir(pos, dir, ref dist);
        }

        /// <summary>
        /// Find the selectable widget that is a descendant of a given position in global space that is closest overall
        /// to the given position (used when the user hits left, right, up or down on a joystick/dpad whilst any
        /// widget is selected - we fall back to get the widget which is closest to the current position)
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="bestDist"></param>
        /// <returns></returns>
        Widget FindClosestSelectableDescendant(Vector2 pos, ref float bestDist)
        {
            Widget newBestWidget = null;

            foreach (var child in Children)
            {
                if (child.IsSelectable())
                {
                    Vector2 childCentre = child.GlobalCentre - pos;
                    float dist = childCentre.Length();

                    if (dist < bestDist)
                    {
                        newBestWidget = child;
                        bestDist = dist;
                    }
                }

                WidgetContainer asContainer = child as WidgetContainer;

                if (asContainer != null)
                {
                    float childBestDist = bestDist;
                    Widget childBestWidget = asContainer.FindClosestSelectableDescendant(pos, ref childBestDist);

                    if (childBestWidget != null && childBestDist < bestDist)
                    {
                        newBestWidget = childBestWidget;
                        bestDist = childBestDist;
                    }
                }
            }

            return newBestWidget;
        }

        /// <summary>
        /// Find the selectable descendant whose global rectangle contains the given position
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Widget FindSelectableDescendantContainingPos(Vector2 pos)
        {
            foreach (var child in Children)
            {
                if (child.IsSelectable() && MathUtil.Contains(child.GlobalRect, pos))
                {
                    return child;
                }

                WidgetContainer asContainer = child as WidgetContainer;

                if (asContainer != null)
                {
                    // Descends into a scrollable container only when pos is inside it, so hidden
                    // scrolled items under the cursor are not hit.
                    if (!asContainer.Scrollable || MathUtil.Contains(asContainer.GlobalRect, pos))
                    {
                        Widget widget = asContainer.FindSelectableDescendantContainingPos(pos);

                        if (widget != null)
                        {
                            return widget;
                        }
                    }
                }
            }

            return null;
        }

        public WidgetContainer FindScrollableDescendantContainingPos(Vector2 pos)
        {
            foreach (var child in Children)
            {
                WidgetContainer asContainer = child as WidgetContainer;

                if (asContainer != null)
                {
                    // Returns the outermost scrollable container under pos; nested scrollers
                    // inside it are not searched.
                    if (asContainer.Scrollable && MathUtil.Contains(asContainer.GlobalRect, pos))
                    {
                        return asContainer;
                    }

                    WidgetContainer widget = asContainer.FindScrollableDescendantContainingPos(pos);

                    if (widget != null)
                    {
                        return widget;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Expose this for public consumption also
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Widget FindClosestSelectableDescendant(Vector2 pos)
        {
            float dist = float.MaxValue;
            return FindClosestSelectableDescendant(pos, ref dist);
        }

        /// <summary>
        /// Find the equipment widget which matches the specified equipment
        /// </summary>
        /// <param name="equipment"></param>
        /// <returns></returns>
        public EquipmentWidget FindEquipmentWidget(Equipment equipment)
        {
            foreach (var child in Children)
            {
                EquipmentWidget asEquipment = child as EquipmentWidget;

                // Match is by reference equality on Equipment, unless that type overloads ==.
                if (asEquipment != null && asEquipment.Equipment == equipment)
                {
                    return asEquipment;
                }

                WidgetContainer asContainer = child as WidgetContainer;

                if (asContainer != null)
                {
                    EquipmentWidget asEquipmentWidget = asContainer.FindEquipmentWidget(equipment);

                    if (asEquipmentWidget != null)
                    {
                        return asEquipmentWidget;
                    }
                }
            }

            return null;
        }
    }
}
