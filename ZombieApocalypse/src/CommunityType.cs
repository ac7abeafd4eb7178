namespace ZombieApocalypse
{
    /// <summary>
    /// Count stays last and equals the number of community types.
    /// </summary>
    public enum CommunityType
    {
        Player,
        AmbientZombie, // a community for ambient wandering zombies
	    AmbientLooter, // a community for ambient wandering looters
        Normal, // general characters
        Looter,
        Psycho,
        HunterZombie, // an ambient zombie that has occasionally hunted down a survivor
        HunterLooter, // an ambient looter that has occasionally hunted down a survivor
        Intruders,
        Count,
    }
}
