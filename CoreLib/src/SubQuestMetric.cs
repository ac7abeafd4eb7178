/*
 * Enumerates seven sub-quest metrics, from Buildings as 0 to FollowYourHeart as 6.
 */
namespace CoreLib
{
	public enum SubQuestMetric
	{
		Buildings = 0,
		PlantCrops,
		SkillLevels,
		RegionalThreats,
		CollectGold,
		Convince,
		FollowYourHeart,
	}
}
