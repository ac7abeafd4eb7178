/*
 * Names each action a cursor can perform, in groups: movement and combat, conversation, taking
 * items, building, crops, object interactions, taking over or abandoning, following, and standing
 * orders with their cancels.
 */
namespace ZombieApocalypse
{
    public enum CursorAction
    {
        None,
        Control, // left-click
        GoTo,
        Attack,
        BuildHere,
        ExitBuilding,
        Kick,
        Escape,

        TalkTo,
        SkipConversation,
        TalkToInhabitant,

        Take,
        TakeEmpty,

        Build,
        ResumeBuilding,
        StopBuilding,
        Demolish,

        WaterCrops,
        Harvest,
        StealCrops,

        FillWateringCan,
        FillWaterBottle,
        Plant,
        BrainScan,
        Open,
        Close,
        Reload,
        Block,
        Lock,
        Unlock,
        Repair,

        TakeOver,
        Abandon,

        EnterBuilding,
        FollowMe,
        StopFollowingMe,

        Farm,
        Gather,
        SetGatherTarget,
        Guard,

        CancelGathering,
        CancelGuarding,
        CancelFarming,

        /// <summary>
        /// Count follows the last action, so it equals the number of actions.
        /// </summary>
        Count,
    }
}
