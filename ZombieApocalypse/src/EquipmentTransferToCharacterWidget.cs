/*
 * Builds a centred dialog that lets the player pick which inhabitant of the building holding an
 * equipment item should receive it. The constructor stacks its children from top to bottom using a
 * running y coordinate: a caption naming the item, an optional icon at the top right, one
 * CharacterWidget per occupied inhabitant slot, and then an OK/Cancel prompt row. The final y
 * becomes the dialog height. Click either transfers straight away or first shows a MessageBox that
 * is given TransferTo to call. TransferTo stores the chosen character on the current BuildingPage,
 * and the next dialog built for that page preselects that character.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CoreLib;

namespace ZombieApocalypse {
    class EquipmentTransferToCharacterWidget : WidgetSelectionOwner {
        EquipmentWidget Transferring;

        /// <summary>
        /// The dialog width is 600 units multiplied by the coordinate converter, so it scales with
        /// the same factor as the border and icon frame.
        /// </summary>
        static float Width {
            get {
                return 600*GameImpl.Instance.OldCoordinateConverter;
            }
        }

        static float BorderWidth {
            get {
                return 24*GameImpl.Instance.OldCoordinateConverter;
            }
        }

        public EquipmentTransferToCharacterWidget(EquipmentWidget transferring) {
            Transferring = transferring;
            Style = StyleType.Button;
            // y is the top of the next row and grows as each child is placed.
            var y = BorderWidth;
            var frameWidth = 64*GameImpl.Instance.OldCoordinateConverter;
            var caption = new StringBuilder(50);
            caption.Append(GameImpl.Translate(HUD_Transferring));
            transferring.Equipment.BuildDisplayName(caption, true);
            caption.Append(GameImpl.Translate(HUD_to));
            var itemLabel = new WidgetText(caption, StyleType.Default);
            // Leaves room for both borders and the icon frame; with a converter of 1 the width is
            // 600 - 48 - 64 = 488.
            itemLabel.MaxWidth = Width - BorderWidth*2 - frameWidth;
            itemLabel.LocalOffset = new Vector2(BorderWidth, y);
            AddChild(itemLabel);
            y += itemLabel.Size.Y;

            var itemIcon = transferring.Equipment.Icon;
            if (itemIcon != null) {
                var itemImage = new WidgetImage(itemIcon, new Vector2(frameWidth, frameWidth));
                // The icon sits against the right border at the same top edge as the caption.
                itemImage.LocalOffset = new Vector2(Width - itemImage.Size.X - BorderWidth, BorderWidth);
                itemImage.OutlineCol = Color.White;
                AddChild(itemImage);
                // The next row starts below whichever is taller. For example, with a converter of
                // 1 and a 30-unit caption, y is 54 after the caption, but the icon bottom is at 24
                // + 64 = 88, so y becomes 88.
                y = Math.Max(y, itemImage.LocalOffset.Y + frameWidth);
            }

            y += DefaultSpacing;

            var transferringFrom = Transferring.Carrier as Building;
            // Null slots are skipped without leaving a gap. The slot index i is passed so each
            // CharacterWidget refers to its own slot.
            for (var i = 0; i < transferringFrom.Inhabitants.Length; ++i) {
                var inhabitant = transferringFrom.Inhabitants[i];
                if (inhabitant != null) {
                    var characterChoice = new CharacterWidget(inhabitant, transferringFrom, i, true);
                    characterChoice.LocalOffset = new Vector2(Width*0.5f - characterChoice.Size.X*0.5f, y);
                    AddChild(characterChoice);
                    // Preselects the inhabitant that TransferTo last recorded on this page, so the
                    // previous recipient stays highlighted.
                    var infoFilePage = Hud.Instance.InfoScreen.GetCurrentInfoFile().GetCurrentPage() as BuildingPage;
                    if (infoFilePage != null && infoFilePage.DefaultTransferToCharacter == inhabitant) {
                        Selected = characterChoice;
                    }
                    y += characterChoice.Size.Y;
                    y += Widget.DefaultSpacing;
                }
            }
            var okIcon = new WidgetButtonIcon(InputFunction.Menu_MainAction);
            var cancelIcon = new WidgetButtonIcon(InputFunction.Menu_Back);
            var okText = new WidgetText(GameImpl.Translate(HUD_OK), StyleType.Default);
            var cancelText = new WidgetText(GameImpl.Translate(HUD_Cancel), StyleType.Default);
            // Width of the whole prompt row: each icon is followed by one spacing and its text,
            // and the two pairs are separated by a double spacing.
            var totalWidth = okIcon.Size.X + Widget.DefaultSpacing + okText.Size.X + Widget.DefaultSpacing*2 + cancelIcon.Size.X + Widget.DefaultSpacing + cancelText.Size.X;
            var rowHeight = Math.Max(Math.Max(okIcon.Size.Y, cancelIcon.Size.Y), Math.Max(okText.Size.Y, cancelText.Size.Y));


            // The row is centred horizontally, and each element is vertically centred within
            // rowHeight.
            okIcon.LocalOffset = new Vector2(Width*0.5f - totalWidth*0.5f, y + rowHeight*0.5f - okIcon.Size.Y*0.5f);

            okText.LocalOffset = new Vector2(okIcon.LocalOffset.X + okIcon.Size.X + Widget.DefaultSpacing, y + rowHeight*0.5f - okText.Size.Y*0.5f);

            cancelIcon.LocalOffset = new Vector2(okText.LocalOffset.X + okText.Size.X + Widget.DefaultSpacing*2, y + rowHeight*0.5f - cancelIcon.Size.Y*0.5f);

            cancelText.LocalOffset = new Vector2(cancelIcon.LocalOffset.X + cancelIcon.Size.X + Widget.DefaultSpacing, y + rowHeight*0.5f - cancelText.Size.Y*0.5f);

            AddChild(okIcon);
            AddChild(cancelIcon);
            AddChild(okText);
            AddChild(cancelText);

            y += rowHeight;
            y += BorderWidth;

            Size = new Vector2(Width, y);
            // Centres the finished dialog in the main viewport.
            LocalOffset = new Vector2(Session.MainViewport.Width*0.5f - Size.X*0.5f, Session.MainViewport.Height*0.5f - Size.Y*0.5f);
            // Runs after every choice has been added, so the selection check sees the full list.
            EnsureValidSelection();
        }

        public override void Click() {
            SoundManager.PlayMenuSound(SoundManager.SelectSound);
            var toCharacter = Selected as CharacterWidget;
            // The warning is shown only when the selected recipient likes this item type and is
            // alive and not a zombie. In that case TransferTo is handed to the MessageBox instead
            // of being called here.
            if (toCharacter != null && toCharacter.Character.LikesGift(Transferring.Equipment.GetGameObjectType()) && toCharacter.Character.AliveAndNotZombie) {
                var message = GameImpl.Translate("HUD_WillWantToKeep").Replace("%1", toCharacter.Character.GetDisplayNameString());
                Hud.Instance.InfoScreen.PushDialog(new MessageBox(message, TransferTo));
            } else {
                TransferTo();
            }
        }

        void TransferTo() {
            var toCharacter = Selected as CharacterWidget;
            if (toCharacter != null) {
                // The dialog stack is cleared only when the transfer reports success, but the
                // default recipient below is recorded either way.
                if (Transferring.TransferTo(toCharacter.Character, null)) {
                    Hud.Instance.InfoScreen.ClearDialogStack();
                }
                var infoFilePage = Hud.Instance.InfoScreen.GetCurrentInfoFile().GetCurrentPage() as BuildingPage;
                if (infoFilePage != null) {
                    infoFilePage.DefaultTransferToCharacter = toCharacter.Character;
                }
            }
        }

        public override void Back() {
            SoundManager.PlayMenuSound(SoundManager.CancelSound);
            Hud.Instance.InfoScreen.PopDialog();
        }
        /// <summary>
        /// Translation keys are stored as integer hashes of the key names that GameImpl.Translate
        /// receives.
        /// </summary>
        public static int HUD_OK = StringUtil.JenkinsHash("HUD_OK");
        public static int HUD_Cancel = StringUtil.JenkinsHash("HUD_Cancel");
        public static int HUD_Transferring = StringUtil.JenkinsHash("HUD_Transferring");
        public static int HUD_to = StringUtil.JenkinsHash("HUD_to");
    }
}
