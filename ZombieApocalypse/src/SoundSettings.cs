/*
 * The sound options menu. It has sliders for sound effect, menu sound and music volume, a
 * current-song item that skips to the next track, and a back item. Each slider's left and right
 * handlers step a 0–10 volume held in GameImpl, copy it to the menu item, set SaveRequired and
 * clear the prompt bar. UpdateImpl then rebuilds the prompts for the selected item, refreshes the
 * song title when the track index changes and re-checks whether music volume is enabled.
 */
using CoreLib;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using EasyPak;

namespace ZombieApocalypse
{    
    public class SoundSettings : BaseMenu
    {
        MenuItem SoundFXVolumeItem;

        MenuItem MenuSoundVolumeItem;

        MenuItem MusicVolumeItem;

        MenuItem CurrentSongItem;

        /// <summary>
        /// Only the constructor sets this, so after the first track change the caption is rewritten
        /// on every update.
        /// </summary>
        int SongIndex;

        /// <summary>
        /// Set true once a volume step actually changes a value; nothing here clears it.
        /// </summary>
        public bool SaveRequired = false;

        /// <summary>
        /// The menu item the current prompt bar was built for; a different selection triggers a
        /// rebuild.
        /// </summary>
        MenuItem BtnPromptItemSelected = null;

        public SoundSettings()
        {
            SoundFXVolumeItem = new MenuItem(GameImpl.Translate("MENU_SoundFXVolume"), null, !GameImpl.Instance.SoundError);

            SoundFXVolumeItem.Volume = GameImpl.Instance.SoundFXVolume;
            SoundFXVolumeItem.CursorLeftEvent = new MenuItemCursorMoved(OnSoundFXVolumeDown);
            SoundFXVolumeItem.CursorRightEvent = new MenuItemCursorMoved(OnSoundFXVolumeUp);
            Items.Add(SoundFXVolumeItem);

            MenuSoundVolumeItem = new MenuItem(GameImpl.Translate("MENU_MenuSoundVolume"), null, !GameImpl.Instance.SoundError);

            MenuSoundVolumeItem.Volume = GameImpl.Instance.MenuSoundVolume;
            MenuSoundVolumeItem.CursorLeftEvent = new MenuItemCursorMoved(OnMenuSoundVolumeDown);
            MenuSoundVolumeItem.CursorRightEvent = new MenuItemCursorMoved(OnMenuSoundVolumeUp);
            Items.Add(MenuSoundVolumeItem);

            // The music items depend on MediaPlayer.GameHasControl, which XNA reports false while
            // the user's own music plays, and on no media player error.
            MusicVolumeItem = new MenuItem(GameImpl.Translate("MENU_MusicVolume"), null, MediaPlayer.GameHasControl && !GameImpl.Instance.MediaPlayerError);

            MusicVolumeItem.Volume = GameImpl.Instance.MusicVolume;
            MusicVolumeItem.CursorLeftEvent = new MenuItemCursorMoved(OnMusicVolumeDown);
            MusicVolumeItem.CursorRightEvent = new MenuItemCursorMoved(OnMusicVolumeUp);
            Items.Add(MusicVolumeItem);

            SongIndex = GameImpl.Instance.CurSongIndex;
            // Selecting the song item calls OnNextSong; it gets no left or right handlers.
            CurrentSongItem = new MenuItem(GameImpl.Instance.GetCurrentSongTitle(), new MenuItemSelected(OnNextSong), MediaPlayer.GameHasControl && !GameImpl.Instance.MediaPlayerError);
            Items.Add(CurrentSongItem);            

            Items.Add(new MenuItem(GameImpl.Translate("HUD_Back"), new MenuItemSelected(OnBack)));
        }

        public override void Populate()
        {
            base.Populate();
            PortraitGallery.Instance.SetPortrait(0, "UNIQUEID_JaneLeroy", new Color(125, 167, 217), new Vector2(1f, 0f));
            PortraitGallery.Instance.SetPortrait(1, "UNIQUEID_DorcasLongabaugh", new Color(86, 116, 185), new Vector2(0f, -1f));
            PortraitGallery.Instance.SetPortrait(2, "UNIQUEID_JosephineJackson", new Color(140, 93, 73), new Vector2(-1f, 0));
            PortraitGallery.Instance.SetupPanels(-10, 650, 40, 700, 400, 840, 380, 860);
            PortraitGallery.Instance.GeneratePortraits();
        }

        void OnNextSong()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            GameImpl.Instance.NextSong();
        }

        void OnBack()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            Finished = true;
        }

        /// <summary>
        /// Finishes without the select sound that OnBack plays.
        /// </summary>
        public override void Back()
        {
            Finished = true;
        }

        public override void UpdateImpl()
        {
            base.UpdateImpl();

            if (SongIndex != GameImpl.Instance.CurSongIndex)
                CurrentSongItem.Caption = GameImpl.Instance.GetCurrentSongTitle();
            // Rebuilds when a volume handler cleared the bar or the selection moved.
            if (BtnPromptBar == null || Selected != BtnPromptItemSelected)
            {
                BtnPromptBar = new ButtonPromptBarWidget();
                // Items with a Volume other than -1 get decrease and increase prompts, the song
                // item gets next-song, and other enabled items get select. Every bar ends with
                // back.
                if (SelectedMenuItem != null && SelectedMenuItem.Volume != -1)
                {
                    BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_VolumeDecrease"), InputFunction.Menu_DecrementFaster));
                    BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_VolumeIncrease"), InputFunction.Menu_IncrementFaster));
                }
                else if (SelectedMenuItem == CurrentSongItem)
                {
                    BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_NextSong"), InputFunction.Menu_MainAction));
                }
                else if (SelectedMenuItem != null && SelectedMenuItem.Enabled && SelectedMenuItem.Volume == -1)
                {
                    BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_Select"), InputFunction.Menu_MainAction));
                }
                BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_Back"), InputFunction.Menu_Back));
                BtnPromptItemSelected = SelectedMenuItem;

            }
            // Re-checked each update because media player control can change while the menu is
            // open.
            MusicVolumeItem.Enabled = MediaPlayer.GameHasControl && !GameImpl.Instance.MediaPlayerError;
        }

        public bool OnMusicVolumeDown()
        {
            GameImpl gameImpl = GameImpl.Instance;
            // Steps stop at 0 and 10. At a limit nothing changes and no sound plays, but true is
            // still returned.
            if (gameImpl.MusicVolume > 0)
            {
                gameImpl.MusicVolume--;
                MusicVolumeItem.Volume = gameImpl.MusicVolume;
                // MediaPlayer volume runs from 0 to 1, so level 7 becomes 0.7.
                MediaPlayer.Volume = gameImpl.MusicVolume / 10.0f;
                SaveRequired = true;
                // Clearing the bar makes the next UpdateImpl rebuild the prompts.
                BtnPromptBar = null;
                SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
            }
            return true;
        }

        public bool OnMusicVolumeUp()
        {
            GameImpl gameImpl = GameImpl.Instance;
            if (gameImpl.MusicVolume < 10)
            {
                gameImpl.MusicVolume++;
                MusicVolumeItem.Volume = gameImpl.MusicVolume;
                MediaPlayer.Volume = gameImpl.MusicVolume / 10.0f;
                SaveRequired = true;
                BtnPromptBar = null;
                SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
            }
            return true;
        }

        /// <summary>
        /// The sound effect and menu sound handlers only store the value; unlike music, they pass
        /// nothing to MediaPlayer.
        /// </summary>
        public bool OnSoundFXVolumeDown()
        {
            GameImpl gameImpl = GameImpl.Instance;
            if (gameImpl.SoundFXVolume > 0)
            {
                gameImpl.SoundFXVolume--;
                SoundFXVolumeItem.Volume = gameImpl.SoundFXVolume;
                SaveRequired = true;
                BtnPromptBar = null;
                SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
            }
            return true;
        }

        public bool OnSoundFXVolumeUp()
        {
            GameImpl gameImpl = GameImpl.Instance;
            if (gameImpl.SoundFXVolume < 10)
            {
                gameImpl.SoundFXVolume++;
                SoundFXVolumeItem.Volume = gameImpl.SoundFXVolume;
                SaveRequired = true;
                BtnPromptBar = null;
                SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
            }
            return true;
        }

        public bool OnMenuSoundVolumeDown()
        {
            GameImpl gameImpl = GameImpl.Instance;
            if (gameImpl.MenuSoundVolume > 0)
            {
                gameImpl.MenuSoundVolume--;
                MenuSoundVolumeItem.Volume = gameImpl.MenuSoundVolume;
                SaveRequired = true;
                BtnPromptBar = null;
                SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
            }
            return true;
        }

        public bool OnMenuSoundVolumeUp()
        {
            GameImpl gameImpl = GameImpl.Instance;
            if (gameImpl.MenuSoundVolume < 10)
            {
                gameImpl.MenuSoundVolume++;
                MenuSoundVolumeItem.Volume = gameImpl.MenuSoundVolume;
                SaveRequired = true;
                BtnPromptBar = null;
                SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
            }
            return true;
        }
    }
}
