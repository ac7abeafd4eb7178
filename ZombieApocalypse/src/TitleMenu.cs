/*
 * Serves as both the title screen and the in-game pause menu, with the constructor flag choosing
 * which items are built. Choosing an item plays the select sound and either opens a child menu
 * (save/load, awardments, settings) or sets one of the public Want flags plus Finished for the
 * owner to read. When a child menu closes, its result is checked first: a chosen load slot ends
 * this menu, and newly unlocked cheats rebuild the item list. Each frame the title image slides
 * down while the menu is idle and back up when a child menu opens or the menu finishes.
 */
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class TitleMenu : BaseMenu
    {
        private bool IsPauseMenu;

        public bool WantQuit;
        public bool WantNewGame;
        public bool WantLatestSave;
        public bool WantCheats;
        public SaveGameData WantLoadSlotData;

        /// <summary>
        /// Stays -1 until the load menu closes with a slot chosen, and is set together with
        /// WantLoadSlotData.
        /// </summary>
        public int WantLoadSlot = -1;

        /// <summary>
        /// Runs from 0, title fully above the screen, to 1, title resting at the top edge.
        /// </summary>
        private float TitleTransition = 0.0f;

        public TitleMenu(bool pause_menu)
        {
            IsPauseMenu = pause_menu;
            InitMenuItems();
        }

        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            SaveGameMenu.LoadContent(graphicsDevice, content);
        }

        public static void UnloadContent()
        {
            SaveGameMenu.UnloadContent();
        }

        /// <summary>
        /// Clears the list first so it can be rebuilt after a font change or cheat unlock without
        /// duplicates. The title screen gets, in order: Resume Last Save (only with saves), New
        /// Game, Load Game, optional Cheats/Editor/Blank Editor, Awardments, Settings, Quit To
        /// Windows; the pause menu gets Resume, Save Game, Load Game, optional Cheats, Awardments,
        /// Settings, Quit Game.
        /// </summary>
        private void InitMenuItems()
        {
            Items.Clear();

            if (IsPauseMenu)
            {
                Items.Add(new MenuItem(GameImpl.Translate("MENU_Resume"), OnResume));
            }

            if (IsPauseMenu)
            {
                Items.Add(new MenuItem(GameImpl.Translate("MENU_SaveGame"), OnSaveGame));
            }
            else
            {
                if (GameImpl.Instance.HasAnySaveGames)
                {
                    Items.Add(new MenuItem(GameImpl.Translate("MENU_ResumeLastSave"), OnResumeLastSave));
                }
                Items.Add(new MenuItem(GameImpl.Translate("MENU_NewGame"), OnNewGame));
            }
            // The third argument is the save-game check, so this item is built either way and only
            // its extra flag changes.
            Items.Add(new MenuItem(GameImpl.Translate("MENU_LoadGame"), OnLoadGame, GameImpl.Instance.HasAnySaveGames));

            if (GameImpl.Instance.IsCheatModeEnabled())
            {
                MenuItem cheats_item = new MenuItem(GameImpl.Translate("MENU_Cheats"), OnCheats);
                cheats_item.Col = Color.HotPink;
                Items.Add(cheats_item);
                // The two editor entries appear only on the title screen, never while paused.
                if (!IsPauseMenu)
                {
                    Items.Add(new MenuItem(GameImpl.Translate("MENU_Editor"), OnEditor));
                    Items.Add(new MenuItem(GameImpl.Translate("MENU_BlankEditor"), OnBlankEditor));
                }
            }


            int awarded, total;
            Awardments.Instance.GetNumAwarded(out awarded, out total);
            // The awarded/total counts are baked into the label, e.g. "(3/20)", so they only
            // change when the items are rebuilt.
            Items.Add(new MenuItem(GameImpl.Translate("MENU_Awardments") + " (" + awarded + "/" + total + ")", OnAwardments));
            Items.Add(new MenuItem(GameImpl.Translate("MENU_Settings"), OnSettings));

            if (IsPauseMenu)
            {
                Items.Add(new MenuItem(GameImpl.Translate("MENU_QuitGame"), OnQuitGame));
            }
            else
            {
                Items.Add(new MenuItem(GameImpl.Translate("MENU_QuitToWindows"), OnQuitToDashboard));
            }
        }

        public override void OnFontModeChanged()
        {
            InitMenuItems();
            BuildMenu(0.5f); // jump straight to half transition, this function won't get called unless settings menu is up so skip the fly in transition for the main menu
            TransitionMenuItemsInImmediately();
            base.OnFontModeChanged();
        }

        public override void Populate()
        {
            base.Populate();

            PortraitGallery.Instance.SetPortrait(0, "UNIQUEID_AliceIvers", new Color(68, 140, 203), new Vector2(0, -1));
            PortraitGallery.Instance.SetPortrait(1, "UNIQUEID_JoeWheeler", new Color(242, 101, 34), new Vector2(0, 1));
            PortraitGallery.Instance.SetPortrait(2, "UNIQUEID_IshamSeely", new Color(247, 148, 29), new Vector2(0, -1));

            PortraitGallery.Instance.SetupPanels(96, 658, 42, 720, 350, 868, 440, 846);
            PortraitGallery.Instance.GeneratePortraits();
        }

        /// <summary>
        /// Only a load-mode child with a chosen slot ends this menu; closing the save menu returns
        /// here. The child is inspected before base.OnChildMenuFinished runs.
        /// </summary>
        protected override void OnChildMenuFinished()
        {
            SaveGameMenu save_menu = ChildMenu as SaveGameMenu;
            if (save_menu != null && save_menu.Loading && save_menu.SelectedSlot != -1)
            {
                WantLoadSlot = save_menu.SelectedSlot;
                WantLoadSlotData = save_menu.SlotData[save_menu.SelectedSlot];
                Finished = true;
            }
            AwardmentsMenu awards_menu = ChildMenu as AwardmentsMenu;
            // Rebuilding brings in the Cheats item when cheat mode is now enabled.
            if (awards_menu != null && awards_menu.UnlockedCheats)
            {
                InitMenuItems();
            }
            base.OnChildMenuFinished();
        }

        /// <summary>
        /// On the title screen Back does nothing, so the menu can only be left by choosing an item.
        /// </summary>
        public override void Back()
        {
            if (IsPauseMenu)
            {
                Finished = true;
            }
        }

        public override void UpdateImpl()
        {
            base.UpdateImpl();

            // The prompt bar is created on the first update.
            if (BtnPromptBar == null)
            {
                BtnPromptBar = new ButtonPromptBarWidget();
                BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_Select"), InputFunction.Menu_MainAction));
            }

            // The title slides in only while no child menu is open, the menu is not finishing and
            // its own transition has reached halfway.
            bool wants_transition = (!Finished && ChildMenu == null && Transition >= 0.5f);
            // Moves 1/0.125 per second, so a full slide takes 0.125 s; at a FrameTime of 1/60 each
            // step is about 0.133, about 8 frames end to end.
            TitleTransition = MathHelper.Clamp(TitleTransition + ((wants_transition) ? 1.0f : -1.0f) * GameImpl.FrameTime / 0.125f, 0.0f, 1.0f);
        }

        public override void DrawImpl(GraphicsDevice graphicsDevice)
        {
            GameImpl game = GameImpl.Instance;
            SpriteBatch sb = game.SpriteBatch;

            DrawBackground(graphicsDevice);

            DrawMenuOptions(graphicsDevice);
            DrawButtonPromptBar(graphicsDevice);

            // title pic
            float WIDTH = 832 * game.OldCoordinateConverter;
            float HEIGHT = 128 * game.OldCoordinateConverter;
            // With a converter of 1 the 832x128 image is centred horizontally and its top moves
            // from -128 to 0 as TitleTransition goes from 0 to 1.
            float OFFSCREEN_Y = HEIGHT;
            float y_pos = Microsoft.Xna.Framework.MathHelper.Lerp(-OFFSCREEN_Y, 0.0f, TitleTransition);

            sb.Begin();
            sb.Draw(Widget.TitleTex, new Rectangle((int)(Size.X * 0.5f - WIDTH * 0.5f), (int)y_pos, (int)WIDTH, (int)HEIGHT), Color.White);
            sb.End();

            game.DrawToBackBuffer(1.0f);
        }

        public void OnEditor()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            GameImpl.Instance.RunEditor(false);
        }

        public void OnBlankEditor()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            GameImpl.Instance.RunEditor(true);
        }

        public void OnResume()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            Finished = true;
        }

        public void OnResumeLastSave()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            WantLatestSave = true;
            Finished = true;
        }

        public void OnNewGame()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            WantNewGame = true;
            Finished = true;
        }

        public void OnLoadGame()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            ChildMenu = new SaveGameMenu(true);
        }

        public void OnSaveGame()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            ChildMenu = new SaveGameMenu(false);
        }

        public void OnQuitGame()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            WantQuit = true;
            Finished = true;
        }

        /// <summary>
        /// Finishes without setting any Want flag, unlike OnQuitGame, which also sets WantQuit.
        /// </summary>
        public void OnQuitToDashboard()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            Finished = true;
        }

        /// <summary>
        /// From the title screen this also starts play, with the latest save if any exists and a
        /// new game otherwise; from the pause menu only WantCheats is added.
        /// </summary>
        public void OnCheats()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            if (!IsPauseMenu)
            {
                if (GameImpl.Instance.HasAnySaveGames)
                {
                    WantLatestSave = true;
                }
                else
                {
                    WantNewGame = true;
                }
            }
            WantCheats = true;
            Finished = true;
        }

        public void OnAwardments()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            ChildMenu = new AwardmentsMenu();
        }

        public void OnSettings()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            ChildMenu = new SettingsMenu();
        }
    }
}
