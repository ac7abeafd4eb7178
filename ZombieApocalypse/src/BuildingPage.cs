using System;
using System.Collections.Generic;
using CoreLib;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// A building's (or other store's) page: its inventory on the left and, for a building, its
	/// inhabitants on the right. The player's inhabitants take items out of the store; an
	/// inhabitant's own page (opened from the list) stores items back.
	/// </summary>
	public class BuildingPage : InfoPage
	{
		public static Type Type = Type.GetType("ZombieApocalypse.BuildingPage");
		static int HUD_Inventory = StringUtil.JenkinsHash("HUD_Inventory");
		static int HUD_Members = StringUtil.JenkinsHash("HUD_Members");

		public BasicModelObject CurrentProp;
		/// <summary>
		/// The inhabitant last chosen to hand an item to, chosen first next time.
		/// </summary>
		public Character DefaultTransferToCharacter;
		public EquipmentContainerWidget InventoryWidget;

		public BuildingPage(Prop prop)
			: base(prop, false)
		{
			this.CurrentProp = prop;
		}

		public override void Populate()
		{
			Widget[] oldChildren = this.ClearForPopulate();
			this.InventoryWidget = this.AddInventoryColumn(oldChildren, this.CurrentProp, GameImpl.Translate(HUD_Inventory), Widget.DefaultBorderWidth * 2f);

			// The inhabitants, one under another, right of the inventory.
			Building building = this.CurrentProp as Building;
			if (building == null || building.GetInhabitantCount() == 0) {
				return;
			}
			float x = this.InventoryWidget.Right() + Widget.DefaultBorderWidth;
			float y = Widget.DefaultBorderWidth * 2f;
			WidgetText membersTitle = WidgetText.CreateOrRefresh(oldChildren, GameImpl.Translate(HUD_Members), StyleType.Default);
			membersTitle.LocalOffset = new Vector2(x, y);
			this.AddChild(membersTitle);
			y += membersTitle.Size.Y + Widget.DefaultSpacing;
			for (int i = 0; i < building.Inhabitants.Length; i++) {
				Character inhabitant = building.Inhabitants[i];
				if (inhabitant == null) {
					continue;
				}
				CharacterWidget w = CharacterWidget.CreateOrRefresh(oldChildren, inhabitant, building, i, true);
				w.LocalOffset = new Vector2(x, y);
				this.AddChild(w);
				y += w.Size.Y + Widget.DefaultSpacing;
			}
		}

		/// <summary>
		/// The player's living inhabitants, who may take from the store.
		/// </summary>
		List<Character> GetReceivers()
		{
			List<Character> receivers = new List<Character>();
			Building building = this.CurrentProp as Building;
			if (building != null) {
				foreach (Character inhabitant in building.Inhabitants) {
					if (inhabitant != null && inhabitant.AliveAndNotZombie && (inhabitant.IsControllableByPlayer() || Session.Instance.Editor)) {
						receivers.Add(inhabitant);
					}
				}
			}
			return receivers;
		}

		/// <summary>
		/// A stored item is taken by the inhabitant given (or dropped on), or by the only one;
		/// with several the player chooses (receiver stays null).
		/// </summary>
		public override CantTransferReason CanStartTransferEquipment(Widget w, Character to, out BasicModelObject receiver, out EquipmentContainerWidget toWidget, out ButtonPromptWidget prompt)
		{
			EquipmentWidget ew = w as EquipmentWidget;
			if (ew == null || ew.Carrier != this.CurrentProp) {
				return base.CanStartTransferEquipment(w, to, out receiver, out toWidget, out prompt);
			}
			receiver = null;
			toWidget = null;
			prompt = null;
			List<Character> receivers = this.GetReceivers();
			if (ew.Disabled || receivers.Count == 0 || !MayManage(this.CurrentProp) || (to != null && !receivers.Contains(to))) {
				return CantTransferReason.NotOnCorrectPage;
			}
			prompt = Hud.Instance.ButtonPromptBar.BtnPromptTake;
			if (to != null || receivers.Count == 1) {
				receiver = to ?? receivers[0];
				return CanTransfer(ew, receiver);
			}

			CantTransferReason reason = this.CurrentProp.CanTransferEquipmentAway(ew.Equipment);
			if (reason != CantTransferReason.CanTransfer) {
				return reason;
			}
			foreach (Character c in receivers) {
				if (c.GetAmountOfEquipmentThatCanBeStored(ew.Equipment) >= 1) {
					return CantTransferReason.CanTransfer;
				}
			}
			return CantTransferReason.TooHeavy;
		}
	}
}
