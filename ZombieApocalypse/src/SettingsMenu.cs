/*
 * Top-level settings menu that opens sub-menus, collects whether any of them changed settings, and
 * saves the changes on a background thread when the menu is left. Each handler opens its sub-menu
 * through ChildMenu. When the sub-menu finishes, OnChildMenuFinished merges its SaveRequired flag
 * into this menu's flag. UpdateImpl drives a two-state machine. In Setting, it keeps the prompt
 * bar and last caption in step with the pending save. When Finished is set and the transition has
 * ended with a save pending, it starts the save thread, switches to Saving and clears Finished. In
 * Saving, it polls the thread every frame and sets Finished once the thread has ended. DrawImpl
 * draws the menu in Setting and a black screen with a saving message in Saving.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using CoreLib;
using System.Threading;

namespace ZombieApocalypse {
    public class SettingsMenu : BaseMenu {
        /// <summary>
        /// Vertical layout offset passed to BuildMenu both on Populate and after a font mode
        /// change.
        /// </summary>
        const float MenuOffset = 0.45f;
        /// <summary>
        /// Once set to true by a sub-menu, this stays true; nothing here resets it.
        /// </summary>
        bool SaveRequired = false;
        /// <summary>
        /// Ensures the last item is relabelled only once.
        /// </summary>
        bool HasSetCaption = false;
        State CurrentState;
        Thread MyThread;
        /// <summary>
        /// Item that was selected when the prompt bar was last built; a different selection forces
        /// a rebuild.
        /// </summary>
        MenuItem BtnPromptItemSelected;
        enum State {
            Setting,
            Saving
        }

        public SettingsMenu() {
            InitMenuItems();
        }

        /// <summary>
        /// The Back entry must stay last, because UpdateImpl relabels Items[Items.Count - 1] once a
        /// save is pending.
        /// </summary>
        void InitMenuItems() {
            Items.Clear();
            Items.Add(new MenuItem(GameImpl.Translate("MENU_Language"), OnLanguageSettings));
            Items.Add(new MenuItem(GameImpl.Translate("MENU_ControlsSettings"), OnControlsSettings));
            Items.Add(new MenuItem(GameImpl.Translate("MENU_SoundSettings"), OnSoundSettings));
            Items.Add(new MenuItem(GameImpl.Translate("MENU_GraphicsSettings"), OnGraphicsSettings));
            Items.Add(new MenuItem(GameImpl.Translate("MENU_Credits"), OnCredits));
            Items.Add(new MenuItem(GameImpl.Translate("MENU_UpdateNotes"), OnUpdateNotes));
            Items.Add(new MenuItem(GameImpl.Translate("MENU_ContactDetails"), OnContactDetails));
            Items.Add(new MenuItem(GameImpl.Translate("HUD_Back"), OnBack));
        }

        /// <summary>
        /// Items are recreated so their captions are translated again for the new font mode, then
        /// shown without an entry transition.
        /// </summary>
        public override void OnFontModeChanged() {
            InitMenuItems();
            BuildMenu(MenuOffset);
            TransitionMenuItemsInImmediately();
            base.OnFontModeChanged();
        }

        public override void Populate() {
            BuildMenu(MenuOffset);
            PortraitGallery.Instance.ClearPortraits();
            PortraitGallery.Instance.SetPortrait(0, "UNIQUEID_JuanitaBaca", new Color(164, 89, 39), new Vector2(0, 1));
            PortraitGallery.Instance.SetPortrait(1, "UNIQUEID_FelipeEspinosa", new Color(89, 31, 33), new Vector2(0, -1));
            PortraitGallery.Instance.SetPortrait(2, "UNIQUEID_MikeDoolin", new Color(49, 59, 77), new Vector2(0, 1));
            PortraitGallery.Instance.SetupPanels(20, 660, -10, 710, 370, 880, 400, 840);
            PortraitGallery.Instance.GeneratePortraits();
        }

        void OnSoundSettings() {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            ChildMenu = new SoundSettings();
        }

        void OnGraphicsSettings() {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            ChildMenu = new GraphicsSettings();
        }

        void OnLanguageSettings() {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            ChildMenu = new LanguageSettings();
        }

        void OnControlsSettings() {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            ChildMenu = new ControlsSettings();
        }

        public void OnCredits() {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            ChildMenu = new Credits();
        }

        public void OnUpdateNotes() {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            ChildMenu = new UpdateNotes();
        }

        public void OnContactDetails() {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            ChildMenu = new ContactDetails();
        }

        /// <summary>
        /// Menu-entry version of leaving: it plays the select sound. The input-driven Back override
        /// below only sets Finished.
        /// </summary>
        void OnBack() {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            Finished = true;
        }

        public override void Back() {
            Finished = true;
        }

        public override void UpdateImpl() {
            base.UpdateImpl();

            switch (CurrentState) {
                case State.Setting: {
                        // Rebuilt when there is no bar yet or the selection has changed. The Back
                        // prompt reads "save settings" while a save is pending.
                        if (BtnPromptBar == null || Selected != BtnPromptItemSelected) {
                            (BtnPromptBar = new ButtonPromptBarWidget()).AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_Select"), InputFunction.Menu_MainAction));
                            BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate(SaveRequired ? "HUD_SaveSettings" : "HUD_Back"), InputFunction.Menu_Back));
                            BtnPromptItemSelected = SelectedMenuItem;
                        }
                        if (SaveRequired && !HasSetCaption) {
                            Items[Items.Count - 1].SetCaption(GameImpl.Translate("HUD_SaveSettings"));
                            HasSetCaption = true;
                        }
                        // Acts only after the transition has reached 0. Without a pending save
                        // nothing happens here and Finished stays set.
                        if (Finished && Transition == 0) {
                            if (SaveRequired) {
                                // The save runs on a separate thread, so frames keep updating and
                                // drawing the saving screen meanwhile.
                                MyThread = new Thread(ScreenSizer.SaveSettingsThreadFunc);
                                MyThread.Start();
                                CurrentState = State.Saving;
                                // Clearing Finished keeps the menu open until the save thread
                                // ends.
                                Finished = false;
                                PortraitGallery.Instance.ClearPortraits();
                            }
                        }
                        break;
                    }
                case State.Saving: {
                        // Join(0) returns immediately, and true only once the thread has ended;
                        // the menu then finishes. SaveRequired is still true, but the Setting
                        // branch that starts a thread no longer runs.
                        if (MyThread != null && MyThread.Join(0)) {
                            MyThread = null;
                            Finished = true;
                        }
                        break;
                    }
            }
        }

        public override void DrawImpl(GraphicsDevice graphicsDevice) {
            var game = GameImpl.Instance;
            var sb = game.SpriteBatch;
            switch (CurrentState) {
                case State.Setting: {
                        DrawBackground(graphicsDevice);
                        DrawMenuOptions(graphicsDevice);
                        DrawButtonPromptBar(graphicsDevice);
                        // The menu is drawn at full strength. While saving, the message fades
                        // using Transition instead.
                        game.DrawToBackBuffer(1f);
                        break;
                    }
                case State.Saving: {
                        DrawBackgroundCol(graphicsDevice, Color.Black);
                        DrawMessage(graphicsDevice, GameImpl.Translate(GameImpl.MENU_Saving));
                        game.DrawToBackBuffer(Transition);
                        break;
                    }
            }
        }

        /// <summary>
        /// Only the four settings sub-menus report SaveRequired. A change on any of them keeps the
        /// save pending. Credits, update notes and contact details leave it unchanged.
        /// </summary>
        protected override void OnChildMenuFinished() {
            var soundSettings = ChildMenu as SoundSettings;
            if (soundSettings != null) {
                SaveRequired |= soundSettings.SaveRequired;
            }
            var graphicSettings = ChildMenu as GraphicsSettings;
            if (graphicSettings != null) {
                SaveRequired |= graphicSettings.SaveRequired;
            }
            var langSettings = ChildMenu as LanguageSettings;
            if (langSettings != null) {
                SaveRequired |= langSettings.SaveRequired;
            }
            var controlsSettings = ChildMenu as ControlsSettings;
            if (controlsSettings != null) {
                SaveRequired |= controlsSettings.SaveRequired;
            }
            base.OnChildMenuFinished();
        }
    }
}
