using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Evnonex
{
    /// <summary>
    /// Sits on a camera and turns the screen's touches into TouchFingers: each frame it reads the
    /// touches, raises TouchBegan/TouchMoved/TouchEnded and hands every finger to the raycast
    /// dispatchers, which send the ICameraTouch* events to the objects under it.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class CameraTouchHelper : MonoBehaviour
    {
        /// <summary>
        /// A touch that ends after dragging less than this many screen pixels is a tap.
        /// </summary>
        public float tapDragThreshold = 20f;

        public Camera camera { get; protected set; }

        public event TouchFingerDelegate TouchBegan;
        public event TouchFingerDelegate TouchMoved;
        public event TouchFingerTapDelegate TouchEnded;

        private readonly Dictionary<int, TouchFinger> fingers = new Dictionary<int, TouchFinger>();
        private readonly Stack<TouchFinger> pool = new Stack<TouchFinger>();
        private readonly List<ICameraTouchRaycastDispatcher> dispatchers = new List<ICameraTouchRaycastDispatcher>();

        private void Awake()
        {
            camera = GetComponent<Camera>();
        }

        private void OnDestroy()
        {
            foreach (var d in dispatchers)
            {
                (d as IClosable)?.Close();
            }
            dispatchers.Clear();
            TouchBegan = null;
            TouchMoved = null;
            TouchEnded = null;
            camera = null;
        }

        /// <summary>
        /// Adds a dispatcher that raycasts every finger against the colliders of layer_mask.
        /// </summary>
        public CameraTouchPhyscis2dRaycastDispatcher AddPhysics2DRaycastDispatcher(int layer_mask)
        {
            var d = new CameraTouchPhyscis2dRaycastDispatcher();
            d.SetLayerMask(layer_mask);
            dispatchers.Add(d);
            return d;
        }

        private void Update()
        {
            for (int i = 0, cnt = Input.touchCount; i < cnt; i++)
            {
                var t = Input.GetTouch(i);
                switch (t.phase)
                {
                    case TouchPhase.Began:
                        BeginFinger(t);
                        break;
                    case TouchPhase.Moved:
                        MoveFinger(t);
                        break;
                    case TouchPhase.Ended:
                        EndFinger(t, true);
                        break;
                    case TouchPhase.Canceled:
                        EndFinger(t, false);
                        break;
                }
            }

            foreach (var f in fingers.Values)
            {
                f.UpdateTime(Time.unscaledDeltaTime);
            }
        }

        private void BeginFinger(Touch t)
        {
            // A finger id that began again without an end is restarted.
            TouchFinger f;
            if (!fingers.TryGetValue(t.fingerId, out f))
            {
                f = pool.Count > 0 ? pool.Pop() : new TouchFinger(this);
                fingers.Add(t.fingerId, f);
            }

            var es = EventSystem.current;
            f.Began(t.fingerId, t.position, es != null && es.IsPointerOverGameObject(t.fingerId));

            TouchBegan?.Invoke(f);
            foreach (var d in dispatchers.ToArray())
            {
                d.HandleTouchBegan(f);
            }
        }

        private void MoveFinger(Touch t)
        {
            TouchFinger f;
            if (!fingers.TryGetValue(t.fingerId, out f)) return;

            f.Moved(t.position);

            TouchMoved?.Invoke(f);
            foreach (var d in dispatchers.ToArray())
            {
                d.HandleTouchMoved(f);
            }
        }

        /// <summary>
        /// A cancelled touch is never a tap. The finger goes back to the pool after every listener
        /// has read it.
        /// </summary>
        private void EndFinger(Touch t, bool ended)
        {
            TouchFinger f;
            if (!fingers.TryGetValue(t.fingerId, out f)) return;
            fingers.Remove(t.fingerId);

            if (f.ScreenPosition != t.position)
            {
                f.Moved(t.position);
            }

            bool is_tap = ended && f.totalDraggedLength < tapDragThreshold;

            TouchEnded?.Invoke(f, is_tap);
            foreach (var d in dispatchers.ToArray())
            {
                d.HandleTouchEnded(f, is_tap);
            }

            pool.Push(f);
        }
    }
}
