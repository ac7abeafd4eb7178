/*
 * Builds a centered popup for one equipment item on the info screen. It shows the item's details
 * and description text, crafting buttons when the carrier belongs to the player's community, and a
 * bottom row of action buttons. The constructor picks which buttons exist from the current info
 * page (use, trade or transfer, delete) and from the item's type. It measures them, then lays
 * everything out top to bottom, accumulating y into its own Size. Each button callback re-reads
 * the current page from Hud.Instance.InfoScreen and pops this dialog only when the action
 * succeeds; crafting and delete may push a further dialog instead.
 */
using Microsoft.Xna.Framework;
using System;
using System.Text;
using CoreLib;
using ZombieApocalypse;

namespace ZombieApocalypse
{
	class EquipmentInfoWidget : WidgetSelectionOwner
	{
		/// <summary>
		/// Upper width for the sell, buy and transfer buttons, scaled by OldCoordinateConverter
		/// where it is used.
		/// </summary>
		static float TransferBtnMaxWidth = 300;
		static int HUD_Back = StringUtil.JenkinsHash("HUD_Back");
		static int HUD_Delete = StringUtil.JenkinsHash("HUD_Delete");
		static int HUD_MakeMolotovCocktail = StringUtil.JenkinsHash("HUD_MakeMolotovCocktail");
		static int HUD_MakeBandages = StringUtil.JenkinsHash("HUD_MakeBandages");
		/// <summary>
		/// Minimum popup width: with large fonts and a converter of 1 it is 900, otherwise 600; a
		/// wider button row can still widen the popup.
		/// </summary>
		static float Width { get { return (GameImpl.Instance.LargeFonts ? 900 : 600) * GameImpl.Instance.OldCoordinateConverter; } }
		static float BorderWidth { get { return 24 * GameImpl.Instance.OldCoordinateConverter; } }

		/// <summary>
		/// Source of the Equipment and Carrier the layout is built from; the callbacks act on the
		/// same widget.
		/// </summary>
		EquipmentWidget EquipmentWidget;

		public EquipmentInfoWidget(EquipmentWidget equipmentWidget)
		{
			EquipmentWidget = equipmentWidget;
			Style = StyleType.Button;

			// w ends up as the total width of the button row and h as the height of its tallest
			// button.
			float w = 0;
			float h = 0;
			Equipment equipment = EquipmentWidget.Equipment;
			BasicModelObject carrier = EquipmentWidget.Carrier;
			InfoPage page = Hud.Instance.InfoScreen.GetCurrentInfoFile().GetCurrentPage();

			// Use
			ButtonWidget equipBtn = null;
			ButtonWidget unloadBtn = null;
			ButtonWidget useBtn = null;
			ButtonWidget tradeBtn = null;
			ButtonWidget deleteBtn = null;
			// Equip appears only for EarOfCorn, and Unload only for a Gun that still holds ammo;
			// the two are never shown together.
			if (page.CanUse())
			{
				if (equipment is EarOfCorn)
					equipBtn = new ButtonWidget(GameImpl.Translate("HUD_Equip"), InputFunction.Menu_CraftOption1, OnEquipCorn);
				else if ((equipment is Gun) && ((equipment as Gun).CurrentAmmo > 0))
					unloadBtn = new ButtonWidget(GameImpl.Translate("HUD_Unload"), InputFunction.Menu_CraftOption1, OnUnloadGun);
				
				useBtn = new ButtonWidget(equipment.GetInfoScreenButtonPrompt(carrier as Character).GetCaption(),
					InputFunction.Menu_AlternateAction, OnUse);
				useBtn.Disabled = equipment.IsInfoScreenButtonPromptDisabled(carrier as Character);
			}

			// Trade
			TradePage tradePage = page as TradePage;
			if (tradePage != null)
			{
				CantTransferReason sell = tradePage.CanSell(EquipmentWidget);
				CantTransferReason buy = tradePage.CanBuy(EquipmentWidget);
				// Sell wins when both are possible; Buy is offered only when selling reports
				// NotOnCorrectPage. A button whose reason is anything other than CanTransfer is
				// still shown, but disabled.
				if (sell != CantTransferReason.NotOnCorrectPage)
				{
					tradeBtn = new ButtonWidget(GameImpl.Translate("HUD_Sell"), 
						InputFunction.Menu_MainAction, OnSell, TransferBtnMaxWidth * GameImpl.Instance.OldCoordinateConverter);
					tradeBtn.Disabled = (sell != CantTransferReason.CanTransfer);
				}
				else if (buy != CantTransferReason.NotOnCorrectPage)
				{
					tradeBtn = new ButtonWidget(GameImpl.Translate("HUD_Buy"),
						InputFunction.Menu_MainAction, OnBuy, TransferBtnMaxWidth * GameImpl.Instance.OldCoordinateConverter);
					tradeBtn.Disabled = (buy != CantTransferReason.CanTransfer);
				}
			}
			else
			{
				// Transfer
				BasicModelObject dstContainer;
				EquipmentContainerWidget dstWidget;
				ButtonPromptWidget prompt;
				CantTransferReason transfer = page.CanStartTransferEquipment(page.Selected, null, out dstContainer, out dstWidget, out prompt);
				if (transfer != CantTransferReason.NotOnCorrectPage && prompt != null)
				{
					String desc = prompt.GetCaption();
					// The store prompt gets the destination container's name put into the %1
					// placeholder of the translated text.
					if (prompt == Hud.Instance.ButtonPromptBar.BtnPromptStore && dstContainer != null)
						desc = GameImpl.Translate("HUD_Store").Replace("%1", dstContainer.GetDisplayNameString());

					tradeBtn = new ButtonWidget(desc, InputFunction.Menu_MainAction, OnTransfer, TransferBtnMaxWidth * GameImpl.Instance.OldCoordinateConverter);
					tradeBtn.Disabled = (transfer != CantTransferReason.CanTransfer);
				}
			}

			// Delete
			if (page.CanDeleteEquipment())
			{
				deleteBtn = new ButtonWidget(GameImpl.Translate(HUD_Delete),
					InputFunction.Menu_Info, OnDestroy);
			}

			// Back
			ButtonWidget backBtn = new ButtonWidget(GameImpl.Translate(HUD_Back),
				InputFunction.Menu_Back, Back);

			if (equipBtn != null)
				h = Math.Max(h, equipBtn.Size.Y);
			if (unloadBtn != null)
				h = Math.Max(h, unloadBtn.Size.Y);
			if (useBtn != null)
				h = Math.Max(h, useBtn.Size.Y);
			if (tradeBtn != null)
				h = Math.Max(h, tradeBtn.Size.Y);
			if (deleteBtn != null)
				h = Math.Max(h, deleteBtn.Size.Y);
			h = Math.Max(h, backBtn.Size.Y);

			// The width sum adds a 2×DefaultSpacing gap after every button except Back. For
			// example, with a 100-wide Use button, an 80-wide Back button and DefaultSpacing 5, w
			// is 100 + 10 + 80 = 190.
			if (equipBtn != null)
				w += equipBtn.Size.X + DefaultSpacing * 2;
			if (unloadBtn != null)
				w += unloadBtn.Size.X + DefaultSpacing * 2;
			if (useBtn != null)
				w += useBtn.Size.X + DefaultSpacing * 2;
			if (tradeBtn != null)
				w += tradeBtn.Size.X + DefaultSpacing * 2;
			if (deleteBtn != null)
				w += deleteBtn.Size.X + DefaultSpacing * 2;
			w += backBtn.Size.X;

			// The popup is at least Width wide and grows to fit the button row plus a border on
			// each side.
			float useW = Math.Max(Width, w + BorderWidth * 2);
			float y = BorderWidth;

			// PopulateEquipmentInfo advances y past what it adds, so the description starts below
			// the item details.
			EquipmentWidget.PopulateEquipmentInfo(this, equipment, BorderWidth, useW, ref y, carrier,
				EquipmentWidget.TradingWith, true);

			StringBuilder descText = new StringBuilder(500);
			equipment.BuildDescriptionString(descText);

			WidgetText description = new WidgetText(descText, StyleType.Default);
			// The description wraps inside the inner width between the two borders.
			description.MaxWidth = useW - BorderWidth * 2;
			description.LocalOffset = new Vector2(BorderWidth, y);
			AddChild(description);
			y += description.Size.Y;
			y += DefaultSpacing * 2;

			// Crafting
			if (carrier.GetCommunity() == Session.Instance.CommunityManager.PlayerCommunity)
			{
				// Matches can only make a molotov, so that button is centered. Vodka or Rag also
				// offers bandages, and the two buttons are centered at one and three quarters of
				// the inner width. With useW 600 and BorderWidth 24, the inner width is 552,
				// giving centers at 162 and 438.
				if (equipment is Vodka || equipment is Rag || equipment is Matches)
				{
					CraftingButtonWidget molotov = new CraftingButtonWidget(GameImpl.Translate(HUD_MakeMolotovCocktail),
						InputFunction.Menu_CraftOption1, OnMakeMolotov, equipment, carrier, GameObjectType.MolotovCocktail);
					AddChild(molotov);
					if (equipment is Matches)
						molotov.LocalOffset = new Vector2(useW * 0.5f - molotov.Size.X * 0.5f, y);
					else
					{
						CraftingButtonWidget bandage = new CraftingButtonWidget(GameImpl.Translate(HUD_MakeBandages),
							InputFunction.Menu_CraftOption2, OnMakeBandages, equipment, carrier, GameObjectType.Bandages);
						AddChild(bandage);
						molotov.LocalOffset = new Vector2(BorderWidth + (useW - BorderWidth * 2) * (1.0f / 4.0f) - molotov.Size.X * 0.5f, y);
						bandage.LocalOffset = new Vector2(BorderWidth + (useW - BorderWidth * 2) * (3.0f / 4.0f) - bandage.Size.X * 0.5f, y);
					}
					y += molotov.Size.Y;
					y += DefaultSpacing * 2;
				}
			}

			// The row is centered by starting x at half the spare width. This placement order must
			// match the order used when summing w, or the row ends up off center.
			float x = useW * 0.5f - w * 0.5f;
			if (equipBtn != null)
			{
				equipBtn.LocalOffset = new Vector2(x, y);
				x += equipBtn.Size.X + DefaultSpacing * 2;
			}
			if (unloadBtn != null)
			{
				unloadBtn.LocalOffset = new Vector2(x, y);
				x += unloadBtn.Size.X + DefaultSpacing * 2;
			}
			if (useBtn != null)
			{
				useBtn.LocalOffset = new Vector2(x, y);
				x += useBtn.Size.X + DefaultSpacing * 2;
			}
			if (tradeBtn != null)
			{
				tradeBtn.LocalOffset = new Vector2(x, y);
				x += tradeBtn.Size.X + DefaultSpacing * 2;
			}
			if (deleteBtn != null)
			{
				deleteBtn.LocalOffset = new Vector2(x, y);
				x += deleteBtn.Size.X + DefaultSpacing * 2;
			}
			backBtn.LocalOffset = new Vector2(x, y);
			x += backBtn.Size.X;

			if (equipBtn != null)
				AddChild(equipBtn);
			if (unloadBtn != null)
				AddChild(unloadBtn);
			if (useBtn != null)
				AddChild(useBtn);
			if (tradeBtn != null)
				AddChild(tradeBtn);
			if (deleteBtn != null)
				AddChild(deleteBtn);
			AddChild(backBtn);

			// After the row is placed, adding the tallest button height and the bottom border
			// gives the final popup height.
			y += h;
			y += BorderWidth;

			Size = new Vector2(useW, y);
			// Centers the popup in the main viewport using the size just computed.
			LocalOffset = new Vector2(Session.MainViewport.Width * 0.5f - Size.X * 0.5f, Session.MainViewport.Height * 0.5f - Size.Y * 0.5f);
		}

		/// <summary>
		/// Pops the dialog only when the page accepts the transfer; otherwise the popup stays open.
		/// </summary>
		void OnTransfer()
		{
			InfoPage p = Hud.Instance.InfoScreen.GetCurrentInfoFile().GetCurrentPage();
			if (p.OnTransferEquipment(EquipmentWidget, null))
				Hud.Instance.InfoScreen.PopDialog();
		}

		void OnSell()
		{
			// If the current page is no longer a TradePage, the cast yields null and nothing
			// happens.
			TradePage p = Hud.Instance.InfoScreen.GetCurrentInfoFile().GetCurrentPage() as TradePage;
			if (p != null && p.Sell(EquipmentWidget))
				Hud.Instance.InfoScreen.PopDialog();
		}

		void OnBuy()
		{
			TradePage p = Hud.Instance.InfoScreen.GetCurrentInfoFile().GetCurrentPage() as TradePage;
			if (p != null && p.Buy(EquipmentWidget))
				Hud.Instance.InfoScreen.PopDialog();
		}

		void OnEquipCorn()
		{
			Equipment equipment = EquipmentWidget.Equipment;
			BasicModelObject carrier = EquipmentWidget.Carrier;
			// A carrier that is not a Character cannot equip the corn, so the dialog stays open.
			if (carrier is Character)
			{
				EquipmentWidget.Equipment.Equip(carrier as Character);
				Hud.Instance.InfoScreen.PopDialog();
			}
		}

		void OnUnloadGun()
		{
			Gun gun = EquipmentWidget.Equipment as Gun;
			BasicModelObject carrier = EquipmentWidget.Carrier;
			if (gun != null && gun.CurrentAmmo > 0)
			{
				Equipment ammo = null;
				// Spawns one ammo stack of the gun's ammo type, holding exactly the gun's current
				// ammo count.
				switch (gun.GetAmmoType())
				{
					case AmmoType.Pistol:
						ammo = PistolAmmo.Spawn(gun.CurrentAmmo);
						break;
					case AmmoType.Shotgun:
						ammo = ShotgunShell.Spawn(gun.CurrentAmmo);
						break;
					case AmmoType.AssaultRifle:
						ammo = AssaultRifleAmmo.Spawn(gun.CurrentAmmo);
						break;
					case AmmoType.SniperRifle:
						ammo = SniperRifleAmmo.Spawn(gun.CurrentAmmo);
						break;
					case AmmoType.RPG:
						ammo = RPGAmmo.Spawn(gun.CurrentAmmo);
						break;
				}
				// Emptied only after spawning, because each Spawn call above reads CurrentAmmo.
				gun.CurrentAmmo = 0;
				carrier.GetInventory().Add(carrier, ammo);
				// Asks the info screen to select the new ammo stack and rebuild its lists after
				// the dialog closes.
				Hud.Instance.InfoScreen.DesiredEquipmentToSelect = ammo;
				Hud.Instance.InfoScreen.WantRepopulate = true;
				Hud.Instance.InfoScreen.PopDialog();
			}
		}

		void OnUse()
		{
			InfoPage p = Hud.Instance.InfoScreen.GetCurrentInfoFile().GetCurrentPage();
			// CanUse is checked again because the page may have changed since the button was
			// created.
			if (p.CanUse() && p.OnUseEquipment())
				Hud.Instance.InfoScreen.PopDialog();
		}

		void OnMakeMolotov()
		{
			BasicModelObject carrier = EquipmentWidget.Carrier;
			int vodkaQty = carrier.GetInventory().CountItemsOfType(GameObjectType.Vodka);
			int ragQty = carrier.GetInventory().CountItemsOfType(GameObjectType.Rag);
			int matchQty = carrier.GetInventory().CountItemsOfType(GameObjectType.Matches);
			// The craftable count is limited by the scarcest ingredient. With 3 vodka, 2 rags and
			// 5 matches it is 2, which opens the amount picker; exactly 1 crafts at once, and 0
			// shows a missing-ingredients message.
			int materialQty = Math.Min(vodkaQty, Math.Min(ragQty, matchQty));

			if (materialQty == 1)
			{
				CraftingAmountWidget.MakeMolotovCocktail(carrier, 1);
				Hud.Instance.InfoScreen.PopDialog();
			}
			else if (materialQty > 1)
				Hud.Instance.InfoScreen.PushDialog(new CraftingAmountWidget(EquipmentWidget, materialQty, GameObjectType.MolotovCocktail));
			else
				Hud.Instance.InfoScreen.PushDialog(new MessageBox(GameImpl.Translate("HUD_DontHaveIngredients"), null));
		}

		void OnMakeBandages()
		{
			BasicModelObject carrier = EquipmentWidget.Carrier;
			int vodkaQty = carrier.GetInventory().CountItemsOfType(GameObjectType.Vodka);
			int ragQty = carrier.GetInventory().CountItemsOfType(GameObjectType.Rag);
			// Bandages need only vodka and rags. For example, 4 vodka and 1 rag gives 1, so one
			// bandage is crafted immediately.
			int materialQty = Math.Min(vodkaQty, ragQty);

			if (materialQty == 1)
			{
				CraftingAmountWidget.MakeBandage(carrier, 1);
				Hud.Instance.InfoScreen.PopDialog();
			}
			else if (materialQty > 1)
				Hud.Instance.InfoScreen.PushDialog(new CraftingAmountWidget(EquipmentWidget, materialQty, GameObjectType.Bandages));
			else
				Hud.Instance.InfoScreen.PushDialog(new MessageBox(GameImpl.Translate("HUD_DontHaveIngredients"), null));
		}

		void OnDestroy()
		{
			InfoPage p = Hud.Instance.InfoScreen.GetCurrentInfoFile().GetCurrentPage();
			if (p.CanDeleteEquipment())
			{
				SoundManager.PlayMenuSound(SoundManager.SelectSound);
				StringBuilder sb = new StringBuilder(100);
				sb.Append(GameImpl.Translate("HUD_AreYouSure"));
				String itemName = EquipmentWidget.Equipment.GetDisplayNameString();
				// Stacks show their count, as in "Rag (x3)", before being put into the %1
				// placeholder of the confirmation text.
				if (EquipmentWidget.Equipment.Amount > 1)
					itemName = itemName + " (x" + EquipmentWidget.Equipment.Amount + ")";
				sb.Replace("%1", itemName);
				// Nothing is deleted here; deletion waits for the message box to call
				// OnDestroyConfirmed.
				Hud.Instance.InfoScreen.PushDialog(new MessageBox(sb.ToString(), OnDestroyConfirmed));
			}
		}

		void OnDestroyConfirmed()
		{
			// Pops a dialog before handing deletion to the equipment widget's own OnDestroy.
			Hud.Instance.InfoScreen.PopDialog();
			EquipmentWidget.OnDestroy();
		}

		/// <summary>
		/// Closes the popup with the cancel sound and performs no action on the item.
		/// </summary>
		public override void Back()
		{
			SoundManager.PlayMenuSound(SoundManager.CancelSound);
			Hud.Instance.InfoScreen.PopDialog();
		}
	}
}
