/*
 * Runs a menu with three states. At startup it loads saved settings on a background thread while
 * showing a loading message. It then either applies the loaded screen size and finishes, or moves
 * on to let the player adjust the screen size with the stick; leaving that screen writes the
 * settings on another background thread if anything needs saving. LoadSettingsThreadFuncStatic
 * reads settings.xml into the game singleton and scans the save slots to set save-related flags,
 * and SaveSettingsThreadFunc writes the current values back. UpdateImpl polls the worker with
 * Join(0) each frame to move between states, and HandleInput changes the size only in Setting.
 */
using System;
using System.Threading;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace ZombieApocalypse
{
    class ScreenSizer : BaseMenu
    {
        #region Constants (3)

        /// <summary>
        /// The screen size is a fraction kept between 0.9 and 1.0. StickSensitivity scales the
        /// analogue input, so full deflection changes the size by 0.002 per HandleInput call.
        /// </summary>
        private static float MinScreenSize = 0.9f;
        private static float MaxScreenSize = 1.0f;
        private static float StickSensitivity = 0.002f;

        #endregion Constants

        #region Fields (7)

        /// <summary>
        /// Both strings are translated once, when the menu is constructed.
        /// </summary>
        private string MENU_SetScreenSize = GameImpl.Translate("MENU_SetScreenSize");
        private string MENU_Corners = GameImpl.Translate("MENU_Corners");

        /// <summary>
        /// StartingUp chooses the load path. SaveRequired decides whether finishing the Setting
        /// state writes settings. TargetScreenSize holds the loaded size until UpdateImpl applies
        /// it. MyThread is the current load or save worker, or null when there is none.
        /// </summary>
        private bool StartingUp;
        private bool SaveRequired;
        private float TargetScreenSize = 1.0f;
        private State CurrentState;
        private Thread MyThread;

        #endregion Fields

        #region Types (1)

        /// <summary>
        /// Loading and Saving wait for MyThread to end; Setting is the only state that responds to
        /// stick input.
        /// </summary>
        private enum State
        {
            #region Enumerated Constants (3)

            Loading,
            Setting,
            Saving

            #endregion Enumerated Constants
        }

        #endregion Types

        #region Constructors (1)

        public ScreenSizer(bool startingUp)
        {
            this.StartingUp = startingUp;

            // At startup, loading begins immediately and SaveRequired is preset to true. Only a
            // successful load clears it, so a missing or unreadable settings file leads to the
            // Setting screen and a save afterwards.
            if (this.StartingUp)
            {
                this.MyThread = new Thread(LoadSettingsThreadFunc);
                this.MyThread.Start();

                this.SaveRequired = true;
                this.CurrentState = State.Loading;
            }
            else
            {
                // When the menu is opened later, it goes straight to adjustment. SaveRequired
                // stays false until the size actually changes.
                this.CurrentState = State.Setting;
            }

            // The prompt bar shows the Continue prompt on the main-action input. Only the Setting
            // state draws it.
            this.BtnPromptBar = new ButtonPromptBarWidget();
            this.BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_Continue"), InputFunction.Menu_MainAction));
        }

        #endregion Constructors

        #region Methods (6)

        // Private Methods (1) 

        private void LoadSettingsThreadFunc()
        {
            // The defaults passed by reference reach the fields only when success comes back true.
            bool success = false;
            float screenSize = 1.0f;
            LoadSettingsThreadFuncStatic(ref success, ref screenSize);
            if (success)
            {
                // These fields are written on the worker thread. UpdateImpl reads them after Join
                // reports that the thread has ended.
                TargetScreenSize = screenSize;
                SaveRequired = false;
            }

            // The awardments load runs on the same worker after settings, whether or not the
            // settings were found, so the Loading state covers both.
            Awardments.Instance.Load();
        }

        // Public Static Methods (2) 

        public static void LoadSettingsThreadFuncStatic(ref bool success, ref float screenSize)
        {
            // Any exception inside is caught and shown as a blocking error. success keeps whatever
            // value it had when the exception was thrown.
            try
            {
                GameImpl gameImpl = GameImpl.Instance;

                // With no storage device selected, the method returns with success false and
                // nothing changed.
                if (!gameImpl.SelectStorageDevice())
                {
                    return;
                }

                string settingsFilename = "settings.xml";
                IAsyncResult result = gameImpl.Device.BeginOpenContainer("Survivalist - Saved Data", null, null);
                // This waits on the calling thread until the container opens. Here the caller is
                // the loading worker thread, not the update loop.
                result.AsyncWaitHandle.WaitOne();
                using (StorageContainer container = gameImpl.Device.EndOpenContainer(result))
                {
                    result.AsyncWaitHandle.Close();

                    if (container.FileExists(settingsFilename))
                    {
                        using (Stream fileStream = container.OpenFile(settingsFilename, FileMode.Open))
                        {
                            XmlSerializer fileSerializer = new XmlSerializer(typeof(SettingsData));
                            var settingsData = (SettingsData)fileSerializer.Deserialize(fileStream);
                            // The stored size is clamped on load, so a file value of 0.5 becomes
                            // 0.9.
                            screenSize = MathHelper.Clamp(settingsData.ScreenSize, MinScreenSize, MaxScreenSize);

                            // Fields added in later file versions fall back to defaults for older
                            // files. For example, a version 3 file gives both sound volumes 10 but
                            // reads its own music volume.
                            gameImpl.SoundFXVolume = settingsData.Version >= 5 ? settingsData.SoundFXVolume : 10;
                            gameImpl.MenuSoundVolume = settingsData.Version >= 5 ? settingsData.MenuSoundVolume : 10;
                            gameImpl.MusicVolume = settingsData.Version >= 1 ? settingsData.MusicVolume : 8; // Defaulting to 8 to maintain backwards compability, all version 0 data will have 0 in this value
                            gameImpl.Language = settingsData.Language;
                            gameImpl.GraphicsDeviceManager.IsFullScreen = settingsData.FullScreen;
                            gameImpl.SetFramesPerSecond(settingsData.Is60Fps ? 60 : 30);
                            GameCamera.RotationSensitivityMouse = settingsData.MouseSensitivity;
                            // A stored width or height of 0 means none was saved, so the current
                            // preferred back buffer size is kept.
                            if (settingsData.DisplaySizeX != 0)
                            {
                                gameImpl.GraphicsDeviceManager.PreferredBackBufferWidth = settingsData.DisplaySizeX;
                            }

                            if (settingsData.DisplaySizeY != 0)
                            {
                                gameImpl.GraphicsDeviceManager.PreferredBackBufferHeight = settingsData.DisplaySizeY;
                            }

                            gameImpl.DefaultWASD = settingsData.DefaultWASD;

                            // Mappings are reset to their defaults before the saved overrides are
                            // applied, so only the listed functions differ from the defaults.
                            Input.Instance.SetupDefaultInputMappings();
                            if (settingsData.OverriddenControls != null)
                            {
                                for (int i = 0; i < settingsData.OverriddenControls.Count; ++i)
                                {
                                    Input.Instance.SetOverriddenInputMapping(settingsData.OverriddenControls[i]);
                                }
                            }

                            // success is set only after every setting is applied. The save scan
                            // below runs whether or not a settings file existed.
                            success = true;
                        }
                    }

                    // Scans the two autosave slots. Each existing slot directory counts as a save,
                    // the longest game time seen is kept in LongestSaveGame, and the newest
                    // Timestamp picks mostRecentSaveIndex.
                    DateTime mostRecentSave = DateTime.MinValue;
                    int mostRecentSaveIndex = -1;
                    for (int autosaveSlot = 0; autosaveSlot < 2; ++autosaveSlot)
                    {
                        string containerName = "autosave" + autosaveSlot;
                        string fullName = containerName + "/info.xml";
                        if (container.DirectoryExists(containerName))
                        {
                            try
                            {
                                using (Stream fileStream = container.OpenFile(fullName, FileMode.Open))
                                {
                                    XmlSerializer fileSerializer = new XmlSerializer(typeof(SaveGameData));
                                    var info = (SaveGameData)fileSerializer.Deserialize(fileStream);
                                    // LongestSaveGame only grows. It keeps the larger of its
                                    // current value and this slot's game ticks.
                                    GameImpl.Instance.LongestSaveGame = TimeSpan.FromTicks(Math.Max(GameImpl.Instance.LongestSaveGame.Ticks, info.GameTimeTicks));

                                    if (info.Timestamp > mostRecentSave)
                                    {
                                        mostRecentSave = info.Timestamp;
                                        mostRecentSaveIndex = autosaveSlot;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }

                            // This is set whenever the slot directory exists, even if reading its
                            // info.xml failed in the try above.
                            gameImpl.HasAnySaveGames = true;
                        }
                    }

                    // The next autosave goes to the slot that is not the newest. Newest slot 0
                    // gives 1; newest slot 1, or no readable autosave (-1), gives 0.
                    gameImpl.NextAutosaveSlot = mostRecentSaveIndex == 0 ? 1 : 0;

                    // check for standard save games too
                    if (!gameImpl.HasAnySaveGames)
                    {
                        // Up to six manual save slots are checked, and the scan stops at the first
                        // existing one. It is skipped when HasAnySaveGames is already true.
                        for (int saveSlot = 0; saveSlot < 6; ++saveSlot)
                        {
                            string containerName = "savegame" + saveSlot;
                            if (container.DirectoryExists(containerName))
                            {
                                gameImpl.HasAnySaveGames = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GameImpl.ShowBlockingErrorMessage(ex.Message, "Could not load settings");
            }
        }

        /// <summary>
        /// Writes the current game settings to settings.xml in the storage container, replacing any
        /// existing file. It returns without writing when no storage device is selected and reports
        /// exceptions as a blocking error message instead of throwing. UpdateImpl runs it on a
        /// worker thread when saving is needed.
        /// </summary>
        public static void SaveSettingsThreadFunc()
        {
            try
            {
                GameImpl gameImpl = GameImpl.Instance;

                if (!gameImpl.SelectStorageDevice())
                {
                    return;
                }

                string settingsFilename = "settings.xml";
                IAsyncResult result = gameImpl.Device.BeginOpenContainer("Survivalist - Saved Data", null, null);
                result.AsyncWaitHandle.WaitOne();
                using (StorageContainer container = gameImpl.Device.EndOpenContainer(result))
                {
                    result.AsyncWaitHandle.Close();

                    if (container.FileExists(settingsFilename))
                    {
                        // The old file is removed before the new one is created and written.
                        container.DeleteFile(settingsFilename);
                    }

                    SettingsData settingsData = new SettingsData();
                    // Version 10 is at least 5, so a later load reads every version-gated field
                    // from this file instead of using defaults.
                    settingsData.Version = 10;
                    settingsData.ScreenSize = gameImpl.ScreenSize;
                    settingsData.SoundFXVolume = gameImpl.SoundFXVolume;
                    settingsData.MenuSoundVolume = gameImpl.MenuSoundVolume;
                    settingsData.MusicVolume = gameImpl.MusicVolume;
                    settingsData.Language = gameImpl.Language;
                    settingsData.FullScreen = gameImpl.GraphicsDeviceManager.IsFullScreen;
                    settingsData.Is60Fps = GameImpl.FramesPerSecond == 60;
                    settingsData.MouseSensitivity = GameCamera.RotationSensitivityMouse;
                    settingsData.DisplaySizeX = gameImpl.GraphicsDeviceManager.PreferredBackBufferWidth;
                    settingsData.DisplaySizeY = gameImpl.GraphicsDeviceManager.PreferredBackBufferHeight;
                    settingsData.DefaultWASD = gameImpl.DefaultWASD;
                    settingsData.OverriddenControls = new List<OverriddenInput>();
                    // Only mappings flagged DefaultOverridden are stored, each identified by its
                    // array index cast to InputFunction. Loading applies them on top of the
                    // default mappings.
                    for (int i = 0; i < Input.Instance.InputMappings.Length; ++i)
                    {
                        if (Input.Instance.InputMappings[i].DefaultOverridden)
                        {
                            OverriddenInput overridden = new OverriddenInput();
                            overridden.InputFunction = (InputFunction)i;
                            overridden.MouseButton = Input.Instance.InputMappings[i].MouseButton;
                            overridden.Key = Input.Instance.InputMappings[i].Key;
                            settingsData.OverriddenControls.Add(overridden);
                        }
                    }

                    using (Stream stream = container.CreateFile(settingsFilename))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(SettingsData));
                        serializer.Serialize(stream, settingsData);
                    }
                }
            }
            catch (Exception ex)
            {
                GameImpl.ShowBlockingErrorMessage(ex.Message, "Could not save settings");
            }
        }

        public override bool HandleInput(Input input)
        {
            var curGame = GameImpl.Instance;
            // Input is consumed in every state, but only Setting changes the size or finishes the
            // menu.
            if (this.CurrentState == State.Setting)
            {
                // The new size is the current size plus (Up minus Down) times 0.002, clamped. Full
                // Up at 0.95 gives 0.952; at 1.0 the value stays 1.0, so no save is flagged.
                float newSize = MathHelper.Clamp(curGame.ScreenSize + (input.GetAnalogueState(InputFunction.Menu_Up) - input.GetAnalogueState(InputFunction.Menu_Down)) * StickSensitivity , MinScreenSize, MaxScreenSize);
                // SaveRequired is set only on an actual change. Continuing without moving the
                // stick skips the save unless the startup load had already required one.
                if (newSize != curGame.ScreenSize)
                {
                    curGame.ScreenSize = newSize;
                    SaveRequired = true;
                }

                if (input.IsJustPressed(InputFunction.Menu_MainAction))
                {
                    Finished = true;
                }
            }
            
            return true;
        }

        public override void UpdateImpl()
        {
            base.UpdateImpl();

            var curGame = GameImpl.Instance;

            switch (CurrentState)
            {
                case State.Loading:
                    // Join(0) checks the worker without blocking. When the worker has ended, the
                    // thread is dropped and Finished is set.
                    if (MyThread != null && MyThread.Join(0))
                    {
                        MyThread = null;
                        Finished = true;
                    }

                    // The rest waits until Transition is 0. A successful startup load applies the
                    // loaded size and language and leaves Finished set. Otherwise the menu
                    // switches to Setting with Finished cleared.
                    if (Finished && Transition == 0)
                    {
                        if (StartingUp && !SaveRequired)
                        {
                            curGame.ScreenSize = TargetScreenSize;
                            // The language stored on the worker thread is applied here through
                            // SetLanguage.
                            curGame.SetLanguage(curGame.Language);
                        }
                        else
                        {
                            CurrentState = State.Setting;
                            Finished = false;
                        }
                    }
                    break;
                case State.Setting:
                    // Finishing with nothing to save leaves Finished set and skips Saving.
                    // Otherwise a save worker starts and Finished is cleared until it ends.
                    if (Finished && Transition == 0 && SaveRequired)
                    {
                        MyThread = new Thread(SaveSettingsThreadFunc);
                        MyThread.Start();

                        CurrentState = State.Saving;
                        Finished = false;
                    }
                    break;
                case State.Saving:
                    // Finished is set again only after the save thread has ended.
                    if (MyThread != null && MyThread.Join(0))
                    {
                        MyThread = null;
                        Finished = true;
                    }
                    break;
            }
        }

        public override void DrawImpl(GraphicsDevice graphicsDevice)
        {
            var curGame = GameImpl.Instance;
            SpriteBatch spriteBatch = curGame.SpriteBatch;

            switch (CurrentState)
            {
                case State.Loading:
                    DrawBackgroundCol(graphicsDevice, Color.Black);
                    DrawMessage(graphicsDevice, GameImpl.Translate(GameImpl.MENU_Loading));
                    break;
                case State.Setting:
                {
                    // The Setting screen uses a dark grey background instead of black.
                    DrawBackgroundCol(graphicsDevice, new Color(64, 64, 64, 255));

                    int width = graphicsDevice.Viewport.Width;
                    int height = graphicsDevice.Viewport.Height;
                    // The text is centred horizontally and starts at 62.5% of the viewport height.
                    Vector2 center = new Vector2(width * 0.5f, height * 0.625f);

                    spriteBatch.Begin();
                    // The same 224x224 texture region is drawn in each corner. The other three
                    // draws use source rectangles that start at the far edge with a negative
                    // width, height or both, giving mirrored copies for the remaining corners.
                    spriteBatch.Draw(curGame.ScreenSizerArrow, new Rectangle(0, 0, 224, 224), Color.White);
                    spriteBatch.Draw(curGame.ScreenSizerArrow, new Rectangle(width - 224, 0, 224, 224), new Rectangle(224, 0, -224, 224), Color.White);
                    spriteBatch.Draw(curGame.ScreenSizerArrow, new Rectangle(0, height - 224, 224, 224), new Rectangle(0, 224, 224, -224), Color.White);
                    spriteBatch.Draw(curGame.ScreenSizerArrow, new Rectangle(width - 224, height - 224, 224, 224), new Rectangle(224, 224, -224, -224), Color.White);

                    // The Y of the value DrawString returns is used to offset the second string
                    // below the title, plus the default spacing.
                    float yPos = GameStringUtil.DrawString(spriteBatch, curGame.MiramonteOutlinedDouble, MENU_SetScreenSize, width, center, Color.White, GameStringUtil.Justify.Centre, 1.0f, GameImpl.MiramonteOutlinedDoubleDefaultScale * 1.5f).Y;
                    GameStringUtil.DrawString(spriteBatch, curGame.MiramonteOutlinedDouble, MENU_Corners, width, center + new Vector2(0, yPos + Widget.DefaultSpacing), Color.White, GameStringUtil.Justify.Centre, 1.0f);
                    spriteBatch.End();

                    DrawButtonPromptBar(graphicsDevice);
                }
                    break;
                case State.Saving:
                    DrawBackgroundCol(graphicsDevice, Color.Black);
                    DrawMessage(graphicsDevice, GameImpl.Translate(GameImpl.MENU_Saving));
                    break;
            }

            // Every state ends by presenting the frame with the Transition value.
            curGame.DrawToBackBuffer(Transition);
        }

        #endregion Methods
    }
}
