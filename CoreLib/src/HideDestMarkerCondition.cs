/*
 * Enumerates seven marker-hiding conditions, 0 to 6; None, being zero, is the default value.
 */
namespace CoreLib
{
	public enum HideDestMarkerCondition
	{
		None = 0,
		Dead,
		Voted,
		Built,
		HasWoodFence,
		HasWoodGate,
		FEMASurrendered
	}
}
