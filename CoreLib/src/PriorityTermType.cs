/*
 * Enumerates priority term kinds numbered from 0 in declaration order.
 */
namespace CoreLib
{
	public enum PriorityTermType
	{
		ActorHasId = 0,
		ActorAndTargetAreMembersOfSameCommunity,
		ActorHasIdAndQuestIsNotCompleted,
		/// <summary>
		/// Compassionate through Homophobic reuse PersonalityType names but sit three higher
		/// (Compassionate is 3 here, 0 there), so mapping by integer needs that offset.
		/// </summary>
		Compassionate,
		Detatched,
		Idealistic,
		Cynical,
		Intelligent,
		Thick,
		Friendly,
		Withdrawn,
		Loyal,
		Fickle,
		Bully,
		Dominant,
		Submissive,
		Bold,
		Nervous,
		Sociopathic,
		Enthusiastic,
		Pretentious,
		Weird,
		Gay,
		Religious,
		Nerd,
		Joker,
		Smoker,
		Alcoholic,
		Chocoholic,
		SexAddict,
		Homophobic,
		Strength,
		Firearms,
		Construction,
		Farming,
		Medicine,
		Approval,
		Respect,
		Wrinkles,
		Const
	}
}
