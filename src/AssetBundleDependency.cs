namespace Evnonex
{
    /// <summary>
    /// A bundle and the bundles it needs, as the manifest lists them (direct and indirect).
    /// </summary>
    public class AssetBundleDependency : AssetBundleNameHash
    {
        public AssetBundleDependency[] dependencies;

        public override void Close()
        {
            dependencies?.CloseItems();
            dependencies = null;
            base.Close();
        }
    }
}
