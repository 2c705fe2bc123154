/*
 * Helpers for ending the life of closable objects: closing every item of a list, sequence or
 * dictionary, and choosing between returning an object to its pool, destroying its GameObject or
 * closing it. The file also defines a base class with its own close sequence. It adds small
 * IDisposable structs that, at the end of a using block, close a target, run an action, return
 * items to CacheManager's light pool or clear a list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex {
    public static class IClosableExtension {
        /// <summary>
        /// Null entries are skipped, so a list with gaps can be closed in one call; Count is read
        /// again on every pass.
        /// </summary>
        public static void CloseItems<T>(this IList<T> t) where T : IClosable {
            for (int i = 0; i < t.Count; i++) {
                var item = t[i];
                if (item == null) {
                    continue;
                }
                item.Close();
            }
        }

        public static void CloseItems<T>(this IEnumerable<T> t) where T : IClosable {
            foreach (var item in t) {
                if (item == null) {
                    continue;
                }
                item.Close();
            }
        }
        /// <summary>
        /// Only the values are closed; the keys are left as they are.
        /// </summary>
        public static void CloseItems<K, V>(this IDictionary<K, V> d) where V : IClosable {
            foreach (var kv in d) {
                var item = kv.Value;
                if (item == null) {
                    continue;
                }
                item.Close();
            }
        }

        /// <summary>
        /// Tries three things in order: a pool release, stopping if it reports success; Destroy on
        /// the GameObject when the object is IGameObjectDestroyable; otherwise a plain Close. The
        /// Destroy path does not call Close itself; for a ClosableMonoBehaviour, its OnDestroy runs
        /// Close when Unity destroys it.
        /// </summary>
        public static void ReleaseOrDestroyOrClose(this IClosable c) {
            if ((c as IPoolable).TryPoolableRelease()) {
                return;
            }
            var destroyable = c as IGameObjectDestroyable;
            if (destroyable != null) {
                // Any exception thrown by Destroy is swallowed, so a loop over many items keeps
                // going past a failing one.
                try {
                    UnityEngine.Object.Destroy(destroyable.gameObject);
                } catch (Exception) {
                }
            } else {
                c.Close();
            }
        }

        /// <summary>
        /// Items stay in the container; each one is only released, destroyed or closed.
        /// </summary>
        public static void ReleaseOrDestroyOrCloseItems<T>(this LinkedList<T> container) where T : IClosable {
            for (var node = container.First; node != null; node = node.Next) {
                var item = node.Value as IClosable;
                if (item == null) continue;
                item.ReleaseOrDestroyOrClose();
            }
        }
        public static void ReleaseOrDestroyOrCloseItems<T>(this IList<T> container) where T : IClosable {
            for (int i = 0; i < container.Count; i++) {
                var item = container[i] as IClosable;
                if (item == null) continue;
                item.ReleaseOrDestroyOrClose();
            }
        }
        public static void ReleaseOrDestroyOrCloseItems<T>(this IEnumerable<T> container) where T : IClosable {
            foreach (var item in container) {
                var c = item as IClosable;
                if (c == null) continue;
                c.ReleaseOrDestroyOrClose();
            }
        }

        public static void ReleaseOrDestroy(this IGameObjectDestroyable d) {
            var fc = d as IFullClosable;
            // An already closed object is returned from at once, with no pool release and no
            // Destroy.
            if (fc != null && fc.IsClosed) return;
            if (d is IPoolable poolable && poolable.TryPoolableRelease()) {
                return;
            }
            UnityEngine.Object.Destroy(d.gameObject);
        }

        public static DisposeProxy MakeDisposable(this IClosable c) {
            return new DisposeProxy(c);
        }


        public static DisposeAction MakeDisposable(this Action action) {
            return new DisposeAction(action);
        }
        public static IListReleaseLightPoolProxy<T> MakeAutoReleaseLightPoolItems<T>(this IList<T> list) {
            return new IListReleaseLightPoolProxy<T>(list);
        }

        public static ReleaseLightPoolProxy<T> MakeAutoReleaseLightPool<T>(this T pooleditem) where T : class {
            return new ReleaseLightPoolProxy<T>(pooleditem);
        }
    }

    public abstract class ClosableBase : IFullClosable {

        /// <summary>
        /// Kept out of Newtonsoft.Json serialization.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsClosed { get; protected set; }

        public event Action<object> WillClose;

        public virtual void ClearEvent() {
            WillClose = null;
        }

        /// <summary>
        /// Unlike ClosableMonoBehaviour, IsClosed turns true before anything else, so WillClose
        /// listeners and DoClose already see the object as closed. An IPoolable is cleared before
        /// the listeners run.
        /// </summary>
        public void Close() {
            this.IsClosed = true;
            if (this is IPoolable poolable) {
                poolable.Clear();
            }
            if (WillClose != null) {
                WillClose(this);
            }
            DoClose();
            ClearEvent();
        }

        protected abstract void DoClose();
    }



    public struct ReleaseLightPoolProxy<T> : IDisposable where T : class {
        T target;
        public ReleaseLightPoolProxy(T target) {
            this.target = target;
        }

        public void Dispose() {
            CacheManager.Shared.ReleaseLightPoolItem<T>(this.target);
            this.target = default;
        }

    }

    public struct IListReleaseLightPoolProxy<T> : IDisposable {
        IList<T> target;
        public IListReleaseLightPoolProxy(IList<T> target) {
            this.target = target;
        }

        /// <summary>
        /// Items go back to the light pool first, then the list is emptied so it no longer holds
        /// references to pooled items.
        /// </summary>
        public void Dispose() {
            this.target.ReleaseLightPoolItems();
            this.target.Clear();
            this.target = default;
        }

    }
    public struct IListClearProxy<T> : IDisposable {
        IList<T> target;
        public IListClearProxy(IList<T> target) {
            this.target = target;
        }

        public void Dispose() {
            this.target.Clear();
            this.target = default;
        }

    }

    public struct DisposeProxy : IDisposable {
        IClosable target;
        public DisposeProxy(IClosable target) {
            this.target = target;
        }

        public void Dispose() {
            // After the first Dispose the target is null, so disposing the same value again does
            // nothing.
            if (this.target == null) return;
            this.target.Close();
            this.target = null;
        }
    }
    public struct DisposeAction : IDisposable {
        Action act;
        public DisposeAction(Action act) {
            this.act = act;
        }

        public void Dispose() {
            act();
            this.act = null;
        }
    }
}
