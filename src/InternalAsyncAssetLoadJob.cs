using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// One async load of AssetManager: the bundle from file when it is not loaded yet, then the
    /// requested asset once the bundle's dependencies are loaded too. Requests for a bundle that
    /// is still loading ride on its job as child jobs. The job runs as coroutines of the
    /// AssetManager, which closes it once it is done.
    /// </summary>
    public class InternalAsyncAssetLoadJob : IClosable
    {
        public AssetManager.LoadAssetRequest request;

        AssetBundle bundle;
        AssetBundleCreateRequest bundleLoading;
        AsyncAssetLoadOperationToken token;
        LinkedList<InternalAsyncAssetLoadJob> childJobs = new LinkedList<InternalAsyncAssetLoadJob>();
        Coroutine routine;
        bool isCompleted;

        public InternalAsyncAssetLoadJob(AssetManager.LoadAssetRequest req, AssetBundle bundle, bool need_bundle_load)
        {
            this.request = req;
            this.bundle = bundle;
            this.HasBundleLoadJob = need_bundle_load;
        }

        public bool HasBundleLoadJob { get; private set; }

        public bool IsBundleLoading => bundleLoading != null;

        /// <summary>
        /// Done once its own load and every child job's load are done.
        /// </summary>
        public bool isDone
        {
            get
            {
                if (!isCompleted)
                    return false;
                for (var it = childJobs.First; it != null; it = it.Next)
                {
                    if (!it.Value.isDone)
                        return false;
                }
                return true;
            }
        }

        public void Run()
        {
            if (HasBundleLoadJob)
            {
                bundleLoading = AssetBundle.LoadFromFileAsync(AssetManager.MakeStreamingAssetPath(request.bundleName));
                routine = AssetManager.Shared.StartCoroutine(CO_LoadBundle());
            }
            else
            {
                StartAssetLoadJobOrComplete(bundle);
            }
        }

        IEnumerator CO_LoadBundle()
        {
            yield return this.WaitUntil(() => bundleLoading.isDone);

            var loaded = bundleLoading.assetBundle;
            bundleLoading = null;
            AssetManager.Shared.OnCompleteLoadBundleAsync(this, loaded);
            StartAssetLoadJobOrComplete(loaded);
        }

        /// <summary>
        /// A sync load of the same bundle takes over: it opens the bundle itself and hands it to
        /// this job through StartAssetLoadJobOrComplete.
        /// </summary>
        public void AbortBundleLoading()
        {
            AssetManager.Shared.SafeStopCoroutine(ref routine);
            bundleLoading = null;
        }

        public void AddChildJob(InternalAsyncAssetLoadJob job)
        {
            childJobs.AddLast(job);
        }

        public AsyncAssetLoadOperationToken CreateOperationToken()
        {
            token = new AsyncAssetLoadOperationToken();
            return token;
        }

        /// <summary>
        /// Completes the token handed out while the manifest was not ready yet.
        /// </summary>
        public void LinkReservedToken(AsyncAssetLoadOperationToken reserved)
        {
            token = reserved;
        }

        /// <summary>
        /// With the bundle in hand, this job and its child jobs load their assets; a request
        /// without an asset name completes with the bundle alone.
        /// </summary>
        public void StartAssetLoadJobOrComplete(AssetBundle bundle)
        {
            this.bundle = bundle;
            for (var it = childJobs.First; it != null; it = it.Next)
                it.Value.StartAssetLoadJobOrComplete(bundle);

            routine = AssetManager.Shared.StartCoroutine(CO_LoadAsset());
        }

        IEnumerator CO_LoadAsset()
        {
            // The dependency bundles load in jobs of their own, and the asset may refer to them.
            yield return this.WaitUntil(() => AssetManager.Shared.CheckAllRequireBundleLoaded(request));

            Object asset = null;
            if (request.assetName != null)
            {
                var asset_req = bundle.LoadAssetAsync(request.assetName, request.assetType ?? typeof(Object));
                yield return this.WaitUntil(() => asset_req.isDone);
                asset = asset_req.asset;
            }
            routine = null;
            Complete(bundle, asset);
        }

        void Complete(AssetBundle loaded_bundle, Object asset)
        {
            isCompleted = true;
            if (token == null)
                return;
            token.bundle = loaded_bundle;
            token.asset = asset;
            token.isDone = true;
        }

        /// <summary>
        /// The bundle was dropped before the load finished: the job and its child jobs end with
        /// nothing loaded, so their callers stop waiting.
        /// </summary>
        public void OnCompleteWithAbort()
        {
            AssetManager.Shared.SafeStopCoroutine(ref routine);
            bundleLoading = null;
            for (var it = childJobs.First; it != null; it = it.Next)
                it.Value.OnCompleteWithAbort();
            Complete(null, null);
        }

        public void Close()
        {
            AssetManager.Shared.SafeStopCoroutine(ref routine);
            childJobs.CloseItems();
            childJobs.Clear();
            request = null;
            bundle = null;
            bundleLoading = null;
            token = null;
        }
    }
}
