using System;
using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// One item of an inventory list on the info screen: its icon, its name and its amount, and
	/// while trading the price of the whole stack. It is selected and clicked for the item dialog,
	/// and dragged onto another list to move the item there.
	/// </summary>
	public class EquipmentWidget : WidgetContainer
	{
		public static int HUD_Empty = StringUtil.JenkinsHash("HUD_Empty");
		public static int HUD_lbs = StringUtil.JenkinsHash("HUD_lbs");

		public Equipment Equipment;
		/// <summary>
		/// Who holds the item; null for an item made by the cheat menu that nobody holds yet.
		/// </summary>
		public BasicModelObject Carrier;
		/// <summary>
		/// The other side of a trade, whose prices are shown; null outside the trade page.
		/// </summary>
		public Character TradingWith;
		/// <summary>
		/// Set for the items of a list that only shows what is held: drawn darkened and never moved.
		/// </summary>
		public bool Disabled;

		public static float Width { get { return (GameImpl.Instance.LargeFonts ? 450 : 300) * GameImpl.Instance.OldCoordinateConverter; } }
		static float IconSize { get { return (GameImpl.Instance.LargeFonts ? 64 : 48) * GameImpl.Instance.OldCoordinateConverter; } }

		public EquipmentWidget(Equipment equipment, BasicModelObject carrier, Character tradingWith)
		{
			this.Equipment = equipment;
			this.Carrier = carrier;
			this.TradingWith = tradingWith;
			this.Style = StyleType.Outline;
			this.Populate();
		}

		/// <summary>
		/// Reuses the widget that showed this item before the list was rebuilt, so that the
		/// selection stays on it; its contents are refreshed, as the amount may have changed.
		/// </summary>
		public static EquipmentWidget CreateOrRefresh(Widget[] oldChildren, Equipment equipment, BasicModelObject carrier, Character tradingWith)
		{
			foreach (Widget child in oldChildren) {
				EquipmentWidget old = child as EquipmentWidget;
				if (old != null && old.Equipment == equipment) {
					old.Carrier = carrier;
					old.TradingWith = tradingWith;
					old.Populate();
					return old;
				}
			}
			return new EquipmentWidget(equipment, carrier, tradingWith);
		}

		public override void Populate()
		{
			this.DeleteAllChildren();

			float spacing = Widget.SmallSpacing;
			float iconSize = IconSize;
			WidgetImage icon = new WidgetImage(this.Equipment.Icon ?? Widget.White, new Vector2(iconSize, iconSize));
			icon.OutlineCol = Color.White;
			icon.LocalOffset = new Vector2(spacing, spacing);
			this.AddChild(icon);

			float textX = icon.Right() + Widget.DefaultSpacing;
			float textWidth = Width - textX - spacing;

			StringBuilder name = new StringBuilder(50);
			this.Equipment.BuildDisplayName(name, true);
			WidgetText nameText = new WidgetText(name, StyleType.Default);
			nameText.MaxWidth = textWidth;
			nameText.LocalOffset = new Vector2(textX, spacing);
			this.AddChild(nameText);
			float y = nameText.Bottom();

			// A stack shows its count, e.g. "x12"; a single item shows none.
			if (this.Equipment.Amount > 1) {
				StringBuilder amount = new StringBuilder(10);
				amount.Append('x');
				amount.AppendWithoutGarbage(this.Equipment.Amount);
				WidgetText amountText = new WidgetText(amount, StyleType.Default);
				amountText.LocalOffset = new Vector2(textX, y);
				this.AddChild(amountText);
				y = amountText.Bottom();
			}

			// While trading, the whole stack's price for the other side, next to a gold icon.
			Character seller = this.Carrier as Character;
			if (this.TradingWith != null && seller != null) {
				float price = seller.GetInventoryItemPriceAdjustedForTrade(this.Equipment, this.TradingWith) * this.Equipment.Amount;
				StringBuilder priceSb = new StringBuilder(10);
				priceSb.AppendWithoutGarbage(TradePage.RoundPrice(price, seller));
				WidgetText priceText = new WidgetText(priceSb, StyleType.Default);
				float goldSize = priceText.Size.Y;
				WidgetImage gold = new WidgetImage(Equipment.GoldIcon, new Vector2(goldSize, goldSize));
				gold.LocalOffset = new Vector2(Width - spacing - goldSize, y);
				priceText.LocalOffset = new Vector2(gold.Left() - Widget.SmallSpacing - priceText.Size.X, y);
				this.AddChild(priceText);
				this.AddChild(gold);
				y = priceText.Bottom();
			}

			this.Size = new Vector2(Width, Math.Max(icon.Bottom(), y) + spacing);
			this.Darken = this.Disabled;
		}

		public override bool IsSelectable()
		{
			return true;
		}

		/// <summary>
		/// Only an item somebody holds can be dragged to another list.
		/// </summary>
		public override bool IsDraggable()
		{
			return !this.Disabled && this.Carrier != null;
		}

		public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
		{
			this.Darken = this.Disabled;
			if (this.Disabled) {
				tint = MathUtil.Modulate(tint, Color.Gray);
			}
			base.Draw(spriteBatch, offset, tint);
		}

		/// <summary>
		/// Starts moving the item to another holder. A single item, or one nobody holds yet (made
		/// by the cheat menu, its amount set), moves at once and true is returned; for a held
		/// stack the amount dialog opens (its OK moves them), and false is returned, as it is when
		/// nothing of it fits.
		/// </summary>
		public bool TransferTo(BasicModelObject to, EquipmentContainerWidget toWidget)
		{
			int max = Math.Min(this.Equipment.Amount, to.GetAmountOfEquipmentThatCanBeStored(this.Equipment));
			if (max <= 0) {
				SoundManager.PlayMenuSound(SoundManager.DenySelectSound);
				// An item made for this move alone is not left lying about.
				if (this.Carrier == null) {
					this.Equipment.Delete();
				}
				return false;
			}
			if (max > 1 && this.Carrier != null) {
				Hud.Instance.InfoScreen.PushDialog(new EquipmentTransferAmountWidget(this, to, toWidget, 1, max, null));
				return false;
			}
			this.OnTransferTo(to, toWidget, max);
			return true;
		}

		/// <summary>
		/// Moves amount of the item from its carrier to to. The move is announced when it crosses
		/// from one community to another (taking from a crate, giving to a stranger).
		/// </summary>
		public void OnTransferTo(BasicModelObject to, EquipmentContainerWidget toWidget, int amount)
		{
			BasicModelObject from = this.Carrier;
			EquipmentContainerWidget fromWidget = this.Parent as EquipmentContainerWidget;
			// Once the whole stack has gone, the selection moves on to its neighbour in the list.
			Equipment select = this.Equipment;
			if (amount >= this.Equipment.Amount && fromWidget != null) {
				select = fromWidget.GetNextEquipmentToSelect(this);
			}

			// An item nobody holds yet (made by the cheat menu) is cut down to the amount chosen.
			if (from == null && amount < this.Equipment.Amount) {
				this.Equipment.SetNewAmount(amount);
			}
			Equipment moved = (from != null) ? from.GetInventory().Take(from, this.Equipment, amount) : this.Equipment;
			to.GetInventory().Add(to, moved, from as Character);

			if (from == null || from.GetCommunity() != to.GetCommunity()) {
				Hud.Instance.NotificationManager.AddEquipmentNotification(from as Character, to as Character, moved, amount);
			}
			SoundManager.PlayMenuSound(SoundManager.ThudSound);

			if (toWidget != null) {
				toWidget.Populate();
			}
			Hud.Instance.InfoScreen.DesiredEquipmentToSelect = select;
			Hud.Instance.InfoScreen.WantRepopulate = true;
		}

		/// <summary>
		/// The item was destroyed from its dialog (after the confirmation box): it leaves its
		/// carrier for good and the dialog closes.
		/// </summary>
		public void OnDestroy()
		{
			Hud.Instance.InfoScreen.PopDialog();
			SoundManager.PlayMenuSound(SoundManager.DeleteSound);
			EquipmentContainerWidget container = this.Parent as EquipmentContainerWidget;
			if (container != null && container.GetSelectionOwner() != null) {
				Hud.Instance.InfoScreen.DesiredEquipmentToSelect = container.GetNextEquipmentToSelect(this);
				container.Remove(this);
			} else {
				this.Carrier.GetInventory().Remove(this.Carrier, this.Equipment);
				Hud.Instance.InfoScreen.WantRepopulate = true;
			}
			this.Equipment.Delete();
		}

		/// <summary>
		/// One unit of the item was used up (eaten, drunk, injected, bandaged): the stack shrinks by
		/// one, and the last one leaves the carrier.
		/// </summary>
		public void OnUseDepletableEquipment()
		{
			EquipmentContainer inventory = this.Carrier.GetInventory();
			if (this.Equipment.Amount > 1) {
				this.Equipment.IncrementAmount(-1);
				Character character = this.Carrier as Character;
				if (character != null && character.Inventory == inventory) {
					inventory.CacheEncumbered(character);
				}
				Hud.Instance.InfoScreen.DesiredEquipmentToSelect = this.Equipment;
			} else {
				EquipmentContainerWidget container = this.Parent as EquipmentContainerWidget;
				Hud.Instance.InfoScreen.DesiredEquipmentToSelect = (container != null) ? container.GetNextEquipmentToSelect(this) : null;
				inventory.Remove(this.Carrier, this.Equipment);
				this.Equipment.Delete();
			}
			Hud.Instance.InfoScreen.WantRepopulate = true;
		}

		/// <summary>
		/// The top of the item dialog: the icon at the right, the name with the amount, the weight
		/// and, when showValue is set, the price (each and for the stack) for tradingWith, or the
		/// list price outside a trade. y is moved below the rows added.
		/// </summary>
		internal static void PopulateEquipmentInfo(EquipmentInfoWidget widget, Equipment equipment, float border, float width, ref float y, BasicModelObject carrier, Character tradingWith, bool showValue)
		{
			float iconSize = 64 * GameImpl.Instance.OldCoordinateConverter;
			float top = y;
			WidgetImage icon = new WidgetImage(equipment.Icon ?? Widget.White, new Vector2(iconSize, iconSize));
			icon.OutlineCol = Color.White;
			icon.LocalOffset = new Vector2(width - border - iconSize, top);
			widget.AddChild(icon);

			float textWidth = width - border * 2 - iconSize - Widget.DefaultSpacing;

			StringBuilder name = new StringBuilder(50);
			equipment.BuildDisplayName(name, true);
			if (equipment.Amount > 1) {
				name.Append(' ');
				name.Append('(');
				name.Append('x');
				name.AppendWithoutGarbage(equipment.Amount);
				name.Append(')');
			}
			WidgetText nameText = new WidgetText(name, StyleType.Default);
			nameText.MaxWidth = textWidth;
			nameText.LocalOffset = new Vector2(border, y);
			widget.AddChild(nameText);
			y += nameText.Size.Y;

			// Weight of one, and of the stack when there are several.
			StringBuilder weight = new StringBuilder(50);
			weight.AppendWithoutGarbage(equipment.GetWeight(), 2);
			weight.Append(' ');
			weight.Append(GameImpl.Translate(HUD_lbs));
			if (equipment.Amount > 1) {
				weight.Append(' ');
				weight.Append('(');
				weight.AppendWithoutGarbage(equipment.GetWeight() * equipment.Amount, 2);
				weight.Append(')');
			}
			WidgetText weightText = new WidgetText(weight, StyleType.Default);
			weightText.MaxWidth = textWidth;
			weightText.LocalOffset = new Vector2(border, y);
			widget.AddChild(weightText);
			y += weightText.Size.Y;

			if (showValue) {
				Character seller = carrier as Character;
				float each = (seller != null) ? seller.GetInventoryItemPriceAdjustedForTrade(equipment, tradingWith) : equipment.GetPrice();
				StringBuilder value = new StringBuilder(50);
				value.AppendWithoutGarbage(each, 2);
				if (equipment.Amount > 1) {
					value.Append(' ');
					value.Append('(');
					value.AppendWithoutGarbage(each * equipment.Amount, 2);
					value.Append(')');
				}
				WidgetText valueText = new WidgetText(value, StyleType.Default);
				float goldSize = valueText.Size.Y;
				WidgetImage gold = new WidgetImage(Equipment.GoldIcon, new Vector2(goldSize, goldSize));
				gold.LocalOffset = new Vector2(border, y);
				valueText.LocalOffset = new Vector2(gold.Right() + Widget.SmallSpacing, y);
				widget.AddChild(gold);
				widget.AddChild(valueText);
				y += valueText.Size.Y;
			}

			y = Math.Max(y, top + iconSize);
			y += Widget.DefaultSpacing * 2;
		}
	}
}
