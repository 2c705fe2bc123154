/*
 * Extension helpers that load assets from Resources and move objects in and out of light pools.
 * TryPoolableRelease returns a plain IPoolable to its LinkedPool; for a component, the whole
 * GameObject goes back to a pool found on one of its root components. The All* helpers branch on
 * GameObject, Component or IPoolable to set pool flags, run Clear or run Init. The GameObject
 * variants gather components through a static queue of reusable List<IClearInit> buffers.
 * InitStaticBuffers must run before any buffer user, because the queue starts out null.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityAsync;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Evnonex {
    public static class CacheManagerExtension {
        public static T LoadResourceAsset<T>(this string path) where T : UnityEngine.Object {
            // Resources.Load returns null when no asset of type T exists at path.
            var asset = Resources.Load<T>(path);
            return asset;
        }

        public static async Task<T> LoadResourceAssetAsync<T>(this string path) where T : UnityEngine.Object {
            var req = Resources.LoadAsync<T>(path);
            // Polls every frame until the request reports isDone, then casts the asset, which
            // gives null if it is not a T.
            await Await.Until(() => req.isDone);
            var loadedAsset = req.asset as T;
            return loadedAsset;
        }

        public static T NewResourceGameObjectAsset<T>(this string path, Transform parent = null) where T : Component {
            var asset = Resources.Load<GameObject>(path).NewAndGetOrAdd<T>(parent);
            return asset;
        }

        public static GameObject NewResourceGameObjectAsset(this string path, Transform parent) {
            var asset = Object.Instantiate(Resources.Load<GameObject>(path), parent);
            return asset;
        }

        public static bool TryPoolableRelease(this IPoolable p) {
            // Returns false when the item has no owner or is already in the pool, so a second
            // release does nothing.
            if (p?.LinkedPool == null || p.IsInPool) {
                return false;
            }

            // A component is never pooled on its own; the whole GameObject goes back to its pool.
            var component = p as Component;
            if (component != null) {
                return component.gameObject.TryGameObjectPoolalbeRelease();
            }
            p.Clear();
            p.LinkedPool.Release(p);
            return true;
        }

        /// <summary>
        /// Only root components implementing IClearInit are collected, because of the list's
        /// element type; children are not searched.
        /// </summary>
        private static bool TryGameObjectPoolalbeRelease(this GameObject go) {
            var compoents = ClaimStaticClearInitBuffer();
            go.GetComponents(compoents);
            var count = compoents.Count;
            var poolable = true;
            IPool owner = null;
            if (count > 0) {
                for (var index = 0; index < count; index++) {
                    var p = compoents[index] as IPoolable;
                    // The first root component that has a LinkedPool decides which pool receives
                    // the object.
                    if (p?.LinkedPool != null) {
                        // 随便找一个pooled，直接取Pool
                        owner = p.LinkedPool;
                        break;
                    }
                }
            }
            else {
                poolable = false;
            }

            if (poolable && (owner != null)) {
                for (var index = 0; index < count; index++) {
                    // Only root components are cleared here; Release is then passed cleared true,
                    // so the pool does not clear the object again.
                    compoents[index].Clear();
                }

                owner.Release(go, true);
                ReleaseStaticClearInitBuffer(compoents);
                return true;
            }

            // With no components or no linked pool, the object is left as it is and false is
            // returned.
            ReleaseStaticClearInitBuffer(compoents);
            return false;
        }

        //////////////////////////////////////////////////////////////////////////////////
        // CacheManager

        // static pool collection buffer
        private static bool isInitBuffers;
        private static Queue<List<IClearInit>> queuePoolItemBuffers;

        /// <summary>
        /// Inits the static buffers.
        /// </summary>
        public static void InitStaticBuffers() {
            // Three reusable lists of capacity 10; a claim from an empty queue allocates a list of
            // capacity 16, which joins the queue on release.
            queuePoolItemBuffers = new Queue<List<IClearInit>>();
            for (var i = 0; i < 3; i++) {
                queuePoolItemBuffers.Enqueue(new List<IClearInit>(10));
            }
        }

        public static List<IClearInit> ClaimStaticClearInitBuffer() {
            if (queuePoolItemBuffers.Count > 0) {
                return queuePoolItemBuffers.Dequeue();
            }

            return new List<IClearInit>(16);
        }

        public static void ReleaseStaticClearInitBuffer(List<IClearInit> buffer) {
            buffer.Clear();
            queuePoolItemBuffers.Enqueue(buffer);
        }

        /// <summary>
        /// Alls the initialize object.
        /// </summary>
        /// <param name="o">object.</param>
        public static void AllInitObject(this object o) {
            // The branches are checked in order GameObject, Component, IPoolable; other objects
            // are ignored.
            if (o == null) {
                return;
            }

            var go = o as GameObject;
            if (go != null) {
                go.AllInitGameObject();
                return;
            }

            var ce = o as Component;
            if (ce != null) {
                ce.gameObject.AllInitGameObject();
                return;
            }

            var p = o as IPoolable;
            if (p == null) {
                return;
            }

            p.Init();
        }

        /// <summary>
        /// Alls the initialize component.
        /// </summary>
        /// <param name="c">component.</param>
        public static void AllInitComponent(this Component c) {
            c.gameObject.AllInitGameObject();
        }

        /// <summary>
        /// Alls the initialize gameObject.
        /// </summary>
        /// <param name="g">gameObject.</param>
        public static void AllInitGameObject(this GameObject g) {
            // The root is activated first. GetComponentsInChildren is called without
            // includeInactive, so components on inactive children are not collected.
            if (!g.activeSelf) {
                g.SetActive(true);
            }

            var arr = ClaimStaticClearInitBuffer();
            g.GetComponentsInChildren<IClearInit>(arr);
            var length = arr.Count;
            for (var i = 0; i < length; i++) {
                arr[i].Init();
            }

            ReleaseStaticClearInitBuffer(arr);
        }

        /// <summary>
        /// Alls the poolable clear.
        /// </summary>
        /// <param name="o">Poolable object.</param>
        public static void AllPoolableClear(this object o, List<IClearInit> items = null) {
            if (o == null) {
                return;
            }

            var go = o as GameObject;
            if (go != null) {
                go.AllClearGameObject(items);
                return;
            }

            var ce = o as Component;
            if (ce != null) {
                ce.gameObject.AllClearGameObject(items);
                return;
            }

            var p = o as IPoolable;
            if (p == null) {
                return;
            }

            p.Clear();
        }

        /// <summary>
        /// Alls the clear gameObject.
        /// </summary>
        /// <param name="g">gameObject.</param>
        public static void AllClearGameObject(this GameObject g, List<IClearInit> items = null) {
            // A caller may pass an already filled list to skip the search; only a buffer claimed
            // here is returned to the queue.
            var returnBuffer = false;
            if (items == null) {
                returnBuffer = true;
                items = ClaimStaticClearInitBuffer();
                g.GetComponentsInChildren<IClearInit>(items);
            }

            var length = items.Count;
            for (var i = 0; i < length; i++) {
                items[i].Clear();
            }

            if (returnBuffer) {
                ReleaseStaticClearInitBuffer(items);
            }
        }

        /// <summary>
        /// Alls the poolable set.
        /// </summary>
        /// <param name="obj">Poolable object.</param>
        /// <param name="owner">owner pool.</param>
        public static void AllPoolableSet(this object obj, IPool owner, bool inside_pool) {
            if (obj == null) {
                return;
            }

            // Same branching as AllPoolableClear, but sets IsInPool and LinkedPool instead of
            // clearing.
            var go = obj as GameObject;
            if (go != null) {
                go.AllPoolableSetGameObject(owner, inside_pool);
                return;
            }

            var c = obj as Component;
            if (c != null) {
                c.gameObject.AllPoolableSetGameObject(owner, inside_pool);
                return;
            }

            var p = obj as IPoolable;
            if (p != null) {
                p.IsInPool = inside_pool;
                p.LinkedPool = owner;
            }
        }

        /// <summary>
        /// Alls the poolable set gameobject.
        /// </summary>
        /// <param name="go">go.</param>
        /// <param name="owner">owner pool.</param>
        public static void AllPoolableSetGameObject(this GameObject go, IPool owner, bool inside_pool) {
            // Only root components that implement both IClearInit and IPoolable get the flags.
            var compoents = ClaimStaticClearInitBuffer();
            go.GetComponents(compoents);
            var count = compoents.Count;
            for (var index = 0; index < count; index++) {
                var p = compoents[index] as IPoolable;
                if (p == null) {
                    continue;
                }

                p.IsInPool = inside_pool;
                p.LinkedPool = owner;
            }

            ReleaseStaticClearInitBuffer(compoents);
        }

        //////////////////////////////////////////////////////////////////////////////
        // IPoolable
        //////////////////////////////////////////////////////////////////////////////

#pragma warning disable 1591
        /// <summary>
        /// Release or Close IPoolable
        /// </summary>
        /// <param name="p">IPoolable</param>
        public static void ReleaseOrClose(this IPoolable p) {
            // An item that cannot go back to a pool is closed instead if it is IClosable;
            // otherwise nothing happens to it.
            if (!p.TryPoolableRelease()) {
                (p as IClosable)?.Close();
            }
        }

        public static void ReleaseOrCloseItems<T>(this IList<T> t) where T : IPoolable {
            for (var index = 0; index < t.Count; index++) {
                // The null check skips null entries in the list.
                var p = t[index] as IPoolable;
                if (p == null) {
                    continue;
                }

                p.ReleaseOrClose();
            }
        }

        public static void ReleaseOrCloseItems<T>(this LinkedList<T> t) where T : IPoolable {
            for (var item = t.First; item != null; item = item.Next) {
                var p = item.Value as IPoolable;
                if (p == null) {
                    continue;
                }

                p.ReleaseOrClose();
            }
        }

        public static void ReleaseOrCloseItems<T>(this IEnumerable<T> t) where T : IPoolable {
            foreach (var item in t) {
                var p = item as IPoolable;
                if (p == null) {
                    continue;
                }

                p.ReleaseOrClose();
            }
        }

        /// <summary>
        /// IPoolable items are cleared before release. The pool is looked up by the list's element
        /// type T, and items of a type with no pool are silently dropped.
        /// </summary>
        public static void ReleaseLightPoolItems<T>(this IList<T> list) {
            var length = list.Count;
            for (var index = 0; index < length; index++) {
                var p = list[index] as IPoolable;
                if (p != null) {
                    p.AllPoolableClear();
                }

                // The single-argument call infers T, so the lookup uses typeof(T) and not each
                // item's runtime type.
                CacheManager.Shared.ReleaseLightPoolItem(list[index]);
            }
        }
#pragma warning restore 1591
    }
}
