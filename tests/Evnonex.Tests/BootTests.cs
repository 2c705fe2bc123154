/*
 * Checks that starting the game through the host and running a few frames leaves it booted with
 * its data loaded.
 */
using Evnonex;
using Xunit;

namespace Evnonex.Tests
{
	public class BootTests
	{
		[Fact]
		public void TheHostsStartBootsTheGameAndFillsLocalDbAndVkDb()
		{
			TestGame.Start();
			EvnonexHost.GameHost.Frames(5);

			Assert.True(Boot.IsReady);
			Assert.True(LocalDB.Shared.CountAllData() > 0);
			Assert.NotNull("GREY@BOSS".GetKeyedModel<BossModel>());
			Assert.NotEmpty(VkDB.heroTable.defineMap);
			Assert.NotNull(VKGameSystem.Shared.userData);
		}
	}
}
