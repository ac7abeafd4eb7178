using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xunit;

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// Moving, taking and trading items through the info screen's pages. The pages are driven
	/// through their own members; the session, HUD and widgets are bare objects (no graphics or
	/// fonts), so the paths that lay out widgets are not run here.
	/// </summary>
	public class InfoScreenTests
	{
		static T Bare<T>()
		{
			return (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
		}

		static void NewWorld()
		{
			new GameObjectManager();
			Session session = Bare<Session>();
			session.CommunityManager = new CommunityManager();
			// A player community nobody here belongs to, so no move is announced.
			session.CommunityManager.PlayerCommunity = new Community();
			Session.Instance = session;
			Hud hud = Bare<Hud>();
			hud.InfoScreen = new InfoScreen();
			hud.ButtonPromptBar = Bare<ButtonPromptBar>();
			hud.NotificationManager = Bare<NotificationManager>();
			Hud.Instance = hud;
		}

		static Character MakeCharacter()
		{
			Character c = Bare<Character>();
			c.Alive = true;
			c.Inventory = new EquipmentContainer();
			c.Injuries = new List<Injury>();
			c.Memories = new List<Memory>();
			return c;
		}

		static T Spawned<T>(T item, int amount) where T : Equipment
		{
			item.SetNewAmount(amount);
			item.Init();
			return item;
		}

		static EquipmentWidget WidgetFor(Equipment item, BasicModelObject carrier)
		{
			EquipmentWidget w = Bare<EquipmentWidget>();
			w.Equipment = item;
			w.Carrier = carrier;
			return w;
		}

		static EquipmentContainerWidget ListOf(BasicModelObject carrier)
		{
			EquipmentContainerWidget list = Bare<EquipmentContainerWidget>();
			list.Children = new List<Widget>();
			typeof(EquipmentContainerWidget).GetProperty("Carrier").SetValue(list, carrier);
			return list;
		}

		[Fact]
		public void TakingAnItemOnTheTakePageMovesItToTheTakerAndGivingMovesItBack()
		{
			NewWorld();
			Crate crate = new Crate();
			Character taker = MakeCharacter();
			Equipment food = Spawned(new CannedFood(), 1);
			crate.Inventory.Add(crate, food);
			TakePage page = new TakePage(crate, taker);

			Assert.True(page.OnTransferEquipment(WidgetFor(food, crate), null));
			Assert.Equal(0, crate.Inventory.Count);
			Assert.Equal(1, taker.Inventory.CountItemsOfType(GameObjectType.CannedFood));
			Assert.Equal(1.0f, taker.Inventory.GetWeight());
			Assert.True(Hud.Instance.InfoScreen.WantRepopulate);

			// From the taker's side the same item goes back into the crate.
			Assert.True(page.OnTransferEquipment(WidgetFor(food, taker), null));
			Assert.Equal(0, taker.Inventory.Count);
			Assert.Equal(1, crate.Inventory.CountItemsOfType(GameObjectType.CannedFood));

			// The crate holds 50 at most: a second sack of cement is refused.
			crate.Inventory.Add(crate, Spawned(new Cement(), 1));
			Equipment cement = Spawned(new Cement(), 1);
			taker.Inventory.Add(taker, cement);
			Assert.False(page.OnTransferEquipment(WidgetFor(cement, taker), null));
			Assert.Equal(1, taker.Inventory.CountItemsOfType(GameObjectType.Cement));
		}

		[Fact]
		public void TakeAllEmptiesTheSource()
		{
			NewWorld();
			Crate crate = new Crate();
			Character taker = MakeCharacter();
			crate.Inventory.Add(crate, Spawned(new CannedFood(), 3));
			crate.Inventory.Add(crate, Spawned(new Rag(), 2));

			new TakePage(crate, taker).TakeAll();

			Assert.Equal(0, crate.Inventory.Count);
			Assert.Equal(3, taker.Inventory.CountItemsOfType(GameObjectType.CannedFood));
			Assert.Equal(2, taker.Inventory.CountItemsOfType(GameObjectType.Rag));
		}

		[Fact]
		public void BuyingAndSellingMoveTheGoodsOneWayAndTheGoldTheOther()
		{
			NewWorld();
			Character trader = MakeCharacter();
			Character taker = MakeCharacter();
			trader.Inventory.Add(trader, Spawned(new CannedFood(), 5));
			Equipment food = trader.Inventory.FindItemOfType(GameObjectType.CannedFood);
			TradePage page = new TradePage(trader, taker);

			// Without gold nothing can be bought; the trader's goods are bought, not sold.
			Assert.Equal(CantTransferReason.CantAfford, page.CanBuy(WidgetFor(food, trader)));
			Assert.Equal(CantTransferReason.NotOnCorrectPage, page.CanSell(WidgetFor(food, trader)));

			taker.Inventory.Add(taker, Spawned(new Gold(), 10));
			Assert.Equal(CantTransferReason.CanTransfer, page.CanBuy(WidgetFor(food, trader)));

			// Two cans at the trader's asking price of 1.5 times the list price of 2: 6 gold.
			TradePage.MakeTrade(ListOf(trader), ListOf(taker), WidgetFor(food, trader), 2);
			Assert.Equal(3, trader.Inventory.CountItemsOfType(GameObjectType.CannedFood));
			Assert.Equal(2, taker.Inventory.CountItemsOfType(GameObjectType.CannedFood));
			Assert.Equal(4, taker.Inventory.GetGoldAmount());
			Assert.Equal(6, trader.Inventory.GetGoldAmount());

			// Selling one back goes the other way.
			Equipment bought = taker.Inventory.FindItemOfType(GameObjectType.CannedFood);
			Assert.Equal(CantTransferReason.CanTransfer, page.CanSell(WidgetFor(bought, taker)));
			TradePage.MakeTrade(ListOf(taker), ListOf(trader), WidgetFor(bought, taker), 1);
			Assert.Equal(1, taker.Inventory.CountItemsOfType(GameObjectType.CannedFood));
			Assert.Equal(4, trader.Inventory.CountItemsOfType(GameObjectType.CannedFood));
			Assert.Equal(7, taker.Inventory.GetGoldAmount());
			Assert.Equal(3, trader.Inventory.GetGoldAmount());
		}
	}
}
