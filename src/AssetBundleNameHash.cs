namespace Evnonex
{
    /// <summary>
    /// A bundle's name with its hash (KyExtension.AnimatorHash of the name), the key AssetManager
    /// uses for bundles.
    /// </summary>
    public class AssetBundleNameHash : IClosable
    {
        public string bundleName;
        public int bundleNameHash;

        public virtual void Close()
        {
            this.bundleName = null;
            this.bundleNameHash = 0;
        }

        public override string ToString()
        {
            return bundleName;
        }
    }
}
