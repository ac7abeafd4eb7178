/*
 * Lists every kind of test a story Condition can make, each with an explicit integer value,
 * running without gaps from 0 to 182. Condition keeps one of these in its Type field.
 * Condition.TypeNames is filled from the member names through StringUtil.GetEnumNames, and
 * StringUtil.GetEnumNameHashes turns the same names into Jenkins hashes. So both the numbers and
 * the spellings carry meaning. Renumbering a member changes what an integer already stored as a
 * ConditionType means, and renaming one changes its name string and its hash. Blank lines only
 * group members visually and have no effect on the values.
 */
namespace CoreLib
{
    public enum ConditionType
    {
        /// <summary>
        /// Value 0 is also default(ConditionType), so a Condition whose Type was never set, such as
        /// new Condition() or a zeroed array element, reads as CharacterIsDead.
        /// </summary>
        CharacterIsDead = 0,
        CharacterIsDeadOrZombie = 1,
        CharacterIsSleeping = 2,
        ActorIsControllableByPlayer = 3,
        CommunityHasNFoodItems = 4,
        CommunityHasNDrinkItems = 5,
        CommunityHasNItemsOfType = 6,
        CommunityHasBackpack = 7,
        BuildingIsOccupiedByCommunity = 8,
        GameObjectHasNItemsOfType = 9,
        ActorHasNItemsOfType = 10,
        LikesGift = 11,

        /// <summary>
        /// Many tests come in Actor, Target and Character forms, as with ActorHasId and TargetHasId
        /// here. The prefix is part of the name, so each form is a separate value with its own name
        /// string and hash.
        /// </summary>
        ActorHasId = 12,
        TargetHasId = 13,
        TargetNameIsKnown = 14,
        CharacterNameIsKnown = 15,
        TargetBackgroundIsKnown = 16,
        ActorHasGold = 17,
        ActorHasBackpack = 18,
        CharacterHasBackpack = 19,

        ActorIsMemberOf = 20,
        TargetIsMemberOf = 21,
        CharacterIsMemberOf = 22,
        ActorAndTargetAreMembersOfSameCommunity = 23,

        VariableEquals = 24,
        VariableEqualsOrActorDoesNotHaveId = 25,
        /// <summary>
        /// A compound name like this one is still a single value. A Condition of this type holds
        /// one enum entry, not two separate ones.
        /// </summary>
        VariableEqualsAndCharacterIsDeadOrZombie = 26,
        VariableIsGreaterThanOrEqual = 27,

        ActorHasIdAndQuestIsActive = 28,
        QuestIsActive = 29,
        QuestIsDiscovered = 30,
        QuestIsCompleted = 31,
        QuestIsFailed = 32,
        QuestGroupIsFailed = 33,

        ActorHasWrinkles = 34,

        GateIsOpen = 35,

        CommunityMemberCount = 36,

        CharacterIsUsable = 37,

        ActorIsDirectControlled = 38,
        TargetIsDirectControlled = 39,
        ActorIsControlledCharacter = 40,
        TargetIsControlledCharacter = 41,

        ActorHasUnbandagedInjury = 42,
        ActorHasInjuryTargetCanBandage = 43,
        TargetHasUnbandagedInjury = 44,
        TargetHasInjuryActorCanBandage = 45,
        ActorCanAffordMedicalAttentionFromTarget = 46,

        ActorHasLegInjury = 47,
        ActorHasArmInjury = 48,
        ActorHasHeadInjury = 49,
        ActorHasTorsoInjury = 50,

        ActorHasInfectedInjury = 51,
        ActorHasInfectedInjuryGreenStrain = 52,
        ActorHasInfectedInjuryBlueStrain = 53,
        ActorHasInfectedInjuryRedStrain = 54,
        ActorHasInfectedInjuryWhiteStrain = 55,

        TargetHasInfectedInjury = 56,
        TargetHasInfectedInjuryGreenStrain = 57,
        TargetHasInfectedInjuryBlueStrain = 58,
        TargetHasInfectedInjuryRedStrain = 59,
        TargetInfectionProgression = 60,

        CharacterHasInfectedInjuryGreenStrain = 61,

        ActorHasAntigenForTarget = 62,
        ActorCanAffordItemFromTarget = 63,

        CharacterIsSelected = 64,
        CharacterIsInAGroup = 65,
        CharacterIsInACommunity = 66,

        BuildingOfTypeIsOnMarker = 67,
        CommunityHasBuildingOfType = 68,
        CommunityHasMaizePatch = 69,

        CommunityIntroductionHasStarted = 70,
        CommunityIsIntroduced = 71,

        CommunityIsAtWar = 72,

        IsLooter = 73,
        TargetIsLooter = 74,

        ScriptedMoveHasFinished = 75,
        ScriptedMoveHasSucceeded = 76,
      
        BuildingIsDestroyed = 77,

        RankEquals = 78,
        RoleEquals = 79,

        TargetHasVoted = 80,
        VoteMajorityAchieved = 81,

        AllSubQuestsAreComplete = 82,

        IsEmbargoLifted = 83,

        IsControlledCharacterOrFollower = 84,

        AreAllSubquestsCompleteExceptFollowYourHeart = 85,

        CharacterIsUsableAndApproves = 86,

        ActorIsMale = 87,
        ActorIsFemale = 88,
        TargetIsMale = 89,
        TargetIsFemale = 90,
        SameGender = 91,

        WantJoinCommunity = 92,
        WantLeaveCommunity = 93,

        ActorDistanceToTargetIsLessThan = 94,

        IsCharacterInTriggerZone = 95,

        TargetIsAmbient = 96,

        CommunityIsUnhygienic = 97,
        CommunityLacksSpace = 98,

        HasFood = 99,
        HasDrink = 100,
        HasGunWithAmmo = 101,

        IsBuilt = 102,

        ActorInjuryIsRemarkedOn = 103,
        ActorInfectionIsRemarkedOn = 104,
        TargetInjuryIsRemarkedOn = 105,
        TargetInfectionIsRemarkedOn = 106,

        TargetUnbandagedInjuryIsOlderThan = 107,
        TargetInfectedInjuryIsOlderThan = 108,

        IsShowingDialogueOptions = 109,

        TargetIsZombie = 110,

        TargetHasBeenAskedAboutKitWakeman = 111,

        ActorHasGoldForHostage = 112,

        IsBoxer = 113,
        IsBoxerReadyToFight = 114,
        TargetIsBoxer = 115,
        TargetIsKnownBoxer = 116,
        IsKnownBoxer = 117,

        HasEnoughGoldForBoxerWager = 118,

        CommunityHasAnyBoxersReadyToFight = 119,

        /// <summary>
        /// Spellings such as IsEquiped here and Detatched above are exactly what GetEnumNames
        /// returns and what GetEnumNameHashes hashes. Changing the spelling changes both the name
        /// string and the hash value.
        /// </summary>
        IsEquiped = 120,

        IsGatheringFrom = 121,
        IsGatheringResourceType = 122,

        IsAnyoneFarming = 123,

        WantToDeclareWar = 124,

        CommunityHasCeasedFire = 125,
        CommunityIsDefeated = 126,
        CommunityIsAtWarOrDefeated = 127,

        ActorBloodLoss = 128,
        ActorFatigue = 129,
        ActorHunger = 130,
        ActorThirst = 131,
        ActorSleepDeprivation = 132,
        ActorBloodSugar = 133,

        ActorInfectionProgression = 134,

        Compassionate = 135,
        Detatched = 136,
        Idealistic = 137,
        Cynical = 138,
        Intelligent = 139,
        Thick = 140,
        Friendly = 141,
        Withdrawn = 142,
        Loyal = 143,
        Fickle = 144,
        Bully = 145,
        Dominant = 146,
        Submissive = 147,
        Bold = 148,
        Nervous = 149,
        Sociopathic = 150,
        Enthusiastic = 151,
        Pretentious = 152,
        Weird = 153,
        Gay = 154,
        Religious = 155,
        Nerd = 156,
        Joker = 157,
        Smoker = 158,
        Alcoholic = 159,
        Chocoholic = 160,
        SexAddict = 161,
        Homophobic = 162,

        Strength = 163,
        Firearms = 164,
        Construction = 165,
        Farming = 166,
        Medicine = 167,

        Approval = 168,
        Respect = 169,

        ApprovalRespectAngleBetween = 170,
        ApprovalRespectAmountBetween = 171,
        ApprovalRespectAbsoluteSum = 172,

        CommunityApproval = 173,
        CommunityRespect = 174,

        CommunityApprovalRespectAngleBetween = 175,
        CommunityApprovalRespectAmountBetween = 176,

        MemoryType = 177,
        MemoryObjectIsMe = 178,
        MemoryApprovalBetween = 179,
        MemoryRespectBetween = 180,
        MemoryQuantityFactorBetween = 181,
        /// <summary>
        /// This is the highest value. A member appended after it leaves every existing value
        /// unchanged. One inserted earlier must either renumber the members that follow, changing
        /// their meaning as stored integers, or reuse a number, which gives one value two names.
        /// </summary>
        MemoryIsRecent = 182,
    };
}
