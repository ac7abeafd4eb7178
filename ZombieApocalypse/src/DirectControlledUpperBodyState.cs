namespace ZombieApocalypse
{
    /// <summary>
    /// Upper-body action under direct control; None is zero.
    /// </summary>
    public enum DirectControlledUpperBodyState
    {
        None,
        Attack,
        Kick,
        Reload,
        Unequip, // change to pistol
        Equip, // change to shotgun
        Count
    }
}
