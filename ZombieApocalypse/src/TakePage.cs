using System;
using System.Collections.Generic;

namespace ZombieApocalypse
{
	/// <summary>
	/// The take file's only page: what is searched (a crate, a corpse, a character swapping
	/// supplies) on the left and the taker's inventory on the right. Items are taken from the left
	/// and given (or put back) from the right; the take-all button empties the left as far as the
	/// taker can carry.
	/// </summary>
	public class TakePage : InfoPage
	{
		readonly BasicModelObject _from;
		readonly Character _taker;
		EquipmentContainerWidget _fromWidget;
		EquipmentContainerWidget _takerWidget;

		public TakePage(BasicModelObject from, Character taker)
			: base(from, true)
		{
			this._from = from;
			this._taker = taker;
		}

		public override void Populate()
		{
			Widget[] oldChildren = this.ClearForPopulate();
			this._fromWidget = this.AddInventoryColumn(oldChildren, this._from, this._from.GetDisplayNameString(), this.PairedColumnX(false));
			this._takerWidget = this.AddInventoryColumn(oldChildren, this._taker, this._taker.GetDisplayNameString(), this.PairedColumnX(true));
		}

		/// <summary>
		/// Items of the searched side are taken by the taker; the taker's own are given to a
		/// character, or stored in anything else.
		/// </summary>
		public override CantTransferReason CanStartTransferEquipment(Widget w, Character to, out BasicModelObject receiver, out EquipmentContainerWidget toWidget, out ButtonPromptWidget prompt)
		{
			receiver = null;
			toWidget = null;
			prompt = null;
			EquipmentWidget ew = w as EquipmentWidget;
			if (ew == null || ew.Disabled) {
				return CantTransferReason.NotOnCorrectPage;
			}
			ButtonPromptBar bar = Hud.Instance.ButtonPromptBar;
			if (ew.Carrier == this._from) {
				receiver = this._taker;
				toWidget = this._takerWidget;
				prompt = bar.BtnPromptTake;
			} else if (ew.Carrier == this._taker) {
				receiver = this._from;
				toWidget = this._fromWidget;
				prompt = (this._from is Character) ? bar.BtnPromptGive : bar.BtnPromptStore;
			} else {
				return CantTransferReason.NotOnCorrectPage;
			}
			return CanTransfer(ew, receiver);
		}

		/// <summary>
		/// The taker takes everything it can from the searched side: each item the holder will
		/// part with, as much of it as still fits. Once nothing is left there the file closes.
		/// </summary>
		public void TakeAll()
		{
			EquipmentContainer inventory = this._from.GetInventory();
			List<Equipment> items = new List<Equipment>(inventory.Count);
			for (int i = 0; i < inventory.Count; i++) {
				items.Add(inventory.GetItem(i));
			}

			bool tookAny = false;
			Character fromCharacter = this._from as Character;
			foreach (Equipment item in items) {
				if (this._from.CanTransferEquipmentAway(item) != CantTransferReason.CanTransfer) {
					continue;
				}
				int amount = Math.Min(item.Amount, this._taker.GetAmountOfEquipmentThatCanBeStored(item));
				if (amount <= 0) {
					continue;
				}
				Equipment taken = inventory.Take(this._from, item, amount);
				this._taker.Inventory.Add(this._taker, taken, fromCharacter);
				if (this._from.GetCommunity() != this._taker.GetCommunity()) {
					Hud.Instance.NotificationManager.AddEquipmentNotification(fromCharacter, this._taker, taken, amount);
				}
				tookAny = true;
			}

			if (!tookAny) {
				SoundManager.PlayMenuSound(SoundManager.DenySelectSound);
				return;
			}
			SoundManager.PlayMenuSound(SoundManager.ThudSound);
			Hud.Instance.InfoScreen.WantRepopulate = true;
			if (inventory.Count == 0) {
				Hud.Instance.InfoScreen.Pop();
			}
		}
	}
}
