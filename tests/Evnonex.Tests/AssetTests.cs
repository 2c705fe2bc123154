using Evnonex;
using EvnonexHost;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Evnonex.Tests
{
	public class AssetTests
	{
		class PathHolder
		{
			public AssetPath path;
		}

		[Fact]
		public void AssetPathParsesBundleResourceAndBareBundleForms()
		{
			AssetPath bundled = "home@HomeQuitUI";
			Assert.Equal("home", bundled.BundleName);
			Assert.Equal("HomeQuitUI", bundled.AssetName);
			Assert.Equal(Animator.StringToHash("home"), bundled.BundleNameHash);
			Assert.Equal("home@HomeTipUI", bundled.MakeSameBundlePath("HomeTipUI").ToString());

			var resource = "@UI/VirtualPad".ToAssetPath();
			Assert.Null(resource.BundleName);
			Assert.Equal("UI/VirtualPad", resource.AssetName);

			var room = (AssetPath)"scene-cforest-boss";
			Assert.Equal("scene-cforest-boss", room.BundleName);
			Assert.Null(room.AssetName);

			var read = JsonConvert.DeserializeObject<PathHolder>("{\"path\":\"@Fx/guard+fx\"}");
			Assert.Equal("Fx/guard+fx", read.path.AssetName);
			Assert.Equal("{\"path\":\"@Fx/guard+fx\"}", JsonConvert.SerializeObject(read));
		}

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
