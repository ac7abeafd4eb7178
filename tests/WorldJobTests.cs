using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// The in-game jobs on the world, played in the running program (the one GameDriver runs for
	/// the "Game" tests) on the new-game world: building, dismantling, repairing and taking over
	/// structures, gates, farming, brain scans, the info pages, play speed, notifications and the
	/// editor. Keys go through MonoGame's key list and the left mouse button through the X server
	/// (xdotool), so the game's own Input, Hud and Cursor pick and carry out each action; the
	/// middle button's actions (alternate and held) are checked as the cursor offers them and
	/// carried out by the HUD's dispatcher. The tests share one new game, in the order written.
	/// </summary>
	[Collection("Game")]
	[TestCaseOrderer("ZombieApocalypse.Tests.InWrittenOrder", "Tests")]
	public class WorldJobTests
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
		readonly GameDriver _game;

		public WorldJobTests(GameDriver game)
		{
			this._game = game;
		}

		void AssertNoError()
		{
			Exception e = this._game.Get(() => this._game.Game.ExceptionToHandle);
			Assert.True(e == null, e == null ? "" : e.ToString());
		}

		/// <summary>
		/// A new game, from the title menu past its intro, unless one is running (and fresh is
		/// not asked for); at normal speed.
		/// </summary>
		void InGame(bool fresh = false)
		{
			GameImpl game = this._game.Game;
			if (!fresh && this._game.Get(() => game.GetState() == GameState.RunningSession && !Session.Instance.Editor)) {
				this._game.Run(() => Session.Instance.PlaySpeed = PlaySpeed.Normal);
				return;
			}
			this._game.ToTitleMenu();
			this._game.Play("MENU_NewGame");
			this._game.Frames(5);
		}

		Hud Hud { get { return this._game.Get(() => Session.Instance.Hud); } }
		Cursor Cursor { get { return this.Hud.Cursor; } }
		Character Controlled { get { return this._game.Get(() => Session.Instance.ControlledCharacter); } }

		/// <summary>
		/// The cursor's alternate action (or, held, its hold action), carried out by the HUD's
		/// dispatcher as the middle button's release (or holding it) does.
		/// </summary>
		void Alternate(bool held)
		{
			this._game.Run(() => {
				Cursor cursor = Session.Instance.Hud.Cursor;
				CursorAction action = held ? cursor.GetHoldAlternateAction() : cursor.GetAlternateAction();
				Assert.False(held ? cursor.IsHoldAlternateActionDisabled() : cursor.IsAlternateActionDisabled(), action + " is disabled");
				Session.Instance.Hud.ExecuteCursorAction(action);
			});
			this._game.Frames(2);
		}

		void SetCommandMode(bool on)
		{
			if (this._game.Get(() => Session.Instance.GameCamera.FlyCam) != on) {
				this._game.Press(InputFunction.CommandMode);
			}
			Assert.Equal(on, this._game.Get(() => Session.Instance.GameCamera.FlyCam));
		}

		void MouseToCentre()
		{
			this._game.Run(() => {
				Rectangle screen = GameImpl.Instance.GetScreenRect();
				Microsoft.Xna.Framework.Input.Mouse.SetPosition(screen.Center.X, screen.Center.Y);
			});
			this._game.Frames(1);
		}

		/// <summary>In command mode, the camera over pos and the mouse on it.</summary>
		void PointAt(Vector3 pos)
		{
			this.SetCommandMode(true);
			this.MouseToCentre();
			this._game.Run(() => Session.Instance.GameCamera.Teleport(pos));
			this._game.Frames(3);
			this._game.PointerTo(() => Session.Instance.GameCamera.Camera.GetScreenPos(pos));
		}

		/// <summary>
		/// In direct control, the character stands on the tile facing the object, as a player walks
		/// up to it, so the HUD takes it as the target.
		/// </summary>
		void StandFacing(Character c, TerrainCoord tile, TileObject obj)
		{
			this.SetCommandMode(false);
			this._game.Run(() => {
				if (c.InsideBuilding != null) {
					c.InsideBuilding.OnCharacterLeave(c, false, false);
				}
				c.SetPosition(Terrain.Instance.GetTileCentrePos(tile));
				c.SetFacingAngle(MathUtil.GetAngleFromNormalizedDir(Vector2.Normalize(MathUtil.ToXZ(obj.GetBoundingBoxCentre()) - c.PosXZ)));
			});
			Assert.True(this._game.RunUntil(() => Session.Instance.Hud.TargetObject == obj, 30), "the target is " + this._game.Get(() => Session.Instance.Hud.TargetObject));
		}

		/// <summary>The weapon key, pressed again while the character is busy, until the item is in hand.</summary>
		void Equip(Character c, InputFunction key, Type item)
		{
			for (int i = 0; i < 5 && !item.IsInstanceOfType(this._game.Get(() => c.EquipedItem)); i++) {
				this._game.Press(key);
				this._game.RunUntil(() => item.IsInstanceOfType(c.EquipedItem), 60);
			}
			Assert.IsType(item, this._game.Get(() => c.EquipedItem));
		}

		static string GoalChain(Character c)
		{
			string chain = "";
			Goal g = c.Goal;
			while (g != null) {
				chain += g.GetType().Name + ">";
				StateMachineGoal sm = g as StateMachineGoal;
				g = sm != null ? sm.SubGoal : null;
			}
			return chain;
		}

		static string AnimInfo(Character c)
		{
			object playing = typeof(AnimationPlayer).GetField("_mainAnim", Any).GetValue(c.AnimationPlayer);
			AnimationWrapper w = (AnimationWrapper)playing.GetType().GetField("Anim", Any).GetValue(playing);
			TimeSpan start = (TimeSpan)playing.GetType().GetField("StartTime", Any).GetValue(playing);
			return w == null ? "no clip" : w.Name + " dur " + w.Duration.TotalSeconds + " looped " + w.Looped + " events " + w.Events.Count + " speed " + w.Speed + " since " + (Session.Instance.Time - start).TotalSeconds + " placeholder " + w.PlaceHolder + " hacky " + c.AnimationPlayer.HackyFrameOverride + " upper " + c.UpperBodyAnimation;
		}

		static T Item<T>(int amount) where T : Equipment, new()
		{
			T item = new T();
			if (item.CanBeCombined()) {
				item.SetNewAmount(amount);
			}
			item.Init();
			return item;
		}

		T Find<T>() where T : TileObject
		{
			return this._game.Get(() => {
				foreach (TileObject o in Session.Instance.BuildingManager.Buildings) {
					if (o is T) {
						return (T)o;
					}
				}
				return null;
			});
		}

		/// <summary>
		/// The other members leave their roles: the farmer's new crops could spring up on a route
		/// already being walked (which then walks on the spot).
		/// </summary>
		void OthersIdle(Character c)
		{
			this._game.Run(() => c.Community.Members.FindAll(m => m != c).ForEach(m => m.SetRole(Role.None)));
		}

		[Fact]
		public void BuildThenDismantleAFenceWithTheToolbox()
		{
			this.InGame();
			Character leader = this.Controlled;
			// The leader carries no planks, but the world's backpack has room for one (a plank
			// weighs 25): the builder fetches the fence's from the house.
			this._game.Run(() => leader.Inventory.UseItemOfType(leader, GameObjectType.WoodPlanks, leader.Inventory.CountItemsOfType(GameObjectType.WoodPlanks)));
			this.OthersIdle(leader);
			House1 house = this.Find<House1>();
			int planks = this._game.Get(() => house.Inventory.CountItemsOfType(GameObjectType.WoodPlanks));
			this.SetCommandMode(false);
			this.Equip(leader, InputFunction.Weapon_Toolbox, typeof(Toolbox));
			this._game.RunUntil(() => Session.Instance.Hud.Cursor.GetMainAction() == CursorAction.Build, 30);
			Assert.Equal(CursorAction.Build, this.Cursor.GetMainAction());

			// Build starts placing a ghost in command mode.
			this._game.Click(1);
			Assert.True(this.Cursor.IsPlacingBuilding());
			Assert.True(this._game.Get(() => Session.Instance.GameCamera.FlyCam));
			// The first free tile a few steps from the leader (the world's people and things may
			// stand on some).
			TerrainCoord site = TerrainCoord.Invalid;
			foreach (TerrainCoord offset in new[] { new TerrainCoord(0, 5), new TerrainCoord(5, 0), new TerrainCoord(0, -5), new TerrainCoord(-5, 0), new TerrainCoord(4, 4), new TerrainCoord(-4, -4) })
			{
				TerrainCoord candidate = this._game.Get(() => leader.Tile + offset);
				this.PointAt(this._game.Get(() => Terrain.Instance.GetTileCentrePos(candidate)));
				if (this.Cursor.GetMainAction() == CursorAction.BuildHere && !this.Cursor.IsMainActionDisabled())
				{
					site = this._game.Get(() => Session.Instance.Hud.CursorRayCastResult.Tile);
					break;
				}
			}
			Assert.Equal(CursorAction.BuildHere, this.Cursor.GetMainAction());
			Assert.False(this.Cursor.IsMainActionDisabled());

			// BuildHere lays out the site; the leader, now a builder, walks there and hammers the
			// planks in until it stands.
			this._game.Click(1);
			BaseFence fence = this._game.Get(() => Terrain.Instance.GetFence(site.X, site.Y));
			Assert.NotNull(fence);
			Assert.NotNull(this._game.Get(() => fence.GetUnderConstructionInfo()));
			Assert.Equal(Role.Builder, this._game.Get(() => leader.Role));
			this._game.Press(InputFunction.Menu_Back);
			this._game.Run(() => Session.Instance.PlaySpeed = PlaySpeed.FastForwardx4);
			Assert.True(this._game.RunUntil(() => fence.GetUnderConstructionInfo() == null, 1500), "the fence is not built: " + this._game.Get(() => GoalChain(leader) + " at " + leader.Tile.X + "," + leader.Tile.Y + " site " + site.X + "," + site.Y + " role " + leader.Role + " state " + GameImpl.Instance.GetState() + " fly " + Session.Instance.GameCamera.FlyCam + " placing " + Session.Instance.Hud.Cursor.IsPlacingBuilding() + " reaction " + leader.Reaction + " anim " + leader.Animation + " " + AnimInfo(leader)));
			Assert.Equal(planks - 1, this._game.Get(() => house.Inventory.CountItemsOfType(GameObjectType.WoodPlanks)));
			this._game.Run(() => Session.Instance.PlaySpeed = PlaySpeed.Normal);

			// Holding AlternateAction at one's own structure takes it down: a buildable is
			// demolished (the fence), anything else abandoned (the house).
			this._game.RunUntil(() => leader.FindActiveGoal(GoalType.BuildGoal) == null, 100);
			this.StandFacing(leader, site + new TerrainCoord(0, -1), fence);
			this._game.RunUntil(() => Session.Instance.Hud.Cursor.GetHoldAlternateAction() == CursorAction.Demolish, 30);
			Assert.True(CursorAction.Demolish == this.Cursor.GetHoldAlternateAction(), this._game.Get(() => "target " + Session.Instance.Hud.TargetObject + " main " + Session.Instance.Hud.Cursor.GetMainAction() + " equip " + leader.EquipedItem + " goal " + GoalChain(leader) + " role " + leader.Role));
			this.Alternate(true);
			Assert.True(this._game.Get(() => fence.Deleted || !fence.InTerrain));
			Assert.Null(this._game.Get(() => Terrain.Instance.GetFence(site.X, site.Y)));
			this.AssertNoError();
		}

		[Fact]
		public void RepairTheWellThenAbandonAndTakeOverTheHouse()
		{
			this.InGame();
			Character leader = this.Controlled;
			this._game.Run(() => leader.SetRole(Role.None));
			this.OthersIdle(leader);
			this.SetCommandMode(false);
			this.Equip(leader, InputFunction.Weapon_Toolbox, typeof(Toolbox));
			House1 house = this.Find<House1>();
			Well well = this.Find<Well>();
			Community player = this._game.Get(() => leader.Community);
			int planks = this._game.Get(() => house.Inventory.CountItemsOfType(GameObjectType.WoodPlanks) + leader.Inventory.CountItemsOfType(GameObjectType.WoodPlanks));
			this._game.Run(() => well.TakeDamage(well.GetMaxDamage() * 0.3f, well.GetBoundingBoxCentre(), Vector3.Zero, false));
			Assert.True(this._game.Get(() => well.GetDamageFraction()) > 0f);

			// Repair: the leader takes on the role for the well, which holds no planks; he fetches
			// one from the house and hammers at the well until the damage is gone.
			this.StandFacing(leader, this._game.Get(() => well.Tile + new TerrainCoord(0, -1)), well);
			Assert.Equal(CursorAction.Repair, this.Cursor.GetAlternateAction());
			this.Alternate(false);
			Assert.Equal(Role.Repairing, this._game.Get(() => leader.Role));
			this._game.Run(() => Session.Instance.PlaySpeed = PlaySpeed.FastForwardx4);
			Assert.True(this._game.RunUntil(() => well.GetDamageFraction() <= 0f, 600), this._game.Get(() => "damage " + well.GetDamageFraction() + " " + GoalChain(leader) + " at " + leader.Tile.X + "," + leader.Tile.Y + " role " + leader.Role + " wood " + leader.Inventory.GetResourceOfType(ResourceType.Wood) + " anim " + leader.Animation + " " + AnimInfo(leader)));
			this._game.Run(() => Session.Instance.PlaySpeed = PlaySpeed.Normal);
			// Done, the leader gives up the role; planks were spent.
			Assert.Equal(Role.None, this._game.Get(() => leader.Role));
			Assert.True(this._game.Get(() => house.Inventory.CountItemsOfType(GameObjectType.WoodPlanks) + leader.Inventory.CountItemsOfType(GameObjectType.WoodPlanks)) < planks);

			TerrainCoord front = this._game.Get(() => new TerrainCoord(house.GetMinTile().X - 1, (house.GetMinTile().Y + house.GetMaxTile().Y) / 2));
			// Abandon: held AlternateAction gives the house up.
			this.StandFacing(leader, front, house);
			Assert.Equal(CursorAction.Abandon, this.Cursor.GetHoldAlternateAction());
			this.Alternate(true);
			Assert.Null(this._game.Get(() => house.GetCommunity()));

			// Take over: an abandoned building is captured back, with more planks hammered in.
			this._game.Frames(2);
			Assert.Equal(CursorAction.TakeOver, this.Cursor.GetAlternateAction());
			this.Alternate(false);
			Assert.Equal(Role.Capturing, this._game.Get(() => leader.Role));
			this._game.Run(() => Session.Instance.PlaySpeed = PlaySpeed.FastForwardx4);
			Assert.True(this._game.RunUntil(() => house.GetCommunity() == player, 600), this._game.Get(() => "capture " + house.GetCaptureFraction() + " " + GoalChain(leader) + " at " + leader.Tile.X + "," + leader.Tile.Y + " role " + leader.Role + " wood " + leader.Inventory.GetResourceOfType(ResourceType.Wood) + " anim " + leader.Animation + " " + AnimInfo(leader)));
			Assert.Equal(Role.None, this._game.Get(() => leader.Role));
			this._game.Run(() => Session.Instance.PlaySpeed = PlaySpeed.Normal);
			this.AssertNoError();
		}

		[Fact]
		public void OpenCloseAndLockTheGate()
		{
			this.InGame();
			Character leader = this.Controlled;
			FenceGate gate = this.Find<FenceGate>();
			this._game.Run(() => leader.SetRole(Role.None));
			TerrainCoord before = this._game.Get(() => gate.Tile + new TerrainCoord(0, -1));
			this.StandFacing(leader, before, gate);
			Assert.Equal(GateState.Closed, this._game.Get(() => gate.GateState));
			Assert.Equal(CursorAction.Open, this.Cursor.GetMainAction());
			this._game.Click(1);
			Assert.Equal(GateState.Open, this._game.Get(() => gate.GateState));

			this.StandFacing(leader, before, gate);
			Assert.Equal(CursorAction.Close, this.Cursor.GetMainAction());
			this._game.Click(1);
			Assert.Equal(GateState.Closed, this._game.Get(() => gate.GateState));

			// The community's own shut gate can be locked (AlternateAction), and is then offered
			// for unlocking.
			this.StandFacing(leader, before, gate);
			Assert.Equal(CursorAction.Lock, this.Cursor.GetAlternateAction());
			this.Alternate(false);
			Assert.Equal(GateState.Locked, this._game.Get(() => gate.GateState));
			this.StandFacing(leader, before, gate);
			Assert.Equal(CursorAction.Unlock, this.Cursor.GetAlternateAction());
			this.AssertNoError();
		}

		/// <summary>The player community's maize on the tile, if any.</summary>
		Maize Crop(TerrainCoord tile)
		{
			return this._game.Get(() => Terrain.Instance.GetPlant(tile.X, tile.Y));
		}

		[Fact]
		public void TheFarmerFillsTheCanWatersHarvestsAndPlants()
		{
			// The world's crops as they were made (the farmer's role tends them as time goes by).
			this.InGame(true);
			Community player = this._game.Get(() => Session.Instance.CommunityManager.PlayerCommunity);
			Character farmer = this._game.Get(() => player.Members.Find(m => m.Inventory.FindItemOfType(GameObjectType.WateringCan) != null));
			this._game.Run(() => farmer.SetRole(Role.None));
			this._game.Run(() => Session.Instance.Hud.TakeControl(farmer));
			Assert.Same(farmer, this.Controlled);
			this.SetCommandMode(false);
			this.Equip(farmer, InputFunction.Weapon_WateringCan, typeof(WateringCan));
			WateringCan can = (WateringCan)this._game.Get(() => farmer.EquipedItem);
			this._game.Run(() => can.Water = 0f);

			// Fill the can at the well.
			Well well = this.Find<Well>();
			this.StandFacing(farmer, this._game.Get(() => new TerrainCoord(well.Tile.X, well.GetMaxTile().Y + 1)), well);
			Assert.Equal(CursorAction.FillWateringCan, this.Cursor.GetMainAction());
			this._game.Click(1);
			this._game.Run(() => Session.Instance.PlaySpeed = PlaySpeed.FastForwardx4);
			Assert.True(this._game.RunUntil(() => can.Water > 0f && farmer.IsLeaderCommandFinished(), 300), "can not filled: " + this._game.Get(() => GoalChain(farmer)));
			this._game.Run(() => Session.Instance.PlaySpeed = PlaySpeed.Normal);

			// Water the young maize (the world's row: stages 0, 2, 4 and ripe from west to east);
			// watered, it grows as the clock runs.
			TerrainCoord row = new TerrainCoord(Terrain.DefaultSize / 2 - 14, Terrain.DefaultSize / 2 + 6);
			Maize young = this.Crop(row + new TerrainCoord(1, 0));
			float water = this._game.Get(() => can.Water);
			float moisture = this._game.Get(() => young.Moisture);
			float stage = this._game.Get(() => young.GrowthStage);
			this.StandFacing(farmer, young.Tile + new TerrainCoord(0, -1), young);
			Assert.Equal(CursorAction.WaterCrops, this.Cursor.GetMainAction());
			this._game.Click(1);
			this._game.Run(() => Session.Instance.PlaySpeed = PlaySpeed.FastForwardx4);
			Assert.True(this._game.RunUntil(() => young.Moisture > moisture && farmer.IsLeaderCommandFinished(), 300), "not watered: " + this._game.Get(() => GoalChain(farmer)));
			Assert.True(this._game.Get(() => can.Water) < water);
			Assert.True(this._game.RunUntil(() => young.GrowthStage > stage, 300), "not grown: " + this._game.Get(() => young.GrowthStage + " moisture " + young.Moisture));
			this._game.Run(() => Session.Instance.PlaySpeed = PlaySpeed.Normal);

			// Harvest the ripe one: its ears go into the farmer's inventory.
			Maize ripe = this.Crop(row + new TerrainCoord(3, 0));
			this.StandFacing(farmer, ripe.Tile + new TerrainCoord(0, -1), ripe);
			Assert.Equal(CursorAction.Harvest, this.Cursor.GetMainAction());
			this._game.Click(1);
			this._game.Run(() => Session.Instance.PlaySpeed = PlaySpeed.FastForwardx4);
			Assert.True(this._game.RunUntil(() => farmer.Inventory.CountItemsOfType(GameObjectType.EarOfCorn) > 0 && farmer.IsLeaderCommandFinished(), 300), "no corn: " + this._game.Get(() => GoalChain(farmer)));
			this._game.Run(() => Session.Instance.PlaySpeed = PlaySpeed.Normal);

			// The neighbours' ripe maize is stolen the same way.
			int corn = this._game.Get(() => farmer.Inventory.CountItemsOfType(GameObjectType.EarOfCorn));
			Maize theirs = this._game.Get(() => Session.Instance.MaizeManager.AllMaize.Find(m => m.CommunityId != player.Id));
			this.StandFacing(farmer, theirs.Tile + new TerrainCoord(0, -1), theirs);
			Assert.Equal(CursorAction.StealCrops, this.Cursor.GetMainAction());
			this._game.Click(1);
			Assert.True(this._game.RunUntil(() => farmer.Inventory.CountItemsOfType(GameObjectType.EarOfCorn) > corn && farmer.IsLeaderCommandFinished(), 300), "nothing stolen: " + this._game.Get(() => GoalChain(farmer)));

			// Farm (AlternateAction with the pointer on a crop in command mode): as a farmer, the
			// character tends the field on its own and plants the corn on free sand.
			int crops = this._game.Get(() => Session.Instance.MaizeManager.AllMaize.Count);
			this.PointAt(this._game.Get(() => young.GetBoundingBoxCentre()));
			Assert.True(this._game.RunUntil(() => Session.Instance.Hud.TargetObject is Maize, 30), "the target is " + this._game.Get(() => Session.Instance.Hud.TargetObject));
			Assert.Equal(CursorAction.Farm, this.Cursor.GetAlternateAction());
			this.Alternate(false);
			Assert.Equal(Role.Farmer, this._game.Get(() => farmer.Role));
			this._game.Run(() => Session.Instance.PlaySpeed = PlaySpeed.FastForwardx4);
			Assert.True(this._game.RunUntil(() => Session.Instance.MaizeManager.AllMaize.Count > crops, 1500), "nothing planted: " + this._game.Get(() => GoalChain(farmer) + " at " + farmer.Tile.X + "," + farmer.Tile.Y + " corn " + farmer.Inventory.CountItemsOfType(GameObjectType.EarOfCorn) + " can " + can.Water));
			this._game.Run(() => Session.Instance.PlaySpeed = PlaySpeed.Normal);
			this._game.Run(() => farmer.SetRole(Role.None));
			this.SetCommandMode(false);
			this.AssertNoError();
		}

		[Fact]
		public void BrainScanTheFarmer()
		{
			this.InGame();
			Community player = this._game.Get(() => Session.Instance.CommunityManager.PlayerCommunity);
			Character leader = this._game.Get(() => player.Leader);
			this._game.Run(() => Session.Instance.Hud.TakeControl(leader));
			this._game.Run(() => leader.Inventory.Add(leader, Item<BrainScanner>(1)));
			this.SetCommandMode(false);
			this.Equip(leader, InputFunction.Weapon_BrainScanner, typeof(BrainScanner));
			Character other = this._game.Get(() => player.Members.Find(m => m != leader));
			// Kept from its role's work (the farmer would walk off to the field).
			this._game.Run(() => other.SetRole(Role.None));
			TerrainCoord spot = this._game.Get(() => new TerrainCoord(Terrain.DefaultSize / 2 + 4, Terrain.DefaultSize / 2 - 6));
			this._game.Run(() => other.SetPosition(Terrain.Instance.GetTileCentrePos(spot + new TerrainCoord(0, 2))));
			this.StandFacing(leader, spot, other);
			Assert.Equal(CursorAction.BrainScan, this.Cursor.GetMainAction());
			this._game.Click(1);
			Hud hud = this.Hud;
			Assert.True(this._game.Get(() => hud.InfoScreen.Active));
			Assert.IsType<BrainScanPage>(this._game.Get(() => hud.InfoScreen.GetCurrentInfoFile().GetCurrentPage()));
			this._game.Press(InputFunction.Inventory);
			Assert.True(this._game.RunUntil(() => !hud.InfoScreen.Active, 120));
			this.AssertNoError();
		}

		[Fact]
		public void CommunityQuestAndMapPages()
		{
			this.InGame();
			Hud hud = this.Hud;
			this.SetCommandMode(false);
			this._game.Press(InputFunction.Community);
			Assert.True(this._game.Get(() => hud.InfoScreen.Active));
			InfoFile file = this._game.Get(() => hud.InfoScreen.GetCurrentInfoFile());
			Assert.IsType<CommunityPage>(this._game.Get(() => file.GetCurrentPage()));
			this._game.RunUntil(() => hud.InfoScreen.ActiveAndFullyTransitionedIn, 60);
			// A click on a member's name opens the member's file. The pointer is moved through the
			// X server, as a player moves it (the screen, fully in, gives the mouse back first).
			this._game.Frames(2);
			CharacterWidget member = this._game.Get(() => ItemsAndRolesJobTests.All(file.GetCurrentPage()).OfType<CharacterWidget>().First());
			this._game.Run(() => {
				Point p = GameImpl.Instance.GetScreenRect().Location + GameImpl.Instance.Window.ClientBounds.Location + member.GlobalCentre.ToPoint();
				GameDriver.Xdotool("mousemove " + p.X + " " + p.Y);
			});
			this._game.Frames(2);
			this._game.Click(1);
			this.AssertNoError();
			Assert.NotSame(file, this._game.Get(() => hud.InfoScreen.GetCurrentInfoFile()));
			Assert.Same(member.Character, this._game.Get(() => hud.InfoScreen.GetCurrentInfoFile().CurrentObject));
			this._game.Press(InputFunction.Community);
			Assert.True(this._game.RunUntil(() => !hud.InfoScreen.Active, 120));

			// The new game's two quests are listed; the main action makes the one selected current.
			this._game.Press(InputFunction.Quests);
			QuestPage quests = Assert.IsType<QuestPage>(this._game.Get(() => hud.InfoScreen.GetCurrentInfoFile().GetCurrentPage()));
			QuestWidget[] listed = this._game.Get(() => ((WidgetContainer)typeof(QuestPage).GetField("_list", Any).GetValue(quests)).Children.OfType<QuestWidget>().ToArray());
			Assert.Equal(2, listed.Length);
			QuestWidget other = listed.First(w => w.Quest != this._game.Get(() => StoryManager.Instance.CurrentQuest));
			this._game.RunUntil(() => hud.InfoScreen.ActiveAndFullyTransitionedIn, 60);
			this._game.Run(() => quests.Selected = other);
			this._game.Press(InputFunction.Menu_MainAction);
			Assert.Same(other.Quest, this._game.Get(() => StoryManager.Instance.CurrentQuest));
			this._game.Press(InputFunction.Quests);
			Assert.True(this._game.RunUntil(() => !hud.InfoScreen.Active, 120));

			// The map (the story's start allows orders): a click on it flies the camera there.
			this._game.Press(InputFunction.Map);
			Assert.Equal("MapPage", this._game.Get(() => hud.InfoScreen.GetCurrentInfoFile().GetCurrentPage().GetType().Name));
			this._game.Frames(10);
			this.MouseToCentre();
			this._game.Click(1);
			Assert.True(this._game.RunUntil(() => !hud.InfoScreen.Active, 120));
			Assert.True(this._game.Get(() => Session.Instance.GameCamera.FlyCam));
			this.SetCommandMode(false);
			this.AssertNoError();
		}

		[Fact]
		public void ANotificationOpensItsPageAndCloses()
		{
			this.InGame();
			Character leader = this.Controlled;
			Hud hud = this.Hud;
			this._game.Run(() => hud.NotificationManager.AddNotification(new CharacterNotification(leader, Skillset.HUD_LevelUp, "TEST", Skillset.HUD_LevelUp, CharacterPage.Type)));
			Assert.True(this._game.RunUntil(() => hud.NotificationManager.IsDisplayingNotification(), 30));
			this._game.Press(InputFunction.Inventory);
			Assert.True(this._game.Get(() => hud.InfoScreen.Active));
			Assert.True(this._game.RunUntil(() => !hud.NotificationManager.IsDisplayingNotification(), 60));
			this._game.Press(InputFunction.Inventory);
			Assert.True(this._game.RunUntil(() => !hud.InfoScreen.Active, 120));
			this.AssertNoError();
		}

		[Fact]
		public void PlayAndPauseSpeedKeys()
		{
			this.InGame();
			Session session = this._game.Get(() => Session.Instance);
			this.SetCommandMode(true);
			this.MouseToCentre();
			string keys = this._game.Get(() => "in window " + GameImpl.Instance.Input.CursorInWindow + " pad " + GameImpl.Instance.Input.IsUsingPad + " cheat " + (session.CheatMenu != null));
			this._game.Press(InputFunction.CommandMode_IncreasePlaySpeed);
			Assert.True(PlaySpeed.FastForwardx2 == this._game.Get(() => session.PlaySpeed), this._game.Get(() => "state " + GameImpl.Instance.GetState() + " finish " + session.WantFinish + " info " + session.Hud.InfoScreen.Active + " notif " + session.Hud.NotificationManager.IsDisplayingNotification() + " key " + GameImpl.Instance.Input.InputMappings[(int)InputFunction.CommandMode_IncreasePlaySpeed].Key) + " " + keys);
			this._game.Press(InputFunction.CommandMode_IncreasePlaySpeed);
			Assert.Equal(PlaySpeed.FastForwardx4, this._game.Get(() => session.PlaySpeed));
			this._game.Press(InputFunction.CommandMode_IncreasePlaySpeed);
			Assert.Equal(PlaySpeed.Normal, this._game.Get(() => session.PlaySpeed));

			// Slower from normal pauses: the world's clock stands still.
			this._game.Press(InputFunction.CommandMode_DecreasePlaySpeed);
			Assert.Equal(PlaySpeed.Paused, this._game.Get(() => session.PlaySpeed));
			TimeSpan time = this._game.Get(() => session.Time);
			this._game.Frames(5);
			Assert.Equal(time, this._game.Get(() => session.Time));
			this._game.Press(InputFunction.CommandMode_DecreasePlaySpeed);
			Assert.Equal(PlaySpeed.Normal, this._game.Get(() => session.PlaySpeed));
			this._game.Frames(2);
			Assert.True(this._game.Get(() => session.Time) > time);
			this.SetCommandMode(false);
			this.AssertNoError();
		}

		[Fact]
		public void TheEditorOpensTheWorldWithoutStoryOnceCheatsAreUnlocked()
		{
			this._game.ToTitleMenu();
			GameImpl game = this._game.Game;
			// Cheat mode comes with the L33T awardment (kept in memory only here).
			int progress = this._game.Get(() => Awardments.Instance.AwardmentInfo[(int)Awardment.L33T].Progress);
			try {
				this._game.SetCheatProgress(this._game.Get(() => Awardments.Instance.AwardmentInfo[(int)Awardment.L33T].Required));
				this._game.Choose("MENU_Editor");
				Assert.True(this._game.RunUntil(() => game.GetState() == GameState.RunningSession || game.ExceptionToHandle != null, 3000));
				this.AssertNoError();
				Assert.True(this._game.Get(() => Session.Instance.Editor));
				this._game.Frames(5);
				// In the editor the cursor only selects and takes control.
				Assert.Contains(this.Cursor.GetMainAction(), new[] { CursorAction.None, CursorAction.Control });
				this.AssertNoError();
			} finally {
				this._game.ToTitleMenu();
				this._game.SetCheatProgress(progress);
			}
		}
	}
}
