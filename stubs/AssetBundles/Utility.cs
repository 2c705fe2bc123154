// Stand-in for AssetBundles.Manager.Utility (Unity's AssetBundle Manager sample): the platform
// folder name the game's asset-bundle manifest is stored under.
namespace AssetBundles.Manager
{
    public static class Utility
    {
        public static string GetPlatformName() => "Standalone";
    }
}
