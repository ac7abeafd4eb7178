using System.Text;
using CoreLib;
using Xunit;

// The game's classes keep singletons (GameImpl, Session, Terrain, GameObjectManager), so the tests
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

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

		[Fact]
		public void NumbersBelowOneGetASingleLeadingZero()
		{
			Assert.Equal("0", new StringBuilder().AppendWithoutGarbage(0.3f, 0).ToString());
			Assert.Equal("1", new StringBuilder().AppendWithoutGarbage(0.999, 2).ToString());
			Assert.Equal("0.05", new StringBuilder().AppendWithoutGarbage(0.05f, 2).ToString());
		}
	}
}
