namespace ZombieApocalypse
{
    /// <summary>
    /// Standing between the player and a community, from unknown to hostile.
    /// </summary>
    public enum CommunityRelationshipType
    {
        Unknown, // the community hasn't been encounterd and isn't known about
        Introducing, // the player has been introcuded to the community, and may trade with them
        Known, // the player knows about the community, but may not trade with them
        Ceasefire, // the player knows about the community, but violence is banned
        Hostile, // the player knows about the community, and they'll shoot you
    }
}
