/*
 * Drives full-screen menus that fade and slide between each other. Each menu stacks its MenuItem
 * list down the screen in BuildMenu, slides the items in or out one per update, and moves
 * Transition between 0 and 1 over FadeTime. Assigning ChildMenu makes this menu slide its items
 * out and fade to 0; it then calls ChildMenu.Populate once, and from then on passes Update,
 * HandleInput and Draw to the child. When the child reports IsFinished, it is disposed, this menu
 * is rebuilt and fades back in, and a pending resume-session request is passed up through Back.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Linq;

namespace ZombieApocalypse
{
    public class BaseMenu : WidgetSelectionOwner
    {
        /// <summary>
        /// Time for Transition to go fully from 0 to 1 or back, in the units of GameImpl.FrameTime,
        /// shared by every menu.
        /// </summary>
        public static float FadeTime = 0.5f;
        
        /// <summary>
        /// Set to request closing; the menu then fades out, and IsFinished only reports true once
        /// that fade is complete.
        /// </summary>
        protected bool Finished;
        /// <summary>
        /// Read by the parent in OnChildMenuFinished, which then sets its own flag and calls Back,
        /// so a title-menu press closes each menu up the chain.
        /// </summary>
        protected bool WantResumeSession;
        /// <summary>
        /// Fade level from 0 (hidden) to 1 (fully shown). Input is taken only at exactly 1 and the
        /// child takes over only at exactly 0; the clamp in UpdateImpl is what makes both exact
        /// values reachable.
        /// </summary>
        protected float Transition;
        protected BaseMenu ChildMenu;
        protected ButtonPromptBarWidget BtnPromptBar;
        /// <summary>
        /// Number of leading entries of Items whose TransitionIn is set. UpdateImpl moves it by one
        /// per update, so items slide in first to last and out last to first.
        /// </summary>
        private int MenuItemTransitionedIn;
        protected List<MenuItem> Items = new List<MenuItem>();

        public BaseMenu()
        {
        }

        public virtual void Dispose()
        {
            if (ChildMenu != null)
            {
                ChildMenu.Dispose();
            }
        }

        public virtual void OnFontModeChanged()
        {
            if (ChildMenu != null)
            {
                ChildMenu.OnFontModeChanged();
            }
        }

        /// <summary>
        /// Finished alone is not enough: the parent disposes the child as soon as this returns
        /// true, so it waits until the fade-out has reached 0.
        /// </summary>
        public virtual bool IsFinished()
        {
            return Finished && Transition == 0.0f;
        }

        /// <summary>
        /// Skips only the menu fade-in; the items still slide in one per update unless
        /// TransitionMenuItemsInImmediately is also called.
        /// </summary>
        public void FadeInAlready()
        {
            Transition = 1.0f;
        }

        /// <summary>
        /// Also runs again from OnChildMenuFinished, so the layout is rebuilt each time a child
        /// menu closes.
        /// </summary>
        public override void Populate()
        {
            BuildMenu(0.5f);
            PortraitGallery.Instance.ClearPortraits();
        }

        /// <summary>
        /// Re-adds every item as a child widget and stacks them downward from yOffset times the
        /// screen height. On a 720-high screen with yOffset 0.5 the first item sits at y 360, and
        /// the next at 360 plus that item's height plus the gap. Even-indexed items slide in from
        /// the right and odd ones from the left, so the list interleaves.
        /// </summary>
        protected void BuildMenu(float yOffset)
        {
            DeleteAllChildren();

            Size = GameImpl.Instance.GetScreenSize();
            float screenWidth = Size.X;
            float screenHeight = Size.Y;

            float y = screenHeight * yOffset;

            for (int i = 0; i < Items.Count; i++)
            {
                MenuItem item = Items[i];
                AddChild(item);
                item.CalcSize();
                item.LocalOffset.Y = y;
                item.TransitionFromDir = new Vector2(Size.X * (i % 2 == 1 ? -1.0f : 1.0f), 0.0f);
                y += item.Size.Y + (GameImpl.Instance.LargeFonts ? 3.0f : 6.0f) * GameImpl.Instance.OldCoordinateConverter;
            }

            EnsureValidSelection();
        }

        public MenuItem SelectedMenuItem
        {
            get
            {
                return Selected as MenuItem;
            }
        }

        public override void Click()
        {
            if (SelectedMenuItem != null)
            {
                SelectedMenuItem.OnSelected();
            }
        }

        public override void Back()
        {
        }

        /// <summary>
        /// AwardmentsMenu keeps the base class's left/right handling; every other menu hands the
        /// press to the selected item and reports whether that item used it.
        /// </summary>
        protected override bool CursorLeft()
        {
            if (this is AwardmentsMenu)
            {
                return base.CursorLeft();
            }
            else
            {
                return SelectedMenuItem != null && SelectedMenuItem.OnCursorLeft();
            }
        }

        protected override bool CursorRight()
        {
            if (this is AwardmentsMenu)
            {
                return base.CursorRight();
            }
            else
            {
                return SelectedMenuItem != null && SelectedMenuItem.OnCursorRight();
            }
        }

        public override bool HandleInput(Input input)
        {
            // Once this menu has fully faded out, the child receives all input.
            if (ChildMenu != null && Transition == 0.0f)
            {
                return ChildMenu.HandleInput(input);
            }

            // While fading, after closing, or while a child waits for the fade-out to end, input
            // is left unhandled.
            if (Finished || ChildMenu != null || Transition != 1.0f)
            {
                return false;
            }

            // The faster decrement and increment inputs go to the selected item before the base
            // class sees the input.
            if (input.IsJustPressed(InputFunction.Menu_DecrementFaster) && SelectedMenuItem != null && SelectedMenuItem.OnCursorLeft())
            {
                return true;
            }
            if (input.IsJustPressed(InputFunction.Menu_IncrementFaster) && SelectedMenuItem != null && SelectedMenuItem.OnCursorRight())
            {
                return true;
            }

            if (base.HandleInput(input))
            {
                return true;
            }

            // With a session running, the title-menu input asks to resume it: the flag is set so
            // that each parent also backs out, and then this menu calls Back.
            if (Session.Instance != null && input.IsJustPressed(InputFunction.TitleMenu))
            {
                WantResumeSession = true;
                Back();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The flag is read before Dispose, then the child and its prompt bar are dropped and the
        /// menu repopulated. With ChildMenu now null, UpdateImpl starts fading this menu back in on
        /// the same update.
        /// </summary>
        protected virtual void OnChildMenuFinished()
        {
            bool wantResumeSession = ChildMenu.WantResumeSession;
            ChildMenu.Dispose();
            ChildMenu = null;
            BtnPromptBar = null;
            Populate();
            if (wantResumeSession)
            {
                WantResumeSession = true;
                Back();
            }
        }

        public override void Update()
        {
            // While the child is active, only the child updates; on the update where it finishes,
            // this menu is restored and also runs its own update in the same call.
            if (ChildMenu != null && Transition == 0.0f)
            {
                ChildMenu.Update();
                if (ChildMenu.IsFinished())
                {
                    OnChildMenuFinished();
                }
                else
                {
                    return;
                }
            }
            base.Update();

            UpdateImpl();
        }

        /// <summary>
        /// Snaps every item to the end state that UpdateImpl would reach, and sets the counter to
        /// match so the one-per-update sliding does not replay.
        /// </summary>
        public void TransitionMenuItemsInImmediately()
        {
            bool trans = !Finished && ChildMenu == null;

            if (trans)
            {
                MenuItemTransitionedIn = Items.Count;
                foreach (MenuItem item in Items)
                {
                    item.TransitionIn = true;
                    item.Transition = 1.0f;
                }
            }
            else
            {
                MenuItemTransitionedIn = 0;
                foreach (MenuItem item in Items)
                {
                    item.TransitionIn = false;
                    item.Transition = 0.0f;
                }
            }
        }

        public virtual void UpdateImpl()
        {
            // trans means fading towards shown: a menu is shown only while it is not finished and
            // has no child.
            bool trans = !Finished && ChildMenu == null;

            // Get menu items to slide in and out in a nice order
            if (trans && MenuItemTransitionedIn < Items.Count)
            {
                Items[MenuItemTransitionedIn].TransitionIn = true;
                MenuItemTransitionedIn++;
            }
            else if (!trans && MenuItemTransitionedIn > 0)
            {
                MenuItemTransitionedIn--;
                Items[MenuItemTransitionedIn].TransitionIn = false;
                // While items are still sliding out, the fade is held at shown, so fading out
                // begins only after the last item has left. With FadeTime 0.5 and a frame time of
                // 1/60, Transition changes by 1/30 per update, so a full fade takes 30 updates.
                trans = true;
            }

            // Portraits follow the same direction. If the first portrait still reports
            // transitioning in after its update, the menu fade keeps rising.
            if (PortraitGallery.Instance.IsValid)
            {
                for (int i = 0; i < PortraitGallery.Instance.Portraits.Length; i++)
                {
                    Portrait portrait = PortraitGallery.Instance.Portraits[i];
                    portrait.TransitioningIn = trans;
                    portrait.Update();
                }
                if (PortraitGallery.Instance.Portraits.Length > 0 && PortraitGallery.Instance.Portraits[0].TransitioningIn)
                {
                    trans = true;
                }
            }

            Transition = MathHelper.Clamp(Transition + (trans ? 1.0f : -1.0f) * GameImpl.FrameTime / FadeTime, 0.0f, 1.0f);
            // Wait until we have fully faded out before we build the new child menu
            if (ChildMenu != null && Transition == 0.0f)
            {
                ChildMenu.Populate();
            }
        }

        /// <summary>
        /// Selects the whole-scene render target and clears it, so any drawing done before this
        /// call in a frame is wiped.
        /// </summary>
        public void DrawBackgroundCol(GraphicsDevice graphicsDevice,Color col)
        {
            GameImpl game = GameImpl.Instance;
            SpriteBatch sb = game.SpriteBatch;
            graphicsDevice.SetRenderTarget(game.EntireSceneRenderTarget);
            graphicsDevice.Clear(col);
        }

        /// <summary>
        /// Clears the scene to black and draws the portraits over it when the gallery is valid.
        /// </summary>
        public void DrawBackground(GraphicsDevice graphicsDevice)
        {
            GameImpl game = GameImpl.Instance;
            SpriteBatch sb = game.SpriteBatch;
            DrawBackgroundCol(graphicsDevice,Color.Black);

            if (PortraitGallery.Instance.IsValid)
            {
                for (int i = 0; i < PortraitGallery.Instance.Portraits.Length; i++)
                {
                    PortraitGallery.Instance.Portraits[i].Draw(graphicsDevice);
                }
            }
        }

        /// <summary>
        /// Clears the scene to black, then stretches tex over the whole viewport.
        /// </summary>
        public void DrawBackgroundTex(GraphicsDevice graphicsDevice, Texture2D tex)
        {
            GameImpl game = GameImpl.Instance;
            SpriteBatch sb = game.SpriteBatch;
            DrawBackgroundCol(graphicsDevice, Color.Black);
            sb.Begin();
            sb.Draw(tex, new Rectangle(0, 0, graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height), Color.White);
            sb.End();
        }

        public void DrawMenuOptions(GraphicsDevice graphicsDevice)
        {
            GameImpl game = GameImpl.Instance;
            SpriteBatch sb = game.SpriteBatch;
            
            sb.Begin();
            base.Draw(sb, Vector2.Zero, Color.White);
            sb.End();
        }

        /// <summary>
        /// Centres msg horizontally at 62.5% of the viewport height, wrapping it to the full
        /// viewport width.
        /// </summary>
        public void DrawMessage(GraphicsDevice graphicsDevice, String msg)
        {
            GameImpl game = GameImpl.Instance;
            SpriteBatch sb = game.SpriteBatch;
            Vector2 pos = new Vector2(graphicsDevice.Viewport.Width * 0.5f, graphicsDevice.Viewport.Height * 0.625f);
            sb.Begin();
            GameStringUtil.DrawString(sb, game.MiramonteOutlinedDouble, msg, graphicsDevice.Viewport.Width, pos, Color.White, GameStringUtil.Justify.Centre, 1.0f);
            sb.End();
        }

        /// <summary>
        /// Shown only when a gamepad is in use, or always in Intro. The bar stays just below the
        /// bottom edge until Transition passes 0.75 and then rises: the factor max(0, 4T-3) is 0 at
        /// T 0.75, 0.5 at 0.875 and 1 at T 1, when it rests BtnPromptBarOffset above the bottom
        /// edge.
        /// </summary>
        public void DrawButtonPromptBar(GraphicsDevice graphicsDevice)
        {
            if (BtnPromptBar != null && (Input.Instance.IsUsingPad || this is Intro))
            {
                GameImpl game = GameImpl.Instance;
                SpriteBatch sb = game.SpriteBatch;
                sb.Begin();
                Vector2 bpPos = new Vector2(Size.X * 0.5f - BtnPromptBar.Size.X * 0.5f, Size.Y - (BtnPromptBar.Size.Y + ButtonPromptBar.BtnPromptBarOffset) * Math.Max(0.0f, Transition * 4.0f - 3.0f));
                BtnPromptBar.Draw(sb, bpPos, Color.White);
                sb.End();
            }
        }

        public void Draw(GraphicsDevice graphicsDevice)
        {
            // Once this menu has faded out, the child draws in its place.
            if (ChildMenu != null && Transition == 0.0f)
            {
                ChildMenu.Draw(graphicsDevice);
            }
            else
            {
                DrawImpl(graphicsDevice);
            }
        }

        /// <summary>
        /// Order matters: DrawBackground selects and clears the scene target, the items and the
        /// prompt bar are drawn on top, and the scene then goes to DrawToBackBuffer, which Intro
        /// calls with Transition instead of 1.
        /// </summary>
        public virtual void DrawImpl(GraphicsDevice graphicsDevice)
        {
            DrawBackground(graphicsDevice);
            DrawMenuOptions(graphicsDevice);
            DrawButtonPromptBar(graphicsDevice);
            

            GameImpl.Instance.DrawToBackBuffer(1.0f);
        }
    }
}
