/*
 * Defines the shared base for inventory items: a stackable count with a traded portion, virtual
 * hooks that subclasses override for icon, weight, food, water, bandage and ammo behaviour, and
 * the info-screen logic that picks between eating, drinking, bandaging and equipping.
 * LoadEquipmentContent fills every static model and icon field and builds EquipmentOrderLookup, so
 * it has to run before any of those statics are read. Info-screen checks, prompt choice and use
 * all test the item in the same order: nutrition, then water, then bandage level, then
 * equippability. TakeMe splits a stack into a new object, moving traded units to the taken part
 * first, and Reflect persists both counters.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Text;
using CoreLib;


namespace ZombieApocalypse
{
    /// <summary>
    /// Abstract base for every carried item; concrete items supply weight and description text and
    /// override the virtual defaults below.
    /// </summary>
    public abstract class Equipment : GameObject
    {
        /// <summary>
        /// Equipped models are static and shared by every instance of a type; they stay null until
        /// LoadEquipmentContent runs.
        /// </summary>
        public static SkinnedModelWrapper PistolEquipedModel;
        public static SkinnedModelWrapper ShotgunEquipedModel;
        public static SkinnedModelWrapper AssaultRifleEquipedModel;
        public static SkinnedModelWrapper SniperRifleEquipedModel;
        public static SkinnedModelWrapper RPGEquipedLoadedModel;
        public static SkinnedModelWrapper RPGEquipedUnloadedModel;
        public static SkinnedModelWrapper MolotovCocktailEquipedModel;
        public static SkinnedModelWrapper WateringCanEquipedModel;
        public static SkinnedModelWrapper HammerEquipedModel;
        public static SkinnedModelWrapper BackpackBunnyEquipedModel;
        public static SkinnedModelWrapper BackpackMediumEquipedModel;
        public static SkinnedModelWrapper BackpackLargeEquipedModel;
        public static SkinnedModelWrapper CigaretteEquipedModel;
        public static SkinnedModelWrapper SyringeEquipedModel;
        public static SkinnedModelWrapper WaterBottleEquipedModel;
        /// <summary>
        /// Non-skinned wrappers, unlike the equipped models above; both are loaded with the same
        /// false flag.
        /// </summary>
        public static BasicModelWrapper RPGWarheadModel;
        public static BasicModelWrapper MolotovCocktailModel;
        /// <summary>
        /// Inventory icons, also static and shared, also null until LoadEquipmentContent runs.
        /// </summary>
        public static Texture2D PistolIcon;
        public static Texture2D PistolAmmoIcon;
        public static Texture2D ShotgunIcon;
        public static Texture2D ShotgunAmmoIcon;
        public static Texture2D AssaultRifleIcon;
        public static Texture2D AssaultRifleAmmoIcon;
        public static Texture2D SniperRifleIcon;
        public static Texture2D SniperRifleAmmoIcon;
        public static Texture2D RPGIcon;
        public static Texture2D RPGAmmoIcon;
        public static Texture2D MolotovCocktailIcon;
        public static Texture2D CrispsIcon;
        public static Texture2D CannedFoodIcon;
        public static Texture2D VodkaIcon;
        public static Texture2D RagIcon;
        public static Texture2D MatchesIcon;
        public static Texture2D GunFetishistMagazineIcon;
        public static Texture2D FarmingBookIcon;
        public static Texture2D ConstructionBookIcon;
        public static Texture2D MedicalBookIcon;
        public static Texture2D FitnessBookIcon;
        public static Texture2D CornIcon;
        public static Texture2D WateringCanIcon;
        public static Texture2D ToolboxIcon;
        public static Texture2D CementIcon;
        public static Texture2D ChickenWireIcon;
        public static Texture2D CorrugatedIronIcon;
        public static Texture2D WoodPlanksIcon;
        public static Texture2D BackpackBunnyIcon;
        public static Texture2D BackpackMeduimIcon;
        public static Texture2D BackpackLargeIcon;
        public static Texture2D GoldIcon;
        public static Texture2D ScalesIcon;
        public static Texture2D WaterBottleIcon;
        public static Texture2D Cash_1DollarBill_Icon;
        public static Texture2D Cash_100DollarBill_Icon;
        public static Texture2D TobyReedPhotoIcon;
        public static Texture2D KeyIcon;
        public static Texture2D InsulinIcon;
        public static Texture2D AntigenGreenIcon;
        public static Texture2D AntigenBlueIcon;
        public static Texture2D AntigenRedIcon;
        public static Texture2D BandagesIcon;
        public static Texture2D LocketIcon;
        public static Texture2D SilverLocketIcon;
        public static Texture2D PropellingChargeIcon;
        public static Texture2D WrapperIcon;
        public static Texture2D CorneliusHeadIcon;
        public static Texture2D NotepadIcon;
        public static Texture2D BatteryIcon;
        public static Texture2D FridgeIcon;
        public static Texture2D SolarPanelIcon;
        public static Texture2D SafflowerSeedsIcon;
        public static Texture2D BrainScannerIcon;
        public static Texture2D BibleIcon;
        public static Texture2D ClassicNovelIcon;
        public static Texture2D DetectiveNovelIcon;
        public static Texture2D RomanceNovelIcon;
        public static Texture2D SciFiNovelIcon;
        public static Texture2D TastefulEroticaNovelIcon;
        public static Texture2D CigarettesIcon;
        public static Texture2D ChocolatesIcon;
        public static Texture2D WineIcon;
        public static Texture2D BulletResistantVestIcon;


        /// <summary>
        /// Number of units in this stack; the constructor starts it at 1 and Reflect forces a
        /// loaded value of zero or less back to 1.
        /// </summary>
        private int _amount;
        /// <summary>
        /// How many of the _amount units are marked as traded; SetNewAmount, DebugSetTradedAmount
        /// and the negative path of IncrementAmount clamp it into the range 0 to _amount.
        /// </summary>
        private int _tradedAmount;


        /// <summary>
        /// Builds the order lookup first, then loads every static model and icon through the given
        /// content manager.
        /// </summary>
        public static void LoadEquipmentContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            // Stores each type's 1-based position so that 0, the array default, means the type is
            // not in EquipmentOrder; for example Gold at index 0 gets 1 and Pistol at index 3 gets
            // 4. If a type appears twice, its later position wins.
            for (int a = 0; a < EquipmentOrder.Length; ++a)
            {
                EquipmentOrderLookup[(int)EquipmentOrder[a]] = a + 1;
            }

            // RPG has separate loaded and unloaded equipped models; the other items have one each.
            PistolEquipedModel = new SkinnedModelWrapper(graphicsDevice, content, "Models\\Equipment\\colt1911a1_equiped");
            ShotgunEquipedModel = new SkinnedModelWrapper(graphicsDevice, content, "Models\\Equipment\\870_equiped");
            AssaultRifleEquipedModel = new SkinnedModelWrapper(graphicsDevice, content, "Models\\Equipment\\m16_equiped");
            SniperRifleEquipedModel = new SkinnedModelWrapper(graphicsDevice, content, "Models\\Equipment\\m21_equiped");
            RPGEquipedLoadedModel = new SkinnedModelWrapper(graphicsDevice, content, "Models\\Equipment\\rpg7_equiped_loaded");
            RPGEquipedUnloadedModel = new SkinnedModelWrapper(graphicsDevice, content, "Models\\Equipment\\rpg7_equiped_unloaded");
            MolotovCocktailEquipedModel = new SkinnedModelWrapper(graphicsDevice, content, "Models\\Equipment\\molotov_cocktail_equiped");
            WateringCanEquipedModel = new SkinnedModelWrapper(graphicsDevice, content, "Models\\Equipment\\WateringCan_equiped");
            HammerEquipedModel = new SkinnedModelWrapper(graphicsDevice, content, "Models\\Equipment\\Hammer_equiped");
            BackpackBunnyEquipedModel = new SkinnedModelWrapper(graphicsDevice, content, "Models\\Equipment\\Backpack_Bunny_equiped");
            BackpackMediumEquipedModel = new SkinnedModelWrapper(graphicsDevice, content, "Models\\Equipment\\Backpack_Medium_equiped");
            BackpackLargeEquipedModel = new SkinnedModelWrapper(graphicsDevice, content, "Models\\Equipment\\Backpack_Large_equiped");
            CigaretteEquipedModel = new SkinnedModelWrapper(graphicsDevice, content, "Models\\Equipment\\cigarette_equiped");
            SyringeEquipedModel = new SkinnedModelWrapper(graphicsDevice, content, "Models\\Equipment\\syringe_equiped");
            WaterBottleEquipedModel = new SkinnedModelWrapper(graphicsDevice, content, "Models\\Equipment\\water_bottle_equiped");
            RPGWarheadModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Equipment\\rpg7_warhead", false);
            MolotovCocktailModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Equipment\\molotov_cocktail", false);

            // Asset paths do not always match the field names (ShotgunIcon reads "870",
            // AssaultRifleIcon reads "m16"), so renaming a field does not change which asset is
            // loaded.
            PistolIcon = content.Load<Texture2D>("Textures\\Icons\\Pistol");
            PistolAmmoIcon = content.Load<Texture2D>("Textures\\Icons\\PistolAmmo");
            ShotgunIcon = content.Load<Texture2D>("Textures\\Icons\\870");
            ShotgunAmmoIcon = content.Load<Texture2D>("Textures\\Icons\\870ammo");
            AssaultRifleIcon = content.Load<Texture2D>("Textures\\Icons\\m16");
            AssaultRifleAmmoIcon = content.Load<Texture2D>("Textures\\Icons\\m16clip");
            SniperRifleIcon = content.Load<Texture2D>("Textures\\Icons\\m21");
            SniperRifleAmmoIcon = content.Load<Texture2D>("Textures\\Icons\\m21ammo");
            RPGIcon = content.Load<Texture2D>("Textures\\Icons\\rpg7");
            RPGAmmoIcon = content.Load<Texture2D>("Textures\\Icons\\rpg7warhead");
            MolotovCocktailIcon = content.Load<Texture2D>("Textures\\Icons\\molotov_cocktail");
            CrispsIcon = content.Load<Texture2D>("Textures\\Icons\\Crisps");
            CannedFoodIcon = content.Load<Texture2D>("Textures\\Icons\\CannedFood");
            VodkaIcon = content.Load<Texture2D>("Textures\\Icons\\vodka");
            RagIcon = content.Load<Texture2D>("Textures\\Icons\\rag");
            MatchesIcon = content.Load<Texture2D>("Textures\\Icons\\Matches");
            GunFetishistMagazineIcon = content.Load<Texture2D>("Textures\\Icons\\GunFetishistMagazine");
            FarmingBookIcon = content.Load<Texture2D>("Textures\\Icons\\FarmingBook");
            ConstructionBookIcon = content.Load<Texture2D>("Textures\\Icons\\ConstructionBook");
            MedicalBookIcon = content.Load<Texture2D>("Textures\\Icons\\MedicalBook");
            FitnessBookIcon = content.Load<Texture2D>("Textures\\Icons\\FitnessBook");
            CornIcon = content.Load<Texture2D>("Textures\\Icons\\Corn");
            WateringCanIcon = content.Load<Texture2D>("Textures\\Icons\\WateringCan");
            ToolboxIcon = content.Load<Texture2D>("Textures\\Icons\\Toolbox");
            CementIcon = content.Load<Texture2D>("Textures\\Icons\\Cement");
            ChickenWireIcon = content.Load<Texture2D>("Textures\\Icons\\ChickenWire");
            CorrugatedIronIcon = content.Load<Texture2D>("Textures\\Icons\\CorrugatedIron");
            WoodPlanksIcon = content.Load<Texture2D>("Textures\\Icons\\WoodPlanks");
            BackpackBunnyIcon = content.Load<Texture2D>("Textures\\Icons\\Backpack_Bunny");
            BackpackMeduimIcon = content.Load<Texture2D>("Textures\\Icons\\Backpack_Medium");
            BackpackLargeIcon = content.Load<Texture2D>("Textures\\Icons\\Backpack_Large");
            GoldIcon = content.Load<Texture2D>("Textures\\Icons\\Gold");
            ScalesIcon = content.Load<Texture2D>("Textures\\Icons\\Scales");
            WaterBottleIcon = content.Load<Texture2D>("Textures\\Icons\\WaterBottle");
            Cash_1DollarBill_Icon = content.Load<Texture2D>("Textures\\Icons\\Cash_1DollarBill");
            Cash_100DollarBill_Icon = content.Load<Texture2D>("Textures\\Icons\\Cash_100DollarBill");
            TobyReedPhotoIcon = content.Load<Texture2D>("Textures\\Icons\\TobyReedPhoto");
            KeyIcon = content.Load<Texture2D>("Textures\\Icons\\Key");
            InsulinIcon = content.Load<Texture2D>("Textures\\Icons\\Insulin");
            AntigenGreenIcon = content.Load<Texture2D>("Textures\\Icons\\Antigen_Green");
            AntigenBlueIcon = content.Load<Texture2D>("Textures\\Icons\\Antigen_Blue");
            AntigenRedIcon = content.Load<Texture2D>("Textures\\Icons\\Antigen_Red");
            BandagesIcon = content.Load<Texture2D>("Textures\\Icons\\Bandages");
            LocketIcon = content.Load<Texture2D>("Textures\\Icons\\Locket");
            SilverLocketIcon = content.Load<Texture2D>("Textures\\Icons\\SilverLocket");
            PropellingChargeIcon = content.Load<Texture2D>("Textures\\Icons\\PropellingCharge");
            WrapperIcon = content.Load<Texture2D>("Textures\\Icons\\Wrapper");
            CorneliusHeadIcon = content.Load<Texture2D>("Textures\\Icons\\CorneliusHead");
            NotepadIcon = content.Load<Texture2D>("Textures\\Icons\\Notepad");
            BatteryIcon = content.Load<Texture2D>("Textures\\Icons\\Battery");
            FridgeIcon = content.Load<Texture2D>("Textures\\Icons\\Fridge");
            SolarPanelIcon = content.Load<Texture2D>("Textures\\Icons\\SolarPanel");
            SafflowerSeedsIcon = content.Load<Texture2D>("Textures\\Icons\\SafflowerSeeds");
            BrainScannerIcon = content.Load<Texture2D>("Textures\\Icons\\BrainScanner");
            BibleIcon = content.Load<Texture2D>("Textures\\Icons\\Bible");
            ClassicNovelIcon = content.Load<Texture2D>("Textures\\Icons\\ClassicNovel");
            DetectiveNovelIcon = content.Load<Texture2D>("Textures\\Icons\\DetectiveNovel");
            RomanceNovelIcon = content.Load<Texture2D>("Textures\\Icons\\RomanceNovel");
            SciFiNovelIcon = content.Load<Texture2D>("Textures\\Icons\\SciFiNovel");
            TastefulEroticaNovelIcon = content.Load<Texture2D>("Textures\\Icons\\TastefulEroticaNovel");
            CigarettesIcon = content.Load<Texture2D>("Textures\\Icons\\Cigarettes");
            ChocolatesIcon = content.Load<Texture2D>("Textures\\Icons\\Chocolates");
            WineIcon = content.Load<Texture2D>("Textures\\Icons\\Wine");
            BulletResistantVestIcon = content.Load<Texture2D>("Textures\\Icons\\BulletResistantVest");
        }


        /// <summary>
        /// Does nothing; the static fields keep their references after this call.
        /// </summary>
        public static void UnloadEquipmentContent()
        {
        }


        /// <summary>
        /// A new item is a stack of one with no traded units.
        /// </summary>
        public Equipment()
        {
            _amount = 1;
        }


        public int Amount
        {
            get { return _amount; }
        }


        public int TradedAmount
        {
            get { return _tradedAmount; }
        }


        /// <summary>
        /// A positive increment leaves the traded count alone, so added units count as untraded. A
        /// negative one removes traded units first, never below zero: with amount 5 and traded 3,
        /// inc -2 gives traded 1 and amount 3. The amount itself is not clamped.
        /// </summary>
        public void IncrementAmount(int inc)
        {
            // When incrementing with a negative value, make sure traded amount doesn't go below zero.
            if (inc < 0)
            {
                _tradedAmount = Math.Max(0, _tradedAmount + inc);
            }

            _amount += inc;
        }


        /// <summary>
        /// Adds both counters from the other stack into this one; the other stack's own counters
        /// are left unchanged.
        /// </summary>
        public void CombineAmount(Equipment with)
        {
            _amount += with._amount;
            _tradedAmount += with._tradedAmount;
        }


        /// <summary>
        /// Replaces the count and caps traded to fit: with amount 2 and traded 4 the result is
        /// traded 2. Traded is only ever lowered here, never raised.
        /// </summary>
        public void SetNewAmount(int amount)
        {
            _amount = amount;
            _tradedAmount = Math.Min(_tradedAmount, _amount);
        }


        /// <summary>
        /// Marks the whole stack as traded and reports how many units were newly marked: with
        /// amount 5 and traded 2 the out value is 3 and traded becomes 5.
        /// </summary>
        public void SetTraded(out int amountMadeTraded)
        {
            amountMadeTraded = _amount - _tradedAmount;
            _tradedAmount = _amount;
        }

        /// <summary>
        /// Caps the value at the current amount but does not clamp negative input.
        /// </summary>
        public void DebugSetTradedAmount(int tradedAmount)
        {
            _tradedAmount = Math.Min(_amount, tradedAmount);
        }


        /// <summary>
        /// The virtual members below default to "no effect" values; each item subclass overrides
        /// only the ones that apply to it.
        /// </summary>
        public virtual SkinnedModelWrapper EquipedModel
        {
            get { return null; }
        }


        public virtual Texture2D Icon
        {
            get { return null; }
        }


        /// <summary>
        /// Default animation variation for items that don't override it.
        /// </summary>
        public virtual AnimationVariation AnimationVariation
        {
            get { return AnimationVariation.Default; }
        }


        /// <summary>
        /// Invalid means the item is not a resource unless a subclass says otherwise.
        /// </summary>
        public virtual ResourceType ResourceType
        {
            get { return ResourceType.Invalid; }
        }


        /// <summary>
        /// Default price is 0.
        /// </summary>
        public virtual float GetPrice()
        {
            return 0;
        }


        /// <summary>
        /// Stacks of the same type may merge by default.
        /// </summary>
        public virtual bool CanBeCombined()
        {
            return true;
        }


        /// <summary>
        /// Items can be destroyed by default.
        /// </summary>
        public virtual bool CanBeDestroyed()
        {
            return true;
        }


        /// <summary>
        /// Lock-on stays enabled unless a subclass returns true.
        /// </summary>
        public virtual bool DisableLockOn()
        {
            return false;
        }


        /// <summary>
        /// 0 leaves the holder's sight range unchanged.
        /// </summary>
        public virtual int GetSightRangeModifierWhenEquiped()
        {
            return 0;
        }


        /// <summary>
        /// A value above 0 makes the item edible in CanBeUsedFromInfoScreen, OnUsedFromInfoScreen
        /// and GetInfoScreenButtonPrompt.
        /// </summary>
        public virtual float GetNuitrition()
        {
            return 0;
        }


        /// <summary>
        /// A value above 0 makes the item drinkable in the same info-screen methods.
        /// </summary>
        public virtual float GetWater()
        {
            return 0;
        }


        /// <summary>
        /// -1 marks an item that is not a bandage; any value of 0 or more makes it usable as one,
        /// up to that level.
        /// </summary>
        public virtual int GetBandageLevel()
        {
            return -1;
        }


        /// <summary>
        /// Weight of the item, supplied by each concrete subclass.
        /// </summary>
        public abstract float GetWeight();


        /// <summary>
        /// Each subclass appends its own description text to the builder.
        /// </summary>
        public abstract void BuildDescriptionString(StringBuilder sb);


        /// <summary>
        /// Equippable only when a character is given and the item's type, cast to int, appears in
        /// EquipmentContainer.WeaponTypes.
        /// </summary>
        public virtual bool CanBeEquiped(Character character)
        {
            if (character == null)
            {
                return false;
            }

            if (Array.IndexOf(EquipmentContainer.WeaponTypes, (int)GetGameObjectType()) == -1)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// The bandage branch returns its result directly, so a bandage is never judged by
        /// CanBeEquiped. The usable level is capped by the character's Medicine skill: a level 3
        /// bandage with skill 1 checks for an unbandaged injury at level 1. The food and water
        /// checks do not read the character, but the bandage branch calls methods on it.
        /// </summary>
        public virtual bool CanBeUsedFromInfoScreen(Character character)
        {
            if (GetNuitrition() > 0.0f)
            {
                return true;
            }

            if (GetWater() > 0.0f)
            {
                return true;
            }

            if (GetBandageLevel() > -1)
            {
                return character.HasUnbandagedInjury(Math.Min(character.GetSkillLevelWithEffects(SkillType.Medicine), GetBandageLevel()));
            }

            if (CanBeEquiped(character))
            {
                return true;
            }

            return false;
        }


        public virtual bool CanBeReloaded(Character character)
        {
            return false;
        }


        /// <summary>
        /// Runs the same branch order as CanBeUsedFromInfoScreen. A diabetic character is refused
        /// food that gives more nutrition than their current hunger, except Chocolates; the refusal
        /// shows a message and returns false. Every other path returns true, including the equip
        /// path when Equip does nothing.
        /// </summary>
        public virtual bool OnUsedFromInfoScreen(Character character, EquipmentWidget widget)
        {
            if (GetNuitrition() > 0.0f)
            {
                if (GetNuitrition() > character.GetHunger() && character.HasDiabetes() && GetGameObjectType() != GameObjectType.Chocolates)
                {
                    Hud.Instance.InfoScreen.PushDialog(new MessageBox(GameImpl.Translate("HUD_NotHungry"), null));
                    return false;
                }
                else
                {
                    character.Eat(this, true);
                    // Consumption goes through the widget so it can deplete the used unit.
                    widget.OnUseDepletableEquipment();

                    // Complete eat quest if there's one for this level.
                    ActiveQuest quest = StoryManager.Instance.GetActiveQuest(StoryManager.Story.QuestsByDescriptionHash[QUEST_Eat]);
                    // The lookup returns null when the current level has no active eat quest.
                    if (quest != null)
                    {
                        quest.Complete();
                    }
                }
            }
            else if (GetWater() > 0.0f)
            {
                character.Drink(GetWater(), true);
                widget.OnUseDepletableEquipment();
            }
            else if (GetBandageLevel() > -1)
            {
                character.ApplyBandage(character, true, GetBandageLevel());
                widget.OnUseDepletableEquipment();
            }
            else
            {
                // Neither food, water nor bandage, so the item is equipped instead.
                Equip(character);
            }

            return true;
        }


        /// <summary>
        /// Does nothing when CanBeEquiped fails. When it succeeds it sets both the equipped item
        /// and the desired weapon type, and plays the cocking sound only for Gun subclasses.
        /// </summary>
        public void Equip(Character character)
        {
            Gun gun = this as Gun;

            if (CanBeEquiped(character))
            {
                character.EquipedItem = this;
                character.DesiredEquipedWeaponType = GetGameObjectType();

                if (gun != null)
                {
                    SoundManager.PlayMenuSound(SoundManager.GunCockSound);
                }
            }
        }


        /// <summary>
        /// Chooses Eat, Drink or Equip in that order and returns null when none applies; bandage
        /// items get no prompt from this method.
        /// </summary>
        public virtual ButtonPromptWidget GetInfoScreenButtonPrompt(Character character)
        {
            if (GetNuitrition() > 0.0f)
            {
                return Hud.Instance.ButtonPromptBar.BtnPromptEat;
            }

            if (GetWater() > 0.0f)
            {
                return Hud.Instance.ButtonPromptBar.BtnPromptDrink;
            }

            if (CanBeEquiped(character))
            {
                return Hud.Instance.ButtonPromptBar.BtnPromptEquip;
            }

            return null;
        }


        /// <summary>
        /// Uses the same diabetic-refusal condition as OnUsedFromInfoScreen, so the prompt is
        /// disabled in exactly the case where use would be refused.
        /// </summary>
        public virtual bool IsInfoScreenButtonPromptDisabled(Character character)
        {
            if (GetNuitrition() > character.GetHunger() && character.HasDiabetes() && GetGameObjectType() != GameObjectType.Chocolates)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Asking for the whole stack or more returns this object unchanged, and detaching it is
        /// left to the caller. Otherwise the stack is split and the new object receives the traded
        /// units this one gave up: with amount 5 and traded 4, taking 2 leaves 3 and 2 here and
        /// gives 2 and 2 to the new object; with traded 1, taking 2 leaves traded 0 here and gives
        /// the new object traded 1.
        /// </summary>
        public virtual Equipment TakeMe(int amount)
        {
            if (amount >= _amount)
            {
                return this;
            }
            else
            {
                // Traded count before the split; the difference after IncrementAmount is what the
                // new stack inherits.
                int tradedAmount = _tradedAmount;

                IncrementAmount(-amount);

                // Counters are set before Init so initialisation sees the split values.
                Equipment eq = GameObjectManager.Create(GetGameObjectType()) as Equipment;
                eq._amount = amount;
                eq._tradedAmount = tradedAmount - _tradedAmount;
                eq.Init();

                return eq;
            }
        }

        /// <summary>
        /// Items that are not guns or ammo hold no ammo.
        /// </summary>
        public virtual int GetAmmoCountOfType(AmmoType ammoType, bool includeAmmoInGuns)
        {
            return 0;
        }


        /// <summary>
        /// Default takes nothing, leaves requiredAmount unchanged and never asks to be deleted.
        /// </summary>
        public virtual int TakeAmmoOfType(AmmoType ammoType, ref int requiredAmount, out bool deleteMe)
        {
            deleteMe = false;
            return 0;
        }


        /// <summary>
        /// Adds no skill effects by default.
        /// </summary>
        public virtual void GetSkillEffects(List<SkillEffect> skillEffects)
        {
        }


        /// <summary>
        /// No carry weight change by default, whatever the fitness value.
        /// </summary>
        public virtual float GetCarryWeightEffect(int fitness)
        {
            return 0f;
        }


        /// <summary>
        /// Serialises the base fields, then the amount, then the traded count; the order of these
        /// calls matters.
        /// </summary>
        public override void Reflect(Reflector reflector)
        {
            base.Reflect(reflector);

            reflector.Add(ref _amount);

            // The traded count is registered through AddAfter with a fixed argument, unlike
            // _amount, which uses Add.
            reflector.AddAfter(ref _tradedAmount, 214);

            // A loaded stack of zero or fewer units becomes 1, the same value the constructor
            // uses.
            if (reflector.IsDeserialising && _amount <= 0)
            {
                _amount = 1;
            }
        }


        /// <summary>
        /// Ordering of item types; each type's position is published through EquipmentOrderLookup.
        /// Types not listed here get lookup value 0.
        /// </summary>
        private static GameObjectType[] EquipmentOrder = new GameObjectType[]
        {
            GameObjectType.Gold,
            GameObjectType.Cash_1DollarBill,
            GameObjectType.Cash_100DollarBill,
            GameObjectType.Pistol,
            GameObjectType.Shotgun,
            GameObjectType.AssaultRifle,
            GameObjectType.SniperRifle,
            GameObjectType.RPG,
            GameObjectType.MolotovCocktail,
            GameObjectType.PistolAmmo,
            GameObjectType.ShotgunShell,
            GameObjectType.AssaultRifleAmmo,
            GameObjectType.SniperRifleAmmo,
            GameObjectType.RPGAmmo,
            GameObjectType.Vodka,
            GameObjectType.Matches,
            GameObjectType.Rag,
            GameObjectType.Bandages,
            GameObjectType.Antigen_Green,
            GameObjectType.Antigen_Blue,
            GameObjectType.Antigen_Red,
            GameObjectType.Insulin,
            GameObjectType.BulletResistantVest,
            GameObjectType.BackpackBunny,
            GameObjectType.BackpackMedium,
            GameObjectType.BackpackLarge,
            GameObjectType.WaterBottle,
            GameObjectType.Crisps,
            GameObjectType.CannedFood,
            GameObjectType.EarOfCorn,
            GameObjectType.SafflowerSeeds,
            GameObjectType.WateringCan,
            GameObjectType.BrainScanner,
            GameObjectType.Toolbox,
            GameObjectType.WoodPlanks,
            GameObjectType.ChickenWire,
            GameObjectType.CorrugatedIron,
            GameObjectType.Cement,
            GameObjectType.Battery,
            GameObjectType.Fridge,
            GameObjectType.SolarCell,
            GameObjectType.GunFetishistMagazine,
            GameObjectType.FitnessBook,
            GameObjectType.ConstructionBook,
            GameObjectType.FarmingBook,
            GameObjectType.MedicalBook,
            GameObjectType.Bible,
            GameObjectType.ClassicNovel,
            GameObjectType.DetectiveNovel,
            GameObjectType.RomanceNovel,
            GameObjectType.SciFiNovel,
            GameObjectType.TastefulEroticaNovel,
            GameObjectType.Cigarettes,
            GameObjectType.Chocolates,
            GameObjectType.Wine,
            GameObjectType.TobyReedPhoto,
            GameObjectType.Locket,
            GameObjectType.SilverLocket,
            GameObjectType.PropellingCharge,
            GameObjectType.Wrapper,
            GameObjectType.DejadoCarParkKey,
            GameObjectType.GunStoreKey,
            GameObjectType.CactusSpringsPoliceStationKey,
            GameObjectType.BuckeyeHospitalKey,
            GameObjectType.CorpseValleyKey,
            GameObjectType.PequenoPharmacyKey,
            GameObjectType.LosCerosPrisonKey,
            GameObjectType.RedSandsHospitalKey,
            GameObjectType.JohnnyCaseyHouseKey,
            GameObjectType.BlackButteKey,
            GameObjectType.HollowRockFarmKey,
            GameObjectType.KnightsOfPurityCellKey,
            GameObjectType.GrandArmyCellKey,
            GameObjectType.MonkeyWrenchPharmacyKey,
            GameObjectType.FemaPrisonKey,
            GameObjectType.FelipeNotepad,
            GameObjectType.ClaraNotepad,
            GameObjectType.AlMartinNotepad,
        };
        /// <summary>
        /// Indexed by GameObjectType cast to int, so every type in EquipmentOrder must have a value
        /// below 155, or the loop in LoadEquipmentContent throws IndexOutOfRangeException.
        /// </summary>
        public static int[] EquipmentOrderLookup = new int[155];

        /// <summary>
        /// Computed once when the type is initialised, then used as the key into
        /// QuestsByDescriptionHash to find the eat quest.
        /// </summary>
        private static int QUEST_Eat = StringUtil.JenkinsHash("QUEST_Eat");
    }
}
