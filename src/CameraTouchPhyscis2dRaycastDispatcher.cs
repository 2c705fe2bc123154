/*
 * Sends a camera's touch input, resolved by 2D physics raycasts, as events to the GameObjects
 * under each finger. A touch that begins takes a pooled context and stores it under its finger id.
 * Each move raycasts again, sends exit and enter when the object under the finger changes, sends
 * over, and starts or continues a drag once the threshold is passed, which can create a drag item.
 * When the touch ends, its context is removed and released to the pool, after ended, drag, drop
 * and tap events go to the object found at release. The isHit and hit fields are scratch results
 * that each handler reads right after calling Raycast, and began must run before moved or ended
 * for the same finger id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Evnonex
{
    public class CameraTouchPhyscis2dRaycastDispatcher : ClosableBase, ICameraTouchRaycastDispatcher
    {
        /// <summary>
        /// When false, raycasts test every layer and layerMask is ignored; SetLayerMask turns it
        /// on.
        /// </summary>
        public bool useLayermask;
        public int layerMask;
        /// <summary>
        /// When true, all three handlers return for a touch that began over a UI object, so such a
        /// touch never gets a context and is never looked up.
        /// </summary>
        public bool skipTapOverUnityEventObject = true;
        public float dragThreshold = 5.0f;

        /// <summary>
        /// Overwritten by every Raycast call and only valid until the next one.
        /// </summary>
        private bool isHit;
        private RaycastHit2D hit;
        /// <summary>
        /// Holds one context per active finger id, added in HandleTouchBegan and removed in
        /// HandleTouchEnded.
        /// </summary>
        private Dictionary<int, TouchContext> contexts = new Dictionary<int, TouchContext>();
        private Queue<TouchContext> pool = new Queue<TouchContext>();

        /// <summary>
        /// Five contexts are made up front so the first few touches don't allocate.
        /// </summary>
        public CameraTouchPhyscis2dRaycastDispatcher()
        {
            const int preCached = 5;

            for (int i = 0; i < preCached; ++i) pool.Enqueue(new TouchContext());
        }

        /// <summary>
        /// Both handlers and the pool methods use these collections, so touch handling ends with
        /// closing.
        /// </summary>
        protected override void DoClose()
        {
            pool = null;
            contexts = null;
        }

        public void SetLayerMask(int mask)
        {
            useLayermask = true;
            layerMask = mask;
        }

        public int LayerMask { get { return layerMask; } }

        /// <summary>
        /// The ray runs from the finger's screen point through the finger's camera, with a length
        /// equal to the clip range, e.g. near 0.3 and far 1000 give 999.7.
        /// </summary>
        private void Raycast(TouchFinger f)
        {
            var camera = f.touchHelper.camera;
            var ray = camera.ScreenPointToRay(f.ScreenPosition);
            var length = camera.farClipPlane - camera.nearClipPlane;

            if (useLayermask) hit = Physics2D.Raycast(ray.origin, ray.direction, length, layerMask);
            else hit = Physics2D.Raycast(ray.origin, ray.direction, length);

            isHit = hit.collider != null;
        }

        private TouchContext NewTouchContext()
        {
            // An empty pool allocates a new context, and releasing it later grows the pool past
            // its first five.
            if (pool.Count > 0) return pool.Dequeue();
            return new TouchContext();
        }

        private void ReleaseTouchContext(TouchContext c)
        {
            // Clearing first means a pooled context holds no GameObject or drag item from its last
            // touch.
            c.Clear();
            pool.Enqueue(c);
        }

        public virtual void HandleTouchBegan(TouchFinger f)
        {
            if (skipTapOverUnityEventObject && f.isBeganOverUiObject) return;

            var context = NewTouchContext();

            Raycast(f);

            // A miss still stores the context so moved and ended find one, and with touchBegan
            // left null no tap can fire for this touch.
            if (!isHit)
            {
                contexts[f.FingerId] = context;
                return;
            }

            // The hit object becomes both the current hover and the began target that a later tap
            // must match.
            var go = context.hover = context.touchBegan = hit.transform.gameObject;
            contexts[f.FingerId] = context;

            ExecuteEvents.Execute<ICameraTouchBegan>(go, null, (handler, data) => { handler.OnCameraTouchBegan(f); });
        }

        public virtual void HandleTouchMoved(TouchFinger f)
        {
            if (skipTapOverUnityEventObject && f.isBeganOverUiObject) return;

            // Throws if no context was stored for this finger id.
            var context = contexts[f.FingerId];

            Raycast(f);

            var newHoverGo = !isHit ? null : hit.transform.gameObject;
            var lastHover = context.hover;
            context.hover = newHoverGo;

            // Exit goes to the old object and enter to the new one, with the current drag item so
            // the new target can react to what is dragged over it.
            if (lastHover != context.hover)
            {
                if (lastHover != null)
                    ExecuteEvents.Execute<ICameraTouchExit>(lastHover, null, (handler, data) => { handler.OnCameraTouchExit(f); });
                if (context.hover != null)
                    ExecuteEvents.Execute<ICameraTouchEnter>(context.hover, null, (handler, data) => { handler.OnCameraTouchEnter(f, context.dragItem); });
            }

            // Dragging starts once the finger's total dragged length reaches dragThreshold, for
            // example 5 units, with an object under the finger, and stays on until the touch ends.
            var justBeginDragging = !context.isDragging && context.hover != null && f.totalDraggedLength >= dragThreshold;
            context.isDragging = context.isDragging ? true : justBeginDragging;

            // With nothing under the finger, no over or drag events are sent, and dragging does
            // not start.
            if (context.hover == null) return;

            // send events

            ExecuteEvents.Execute<ICameraTouchOver>(context.hover, null, (handler, data) => { handler.OnCameraTouchOver(f); });

            if (context.isDragging)
            {
                if (justBeginDragging)
                {
                    // The drag begins on the object under the finger, and a creator component on
                    // that object may make the drag item used by later moves and the drop.
                    ExecuteEvents.Execute<ICameraTouchDragBegan>(newHoverGo, null, (handler, data) => { handler.OnCameraTouchDragBegan(f); });

                    var creator = newHoverGo.GetComponent<ICameraTouchDragItemCreator>();
                    if (creator != null) context.dragItem = creator.CreateDragItem(f);
                }
                else
                {
                    // Later moves first let the item's creator update the item, then tell the
                    // hovered object.
                    if (context.dragItem != null) context.dragItem.Creator.OnDragItemUpdate(f, context.dragItem);
                    ExecuteEvents.Execute<ICameraTouchDragMoved>(newHoverGo, null, (handler, data) => { handler.OnCameraTouchDragMoved(f, context.dragItem); });
                }
            }
        }

        public virtual void HandleTouchEnded(TouchFinger f, bool is_tap)
        {
            if (skipTapOverUnityEventObject && f.isBeganOverUiObject) return;

            // pop context out
            var context = contexts[f.FingerId];
            // The context is removed before any event is sent, so the finger id is free again
            // whatever the handlers do.
            contexts.Remove(f.FingerId);

            // process event

            Raycast(f);

            // The target comes from a fresh raycast at release, not from the stored hover.
            var lastHoverGo = !isHit ? null : hit.transform.gameObject;

            // Ended, drag ended, drop and tap events need an object under the finger at release;
            // otherwise only a drag item's creator hears the drop, with no target.
            if (lastHoverGo != null)
            {
                ExecuteEvents.Execute<ICameraTouchEnded>(lastHoverGo, null, (handler, data) => { handler.OnCameraTouchEnded(f); });

                if (context.isDragging)
                {
                    ExecuteEvents.Execute<ICameraTouchDragEnded>(lastHoverGo, null, (handler, data) => { handler.OnCameraTouchDragEnded(f); });

                    if (context.dragItem != null)
                    {
                        ExecuteEvents.Execute<ICameraTouchDragItemDropped>(lastHoverGo, null, (handler, data) => { handler.OnCameraTouchItemDropped(f, context.dragItem); });
                        context.dragItem.Creator.OnDragItemDropped(context.dragItem, lastHoverGo);
                    }
                }

                // A tap needs the release object to be the began object and is_tap to be true;
                // touchBegan is null when the touch began on nothing, so such a touch cannot tap.
                if (lastHoverGo == context.touchBegan)
                {
                    if (is_tap)
                        ExecuteEvents.Execute<ICameraTouchTapped>(lastHoverGo, null, (handler, data) => { handler.OnCameraTouchTapped(f); });
                }
            }
            else if (context.dragItem != null)
            {
                context.dragItem.Creator.OnDragItemDropped(context.dragItem, null);
            }

            // Clear resets isDragging, so a reused context starts out not dragging.
            ReleaseTouchContext(context);
        }

        /// <summary>
        /// Per-finger state that lives from began to ended, then is cleared and pooled.
        /// </summary>
        public class TouchContext : IClosable
        {
            public GameObject touchBegan;
            public GameObject hover;
            public bool isDragging;
            public ICameraTouchDragItem dragItem;

            public void Clear()
            {
                touchBegan = null;
                hover = null;
                isDragging = false;
                dragItem = null;
            }

            public void Close()
            {
                Clear();
            }
        }
    }
}
