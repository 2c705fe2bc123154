/*
 * Loads Unity asset bundles from the AB folder under streaming assets, either at once or
 * asynchronously, and tracks each loaded bundle by its name hash. Start runs a coroutine that
 * loads the platform manifest bundle. Until the manifest is set, async requests are queued as
 * reserved jobs and replayed afterwards, while sync requests throw. Each load first builds a
 * dependency list from the manifest and caches it, loads those bundles, and then loads the
 * requested bundle. Loaded bundles go into loadedBundleMap and into the layer on top of a stack,
 * so popping a layer discards its bundles. Async jobs live in workingJobs, workingBundleJobTable
 * holds one bundle-loading job per hash so that later requests attach to it as children, and
 * Update closes finished jobs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

namespace Evnonex
{
    /// <summary>
    /// Single scene component reached through Shared. Awake pushes the root layer and Start loads
    /// the manifest, so a loaded bundle always finds a layer to join.
    /// </summary>
    public class AssetManager : MonoBehaviour
    {
        /// <summary>
        /// Stays null until Create runs, and is set only there.
        /// </summary>
        private static AssetManager shared;

        // Asset Bundle Manifest 
        const string kMANIFEST_ASSET_NAME = "AssetBundleManifest";

        #region Public Members
        /// <summary>
        /// Set once by LoadManifest. IsInitialized and every load path depend on it being non-null.
        /// </summary>
        public AssetBundleManifest BundleManifest { get; protected set; }

        public bool IsInitialized => BundleManifest != null;

        /// <summary>
        /// Counts every async job that Update has not yet removed, whether it is running or
        /// finished.
        /// </summary>
        public int CountWorkingJob => workingJobs.Count;

        public static AssetManager Shared { get { return shared; } }

        /// <summary>
        /// Calling this again has no effect. It reuses an AssetManager already in the scene, and
        /// only adds a new component to the StaticFramework object when none exists.
        /// </summary>
        public static void Create()
        {
            if (shared != null)
                return;

            AssetManager found = FindObjectOfType<AssetManager>();
            if (found != null)
            {
                shared = found;
            }
            else
            {
                GameObject go = StaticFramework.GetOrCreate();
                shared = go.AddComponent<AssetManager>();
            }
        }
        #endregion

        // http://forum.unity3d.com/threads/guide-integrating-asset-bundles-with-unity.375141/
        Stack<BundleLayer> layers = new Stack<BundleLayer>(3);
        /// <summary>
        /// One context per bundle hash. Dictionary.Add throws on a duplicate hash, so the load
        /// paths look up GetLoadedBundle before creating a context.
        /// </summary>
        Dictionary<int, AssetBundleContext> loadedBundleMap = new Dictionary<int, AssetBundleContext>(10);
        /// <summary>
        /// Caches each requested bundle's manifest dependencies by hash. GetOrBuildDependencyCache
        /// creates entries on first request, and they are dropped when the bundle is released or
        /// its layer is popped.
        /// </summary>
        Dictionary<int, AssetBundleDependency> bundleDependencyMap = new Dictionary<int, AssetBundleDependency>();
        /// <summary>
        /// Holds every job started by RunAsyncLoadJob, in start order. Child jobs attached to an
        /// in-flight bundle load are not added here.
        /// </summary>
        LinkedList<InternalAsyncAssetLoadJob> workingJobs = new LinkedList<InternalAsyncAssetLoadJob>();

        // 비동기 작업을 중복으로 걸지 않기 위한 tabling.
        Dictionary<int, InternalAsyncAssetLoadJob> workingBundleJobTable = new Dictionary<int, InternalAsyncAssetLoadJob>();

        // 아직 manifest file이 준비되지 않았을 때, 에셋 로딩에 들어온 요청을 보관해 놓는다.
        LinkedList<ReserveJob> reservedJobs = new LinkedList<ReserveJob>();

        /// <summary>
        /// Hash of "root" from KyExtension.AnimatorHash, pushed in Awake as the bottom layer of the
        /// stack.
        /// </summary>
        [HideInInspector]
        public readonly int kROOT_LAYER_KEY = KyExtension.AnimatorHash("root");

        #region Bundle Layer

        /// <summary>
        /// Bundles loaded after this call are attached to the new layer until it is popped.
        /// Duplicate keys are allowed, and popping stops at the topmost match.
        /// </summary>
        public void PushLayer(int key)
        {
            layers.Push(new BundleLayer(key));
        }

        /// <summary>
        /// The key must be on the stack, or the loop pops until the stack is empty and Peek throws
        /// InvalidOperationException. Every layer above the match has its bundles dropped from the
        /// map and the dependency cache, its jobs aborted and its contexts closed, with reference
        /// counts ignored. The matching layer is then only popped and closed.
        /// </summary>
        public void PopLayerAndUnloadAllChildLayers(int key)
        {
            BundleLayer layer = null;
            while (layers.Peek().key != key)
            {
                layer = layers.Pop();
                layer.bundleContexts.ForEach((c) =>
                {
                    // False because the whole layer is discarded afterwards, so removing each
                    // context from the layer's own list is not needed.
                    this.RemoveLoadedBundleContext(c, false);
                    this.RemoveDependencyCache(c.bundleNameHash);
                    this.RemoveWorkingJob(c.bundleNameHash);
                    c.Close();
                });
                layer.Close();
            }

            layer = layers.Pop();
            layer.Close();
        }

        /// <summary>
        /// Clears the table entry for the hash, then aborts and closes every job in workingJobs
        /// whose request targets this bundle. The lambda returns true for exactly those jobs.
        /// </summary>
        void RemoveWorkingJob(int bundle_name_hash)
        {
            this.workingBundleJobTable.Remove(bundle_name_hash);
            this.workingJobs.ForEachRemove((job) =>
            {
                if (job.request.bundleNameHash == bundle_name_hash)
                {
                    job.OnCompleteWithAbort();
                    job.Close();
                    return true;
                }
                return false;
            });
        }
        #endregion

        #region Load Bundle
        bool IsBundleLoaded(int name_hash)
        {
            return loadedBundleMap.ContainsKey(name_hash);
        }

        bool IsBundleLoaded(string bundle_name)
        {
            return IsBundleLoaded(KyExtension.AnimatorHash(bundle_name));
        }

        /// <summary>
        /// Registers the context in the map and in the top layer, and stores that layer's key so
        /// RemoveLoadedBundleContext can find the layer later. Throws if the hash is already
        /// registered.
        /// </summary>
        private void AddLoadedBundleContext(AssetBundleContext context)
        {
            loadedBundleMap.Add(context.bundleNameHash, context);

            BundleLayer layer = layers.Peek();
            layer.bundleContexts.AddLast(context);
            context.layerKey = layer.key;
        }

        /// <summary>
        /// Searches the layer stack for the layer that holds the context's layerKey. Nothing is
        /// removed from a layer if that layer has already been popped.
        /// </summary>
        private void RemoveLoadedBundleContext(AssetBundleContext context, bool remove_from_layer = true)
        {
            loadedBundleMap.Remove(context.bundleNameHash);
            if (remove_from_layer)
            {
                var layer = layers.FindIf(t => t.key == context.layerKey);
                layer?.bundleContexts.Remove(context);
            }
        }

        public AssetBundleContext GetLoadedBundle(string bundle_name)
        {
            return GetLoadedBundle(KyExtension.AnimatorHash(bundle_name));
        }

        public AssetBundleContext GetLoadedBundle(LoadAssetRequest req)
        {
            return GetLoadedBundle(req.bundleNameHash);
        }

        public AssetBundleContext GetLoadedBundle(int bundle_name_hash)
        {
            AssetBundleContext context;
            if (loadedBundleMap.TryGetValue(bundle_name_hash, out context))
                return context;
            return null;
        }
        #endregion

        /// <summary>
        /// Loads the bundle named after the platform from streamingAssets/AB, registers it in the
        /// layer currently on top (the root layer unless another was pushed first), and then reads
        /// the manifest asset from it.
        /// </summary>
        private System.Collections.IEnumerator LoadManifest()
        {
            string manifest_name = AssetBundles.Manager.Utility.GetPlatformName();
            string path = MakeStreamingAssetPath(manifest_name, false);
            var bundle_req = AssetBundle.LoadFromFileAsync(path);
            yield return this.WaitUntil(() => bundle_req.isDone);

            AssetBundleContext bundle_context = new AssetBundleContext(bundle_req.assetBundle);
            AddLoadedBundleContext(bundle_context);

            AssetBundleRequest asset_req = bundle_context.bundle.LoadAssetAsync<AssetBundleManifest>(kMANIFEST_ASSET_NAME);
            yield return this.WaitUntil(() => asset_req.isDone);

            // The cast gives null when the asset is missing or is not a manifest, and
            // IsInitialized then stays false.
            this.BundleManifest = asset_req.asset as AssetBundleManifest;

            KyExtension.DLog(string.Format("\tasset bundle manifest loaded:{0}", path));
            // Runs only after BundleManifest is set, so the replayed requests see IsInitialized as
            // true.
            if (reservedJobs.Count > 0)
                DispatchReservedJob();
        }

        public static string MakeStreamingAssetPath(string file_name, bool uri = false)
        {
            return uri ? string.Format("file://{0}/AB/{1}", Application.streamingAssetsPath, file_name)
                        : string.Format("{0}/AB/{1}", Application.streamingAssetsPath, file_name);
        }

        #region Unload

        /// <summary>
        /// Null or empty names are ignored. The name is lowercased before hashing, so "UI" and "ui"
        /// unload the same bundle.
        /// </summary>
        public void UnloadBundle(string bundle_name)
        {
            if (bundle_name.IsNullOrEmpty())
                return;
            bundle_name = bundle_name.ToLowerInvariant();
            UnloadBundle(KyExtension.AnimatorHash(bundle_name));
        }

        /// <summary>
        /// Releases one reference on every cached dependency first and then on the bundle itself.
        /// The bundle's own release can remove the dependency cache, so reversing this order would
        /// skip the dependencies.
        /// </summary>
        public void UnloadBundle(int bundle_name_hash)
        {
            ReleaseDependencyReferenceCount(bundle_name_hash);
            ReleaseBundleReferenceCount(bundle_name_hash);
        }

        /// <summary>
        /// Does nothing when no cache exists for the bundle, whether it was never built or already
        /// removed, or when the bundle has no dependencies.
        /// </summary>
        void ReleaseDependencyReferenceCount(int bundle_name_hash)
        {
            var dependency = GetDependencyCache(bundle_name_hash);
            if (dependency?.dependencies == null)
                return;

            for (int i = 0; i < dependency.dependencies.Length; ++i)
            {
                var require_bundle = dependency.dependencies[i];
                ReleaseBundleReferenceCount(require_bundle.bundleNameHash);
            }
        }

        /// <summary>
        /// When the release leaves the context closed, it is removed from the map and its layer,
        /// closed, and its dependency cache is dropped. The dependency bundles are handled by their
        /// own release calls.
        /// </summary>
        void ReleaseBundleReferenceCount(int bundle_name_hash)
        {
            var context = GetLoadedBundle(bundle_name_hash);
            if (context == null)
                return;

            context.ReleaseRefCount();

            if (context.IsClosed)
            {
                RemoveLoadedBundleContext(context);
                context.Close();

                var dependency = GetDependencyCache(bundle_name_hash);
                RemoveDependencyCache(bundle_name_hash);
                dependency?.Close();
            }
        }
        #endregion

        #region Load Asset

        /// <summary>
        /// Replays each queued request through LoadAssetAsync with the token already handed to the
        /// caller, so that token gets linked to a real job. Every request is loaded as
        /// UnityEngine.Object. The list is cleared only after the loop finishes.
        /// </summary>
        private void DispatchReservedJob()
        {
            for (LinkedListNode<ReserveJob> it = this.reservedJobs.First; it != null; it = it.Next)
            {
                var job = it.Value;
                this.LoadAssetAsync<UnityEngine.Object>(job.request, job.token);
            }
            this.reservedJobs.Clear();
        }
        #endregion

        #region Load Sync
        public T LoadAssetNow<T>(string bundle_name, string asset_name) where T : UnityEngine.Object
        {
            LoadAssetRequest req = new LoadAssetRequest()
            {
                bundleName = bundle_name,
                bundleNameHash = KyExtension.AnimatorHash(bundle_name),
                assetName = asset_name,
            };
            return LoadAssetNow<T>(req);
        }

        /// <summary>
        /// Throws a plain Exception before the manifest is ready. Dependencies are loaded in full
        /// before the requested bundle.
        /// </summary>
        public T LoadAssetNow<T>(LoadAssetRequest req)
            where T : UnityEngine.Object
        {
            if (!this.IsInitialized)
                throw new Exception();

            AssetBundleDependency dependency = GetOrBuildDependencyCache(req);
            LoadDependencyNow(dependency);
            return InternalLoadAssetNow<T>(req);
        }

        /// <summary>
        /// Three cases. A loaded bundle gets its count retained and the asset read from it.
        /// Otherwise, an async bundle load still in flight is aborted, the file is loaded at once,
        /// and the aborted job is handed the bundle so it can finish. A null assetName returns
        /// null, which is how dependency loads use this method.
        /// </summary>
        private T InternalLoadAssetNow<T>(LoadAssetRequest req) where T : UnityEngine.Object
        {
            // already loaded
            var context = GetLoadedBundle(req);
            if (context != null)
            {
                context.RetainRefCount();
                if (req.assetName != null)
                    return context.bundle.LoadAsset<T>(req.assetName);
                return null;
            }

            // if exist working job
            var job = AbortExistAsyncBundleLoadingJob<T>(req);

            // Looked up again after the abort, so LoadFromFile runs only if no context for this
            // hash is registered by then. Unity cannot load two bundles from the same file path.
            context = GetLoadedBundle(req);
            if (context == null)
            {
                //https://docs.unity3d.com/ScriptReference/AssetBundle.LoadFromFile.html
                //Multiple AssetBundles cannot be loaded from the same file path.
                AssetBundle bundle = AssetBundle.LoadFromFile(MakeStreamingAssetPath(req.bundleName));
                context = new AssetBundleContext(bundle);
                AddLoadedBundleContext(context);
            }

            // job is null when no async bundle load was in progress for this hash.
            job?.StartAssetLoadJobOrComplete(context.bundle);

            if (req.assetName != null)
                return context.bundle.LoadAsset<T>(req.assetName);
            return null;
        }

        /// <summary>
        /// Returns the job only if it is still loading its bundle. Otherwise it returns null and
        /// leaves the job untouched.
        /// </summary>
        private InternalAsyncAssetLoadJob AbortExistAsyncBundleLoadingJob<T>(LoadAssetRequest req) where T : UnityEngine.Object
        {
            InternalAsyncAssetLoadJob job = GetExistAsyncBundleLoadingJob(req.bundleNameHash);
            if (job != null && job.IsBundleLoading)
            {
                // 진행중인 에셋 번들 로딩을 취소.
                job.AbortBundleLoading();
                return job;
            }
            return null;
        }
        #endregion

        #region Load Async

        /// <summary>
        /// 비동기 에셋 서비스.
        /// </summary>
        public AsyncAssetLoadOperationToken LoadAssetAsync<T>(string bundle_name, string asset_name)
                           where T : UnityEngine.Object
        {
            LoadAssetRequest req = new LoadAssetRequest()
            {
                bundleName = bundle_name,
                bundleNameHash = KyExtension.AnimatorHash(bundle_name),
                assetName = asset_name,
            };
            return LoadAssetAsync<T>(req);
        }

        /// <summary>
        /// 비동기 에셋 서비스.
        /// </summary>
        public AsyncAssetLoadOperationToken LoadAssetAsync<T>(LoadAssetRequest req, AsyncAssetLoadOperationToken token = null)
                            where T : UnityEngine.Object
        {
            // 실시간 LoadAsset을 수행할 때, base bundle과 dependency의 활성화를 우선적으로 보장.
            // https://support.unity3d.com/hc/en-us/articles/208469573-AssetBundle-dependencies-in-cross-bundle-links-are-not-hashed-when-you-build-the-manifest
            // AssetBundle.Unload 명령을 내릴 때는 dependency에 대한 명시적인 처리가 필요하다.
            // 즉, 사용자 코드에서 직접 AssetBundle.LoadFromFile()(혹은 비동기 LoadfromFileAsync) 요청한 게 아니라 ,내부적으로 AssetBundleManifest 파일을 이용해서 불러들인 번들에 대해서는 별도의 Unload 처리가 되지 않는다.

            if (!this.IsInitialized)
            {
                // The caller gets a fresh token now. DispatchReservedJob later links it to a real
                // job, and the dependency cache is built only at that point.
                ReserveJob job = new ReserveJob()
                {
                    request = req,
                    token = new AsyncAssetLoadOperationToken()
                };
                this.reservedJobs.AddLast(job);
                return job.token;
            }

            // 참조 관계 캐쉬 갱신.
            AssetBundleDependency dependency = GetOrBuildDependencyCache(req);
            LoadDependencyAsync(dependency);
            return InternalLoadAssetAsync<T>(req, token);
        }

        /// <summary>
        /// A loaded bundle is retained first. If another job is already loading this bundle, the
        /// request becomes a child job with no bundle and no load of its own. Otherwise a new job
        /// is run, and it loads the bundle asynchronously only when no context exists yet. For
        /// example, a second request for a loaded "ui" reuses the cached bundle.
        /// </summary>
        private AsyncAssetLoadOperationToken InternalLoadAssetAsync<T>(LoadAssetRequest req, AsyncAssetLoadOperationToken token = null)
                                                where T : UnityEngine.Object
        {
            var context = GetLoadedBundle(req);
            if (context != null)
                context.RetainRefCount();

            // 같은 번들에 대해 여러번 로딩되지 않도록, 진행중인 로딩 작업을 캐싱한다.
            var existBundleJob = GetExistAsyncBundleLoadingJob(req.bundleNameHash);
            if (existBundleJob != null)
            {
                var dependJob = new InternalAsyncAssetLoadJob(req, null, false);
                if (token != null)
                    dependJob.LinkReservedToken(token);
                existBundleJob.AddChildJob(dependJob);
                // Returns the caller's token when one was given, so a replayed reserved request
                // keeps the token its caller already holds.
                return token ?? dependJob.CreateOperationToken();
            }

            // get bundle(loaded, async loading)
            AssetBundle cachedBundle = context?.bundle;
            bool needBundleAsyncLoad = cachedBundle == null;
            // assetbundle load job 생성.
            var job = new InternalAsyncAssetLoadJob(req, cachedBundle, needBundleAsyncLoad);

            // OperationToken
            if (token != null)
                job.LinkReservedToken(token);
            else
                token = job.CreateOperationToken();

            RunAsyncLoadJob(job);

            return token;
        }

        /// <summary>
        /// 비동기 에셋 번들 로딩 작업이 끝났을 때 호출.
        /// </summary>
        internal void OnCompleteLoadBundleAsync(InternalAsyncAssetLoadJob job, AssetBundle bundle)
        {
            // 동기화된 작업을 종료.
            this.workingBundleJobTable.Remove(job.request.bundleNameHash);

            // manager에 bundle loading context를 추가.
            AssetBundleContext context = new AssetBundleContext(bundle);
            // The table entry is removed first, so new requests for this hash stop attaching as
            // children. The context joins whatever layer is on top now, which may not be the layer
            // that was on top when the load started.
            AddLoadedBundleContext(context);
        }

        /// <summary>
        /// async load job 진행.
        /// </summary>
        internal void RunAsyncLoadJob(InternalAsyncAssetLoadJob job)
        {
            // Only jobs that load a bundle are tabled. Add throws if the hash already has a job,
            // which InternalLoadAssetAsync avoids by checking the table first.
            if (job.HasBundleLoadJob)
            {
                // 에셋 번들 로딩 객체를 tabling. async load 완료 시점에 자동으로 삭제됨.
                this.workingBundleJobTable.Add(job.request.bundleNameHash, job);
            }
            this.workingJobs.AddLast(job);

            // 잡 진행중.
            job.Run();

            KyExtension.DLog(string.Format("[Asset] RunAsyncLoadJob - job.count : {0}", this.workingJobs.Count));
        }

        /// <summary>
        /// The table entry is removed only while the bundle is still loading, because a finished
        /// load has already removed its own entry in OnCompleteLoadBundleAsync.
        /// </summary>
        void CloseAsyncLoadJob(InternalAsyncAssetLoadJob job)
        {
            if (job.HasBundleLoadJob && job.IsBundleLoading)
                this.workingBundleJobTable.Remove(job.request.bundleNameHash);
            job.Close();
        }

        /// <summary>
        /// 진행중 AsyncAssetBundleLoadJob 얻기.
        /// </summary>
        InternalAsyncAssetLoadJob GetExistAsyncBundleLoadingJob(int bundle_name_hash)
        {
            InternalAsyncAssetLoadJob job;
            if (this.workingBundleJobTable.TryGetValue(bundle_name_hash, out job))
                return job;
            return null;
        }
        #endregion

        #region Unity
        /// <summary>
        /// Pushed before any load can happen, because AddLoadedBundleContext peeks at the top
        /// layer.
        /// </summary>
        void Awake()
        {
            PushLayer(kROOT_LAYER_KEY);
        }

        /// <summary>
        /// Update does nothing until this coroutine has set BundleManifest.
        /// </summary>
        void Start()
        {
            StartCoroutine(LoadManifest());
        }

        /// <summary>
        /// The next node is saved before Remove, because a node's Next becomes null once it is
        /// taken out of the list.
        /// </summary>
        void Update()
        {
            if (!this.IsInitialized) return;

            #region Async Loader Update
            LinkedListNode<InternalAsyncAssetLoadJob> it = this.workingJobs.First;
            while (it != null)
            {
                // LinkedList은 추가/삭제가 빈번한 상황에서 유리함.
                LinkedListNode<InternalAsyncAssetLoadJob> nextIt = it.Next;

                var job = it.Value;

                if (job.isDone)
                {
                    // 완료된 job.
                    this.workingJobs.Remove(it);
                    CloseAsyncLoadJob(job);
                }

                it = nextIt;
            }
            #endregion
        }
        #endregion


        #region Dependency

        /// <summary>
        /// GetAllDependencies lists the direct and indirect dependencies by bundle name, and each
        /// name is hashed for lookup. For example, "ui" needing "atlas" and "font" gives two
        /// entries. With no dependencies the field stays null, and every reader treats that as
        /// none.
        /// </summary>
        AssetBundleDependency GetOrBuildDependencyCache(LoadAssetRequest req)
        {
            AssetBundleDependency cache = GetDependencyCache(req.bundleNameHash);
            if (cache == null)
            {
                cache = new AssetBundleDependency()
                {
                    bundleName = req.bundleName,
                    bundleNameHash = req.bundleNameHash,
                };

                var require_bundles = this.BundleManifest.GetAllDependencies(req.bundleName);
                if (require_bundles.Length > 0)
                {
                    cache.dependencies = require_bundles.CastToArray((require_bundle) => new AssetBundleDependency()
                    {
                        bundleName = require_bundle,
                        bundleNameHash = KyExtension.AnimatorHash(require_bundle)
                    });
                }

                bundleDependencyMap.Add(cache.bundleNameHash, cache);
            }
            return cache;
        }

        AssetBundleDependency GetDependencyCache(int bundle_name_hash)
        {
            AssetBundleDependency dependency;
            return bundleDependencyMap.TryGetValue(bundle_name_hash, out dependency) ? dependency : null;
        }

        void RemoveDependencyCache(int bundle_name_hash)
        {
            bundleDependencyMap.Remove(bundle_name_hash);
        }

        void LoadDependencyNow(AssetBundleDependency dependency)
        {
            InternalLoadDependency(dependency, false);
        }

        void LoadDependencyAsync(AssetBundleDependency dependency)
        {
            InternalLoadDependency(dependency, true);
        }

        /// <summary>
        /// Each dependency is requested without an asset name, so only its bundle is loaded or
        /// retained. Dependencies are loaded in manifest order, and no dependency cache is built
        /// for them.
        /// </summary>
        void InternalLoadDependency(AssetBundleDependency dependency, bool async)
        {
            if (dependency.dependencies == null)
                return;

            for (int i = 0; i < dependency.dependencies.Length; ++i)
            {
                var require_bundle = dependency.dependencies[i];
                // 항상 번들을 맨앞에서부터 로딩해야함.
                LoadAssetRequest req = new LoadAssetRequest()
                {
                    bundleName = require_bundle.bundleName,
                    bundleNameHash = require_bundle.bundleNameHash
                };
                if (async)
                    InternalLoadAssetAsync<UnityEngine.Object>(req);
                else
                    InternalLoadAssetNow<UnityEngine.Object>(req);
            }
        }
        #endregion

        #region Util

        /// <summary>
        /// True only when the bundle and every cached dependency are in loadedBundleMap. Without a
        /// cache, only the bundle itself is checked.
        /// </summary>
        internal bool CheckAllRequireBundleLoaded(LoadAssetRequest request)
        {
            if (!IsBundleLoaded(request.bundleNameHash))
                return false;

            var dependency = GetDependencyCache(request.bundleNameHash);
            if (dependency?.dependencies == null)
                return true;

            for (int i = 0; i < dependency.dependencies.Length; ++i)
            {
                var require_bundle = dependency.dependencies[i];
                if (!IsBundleLoaded(require_bundle.bundleNameHash))
                    return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Groups the bundle contexts loaded while this layer was on top. Close nulls the list, so
        /// the layer cannot be used afterwards.
        /// </summary>
        class BundleLayer : IClosable
        {
            public readonly int key;
            public LinkedList<AssetBundleContext> bundleContexts = new LinkedList<AssetBundleContext>();

            public BundleLayer(int key)
            {
                this.key = key;
            }

            public void Close()
            {
                this.bundleContexts = null;
            }
        }


        /// <summary>
        /// A null assetName means the request loads the bundle only. Close clears the name and then
        /// runs the base cleanup.
        /// </summary>
        public class LoadAssetRequest : AssetBundleNameHash
        {
            public string assetName;
            public System.Type assetType;

            public override void Close()
            {
                this.assetName = null;
                base.Close();
            }

            public override string ToString()
            {
                return string.Format("{0}@{1} [{2}]", base.ToString(), assetName, assetType);
            }
        }

        /// <summary>
        /// Pairs a request made before the manifest was ready with the token already returned to
        /// its caller.
        /// </summary>
        private class ReserveJob
        {
            public LoadAssetRequest request;
            public AsyncAssetLoadOperationToken token;
        }
    }


}
