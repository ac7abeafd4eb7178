namespace ZombieApocalypse
{
    /// <summary>
    /// Deletion runs in order: None, then WantDelete when queued, then Deleted.
    /// </summary>
    public enum DeletionState
    {
        None,        // this object has not been queued for deletion
        WantDelete,  // this object has been queued for deletion
        Deleted,     // this object has been deleted
    }
}
