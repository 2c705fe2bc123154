/*
 * A MonoBehaviour singleton that keeps one pool ("light pool") per exact type argument and hands
 * out reference-counted tokens for each pool. Create reuses a CacheManager already in the scene,
 * or adds one to the object from StaticFramework.GetOrCreate. Awake makes the new instance the
 * shared one, sets up a "@POOL" parking node, fills the static scratch-buffer queue and warms two
 * common pools. When a GameObject is released, it is deactivated and parked under the pool node;
 * when it is claimed, its components are marked as out of the pool and re-initialised. OnDestroy
 * closes every pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Evnonex {
    public class CacheManager : MonoBehaviour {
        // shared instance
        protected static CacheManager shared;

        // pool node name
        private const string kPOOL_NODE_NAME = "@POOL";

        // quit flag, use to skip some no-need log after destroy
        public static bool isQuitting;

        public CacheManager() {
        }

        public static CacheManager Shared => shared;

        /// <summary>
        /// Prefers an instance already in the scene so that a second manager is not created;
        /// AddComponent on an active object runs Awake at once, which assigns shared before the
        /// line below assigns it again.
        /// </summary>
        public static void Create() {
            var inScene = GameObject.FindObjectOfType<CacheManager>();
            if (inScene != null) {
                shared = inScene;
                return;
            }
            var go = StaticFramework.GetOrCreate();
            shared = go.AddComponent<CacheManager>();
        }

        public Transform PoolNode { get; protected set; }

        /// <summary>
        /// Awake destroys the previous shared component and makes this instance Shared.
        /// </summary>
        private void Awake() {
            // Destroy removes only the old component, and only at the end of the frame. Its
            // OnDestroy clears shared only when shared is still that old instance, so this new
            // instance stays shared.
            if (shared != null) {
                Destroy(shared);
            }
            shared = this;

            // An existing child named "@POOL" is reused; otherwise one is created below.
            var poolNodeT = transform.GetChild1Depth(kPOOL_NODE_NAME);
            PoolNode = poolNodeT;
            if (poolNodeT == null) {
                var poolNodeGo = new GameObject(kPOOL_NODE_NAME);
                poolNodeGo.transform.SetParent(transform);
                // Parked objects are set to local position zero under this node, so they sit at
                // this far-off point rather than at the origin.
                poolNodeGo.transform.position = new Vector3(-10000, -10000, -10000);
                PoolNode = poolNodeGo.transform;
            }

            // bridge
            methodWarmUpLightPool = GetType().GetMethod("WarmUpLightPool", new[] {
                typeof(int), typeof(CreatorFunction), typeof(DestroyerFunction)});

            Init();
        }

        /// <summary>
        /// Order matters: pool warm-up claims scratch lists from queueBuffers, which stays null
        /// until InitBuffers runs. InitBuffers also replaces the static queue on every Awake.
        /// </summary>
        private void Init() {
            InitBuffers();
            InitCommonPool();
        }

        private void ClearAll() {
            ClearAllLightPool();
        }

        /// <summary>
        /// The dictionary is set to null after closing, so no pool lookups can be made on this
        /// instance afterwards.
        /// </summary>
        private void OnDestroy() {
            ClearAll();

            lightPools = null;
            PoolNode = null;
            if (shared == this) {
                shared = null;
            }
        }

        /// <summary>
        /// Read by InactiveAndMoveToPoolNode, so that objects are not moved or deactivated while
        /// Unity shuts the scene down.
        /// </summary>
        private void OnApplicationQuit() {
            isQuitting = true;
        }

        // Caches init functions
        MethodInfo methodWarmUpLightPool;

        //////////////////////////////////////////////////////////////////////////////////////////////
        // Init
        //////////////////////////////////////////////////////////////////////////////////////////////

        public class LightPool<T> : ReferenceCountObject, IPool, IClosable {
            protected CreatorFunction ctor;
            private DestroyerFunction dtor;
            private Queue<T> pool;

            /// <summary>
            /// LightPool constructor
            /// </summary>
            public LightPool() {
                // empty
            }

            /// <summary>
            /// LightPool destuctor
            /// </summary>
            public override void Close() {
                // Only items currently queued are passed to the destroyer; items that are claimed
                // at close time are not in the queue and are left alone.
                if (dtor != null) {
                    if (pool != null) {
                        foreach (var e in pool) {
                            dtor(e);
                        }

                        pool = null;
                    }
                }
                else {
                    pool = null;
                }

                ctor = null;
                dtor = null;

                // After this, pool is null, so any later Release on this pool returns early
                // without storing or destroying the item.
                base.Close();
            }

            /// <summary>
            /// warms up
            /// </summary>
            /// <param name="num">count of items</param>
            /// <param name="ctor">item's creator</param>
            /// <param name="dtor">item's destroyer</param>
            public void WarmUp(int num, CreatorFunction ctor, DestroyerFunction dtor) {
                // Replaces any earlier queue. The ctor and dtor given here are used for every
                // later refill and for Close.
                pool = new Queue<T>(num);
                this.ctor = ctor;
                this.dtor = dtor;
                var objs = ClaimObjectsBuffer();
                // The capacity is raised so that a creator appending num items does not reallocate
                // the scratch list; for example, num 10 fits the default capacity 10 without
                // change.
                if (objs.Capacity < num) {
                    objs.Capacity = num;
                }

                // Each new item goes through Release, so it is cleared, marked as in the pool with
                // this owner and, if it is a GameObject, parked and deactivated before it is
                // queued.
                New(num, objs);
                for (var i = 0; i < objs.Count; i++) {
                    Release(objs[i]);
                }

                ReleaseObjectsBuffer(objs);
            }

            /// <summary>
            /// new object
            /// </summary>
            /// <param name="num"></param>
            /// <param name="buffer"></param>
            protected virtual void New(int num, List<object> buffer) {
                ctor(num, buffer);
            }

            /// <summary>
            /// gets a item
            /// </summary>
            /// <returns></returns>
            public object Claim() {
                object item = null;
                // When the pool is empty, it refills in batches of four: buffer[0] is returned and
                // buffer[1..3] are released, leaving 3 queued items for the next claims.
                if (pool.Count > 0) {
                    item = pool.Dequeue();
                }
                else {
                    var buffer = ClaimObjectsBuffer();
                    New(4, buffer);
                    item = buffer[0];
                    for (var i = 1; i < buffer.Count; i++) {
                        Release(buffer[i]);
                    }
                    ReleaseObjectsBuffer(buffer);
                }
                // trigger init
                var go = item as GameObject;
                // GameObjects and components are handled through the whole object: IPoolable
                // components on the root are marked as out of the pool, then the object is
                // activated and Init runs on its IClearInit components in children.
                if (go != null) {
                    go.AllPoolableSetGameObject(this, false);
                    go.AllInitGameObject();
                } else {
                    var c = item as Component;
                    if (c != null) {
                        c.gameObject.AllPoolableSetGameObject(this, false);
                        c.gameObject.AllInitGameObject();
                    } else {
                        // A plain IPoolable gets the same flags set directly, and then its own
                        // Init.
                        var p = item as IPoolable;
                        if (p != null) {
                            p.IsInPool = false;
                            p.LinkedPool = this;
                            p.Init();
                        }
                    }
                }
                return item;
            }

            /// <summary>
            /// release item
            /// </summary>
            /// <param name="t"></param>
            /// <param name="cleared"></param>
            public void Release(object t, bool cleared = false) {
                if (pool == null) {
                    return;
                }
                // cleared is true when the caller has already run Clear, which avoids clearing the
                // item twice.
                if (!cleared) {
                    t.AllPoolableClear();
                }
                t.AllPoolableSet(this, true);

                var go = t as GameObject;
                if (go != null) {
                    // Uses the static shared manager, not an owning instance, to park the object.
                    shared.InactiveAndMoveToPoolNode(go);
                }

                // The item must be a T or derived from T; an object of another type makes this
                // cast throw after the item has already been marked as pooled.
                pool.Enqueue((T) t);
            }
        }

        /// <summary>
        /// Returned by WarmUpLightPool; each token stands for one reference on the pool of its T.
        /// </summary>
        public class LightPoolToken<T> : IClosable {
            private readonly int version;
#pragma warning disable 1692
            private LightPool<T> pool;

            public LightPoolToken(LightPool<T> pool) {
                this.pool = pool;
            }

            public void Close() {
                // Releases one reference through typeof(T) on whichever manager is shared now; if
                // the manager is already gone, nothing is released. The token must not be used
                // after this.
                shared?.FreeLightPool<T>();

                pool = null;
            }

            public T Claim() {
                return (T) pool.Claim();
            }

            public void Release(T item, bool cleared = false) {
                pool.Release(item, cleared);
            }
        }

        /// <summary>
        /// inuse light pools, should be closed with manager
        /// </summary>
        private Dictionary<Type, IPool> lightPools = new Dictionary<Type, IPool>();

        /// <summary>
        /// light pool initialize functions
        /// </summary>
        private static CreatorFunction creatorPooledList;

        /// <summary>
        /// The creator and destroyer delegates are cached statically, so they are built once and
        /// reused by later manager instances.
        /// </summary>
        private static DestroyerFunction destroyerPooledList;
        private static CreatorFunction creatorFollowPath;
        private static DestroyerFunction destroyerFollowPath;

        //////////////////////////////////////////////////////////////////////////
        // for common pool
        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Inits the common light pools.
        /// </summary>
        private void InitCommonPool() {
            // Warms ten PooledList<Vector2>, each with capacity 5, and ten FollowPathMoving. The
            // returned tokens are not kept.
            var num = 10;
            if (creatorPooledList == null) {
                creatorPooledList = delegate(int count, List<object> result) {
                    for (var i = 0; i < count; i++) {
                        result.Add(new PooledList<Vector2>(5));
                    }
                };
            }

            CreatorFunction ctor = creatorPooledList;
            if (destroyerPooledList == null) {
                // Closing a PooledList drops its inner list.
                destroyerPooledList = delegate(object o) { (o as PooledList<Vector2>).Close(); };
            }

            WarmUpLightPool<PooledList<Vector2>>(num, ctor, destroyerPooledList);

            var num2 = 10;
            if (creatorFollowPath == null) {
                creatorFollowPath = delegate(int count, List<object> result) {
                    for (var j = 0; j < count; j++) {
                        result.Add(new FollowPathMoving());
                    }
                };
            }

            ctor = creatorFollowPath;
            if (destroyerFollowPath == null) {
                destroyerFollowPath = delegate(object o) { (o as FollowPathMoving).Close(); };
            }

            WarmUpLightPool<FollowPathMoving>(num2, ctor, destroyerFollowPath);
        }

        //////////////////////////////////////////////////////////////////////////
        // buffer
        //////////////////////////////////////////////////////////////////////////

        private static Queue<List<object>> queueBuffers;

        /// <summary>
        /// Starts with five scratch lists of capacity 10.
        /// </summary>
        private static void InitBuffers() {
            queueBuffers = new Queue<List<object>>();

            for (var i = 0; i < 5; i++) {
                queueBuffers.Enqueue(new List<object>(10));
            }
        }

        /// <summary>
        /// When the queue is empty, a fresh list is allocated. It joins the queue on release, so
        /// the queue can grow past five.
        /// </summary>
        private static List<object> ClaimObjectsBuffer() {
            if (queueBuffers.Count > 0) {
                return queueBuffers.Dequeue();
            }
            return new List<object>(10);
        }

        private static void ReleaseObjectsBuffer(List<object> buffer) {
            // Cleared before it is re-queued, because creators append to the list and claimers
            // index from zero.
            buffer.Clear();
            queueBuffers.Enqueue(buffer);
        }

        //////////////////////////////////////////////////////////////////////////////////////////////
        // global
        //////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// deactivates the gameObject and moves it under the pool node
        /// </summary>
        public void InactiveAndMoveToPoolNode(GameObject go) {
            if (isQuitting) {
                return;
            }

            // An object that is already inactive is neither reparented nor touched again.
            if (!go.activeSelf) {
                return;
            }
			
			if (go.transform.parent != PoolNode) {
				// worldPositionStays is false and the local position is zeroed, so the object
				// lands exactly on the pool node.
				go.transform.SetParent(PoolNode, false);
				go.transform.localPosition = Vector3.zero;
            }
            
            go.SetActive(false);
        }

        /// <summary>
        /// Default destroyer: a component destroys its whole GameObject, an IClosable is closed,
        /// and anything else is simply dropped.
        /// </summary>
        private void defaultPoolItemDestroyer(object o) {
            var co = o as Component;
            if (co != null) {
                Destroy(co.gameObject);
            }
            else {
                (o as IClosable)?.Close();
            }
        }


        /// <summary>
        /// warms up light pool
        /// </summary>
        /// <typeparam name="T">cached type, pool will store both reference and derivative</typeparam>
        /// <param name="count">preload count</param>
        /// <param name="ctor">create function</param>
        /// <param name="dtor">destruct function</param>
        /// <returns></returns>
        public LightPoolToken<T> WarmUpLightPool<T>(int count, CreatorFunction ctor, DestroyerFunction dtor = null) {
            // Pools are keyed by exact typeof(T), so WarmUpLightPool<Base> and
            // WarmUpLightPool<Derived> make separate pools.
            var type = typeof(T);
            IPool iPool;
            LightPool<T> pool;
            // Only the first call for a type creates and fills the pool. Later calls ignore count,
            // ctor and dtor and only retain one more reference.
            if (!lightPools.TryGetValue(type, out iPool)) {
                pool = new LightPool<T>();
                pool.WarmUp(count, ctor, dtor ?? new DestroyerFunction(defaultPoolItemDestroyer));
                lightPools.Add(type, pool);
                iPool = pool;
            }
            else {
                var counter = iPool as IReferenceCountable;
                counter.RetainRefCount();
            }

            // A new token is returned on every call, so each caller can release its own reference.
            return new LightPoolToken<T>(iPool as LightPool<T>);
        }

        /// <summary>
        /// free aside
        /// </summary>
        public void FreeLightPool<T>() {
            // Drops one reference; once the counter reports closed, the pool is closed and removed
            // from the dictionary.
            var type = typeof(T);
            IPool iPool;
            if (lightPools.TryGetValue(type, out iPool)) {
                var counter = iPool as IReferenceCountable;
                counter.ReleaseRefCount();
                if (counter.IsClosed) {
                    DestroyLightPool<T>();
                }
            }
        }

        /// <summary>
        /// destroy and free all the relative items
        /// </summary>
        public void DestroyLightPool<T>() {
            // Closes and removes the pool no matter how many references remain.
            var type = typeof(T);
            IPool iPool;
            if (lightPools.TryGetValue(type, out iPool)) {
                iPool.Close();
                lightPools.Remove(type);
            }
        }

#pragma warning disable 1591
        public bool ExistLightPool(Type type) {
            return lightPools.ContainsKey(type);
        }

        public bool ExistLightPool<T>() {
            return lightPools.ContainsKey(typeof(T));
        }

        /// <summary>
        /// Returns default(T) when no pool exists for T; it never creates one.
        /// </summary>
        public T ClaimLightPoolItem<T>() {
            var type = typeof(T);
            IPool iPool;
            if (lightPools.TryGetValue(type, out iPool)) {
                var item = (T) iPool.Claim();
                return item;
            }

            return default(T);
        }

        public object ClaimLightPoolItem(Type type) {
            IPool iPool;
            if (lightPools.TryGetValue(type, out iPool)) {
                var item = iPool.Claim();
                return item;
            }

            return null;
        }

        /// <summary>
        /// The lookup uses the static type T, so an item passed through a base-typed variable goes
        /// to the base type's pool. If no pool matches, the item is neither stored nor destroyed.
        /// </summary>
        public void ReleaseLightPoolItem<T>(T t) {
            if (t == null) {
                return;
            }

            IPool iPool;
            if (lightPools.TryGetValue(typeof(T), out iPool)) {
                iPool.Release(t);
            }
        }

        public void ReleaseLightPoolItem(Type type, object t) {
            if (t == null) {
                return;
            }

            IPool iPool;
            if (lightPools.TryGetValue(type, out iPool)) {
                iPool.Release(t);
            }
        }

#pragma warning restore 1591

        /// <summary>
        /// Exceptions from each Close are swallowed, so a failing destroyer does not stop the
        /// remaining pools from closing.
        /// </summary>
        private void ClearAllLightPool() {
            if (lightPools != null) {
                foreach (var kv in lightPools) {
                    try {
                        kv.Value.Close();
                    }
                    catch (Exception) {
                    }
                }

                lightPools.Clear();
            }
        }
    }
}
