/*
 * Language selection menu with items for English, Spanish, Hungarian and Russian, plus a Back
 * item. A language item goes through SetLanguage. SetLanguage switches the game language, flags
 * SaveRequired, clears open info screen stacks and the cheat menu when a session exists, and then
 * calls GameImpl.OnFontModeChanged. This menu's OnFontModeChanged rebuilds the items so their
 * labels are translated again. Populate sets three portraits and the screen region they use.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using CoreLib;

namespace ZombieApocalypse
{
    class LanguageSettings : BaseMenu
    {
        /// <summary>
        /// Set to true on every SetLanguage call and never cleared in this class.
        /// </summary>
        public bool SaveRequired = false;

        public LanguageSettings()
        {
            InitMenuItems();
        }

        private void InitMenuItems()
        {
            // Clears first because InitMenuItems runs again on every font mode change; without
            // this the items would be added twice.
            Items.Clear();

            Items.Add(MenuItem.CreateLanguage(GameImpl.Translate("MENU_English"), OnEnglish, Language.English));
            Items.Add(MenuItem.CreateLanguage(GameImpl.Translate("MENU_Spanish"), OnSpanish, Language.Spanish));
            Items.Add(MenuItem.CreateLanguage(GameImpl.Translate("MENU_Hungarian"), OnHungarian, Language.Hungarian));
            Items.Add(MenuItem.CreateLanguage(GameImpl.Translate("MENU_Russian"), OnRussian, Language.Russian));

            Items.Add(new MenuItem(GameImpl.Translate("HUD_Back"), OnBack));
        }

        /// <summary>
        /// Re-translates the items, rebuilds the menu and shows the items without their
        /// transition-in, all before the base handler runs.
        /// </summary>
        public override void OnFontModeChanged()
        {
            InitMenuItems();
            BuildMenu(0.5f);
            TransitionMenuItemsInImmediately();
            
            base.OnFontModeChanged();
        }

        private void OnEnglish()
        {
            SetLanguage(Language.English);
        }

        private void OnHungarian()
        {
            SetLanguage(Language.Hungarian);
        }

        private void OnPolish()
        {
            SetLanguage(Language.Polish);
        }

        private void OnRussian()
        {
            SetLanguage(Language.Russian);
        }

        private void OnSpanish()
        {
            SetLanguage(Language.Spanish);
        }

        /// <summary>
        /// Fills portrait slots 0 to 2, each with an id, a colour and a direction vector.
        /// SetupPanels then sets the screen region, and GeneratePortraits runs last, once slots and
        /// panels are set.
        /// </summary>
        public override void Populate()
        {
            base.Populate();

            PortraitGallery.Instance.SetPortrait(0, "UNIQUEID_ElfegoArcine", new Color(85, 112, 155), new Vector2(0f, -1f));
            PortraitGallery.Instance.SetPortrait(1, "UNIQUEID_TomCatt", new Color(242, 101, 34), new Vector2(0f, 1f));
            PortraitGallery.Instance.SetPortrait(2, "UNIQUEID_ButchBillington", new Color(160, 110, 77), new Vector2(0f, -1f));

            // Setup the region on the screen of the desktop.
            PortraitGallery.Instance.SetupPanels(80, 690, 50, 700, 360, 840, 480, 830);
            PortraitGallery.Instance.GeneratePortraits();
        }
        
        private void OnBack()
        {
            // Unlike Back, closing through the menu item also plays the select sound.
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            Finished = true;
        }

        public override void Back()
        {
            Finished = true;
        }

        /// <summary>
        /// Besides the item callbacks it can be called directly; the in-session clean-up runs only
        /// when Session.Instance is not null.
        /// </summary>
        public void SetLanguage(Language language)
        {
            GameImpl game = GameImpl.Instance;
            game.SetLanguage(language);
            SaveRequired = true;
            if (Session.Instance != null)
            {
                // The info screen stacks are cleared only while it is active, but the cheat menu
                // is force-closed whenever a session exists.
                if (Hud.Instance.InfoScreen.Active)
                {
                    Hud.Instance.InfoScreen.ClearDialogStack();
                    Hud.Instance.InfoScreen.ClearStack();
                }
                Session.Instance.ForceCloseCheatMenu();
            }
            
            // Signalled after the language change and the session clean-up, so whatever reacts to
            // it sees the new language.
            GameImpl.Instance.OnFontModeChanged();
            
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
        }
    }
}
