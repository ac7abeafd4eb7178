namespace ZombieApocalypse
{
    /// <summary>
    /// What counts as arriving for a path search; the explicit values make each condition a stable
    /// integer.
    /// </summary>
    public enum AStarReachedGoalCondition
    {
        Exact = 0,         // the agent has to be exactly at the destination
        AdjacentTo = 1,    // to be adjacent to the destination
        WithinBounds = 2,  // to be within bounds of destination
        WithinRange = 3,   // to be within range of destination
        AsCloseAsPossible = 4, // to get as close as possible to the destination
        VisibleAndWithinRange = 5, // to get within range of the destination and get a line of sight
        TakeCover = 6, // move within range and out of sight of the destination
        Flee = 7, // acutally move out of range of the destination
    }
}
