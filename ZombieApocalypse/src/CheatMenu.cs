/*
 * Builds the in-game cheat menu as a chain of widget pages, each instance showing one page chosen
 * by its Mode. Populate rebuilds the page from scratch, first choosing the target object and then
 * stacking rows through AddButton, which grows the menu's Size as it goes. A deeper page is
 * another CheatMenu held in ChildMenu. While it exists, input, update and drawing go only to it,
 * and when it reports Finished the parent finalises it, drops it and repopulates itself. In the
 * three spawn modes Object is an uninitialised preview instead. HandleInput moves it to the
 * terrain under the cursor, DrawInWorld ghosts it white or red, and a click places it when
 * CanSpawnHere allows. The camera fly mode saved in the constructor is forced on while spawning
 * and restored in OnFinished.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Only the deepest menu in a ChildMenu chain is live. Every parent above it just forwards
	/// calls until the child finishes.
	/// </summary>
	public class CheatMenu : WidgetSelectionOwner
	{
		/// <summary>
		/// Set in the constructor and never reassigned by this class. Populate, HandleInput,
		/// Update, OnFinished and DrawInWorld all branch on it.
		/// </summary>
		public Mode		_mode;
		/// <summary>
		/// Every Populate reassigns this. Spawn modes get a newly built preview here. Other modes
		/// get the controlled character, or the HUD target while the fly cam is on.
		/// </summary>
		public TileObject	Object;
		/// <summary>
		/// While this is non-null, HandleInput, Update, Draw and DrawInWorld go to the child and
		/// this menu does nothing itself.
		/// </summary>
		public CheatMenu	ChildMenu;
		/// <summary>
		/// Set only by Back, DeleteObject and reaching a spawn limit. A parent menu's Update sees
		/// it, calls OnFinished and drops this menu.
		/// </summary>
		public bool		Finished = false;
		// These are used to spawn things in WMF
		public InfectionType	SpawnInfectionType;
		/// <summary>
		/// Dereferenced when a survivor is placed (AddMember) and handed to placed props and fences
		/// as their owner.
		/// </summary>
		public Community	SpawnCommunity;
		/// <summary>
		/// Created through Activator with its parameterless constructor in SpawnBuilding mode. It
		/// is also passed on to each button on the ChooseBuildingCommunity page.
		/// </summary>
		public Type		SpawnBuildingType;
		/// <summary>
		/// Captured each time the appearance page is populated. OnFinished compares against it so
		/// that only a gender change marks the session as cheated.
		/// </summary>
		private GenderType	_oldGender;
		/// <summary>
		/// Fly-cam state at construction. Update forces fly mode on during spawning, and OnFinished
		/// puts this value back.
		/// </summary>
		private bool		_oldFlyMode;

		/// <summary>
		/// Members up to CharacterSkills inspect or equip the current object. Members from
		/// ChooseInfectedStrain onward pick and place new characters and structures. Invalid is
		/// zero, the enum's default value.
		/// </summary>
		public enum Mode
		{
			Invalid = 0,
			// Model specific stuff
			Main,
			Inventory,
			Weapons,
			Backpacks,
			Food,
			Medical,
			SkillBooks,
			Gifts,
			Construction,
			CharacterAppearance,
			CharacterFaceShape,
			CharacterSkills,
			// WMF
			ChooseInfectedStrain,
			ChooseSurvivorCommunity,
			ChooseBuildingCommunity,
			ChooseBuildingType,
			ShantyTownBuildings,
			TownBuildings,
			Props,
			Vehicles,
			Vegetation,
			/// <summary>
			/// The three Spawn modes list no options. Their page is only a title while the preview
			/// follows the cursor.
			/// </summary>
			SpawnInfected,
			SpawnSurvivor,
			SpawnBuilding
		}

		/// <summary>
		/// Builds no widgets. Populate does that, and SetChild calls it for child menus.
		/// </summary>
		public CheatMenu(Mode mode)
		{
			_mode = mode;
			_oldFlyMode = Session.Instance.GameCamera.FlyCam;
		}

		/// <summary>
		/// Populating here means the child's Object and layout exist before its first Update or
		/// Draw. Passing null removes the child without running its OnFinished.
		/// </summary>
		public void SetChild(CheatMenu child)
		{
			ChildMenu = child;
			if (ChildMenu != null) ChildMenu.Populate();
		}

		/// <summary>
		/// Clears children and selection before anything else, so repeated calls never stack
		/// duplicate rows. Size.Y restarts at the border width, which puts the first row just
		/// inside the top border.
		/// </summary>
		public override void Populate()
		{
			DeleteAllChildren();
			Selected = null;
			Style = StyleType.OutlineAndBackground;
			LocalOffset = new Vector2(DefaultBorderWidth, DefaultBorderWidth);
			Size.Y = DefaultBorderWidth;

			// Spawning in WMF
			switch(_mode)
			{
			// Every Populate in a spawn mode builds a fresh preview. After a placement the placed
			// object stays in the world and a new preview follows the cursor.
			case Mode.SpawnInfected:
				Character infected = new Character();
				infected.Infection = SpawnInfectionType;
				infected.RandomiseAppearance();
				infected.TryStartAnimation(Animation.Idle1, Animation.CarryEquipment);
				Object = infected;
				break;
			case Mode.SpawnSurvivor:
				Character survivor = new Character();
				survivor.RandomiseAppearance();
				survivor.TryStartAnimation(Animation.Idle1, Animation.CarryEquipment);
				Object = survivor;
				break;
			case Mode.SpawnBuilding:
				// The as-cast turns a type that is not a TileObject into null rather than
				// throwing.
				Object = Activator.CreateInstance(SpawnBuildingType) as TileObject;
				Prop prop = Object as Prop;
				if (prop != null)
				{
					// Picks a random option in each variation group: Next(count) returns 0 to
					// count-1, so a group with 3 options gets 0, 1 or 2.
					foreach (KeyValuePair<string, List<string>> v in prop.Model.Variations)
						prop.SetVariation(v.Key, MathUtil.Rand.Next(v.Value.Count));
				}
				break;
			default:
				// The HUD target is used only when the fly cam is on and something is targeted.
				// Otherwise the controlled character stays.
				Object = Session.Instance.ControlledCharacter;
				if (Session.Instance.GameCamera.FlyCam && Hud.Instance.TargetObject != null)
					Object = Hud.Instance.TargetObject;
				break;
			}

			// Each case below sets title. Its width is needed after the switch to fit the close
			// button on the title row.
			WidgetText title = null;

			switch (_mode)
			{
			// The edit, skills and invincibility rows appear only for characters. Delete appears
			// only when CanDeleteObject allows it.
			case Mode.Main:
				title = new WidgetText(Object.GetDisplayNameString(), StyleType.Default);
				AddButton(title);

				if (Object is Character)
				{
					AddButton(new CheatButton(GameImpl.Translate("CHEAT_EditAppearance"), Mode.CharacterAppearance));
					AddButton(new CheatButton(GameImpl.Translate("CHEAT_EditSkills"), Mode.CharacterSkills));
					AddButton(new CheatButton(GameImpl.Translate("CHEAT_Invincible"), ToggleGodMode, GetGodMode));
				}
				if (CanDeleteObject())
					AddButton(new CheatButton(GameImpl.Translate("CHEAT_Delete"), DeleteObject));

				AddLineBreak();
				// Equipment spawning is offered only to model objects that can carry something. A
				// maximum weight of zero hides the row.
				if (Object is BasicModelObject && (Object as BasicModelObject).GetMaxInventoryWeight() > 0.0f)
					AddButton(new CheatButton(GameImpl.Translate("CHEAT_SpawnEquipment"), Mode.Inventory));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_SpawnInfected"), Mode.ChooseInfectedStrain));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_SpawnSurvivor"), Mode.ChooseSurvivorCommunity));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_SpawnBuildings"), Mode.ChooseBuildingType));
				AddLineBreak();
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_RevealMap"), ToggleRevealEntireMap, GetRevealEntireMapVal));
				// A slider from 0 to 24 in quarter-hour steps. SetTimeOfDay keeps the picked hour
				// by shifting the day's start offset.
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_TimeOfDay"), SetTimeOfDay, GetTimeOfDay, 0.25f, 0.0f, 24.0f));
				break;
			case Mode.Inventory:
				title = new WidgetText(GameImpl.Translate("CHEAT_SpawnEquipment"), StyleType.Default);
				AddButton(title);
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_Weapons"), Mode.Weapons));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_Backpacks"), Mode.Backpacks));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_Food"), Mode.Food));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_Medical"), Mode.Medical));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_SkillBooks"), Mode.SkillBooks));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_Gifts"), Mode.Gifts));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_Construction"), Mode.Construction));
				// Type.GetType with a namespace-qualified name searches the calling assembly and
				// the core library. A name that does not resolve gives null.
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Gold")));
				break;
			case Mode.Weapons:
				title = new WidgetText(GameImpl.Translate("CHEAT_Weapons"), StyleType.Default);
				AddButton(title);
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Pistol")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.PistolAmmo")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Shotgun")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.ShotgunShell")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.AssaultRifle")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.AssaultRifleAmmo")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.SniperRifle")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.SniperRifleAmmo")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.RPG")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.RPGAmmo")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.MolotovCocktail")));
				break;
			case Mode.Backpacks:
				title = new WidgetText(GameImpl.Translate("CHEAT_Backpacks"), StyleType.Default);
				AddButton(title);
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.BackpackBunny")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.BackpackMedium")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.BackpackLarge")));
				break;
			case Mode.Food:
				title = new WidgetText(GameImpl.Translate("CHEAT_Food"), StyleType.Default);
				AddButton(title);
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.WaterBottle")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Crisps")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.CannedFood")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.EarOfCorn")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.WateringCan")));
				break;
			case Mode.Medical:
				title = new WidgetText(GameImpl.Translate("CHEAT_Medical"), StyleType.Default);
				AddButton(title);
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Bandages")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.BulletResistantVest")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Antigen_Green")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Antigen_Blue")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Antigen_Red")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Insulin")));
				break;
			case Mode.SkillBooks:
				title = new WidgetText(GameImpl.Translate("CHEAT_SkillBooks"), StyleType.Default);
				AddButton(title);
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.GunFetishistMagazine")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.FitnessBook")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.ConstructionBook")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.FarmingBook")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.MedicalBook")));
				break;
			case Mode.Gifts:
				title = new WidgetText(GameImpl.Translate("CHEAT_Gifts"), StyleType.Default);
				AddButton(title);
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Cigarettes")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Chocolates")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Wine")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Bible")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.ClassicNovel")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.DetectiveNovel")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.RomanceNovel")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.SciFiNovel")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.TastefulEroticaNovel")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.BrainScanner")));
				break;
			case Mode.Construction:
				title = new WidgetText(GameImpl.Translate("CHEAT_Construction"), StyleType.Default);
				AddButton(title);
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Toolbox")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.WoodPlanks")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.ChickenWire")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Cement")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Rag")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Vodka")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Matches")));
				break;
			case Mode.CharacterAppearance:
				// Object is cast to Character without a check, so this page expects a character
				// target.
				title = new WidgetText(Object.GetDisplayNameString() + " " + GameImpl.Translate("CHEAT_EditAppearance"), StyleType.Default);
				AddButton(title);
				Character character = Object as Character;
				_oldGender = character.Appearance.Gender;
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_RandomiseAppearance"), character.RandomiseAppearance));
				// The female and male toggles share one row, so they are placed by hand instead of
				// through AddButton. Each is populated first so its size is known, then both are
				// put at the same Y, male to the right of female, and the height grows to the
				// row's bottom.
				Size.Y += SmallSpacing;
				CheatButton female = new CheatButton(GameImpl.Translate("CHEAT_Female"), SetFemale, GetFemale);
				CheatButton male = new CheatButton(GameImpl.Translate("CHEAT_Male"), SetMale, GetMale);
				AddChild(female);
				AddChild(male);
				female.Populate();
				female.LocalOffset = new Vector2(DefaultBorderWidth, Size.Y);
				male.Populate();
				male.LocalOffset = new Vector2(female.Right() + DefaultSpacing, Size.Y);
				Size.X = Math.Max(Size.X, female.Right() + DefaultBorderWidth);
				Size.Y = male.Bottom();
				// Each slider takes a step, a minimum and a maximum. Hat and clothes pass their
				// maximum as a delegate on the character rather than a constant.
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_SkinTone"), character.SetSkinTone, character.GetSkinTone, 0.1f, 0.0f, 7.0f));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_EyeColour"), character.SetEyeTone, character.GetEyeTone, 0.1f, 0.0f, 15.0f));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_Wrinkles"), character.SetWrinkles, character.GetWrinkles, 0.1f, 0.0f, 1.0f));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_HairColour"), character.SetHairTone, character.GetHairTone, 0.1f, 0.0f, 6.0f));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_FacialHair"), character.SetFacialHairTypef, character.GetFacialHairTypef, 1.0f, 0.0f, 9.0f));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_Hair"), character.SetHairModelf, character.GetHairModelf, 1.0f, 0.0f, 16.0f));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_HatColour"), character.SetHatVariationf, character.GetHatVariationf, 1.0f, 0.0f, character.GetMaxHatVariationf));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_Body"), character.SetBodyModelf, character.GetBodyModelf, 1.0f, 0.0f, 9.0f));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_Clothes"), character.SetClothingVariationf, character.GetClothingVariationf, 1.0f, 0.0f, character.GetMaxClothingVariationf));
				// Height scale moves in 0.01 steps between 0.8 and 1.1.
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_Height"), character.SetScale, character.GetScale, 0.01f, 0.8f, 1.1f));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_FaceShape"), Mode.CharacterFaceShape));
				break;
			case Mode.CharacterFaceShape:
				title = new WidgetText(Object.GetDisplayNameString() + " " + GameImpl.Translate("CHEAT_FaceShape"), StyleType.Default);
				AddButton(title);
				// Each row edits one face morph channel instead of calling a setter pair.
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_FaceGender"), FaceMorphChannel.Features_Gender));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_FaceFatness"), FaceMorphChannel.Features_Fatness));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_FaceFlatness"), FaceMorphChannel.Features_Flatness));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_FaceNoseShape"), FaceMorphChannel.Features_NoseShape));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_FaceEyeSeparation"), FaceMorphChannel.Features_EyesShape));
				break;
			case Mode.CharacterSkills:
				title = new WidgetText(Object.GetDisplayNameString() + " " + GameImpl.Translate("CHEAT_EditSkills"), StyleType.Default);
				AddButton(title);
				// Each row carries a SkillType and shares HUD label keys with the main interface.
				AddButton(new CheatButton(GameImpl.Translate("HUD_Strength"), SkillType.Strength));
				AddButton(new CheatButton(GameImpl.Translate("HUD_Firearms"), SkillType.Firearms));
				AddButton(new CheatButton(GameImpl.Translate("HUD_Construction"), SkillType.Construction));
				AddButton(new CheatButton(GameImpl.Translate("HUD_Farming"), SkillType.Farming));
				AddButton(new CheatButton(GameImpl.Translate("HUD_Medicine"), SkillType.Medicine));
				break;
			case Mode.ChooseInfectedStrain:
				title = new WidgetText(GameImpl.Translate("CHEAT_ChooseStrain"), StyleType.Default);
				AddButton(title);
				// Each strain button carries an InfectionType for the next page.
				AddButton(new CheatButton(GameImpl.Translate("HUD_GreenStrain"), InfectionType.Green));
				AddButton(new CheatButton(GameImpl.Translate("HUD_BlueStrain"), InfectionType.Blue));
				AddButton(new CheatButton(GameImpl.Translate("HUD_RedStrain"), InfectionType.Red));
				AddButton(new CheatButton(GameImpl.Translate("HUD_WhiteStrain"), InfectionType.Black));
				break;
			case Mode.ChooseSurvivorCommunity:
				title = new WidgetText(GameImpl.Translate("CHEAT_ChooseSurvivorCommunity"), StyleType.Default);
				AddButton(title);
				// Lists at most ten nearby eligible communities. Each button carries its community
				// and SpawnSurvivor as the next mode.
				List<CommunityDist> list = GetListOfCommunitiesSortedByDistance();
				foreach (CommunityDist cd in list)
					AddButton(new CheatButton(cd.Community.GetDisplayNameString(), cd.Community, Mode.SpawnSurvivor));
				break;
			case Mode.ChooseBuildingCommunity:
				title = new WidgetText(GameImpl.Translate("CHEAT_ChooseBuildingCommunity"), StyleType.Default);
				AddButton(title);
				List<CommunityDist> list2 = GetListOfCommunitiesSortedByDistance();
				foreach (CommunityDist cd in list2)
					AddButton(new CheatButton(cd.Community.GetDisplayNameString(), cd.Community, SpawnBuildingType, Mode.SpawnBuilding));
				break;
			case Mode.ChooseBuildingType:
				title = new WidgetText(GameImpl.Translate("CHEAT_ChooseBuildingType"), StyleType.Default);
				AddButton(title);
				// Each row opens a page of concrete types to place.
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_ShantyTownBuildings"), Mode.ShantyTownBuildings));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_Props"),		Mode.Props));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_Vegetation"),	Mode.Vegetation));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_Vehicles"),		Mode.Vehicles));
				AddButton(new CheatButton(GameImpl.Translate("CHEAT_TownBuildings"),	Mode.TownBuildings));
				break;
			case Mode.TownBuildings:
				title = new WidgetText(GameImpl.Translate("CHEAT_TownBuildings"), StyleType.Default);
				AddButton(title);
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Barracks")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Church")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Diner")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.GasStation")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.House1")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.House2")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.House3")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.OfficialBuilding")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Restaurant")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Store")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.WaterTower")));
				break;
			case Mode.ShantyTownBuildings:
				title = new WidgetText(GameImpl.Translate("CHEAT_ShantyTownBuildings"), StyleType.Default);
				AddButton(title);
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Barn")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Bunker")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Outhouse")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Pillbox")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Shack")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.WatchTower")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.ConcreteWatchTower")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Well")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.FenceGate")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.CorrugatedFenceGate")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Fence")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.CorrugatedFence")));
				break;
			case Mode.Props:
				title = new WidgetText(GameImpl.Translate("CHEAT_Props"), StyleType.Default);
				AddButton(title);
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Barrier")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Billboard")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.GasPump")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Lamp")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Sandbags")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Swing")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Crate")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.RoadSignSpeedLimit")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.TrashCanLarge")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.TrashCanMedium")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.TrashCanSmall")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.PicketFence")));
				break;
			case Mode.Vehicles:
				title = new WidgetText(GameImpl.Translate("CHEAT_Vehicles"), StyleType.Default);
				AddButton(title);
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.FordMustang")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.PickupTruck")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.Humvee")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.PoliceCar")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.ArmouredTruck")));
				break;
			case Mode.Vegetation:
				title = new WidgetText(GameImpl.Translate("CHEAT_Vegetation"), StyleType.Default);
				AddButton(title);
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.BarrelCactus")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.PearCactus")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.SaguaroCactus")));
				AddButton(new CheatButton(Type.GetType("ZombieApocalypse.YuccaWhipplei")));
				break;
			// Only a title is built here. HandleInput does the positioning and placement.
			case Mode.SpawnInfected:
				title = new WidgetText(GameImpl.Translate("CHEAT_SpawnInfected"), StyleType.Default);
				AddButton(title);
				break;
			case Mode.SpawnSurvivor:
				title = new WidgetText(GameImpl.Translate("CHEAT_SpawnSurvivor"), StyleType.Default);
				AddButton(title);
				break;
			case Mode.SpawnBuilding:
				title = new WidgetText(GameImpl.Translate("CHEAT_SpawnBuildings"), StyleType.Default);
				AddButton(title);
				break;
			}
			// Closes the layout with the bottom border.
			Size.Y += DefaultBorderWidth;

			// Widens every WidgetImage child, including the separators from AddLineBreak, to the
			// width reached after all rows, since each separator was created at the width current
			// when it was added.
			foreach (Widget child in Children)
			{
				if (child is WidgetImage)
					(child as WidgetImage).Size.X = Size.X;
			}

			// Added last so it can be right-aligned once the width is known. The width grows if
			// needed to fit border, title, button and border on one row: a border of 4, a title
			// 100 wide and a button 16 wide need at least 124, and the button then sits at x = 124
			// - 4 - 16 = 104.
			CheatMenuCloseButton closeButton = new CheatMenuCloseButton(GameImpl.Instance.LineHeight);
			Size.X = Math.Max(Size.X, DefaultBorderWidth + title.Size.X + closeButton.Size.X + DefaultBorderWidth);
			closeButton.LocalOffset = new Vector2(Size.X - DefaultBorderWidth - closeButton.Size.X, DefaultBorderWidth);
			AddChild(closeButton);
		}

		/// <summary>
		/// Stacks one widget below the previous one with a SmallSpacing gap, except for the first
		/// child. Populate runs before positioning so the widget's size is known, then width grows
		/// to its right edge plus border and height by its height.
		/// </summary>
		private void AddButton(Widget btn)
		{
			if (Children.Count > 0)
				Size.Y += SmallSpacing;
			AddChild(btn);
			btn.Populate();
			btn.LocalOffset = new Vector2(DefaultBorderWidth, Size.Y);
			Size.X = Math.Max(Size.X, btn.Right() + DefaultBorderWidth);
			Size.Y += btn.Size.Y;
		}

		/// <summary>
		/// Adds a one-pixel white rule at x = 0. Above it goes SmallSpacing plus DefaultSpacing,
		/// and below it DefaultSpacing. The rule has the menu's width at this moment, and Populate
		/// widens it afterwards.
		/// </summary>
		private void AddLineBreak()
		{
			Size.Y += SmallSpacing;
			Size.Y += DefaultSpacing;
			WidgetImage line = new WidgetImage(Widget.White, new Vector2(Size.X, 1.0f));
			line.LocalOffset = new Vector2(0.0f, Size.Y);
			AddChild(line);
			Size.Y += line.Size.Y;
			Size.Y += DefaultSpacing;
		}

		/// <summary>
		/// Pairs a community with the key used to order the spawn-community pages.
		/// </summary>
		struct CommunityDist
		{
			public Community	Community;
			public float		DistSq;	// Squared dist between the spawn point and the community's nearest building or member
		}

		// Returns up to ten non-ambient, non-psycho communities sorted in ascending order by the distance from
		// their nearest building or member to the spawn point at the camera focus.
		private List<CommunityDist> GetListOfCommunitiesSortedByDistance()
		{
			// Distances are measured from the tile under the camera focus, not from the cursor.
			TerrainCoord spawnPoint = Terrain.Instance.GetTileCoordForPos(Session.Instance.GameCamera.Focus);

			List<CommunityDist> l = new List<CommunityDist>();
			foreach (Community c in Session.Instance.CommunityManager.Communities)
			{
				// Ambient and psycho communities are left out, so a spawn can never join or be
				// owned by them.
				if (!c.IsAmbientCommunity() && c.CommunityType != CommunityType.Psycho)
				{
					CommunityDist cd = new CommunityDist();
					cd.Community = c;
					// Takes the smaller value, so a community ranks by whichever of its buildings
					// or members is closer. Squared distances order the same way as real ones.
					cd.DistSq = Math.Min(c.GetDistSqToNearestBuilding(spawnPoint), c.GetDistSqToNearestMember(spawnPoint));
					l.Add(cd);
				}
			}
			l.Sort(CommunitySorter);
			// Keeps the ten nearest and cuts the rest after sorting: from 14 candidates, indices
			// 10 to 13 are removed.
			int MaxItems = 10;
			if (l.Count > MaxItems)
				l.RemoveRange(MaxItems, l.Count - MaxItems);
			return l;
		}
		/// <summary>
		/// Orders by DistSq ascending. List.Sort is not stable, so communities at equal distance
		/// may appear in any order.
		/// </summary>
		private class SortCommunitiesByDistAscending : IComparer<CommunityDist>
		{
			int IComparer<CommunityDist>.Compare(CommunityDist a, CommunityDist b)
			{
				if (a.DistSq < b.DistSq)
					return -1;
				else if (a.DistSq > b.DistSq)
					return 1;
				else
					return 0;
			}
		}
		/// <summary>
		/// One shared instance is enough because the comparer holds no state.
		/// </summary>
		static SortCommunitiesByDistAscending CommunitySorter = new SortCommunitiesByDistAscending();

		/// <summary>
		/// Only a CheatButton selection reacts. Any other selected widget, such as the title text,
		/// is ignored.
		/// </summary>
		public override void Click()
		{
			CheatButton selected = Selected as CheatButton;
			if (selected != null)
				selected.OnClicked();
		}

		/// <summary>
		/// Only raises the flag. A parent CheatMenu's Update then runs OnFinished and removes this
		/// menu.
		/// </summary>
		public override void Back()
		{
			Finished = true;
		}

		/// <summary>
		/// Only the deepest child gets input. In spawn modes the camera takes movement input, the
		/// preview tracks the cursor and a click outside the menu places it. Other modes clear the
		/// camera's movement and rotation inputs before the base menu handling.
		/// </summary>
		public override bool HandleInput(Input input)
		{
			if (ChildMenu != null)
				return ChildMenu.HandleInput(input);

			switch (_mode)
			{
			case Mode.SpawnInfected:
			case Mode.SpawnSurvivor:
			case Mode.SpawnBuilding:
				Session.Instance.GameCamera.HandleMovementInput(input);

				Character character = Object as Character;
				Prop prop = Object as Prop;
				Gate gate = Object as Gate;
				BaseFence fence = Object as BaseFence;
				FixedSingleTileObject	singleTile	= Object as FixedSingleTileObject;

				// The preview moves only when the ray hits terrain. A hit on anything else leaves
				// it where it was.
				RaycastResult result = Session.Instance.RayCastFromPointOnScreen(input.CursorPosX, input.CursorPosY, 0);
				if (result.HitObject == Terrain.Instance)
				{
					// Characters take the exact hit point, props snap to the hit tile, and
					// single-tile objects are set through SetTileGhost. An object matching several
					// casts gets each matching call.
					if (character != null) 		character.SetPosition(result.GetHitPosition());
					if (prop != null)			prop.SetTile(result.Tile);
					if (singleTile != null)		singleTile.SetTileGhost(result.Tile);
				}

				// While the cursor is over the menu itself, rotation and placement are skipped, so
				// clicking a menu row does not also drop the object.
				if (!GlobalRect.Contains(input.CursorPos))
				{
					if (prop != null)
					{
						if (input.IsJustPressed(InputFunction.RotateBuildingAntiClockwise))
						{
							prop.RotateAnticlockwise();
							SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
						}
						if (input.IsJustPressed(InputFunction.RotateBuildingClockwise))
						{
							prop.RotateClockwise();
							SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
						}
					}

					if (input.IsJustPressed(InputFunction.Menu_Click) || input.IsJustPressed(InputFunction.Menu_MainAction))
					{
						// A click on a blocked spot spawns nothing but is still reported as
						// handled.
						if (CanSpawnHere())
						{
							// Init runs only at placement, so the preview is just drawn until the
							// player commits.
							Object.Init();
							if (_mode == Mode.SpawnInfected)
							{
								// Placed infected get the ambient zombie setup and a zombie goal,
								// and are marked as cheat spawns so Delete is offered for them.
								AmbientZombieSpawnPoint.SetupZombie(character);
								character.Goal = new ZombieGoal();
								character.SpawnedByCheatMenu = true;
							}
							else if (_mode == Mode.SpawnSurvivor)
							{
								// Survivors get the looter setup, a random name and personality,
								// and membership in SpawnCommunity, which must be non-null in this
								// mode.
								AmbientLooterSpawnPoint.SetupLooter(character, 0.25f, 5);
								character.SetRandomName();
								character.SetRandomPersonality();
								SpawnCommunity.AddMember(character);
								character.Goal = new SurvivorGoal();
								character.SpawnedByCheatMenu = true;
							}
							else if (_mode == Mode.SpawnBuilding)
							{
								// A prop takes the chosen community as owner and is marked
								// investigated. A fence that is not a prop takes the community and
								// reconnects to adjacent fences.
								if (prop != null)
								{
									prop.SetCommunity(SpawnCommunity);
									prop.Investigated = true;
									prop.SpawnedByCheatMenu = true;
								}
								else if (fence != null)
								{
									fence.SetCommunity(SpawnCommunity);
									fence.RecalcNeighbours();
								}
								if (gate != null)
								{
									// Now check this gate's neighbours
									gate.RecalcFenceNeighbours();
								}
								Terrain terrain = Terrain.Instance;
								// Grass clearing and the minimap rebuild both cover the object's
								// footprint from its minimum to its maximum tile.
								terrain.ClearGrass(Object.GetMinTile(), Object.GetMaxTile());
								terrain.BuildMinimap(Object.GetMinTile(), Object.GetMaxTile());
							}
							Session.Instance.Cheated = true;
							// The menu closes once CheatButton's spawn count for that kind of
							// object reaches its limit. Otherwise Populate builds the next
							// preview.
							if (Object is Prop && CheatButton.GetNumPropsSpawned() >= CheatButton.MaxPropsSpawned)
								Finished = true;
							else if (Object is Character && CheatButton.GetNumCharactersSpawned() >= CheatButton.MaxCharactersSpawned)
								Finished = true;
							else
								Populate();	// Repopulate the cheat menu to allow the player to see left over spawns
						}
						// Consumes the click whether or not anything was placed, so the base menu
						// never sees it.
						return true;
					}
				}
				break;
			default:
				// Clearing these each call stops the camera from moving on its own movement inputs
				// while a non-spawn page is open.
				Session.Instance.GameCamera.InputMoveHoriz = 0.0f;
				Session.Instance.GameCamera.InputMoveVert = 0.0f;
				Session.Instance.GameCamera.InputRotate = 0.0f;
				break;
			}

			// Spawn modes reach this too when no placement click happened, so menu navigation
			// still works while placing.
			return base.HandleInput(input);
		}

		/// <summary>
		/// Closes the chain from the bottom up: the deepest child runs OnFinished first, then each
		/// parent. Finished is not set.
		/// </summary>
		public void ForceClose()
		{
			if (ChildMenu != null)
			{
				ChildMenu.ForceClose();
				ChildMenu = null;
			}
			OnFinished();
		}

		/// <summary>
		/// Undoes a page's side effects when it closes. Appearance pages release the character's
		/// icons, and spawn pages restore the saved fly-cam state.
		/// </summary>
		public void OnFinished()
		{
			switch(_mode)
			{
			case Mode.CharacterAppearance:
				// The |= keeps any earlier cheat flag. Here only a gender change sets it, and
				// other appearance edits leave it alone.
				Session.Instance.Cheated |= ((Object as Character).Appearance.Gender != _oldGender);
				(Object as Character).ReleaseIcons();
				break;
			case Mode.SpawnInfected:
			case Mode.SpawnSurvivor:
			case Mode.SpawnBuilding:
				Session.Instance.GameCamera.SetFlyCamMode(_oldFlyMode, false);
				break;
			}
		}

		/// <summary>
		/// While a child is open only the child updates. When it reports Finished, this menu
		/// finalises it, drops it, repopulates so its rows show any changes, and then carries on
		/// with its own update in the same frame.
		/// </summary>
		public override void Update()
		{
			if (ChildMenu != null)
			{
				ChildMenu.Update();
				if (ChildMenu.Finished)
				{
					ChildMenu.OnFinished();
					ChildMenu = null;
					Populate();
				}
				else
					return;
			}


			// Auto-open inventory when selecting spawn equipment
			if (_mode == Mode.Inventory || _mode == Mode.Weapons || _mode == Mode.Backpacks || _mode == Mode.Food ||
				_mode == Mode.Medical || _mode == Mode.SkillBooks || _mode == Mode.Gifts || _mode == Mode.Construction)
			{
				// Equipment pages keep the info screen open on the target's page: the building
				// page for buildings, the character page otherwise. The stack is rebuilt only when
				// the screen is closed or shows another page type, so it is not reset every frame.
				Type pageType = Object is Building ? BuildingPage.Type : CharacterPage.Type;
				if (!Hud.Instance.InfoScreen.Active || Hud.Instance.InfoScreen.GetCurrentInfoFile().GetCurrentPage().GetType() != pageType)
				{
					if (!Hud.Instance.InfoScreen.Active)
						Hud.Instance.InfoScreen.OnActivate();
					Hud.Instance.InfoScreen.ClearDialogStack();
					Hud.Instance.InfoScreen.ClearStack();
					// For a character inside a building, the building's file is pushed first and
					// sits beneath the character's page on the stack.
					if (Object is Character && (Object as Character).InsideBuilding != null)
						Hud.Instance.InfoScreen.Push(InfoFile.Create((Object as Character).InsideBuilding));
					Hud.Instance.InfoScreen.Push(InfoFile.Create(Object as BasicModelObject, pageType));
				}
			}
			else if (Hud.Instance.InfoScreen.Active && !Hud.Instance.InfoScreen.WantClose)
			{
				SoundManager.PlayMenuSound(SoundManager.HudOffSound);
				Hud.Instance.InfoScreen.WantClose = true;
			}

			// Fly mode is forced on every frame while spawning. OnFinished restores the value
			// saved in the constructor.
			if (_mode == Mode.SpawnInfected || _mode == Mode.SpawnSurvivor || _mode == Mode.SpawnBuilding)
				Session.Instance.GameCamera.SetFlyCamMode(true, false);

			base.Update();
		}

		/// <summary>
		/// Only the deepest menu draws. Nothing is drawn while a dialog is on the info screen's
		/// dialog stack.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
		{
			if (ChildMenu != null)
			{
				ChildMenu.Draw(spriteBatch, offset, tint);
				return;
			}

			// Do not draw if a Dialog is on top of us
			if (Hud.Instance.InfoScreen.DialogStack.Count > 0)
				return;

			base.Draw(spriteBatch, offset, tint);
		}


		/// <summary>
		/// Spawn modes draw the preview at 75% opacity, tinted white where CanSpawnHere allows
		/// placement and red where it does not.
		/// </summary>
		public void DrawInWorld(ref DrawParams drawParams)
		{
			if (ChildMenu != null)
			{
				ChildMenu.DrawInWorld(ref drawParams);
				return;
			}

			if (_mode == Mode.SpawnInfected || _mode == Mode.SpawnSurvivor || _mode == Mode.SpawnBuilding)
				Object.DrawAsTransparent(ref drawParams, CanSpawnHere() ? new Vector4(1.0f, 1.0f, 1.0f, 0.75f) : new Vector4(1.0f, 0.0f, 0.0f, 0.75f));
		}

		/// <summary>
		/// Objects that are not BasicModelObject may always be deleted. Model objects only qualify
		/// if this menu spawned them, which protects objects created by the world.
		/// </summary>
		private bool CanDeleteObject()
		{
			BasicModelObject obj = Object as BasicModelObject;
			if (obj == null)
				return true;
			return obj.SpawnedByCheatMenu;
		}

		private void DeleteObject()
		{
			if (!CanDeleteObject())
				return;
			DeleteObjectStatic(Object);
			Finished = true;
			Session.Instance.Cheated = true;
		}

		/// <summary>
		/// Order matters here. Control first moves to another living member of the player
		/// community, then every character forgets the object, and a character is also removed from
		/// each community's threat lists. Only then is the object deleted.
		/// </summary>
		public static void DeleteObjectStatic(TileObject obj)
		{
			// Change current controlled char if needed
			if (Session.Instance.ControlledCharacter == obj)
				Session.Instance.ControlledCharacter = Session.Instance.CommunityManager.PlayerCommunity.GetNextLivingMember(Session.Instance.ControlledCharacter, false);
			foreach (Character ch in Session.Instance.CharacterManager.Characters)
				ch.DeleteMemoriesInvolving(obj);
			// Remove from any threats they were a member of
			if (obj is Character)
			{
				foreach (Community community in Session.Instance.CommunityManager.Communities)
				{
					foreach (Threat threat in community.Threats)
						threat.ThreatMembers.Remove(obj as Character);
				}
			}

			obj.Delete();
		}

		/// <summary>
		/// Object is cast without a check. Main adds this row only for characters.
		/// </summary>
		private void ToggleGodMode()
		{
			(Object as Character).God = !(Object as Character).God;
			Session.Instance.Cheated = true;
		}

		private bool GetGodMode()
		{
			return (Object as Character).God;
		}

		/// <summary>
		/// Flips the debug fog flag through its setter and marks the session as cheated.
		/// </summary>
		private void ToggleRevealEntireMap()
		{
			FogOfWar.SetDebugFogOfWarEnabled(!FogOfWar.DebugFogOfWarEnabled);
			Session.Instance.Cheated = true;
		}

		/// <summary>
		/// Reports on when debug fog is disabled, the inverse of the flag, so the row shows as
		/// ticked while the map is revealed.
		/// </summary>
		private bool GetRevealEntireMapVal()
		{
			return !FogOfWar.DebugFogOfWarEnabled;
		}

		/// <summary>
		/// Moves only the start-hour offset so that GetTimeOfDay returns the hour picked. With a
		/// 1200-second day and 1500 seconds elapsed, hourWithoutBias is 30. Choosing 8 sets the
		/// offset to -22, and GetTimeOfDay gives (30 - 22) % 24 = 8.
		/// </summary>
		private void SetTimeOfDay(float hour)
		{
			// First find out where we are without the start hour bias
			float hourWithoutBias = (float)Session.Instance.Time.TotalSeconds / Sun.DayLengthSecs * 24.0f;
			// Make sure we are setting this so GetTime will return the value passed into this function
			Sun.StartHourOfDay = hour - hourWithoutBias;
		}

		/// <summary>
		/// Elapsed session time converted to hours, plus the start offset, wrapped into 0 to 24 by
		/// the modulo.
		/// </summary>
		private float GetTimeOfDay()
		{
			return ((float)Session.Instance.Time.TotalSeconds / Sun.DayLengthSecs * 24.0f + Sun.StartHourOfDay) % 24.0f;
		}

		/// <summary>
		/// Picking a gender replaces the whole appearance with a random model of that gender, not
		/// just the gender field.
		/// </summary>
		private void SetMale() 			{ (Object as Character).Appearance = Character.ModelManager.PickRandom(GenderType.Male); }
		private void SetFemale() 		{ (Object as Character).Appearance = Character.ModelManager.PickRandom(GenderType.Female); }
		private bool GetMale() 			{ return ((Object as Character).Appearance.Gender == GenderType.Male); }
		private bool GetFemale() 		{ return ((Object as Character).Appearance.Gender == GenderType.Female); }
		private void RandomiseAppearance()	{ (Object as Character).RandomiseAppearance(); }

		/// <summary>
		/// A character only needs its own tile to be passable for every character radius. A
		/// structure needs each tile of its inclusive footprint to be passable, and the gap between
		/// the lowest and highest tile heights must stay within the cursor's building limit. For
		/// example, heights from 2.0 to 2.6 pass only if that limit is at least 0.6.
		/// </summary>
		public bool CanSpawnHere()
		{
			Terrain terrain = Terrain.Instance;

			// Simple test for characters
			Character character = Object as Character;
			if (character != null)
				return !terrain.IsImpassable(character.Tile.X, character.Tile.Y, CharacterRadius.Small | CharacterRadius.Medium | CharacterRadius.Large);

			// And a complex test for structures and props
			TerrainCoord minTile = Object.GetMinTile();
			TerrainCoord maxTile = Object.GetMaxTile();
			// Starting at opposite extremes lets the first tile set both bounds.
			float minHeight = float.MaxValue;
			float maxHeight = float.MinValue;
			// Check for impassable tiles
			for (int x = minTile.X; x <= maxTile.X; ++x)
			{
				for (int z = minTile.Y; z <= maxTile.Y; ++z)
				{
					if (terrain.IsImpassable(x, z, CharacterRadius.Small | CharacterRadius.Medium | CharacterRadius.Large))
						return false;
					minHeight = Math.Min(minHeight, terrain.GetTileMinHeight(x, z));
					maxHeight = Math.Max(maxHeight, terrain.GetTileMaxHeight(x, z));
				}
			}
			// Check for uneven ground
			return ((maxHeight - minHeight) <= Cursor.MaxTerrainHeightVariationForBuilding);
		}
	}
}
