using Evnonex;
using Keiwando.BigInteger;
using Xunit;

namespace Evnonex.Tests
{
	/// A price in souls and cores is refused whole when the cores are short: the souls stay.
	public class PaymentTests
	{
		[Fact]
		public void TryPaySoulAndCoresTakesNoSoulsWhenTheCoresAreShort()
		{
			TestGame.Start();
			var user = VKGameSystem.Shared.userData;
			user.souls = 500;
			user.cores = 2;

			Assert.False(user.TryPaySoulAndCores(3, 100));
			Assert.Equal((BigInteger)500, user.souls);
			Assert.Equal(2, user.cores);
		}
	}
}
