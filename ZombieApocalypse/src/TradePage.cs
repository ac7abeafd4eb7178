using System;
using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// The trade file's only page: the trader's goods on the left and the player character's on
	/// the right, each list priced for the other side, with each side's gold above its list. An
	/// item of the trader's is bought and one of the player's sold; gold pays for the goods.
	/// </summary>
	public class TradePage : InfoPage
	{
		readonly Character _from;
		readonly Character _taker;
		EquipmentContainerWidget _fromWidget;
		EquipmentContainerWidget _takerWidget;

		public TradePage(Character from, Character taker)
			: base(from, true)
		{
			this._from = from;
			this._taker = taker;
		}

		public override void Populate()
		{
			Widget[] oldChildren = this.ClearForPopulate();
			this._fromWidget = this.PopulateColumn(oldChildren, this._from, this._taker, this.PairedColumnX(false));
			this._takerWidget = this.PopulateColumn(oldChildren, this._taker, this._from, this.PairedColumnX(true));
		}

		/// <summary>
		/// One side: its name and load, the gold it can spend, and its goods priced for the other.
		/// </summary>
		EquipmentContainerWidget PopulateColumn(Widget[] oldChildren, Character trader, Character tradingWith, float x)
		{
			float y = this.AddInventoryTitle(oldChildren, trader, trader.GetDisplayNameString(), x);
			StringBuilder goldSb = new StringBuilder(16);
			goldSb.AppendWithoutGarbage(GetSpendableGold(trader));
			WidgetText goldText = new WidgetText(goldSb, StyleType.Default);
			float goldSize = goldText.Size.Y;
			WidgetImage goldIcon = new WidgetImage(Equipment.GoldIcon, new Vector2(goldSize, goldSize));
			goldIcon.OutlineCol = Color.White;
			goldIcon.LocalOffset = new Vector2(x, y);
			goldText.LocalOffset = new Vector2(goldIcon.Right() + Widget.SmallSpacing, y);
			this.AddChild(goldIcon);
			this.AddChild(goldText);
			y += goldSize + Widget.DefaultSpacing;
			return this.AddInventoryList(oldChildren, trader, tradingWith, x, y);
		}

		/// <summary>
		/// The gold a trader will pay with: what it carries less what it keeps back.
		/// </summary>
		static int GetSpendableGold(Character trader)
		{
			return Math.Max(0, trader.Inventory.GetGoldAmount() - trader.GetReservedGoldAmount());
		}

		/// <summary>
		/// A price in whole gold, rounded for the side that isn't the player's: a player who sells
		/// gets the price rounded down, a player who buys pays it rounded up.
		/// </summary>
		internal static int RoundPrice(float price, Character seller)
		{
			return (int)(seller.IsControllableByPlayer() ? Math.Floor(price) : Math.Ceiling(price));
		}

		public override CantTransferReason CanBuy(Widget w)
		{
			return this.CanBuy(w as EquipmentWidget);
		}

		public override CantTransferReason CanSell(Widget w)
		{
			return this.CanSell(w as EquipmentWidget);
		}

		/// <summary>
		/// Items on this page are bought and sold, not moved.
		/// </summary>
		public override CantTransferReason CanStartTransferEquipment(Widget w, Character to, out BasicModelObject receiver, out EquipmentContainerWidget toWidget, out ButtonPromptWidget prompt)
		{
			receiver = null;
			toWidget = null;
			prompt = null;
			return CantTransferReason.NotOnCorrectPage;
		}

		public override bool CanDeleteEquipment()
		{
			return false;
		}

		public CantTransferReason CanBuy(EquipmentWidget w)
		{
			int min, max;
			if (w == null || w.Carrier != this._from) {
				return CantTransferReason.NotOnCorrectPage;
			}
			return CanTrade(w.Equipment, this._from, this._taker, out min, out max);
		}

		public CantTransferReason CanSell(EquipmentWidget w)
		{
			int min, max;
			if (w == null || w.Carrier != this._taker) {
				return CantTransferReason.NotOnCorrectPage;
			}
			return CanTrade(w.Equipment, this._taker, this._from, out min, out max);
		}

		/// <summary>
		/// Whether seller can sell some of item to buyer, and how many: at least enough to be
		/// worth one gold piece, at most what the buyer can pay for and carry.
		/// </summary>
		static CantTransferReason CanTrade(Equipment item, Character seller, Character buyer, out int min, out int max)
		{
			min = 0;
			max = 0;
			CantTransferReason reason = seller.CanTransferEquipmentAway(item);
			if (reason != CantTransferReason.CanTransfer) {
				return reason;
			}

			float each = seller.GetInventoryItemPriceAdjustedForTrade(item, buyer);
			if (each <= 0f) {
				return CantTransferReason.QuantityTooSmallToTrade;
			}
			min = Math.Max(1, (int)Math.Ceiling(1f / each));
			while (RoundPrice(each * min, seller) < 1) {
				min++;
			}
			if (item.Amount < min) {
				return CantTransferReason.QuantityTooSmallToTrade;
			}

			int gold = GetSpendableGold(buyer);
			max = Math.Min(item.Amount, (int)(gold / each) + 1);
			while (max >= min && RoundPrice(each * max, seller) > gold) {
				max--;
			}
			if (max < min) {
				return CantTransferReason.CantAfford;
			}

			int storable = buyer.GetAmountOfEquipmentThatCanBeStored(item);
			if (storable < min) {
				return CantTransferReason.TooHeavy;
			}
			max = Math.Min(max, storable);
			return CantTransferReason.CanTransfer;
		}

		/// <summary>
		/// The player character buys the trader's item: at once when only one amount is
		/// possible (true), else through the amount dialog (false).
		/// </summary>
		public bool Buy(EquipmentWidget w)
		{
			return this.Trade(w, this._from, this._taker, this._fromWidget, this._takerWidget);
		}

		/// <summary>
		/// The player character sells its item to the trader, as Buy.
		/// </summary>
		public bool Sell(EquipmentWidget w)
		{
			return this.Trade(w, this._taker, this._from, this._takerWidget, this._fromWidget);
		}

		bool Trade(EquipmentWidget w, Character seller, Character buyer, EquipmentContainerWidget sellerWidget, EquipmentContainerWidget buyerWidget)
		{
			int min, max;
			if (w == null || w.Carrier != seller || CanTrade(w.Equipment, seller, buyer, out min, out max) != CantTransferReason.CanTransfer) {
				SoundManager.PlayMenuSound(SoundManager.DenySelectSound);
				return false;
			}
			if (min == max) {
				MakeTrade(sellerWidget, buyerWidget, w, max);
				return true;
			}
			SoundManager.PlayMenuSound(SoundManager.SelectSound);
			Hud.Instance.InfoScreen.PushDialog(new EquipmentTransferAmountWidget(w, buyer, buyerWidget, min, max, sellerWidget));
			return false;
		}

		/// <summary>
		/// amount of item goes from the seller's list to the buyer's, and its price in gold the
		/// other way, rounded as the amount dialog shows it.
		/// </summary>
		public static void MakeTrade(EquipmentContainerWidget from, EquipmentContainerWidget to, EquipmentWidget item, int amount)
		{
			Character seller = from.Carrier as Character;
			Character buyer = to.Carrier as Character;
			int price = RoundPrice(seller.GetInventoryItemPriceAdjustedForTrade(item.Equipment, buyer) * amount, seller);

			Equipment select = item.Equipment;
			if (amount >= item.Equipment.Amount) {
				select = from.GetNextEquipmentToSelect(item);
			}

			Equipment goods = seller.Inventory.Take(seller, item.Equipment, amount);
			buyer.Inventory.Add(buyer, goods, seller);
			Hud.Instance.NotificationManager.AddEquipmentNotification(seller, buyer, goods, amount);

			Gold wallet = buyer.Inventory.GetGold();
			if (price > 0 && wallet != null) {
				Equipment paid = buyer.Inventory.Take(buyer, wallet, price);
				seller.Inventory.Add(seller, paid, buyer);
				Hud.Instance.NotificationManager.AddEquipmentNotification(buyer, seller, paid, price);
			}

			SoundManager.PlayMenuSound(SoundManager.ThudSound);
			Hud.Instance.InfoScreen.DesiredEquipmentToSelect = select;
			Hud.Instance.InfoScreen.WantRepopulate = true;
		}

		/// <summary>
		/// With the pad, the main action buys or sells the selected item.
		/// </summary>
		protected override bool OnMainAction(EquipmentWidget w)
		{
			if (this.CanBuy(w) != CantTransferReason.NotOnCorrectPage) {
				this.Buy(w);
				return true;
			}
			if (this.CanSell(w) != CantTransferReason.NotOnCorrectPage) {
				this.Sell(w);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Dragging an item onto the other side's list buys or sells it.
		/// </summary>
		protected override void OnDropEquipment(EquipmentWidget w, Widget target)
		{
			if (target == this._takerWidget && w.Carrier == this._from) {
				this.Buy(w);
			} else if (target == this._fromWidget && w.Carrier == this._taker) {
				this.Sell(w);
			}
		}
	}
}
