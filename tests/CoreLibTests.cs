using CoreLib;
using Xunit;

namespace ZombieApocalypse.Tests
{
	public class CoreLibTests
	{
		[Fact]
		public void JenkinsHashGivesTheTranslationKeysTheirHashes()
		{
			Assert.Equal(332075994, StringUtil.JenkinsHash("AWARDMENT_DESC_BareKnuckleChamp"));
			Assert.Equal(1941632797, StringUtil.JenkinsHash("AWARDMENT_DESC_BlowUp10Buildings"));
		}
	}
}
