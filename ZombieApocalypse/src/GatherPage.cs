namespace ZombieApocalypse
{
	/// <summary>
	/// The gather file's only page: what a place holds, from which the player picks the kind of
	/// item a gatherer is to fetch from it. Picking one makes the character a gatherer of that
	/// item at that place and closes the screen.
	/// </summary>
	public class GatherPage : InfoPage
	{
		readonly Prop _from;
		readonly Character _gatherer;
		EquipmentContainerWidget _inventoryWidget;

		public GatherPage(Prop from, Character gatherer)
			: base(from, true)
		{
			this._from = from;
			this._gatherer = gatherer;
		}

		public override void Populate()
		{
			Widget[] oldChildren = this.ClearForPopulate();
			float x = this.Size.X * 0.5f - EquipmentContainerWidget.Width * 0.5f;
			this._inventoryWidget = this.AddInventoryColumn(oldChildren, this._from, this._from.GetDisplayNameString(), x);
		}

		/// <summary>
		/// An item of the place can be chosen if the place lets it go and the gatherer can carry
		/// at least one of it.
		/// </summary>
		public override bool CanGather()
		{
			EquipmentWidget w = this.Selected as EquipmentWidget;
			return w != null && w.Carrier == this._from &&
				this._from.CanTransferEquipmentAway(w.Equipment) == CantTransferReason.CanTransfer &&
				w.Equipment.GetWeight() <= this._gatherer.GetMaxInventoryWeight();
		}

		void Gather(EquipmentWidget w)
		{
			SoundManager.PlayMenuSound(SoundManager.SelectSound);
			this._gatherer.SetRole(Role.Gatherer);
			this._gatherer.GathererGatherTarget = this._from.Tile;
			this._gatherer.GathererResourceType = w.Equipment.GetGameObjectType();
			Hud.Instance.InfoScreen.WantClose = true;
		}

		protected override bool OnMainAction(EquipmentWidget w)
		{
			if (!this.CanGather()) {
				return false;
			}
			this.Gather(w);
			return true;
		}

		/// <summary>
		/// Clicking an item with the mouse chooses it too; the item dialog offers no gathering.
		/// </summary>
		public override void Click()
		{
			EquipmentWidget w = this.Selected as EquipmentWidget;
			if (w != null && this.CanGather()) {
				this.Gather(w);
				return;
			}
			base.Click();
		}
	}
}
