using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// The caller's handle on an async asset load: isDone turns true on a later frame, with the
    /// bundle and the asset (null when only the bundle was asked for, or the load was aborted).
    /// </summary>
    public class AsyncAssetLoadOperationToken
    {
        public bool isDone;
        public AssetBundle bundle;
        public Object asset;
    }
}
