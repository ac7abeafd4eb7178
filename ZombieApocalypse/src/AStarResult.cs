namespace ZombieApocalypse
{
    /// <summary>
    /// State of a path search; None is the default zero value before any search starts.
    /// </summary>
    public enum AStarResult
    {
        None, // nothing
        Processing, // still looking for the target
        Success, // path found
        Fail // can't find the target
    }
}
