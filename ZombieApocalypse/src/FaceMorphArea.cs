namespace ZombieApocalypse
{
	/// <summary>
	/// Slots of CharacterAppearance.FaceMorphs that shape the head bones. The eye shape slot also
	/// tells the ethnicity (EyesChinese), and the flatness slot moves the face forward or back.
	/// </summary>
	public enum FaceMorphArea
	{
		Eyes = FaceMorphChannel.Features_EyesShape,
		Nose = FaceMorphChannel.Features_Flatness,
		Ethnicity = FaceMorphChannel.Features_EyesShape,
	}
}
