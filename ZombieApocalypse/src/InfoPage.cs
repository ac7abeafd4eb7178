using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// One page of an info file (a tab, or the single page of a take, trade or gather file). It
	/// fills the file below the tab bar and owns the selection on it. The base class carries what
	/// every page offers on its selected widget: view a listed character, use, move, delete or
	/// inspect a listed item; the pages say which of these apply to them, and what the prompt bar
	/// and the item dialog show follows from the same answers.
	/// </summary>
	public class InfoPage : WidgetSelectionOwner
	{
		/// <summary>
		/// Set by the pages of the take, trade and gather files, which have no tab bar and so no
		/// page background joined to the tabs.
		/// </summary>
		protected bool SinglePage;
		/// <summary>
		/// On a page that lists a holder's inventory (a store, or what is taken, traded or gathered
		/// from): the holder. Such a page is named after it, offers the inventory sort and lays
		/// itself out when shown. Null on the other pages, which say these things themselves.
		/// </summary>
		readonly BasicModelObject _holder;

		public InfoPage()
		{
		}

		protected InfoPage(BasicModelObject holder, bool singlePage)
		{
			this._holder = holder;
			this.SinglePage = singlePage;
		}

		public virtual void BuildDisplayName(StringBuilder sb)
		{
			if (this._holder != null) {
				this._holder.BuildDisplayName(sb, true);
			}
		}

		/// <summary>
		/// The page fills its file's width and the height below the tab bar (or below the close
		/// button, in a file without tabs), leaving room for the prompt bar at the bottom.
		/// </summary>
		public void CalcSize()
		{
			InfoFile file = this.Parent as InfoFile;
			Vector2 fileSize = (file != null) ? file.Size : new Vector2(Session.MainViewport.Width, Session.MainViewport.Height);
			float top = 0f;
			if (file != null) {
				top = file.CloseButton.Bottom() + Widget.DefaultSpacing;
				if (file.TabBar != null) {
					top = Math.Max(file.TabBar.Bottom(), file.CloseButton.Bottom());
				}
			}
			float bottom = GameImpl.Instance.LineHeight + ButtonPromptBar.BtnPromptBarOffset;
			this.LocalOffset = new Vector2(0f, top);
			this.Size = new Vector2(fileSize.X, fileSize.Y - top - bottom);
		}

		#region Layout shared by the inventory pages

		/// <summary>
		/// Empties the page for Populate and sizes it; the old widgets are returned so that
		/// CreateOrRefresh can reuse the ones that match.
		/// </summary>
		protected Widget[] ClearForPopulate()
		{
			Widget[] oldChildren = new Widget[this.Children.Count];
			this.Children.CopyTo(oldChildren);
			this.DeleteAllChildren();
			this.CalcSize();
			return oldChildren;
		}

		/// <summary>
		/// The x of the left or right one of two columns set side by side about the page's middle.
		/// </summary>
		protected float PairedColumnX(bool right)
		{
			return right ? this.Size.X * 0.5f + Widget.DefaultBorderWidth : this.Size.X * 0.5f - EquipmentContainerWidget.Width - Widget.DefaultBorderWidth;
		}

		/// <summary>
		/// A column at x with holder's inventory: the title (name and load), then the list.
		/// </summary>
		protected EquipmentContainerWidget AddInventoryColumn(Widget[] oldChildren, BasicModelObject holder, string name, float x)
		{
			return this.AddInventoryList(oldChildren, holder, null, x, this.AddInventoryTitle(oldChildren, holder, name, x));
		}

		/// <summary>
		/// A column's title at the top of the page: name and the holder's load. Returns the y
		/// below it.
		/// </summary>
		protected float AddInventoryTitle(Widget[] oldChildren, BasicModelObject holder, string name, float x)
		{
			float y = Widget.DefaultBorderWidth * 2f;
			InventoryTitleWidget title = InventoryTitleWidget.CreateOrRefresh(oldChildren, name,
				holder.GetInventory().GetWeight(), holder.GetMaxInventoryWeight());
			title.LocalOffset = new Vector2(x, y);
			this.AddChild(title);
			y += title.Size.Y + Widget.DefaultSpacing;
			return y;
		}

		/// <summary>
		/// A column's list at (x, y), down to the page's bottom border; on a trade page it is
		/// priced for tradingWith.
		/// </summary>
		protected EquipmentContainerWidget AddInventoryList(Widget[] oldChildren, BasicModelObject holder, Character tradingWith, float x, float y)
		{
			EquipmentContainerWidget list = EquipmentContainerWidget.CreateOrRefresh(oldChildren, holder.GetInventory(), holder,
				this.Size.Y - y - Widget.DefaultBorderWidth * 2f, tradingWith);
			list.LocalOffset = new Vector2(x, y);
			this.AddChild(list);
			return list;
		}

		#endregion

		public virtual void Activate()
		{
			this.CalcSize();
			if (this._holder != null) {
				this.Populate();
			}
		}

		/// <summary>
		/// A scroll in progress when the page is left is dropped, and a dragged widget is no
		/// longer drawn as dragged; the release (which may click it, leaving the page) clears it.
		/// </summary>
		public virtual void Deactivate()
		{
			if (this.Dragging != null) {
				this.Dragging.IsBeingDragged = false;
			}
			this.Scrolling = null;
			this.ScrollingUsingScrollBar = false;
			this.DraggingScrollBar = false;
		}

		public bool WantDefaultBackground()
		{
			return !this.SinglePage;
		}

		public virtual bool CanViewHere()
		{
			return false;
		}

		public virtual bool HasInventory()
		{
			return this._holder != null;
		}

		/// <summary>
		/// Whether the selection is a button of the page's own (the prompt bar then shows Select).
		/// </summary>
		public virtual bool CanSelect()
		{
			return false;
		}

		#region What the selection allows

		/// <summary>
		/// The info of the player's own people can be opened; others' only in the editor or with
		/// the cheat that allows it.
		/// </summary>
		public bool CanViewCharacter()
		{
			CharacterWidget w = this.Selected as CharacterWidget;
			return w != null && CanViewInfoOn(w.Character);
		}

		static bool CanViewInfoOn(Character character)
		{
			return character.Community == Session.Instance.CommunityManager.PlayerCommunity || InfoScreen.AllowViewInfoOnAnyone || Session.Instance.Editor;
		}

		public virtual bool CanMakeCurrentQuest()
		{
			return false;
		}

		/// <summary>
		/// An item can be used (eaten, drunk, equipped, applied) by a living member of the
		/// player's community who carries it.
		/// </summary>
		public bool CanUse()
		{
			EquipmentWidget w = this.Selected as EquipmentWidget;
			if (w == null || w.Disabled) {
				return false;
			}
			Character carrier = w.Carrier as Character;
			return carrier != null && carrier.IsControllableByPlayer() && w.Equipment.CanBeUsedFromInfoScreen(carrier);
		}

		public virtual bool CanGather()
		{
			return false;
		}

		/// <summary>
		/// The player may destroy what the player's community holds.
		/// </summary>
		public virtual bool CanDeleteEquipment()
		{
			EquipmentWidget w = this.Selected as EquipmentWidget;
			return w != null && !w.Disabled && w.Carrier != null && w.Equipment.CanBeDestroyed() && MayManage(w.Carrier);
		}

		/// <summary>
		/// Any listed item has a dialog; crafting is offered in it for the player's vodka, rags and
		/// matches.
		/// </summary>
		public bool CanShowEquipmentInfo(out bool craftingAvailable)
		{
			craftingAvailable = false;
			EquipmentWidget w = this.Selected as EquipmentWidget;
			if (w == null || w.Carrier == null) {
				return false;
			}
			craftingAvailable = w.Carrier.GetCommunity() == Session.Instance.CommunityManager.PlayerCommunity &&
				(w.Equipment is Vodka || w.Equipment is Rag || w.Equipment is Matches);
			return true;
		}

		public virtual CantTransferReason CanBuy(Widget w)
		{
			return CantTransferReason.NotOnCorrectPage;
		}

		public virtual CantTransferReason CanSell(Widget w)
		{
			return CantTransferReason.NotOnCorrectPage;
		}

		/// <summary>
		/// Where the item in w would go, with the prompt that names the move. On the base page (a
		/// character's page) the character stores it in the building it is in, or gives it to
		/// to. receiver is left null when the player must still choose among several.
		/// NotOnCorrectPage means no move applies here.
		/// </summary>
		public virtual CantTransferReason CanStartTransferEquipment(Widget w, Character to, out BasicModelObject receiver, out EquipmentContainerWidget toWidget, out ButtonPromptWidget prompt)
		{
			receiver = null;
			toWidget = null;
			prompt = null;
			EquipmentWidget ew = w as EquipmentWidget;
			if (ew == null || ew.Carrier == null || ew.Disabled || !MayManage(ew.Carrier)) {
				return CantTransferReason.NotOnCorrectPage;
			}

			Character carrier = ew.Carrier as Character;
			ButtonPromptBar bar = Hud.Instance.ButtonPromptBar;
			if (to != null) {
				if (to == carrier) {
					return CantTransferReason.NotOnCorrectPage;
				}
				receiver = to;
				prompt = bar.BtnPromptGive;
			} else if (carrier != null && carrier.InsideBuilding != null) {
				receiver = carrier.InsideBuilding;
				prompt = bar.BtnPromptStore;
			} else {
				return CantTransferReason.NotOnCorrectPage;
			}
			return CanTransfer(ew, receiver);
		}

		/// <summary>
		/// The rules of every move: the holder must be willing to part with the item, an ambient
		/// character takes nothing, and the receiver must have room for at least one.
		/// </summary>
		protected static CantTransferReason CanTransfer(EquipmentWidget w, BasicModelObject receiver)
		{
			CantTransferReason reason = w.Carrier.CanTransferEquipmentAway(w.Equipment);
			if (reason != CantTransferReason.CanTransfer) {
				return reason;
			}
			Character receivingCharacter = receiver as Character;
			if (receivingCharacter != null && receivingCharacter.Community != null && receivingCharacter.Community.IsAmbientCommunity()) {
				return CantTransferReason.CantTransferToAmbientCharacter;
			}
			if (receiver.GetAmountOfEquipmentThatCanBeStored(w.Equipment) < 1) {
				return CantTransferReason.TooHeavy;
			}
			return CantTransferReason.CanTransfer;
		}

		/// <summary>
		/// What the player's community holds (or anything, in the editor) can be moved and
		/// destroyed from the info screen.
		/// </summary>
		protected static bool MayManage(BasicModelObject holder)
		{
			return holder.GetCommunity() == Session.Instance.CommunityManager.PlayerCommunity || Session.Instance.Editor;
		}

		#endregion

		#region Actions

		/// <summary>
		/// Moves the item where CanStartTransferEquipment says. True when it has moved; false
		/// when it can't, or when a further dialog (how many, or to whom) was opened to finish it.
		/// </summary>
		public bool OnTransferEquipment(EquipmentWidget w, Character to)
		{
			BasicModelObject receiver;
			EquipmentContainerWidget toWidget;
			ButtonPromptWidget prompt;
			CantTransferReason reason = this.CanStartTransferEquipment(w, to, out receiver, out toWidget, out prompt);
			if (reason != CantTransferReason.CanTransfer) {
				SoundManager.PlayMenuSound(SoundManager.DenySelectSound);
				return false;
			}
			if (receiver == null) {
				// Several inhabitants could take it: the player picks one.
				SoundManager.PlayMenuSound(SoundManager.SelectSound);
				Hud.Instance.InfoScreen.PushDialog(new EquipmentTransferToCharacterWidget(w));
				return false;
			}
			return w.TransferTo(receiver, toWidget);
		}

		/// <summary>
		/// The carrier uses the selected item.
		/// </summary>
		public bool OnUseEquipment()
		{
			EquipmentWidget w = this.Selected as EquipmentWidget;
			if (w == null) {
				return false;
			}
			bool used = w.Equipment.OnUsedFromInfoScreen(w.Carrier as Character, w);
			if (used) {
				Hud.Instance.InfoScreen.WantRepopulate = true;
			}
			return used;
		}

		/// <summary>
		/// The pad's main action on an item: the move the prompt bar offers for it. False when
		/// the page offers none.
		/// </summary>
		protected virtual bool OnMainAction(EquipmentWidget w)
		{
			BasicModelObject receiver;
			EquipmentContainerWidget toWidget;
			ButtonPromptWidget prompt;
			if (this.CanStartTransferEquipment(w, null, out receiver, out toWidget, out prompt) == CantTransferReason.NotOnCorrectPage || prompt == null) {
				return false;
			}
			this.OnTransferEquipment(w, null);
			return true;
		}

		/// <summary>
		/// An item was dragged onto target (a list, or a listed character): it moves there if
		/// that is where this page would send it.
		/// </summary>
		protected virtual void OnDropEquipment(EquipmentWidget w, Widget target)
		{
			CharacterWidget characterTarget = target as CharacterWidget;
			if (characterTarget != null) {
				this.OnTransferEquipment(w, characterTarget.Character);
				return;
			}
			EquipmentContainerWidget listTarget = target as EquipmentContainerWidget;
			if (listTarget == null || listTarget.Carrier == w.Carrier) {
				return;
			}
			Character to = listTarget.Carrier as Character;
			BasicModelObject receiver;
			EquipmentContainerWidget toWidget;
			ButtonPromptWidget prompt;
			this.CanStartTransferEquipment(w, to, out receiver, out toWidget, out prompt);
			if (receiver == listTarget.Carrier) {
				this.OnTransferEquipment(w, to);
			} else {
				SoundManager.PlayMenuSound(SoundManager.DenySelectSound);
			}
		}

		/// <summary>
		/// An item opens its dialog (with the pad, the main action makes the move the prompt bar
		/// shows instead); a listed character opens that character's info.
		/// </summary>
		public override void Click()
		{
			EquipmentWidget equipmentWidget = this.Selected as EquipmentWidget;
			if (equipmentWidget != null) {
				if (!this.UsingMouse && this.OnMainAction(equipmentWidget)) {
					return;
				}
				bool craftingAvailable;
				if (this.CanShowEquipmentInfo(out craftingAvailable)) {
					SoundManager.PlayMenuSound(SoundManager.SelectSound);
					Hud.Instance.InfoScreen.PushDialog(new EquipmentInfoWidget(equipmentWidget));
				}
				return;
			}

			CharacterWidget characterWidget = this.Selected as CharacterWidget;
			if (characterWidget != null && this.CanViewCharacter()) {
				SoundManager.PlayMenuSound(SoundManager.SelectSound);
				Hud.Instance.InfoScreen.Push(InfoFile.Create(characterWidget.Character));
			}
		}

		/// <summary>
		/// Backs out of the file; the screen closes with the last one.
		/// </summary>
		public override void Back()
		{
			SoundManager.PlayMenuSound(SoundManager.CancelSound);
			Hud.Instance.InfoScreen.Pop();
		}

		public override void Drop()
		{
			EquipmentWidget w = this.Dragging as EquipmentWidget;
			Widget target = this.Selected;
			if (w != null && target != null && target != w) {
				this.OnDropEquipment(w, target);
			}
			// The selection returns to the dragged item rather than the list it was dropped on.
			if (w != null && w.Parent != null) {
				this.Selected = w;
			}
		}

		/// <summary>
		/// The pad's use (alternate action) and info buttons act on the selected item. On a page
		/// with an inventory the pad's D-pad changes the sort (left and right the key, up and
		/// down the order), as the prompt bar shows; the stick still moves the selection.
		/// </summary>
		public override bool HandleInput(Input input)
		{
			if (this.HasInventory() && input.IsUsingPad) {
				if (this.SortInput(input, InputFunction.Menu_IncrementSortBy)) {
					Session.Instance.IncrementSortBy(1);
					return true;
				}
				if (this.SortInput(input, InputFunction.Menu_DecrementSortBy)) {
					Session.Instance.IncrementSortBy(-1);
					return true;
				}
				if (this.SortInput(input, InputFunction.Menu_SortAscending)) {
					Session.Instance.SetSortOrder(SortOrder.Ascending);
					return true;
				}
				if (this.SortInput(input, InputFunction.Menu_SortDescending)) {
					Session.Instance.SetSortOrder(SortOrder.Descending);
					return true;
				}
			}
			if (base.HandleInput(input)) {
				return true;
			}
			if (input.IsJustPressed(InputFunction.Menu_AlternateAction) && this.CanUse()) {
				EquipmentWidget w = (EquipmentWidget)this.Selected;
				if (!w.Equipment.IsInfoScreenButtonPromptDisabled(w.Carrier as Character)) {
					SoundManager.PlayMenuSound(SoundManager.SelectSound);
					this.OnUseEquipment();
				} else {
					SoundManager.PlayMenuSound(SoundManager.DenySelectSound);
				}
				return true;
			}
			bool craftingAvailable;
			if (input.IsJustPressed(InputFunction.Menu_Info) && this.CanShowEquipmentInfo(out craftingAvailable)) {
				SoundManager.PlayMenuSound(SoundManager.SelectSound);
				Hud.Instance.InfoScreen.PushDialog(new EquipmentInfoWidget((EquipmentWidget)this.Selected));
				return true;
			}
			return false;
		}

		/// <summary>
		/// A just-pressed sort button is kept from the selection's movement until released.
		/// </summary>
		bool SortInput(Input input, InputFunction inputFunction)
		{
			if (!input.IsJustPressed(inputFunction, false)) {
				return false;
			}
			input.Capture(inputFunction, Input.Captured.UntilReleased);
			SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
			return true;
		}

		#endregion

		/// <summary>
		/// A page under a tab bar gets a frame whose top edge is left to the tab bar, so the
		/// selected tab joins it.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
		{
			if (this.WantDefaultBackground()) {
				this.DrawBackground(spriteBatch, offset, tint, false, true);
			}
			base.Draw(spriteBatch, offset, tint);
		}
	}
}
