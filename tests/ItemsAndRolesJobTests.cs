using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// Jobs with items and roles in a running new game (the one program GameDriver runs): roles,
	/// buildings, scavenging, inventory, trade, eating and drinking, healing, crafting and
	/// destroying items. The cursor chooses its action for a target and the HUD carries it out;
	/// info pages are worked as a player works them (a selected item, its dialog's buttons).
	/// One new game serves the tests of this class, run in the order written.
	/// </summary>
	[Collection("Game")]
	[TestCaseOrderer("ZombieApocalypse.Tests.InWrittenOrder", "Tests")]
	public class ItemsAndRolesJobTests
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		readonly GameDriver _game;

		public ItemsAndRolesJobTests(GameDriver game)
		{
			this._game = game;
			this.EnsureGame();
		}

		GameImpl Program { get { return this._game.Game; } }
		Session World { get { return Session.Instance; } }
		Hud Hud { get { return Hud.Instance; } }
		Community Player { get { return Session.Instance.CommunityManager.PlayerCommunity; } }
		Character Leader { get { return this.Player.Leader; } }
		Character Farmer { get { return this.Player.Members.First(c => c.Role == Role.Farmer || c.Inventory.GetWateringCan() != null); } }
		Character Medic { get { return this.Player.Members.First(c => c != this.Leader && c != this.Farmer); } }

		T Find<T>() where T : Prop
		{
			return this.World.BuildingManager.Buildings.OfType<T>().First();
		}

		void AssertNoError()
		{
			Exception e = this._game.Get(() => this.Program.ExceptionToHandle);
			Assert.True(e == null, e == null ? "" : e.ToString());
		}

		/// <summary>
		/// A new game (intro skipped), unless this class's game still runs: then whatever a test
		/// left open on the info screen is closed.
		/// </summary>
		void EnsureGame()
		{
			GameImpl game = this.Program;
			if (this._game.Get(() => game.GetState() == GameState.RunningSession && game.ExceptionToHandle == null && Session.Instance.Time.TotalSeconds > 0 && Session.Instance.CommunityManager.PlayerCommunity.Leader != null))
			{
				if (this._game.Get(() => this.Hud.InfoScreen.Active))
					this.CloseInfoScreen();
				// The leader, controlled, out in the open.
				this._game.Run(() => {
					Character leader = this.Leader;
					if (leader.InsideBuilding != null)
						leader.InsideBuilding.OnCharacterLeave(leader, false, false);
					if (this.World.ControlledCharacter != leader)
						this.Hud.TakeControl(leader);
				});
				return;
			}
			this._game.ToTitleMenu();
			this._game.Choose("MENU_NewGame");
			Assert.True(this._game.RunUntil(() => game.GetState() == GameState.Intro || game.GetState() == GameState.RunningSession || game.ExceptionToHandle != null, 3000));
			for (int i = 0; i < 4 && this._game.Get(() => game.GetState()) == GameState.Intro; i++)
			{
				this._game.Press(InputFunction.Menu_MainAction);
				this._game.Frames(30);
			}
			Assert.True(this._game.RunUntil(() => game.GetState() == GameState.RunningSession || game.ExceptionToHandle != null, 600));
			this.AssertNoError();
			this._game.Frames(5);
		}

		/// <summary>
		/// Session frames of FrameTime each (as the program runs them at its frame rate) until
		/// the condition holds: the walks and works these jobs wait for take many frames, which
		/// are not drawn here.
		/// </summary>
		bool Until(Func<bool> condition, int maxFrames)
		{
			return this._game.Get(() => {
				for (int i = 0; i < maxFrames; i++) {
					if (condition())
						return true;
					Session.Instance.Update(TimeSpan.FromSeconds(GameImpl.FrameTime));
				}
				return condition();
			});
		}

		/// <summary>The chain of active goals, for failure messages.</summary>
		static string Goals(Character c)
		{
			string s = "";
			Goal g = c.Goal;
			while (g != null) {
				s += g.GetType().Name + "/";
				StateMachineGoal m = g as StateMachineGoal;
				g = m != null ? m.SubGoal : null;
			}
			return s + " at " + c.Tile + " time " + Session.Instance.Time;
		}

		/// <summary>
		/// With the cursor's target on obj, the cursor chooses its actions for the controlled
		/// character (on the game's thread; the caller reads them).
		/// </summary>
		void Target(TileObject obj)
		{
			this.Hud.TargetObject = obj;
			this.Hud.Cursor.HandleInput(this.Program.Input);
		}

		/// <summary>Opens the controlled character's inventory with its key.</summary>
		CharacterPage OpenInventory()
		{
			this._game.Press(InputFunction.Inventory);
			Assert.True(this._game.Get(() => this.Hud.InfoScreen.Active));
			return (CharacterPage)this._game.Get(() => this.Hud.InfoScreen.GetCurrentInfoFile().GetCurrentPage());
		}

		void CloseInfoScreen()
		{
			this._game.Run(() => { this.Hud.InfoScreen.ClearDialogStack(); this.Hud.InfoScreen.WantClose = true; });
			Assert.True(this.Until(() => !this.Hud.InfoScreen.Active, 120));
		}

		internal static IEnumerable<Widget> All(Widget w)
		{
			yield return w;
			WidgetContainer c = w as WidgetContainer;
			if (c != null)
				foreach (Widget child in c.Children.ToList())
					foreach (Widget d in All(child))
						yield return d;
		}

		static EquipmentWidget ItemWidget(Widget page, BasicModelObject carrier, GameObjectType type)
		{
			return All(page).OfType<EquipmentWidget>().FirstOrDefault(w => w.Carrier == carrier && w.Equipment != null && w.Equipment.GetGameObjectType() == type);
		}

		/// <summary>
		/// Selects the carrier's item on the current page and opens the item's dialog (Menu_Info),
		/// returning the dialog.
		/// </summary>
		WidgetSelectionOwner OpenItemDialog(BasicModelObject carrier, GameObjectType type)
		{
			return this._game.Get(() => {
				InfoPage page = this.Hud.InfoScreen.GetCurrentInfoFile().GetCurrentPage();
				EquipmentWidget w = ItemWidget(page, carrier, type);
				Assert.True(w != null, "no " + type + " of " + carrier + " on " + page.GetType().Name);
				page.Selected = w;
				Hud.Instance.InfoScreen.PushDialog((WidgetSelectionOwner)Activator.CreateInstance(typeof(InfoPage).Assembly.GetType("ZombieApocalypse.EquipmentInfoWidget"), w));
				return this.Hud.InfoScreen.GetCurrentDialog();
			});
		}

		static string Caption(ButtonWidget b)
		{
			WidgetText text = (WidgetText)typeof(ButtonWidget).GetField("_text", Any).GetValue(b);
			return (string)typeof(WidgetText).GetField("_text", Any).GetValue(text) ?? "";
		}

		/// <summary>Clicks the dialog's button with the text key's caption.</summary>
		void ClickButton(WidgetSelectionOwner dialog, string textKey)
		{
			this._game.Run(() => {
				string caption = GameImpl.Translate(textKey);
				ButtonWidget button = All(dialog).OfType<ButtonWidget>().FirstOrDefault(b => Caption(b).Contains(caption));
				Assert.True(button != null, "no button " + caption + " on " + dialog.GetType().Name + ": " + string.Join("|", All(dialog).OfType<ButtonWidget>().Select(Caption)));
				Assert.False(button.Disabled, caption + " is disabled");
				((Delegate)typeof(ButtonWidget).GetField("_onClicked", Any).GetValue(button)).DynamicInvoke();
			});
			this._game.Frames(2);
		}

		/// <summary>A stack's move opens the amount dialog: its OK (the main action key) confirms.</summary>
		void ConfirmAmount()
		{
			if (this._game.Get(() => this.Hud.InfoScreen.GetCurrentDialog() is EquipmentTransferAmountWidget))
				this._game.Press(InputFunction.Menu_MainAction);
			this._game.Frames(2);
		}

		[Fact]
		public void RolesAreAssignedByTheCursorAndCancelledOnTheCharacterPage()
		{
			// Guard: the community's watch tower.
			Character leader = this.Leader;
			WatchTower tower = this.Find<WatchTower>();
			this._game.Run(() => this.Target(tower));
			Assert.Equal(CursorAction.Guard, this._game.Get(() => this.Hud.Cursor.GetAlternateAction()));
			this._game.Run(() => this.Hud.ExecuteCursorAction(CursorAction.Guard));
			Assert.Equal(Role.Guard, leader.GetRole());
			Assert.Equal(tower.Tile, leader.GuardTowerLocation);
			this._game.Run(() => this.Target(tower));
			Assert.Equal(CursorAction.CancelGuarding, this._game.Get(() => this.Hud.Cursor.GetAlternateAction()));

			// Handed to the AI (control goes to the farmer), the guard goes into the tower.
			Character farmer = this.Farmer;
			this._game.Run(() => this.Hud.TakeControl(farmer));
			Assert.True(this.Until(() => leader.InsideBuilding == tower, 900), "the guard did not go into the tower; goals " + Goals(leader));

			// Farm: the farmer, with a watering can, at the community's well.
			Well well = this.Find<Well>();
			this._game.Run(() => { farmer.SetRole(Role.None); this.Target(well); });
			Assert.Equal(CursorAction.Farm, this._game.Get(() => this.Hud.Cursor.GetAlternateAction()));
			this._game.Run(() => this.Hud.ExecuteCursorAction(CursorAction.Farm));
			Assert.Equal(Role.Farmer, farmer.GetRole());

			// The farmer's page: the plant-new-crops checkbox toggles, Cancel ends the role.
			CharacterPage page = this.OpenInventory();
			bool plant = farmer.PlantNewCrops;
			this._game.Run(() => { page.Selected = (Widget)typeof(CharacterPage).GetField("PlantNewCropsCheckbox", Any).GetValue(page); page.Click(); });
			Assert.Equal(!plant, farmer.PlantNewCrops);
			this._game.Frames(2);
			this._game.Run(() => { page = (CharacterPage)this.Hud.InfoScreen.GetCurrentInfoFile().GetCurrentPage(); page.Selected = (Widget)typeof(CharacterPage).GetField("CancelRoleBtn", Any).GetValue(page); page.Click(); });
			Assert.Equal(Role.None, farmer.GetRole());
			this.CloseInfoScreen();

			// Gather: from the abandoned house, once gathering is part of the game.
			House2 abandoned = this.Find<House2>();
			this._game.Run(() => { this.World.GatherEnabled = true; this.Target(abandoned); });
			Assert.Equal(CursorAction.Gather, this._game.Get(() => this.Hud.Cursor.GetAlternateAction()));
			this._game.Run(() => this.Hud.ExecuteCursorAction(CursorAction.Gather));
			GatherPage gather = Assert.IsType<GatherPage>(this._game.Get(() => this.Hud.InfoScreen.GetCurrentInfoFile().GetCurrentPage()));
			this._game.Frames(2);
			// Choosing an item there makes the farmer gather it from the house.
			this._game.Run(() => { gather.Selected = ItemWidget(gather, abandoned, GameObjectType.CannedFood); gather.Click(); });
			Assert.Equal(Role.Gatherer, farmer.GetRole());
			Assert.Equal(abandoned.Tile, farmer.GathererGatherTarget);
			Assert.True(this.Until(() => !this.Hud.InfoScreen.Active, 120));
			this._game.Run(() => this.Target(abandoned));
			Assert.Equal(CursorAction.CancelGathering, this._game.Get(() => this.Hud.Cursor.GetAlternateAction()));
			this._game.Run(() => this.Hud.ExecuteCursorAction(CursorAction.CancelGathering));
			Assert.Equal(Role.None, farmer.GetRole());
			this._game.Run(() => { this.World.GatherEnabled = false; this.Hud.TakeControl(leader); });
			this.AssertNoError();
		}

		[Fact]
		public void TheLeaderEntersAndLeavesTheHouse()
		{
			Character leader = this.Leader;
			House1 house = this.Find<House1>();
			this._game.Run(() => { if (leader.InsideBuilding != null) leader.InsideBuilding.OnCharacterLeave(leader, false, false); leader.SetRole(Role.None); this.Target(house); });
			Assert.Equal(CursorAction.EnterBuilding, this._game.Get(() => this.Hud.Cursor.GetMainAction()));
			this._game.Run(() => this.Hud.ExecuteCursorAction(CursorAction.EnterBuilding));
			Assert.True(this.Until(() => leader.InsideBuilding == house, 900), "not inside; goals " + Goals(leader));
			Assert.False(leader.InTerrain);
			Assert.True(house.Inhabitants.Contains(leader));

			this._game.Run(() => this.Hud.ExecuteCursorAction(CursorAction.ExitBuilding));
			Assert.Null(leader.InsideBuilding);
			Assert.True(leader.InTerrain);
			Assert.False(house.Inhabitants.Contains(leader));
			this.AssertNoError();
		}

		[Fact]
		public void TheCrateIsSearchedAndEmptiedAndACorpseSearched()
		{
			Character leader = this.Leader;
			Crate crate = this.Find<Crate>();
			this._game.Run(() => this.Target(crate));
			Assert.Equal(CursorAction.Take, this._game.Get(() => this.Hud.Cursor.GetMainAction()));
			this._game.Run(() => this.Hud.ExecuteCursorAction(CursorAction.Take));
			TakePage page = Assert.IsType<TakePage>(this._game.Get(() => this.Hud.InfoScreen.GetCurrentInfoFile().GetCurrentPage()));

			// One item with its dialog's Take button, then the rest with take all.
			this._game.Frames(2);
			WidgetSelectionOwner dialog = this.OpenItemDialog(crate, GameObjectType.DetectiveNovel);
			this.ClickButton(dialog, "HUD_Take");
			Assert.Equal(1, leader.Inventory.CountItemsOfType(GameObjectType.DetectiveNovel));
			float weight = leader.Inventory.GetWeight();
			// The take-all icon shows its prompt while the pointer is on it, and a click on it
			// takes the rest; away from it, the prompt goes.
			Assert.True(this._game.RunUntil(() => this.Hud.InfoScreen.ActiveAndFullyTransitionedIn, 60));
			this._game.Frames(2);
			this._game.PointerTo(() => All(this.Hud.InfoScreen.GetCurrentInfoFile()).OfType<TakeAllButton>().First().GlobalCentre);
			Assert.Same(this._game.Get(() => this.Hud.ButtonPromptBar.BtnPromptTakeAll), this._game.Get(() => this.Hud.ButtonPromptBar.HoveringIconPrompt));
			this._game.Click(1);
			this._game.PointerTo(() => new Vector2(4f, 4f));
			Assert.Null(this._game.Get(() => this.Hud.ButtonPromptBar.HoveringIconPrompt));
			// Everything that fits is taken; what is left would not fit.
			Assert.True(leader.Inventory.GetWeight() > weight);
			for (int i = 0; i < crate.Inventory.Count; i++)
				Assert.Equal(0, leader.GetAmountOfEquipmentThatCanBeStored(crate.Inventory.GetItem(i)));
			this.CloseInfoScreen();

			// A dead neighbour's shotgun, taken by the medic (who carries little).
			Character medic = this.Medic;
			Character dead = this.World.CharacterManager.Characters.First(c => c.Inventory.FindItemOfType(GameObjectType.Shotgun) != null && c.Community != this.Player);
			this._game.Run(() => { this.Hud.TakeControl(medic); dead.OnDie(0f, dead.Position, Vector3.Zero); this.Target(dead); });
			Assert.Equal(CursorAction.Take, this._game.Get(() => this.Hud.Cursor.GetMainAction()));
			this._game.Run(() => this.Hud.ExecuteCursorAction(CursorAction.Take));
			this._game.Frames(2);
			this._game.Run(() => ((TakePage)this.Hud.InfoScreen.GetCurrentInfoFile().GetCurrentPage()).TakeAll());
			Assert.NotNull(medic.Inventory.FindItemOfType(GameObjectType.Shotgun));
			Assert.Null(dead.Inventory.FindItemOfType(GameObjectType.Shotgun));
			if (this._game.Get(() => this.Hud.InfoScreen.Active))
				this.CloseInfoScreen();
			this._game.Run(() => this.Hud.TakeControl(leader));
			this.AssertNoError();
		}

		[Fact]
		public void ItemsAreStoredGivenAndSorted()
		{
			Character leader = this.Leader;
			Character farmer = this.Farmer;
			House1 house = this.Find<House1>();
			// In the house, the inventory key shows the leader's page above the house's.
			this._game.Run(() => { leader.SetRole(Role.None); if (leader.InsideBuilding == null) { this.Target(house); this.Hud.ExecuteCursorAction(CursorAction.EnterBuilding); } });
			Assert.True(this.Until(() => leader.InsideBuilding == house, 900), "not inside; goals " + Goals(leader));
			// The novel from the crate; a leader who likes detective novels keeps it (a liked gift),
			// so such a leader stores a rag.
			GameObjectType stored = this._game.Get(() => leader.LikesGift(GameObjectType.DetectiveNovel) ? GameObjectType.Rag : GameObjectType.DetectiveNovel);
			this._game.Run(() => { if (leader.Inventory.FindItemOfType(stored) == null) leader.Inventory.Add(leader, stored == GameObjectType.Rag ? (Equipment)Item<Rag>(1) : Item<DetectiveNovel>(1)); });
			CharacterPage page = this.OpenInventory();
			int inHouse = house.Inventory.CountItemsOfType(stored);
			int carried = leader.Inventory.CountItemsOfType(stored);
			WidgetSelectionOwner dialog = this.OpenItemDialog(leader, stored);
			this.ClickButton(dialog, "HUD_Store");
			this.ConfirmAmount();
			Assert.True(house.Inventory.CountItemsOfType(stored) > inHouse);
			Assert.True(leader.Inventory.CountItemsOfType(stored) < carried);

			// A gift: canned food dropped on the farmer.
			int food = farmer.Inventory.CountItemsOfType(GameObjectType.CannedFood);
			this._game.Run(() => {
				InfoPage p = this.Hud.InfoScreen.GetCurrentInfoFile().GetCurrentPage();
				p.OnTransferEquipment(ItemWidget(p, leader, GameObjectType.CannedFood), farmer);
			});
			this._game.Frames(2);
			this.ConfirmAmount();
			Assert.True(farmer.Inventory.CountItemsOfType(GameObjectType.CannedFood) > food);

			// Sorting: by weight, each way round, the leader's list is ordered by each item's weight.
			Func<List<float>> weights = () => this._game.Get(() => All(this.Hud.InfoScreen.GetCurrentInfoFile().GetCurrentPage()).OfType<EquipmentWidget>()
				.Where(w => w.Carrier == leader).Select(w => w.Equipment.GetWeight()).ToList());
			this._game.Run(() => { while (this.World.InventorySortBy != SortBy.Weight) this.World.IncrementSortBy(1); this.World.SetSortOrder(SortOrder.Ascending); });
			this._game.Frames(2);
			List<float> ascending = weights();
			Assert.True(ascending.Count > 2 && ascending.First() < ascending.Last());
			Assert.Equal(ascending.OrderBy(w => w), ascending);
			this._game.Run(() => this.World.SetSortOrder(SortOrder.Descending));
			this._game.Frames(2);
			Assert.Equal(ascending.OrderByDescending(w => w), weights());
			this.CloseInfoScreen();
			this._game.Run(() => house.OnCharacterLeave(leader, false, false));
			this.AssertNoError();
		}

		[Fact]
		public void TheLeaderSellsToTheTraderAndBuysBack()
		{
			Character leader = this.Leader;
			Character trader = this.World.CharacterManager.Characters.First(c => c.Trader);
			int traderGold = trader.Inventory.GetGoldAmount();
			// Talking to the trader, the leader picks the trade line: the trade screen opens.
			this._game.Say(trader, "HUD_Buy");
			Assert.True(this.Until(() => this.Hud.InfoScreen.Active, 900), "no trade screen; goals " + Goals(leader));
			TradePage page = Assert.IsType<TradePage>(this._game.Get(() => this.Hud.InfoScreen.GetCurrentInfoFile().GetCurrentPage()));
			this._game.Frames(2);

			// Without gold the leader can't buy.
			EquipmentWidget dear = this._game.Get(() => All(page).OfType<EquipmentWidget>().First(w => w.Carrier == trader));
			Assert.Equal(CantTransferReason.CantAfford, this._game.Get(() => page.CanBuy(dear)));
			Assert.False(this._game.Get(() => page.Buy(dear)));

			// The leader's goods the trader will pay for are listed: one the trader can take is sold.
			EquipmentWidget goods = this._game.Get(() => All(page).OfType<EquipmentWidget>().First(w => w.Carrier == leader && page.CanSell(w) == CantTransferReason.CanTransfer));
			GameObjectType type = goods.Equipment.GetGameObjectType();
			int count = leader.Inventory.CountItemsOfType(type);
			this._game.Run(() => page.Sell(goods));
			this._game.Frames(2);
			this.ConfirmAmount();
			string sale = type + " " + count + " -> " + leader.Inventory.CountItemsOfType(type) + ", gold " + leader.Inventory.GetGoldAmount() + ", trader's " + traderGold + " -> " + trader.Inventory.GetGoldAmount();
			Assert.True(leader.Inventory.CountItemsOfType(type) < count, sale);
			Assert.True(leader.Inventory.GetGoldAmount() > 0, sale);
			Assert.True(trader.Inventory.GetGoldAmount() < traderGold, sale);

			int gold = leader.Inventory.GetGoldAmount();
			// Something the leader can now afford is bought back.
			EquipmentWidget wanted = this._game.Get(() => All(page).OfType<EquipmentWidget>().First(w => w.Carrier == trader && page.CanBuy(w) == CantTransferReason.CanTransfer));
			GameObjectType bought = wanted.Equipment.GetGameObjectType();
			int had = leader.Inventory.CountItemsOfType(bought);
			this._game.Run(() => page.Buy(wanted));
			this.ConfirmAmount();
			Assert.True(leader.Inventory.CountItemsOfType(bought) > had, bought + " " + had + " -> " + leader.Inventory.CountItemsOfType(bought));
			Assert.True(leader.Inventory.GetGoldAmount() < gold);
			this.CloseInfoScreen();
			this.AssertNoError();
		}

		[Fact]
		public void TheLeaderEatsDrinksAndFillsTheBottleAtTheWell()
		{
			Character leader = this.Leader;
			this._game.Run(() => { leader.SetHunger(Character.HungryTime * 2f); leader.SetThirst(Character.ThirstyTime * 2f); });
			this._game.Run(() => {
				if (leader.Inventory.FindItemOfType(GameObjectType.CannedFood) == null)
					leader.Inventory.Add(leader, Item<CannedFood>(2));
				if (leader.Inventory.FindItemOfType(GameObjectType.WaterBottle) == null)
					leader.Inventory.Add(leader, Item<WaterBottle>(1));
			});
			int cans = leader.Inventory.CountItemsOfType(GameObjectType.CannedFood);
			this.OpenInventory();
			this.ClickButton(this.OpenItemDialog(leader, GameObjectType.CannedFood), "HUD_Eat");
			// Hunger and thirst are seconds since the last meal or drink: they drop by what the item gives.
			Assert.True(leader.GetHunger() < Character.HungryTime * 2f - new CannedFood().GetNuitrition() + 60f, "hunger " + leader.GetHunger());
			Assert.Equal(cans - 1, leader.Inventory.CountItemsOfType(GameObjectType.CannedFood));

			this.ClickButton(this.OpenItemDialog(leader, GameObjectType.WaterBottle), "HUD_Drink");
			Assert.True(leader.GetThirst() < Character.ThirstyTime * 2f - WaterBottle.WaterAmount + 60f, "thirst " + leader.GetThirst());
			this.CloseInfoScreen();
			// A liked gift the leader carries (a novel from the crate) is read first, by the AI.
			Assert.True(this.Until(() => !leader.AIOverridesControl(), 1800), "busy; goals " + Goals(leader));

			// A bottle of water is filled at the well.
			Well well = this.Find<Well>();
			// (with room for a full bottle: the ammo taken in earlier tests is put down)
			this._game.Run(() => {
				Equipment ammo = leader.Inventory.FindItemOfType(GameObjectType.PistolAmmo);
				if (ammo != null && !leader.HasInventorySpaceFor(2f))
					leader.Inventory.Remove(leader, ammo);
				this.Target(well);
			});
			Assert.Equal(CursorAction.FillWaterBottle, this._game.Get(() => this.Hud.Cursor.GetMainAction()));
			Assert.False(this._game.Get(() => this.Hud.Cursor.IsMainActionDisabled()));
			int bottles = leader.Inventory.CountItemsOfType(GameObjectType.WaterBottle);
			this._game.Run(() => this.Hud.ExecuteCursorAction(CursorAction.FillWaterBottle));
			Assert.True(this.Until(() => leader.Inventory.CountItemsOfType(GameObjectType.WaterBottle) > bottles, 1200), "not filled; goals " + Goals(leader));
			this.AssertNoError();
		}

		static void Injure(Character c, InfectionType infection)
		{
			c.Injuries.Add(new Injury(c, InjuryType.Melee, Bone.elbow_L, Vector3.Zero, 0.05f, infection));
		}

		[Fact]
		public void BandagesAndAntigensTreatTheLeaderAndOthers()
		{
			Character leader = this.Leader;
			Character farmer = this.Farmer;
			// A hit raises the member-injured notification; bandaging the wound closes it.
			this._game.Run(() => {
				float damage = 0.05f;
				leader.OnDamaged(null, leader, InjuryType.Melee, SkillType.Strength, ref damage, 0f, leader.GetBoundingBoxCentre(), Vector3.Zero, Bone.elbow_L, Vector3.Zero, true, false, false);
				leader.Inventory.Add(leader, Item<Bandages>(2));
			});
			Assert.True(leader.HasUnbandagedInjury());
			FieldInfo shown = typeof(NotificationManager).GetField("_current", Any);
			Func<int?> shownTitle = () => ((Notification)shown.GetValue(this.Hud.NotificationManager))?._titleHash;
			Assert.True(this.Until(() => shownTitle() == Community.HUD_MemberInjured, 900));
			this.OpenInventory();
			this.ClickButton(this.OpenItemDialog(leader, GameObjectType.Bandages), "HUD_Use");
			Assert.False(leader.HasUnbandagedInjury());
			Assert.True(this.Until(() => shownTitle() != Community.HUD_MemberInjured, 60));
			this.CloseInfoScreen();

			// With the line that offers it, the leader bandages the farmer, walking over to do it.
			this._game.Run(() => Injure(farmer, InfectionType.None));
			this._game.Say(farmer, "HUD_UseAsBandage");
			Assert.True(this.Until(() => !farmer.HasUnbandagedInjury(), 900), "not bandaged; goals " + Goals(leader));

			// and cures a green infection with a green antigen.
			this._game.Run(() => { Injure(farmer, InfectionType.Green); farmer.Infection = InfectionType.Green; leader.Inventory.Add(leader, Item<Antigen_Green>(1)); leader.SetLeaderCommand(new MoveToAndInteractGoal(leader, InteractionType.GiveGreenAntigen, 0), farmer); });
			Assert.True(this.Until(() => leader.Inventory.CountItemsOfType(GameObjectType.Antigen_Green) == 0, 900), "antigen not given; goals " + Goals(leader));
			Assert.Equal(0, farmer.Injuries.Count(i => i.InfectionType == InfectionType.Green));
			this.AssertNoError();
		}

		static T Item<T>(int amount) where T : Equipment, new()
		{
			T item = new T();
			if (item.CanBeCombined())
				item.SetNewAmount(amount);
			item.Init();
			return item;
		}

		[Fact]
		public void TheMedicMakesAMolotovCocktailAndABandage()
		{
			Character medic = this.Medic;
			this._game.Run(() => this.Hud.TakeControl(medic));
			int bandages = medic.Inventory.CountItemsOfType(GameObjectType.Bandages);
			this.OpenInventory();
			this.ClickButton(this.OpenItemDialog(medic, GameObjectType.Vodka), "HUD_MakeMolotovCocktail");
			Assert.Equal(1, medic.Inventory.CountItemsOfType(GameObjectType.MolotovCocktail));
			Assert.Equal(0, medic.Inventory.CountItemsOfType(GameObjectType.Vodka));
			Assert.Equal(0, medic.Inventory.CountItemsOfType(GameObjectType.Matches));
			Assert.Equal(1, medic.Inventory.CountItemsOfType(GameObjectType.Rag));

			this._game.Run(() => { medic.Inventory.Add(medic, Item<Vodka>(1)); this.Hud.InfoScreen.WantRepopulate = true; });
			this._game.Frames(2);
			this.ClickButton(this.OpenItemDialog(medic, GameObjectType.Rag), "HUD_MakeBandages");
			Assert.True(medic.Inventory.CountItemsOfType(GameObjectType.Bandages) > bandages);
			Assert.Equal(0, medic.Inventory.CountItemsOfType(GameObjectType.Rag));
			this.CloseInfoScreen();
			this._game.Run(() => this.Hud.TakeControl(this.Leader));
			this.AssertNoError();
		}

		[Fact]
		public void AnItemIsDestroyedAfterTheQuestion()
		{
			Character leader = this.Leader;
			this._game.Run(() => { if (leader.Inventory.FindItemOfType(GameObjectType.Toolbox) == null) leader.Inventory.Add(leader, Item<Toolbox>(1)); });
			this.OpenInventory();
			this.ClickButton(this.OpenItemDialog(leader, GameObjectType.Toolbox), "HUD_Delete");
			WidgetSelectionOwner question = this._game.Get(() => this.Hud.InfoScreen.GetCurrentDialog());
			Assert.Equal("MessageBox", question.GetType().Name);
			Assert.NotNull(leader.Inventory.FindItemOfType(GameObjectType.Toolbox));
			this._game.Press(InputFunction.Menu_MainAction);
			Assert.Null(leader.Inventory.FindItemOfType(GameObjectType.Toolbox));
			this.CloseInfoScreen();
			this.AssertNoError();
		}
	}
}
