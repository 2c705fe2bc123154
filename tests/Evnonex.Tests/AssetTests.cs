using Evnonex;
using EvnonexHost;
using UnityEngine;
using Xunit;

namespace Evnonex.Tests
{
	public class AssetTests
	{
		[Fact]
		public void ABundleStaysLoadedUntilItsLastReferenceIsReleased()
		{
			TestGame.Start();
			for (int i = 0; i < 60 && !Boot.IsReady; i++)
				GameHost.Frames(1);
			Assert.True(Boot.IsReady);

			var manager = AssetManager.Shared;
			AssetPath path = "refcount-probe@probe";
			path.LoadAssetNow<GameObject>();
			path.LoadAssetNow<GameObject>();
			var bundle = manager.GetLoadedBundle(path.BundleName).bundle;

			manager.UnloadBundle(path.BundleNameHash);
			Assert.NotNull(manager.GetLoadedBundle(path.BundleName));
			Assert.True(bundle != null);

			manager.UnloadBundle(path.BundleNameHash);
			Assert.Null(manager.GetLoadedBundle(path.BundleName));
			Assert.True(bundle == null);
		}
	}
}
