using Evnonex;
using Keiwando.BigInteger;
using Xunit;

namespace Evnonex.Tests
{
	/// The currency gates of UserGameData: an unaffordable price is refused and the balance stays;
	/// an affordable one is taken.
	public class PaymentTests
	{
		static UserGameData StartUser(int souls, int cores)
		{
			TestGame.Start();
			var user = VKGameSystem.Shared.userData;
			user.souls = souls;
			user.cores = cores;
			return user;
		}

		[Fact]
		public void TryPaySoulsRefusesMoreThanTheBalanceAndTakesWhatIsAffordable()
		{
			var user = StartUser(100, 0);

			Assert.False(user.TryPaySouls((BigInteger)101));
			Assert.Equal((BigInteger)100, user.souls);

			Assert.True(user.TryPaySouls(100L));
			Assert.Equal((BigInteger)0, user.souls);
		}

		[Fact]
		public void TryPayCoresRefusesMoreThanTheBalanceAndTakesWhatIsAffordable()
		{
			var user = StartUser(0, 3);

			Assert.False(user.TryPayCores(4));
			Assert.Equal(3, user.cores);

			Assert.True(user.TryPayCores(3));
			Assert.Equal(0, user.cores);
		}

		[Fact]
		public void TryPaySoulAndCoresTakesNeitherWhenOneIsShort()
		{
			var user = StartUser(500, 2);

			Assert.False(user.TryPaySoulAndCores(3, 100));
			Assert.False(user.TryPaySoulAndCores(1, 501));
			Assert.Equal((BigInteger)500, user.souls);
			Assert.Equal(2, user.cores);

			Assert.True(user.TryPaySoulAndCores(2, 500));
			Assert.Equal((BigInteger)0, user.souls);
			Assert.Equal(0, user.cores);
		}
	}
}
