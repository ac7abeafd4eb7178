namespace ZombieApocalypse
{
	/// <summary>
	/// Base of the items that are planted as a crop. Holding one offers the Plant action (see
	/// Cursor), and EquipmentContainer.GetSeeds finds them.
	/// </summary>
	public abstract class Seeds : Equipment
	{
	}
}
