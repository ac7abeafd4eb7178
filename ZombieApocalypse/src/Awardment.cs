namespace ZombieApocalypse
{
    /// <summary>
    /// Achievements; Count stays last and equals the number of achievements.
    /// </summary>
    public enum Awardment
    {
        // kills
        L33T,  // headshot the enemy in the correct amount of time, twice, and don't get edged

        CompleteTheGame_Money, // game completed
        CompleteTheGame_Power,
        CompleteTheGame_Love,
        CompleteTheGame_ExtraLove,
        CompleteTheGame_Principles, // after using Alice, no ransom quests, no beggar quests, no waypoint-based looter encounters

        Complete_WhiteKnightsWithoutRansom,
        Complete_GrandArmyWithoutRansom,
        Complete_AllLooterQuests, // at least 4 looter recruits

        Recruit_ConnieReed, // recruit specific characters
        Recruit_BatJacobs, // recruit specific characters
        Recruit_JimGallager, // recruit specific characters
        Recruit_ALooter, // recruit any looter
        Recruit_AllFatNeils,
        Recruit_AllMcCoys,

        // crafting
        Craft_MolotovCocktail,
        Craft_Bandage,

        // construction
        Construct_Pillbox,
        Construct_ConcreteWatchTower,
        EncloseAnAreaWithFences,

        // exploration
        Find_BrainScanner,
        Find_ForgottenHeist,
        Find_AnniesLocket,
        Find_AllCrates,  // crate = all four crate parcel types (bulletproof vest, rag+molotov+vodka, repair kit+metal scrap+cement, molotov+ak47, )
        Find_AllInsulin,

        // respect & approval
        Maximum_Respect,
        Maximum_Approval,

        // Quests
        DeactivateHollowRockFarmIED,

        BurnDown10Buildings,
        BlowUp10Buildings,

        // misc
        WatchTowerLegshot,
        OneShotKillWhiteStrain,
        StarveThemOut,
        BareKnuckleChamp,
        Headshot10Enemies,
        LegshotCripple10Zombies,

        Recruit_AnyFortKohai,
        Recruit_AnySantaMaddalena,
        Recruit_AnyMcCoys,
        Recruit_AnyFatNeils,

        Count
    }
}
