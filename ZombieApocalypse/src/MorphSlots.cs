namespace ZombieApocalypse
{
	/// <summary>
	/// Slots of CharacterAppearance.FaceMorphs driven while the game runs (expressions, speaking,
	/// blinking). The values are the matching FaceMorphChannel indices.
	/// </summary>
	public enum MorphSlots
	{
		Mouth0 = FaceMorphChannel.Expression_Mouth,
		Eyebrows0 = FaceMorphChannel.Expression_Eyebrows,
		MouthOpen = FaceMorphChannel.Speaking_MouthOpen,
		MouthOpenPursed = FaceMorphChannel.Speaking_MouthOpenPursed,
		Blink = FaceMorphChannel.Blinking,
	}
}
