/*
 * Shows the save and load slot menu and drives the worker threads behind it. A thread first reads
 * each slot's info.xml into SlotData and the menu items, with autosaves at indices 0 and 1 and
 * manual saves at 2 to 7. A second thread then reads the thumbnail files into byte buffers, which
 * the game thread uploads each frame under lock(this). When a manual slot is picked for saving,
 * the game thread renders the thumbnail and a third thread writes the slot. UpdateImpl moves the
 * state from Enumerating to Selecting to Saving; each step waits for the previous thread to finish
 * and for Transition to reach 0.
 */
using System.IO;
using System.Collections.Generic;
using System;
using System.Threading;
using System.Xml.Serialization;
using CoreLib;
using System.Text;
using System.Globalization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace ZombieApocalypse
{
    class SaveGameMenu : BaseMenu
    {
        /// <summary>
        /// Phases of the menu, each with its own input handling, per-frame update and drawing in
        /// HandleInput, UpdateImpl and DrawImpl.
        /// </summary>
        public enum State
        {
            Enumerating,
            Selecting,
            Saving,
        }

        /// <summary>
        /// Together with NumAutoSaveSlots this sizes the Thumbnails, SlotData and LoadedThumbnails
        /// arrays to 8 entries, one per slot item in menu order.
        /// </summary>
        public const int NumSaveGameSlots = 6;
        public const int NumAutoSaveSlots = 2;

        public State CurrentState { get; private set; }
        /// <summary>
        /// True when the menu picks a game to load, false when it picks a slot to save into;
        /// decides which slots are enabled and whether a save thread runs.
        /// </summary>
        public bool Loading;
        /// <summary>
        /// Set by a worker thread on failure. While it is set, UpdateImpl never leaves Enumerating.
        /// </summary>
        public bool Fail;

        /// <summary>
        /// Static, so every menu instance shares these textures; LoadContent fills each entry with
        /// a blank 320x180 texture that uploads later overwrite or replace.
        /// </summary>
        static Texture2D[] Thumbnails = new Texture2D[NumSaveGameSlots + NumAutoSaveSlots];
        public static int ThumbnailWidth = 320;
        public static int ThumbnailHeight = 180;
        /// <summary>
        /// Gap, before scaling by ConvertOldScreenInt, between the bottom of the thumbnail and the
        /// centre of the screen once the slide-in ends.
        /// </summary>
        private static int ThumbnailOffset = 64;
        /// <summary>
        /// Hashed keys that DrawImpl passes to GameImpl.Translate for the day, community and
        /// failed-quest lines.
        /// </summary>
        public static int HUD_SaveData_Day = "HUD_SaveData_Day".JenkinsHash();
        public static int HUD_SaveData_CommunitySize = "HUD_SaveData_CommunitySize".JenkinsHash();
        public static int HUD_SaveData_QuestsFailed = "HUD_SaveData_QuestsFailed".JenkinsHash();
        /// <summary>
        /// Reused by DrawImpl to build each info line, so no new string is made per frame.
        /// </summary>
        static StringBuilder _sb = new StringBuilder(50);

        /// <summary>
        /// The one worker thread in use: enumeration, then thumbnail loading, then saving, each
        /// started only after the previous one is joined or cancelled.
        /// </summary>
        Thread MyThread;
        /// <summary>
        /// Polled by the thumbnail thread between slots and between file steps, so a Join after
        /// setting it does not wait for every remaining file.
        /// </summary>
        bool CancelThumbnails;
        /// <summary>
        /// Slide-in amount of the thumbnail, from 0 (hidden above the screen) to 1 (in place),
        /// advanced in UpdateImpl.
        /// </summary>
        float ThumbnailTransition;

        /// <summary>
        /// Must run before any upload, because UploadLoadedThumbnails writes into or disposes these
        /// textures without a null check.
        /// </summary>
        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            for (int i = 0; i < Thumbnails.Length; i++)
            {
                Thumbnails[i] = new Texture2D(graphicsDevice, ThumbnailWidth, ThumbnailHeight, false, SurfaceFormat.Color);
            }
        }

        public static void UnloadContent()
        {
            for (int i = 0; i < Thumbnails.Length; i++)
            {
                if (Thumbnails[i] != null)
                {
                    Thumbnails[i].Dispose();
                }
            }
        }

        /// <summary>
        /// Per-item slot info, indexed like Items and Thumbnails. An empty or unreadable slot gets
        /// a new SaveGameData instead of null, so DrawImpl can read it without a null check.
        /// </summary>
        public SaveGameData[] SlotData = new SaveGameData[NumSaveGameSlots + NumAutoSaveSlots];
        /// <summary>
        /// Index of the chosen menu item, -1 until a slot is picked. For a save, subtracting
        /// NumAutoSaveSlots gives the manual slot number, so item 3 writes savegame1.
        /// </summary>
        public int SelectedSlot = -1;
        string MENU_SavingNotAvailable = GameImpl.Translate("MENU_SavingNotAvailable");
        string MENU_LoadingNotAvailable = GameImpl.Translate("MENU_LoadingNotAvailable");
        /// <summary>
        /// The prompt bar lists only Select and Back; the slot items are added later by the
        /// enumeration thread.
        /// </summary>
        public SaveGameMenu(bool loading)
        {
            this.Loading = loading;

            BtnPromptBar = new ButtonPromptBarWidget();
            BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_Select"), InputFunction.Menu_MainAction));
            BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_Back"), InputFunction.Menu_Back));
        }

        /// <summary>
        /// Only the Enumerating phase starts work here, so a menu that is populated again after
        /// leaving that phase does not enumerate a second time.
        /// </summary>
        public override void Populate()
        {
            PortraitGallery.Instance.ClearPortraits();

            switch (CurrentState)
            {
            case State.Enumerating:
                StartEnumerating();
                break;
            }
        }

        /// <summary>
        /// Joins any running worker first, so no thread is still writing Items, SlotData or
        /// LoadedThumbnails once base.Dispose runs.
        /// </summary>
        public override void Dispose()
        {
            if (MyThread != null)
            {
                MyThread.Join();
                MyThread = null;
            }

            CancelThumbnailLoadingThread();
            base.Dispose();
        }

        void OnOK()
        {
            StartEnumerating();
        }

        /// <summary>
        /// Clears the selection and items before the thread starts, because EnumerateSlot picks the
        /// first enabled slot only while Selected is null and stores SlotData at Items.Count.
        /// </summary>
        void StartEnumerating()
        {
            Selected = null;
            Items.Clear();
            CurrentState = State.Enumerating;
            MyThread = new Thread(EnumerateThreadFunc);
            MyThread.Start();
        }

        /// <summary>
        /// Runs on MyThread. It waits for any autosave in progress, asks for a storage device and
        /// opens the container, then adds one item per slot and a final Back item. Any failure sets
        /// Fail.
        /// </summary>
        void EnumerateThreadFunc()
        {
            try
            {
                GameImpl gameImpl = GameImpl.Instance;

                // Polls every 10 ms until the autosave ends, so the listing does not read a slot
                // that is still being written.
                while (gameImpl.IsAutosaving())
                {
                    Thread.Sleep(10);
                }

                if (!gameImpl.SelectStorageDevice())
                {
                    Fail = true;
                    return;
                }

                // Blocks this worker thread on the async open; the game thread keeps drawing the
                // loading message meanwhile.
                IAsyncResult asyncResult = gameImpl.Device.BeginOpenContainer("Survivalist - Saved Data", null, null);
                asyncResult.AsyncWaitHandle.WaitOne();
                using (StorageContainer container = gameImpl.Device.EndOpenContainer(asyncResult))
                {
                    asyncResult.AsyncWaitHandle.Close();

                    // Autosaves are listed first, then manual saves, giving item indices 0-1 and
                    // 2-7. With the Back item added last at index 8, CurrentItem falls outside the
                    // 8-entry thumbnail and slot arrays, so DrawImpl draws nothing for it.
                    for (int i = 0; i < NumAutoSaveSlots; i++)
                    {
                        EnumerateSlot(container, i, true);
                    }

                    for (int i = 0; i < NumSaveGameSlots; i++)
                    {
                        EnumerateSlot(container, i, false);
                    }

                    Items.Add(new MenuItem(GameImpl.Translate("HUD_Back"), OnBack));
                }
            }
            catch (Exception e)
            {
                Fail = true;
                GameImpl.ShowBlockingErrorMessage(e.Message, "Could not enumerate saved games");
            }
        }

        void OnBack()
        {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            Finished = true;
        }

        /// <summary>
        /// Adds one menu item for slot i and fills SlotData at the same index. A read error shows a
        /// blocking message, and the slot is then listed as empty.
        /// </summary>
        void EnumerateSlot(StorageContainer container, int i, bool autosave)
        {
            string directoryName = (autosave ? "autosave" : "savegame") + i;
            string fileName = directoryName + "/info.xml";

            bool enabled = false;
            bool populated = false;

            if (container.DirectoryExists(directoryName))
            {
                try
                {
                    using (Stream stream = container.OpenFile(fileName, FileMode.Open))
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(SaveGameData));
                        SaveGameData data = (SaveGameData)ser.Deserialize(stream);

                        // Tracks the greatest in-game time across all saves read so far, the same
                        // way Save does after writing one.
                        GameImpl.Instance.LongestSaveGame = TimeSpan.FromTicks(Math.Max(GameImpl.Instance.LongestSaveGame.Ticks, data.GameTimeTicks));

                        CultureInfo currUsa = CultureInfo.InvariantCulture;
                        // A slot with data can be loaded whether it is an autosave or not, but
                        // when saving only manual slots can be chosen for an overwrite.
                        enabled = Loading || !autosave;
                        // Items.Count before the Add is the index the new item will get, so
                        // SlotData and Items stay aligned.
                        SlotData[Items.Count] = data;
                        // The label is formatted with the invariant culture, e.g. "Autosave 1:
                        // March 05, 2011 4:07:09 PM", whatever the player's locale.
                        Items.Add(new MenuItem((autosave ? "Autosave " : "") + (i + 1) + ": " + data.Timestamp.ToString("MMMM dd, yyyy h:mm:ss tt", currUsa), OnSaveGameSlotSelected, enabled));
                        populated = true;
                    }
                }
                catch (Exception e)
                {
                    GameImpl.ShowBlockingErrorMessage(e.Message, "Error reading " + (autosave ? "autosave " : "saved game ") + (i + 1));
                }
            }

            if (!populated)
            {
                // An empty slot can only be chosen as a save target for a manual save, never for
                // loading and never as an autosave.
                enabled = !Loading && !autosave;
                SlotData[Items.Count] = new SaveGameData();
                Items.Add(new MenuItem((autosave ? "Autosave " : "") + (i + 1) + ": <empty>", OnSaveGameSlotSelected, enabled));
            }

            if (Selected == null)
            {
                if (enabled)
                {
                    // Gives the index the item just received, provided every earlier slot added
                    // exactly one item. Autosaves come first, so when loading the first filled
                    // autosave is preselected.
                    Selected = Items[(autosave ? 0 : NumAutoSaveSlots) + i];
                }
            }
        }

        /// <summary>
        /// Runs on MyThread during Selecting. It visits slots in the same order as the listing and
        /// stops early on cancel. Exceptions are swallowed, so a slot whose thumbnail fails keeps
        /// its current texture.
        /// </summary>
        void LoadThumbnailsThreadFunc()
        {
            try
            {
                GameImpl gameImpl = GameImpl.Instance;
                IAsyncResult asyncResult = gameImpl.Device.BeginOpenContainer("Survivalist - Saved Data", null, null);
                asyncResult.AsyncWaitHandle.WaitOne();
                using (StorageContainer container = gameImpl.Device.EndOpenContainer(asyncResult))
                {
                    asyncResult.AsyncWaitHandle.Close();

                    for (int i = 0; i < NumAutoSaveSlots; i++)
                    {
                        if (CancelThumbnails) { break; }
                        LoadThumbnail(container, i, true);
                    }

                    for (int i = 0; i < NumSaveGameSlots; i++)
                    {
                        if (CancelThumbnails) { break; }
                        LoadThumbnail(container, i, false);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads slot i's thumbnail into LoadedThumbnails at its item index. A raw thumbnail.argb
        /// is tried first, then thumbnail.jpg. If the raw file exists but its length differs from
        /// GameImpl's thumbnail buffer, the method returns without trying the JPEG.
        /// </summary>
        void LoadThumbnail(StorageContainer container, int i, bool autosave)
        {
            GameImpl app = GameImpl.Instance;
            int index = (autosave ? 0 : NumAutoSaveSlots) + i;
            string directoryName = (autosave ? "autosave" : "savegame") + i;
            string fileName = directoryName + "/thumbnail.argb";

            if (container.FileExists(fileName))
            {
                if (CancelThumbnails)
                {
                    return;
                }

                using (Stream stream = container.OpenFile(fileName, FileMode.Open))
                {
                    if (stream.Length != app.ThumbnailBytes.Length)
                    {
                        return;
                    }

                    if (CancelThumbnails)
                    {
                        return;
                    }

                    // The lock matches the one in DrawImpl and UploadLoadedThumbnails. The bytes
                    // are only handed over here: the game thread puts them into the texture.
                    lock (this)
                    {
                        LoadedThumbnails[index] = new byte[app.ThumbnailBytes.Length];
                        stream.Read(LoadedThumbnails[index], 0, LoadedThumbnails[index].Length);
                        LoadedThumbnailIsJpeg[index] = false;
                        return;
                    }
                }
            }

            fileName = directoryName + "/thumbnail.jpg";
            if (container.FileExists(fileName))
            {
                if (CancelThumbnails)
                {
                    return;
                }
                using (Stream stream = container.OpenFile(fileName, FileMode.Open))
                {
                    if (CancelThumbnails)
                    {
                        return;
                    }
                    lock (this)
                    {
                        // The game thread makes a texture of the JPEG's own size from these bytes.
                        LoadedThumbnails[index] = new byte[stream.Length];
                        stream.Read(LoadedThumbnails[index], 0, LoadedThumbnails[index].Length);
                        LoadedThumbnailIsJpeg[index] = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Thumbnail files read by the loading thread, per slot, until the game thread uploads
        /// them. MonoGame runs a texture upload asked for on another thread on the game thread and
        /// waits for it, while the game thread may be waiting for the loading thread (the lock in
        /// DrawImpl, the Join on cancel), so the loading thread touches no texture.
        /// </summary>
        byte[][] LoadedThumbnails = new byte[NumSaveGameSlots + NumAutoSaveSlots][];
        /// <summary>
        /// True when the matching buffer holds JPEG file bytes that need decoding, false when it
        /// holds raw pixel bytes for SetData.
        /// </summary>
        bool[] LoadedThumbnailIsJpeg = new bool[NumSaveGameSlots + NumAutoSaveSlots];

        /// <summary>
        /// On the game thread: puts the thumbnails read so far into the textures. A JPEG
        /// thumbnail replaces the slot's texture in the shared static array with one of its own
        /// size, the old one disposed first.
        /// </summary>
        void UploadLoadedThumbnails()
        {
            lock (this)
            {
                for (int i = 0; i < LoadedThumbnails.Length; i++)
                {
                    // Slots the loading thread has not reached yet, or whose files are missing,
                    // stay null and are skipped.
                    if (LoadedThumbnails[i] == null)
                    {
                        continue;
                    }
                    if (LoadedThumbnailIsJpeg[i])
                    {
                        Thumbnails[i].Dispose();
                        using (MemoryStream stream = new MemoryStream(LoadedThumbnails[i]))
                        {
                            Thumbnails[i] = Texture2D.FromStream(GameImpl.Instance.GraphicsDevice, stream);
                        }
                    }
                    else
                    {
                        Thumbnails[i].SetData(LoadedThumbnails[i]);
                    }
                    // Clearing the buffer marks it as uploaded, so each thumbnail reaches the GPU
                    // only once.
                    LoadedThumbnails[i] = null;
                }
            }
        }

        /// <summary>
        /// The flag is set before the Join so the thumbnail thread stops at its next check. This
        /// Join also waits for whatever other worker MyThread holds at the time.
        /// </summary>
        void CancelThumbnailLoadingThread()
        {
            this.CancelThumbnails = true;

            if (MyThread != null)
            {
                MyThread.Join();
                MyThread = null;
            }
        }

        /// <summary>
        /// Index of the highlighted item in Items, -1 when none is highlighted; used as the slot
        /// index in SlotData and Thumbnails.
        /// </summary>
        int CurrentItem
        {
            get { return Items.IndexOf(this.SelectedMenuItem); }
        }

        /// <summary>
        /// Callback for every slot item. It records the item index, ends the menu and stops
        /// thumbnail loading; UpdateImpl then starts the save if the menu is saving.
        /// </summary>
        void OnSaveGameSlotSelected()
        {
            GameImpl gameImpl = GameImpl.Instance;

            if (Selected != null)
            {
                SoundManager.PlayMenuSound(SoundManager.SelectSound);
                SelectedSlot = CurrentItem;
                Finished = true;
                CancelThumbnailLoadingThread();
            }
        }

        /// <summary>
        /// Renders the current scene and shrinks it in two bilinear copies: full scene to
        /// ThumbnailRenderTarget, then to ThumbnailRenderTargetDownSampled, from which Save reads
        /// the pixels. Runs on the game thread before the save thread starts.
        /// </summary>
        public static void DrawThumbnail()
        {
            GameImpl gameImpl = GameImpl.Instance;
            GraphicsDevice device = gameImpl.GraphicsDevice;

            Session.Instance.DrawScene(device, true);

            device.SetRenderTarget(gameImpl.ThumbnailRenderTarget);
            device.Clear(Color.Black);
            device.DepthStencilState = DepthStencilState.None;
            device.BlendState = BlendState.Opaque;

            gameImpl.FinalCopyEffect.Tex.SetValue(gameImpl.EntireSceneRenderTarget);
            gameImpl.FinalCopyEffect.Fade.SetValue(1f);
            gameImpl.FinalCopyEffect.BilinearCopyWithFade.Apply();
            // The quad from (-1,-1) to (1,1) covers the whole target.
            GraphicsUtil.DrawQuad(device, new Vector2(-1f, -1f), new Vector2(1f, 1f));

            device.SetRenderTarget(gameImpl.ThumbnailRenderTargetDownSampled);
            device.Clear(Color.Black);
            device.DepthStencilState = DepthStencilState.None;
            device.BlendState = BlendState.Opaque;

            gameImpl.FinalCopyEffect.Tex.SetValue(gameImpl.ThumbnailRenderTarget);
            gameImpl.FinalCopyEffect.Fade.SetValue(1f);
            gameImpl.FinalCopyEffect.BilinearCopyWithFade.Apply();
            GraphicsUtil.DrawQuad(device, new Vector2(-1f, -1f), new Vector2(1f, 1f));
            // Returns rendering to the back buffer. The texture slots 0 to 7 are then cleared so
            // no render target stays bound as a texture for the next draw.
            device.SetRenderTarget(null);
            for (int i = 0; i < 8; i++)
            {
                device.Textures[i] = null;
            }
        }

        /// <summary>
        /// Runs on MyThread. It turns the chosen item index into a manual slot number (item 2
        /// becomes savegame0) and saves with no autosave buffer.
        /// </summary>
        void SaveThreadFunc()
        {
            try
            {
                Save(SelectedSlot - NumAutoSaveSlots, null);
            }
            catch (Exception e)
            {
                Fail = true;
                GameImpl.ShowBlockingErrorMessage(e.Message, "Error saving game");
            }
        }

        /// <summary>
        /// Writes one slot. With a buffer, it writes autosave&lt;index&gt; from the buffer; without
        /// one, it writes savegame&lt;index&gt; by reflecting the session. The old files are
        /// deleted first. The game data is written first, then the raw thumbnail, then info.xml
        /// last, so a save that throws partway leaves no info.xml, and the listing then shows that
        /// slot as empty after an error.
        /// </summary>
        public static void Save(int index, CustomBinaryWriterToMemory autosave)
        {
            GameImpl gameImpl = GameImpl.Instance;
            Session session = Session.Instance;
            IAsyncResult asyncResult = gameImpl.Device.BeginOpenContainer("Survivalist - Saved Data", null, null);

            asyncResult.AsyncWaitHandle.WaitOne();
            using (StorageContainer container = gameImpl.Device.EndOpenContainer(asyncResult))
            {
                asyncResult.AsyncWaitHandle.Close();

                string directoryName = (autosave != null ? "autosave" : "savegame") + index;
                string infoFileName = directoryName + "/info.xml";
                string fileName = directoryName + "/savegame.sav";
                string jpgThumbnailFileName = directoryName + "/thumbnail.jpg";
                string argbThumbnailFileName = directoryName + "/thumbnail.argb";

                if (container.DirectoryExists(directoryName))
                {
                    if (container.FileExists(infoFileName))
                    {
                        container.DeleteFile(infoFileName);
                    }

                    if (container.FileExists(fileName))
                    {
                        container.DeleteFile(fileName);
                    }

                    if (container.FileExists(jpgThumbnailFileName))
                    {
                        container.DeleteFile(jpgThumbnailFileName);
                    }

                    if (container.FileExists(argbThumbnailFileName))
                    {
                        container.DeleteFile(argbThumbnailFileName);
                    }
                }
                else
                {
                    container.CreateDirectory(directoryName);
                }

                using (Stream stream = container.CreateFile(fileName))
                {
                    if (autosave != null)
                    {
                        // An autosave writes the bytes already in the memory writer, from 0 up to
                        // its current index, without reflecting the session again.
                        stream.Write(autosave._buffer, 0, autosave._index);
                    }
                    else
                    {
                        using (CustomBinaryWriter writer = new CustomBinaryWriter(stream))
                        {
                            session.Reflect(writer);
                        }
                    }
                }

                using (Stream stream = container.CreateFile(argbThumbnailFileName))
                {
                    // Reads whatever DrawThumbnail last rendered into the downsampled target.
                    // Saves always write the raw .argb thumbnail; the .jpg form is only deleted
                    // here.
                    gameImpl.ThumbnailRenderTargetDownSampled.GetData(gameImpl.ThumbnailBytes);
                    stream.Write(gameImpl.ThumbnailBytes, 0, gameImpl.ThumbnailBytes.Length);
                }

                SaveGameData data = new SaveGameData();
                data.Timestamp = DateTime.Now;
                data.GameTimeTicks = session.Time.Ticks;
                data.CommunitySize = session.CommunityManager.PlayerCommunity.GetLivingNonZombieMemberCount();
                data.CurrentQuestHash = StoryManager.Instance.GetCurrentQuestUniqueID();

                data.ActiveQuests = 0;
                data.FailedQuests = 0;
                data.CompletedQuests = 0;
                data.Cheated = session.Cheated;

                // Counts discovered quests by state; a quest in any other state is not counted.
                foreach (KeyValuePair<int, ActiveQuest> kvp in StoryManager.Instance.DiscoveredQuests)
                {
                    switch (kvp.Value.State)
                    {
                    case ActiveQuest.EState.Active:
                        ++data.ActiveQuests;
                        break;

                    case ActiveQuest.EState.Failed:
                        ++data.FailedQuests;
                        break;

                    case ActiveQuest.EState.Completed:
                        ++data.CompletedQuests;
                        break;
                    }
                }

                using (Stream stream = container.CreateFile(infoFileName))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(SaveGameData));
                    ser.Serialize(stream, data);
                    GameImpl.Instance.HasAnySaveGames = true;
                    // Keeps the same running maximum that EnumerateSlot updates when reading
                    // saves.
                    GameImpl.Instance.LongestSaveGame = TimeSpan.FromTicks(Math.Max(GameImpl.Instance.LongestSaveGame.Ticks, data.GameTimeTicks));
                }
            }
        }

        /// <summary>
        /// Once the menu is finished, and in the Enumerating and Saving phases, input is consumed
        /// and ignored. Only Selecting reacts: Back cancels the thumbnail thread and closes the
        /// menu, and all other input goes to the base menu.
        /// </summary>
        public override bool HandleInput(Input input)
        {
            if (Finished)
            {
                return true;
            }

            switch (CurrentState)
            {
            case State.Selecting:
                if (input.IsJustPressed(InputFunction.Menu_Back))
                {
                    CancelThumbnailLoadingThread();
                    Finished = true;
                    return true;
                }

                return base.HandleInput(input);
            }

            return true;
        }

        /// <summary>
        /// Advances the phase state machine. Each phase polls its worker with Join(0) so the game
        /// thread never blocks.
        /// </summary>
        public override void UpdateImpl()
        {
            base.UpdateImpl();

            switch (CurrentState)
            {
            case State.Enumerating:
                // The enumeration thread has ended; Finished starts the fade-out of the loading
                // message.
                if (MyThread != null && MyThread.Join(0))
                {
                    MyThread = null;
                    Finished = true;
                }

                // Waits for the fade to reach 0 before showing the slot list. If Fail is set, the
                // menu stays here and never starts the thumbnail thread.
                if (Finished && Transition == 0f && !Fail)
                {
                    CurrentState = State.Selecting;
                    Finished = false;

                    BuildMenu(0.45f);
                    if (Loading)
                    {
                        PortraitGallery.Instance.SetPortrait(0, "UNIQUEID_WyattIngalls", new Color(0, 0x5b, 0x7f), new Vector2(1, 0));
                        PortraitGallery.Instance.SetPortrait(1, null, new Color(0x73, 0x63, 0x57), new Vector2(0, -1));
                        PortraitGallery.Instance.SetPortrait(2, "UNIQUEID_RachaelScull", new Color(0xc6, 0x9c, 0x6d), new Vector2(-1, 0));

                        // Panel layout numbers for the gallery; the loading and saving menus use
                        // different portraits, colours and layouts.
                        PortraitGallery.Instance.SetupPanels(32, 680, 64, 640, 360, 880, 390, 850);
                    }
                    else
                    {
                        PortraitGallery.Instance.SetPortrait(0, "UNIQUEID_ConnieReed", new Color(0x7b, 0x2e, 0), new Vector2(1, 0));
                        PortraitGallery.Instance.SetPortrait(1, null, new Color(46, 49, 146), new Vector2(0, 1));
                        PortraitGallery.Instance.SetPortrait(2, "UNIQUEID_TobyReed", new Color(0xf7, 0x8e, 0x56), new Vector2(-1, 0));

                        PortraitGallery.Instance.SetupPanels(80, 790, 50, 690, 330, 860, 380, 890);
                    }

                    PortraitGallery.Instance.GeneratePortraits();

                    // Started only after enumeration has ended, so both threads never run together
                    // and MyThread holds just one of them.
                    MyThread = new Thread(LoadThumbnailsThreadFunc);
                    MyThread.Start();
                }
                break;

            case State.Selecting:
                if (MyThread != null && MyThread.Join(0))
                {
                    MyThread = null;
                }
                // Uploads each frame whatever the thumbnail thread has read so far, so thumbnails
                // appear one by one.
                UploadLoadedThumbnails();

                // Moves by FrameTime / 0.25 per frame toward 1, or toward 0 once Finished, so a
                // full slide takes a quarter second; the clamp keeps it in 0..1.
                ThumbnailTransition = MathHelper.Clamp(ThumbnailTransition + (Finished ? -1f : 1f) * GameImpl.FrameTime / 0.25f, 0f, 1f);

                // Saving continues only after the fade-out and only when a slot was picked. For
                // loading, nothing more happens here after a slot is picked.
                if (Finished && Transition == 0f && SelectedSlot != -1 && !Loading)
                {
                    PortraitGallery.Instance.ClearPortraits();
                    CurrentState = State.Saving;
                    Finished = false;
                    // Rendered here on the game thread because the save thread only reads the
                    // downsampled target.
                    DrawThumbnail();
                    MyThread = new Thread(SaveThreadFunc);
                    MyThread.Start();
                }
                break;

            case State.Saving:
                // When the save thread ends, the menu finishes, whether or not the save succeeded.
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
            GameImpl gameImpl = GameImpl.Instance;
            SpriteBatch spriteBatch = gameImpl.SpriteBatch;

            switch (CurrentState)
            {
            case State.Enumerating:
                {
                    DrawBackgroundCol(graphicsDevice, Color.Black);
                    DrawMessage(graphicsDevice, GameImpl.Translate(GameImpl.MENU_Loading));
                    gameImpl.DrawToBackBuffer(Transition);
                }
                break;

            case State.Selecting:
                {
                    // Holds the same lock as UploadLoadedThumbnails and LoadThumbnail while the
                    // slot list and thumbnail are drawn.
                    lock (this)
                    {
                        DrawBackground(graphicsDevice);
                        DrawMenuOptions(graphicsDevice);
                        DrawButtonPromptBar(graphicsDevice);

                        int thumbWidth = GameImpl.Instance.ConvertOldScreenInt(ThumbnailWidth);
                        int thumbHeight = GameImpl.Instance.ConvertOldScreenInt(ThumbnailHeight);
                        int thumbOffset = GameImpl.Instance.ConvertOldScreenInt(ThumbnailOffset);
                        Viewport viewport = graphicsDevice.Viewport;
                        // Centred horizontally. The top lerps from -thumbHeight (just above the
                        // screen) to the centre minus the thumbnail height and offset. Halfway
                        // through the transition it sits midway between the two.
                        Rectangle rect = new Rectangle(viewport.Width / 2 - thumbWidth / 2, (int)MathHelper.Lerp(-thumbHeight, viewport.Height / 2 - thumbHeight - thumbOffset, ThumbnailTransition), thumbWidth, thumbHeight);

                        if (CurrentItem >= 0 && CurrentItem < Thumbnails.Length && Thumbnails[CurrentItem] != null)
                        {
                            spriteBatch.Begin();
                            spriteBatch.Draw(Widget.White, new Rectangle(rect.Left - 2, rect.Top - 2, rect.Width + 4, rect.Height + 4), Color.Black);
                            spriteBatch.Draw(Thumbnails[CurrentItem], rect, Color.White);
                            spriteBatch.End();
                        }

                        // Only slots with a nonzero timestamp get the info block, which is
                        // right-justified in the space left of the thumbnail.
                        if (CurrentItem >= 0 && CurrentItem < SlotData.Length && SlotData[CurrentItem].Timestamp.Ticks != 0)
                        {
                            spriteBatch.Begin();
                            float rightEdge = rect.Left - 8;
                            float top = rect.Top;
                            float width = rightEdge - 16;
                            if (SlotData[CurrentItem].GameTimeTicks != 0)
                            {
                                // Whole in-game days elapsed, counted from 1: a save taken 1.5 day
                                // lengths in shows day 2.
                                int day = (int)(SlotData[CurrentItem].GameTimeTicks / Sun.DayLength.Ticks) + 1;
                                _sb.Length = 0;
                                _sb.Append(GameImpl.Translate(HUD_SaveData_Day));
                                _sb.AppendWithoutGarbage(day);
                                Vector2 textSize = GameStringUtil.DrawString(spriteBatch, gameImpl.MiramonteOutlinedDouble, _sb, width, new Vector2(rightEdge, top), Color.White, GameStringUtil.Justify.Right);
                                top += textSize.Y + 4;
                            }
                            int commSize = SlotData[CurrentItem].CommunitySize;
                            // A community of one member is not shown; only sizes above 1 get a
                            // line.
                            if (commSize > 1)
                            {
                                _sb.Length = 0;
                                _sb.Append(GameImpl.Translate(HUD_SaveData_CommunitySize));
                                _sb.AppendWithoutGarbage(commSize);
                                Vector2 textSize = GameStringUtil.DrawString(spriteBatch, gameImpl.MiramonteOutlinedDouble, _sb, width, new Vector2(rightEdge, top), Color.White, GameStringUtil.Justify.Right);
                                top += textSize.Y + 4;
                            }

                            int questsFailed = SlotData[CurrentItem].FailedQuests;
                            if (questsFailed > 0)
                            {
                                _sb.Length = 0;
                                _sb.Append(GameImpl.Translate(HUD_SaveData_QuestsFailed));
                                _sb.AppendWithoutGarbage(questsFailed);
                                Vector2 textSize = GameStringUtil.DrawString(spriteBatch, gameImpl.MiramonteOutlinedDouble, _sb, width, new Vector2(rightEdge, top), Color.White, GameStringUtil.Justify.Right);
                                // The cross icon sits 32 px left of the right-justified text, so
                                // it lines up with the start of the failed-quests line.
                                spriteBatch.Draw(Widget.Cross, new Rectangle((int)(rightEdge - textSize.X - 32), (int)(top - 4), 32, 32), Color.White);
                                top += textSize.Y + 4;
                            }

                            if (SlotData[CurrentItem].Cheated)
                            {
                                Vector2 textSize = GameStringUtil.DrawString(spriteBatch, gameImpl.MiramonteOutlinedDouble, GameImpl.Translate("CHEAT_Cheated"), width, new Vector2(rightEdge, top), Color.HotPink, GameStringUtil.Justify.Right);
                                top += textSize.Y + 4;
                            }
                            spriteBatch.End();
                        }

                        gameImpl.DrawToBackBuffer(1f);
                    }
                }
                break;

            case State.Saving:
                {
                    DrawBackgroundCol(graphicsDevice, Color.Black);
                    DrawMessage(graphicsDevice, GameImpl.Translate(GameImpl.MENU_Saving));
                    gameImpl.DrawToBackBuffer(Transition);
                }
                break;
            }
        }
    }
}
