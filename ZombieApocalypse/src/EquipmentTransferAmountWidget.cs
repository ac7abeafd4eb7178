/*
 * Modal dialog that lets the player choose how many units of a stack to move, trade or craft, then
 * carries out the action on OK. The constructor stores the item, the destination and the allowed
 * range, starts Amount at the maximum, and builds the layout. The layout holds a title and icon,
 * the amount between two arrow buttons, a slider, an optional gold-total row when trading, and
 * OK/Cancel buttons. Every change to the amount, whether from arrows, held keys or the slider,
 * ends in UpdateAmountText, which refills the shared text buffers and recentres them.
 * CraftingAmountWidget reuses the layout for crafting. EquipmentAmountArrow and SliderHandle are
 * child controls that read and write the owning dialog's amount.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class EquipmentTransferAmountWidget : WidgetSelectionOwner
    {
        /// <summary>
        /// Hashed string keys passed to GameImpl.Translate to look up the localised button and
        /// title text.
        /// </summary>
        public static int HUD_OK = CoreLib.StringUtil.JenkinsHash("HUD_OK");
        public static int HUD_Cancel = CoreLib.StringUtil.JenkinsHash("HUD_Cancel");

        public static int HUD_Transferring = CoreLib.StringUtil.JenkinsHash("HUD_Transferring");

        /// <summary>
        /// The amount text widget is built on this builder. UpdateAmountText clears and refills it,
        /// then calls CalcSize so the widget picks up the new value.
        /// </summary>
        private StringBuilder _sb = new StringBuilder(16);

        private WidgetText _amountWidget;

        /// <summary>
        /// Created only when trading and null otherwise, so every use is guarded by TradingFrom !=
        /// null.
        /// </summary>
        private WidgetText _equalsWidget = null;
        private WidgetText _goldWidget = null;
        private WidgetImage _goldIconWidget = null;

        public EquipmentWidget Transferring;

        private BasicModelObject To;
        private EquipmentContainerWidget ToWidget;

        public int Amount;
        public int MinTransferrable = 1;
        public int MaxTransferrable;

        /// <summary>
        /// When not null, the dialog is a trade: OK goes through TradePage.MakeTrade, and a gold
        /// total is shown.
        /// </summary>
        private EquipmentContainerWidget TradingFrom = null;

        /// <summary>
        /// Time of the last applied step and how many steps in a row have been applied. Increment
        /// uses them for key-repeat timing, and HandleInput resets the count when no input is
        /// handled.
        /// </summary>
        protected TimeSpan IncrementTime;
        protected int IncrementHeldDown;

        private StringBuilder _sb2 = new StringBuilder(16);

        /// <summary>
        /// Dialog width and border, scaled by GameImpl.Instance.OldCoordinateConverter like every
        /// other size in Layout.
        /// </summary>
        private static float Width
        {
            get { return 700 * GameImpl.Instance.OldCoordinateConverter; }
        }

        private static float BorderWidth
        {
            get { return 24 * GameImpl.Instance.OldCoordinateConverter; }
        }

        /// <summary>
        /// Leaves the fields unset, so a subclass can assign them and then call Layout itself.
        /// </summary>
        protected EquipmentTransferAmountWidget() { }

        public EquipmentTransferAmountWidget(EquipmentWidget transferring, BasicModelObject to, EquipmentContainerWidget toWidget, int minTransferrable, int maxTransferrable, EquipmentContainerWidget tradingFrom)
        {
            Transferring = transferring;
            To = to;
            ToWidget = toWidget;
            // Amount starts at the maximum, not the minimum.
            Amount = maxTransferrable;
            MinTransferrable = minTransferrable;
            MaxTransferrable = maxTransferrable;
            TradingFrom = tradingFrom;

            StringBuilder sbTitle = new StringBuilder(50);
            sbTitle.Append(GameImpl.Translate(HUD_Transferring));
            // The item's display name is appended after the translated prefix in the same title
            // builder.
            transferring.Equipment.BuildDisplayName(sbTitle, true);
            Texture2D icon = transferring.Equipment.Icon;

            Layout(sbTitle, icon);
        }

        /// <summary>
        /// Stacks the children top-down, using yPos as the running height, then sizes the dialog to
        /// that height and centres it on the main viewport. TradingFrom and the range fields must
        /// be set before the call, because the trade widgets and the slider range are decided here.
        /// </summary>
        protected void Layout(StringBuilder sbTitle, Texture2D icon)
        {
            Style = StyleType.Button;

            float yPos = BorderWidth;
            float iconSize = 64 * GameImpl.Instance.OldCoordinateConverter;

            WidgetText title = new WidgetText(sbTitle, StyleType.Default);
            // The title's width leaves room on the right for the icon.
            title.MaxWidth = Width - BorderWidth * 2 - iconSize;
            title.LocalOffset = new Vector2(BorderWidth, yPos);
            AddChild(title);
            yPos += title.Size.Y;

            if (icon != null)
            {
                WidgetImage iconWidget = new WidgetImage(icon, new Vector2(iconSize, iconSize));
                iconWidget.LocalOffset = new Vector2(Width - iconWidget.Size.X - BorderWidth, BorderWidth);
                iconWidget.OutlineCol = Color.White;
                AddChild(iconWidget);
                // The next row starts below whichever is taller, the title text or the icon.
                yPos = Math.Max(yPos, iconWidget.LocalOffset.Y + iconSize);
            }

            yPos += 48 * GameImpl.Instance.OldCoordinateConverter;

            _amountWidget = new WidgetText(_sb, StyleType.Default);
            _amountWidget.LocalOffset = new Vector2(Width * 0.5f, yPos);
            _amountWidget.MaxWidth = 128 * GameImpl.Instance.OldCoordinateConverter;
            _amountWidget.Justify = GameStringUtil.Justify.Centre;
            AddChild(_amountWidget);

            // Set up text/graphics used when numbers are being traded for goods
            if (TradingFrom != null)
            {
                // The gold icon is a square two units taller than a text line.
                float iconWidth = GameImpl.Instance.LineHeight + 2;
                _equalsWidget = new WidgetText("=", StyleType.Default);
                _goldWidget = new WidgetText(_sb2, StyleType.Default);
                _goldIconWidget = new WidgetImage(Equipment.GoldIcon, new Vector2(iconWidth, iconWidth));
            }

            // Must come after the trade widgets are created, because UpdateAmountText positions
            // them when trading. It also fills the amount text before its size is used below.
            UpdateAmountText();

            // Both arrows use the same sheet: the left column for decrease and the right for
            // increase, with rows for normal, hovering and clicked. The last argument is the step
            // passed to Increment.
            EquipmentAmountArrow lessArrow = new EquipmentAmountArrow(Arrows,
                GameImpl.Instance.ConvertOldScreenPos(new Vector2(64, 64)),
                new Rectangle(0, 0, 128, 128),
                new Rectangle(0, 128, 128, 128),
                new Rectangle(0, 256, 128, 128),
                -1);
            EquipmentAmountArrow greaterArrow = new EquipmentAmountArrow(Arrows,
                GameImpl.Instance.ConvertOldScreenPos(new Vector2(64, 64)),
                new Rectangle(128, 0, 128, 128),
                new Rectangle(128, 128, 128, 128),
                new Rectangle(128, 256, 128, 128),
                1);
            // The arrows sit on either side of the amount's fixed MaxWidth box, vertically centred
            // on the text row.
            lessArrow.LocalOffset = new Vector2(Width * 0.5f - lessArrow.Size.X - _amountWidget.MaxWidth * 0.5f,
                yPos + _amountWidget.Size.Y * 0.5f - lessArrow.Size.Y * 0.5f);
            greaterArrow.LocalOffset = new Vector2(Width * 0.5f + _amountWidget.MaxWidth * 0.5f,
                yPos + _amountWidget.Size.Y * 0.5f - greaterArrow.Size.Y * 0.5f);
            AddChild(lessArrow);
            AddChild(greaterArrow);

            yPos += _amountWidget.Size.Y;

            yPos += BorderWidth;

            // The slider spans three quarters of the dialog width over MinTransferrable to
            // MaxTransferrable, and reads and writes Amount through GetAmount and SetAmount.
            SliderBar sliderBar = new SliderBar(
                        Width * 3 / 4,
                        48 * GameImpl.Instance.OldCoordinateConverter,
                        (float)MinTransferrable,
                        (float)MaxTransferrable,
                        new SliderBar.SetAmountFunc(SetAmount),
                        new SliderBar.GetAmountFunc(GetAmount)
                    );
            sliderBar.LocalOffset = new Vector2(Width * 0.5f - sliderBar.Size.X * 0.5f, yPos);
            AddChild(sliderBar);
            yPos += sliderBar.Size.Y;

            yPos += BorderWidth;

            // Gold text
            if (TradingFrom != null)
            {
                // Only Y is set here. UpdateAmountText sets the X positions each time the total
                // changes.
                _equalsWidget.LocalOffset.Y = yPos;
                AddChild(_equalsWidget);

                _goldWidget.LocalOffset.Y = yPos;
                AddChild(_goldWidget);

                _goldIconWidget.LocalOffset.Y = yPos;
                _goldIconWidget.OutlineCol = Color.White;
                AddChild(_goldIconWidget);

                yPos += _goldIconWidget.Size.Y;
                yPos += BorderWidth;
            }

            ButtonWidget okButton = new ButtonWidget(GameImpl.Translate(HUD_OK), InputFunction.Menu_MainAction, new ButtonWidget.OnClicked(OK));
            ButtonWidget cancelButton = new ButtonWidget(GameImpl.Translate(HUD_Cancel), InputFunction.Menu_Back, new ButtonWidget.OnClicked(Cancel));

            // The buttons are centred as a pair, twice DefaultSpacing apart, and each is
            // vertically centred within the taller button's height.
            float w = okButton.Size.X + DefaultSpacing * 2 + cancelButton.Size.X;
            float buttonHeight = Math.Max(okButton.Size.Y, cancelButton.Size.Y);

            float xPos = Width * 0.5f - w * 0.5f;
            okButton.LocalOffset = new Vector2(xPos, yPos + buttonHeight * 0.5f - okButton.Size.Y * 0.5f);
            xPos += okButton.Size.X + DefaultSpacing * 2;
            cancelButton.LocalOffset = new Vector2(xPos, yPos + buttonHeight * 0.5f - cancelButton.Size.Y * 0.5f);
            xPos += cancelButton.Size.X;

            AddChild(okButton);
            AddChild(cancelButton);

            yPos += buttonHeight;

            yPos += BorderWidth;

            Size = new Vector2(Width, yPos);
            // The dialog is centred on the main viewport using the final height.
            LocalOffset = new Vector2(Session.MainViewport.Width * 0.5f - Size.X * 0.5f, Session.MainViewport.Height * 0.5f - Size.Y * 0.5f);
        }

        /// <summary>
        /// Checks step inputs from the largest to the smallest, so only one step applies per call.
        /// Each returns true even when Increment's repeat delay skips the step. The held count is
        /// reset only when neither a step input nor the base class handles the input, which brings
        /// back the long first-repeat delay.
        /// </summary>
        public override bool HandleInput(Input input)
        {
            if (input.GetAnalogueState(InputFunction.Menu_DecrementFastest) > 0.1f)
            {
                Increment(-100);
                return true;
            }
            else if (input.GetAnalogueState(InputFunction.Menu_IncrementFastest) > 0.1f)
            {
                Increment(100);
                return true;
            }
            else if (input.GetAnalogueState(InputFunction.Menu_DecrementFaster) > 0.1f)
            {
                Increment(-10);
                return true;
            }
            else if (input.GetAnalogueState(InputFunction.Menu_IncrementFaster) > 0.1f)
            {
                Increment(10);
                return true;
            }
            else if (input.GetAnalogueState(InputFunction.Menu_Decrement) > 0.1f)
            {
                Increment(-1);
                return true;
            }
            else if (input.GetAnalogueState(InputFunction.Menu_Increment) > 0.1f)
            {
                Increment(1);
                return true;
            }
            else if (base.HandleInput(input))
            {
                return true;
            }
            else
            {
                // Resetting here makes the next press wait only the 250 ms first-step delay.
                IncrementHeldDown = 0;

                return false;
            }
        }

        protected virtual void OK()
        {
            if (TradingFrom != null)
            {
                // Trades go through TradePage, while plain transfers go through the item widget;
                // both use the chosen Amount.
                TradePage.MakeTrade(TradingFrom, ToWidget, Transferring, Amount);
            }
            else
            {
                Transferring.OnTransferTo(To, ToWidget, Amount);
            }
            
            // All dialogs are closed, not just this one.
            Hud.Instance.InfoScreen.ClearDialogStack();

            // With the cheat menu open, it is closed, and the info screen repopulates with the
            // destination's item of the same type selected.
            if (Session.Instance.CheatMenu != null)
            {
                // Set the cursor to be above the transferred item
                Session.Instance.ForceCloseCheatMenu();
                Hud.Instance.InfoScreen.DesiredEquipmentToSelect = To.GetInventory().FindItemOfType(Transferring.Equipment.GetGameObjectType());
                Hud.Instance.InfoScreen.WantRepopulate = true;
            }
        }

        protected virtual void Cancel()
        {
            SoundManager.PlayMenuSound(SoundManager.CancelSound);
            // An item with no carrier is deleted when the dialog is cancelled.
            if (Transferring.Carrier == null)
            {
                Transferring.Equipment.Delete();
            }
            Hud.Instance.InfoScreen.PopDialog();
        }

        /// <summary>
        /// Rate-limits steps. The first two steps of a hold each need 250 ms since the previous
        /// step, and later ones need 75 ms. For example, holding increment from 5 with a maximum of
        /// 7 gives 6, then 7, then stays at 7 because of the clamp.
        /// </summary>
        public void Increment(int amount)
        {
            TimeSpan time = GameImpl.Instance.Time;
            if (time - IncrementTime > TimeSpan.FromMilliseconds(IncrementHeldDown <= 1 ? 250 : 75))
            {
                IncrementTime = GameImpl.Instance.Time;
                IncrementHeldDown++;

                Amount = MathUtil.Clamp(Amount + amount, MinTransferrable, MaxTransferrable);
                UpdateAmountText();
            }
        }

        public void SetAmount(float amount)
        {
            // Rounds the slider's float to the nearest whole unit: 3.5 becomes 4 and 3.49 becomes
            // 3.
            Amount = (int)Math.Floor(amount + 0.5f);
            UpdateAmountText();
        }

        public float GetAmount()
        {
            return Amount;
        }

        public void UpdateAmountText()
        {
            _sb.Length = 0;
            CoreLib.StringUtil.AppendWithoutGarbage(_sb, Amount);

            _amountWidget.CalcSize();
            // The amount text is recentred on the dialog after each resize.
            _amountWidget.LocalOffset.X = Width * 0.5f - _amountWidget.Size.X * 0.5f;

            if (TradingFrom != null)
            {
                Character fromChar = TradingFrom.Carrier as Character;
                Character toChar = To as Character;
                // Price per unit for this item when it moves from the TradingFrom carrier to the
                // To character.
                float priceMultiplier = fromChar.GetInventoryItemPriceAdjustedForTrade(Transferring.Equipment, toChar);
                float simplePrice = priceMultiplier * Amount;
                // The total is floored when the giving character is player-controlled and ceiled
                // otherwise. For example, 2.4 gold per unit times 3 gives 7.2, shown as 7 in the
                // first case and 8 in the second.
                int total = (int)(fromChar.IsControllableByPlayer() ? Math.Floor(simplePrice) : Math.Ceiling(simplePrice));
                _sb2.Length = 0;
                CoreLib.StringUtil.AppendWithoutGarbage(_sb2, total);

                _goldWidget.CalcSize();
                // The row is centred as a whole and placed in order: equals sign, gold icon, then
                // the total, each gap being SmallSpacing.
                _equalsWidget.LocalOffset.X = Width * 0.5f - (_equalsWidget.Size.X + Widget.SmallSpacing + _goldWidget.Size.X + Widget.SmallSpacing + _goldIconWidget.Size.X) * 0.5f;
                _goldIconWidget.LocalOffset.X = _equalsWidget.LocalOffset.X + _equalsWidget.Size.X + Widget.SmallSpacing;
                _goldWidget.LocalOffset.X = _goldIconWidget.LocalOffset.X + _goldIconWidget.Size.X + Widget.SmallSpacing;
            }
        }
    }

    /// <summary>
    /// Reuses the amount dialog to choose how many items to craft. To, ToWidget and TradingFrom
    /// stay null, so Layout builds no gold row.
    /// </summary>
    public class CraftingAmountWidget : EquipmentTransferAmountWidget
    {
        private GameObjectType ResultType;

        /// <summary>
        /// The parameterless base constructor skips the transfer setup, so the fields are set here
        /// before Layout. For any result type other than the two listed, Layout is never called and
        /// the dialog has no children.
        /// </summary>
        public CraftingAmountWidget(EquipmentWidget selected, int maxCount, GameObjectType resultType) : base()
        {
            ResultType = resultType;
            Transferring = selected;
            Amount = maxCount;
            MinTransferrable = 1;
            MaxTransferrable = maxCount;

            StringBuilder sbTitle = new StringBuilder(50);
            switch (ResultType)
            {
                case GameObjectType.MolotovCocktail:
                    sbTitle.Append(GameImpl.Translate(MolotovCocktail.EQUIPMENT_MolotovCocktail));
                    Layout(sbTitle, Equipment.MolotovCocktailIcon);
                    break;
                case GameObjectType.Bandages:
                    sbTitle.Append(GameImpl.Translate(Bandages.EQUIPMENT_Bandages));
                    Layout(sbTitle, Equipment.BandagesIcon);
                    break;
            }
        }

        /// <summary>
        /// Crafting uses the selected item's carrier as both the source of ingredients and the
        /// receiver of the result.
        /// </summary>
        protected override void OK()
        {
            switch (ResultType)
            {
                case GameObjectType.MolotovCocktail:
                    MakeMolotovCocktail(Transferring.Carrier, Amount);
                    break;
                case GameObjectType.Bandages:
                    MakeBandage(Transferring.Carrier, Amount);
                    break;
            }
            Hud.Instance.InfoScreen.ClearDialogStack();
        }

        /// <summary>
        /// Unlike the base Cancel, nothing is deleted.
        /// </summary>
        protected override void Cancel()
        {
            SoundManager.PlayMenuSound(SoundManager.CancelSound);
            Hud.Instance.InfoScreen.PopDialog();
        }

        /// <summary>
        /// Uses count each of vodka, rags and matches from the carrier's inventory. It then adds
        /// one stack spawned with count and selects it on the info screen.
        /// </summary>
        public static void MakeMolotovCocktail(BasicModelObject carrier, int count)
        {
            carrier.GetInventory().UseItemOfType(carrier, GameObjectType.Vodka, count);
            carrier.GetInventory().UseItemOfType(carrier, GameObjectType.Rag, count);
            carrier.GetInventory().UseItemOfType(carrier, GameObjectType.Matches, count);
            MolotovCocktail m = MolotovCocktail.Spawn(count);
            carrier.GetInventory().Add(carrier, m);
            Hud.Instance.InfoScreen.DesiredEquipmentToSelect = m;
            Hud.Instance.InfoScreen.WantRepopulate = true;
            SoundManager.PlayMenuSound(SoundManager.MakeMolotovSound);

            Awardments.Instance.AddAwardmentProgress(Awardment.Craft_MolotovCocktail);
        }

        /// <summary>
        /// Uses count each of vodka and rags only, and plays the same sound as Molotov crafting.
        /// </summary>
        public static void MakeBandage(BasicModelObject carrier, int count)
        {
            carrier.GetInventory().UseItemOfType(carrier, GameObjectType.Vodka, count);
            carrier.GetInventory().UseItemOfType(carrier, GameObjectType.Rag, count);
            Bandages b = Bandages.Spawn(count);
            carrier.GetInventory().Add(carrier, b);
            Hud.Instance.InfoScreen.DesiredEquipmentToSelect = b;
            Hud.Instance.InfoScreen.WantRepopulate = true;
            SoundManager.PlayMenuSound(SoundManager.MakeMolotovSound);

            Awardments.Instance.AddAwardmentProgress(Awardment.Craft_Bandage);
        }
    }

    /// <summary>
    /// Arrow button that steps the owning dialog's amount by Dir (-1 or 1) and shows as disabled at
    /// the matching end of the range.
    /// </summary>
    public class EquipmentAmountArrow : ClickableIcon
    {
        private int Dir;

        public EquipmentAmountArrow(Texture2D image, Vector2 size, Rectangle source, Rectangle hoveringSource, Rectangle clickedSource, int dir) :
            base(image, size, source, hoveringSource, clickedSource, null)
        {
            Dir = dir;
        }

        /// <summary>
        /// Disabled only at the exact limit in its own direction. Any other Dir, or an owner that
        /// is not an amount dialog, leaves it enabled.
        /// </summary>
        protected override bool IsDisabled()
        {
            EquipmentTransferAmountWidget widget = GetSelectionOwner() as EquipmentTransferAmountWidget;
            if (widget != null)
            {
                if (Dir == -1)
                {
                    return widget.Amount == widget.MinTransferrable;
                }
                else if (Dir == 1)
                {
                    return widget.Amount == widget.MaxTransferrable;
                }
            }

            return false;
        }

        protected override void OnPressed()
        {
            EquipmentTransferAmountWidget widget = GetSelectionOwner() as EquipmentTransferAmountWidget;
            if (widget != null)
            {
                widget.Increment(Dir);
            }
        }
    }

    /// <summary>
    /// Draggable handle of a SliderBar. Its X offset is derived from the slider's value on every
    /// Update, and dragging turns cursor movement back into a value.
    /// </summary>
    public class SliderHandle : ClickableIcon
    {
        private float BarLength;

        private float CursorStartX;
        private float BarStartX;

        public SliderHandle(Vector2 size,
                            float barLength) 
            : base(Widget.SliderHandle, size, new Rectangle(0, 0, 64, 128),
                                                new Rectangle(0, 128, 64, 128),
                                                new Rectangle(0, 256, 64, 128),
                                                null)
        {
            BarLength = barLength;
        }

        public override void Update()
        {
            SliderBar slider = Parent as SliderBar;

            // Places the handle's centre at the value's fraction along the bar. For example, with
            // Min 1, Max 11 and value 6 on a 300-wide bar, the centre is at 150. A zero or
            // negative range puts it at the left end.
            LocalOffset.X = BarLength * (slider.Max - slider.Min > 0 ? (slider.GetAmount() - slider.Min) / (slider.Max - slider.Min) : 0) -  Size.X * 0.5f;
            
            base.Update();
        }

        protected override void OnPressed()
        {
            SliderBar slider = Parent as SliderBar;

            // On the first pressed frame, the cursor X and the handle centre are recorded. Later
            // frames add the cursor's movement since then to that centre.
            if (!_pressed)
            {
                CursorStartX = Input.Instance.CursorPosX;
                BarStartX = LocalOffset.X + Size.X * 0.5f;
            }

            // For example, with the centre at 150, the cursor moved +60 and a 300-wide bar, the
            // fraction is 0.7, which maps to 8 on a 1..11 slider. The fraction is clamped, so
            // dragging off either end pins the value to Min or Max.
            slider.SetAmount(MathHelper.Lerp(slider.Min, slider.Max, MathHelper.Clamp((Input.Instance.CursorPosX - CursorStartX + BarStartX) / BarLength, 0, 1)));
        }

        public override bool HandleInput(Input input)
        {
            // While the handle is held and the click stays down, every frame keeps dragging
            // without going through the base input handling.
            if (_pressed && input.IsPressed(InputFunction.Menu_Click))
            {
                SourceRect = _clickedSource;
                OnPressed();
                return true;
            }
            else
            {
                return base.HandleInput(input);
            }
        }
    }
}
