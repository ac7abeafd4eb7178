/*
 * Lists every kind of game object: world entities such as terrain, communities and characters,
 * buildings and structures, weapons and ammo, food, books and other items, keys and notes,
 * vehicles, plants, spawn points and trigger zones, and visual effects such as muzzle flash,
 * blood, smoke and fire.
 */
namespace ZombieApocalypse
{
    public enum GameObjectType
    {
        /// <summary>
        /// Invalid is 0, the default of an unset field.
        /// </summary>
        Invalid,
        Terrain,
        Community,
        Character,

        /// <summary>
        /// Members have no explicit values, so each number depends on its position; inserting a
        /// member mid-list renumbers every later member, while adding one just before Count keeps
        /// them all.
        /// </summary>
        Bunker,

        BackpackMedium,
        BackpackLarge,
        Pistol,
        Shotgun,
        PistolAmmo,
        ShotgunShell,
        House1,

        ActiveQuest,

        AmbientZombieSpawnPoint,
        AmbientLooterSpawnPoint,
        TriggerZone,

        Crisps,
        MuzzleFlashEffect,
        BulletEffect,
        BloodEffect,
        SmokeEffect,

        QuestDestination,
        Marker,
        Fence,
        FordMustang,
        PickupTruck,
        BarrelCactus,
        PearCactus,

        WatchTower,

        AssaultRifle,
        AssaultRifleAmmo,
        SniperRifle,
        SniperRifleAmmo,
        RPG,
        RPGAmmo,
        MolotovCocktail,
        Vodka,
        Matches,
        Rag,
        /// <summary>
        /// RPGProjectile and MolotovCocktailProjectile are separate members from the RPG and
        /// MolotovCocktail items.
        /// </summary>
        RPGProjectile,
        Splosion,

        MolotovCocktailProjectile,
        FireEffect,
        FlammableLiquidPuddle,

        GunFetishistMagazine,

        DemolitionSmokeEffect,

        Billboard,

        House2,
        SaguaroCactus,
        YuccaWhipplei,
        Barrier,
        Well,
        Diner,

        House3,
        WaterTower,
        Store,
        Sandbags,
        SolarPanel,

        Swing,
        Barn,
        Outhouse,
        Pillbox,
        Shack,

        GasStation,
        GasPump,
        Lamp,
        CorrugatedFence,
        PicketFence,
        FenceGate,
        CorrugatedFenceGate,
        Church,
        Maize,
        EarOfCorn,
        WateringCan,
        Toolbox,
        Cement,
        ChickenWire,
        CorrugatedIron,
        WoodPlanks,
        BackpackBunny,
        Gold,
        WaterBottle,

        /// <summary>
        /// Cash comes in two denominations, each a separate object kind.
        /// </summary>
        Cash_1DollarBill,
        Cash_100DollarBill,
        
        RoadSignSpeedLimit,

        Sign,
        TobyReedPhoto,
        DejadoCarParkKey,
        DejadoWaterTowerKey,

        FarmingBook,
        FitnessBook,
        MedicalBook,
        ConstructionBook,

        Humvee,

        PoliceCar,

        Insulin,

        GunStoreKey,

        Antigen_Green,
        Antigen_Blue,
        Antigen_Red,

        Bandages,

        Locket,

        Restaurant,

        SignMcCoys,
        SignFatNeils,

        Barracks,
        OfficialBuilding,

        PropellingCharge,

        Wrapper,

        CactusSpringsPoliceStationKey,
        BuckeyeHospitalKey,

        CorpseValleyKey,

        SilverLocket,

        PequenoPharmacyKey,

        CorneliusHead,

        LosCerosPrisonKey,

        FelipeNotepad,
        ClaraNotepad,

        RedSandsHospitalKey,

        JohnnyCaseyHouseKey,

        ShootingTarget,

        Battery,
        Fridge,

        SolarCell,

        SafflowerSeeds,
        SolarPanelFridge,
        Safflower,

        BrainScanner,
        Bible,
        ClassicNovel,
        DetectiveNovel,
        RomanceNovel,
        SciFiNovel,
        TastefulEroticaNovel,

        Cigarettes,
        Chocolates,
        Wine,

        BlackButteKey,
        ArmouredTruck,

        HollowRockFarmKey,
        BunkerRubble,

        KnightsOfPurityCellKey,
        GrandArmyCellKey,
        MonkeyWrenchPharmacyKey,
        FemaPrisonKey,

        Town,

        Crate,

        TrashCanLarge,
        TrashCanMedium,
        TrashCanSmall,
        CannedFood,

        BulletResistantVest,

        CigaretteSmokeEffect,

        AlMartinNotepad,

        ConcreteWatchTower,

        /// <summary>
        /// Count equals the number of members before it.
        /// </summary>
        Count
    }
}
