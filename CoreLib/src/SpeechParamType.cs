/*
 * Enumerates 29 kinds of speech parameters, numbered 0 to 28 in declaration order.
 */
namespace CoreLib
{
	public enum SpeechParamType
	{
		SpeakerFirstName = 0,
		SpeakerSurname,
		TargetFirstName,
		TargetSurname,
		TargetNounColloquial,
		TargetSirOrMadam,
		TargetHimOrHer,
		PriceForSpeakerToBandageTarget,
		PriceToSellItemToTarget,
		PriceForHostage,
		SpeakerCommunityMeOrUs,
		SpeakerCommunityBoxerReadyToFight,
		/// <summary>
		/// The Wine entries hold values 12 to 17 and the Memory entries 18 to 28, each a contiguous
		/// run.
		/// </summary>
		WineAdjUpper,
		WineAdjLower,
		WineNoun,
		WineWith,
		WineDescPl,
		WineDescSing,
		MemoryActorName,
		MemoryObjectFirstName,
		MemoryObjectSurname,
		MemoryObjectHimOrHerself,
		MemoryObjectHimOrHer,
		MemoryObjectHisOrHer,
		MemoryObjectHeSheI,
		MemoryObjectFirstNamePossessive,
		MemoryObjectFirstNameActive,
		MemoryObjectPartner,
		MemoryObjectSibling
	}
}
