using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// The in-game jobs of moving, the camera, switching control, fighting, talking and follower
	/// orders, each played in a new game of the running program (GameDriver) with the keys a
	/// player presses. The mouse buttons can't be pressed on the test display, and the pointer is
	/// read back shifted from where the program centres it (so mouse look would see the same
	/// movement every frame), so, as on the controls page, the mouse functions are bound to keys
	/// for these tests: camera turning and body targeting to the number pad, MainAction, Fire and
	/// the command-mode main action to J, Aim to K, AlternateAction to L. In command mode the
	/// pointer is moved (PointAt). Each test puts the bindings back and leaves the program at its
	/// title menu.
	/// </summary>
	[Collection("Game")]
	[TestCaseOrderer("ZombieApocalypse.Tests.InWrittenOrder", "Tests")]
	public class CombatAndTalkJobTests : IDisposable
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
		readonly GameDriver _game;
		MappedInput[] _savedMappings;

		public CombatAndTalkJobTests(GameDriver game)
		{
			this._game = game;
		}

		public void Dispose()
		{
			this._game.Run(() => {
				HeldKeys.Clear();
				if (this._savedMappings != null)
					Array.Copy(this._savedMappings, this._game.Game.Input.InputMappings, this._savedMappings.Length);
				this._game.Game.IsFixedTimeStep = false;
				this._game.Game.MaxElapsedTime = TimeSpan.FromMilliseconds(500);
			});
			this._game.ToTitleMenu();
		}

		static List<Keys> HeldKeys
		{
			get { return (List<Keys>)typeof(Keyboard).GetField("_keys", Any).GetValue(null); }
		}

		void AssertNoError()
		{
			Exception e = this._game.Get(() => this._game.Game.ExceptionToHandle);
			Assert.True(e == null, e == null ? "" : e.ToString());
		}

		/// <summary>
		/// A new game from the title menu, run until it plays, with the mouse functions on keys.
		/// Returns the controlled character (the community's leader).
		/// </summary>
		Character NewGame()
		{
			this._game.ToTitleMenu();
			GameImpl game = this._game.Game;
			this._game.Run(() => {
				Input input = game.Input;
				this._savedMappings = (MappedInput[])input.InputMappings.Clone();
				input.SetInputMappingMouseButton(InputFunction.RotateCamera, MouseButtons.None);
				input.SetInputMappingMouseButton(InputFunction.Target, MouseButtons.None);
				input.SetInputMappingKey(InputFunction.MainAction, Keys.J);
				input.SetInputMappingKey(InputFunction.Fire, Keys.J);
				input.SetInputMappingKey(InputFunction.CommandMode_MainAction, Keys.J);
				input.SetInputMappingKey(InputFunction.Aim, Keys.K);
				input.SetInputMappingKey(InputFunction.AlternateAction, Keys.L);
				input.SetInputMappingKey(InputFunction.CommandMode_AlternateAction, Keys.L);
				// The game's own fixed frame time, as a desktop run has it: every update steps the
				// world by one frame, however long drawing takes here, and each step of the driver
				// is one update (no catching up).
				game.IsFixedTimeStep = true;
				game.MaxElapsedTime = game.TargetElapsedTime;
			});
			this._game.Play("MENU_NewGame");
			this._game.Frames(10);
			return this._game.Get(() => Session.Instance.ControlledCharacter);
		}

		Keys KeyOf(InputFunction function)
		{
			return this._game.Get(() => this._game.Game.Input.InputMappings[(int)function].Key);
		}

		void Down(params InputFunction[] functions)
		{
			foreach (InputFunction f in functions)
			{
				Keys key = this.KeyOf(f);
				this._game.Run(() => HeldKeys.Add(key));
			}
		}

		void Up(params InputFunction[] functions)
		{
			foreach (InputFunction f in functions)
			{
				Keys key = this.KeyOf(f);
				this._game.Run(() => HeldKeys.Remove(key));
			}
			this._game.Frames(1);
		}

		/// <summary>Holds the keys for the frames, then lets them go.</summary>
		void Hold(int frames, params InputFunction[] functions)
		{
			this.Down(functions);
			this._game.Frames(frames);
			this.Up(functions);
		}

		T Get<T>(Func<T> func)
		{
			return this._game.Get(func);
		}

		/// <summary>Stands c on the tile, facing the point.</summary>
		void Place(Character c, TerrainCoord tile, Vector2 face)
		{
			this._game.Run(() => {
				Vector3 pos = Terrain.Instance.GetTileCentrePos(tile);
				c.SetPosition(pos.X, pos.Z);
				float angle = MathUtil.GetAngleFromNormalizedDir(Vector2.Normalize(face - c.PosXZ));
				c.SetFacingAngle(angle);
				c.DesiredFacingAngle = angle;
			});
		}

		/// <summary>
		/// A zombie as the ambient spawns make them, the tiles north of c, hunting (with the zombie
		/// goal they get) or standing still; c stands on its tile facing it.
		/// </summary>
		Character ZombieAhead(Character c, int tiles, bool hunting)
		{
			TerrainCoord tile = this.Get(() => c.Tile);
			Character zombie = this.Get(() => {
				Character z = AmbientEnemySpawnPoint.CreateCharacter(tile + new TerrainCoord(0, -tiles), InfectionType.Green);
				AmbientZombieSpawnPoint.SetupZombie(z);
				z.Goal = hunting ? new ZombieGoal() : null;
				return z;
			});
			this.Place(c, tile, this.Get(() => zombie.PosXZ));
			return zombie;
		}

		static Vector2 Flat(Vector3 v)
		{
			return Vector2.Normalize(new Vector2(v.X, v.Z));
		}

		[Fact]
		public void WalkingAndSprintingMoveTheControlledCharacterWhereTheCameraLooks()
		{
			Character leader = this.NewGame();
			Session session = this.Get(() => Session.Instance);
			Vector2 forward = this.Get(() => Flat(session.GameCamera.Camera.Forward));
			Vector2 start = this.Get(() => leader.PosXZ);

			// Forward, the character walks at jogging pace, away from the camera, in its walk.
			this.Down(InputFunction.MoveForward);
			this._game.Frames(30);
			Assert.Equal(Character.JogSpeed, this.Get(() => leader.MovementSpeed));
			Assert.Equal(Animation.MoveForward, this.Get(() => leader.Animation));
			this.Up(InputFunction.MoveForward);
			Vector2 walked = this.Get(() => leader.PosXZ) - start;
			Assert.True(walked.Length() > 1.5f, "walked " + walked);
			Assert.True(Vector2.Dot(Vector2.Normalize(walked), forward) > 0.9f, "walked " + walked + ", camera forward " + forward);

			// With Sprint held it runs, faster.
			Vector2 before = this.Get(() => leader.PosXZ);
			this.Down(InputFunction.Sprint, InputFunction.MoveForward);
			this._game.Frames(30);
			Assert.True(this.Get(() => session.CanSprint()));
			Assert.Equal(Character.RunSpeed, this.Get(() => leader.MovementSpeed));
			this.Up(InputFunction.Sprint, InputFunction.MoveForward);
			Vector2 ran = this.Get(() => leader.PosXZ) - before;
			Assert.True(ran.Length() > walked.Length() * 1.5f, "ran " + ran + ", walked " + walked);

			// Let go, it stops.
			this._game.Frames(5);
			Assert.Equal(0f, this.Get(() => leader.MovementSpeed));
			this.AssertNoError();
		}

		[Fact]
		public void CommandModeFliesAndTurnsTheCameraAndBackItFollowsTheCharacterAgain()
		{
			Character leader = this.NewGame();
			GameCamera camera = this.Get(() => Session.Instance.GameCamera);
			Vector2 leaderAt = this.Get(() => leader.PosXZ);

			this.CommandMode();

			// The movement keys now fly the camera, not the character.
			Vector3 focus = this.Get(() => camera.Focus);
			Vector2 right = this.Get(() => Flat(camera.Camera.Right));
			this.Hold(10, InputFunction.MoveRight);
			Vector3 flown = this.Get(() => camera.Focus) - focus;
			Assert.True(Vector2.Dot(Flat(flown), right) > 0.9f, "flew " + flown + ", camera right " + right);
			Assert.Equal(leaderAt, this.Get(() => leader.PosXZ));

			// The mouse points, with mouse look bound: moved sideways, it does not turn the camera.
			this._game.Run(() => this._game.Game.Input.SetInputMappingMouseButton(InputFunction.RotateCamera, MouseButtons.Move));
			Vector2 forward = this.Get(() => Flat(camera.Camera.Forward));
			this.MovePointer(() => new Vector2(Session.MainViewport.Width * 0.7f, Session.MainViewport.Height / 2), () => true, "the right");
			Assert.Equal(forward, this.Get(() => Flat(camera.Camera.Forward)));
			this._game.Run(() => this._game.Game.Input.SetInputMappingMouseButton(InputFunction.RotateCamera, MouseButtons.None));

			// Z and X turn it.
			this.Hold(10, InputFunction.CommandMode_RotateCameraRight);
			Vector2 turned = this.Get(() => Flat(camera.Camera.Forward));
			Assert.True(Vector2.Dot(forward, turned) < 0.99f, "the camera did not turn: " + forward + " " + turned);

			// CommandMode again: back to direct control, and the camera goes back to the leader.
			this._game.Press(InputFunction.CommandMode);
			Assert.False(this.Get(() => camera.FlyCam));
			this._game.Frames(30);
			Assert.True(Vector2.Distance(this.Get(() => new Vector2(camera.Focus.X, camera.Focus.Z)), this.Get(() => leader.PosXZ)) < 0.5f);
			this.AssertNoError();
		}

		[Fact]
		public void TheControlKeysHandTheControlToAnotherMemberAndTheCameraFollows()
		{
			Character leader = this.NewGame();
			Session session = this.Get(() => Session.Instance);

			this._game.Press(InputFunction.ControlNext);
			Character other = this.Get(() => session.ControlledCharacter);
			Assert.True(leader != other, "the same");
			Assert.True(this.Get(() => session.CommunityManager.PlayerCommunity) == this.Get(() => other.Community), "not in the player community");
			this._game.Frames(30);
			Vector3 focus = this.Get(() => session.GameCamera.Focus);
			Assert.True(Vector2.Distance(new Vector2(focus.X, focus.Z), this.Get(() => other.PosXZ)) < 0.5f);

			// The keys move the new one; the leader stays.
			Vector2 leaderAt = this.Get(() => leader.PosXZ);
			Vector2 otherAt = this.Get(() => other.PosXZ);
			this.Hold(15, InputFunction.MoveForward);
			Assert.Equal(leaderAt, this.Get(() => leader.PosXZ));
			Assert.True(Vector2.Distance(otherAt, this.Get(() => other.PosXZ)) > 0.5f);

			this._game.Press(InputFunction.ControlPrevious);
			Assert.True(leader == this.Get(() => session.ControlledCharacter), "control did not go back to the leader");

			// With the other one following, the squad keys step from the leader to its follower and back.
			this._game.Run(() => other.Follow(leader));
			this._game.Press(InputFunction.ControlFollowersNext);
			Assert.True(other == this.Get(() => session.ControlledCharacter), "control did not go to the follower");
			this._game.Press(InputFunction.ControlFollowersPrevious);
			Assert.True(leader == this.Get(() => session.ControlledCharacter), "control did not go back to the squad's leader");
			this.AssertNoError();
		}

		[Fact]
		public void FightingAZombieChoosesAimsShootsReloadsKicksAndThrowsAMolotov()
		{
			Character leader = this.NewGame();
			Hud hud = this.Get(() => Hud.Instance);
			Character zombie = this.ZombieAhead(leader, 5, false);
			// A vest takes what its protection covers off a bullet's damage to the torso.
			float damage = 0.15f;
			this._game.Run(() => {
				BulletResistantVest vest = new BulletResistantVest();
				vest.Init();
				vest.Protection = 0.05f;
				zombie.Inventory.Add(zombie, vest);
				zombie.OnDamaged(leader, zombie, InjuryType.Bullet, SkillType.Firearms, ref damage, 0f, zombie.GetBoundingBoxCentre(), Vector3.Zero, Bone.spine2, Vector3.Zero, true, false, false);
			});
			Assert.Equal(0.1f, damage, 4);

			// Aim is held all through, as a player keeps it down in a fight: each frame of it is
			// direct-control input, so the character's minor AI does not take over halfway
			// through a swap of weapons or a reload (Character.CanBreakOutOfDirectControlForMinorAI).
			// It locks on to the zombie, and the legs can be aimed for with this skill.
			this.Down(InputFunction.Aim);
			this._game.Frames(2);
			Assert.True(zombie == this.Get(() => hud.TargetObject), "not locked on to the zombie: " + this.Get(() => hud.TargetObject));
			this.Hold(1, InputFunction.TargetLegs);
			Assert.Equal(TargettableBodyLocation.Legs, this.Get(() => hud.TargetBodyLocationToAimFor));

			// 1 takes the pistol out; it is empty, so it is loaded from the ammo carried.
			int carried = this.Get(() => PistolAmmoCarried(leader));
			this.Hold(1, InputFunction.Weapon_Pistol);
			Assert.True(this._game.RunUntil(() => leader.EquipedItem is Pistol && ((Gun)leader.EquipedItem).CurrentAmmo > 0, 180), "no loaded pistol: " + this.Describe(leader));
			Gun pistol = this.Get(() => (Gun)leader.EquipedItem);
			int loaded = this.Get(() => pistol.CurrentAmmo);
			Assert.Equal(carried - loaded, this.Get(() => PistolAmmoCarried(leader)));
			this.WaitForHandsFree(leader);

			// Fire shoots: one round less. Then the alternate action is to reload, and R fills it.
			this.Hold(1, InputFunction.Fire);
			Assert.True(this._game.RunUntil(() => pistol.CurrentAmmo == loaded - 1, 60), "no shot: " + this.Describe(leader));
			this.WaitForHandsFree(leader);
			Assert.Equal(CursorAction.Reload, this.Get(() => hud.Cursor.GetAlternateAction()));
			this.Hold(1, InputFunction.Reload);
			Assert.True(this._game.RunUntil(() => pistol.CurrentAmmo == loaded, 120), "no reload: " + this.Describe(leader));
			this.WaitForHandsFree(leader);

			// Close up the main action is a kick.
			this._game.Run(() => zombie.SetPosition(leader.PosXZ.X, leader.PosXZ.Y - 1.0f));
			this._game.Frames(2);
			Assert.Equal(CursorAction.Kick, this.Get(() => hud.Cursor.GetMainAction()));
			this.Hold(1, InputFunction.Kick);
			Assert.True(this._game.RunUntil(() => leader.Animation == Animation.Kick, 10), "no kick: " + this.Describe(leader));
			this.WaitForHandsFree(leader);

			// A Molotov cocktail: 6 takes it out, Fire throws it.
			this._game.Run(() => {
				zombie.SetPosition(leader.PosXZ.X, leader.PosXZ.Y - 6.0f);
				MolotovCocktail bottle = new MolotovCocktail();
				bottle.Init();
				leader.Inventory.Add(leader, bottle);
			});
			this.Hold(1, InputFunction.Weapon_MolotovCocktail);
			Assert.True(this._game.RunUntil(() => leader.EquipedItem is MolotovCocktail, 180), "no Molotov in hand: " + this.Describe(leader));
			this.WaitForHandsFree(leader);
			this.Hold(1, InputFunction.Fire);
			Assert.True(this._game.RunUntil(() => leader.Inventory.FindItemOfType(GameObjectType.MolotovCocktail) == null, 90), "not thrown: " + this.Describe(leader));
			this.Up(InputFunction.Aim);
			this.AssertNoError();
		}

		[Fact]
		public void ABittenCharacterEscapesWithTheMainAction()
		{
			Character leader = this.NewGame();
			Hud hud = this.Get(() => Hud.Instance);
			// Under direct control (Aim held) the character does not struggle free on its own.
			this.Down(InputFunction.Aim);
			Character zombie = this.ZombieAhead(leader, 2, true);
			Assert.True(this._game.RunUntil(() => leader.Reaction == Reaction.Bitten && leader.IsBeingBitten(), 600), "not bitten: " + this.Describe(leader) + ", zombie " + this.Describe(zombie));
			this.Up(InputFunction.Aim);
			this._game.Frames(2);
			Assert.Equal(Reaction.Bitten, this.Get(() => leader.Reaction));
			// The bite's wound raises the hint to bandage it.
			Assert.True(this._game.RunUntil(() => hud.HintManager.CurrentHint == Hint.NeedBandages, 120), "hint " + this.Get(() => hud.HintManager.CurrentHint + " injuries " + leader.Injuries.Count));
			// and the member-bitten notification, held back until the fight is over.
			Assert.Contains(Community.HUD_MemberBitten, this.Get(() => ((List<Notification>)typeof(NotificationManager).GetField("_notifications", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hud.NotificationManager)).Select(n => n._titleHash).ToList()));

			// The main action is to escape, and it frees the character.
			Assert.Equal(CursorAction.Escape, this.Get(() => hud.Cursor.GetMainAction()));
			Assert.False(this.Get(() => hud.Cursor.IsMainActionDisabled()));
			this.Hold(1, InputFunction.MainAction);
			Assert.Equal(Reaction.StruggleFree, this.Get(() => leader.Reaction));
			Assert.True(this._game.RunUntil(() => leader.InteractionCharacter == null, 120), "still held: " + this.Describe(leader));
			// The struggle's pose ends with its clip (the zombie, freed as well, may bite again).
			Assert.True(this._game.RunUntil(() => leader.Reaction != Reaction.StruggleFree, 120), "still struggling: " + this.Describe(leader));
			this.AssertNoError();
		}

		[Fact]
		public void TalkingToTheTraderGetsAReplyAndThePlayerChoosesTheAnswer()
		{
			Character leader = this.NewGame();
			Hud hud = this.Get(() => Hud.Instance);
			Character trader = this.FaceTheTrader(leader);

			// Facing the trader, the cursor offers to talk, with the story's opener.
			Assert.True(trader == this.Get(() => hud.TargetObject), "not facing the trader: " + this.Get(() => hud.TargetObject));
			Assert.Equal(CursorAction.TalkTo, this.Get(() => hud.Cursor.GetMainAction()));
			Assert.Equal("SPEECH_Hello", this.Get(() => GameImpl.Translate(hud.Cursor.GetSelectedSpeechOption().Speech.Hash)));

			// MainAction says it, and the trader answers.
			this.Hold(1, InputFunction.MainAction);
			Assert.True(this._game.RunUntil(() => trader.Speaking != null && GameImpl.Translate(trader.Speaking.Hash) == "SPEECH_HelloReply", 300), "no answer");

			// The player picks the reply to that answer, and the leader says it.
			Assert.True(this._game.RunUntil(() => hud.Cursor.GetMainAction() == CursorAction.TalkTo && !hud.Cursor.IsMainActionDisabled() && hud.Cursor.IsSelectedSpeechOptionEnabled() && GameImpl.Translate(hud.Cursor.GetSelectedSpeechOption().Speech.Hash) == "SPEECH_Goodbye", 300), "no reply to choose");
			// The reply list is drawn beside the leader: its pointer, left of the leader's eyes.
			this._game.Frames(15);
			Assert.True(this.Get(() => ReplyListPointerDrawn(leader)), "the reply list is not drawn");
			this.Hold(1, InputFunction.MainAction);
			Assert.True(this._game.RunUntil(() => leader.Speaking != null && GameImpl.Translate(leader.Speaking.Hash) == "SPEECH_Goodbye", 300), "the reply was not said: " + this.Get(() => leader.QueuedSpeeches.Count + " goal " + leader.Goal + " sub " + (leader.FindActiveGoal(GoalType.Conversation) as Conversation)?.SubGoal + " trader " + trader.Speaking + " " + (trader.FindActiveGoal(GoalType.Conversation) as Conversation)?.SubGoal + " cursor " + hud.Cursor.GetMainAction() + " " + this.Describe(leader)));
			this.AssertNoError();
		}

		[Fact]
		public void ReloadReloadsNextToSomeoneNotFighting()
		{
			Character leader = this.NewGame();
			this.Hold(1, InputFunction.Weapon_Pistol);
			Assert.True(this._game.RunUntil(() => leader.EquipedItem is Pistol && ((Gun)leader.EquipedItem).CurrentAmmo > 1, 180), "no loaded pistol: " + this.Describe(leader));
			Gun pistol = this.Get(() => (Gun)leader.EquipedItem);
			int loaded = this.Get(() => pistol.CurrentAmmo);
			this.WaitForHandsFree(leader);

			// A round short, facing the trader (not aiming), the cursor offers no reload; R reloads.
			this._game.Run(() => pistol.CurrentAmmo = loaded - 1);
			this.FaceTheTrader(leader);
			Assert.Equal(CursorAction.None, this.Get(() => Hud.Instance.Cursor.GetAlternateAction()));
			this.Hold(1, InputFunction.Reload);
			Assert.True(this._game.RunUntil(() => pistol.CurrentAmmo == loaded, 120), "no reload: " + this.Describe(leader));
			this.AssertNoError();
		}

		/// <summary>Stands c three tiles from the other community's trader, facing it; returns the trader.</summary>
		Character FaceTheTrader(Character c)
		{
			Character trader = this.Get(() => session().CommunityManager.Communities.First(o => o != session().CommunityManager.PlayerCommunity).Members.First(m => m.Trader));
			this.Place(c, this.Get(() => trader.Tile) + new TerrainCoord(0, 3), this.Get(() => trader.PosXZ));
			this._game.Frames(2);
			return trader;
		}

		/// <summary>
		/// Whether the scene shows the reply bubble's colour (a placeholder of one colour) on its
		/// pointer, which ends 32 pixels left of c's eyes.
		/// </summary>
		static bool ReplyListPointerDrawn(Character c)
		{
			Texture2D bubble = (Texture2D)typeof(SpeechBubble).GetField("Speech", Any).GetValue(null);
			Color[] want = new Color[1], seen = new Color[1];
			bubble.GetData(0, new Rectangle(0, 0, 1, 1), want, 0, 1);
			Vector2 at = Session.Instance.GameCamera.Camera.GetScreenPos(c.EyePosition) - new Vector2(32 + GameImpl.Instance.ConvertOldScreenInt(16), 0);
			GameImpl.Instance.EntireSceneRenderTarget.GetData(0, new Rectangle((int)at.X, (int)at.Y, 1, 1), seen, 0, 1);
			return want[0] == seen[0];
		}

		static object UpperBodyState(Character c)
		{
			return typeof(Character).GetField("_directControlledUpperBodyState", Any).GetValue(c);
		}

		/// <summary>Runs until c's hands and feet are done with what they were doing.</summary>
		void WaitForHandsFree(Character c)
		{
			Assert.True(this._game.RunUntil(() => UpperBodyState(c).ToString() == "None" && c.Animation != Animation.Kick, 300), "still busy: " + this.Describe(c));
		}

		string Describe(Character c)
		{
			return this.Get(() => "holding " + c.EquipedItem + ", wants " + c.DesiredEquipedWeaponType + ", goal " + c.Goal + ", AI " + c.AIOverridesControl()
				+ ", upper body " + c.UpperBodyAnimation + " " + UpperBodyState(c) + ", " + c.Animation + ", reaction " + c.Reaction
				+ ", cursor " + Hud.Instance.Cursor.GetMainAction() + "/" + Hud.Instance.Cursor.GetAlternateAction()
				+ ", direct " + c.DirectControlled + ", notification " + Hud.Instance.NotificationManager.IsDisplayingNotification() + ", speed " + Session.Instance.PlaySpeed + ", info " + Hud.Instance.InfoScreen.Active);
		}

		static int PistolAmmoCarried(Character c)
		{
			Ammo ammo = c.Inventory.GetAmmoOfType(AmmoType.Pistol);
			return ammo == null ? 0 : ammo.Amount;
		}

		static Session session()
		{
			return Session.Instance;
		}

		/// <summary>
		/// In command mode (where the pointer is free), moves the pointer to the point of the main
		/// view, frame by frame (as the camera settles), until found holds. The display reads
		/// the pointer back shifted by where the window first stood, so the offset seen is taken
		/// off.
		/// </summary>
		void MovePointer(Func<Vector2> at, Func<bool> found, string what)
		{
			Point offset = Point.Zero;
			bool ok = this.Get(() => {
				for (int i = 0; i < 60; i++)
				{
					Rectangle screen = this._game.Game.GetScreenRect();
					Point want = new Point((int)at().X + screen.X, (int)at().Y + screen.Y);
					Mouse.SetPosition(want.X - offset.X, want.Y - offset.Y);
					this._game.Frames(1);
					MouseState seen = Mouse.GetState();
					if (seen.Position == want && found())
						return true;
					offset += seen.Position - want;
				}
				return false;
			});
			Assert.True(ok, "the cursor is not on " + what + " but on " + this.Get(() => Hud.Instance.CursorRayCastResult.HitObject));
		}

		/// <summary>
		/// Command mode: the pointer to the middle of the view, away from the edges, which would
		/// scroll the view (the menus leave it in the window's corner).
		/// </summary>
		void CommandMode()
		{
			this._game.Press(InputFunction.CommandMode);
			Assert.True(this.Get(() => Session.Instance.GameCamera.FlyCam));
			this.MovePointer(() => new Vector2(Session.MainViewport.Width / 2, Session.MainViewport.Height / 2), () => true, "the middle");
		}

		/// <summary>Moves the pointer over the point of the world (see MovePointer) until found holds.</summary>
		void PointAt(Func<Vector3> where, Func<bool> found, string what)
		{
			this.MovePointer(() => Session.Instance.GameCamera.Camera.GetScreenPos(where()), found, what);
		}

		/// <summary>Points at the middle of c (see PointAt): the cursor is then on c.</summary>
		void PointAt(Character c)
		{
			this.PointAt(() => c.GetBoundingBoxCentre(), () => Hud.Instance.TargetObject == c, c.ToString());
		}

		[Fact]
		public void FollowMeStopFollowingAndGoToOrderTheCommunity()
		{
			Character leader = this.NewGame();
			Hud hud = this.Get(() => Hud.Instance);
			Character farmer = this.Get(() => session().CommunityManager.PlayerCommunity.Members.First(m => m != leader && m.GetRole() == Role.Farmer));

			// In command mode, on a member of the community, the alternate action is "follow me".
			this.CommandMode();
			this.PointAt(farmer);
			Assert.Equal(CursorAction.FollowMe, this.Get(() => hud.Cursor.GetAlternateAction()));
			this.Hold(1, InputFunction.CommandMode_AlternateAction);
			Assert.True(leader == this.Get(() => farmer.SquadLeader), "not following the leader");
			Assert.True(this.Get(() => leader.Followers.Contains(farmer)), "not among the followers");

			// Back in direct control the leader walks off, and the follower comes after.
			this._game.Press(InputFunction.CommandMode);
			Vector2 farmerAt = this.Get(() => farmer.PosXZ);
			this.Hold(90, InputFunction.MoveForward);
			Assert.True(this._game.RunUntil(() => Vector2.Distance(leader.PosXZ, farmer.PosXZ) < 6f, 300), "the follower fell behind");
			Assert.True(Vector2.Distance(farmerAt, this.Get(() => farmer.PosXZ)) > 3f, "the follower stayed");

			// The same button on a follower is "stop following me".
			this.CommandMode();
			this.PointAt(farmer);
			Assert.Equal(CursorAction.StopFollowingMe, this.Get(() => hud.Cursor.GetAlternateAction()));
			this.Hold(1, InputFunction.CommandMode_AlternateAction);
			Assert.True(this.Get(() => farmer.SquadLeader) == null, "still following");

			// The main action on open ground sends the controlled character there.
			Vector3 dest = this.Get(() => leader.Position - 6f * Session.Instance.GameCamera.Camera.Right);
			this.PointAt(() => dest, () => hud.Cursor.GetMainAction() == CursorAction.GoTo, "open ground");
			TerrainCoord tile = this.Get(() => hud.CursorRayCastResult.Tile);
			Func<float> toDest = () => Vector2.Distance(leader.PosXZ, Terrain.Instance.GetTileCentrePos(tile).ToXZ());
			float far = this.Get(toDest);
			this.Hold(1, InputFunction.CommandMode_MainAction);
			Assert.True(this._game.RunUntil(() => toDest() < 1.5f, 600), "from " + far + " to " + this.Get(toDest));
			this.AssertNoError();
		}
	}
}
