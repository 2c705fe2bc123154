using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// A loaded bundle and its reference count: the load that opens it holds the first reference,
    /// and the bundle is unloaded when the count reaches zero or its layer is dropped.
    /// </summary>
    public class AssetBundleContext : ReferenceCountObject
    {
        public AssetBundle bundle;
        public readonly int bundleNameHash;
        public int layerKey;

        public AssetBundleContext(AssetBundle bundle)
        {
            this.bundle = bundle;
            this.bundleNameHash = KyExtension.AnimatorHash(bundle.name);
        }

        /// <summary>
        /// Runs once from the last release and again from AssetManager, so the second call finds
        /// the bundle already unloaded.
        /// </summary>
        public override void Close()
        {
            if (bundle != null)
                bundle.Unload(false);
            bundle = null;
            base.Close();
        }
    }
}
