/*
 * Lists 31 personality traits numbered 0 to 30 in declaration order, so inserting or reordering
 * members shifts every later value.
 */
namespace CoreLib
{
	public enum PersonalityType
	{
		Compassionate = 0,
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
		LikesLiterature,
		Romantic,
		Conformist
	}
}
