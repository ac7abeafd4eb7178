/*
 * Shows a menu of visible awardments as a grid of icons with a detail widget above it, and lets a
 * Steam user unlock a cheat awardment by typing a code. The constructor builds and sorts the icon
 * widgets once. Populate lays them out in rows of ten and adds the detail title, the prompt bar
 * and the portraits. Each UpdateImpl points the title at the current selection and slides the grid
 * in with the menu transition. HandleInput runs a WinForms input box on a separate thread and
 * polls it until it ends; it then checks the code against a hash of the persona name and, on a
 * match, grants the awardment and rebuilds the menu.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using Steamworks;

using Microsoft.Xna.Framework;
using CoreLib;

using Color = Microsoft.Xna.Framework.Color;
using Point = System.Drawing.Point;

namespace ZombieApocalypse
{
    public class AwardmentsMenu : BaseMenu
    {
        /// <summary>
        /// Detail widget drawn above the grid; UpdateImpl switches it to the selected awardment on
        /// every update.
        /// </summary>
        private AwardmentWidget Title;
        private WidgetContainer AwardmentsList;
        /// <summary>
        /// One icon widget per non-hidden awardment, kept in ascending SortOrder; Populate lays
        /// them out in this order.
        /// </summary>
        private List<AwardmentWidget> AwardmentWidgets = new List<AwardmentWidget>();
        /// <summary>
        /// Becomes true only after UnlockCheats has run for a correct code.
        /// </summary>
        public bool UnlockedCheats;
        static public SortAwardmentWidgets AwardmentSorter = new SortAwardmentWidgets();

        public AwardmentsMenu()
        {
            InitAwardmentWidgets();
            Items.Add(new MenuItem(GameImpl.Translate("HUD_Back"), OnBack));
        }

        /// <summary>
        /// Walks every Awardment value below Awardment.Count and skips hidden ones. Clearing first
        /// lets UnlockCheats call this again without duplicating widgets. List.Sort is not stable,
        /// so widgets with equal SortOrder may come out in any order.
        /// </summary>
        private void InitAwardmentWidgets()
        {
            AwardmentWidgets.Clear();
            for (int i = 0; i < (int)Awardment.Count; ++i)
            {
                if (!Awardments.Instance.IsHidden((Awardment)i))
                {
                    AwardmentWidgets.Add(new AwardmentWidget((Awardment)i, AwardmentWidget.Type.Icon));
                }
            }
            AwardmentWidgets.Sort(AwardmentSorter);
        }

        /// <summary>
        /// Awardment.Count is returned as a value meaning "no awardment" whenever the selection is
        /// not an icon widget, for example the Back item.
        /// </summary>
        private Awardment GetSelectedAwardment()
        {
            AwardmentWidget awardmentWidget = Selected as AwardmentWidget;
            if (awardmentWidget != null)
            {
                return awardmentWidget._awardment;
            }
            else
            {
                // Not an awardment widget? Show header or something.
                return Awardment.Count;
            }
        }

        /// <summary>
        /// Rebuilds the grid container from AwardmentWidgets on every call. The title is sized from
        /// the finished grid, so the grid must be laid out first.
        /// </summary>
        public override void Populate()
        {
            BuildMenu(0.85f);

            Vector2 screenSize = GameImpl.Instance.GetScreenSize();

            AwardmentsList = new WidgetContainer();
            AwardmentsList.Style = Widget.StyleType.OutlineAndBackground;
            AwardmentsList.BackgroundCol = new Color(0.0f, 0.0f, 0.0f, 0.5f);

            // Position awardment widgets, 10 per row
            float x = DefaultSpacing;
            float yrow = DefaultSpacing;
            float maxWidth = x;
            for (int i = 0; i < AwardmentWidgets.Count; ++i)
            {
                AwardmentWidget awardmentWidget = AwardmentWidgets[i];
                awardmentWidget.LocalOffset = new Vector2(x, yrow);
                awardmentWidget.Populate();
                AwardmentsList.AddChild(awardmentWidget);
                x += awardmentWidget.Size.X + DefaultSpacing;
                // A row closes after every tenth widget or at the last one. With 23 widgets, rows
                // close at i = 9, 19 and 22, so yrow grows three times and the short last row
                // still counts. maxWidth keeps the widest row's x, which already includes the
                // trailing spacing. With no widgets the grid is DefaultSpacing wide and high.
                if (((i + 1) % 10) == 0 || (i == (AwardmentWidgets.Count - 1)))
                {
                    maxWidth = Math.Max(x, maxWidth);
                    yrow += awardmentWidget.Size.Y + DefaultSpacing;
                    x = DefaultSpacing;
                }
            }
            AwardmentsList.Size = new Vector2(maxWidth, yrow);

            AddChild(AwardmentsList);

            // The title starts on whatever is selected at populate time and takes the grid's width
            // so the two line up.
            Title = new AwardmentWidget(GetSelectedAwardment(), AwardmentWidget.Type.Full);
            Title.Size.X = AwardmentsList.Size.X;
            Title.Populate();
            AddChild(Title); 

            // After adding children.
            UpdateAwardmentsListPos();

            BtnPromptBar = new ButtonPromptBarWidget();
            BtnPromptBar.AddBtnPrompt(new ButtonPromptWidget(GameImpl.Translate("HUD_Back"), InputFunction.Menu_Back));

            // The gallery is cleared before its three slots are set and generated, so each
            // Populate starts from the same portraits.
            PortraitGallery.Instance.ClearPortraits();
            PortraitGallery.Instance.SetPortrait(0, "UNIQUEID_KateBarlow",      new Color(130, 123,   0), new Vector2( 1,  0));
            PortraitGallery.Instance.SetPortrait(1, "UNIQUEID_EmArcine",        new Color( 64, 102,  24), new Vector2( 0,  1));
            PortraitGallery.Instance.SetPortrait(2, "UNIQUEID_CorneliusChacon", new Color(125,  73,   0), new Vector2(-1,  0));

            PortraitGallery.Instance.SetupPanels(40, 710, 10, 680, 380, 840, 360, 880);
            PortraitGallery.Instance.GeneratePortraits();
        }

        private void UpdateAwardmentsListPos()
        {
            Vector2 screenSize = GameImpl.Instance.GetScreenSize();
            // The lerp factor is max(0, Transition * 2 - 1), so nothing moves during the first
            // half of the transition. Until then the grid sits at -Size.Y - 1, just above the
            // screen. At Transition 0.75 it is halfway down, and at 1 it is centred on 55% of the
            // screen height. The title then sits one DefaultSpacing above the grid.
            AwardmentsList.LocalOffset = new Vector2(screenSize.X * 0.5f - AwardmentsList.Size.X * 0.5f, MathHelper.Lerp(-AwardmentsList.Size.Y - 1, screenSize.Y * 0.55f - AwardmentsList.Size.Y * 0.5f, Math.Max(0.0f, Transition * 2.0f - 1.0f)));
            Title.LocalOffset = new Vector2(screenSize.X * 0.5f - Title.Size.X * 0.5f, AwardmentsList.LocalOffset.Y - Title.Size.Y - DefaultSpacing);
        }

        public override void UpdateImpl()
        {
            // The title is refreshed before positioning, and base.UpdateImpl runs last, after both
            // widgets are placed for this update.
            Title.SetAwardment(GetSelectedAwardment());
            UpdateAwardmentsListPos();
            base.UpdateImpl();
        }

        /// <summary>
        /// Grants the L33T awardment, then rebuilds the widget list so that visibility is checked
        /// again, and repopulates the menu with the new list.
        /// </summary>
        public void UnlockCheats()
        {
            Awardments.Instance.AddAwardmentProgress(Awardment.L33T);
            InitAwardmentWidgets();
            Populate();
            UnlockedCheats = true;
        }

        public class SortAwardmentWidgets : IComparer<AwardmentWidget>
        {
            /// <summary>
            /// Orders by ascending SortOrder. Using &lt; and &gt; rather than subtraction gives the
            /// right sign for any pair of int values.
            /// </summary>
            int IComparer<AwardmentWidget>.Compare(AwardmentWidget a, AwardmentWidget b)
            {
                int aValue = a.SortOrder;
                int bValue = b.SortOrder;
                if (aValue < bValue)
                {
                    return -1;
                }
                else if (aValue > bValue)
                {
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// The code must be plain hex digits without a "0x" prefix: "ff" parses to 255, and eight
        /// digits above 7FFFFFFF parse as negative values, for example "FFFFFFFF" gives -1. A null
        /// code also lands in the catch and gives false.
        /// </summary>
        public bool CheckCheatCode(string code, string userName)
        {
            try
            {
                int result = int.Parse(code, System.Globalization.NumberStyles.HexNumber);
                int hash = StringUtil.JenkinsHash(userName + " is l33t");
                return result == hash;
            }
            catch (Exception)
            {
                // Not a hexadecimal number (or too large to fit in an int32).
            }
            return false;
        }

        /// <summary>
        /// Builds a 600 by 70 modal form with a text box across the top and OK and Cancel at the
        /// bottom right. Enter confirms and Escape cancels.
        /// </summary>
        static DialogResult ShowInputDialog(string name, ref string input)
        {
            Size size = new Size(600, 70);
            Form inputBox = new Form();

            inputBox.FormBorderStyle = FormBorderStyle.FixedDialog;
            inputBox.ClientSize = size;
            inputBox.Text = name;

            TextBox textBox = new TextBox();
            textBox.Size = new Size(size.Width - 10, 23);
            textBox.Location = new Point(5, 5);
            textBox.Text = input;
            inputBox.Controls.Add(textBox);

            Button okButton = new Button();
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.Text = "&OK";
            okButton.Location = new System.Drawing.Point(size.Width - 80 - 80, 39);
            inputBox.Controls.Add(okButton);

            Button cancelButton = new Button();
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.Text = "&Cancel";
            cancelButton.Location = new System.Drawing.Point(size.Width - 80, 39);
            inputBox.Controls.Add(cancelButton);

            inputBox.AcceptButton = okButton;
            inputBox.CancelButton = cancelButton;

            // ShowDialog blocks the calling thread until the form closes. The text is copied back
            // whether the result is OK or Cancel.
            DialogResult result = inputBox.ShowDialog();
            input = textBox.Text;
            return result;
        }

        /// <summary>
        /// Non-null from the moment the dialog starts until HandleInput sees that its thread has
        /// ended.
        /// </summary>
        private Thread _cheatDialogThread = null;
        /// <summary>
        /// Written by the dialog thread only when OK is pressed; HandleInput reads it only after
        /// that thread is no longer alive.
        /// </summary>
        private string _cheatCode = null;

        void CheatCodeDialogThreadFunc()
        {
            // Show cheat code dialog.
            string input = "";
            if (ShowInputDialog(GameImpl.Translate("MENU_EnterCheatCode"), ref input) == DialogResult.OK)
            {
                _cheatCode = input;
            }
        }

        public override bool HandleInput(Input input)
        {
            // Opens only when no dialog is already running and Steam is initialised, because the
            // check needs the Steam persona name.
            if (_cheatDialogThread == null && GameImpl.Instance.SteamInitialized && input.IsJustPressed(InputFunction.Inventory))
            {
                _cheatCode = null;
                _cheatDialogThread = new Thread(CheatCodeDialogThreadFunc);
                _cheatDialogThread.Start();
            }

            // While the dialog thread exists, every call returns false and the base menu gets no
            // input. Once the thread has ended, the field is cleared so that a new dialog can be
            // opened.
            if (_cheatDialogThread != null)
            {
                if (!_cheatDialogThread.IsAlive)
                {
                    _cheatDialogThread = null;
                    string userName = SteamFriends.GetPersonaName();
                    if (_cheatCode != null && CheckCheatCode(_cheatCode, userName))
                    {
                        UnlockCheats();
                    }
                }
                return false;
            }

            return base.HandleInput(input);
        }

        void OnBack()
        {
            // OnBack plays the select sound; Back finishes the menu silently.
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            Finished = true;
        }

        public override void Back()
        {
            Finished = true;
        }
    }
}
