/*
 * Routes menu input for a tree of widgets and keeps track of the one selected widget. HandleInput
 * lets the base container handle input first. It then scrolls the scrollable descendant under the
 * cursor and moves the selection to whatever the cursor hovers over. Next it starts, continues or
 * ends a mouse press, which drags a widget or scrolls a container. If no press is in progress, it
 * handles the main action, back and stick moves with a repeat delay. Update calls
 * EnsureValidSelection every frame, and Draw paints the dragged widget again at the cursor.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class WidgetSelectionOwner : WidgetContainer
    {
        /// <summary>
        /// Content distance moved per unit of wheel input, and per frame of holding the mouse on
        /// the scroll bar track outside the thumb.
        /// </summary>
        public static float MouseWheelScrollAmount = 100;
        
        private Widget _selected;
        /// <summary>
        /// The setter clears IsSelected on the old widget before setting it on the new one, so the
        /// flag follows this property; assigning null just deselects.
        /// </summary>
        public Widget Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                if (_selected != null)
                {
                    _selected.IsSelected = false;
                }
                _selected = value;
                if (_selected != null)
                {
                    _selected.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Widget pressed with Menu_Click, kept until release whether or not it is draggable; a
        /// press only starts when both this and Scrolling are null, so at most one is set.
        /// </summary>
        public Widget Dragging;
        public Vector2 DragCursorStart;
        /// <summary>
        /// Cursor position relative to the widget's global offset at press time, so Draw keeps the
        /// grab point under the cursor.
        /// </summary>
        public Vector2 DragCursorPosOnDraggedObject;
        /// <summary>
        /// Set when cursor movement during the press scrolled the widget's scrollable parent; a
        /// release then does not count as a click.
        /// </summary>
        public bool DraggingHasScrolled;

        public WidgetContainer Scrolling;
        /// <summary>
        /// True when the press began in the scroll bar's column of a container whose contents are
        /// taller than it; DraggingScrollBar further requires the press to be on the thumb itself.
        /// </summary>
        public bool ScrollingUsingScrollBar;
        public bool DraggingScrollBar;
        
        /// <summary>
        /// True after mouse actions, false after button or stick actions; while true, hover
        /// selection runs even if the cursor has not moved.
        /// </summary>
        public bool UsingMouse;

        /// <summary>
        /// Time of the last stick move; reset to zero once the stick is released, so the next push
        /// acts at once.
        /// </summary>
        protected TimeSpan LeftStickTime;
        protected int LeftStickHeldDown; // if it's 1, we'll be slower to move until it reaches 2
        
        public override WidgetSelectionOwner GetSelectionOwner()
        {
            return this;
        }

        /// <summary>
        /// Returns true if an input was handeled. Only the first container to handle an input is expected to do so.
        /// That way, Widgets that should stop Menu_Back from going through, will.
        /// </summary>
        public override bool HandleInput(Input input)
        {
            // Children get the input first, so a nested container that handles it stops it here.
            if (base.HandleInput(input))
            {
                return true;
            }
            
            WidgetContainer scrollable = FindScrollableDescendantContainingPos(input.CursorPos);

            if (scrollable != null)
            {
                // While a widget inside this container is held, vertical cursor motion scrolls by
                // the same delta, e.g. cursor y 200 to 190 gives Scroll(-10).
                if (Dragging != null && Dragging.Parent == scrollable && input.CursorPos.Y != input.OldCursorPos.Y)
                {
                    scrollable.Scroll(input.CursorPos.Y - input.OldCursorPos.Y);
                    DraggingHasScrolled = true;
                    UsingMouse = true;
                }

                // Positive means up; a wheel value of 1 scrolls by 100.
                float dirY = input.GetAnalogueState(InputFunction.Menu_ScrollUp) - input.GetAnalogueState(InputFunction.Menu_ScrollDown);
                if (dirY != 0)
                {
                    scrollable.Scroll(dirY * MouseWheelScrollAmount);
                    UsingMouse = true;
                }
            }
            
            // Hover selection runs only when the cursor moved or the mouse is in use, so after
            // stick navigation a resting cursor does not pull the selection back.
            if ((input.CursorPos - input.OldCursorPos).LengthSquared() > 0 || UsingMouse)
            {
                Widget newSelected = FindSelectableDescendantContainingPos(input.CursorPos);
                if (newSelected != null && Selected != newSelected)
                {
                    Selected = newSelected;
                    UsingMouse = true;
                    SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
                }
            }

            if (Dragging == null && Scrolling == null)
            {
                if (input.IsJustPressed(InputFunction.Menu_Click))
                {
                    Widget clickStart = FindSelectableDescendantContainingPos(input.CursorPos);
                    if (clickStart != null)
                    {
                        // Captured so no other handler sees this frame's click.
                        input.Capture(InputFunction.Menu_Click, Input.Captured.ThisFrame);
                        Selected = clickStart;
                        Dragging = clickStart;
                        DragCursorStart = input.CursorPos;
                        // The first press on a selectable widget also selects it, and drag state
                        // is reset for the new press.
                        DragCursorPosOnDraggedObject = input.CursorPos - Dragging.GlobalOffset;
                        DraggingHasScrolled = false;
                        UsingMouse = true;
                        if (Dragging.IsDraggable())
                        {
                            Dragging.IsBeingDragged = true;
                        }
                    }
                    else if (scrollable != null)
                    {
                        Scrolling = scrollable;

                        Rectangle scrollBarRect = Scrolling.GetScrollBarRect(Scrolling.GlobalOffset);
                        // The column test uses X only and needs overflowing contents; the thumb
                        // test adds the thumb rectangle's Y range.
                        ScrollingUsingScrollBar = Scrolling.ContentsSize.Y > Scrolling.Size.Y && input.CursorPos.X >= scrollBarRect.Left && input.CursorPos.X <= scrollBarRect.Right;
                        DraggingScrollBar = ScrollingUsingScrollBar && input.CursorPos.Y >= scrollBarRect.Top && input.CursorPos.Y <= scrollBarRect.Bottom;
                        UsingMouse = true;
                    }
                }
            }
            else
            {
                // Held button: continue the current press; the dragged widget itself is moved only
                // in Draw.
                if (input.IsPressed(InputFunction.Menu_Click))
                {
                    if (Scrolling != null)
                    {
                        if (ScrollingUsingScrollBar)
                        {
                            if (DraggingScrollBar)
                            {
                                // Dragging the thumb scales the cursor delta by contents/visible
                                // height and flips its sign, e.g. contents 1000, size 250, cursor
                                // down 10 gives Scroll(-40).
                                Scrolling.Scroll(-(input.CursorPos.Y - input.OldCursorPos.Y) * (Scrolling.ContentsSize.Y / Scrolling.Size.Y));
                            }
                            else
                            {
                                // A press on the track steps the contents a page toward the cursor
                                // each frame while the cursor stays in the column and inside the
                                // container.
                                Rectangle scrollBarRect = Scrolling.GetScrollBarRect(Scrolling.GlobalOffset);
                                if (input.CursorPos.X >= scrollBarRect.Left && input.CursorPos.X <= scrollBarRect.Right &&
                                    input.CursorPos.Y >= Scrolling.GlobalRect.Top && input.CursorPos.Y <= Scrolling.GlobalRect.Bottom)
                                {
                                    // Above the thumb scrolls up, below it scrolls down; once the
                                    // thumb reaches the cursor, the press turns into a thumb drag.
                                    if (input.CursorPos.Y <= scrollBarRect.Top)
                                    {
                                        Scrolling.Scroll(MouseWheelScrollAmount);
                                    }
                                    else if (input.CursorPos.Y >= scrollBarRect.Bottom)
                                    {
                                        Scrolling.Scroll(-MouseWheelScrollAmount);
                                    }
                                    else
                                    {
                                        DraggingScrollBar = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A press on empty space in the container scrolls the content with the
                            // cursor, with the opposite sign to a thumb drag.
                            Scrolling.Scroll(input.CursorPos.Y - input.OldCursorPos.Y);
                        }
                    }
                }
                else
                {
                    // Release: a non-draggable widget clicks unless the content scrolled; a
                    // draggable one clicks only if the cursor is back exactly at its start and
                    // nothing scrolled, otherwise it drops.
                    if (Dragging != null)
                    {
                        if (!Dragging.IsDraggable())
                        {
                            if (!DraggingHasScrolled)
                            {
                                Click();
                            }
                        }
                        else if (DragCursorStart == input.CursorPos && !DraggingHasScrolled)
                        {
                            Click();
                        }
                        else
                        {
                            Drop();
                        }
                        Dragging.IsBeingDragged = false;
                        Dragging = null;
                    }
                    else if(Scrolling != null)
                    {
                        Scrolling = null;
                        ScrollingUsingScrollBar = false;
                    }
                }
                // Returns true on every frame of a press and on its release frame, so the main
                // action, back and stick input are skipped meanwhile.
                return true;
            }

            if (input.IsJustPressed(InputFunction.Menu_MainAction))
            {
                UsingMouse = false;
                Click();
                return true;
            }
            if (input.IsJustPressed(InputFunction.Menu_Back))
            {
                UsingMouse = false;
                Back();
                return true;
            }

            // Wait a bit before moving with the left stick.

            TimeSpan now = GameImpl.Instance.Time;

            // Repeat delay: the counter is 1 after the first move, so the second move waits 300
            // ms; from then on moves come every 75 ms. Directions are tried in the order up, down,
            // left, right, and a direction counts only if the cursor move found a target.
            if (now - LeftStickTime > TimeSpan.FromMilliseconds(LeftStickHeldDown <= 1 ? 300d : 75d))
            {
                if (input.GetAnalogueState(InputFunction.Menu_Up, rejectPerpendicularInputs: true) > 0.1f && CursorUp())
                {
                    UsingMouse = false;
                    LeftStickTime = now;
                    LeftStickHeldDown++;
                    return true;
                }
                else if (input.GetAnalogueState(InputFunction.Menu_Down, rejectPerpendicularInputs: true) > 0.1f && CursorDown())
                {
                    UsingMouse = false;
                    LeftStickTime = now;
                    LeftStickHeldDown++;
                    return true;
                }
                else if (input.GetAnalogueState(InputFunction.Menu_Left, rejectPerpendicularInputs: true) > 0.1f && CursorLeft())
                {
                    UsingMouse = false;
                    LeftStickTime = now;
                    LeftStickHeldDown++;
                    return true;
                }
                else if (input.GetAnalogueState(InputFunction.Menu_Right, rejectPerpendicularInputs: true) > 0.1f && CursorRight())
                {
                    UsingMouse = false;
                    LeftStickTime = now;
                    LeftStickHeldDown++;
                    return true;
                }
                else
                {
                    // No direction moved, so the next move starts again with the slow delay.
                    LeftStickHeldDown = 0;
                }
            }
            else
            {
                // When the stick is released during the wait, clearing the time lets the next push
                // act at once.
                if (input.GetAnalogueState(InputFunction.Menu_Up, rejectPerpendicularInputs: true) <= 0.1f &&
                    input.GetAnalogueState(InputFunction.Menu_Down, rejectPerpendicularInputs: true) <= 0.1f &&
                    input.GetAnalogueState(InputFunction.Menu_Left, rejectPerpendicularInputs: true) <= 0.1f &&
                    input.GetAnalogueState(InputFunction.Menu_Right, rejectPerpendicularInputs: true) <= 0.1f)
                {
                    LeftStickTime = TimeSpan.Zero;
                }
            }
            return false;
        }

        /// <summary>
        /// Inside a scrollable container the search is first limited to that container, and it
        /// leaves only if the container allows it. With nothing selected, the search starts from
        /// the origin. Returns false when no widget lies in that direction.
        /// </summary>
        protected virtual bool CursorUp()
        {
            Widget newSelected = null;
            if (Selected != null && Selected.Parent != null && Selected.Parent.Scrollable)
            {
                newSelected = Selected.Parent.FindBestSelectableDescendantInDir(Selected.GlobalCentre, -Vector2.UnitY);
                if (newSelected == null && Selected.Parent.AllowCursorUpDownToLeaveMe)
                {
                    newSelected = FindBestSelectableDescendantInDir(Selected.GlobalCentre, -Vector2.UnitY);
                }
            }
            else
            {
                newSelected = FindBestSelectableDescendantInDir(Selected != null ? Selected.GlobalCentre : Vector2.Zero, -Vector2.UnitY);
            }

            if (newSelected != null)
            {
                Selected = newSelected;
                SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Mirror of CursorUp, searching in +Y.
        /// </summary>
        protected virtual bool CursorDown()
        {
            Widget newSelected = null;
            if (Selected != null && Selected.Parent != null && Selected.Parent.Scrollable)
            {
                newSelected = Selected.Parent.FindBestSelectableDescendantInDir(Selected.GlobalCentre, Vector2.UnitY);
                if (newSelected == null && Selected.Parent.AllowCursorUpDownToLeaveMe)
                {
                    newSelected = FindBestSelectableDescendantInDir(Selected.GlobalCentre, Vector2.UnitY);
                }
            }
            else
            {
                newSelected = FindBestSelectableDescendantInDir(Selected != null ? Selected.GlobalCentre : Vector2.Zero, Vector2.UnitY);
            }

            if (newSelected != null)
            {
                Selected = newSelected;
                SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Left and right always search the whole tree, even from inside a scrollable container.
        /// </summary>
        protected virtual bool CursorLeft()
        {
            Widget newSelected = FindBestSelectableDescendantInDir(Selected != null ? Selected.GlobalCentre : Vector2.Zero, -Vector2.UnitX);
            if (newSelected != null)
            {
                Selected = newSelected;
                SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
                return true;
            }
            else
            {
                return false;
            }
        }

        protected virtual bool CursorRight()
        {
            Widget newSelected = FindBestSelectableDescendantInDir(Selected != null ? Selected.GlobalCentre : Vector2.Zero, Vector2.UnitX);
            if (newSelected != null)
            {
                Selected = newSelected;
                SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Empty hooks for subclasses: Click runs on release or the main action, Back on Menu_Back,
        /// Drop when a moved draggable is released.
        /// </summary>
        public virtual void Click()
        {
        }

        public virtual void Back()
        {
        }

        public virtual void Drop()
        {
        }

        /// <summary>
        /// A widget removed from the tree (null Parent) or made unselectable is replaced by the
        /// nearest selectable one. For a removed widget, its last position is rebuilt from
        /// ParentOffsetWhenOrphaned. With nothing selected, the first selectable descendant is
        /// chosen, which may be null.
        /// </summary>
        public void EnsureValidSelection()
        {
            if (Selected != null)
            {
                if (!Selected.IsSelectable() || Selected.Parent == null)
                {
                    Selected = FindClosestSelectableDescendant(
                        Selected.Parent != null ? Selected.GlobalCentre : Selected.ParentOffsetWhenOrphaned + Selected.Centre());
                }
            }
            else
            {
                Selected = GetFirstSelectableDescendant();
            }
        }

        public void SelectEquipmentWidget(Equipment equipment)
        {
            Selected = FindEquipmentWidget(equipment);
            if (Selected != null && Selected.Parent != null && Selected.Parent.Scrollable)
            {
                // Centres the widget in its scrollable parent, clamped to the valid range. E.g.
                // parent 400, contents 1000, widget at y 600 with height 50: 200-600-25 = -425,
                // inside [-600, 0]. Contents shorter than the parent give the range [0, 0].
                float offset = MathHelper.Clamp(Selected.Parent.Size.Y * 0.5f - Selected.LocalOffset.Y - Selected.Size.Y * 0.5f,
                    Math.Min(0, Selected.Parent.Size.Y - Selected.Parent.ContentsSize.Y), 0);
                Selected.Parent.ContentsOffset.Y = offset;
            }
        }

        public override void Update()
        {
            base.Update();
            // Runs after base.Update so that widgets changed in that update are already reflected
            // when the selection is checked.
            EnsureValidSelection();
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
        {
            base.Draw(spriteBatch, offset, tint);
            // Drawn after base so the dragged copy appears over the other widgets.
            if (Dragging != null && Dragging.IsDraggable())
            {
                Dragging.Draw(spriteBatch, Input.Instance.CursorPos - DragCursorPosOnDraggedObject - Dragging.LocalOffset, tint);
            }
        }
    }
}
