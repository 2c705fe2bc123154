using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Touch events of one collider: a finger that begins with the collider first under it (along
    /// the camera's ray, within layerMask when useLayermask) is followed until it ends, and a tap
    /// is reported when the helper calls its end a tap. Events arrive only while listening.
    /// </summary>
    public class ColliderTouchEvent : IClosable
    {
        public bool useLayermask;
        public int layerMask;

        public event Action<ColliderTouchEvent, TouchFinger> TouchBegan;
        public event Action<ColliderTouchEvent, TouchFinger> TouchMoved;
        public event Action<ColliderTouchEvent, TouchFinger> TouchEnded;
        public event Action<ColliderTouchEvent, TouchFinger> Tapped;

        public Collider2D Collider { get; protected set; }
        public CameraTouchHelper TouchHelper { get; protected set; }
        public bool IsActive { get; protected set; }

        private readonly List<TouchFinger> fingers = new List<TouchFinger>();

        /// <summary>
        /// Without a helper, the main camera's is used.
        /// </summary>
        public ColliderTouchEvent(Collider2D collider, CameraTouchHelper touch_helper)
        {
            Collider = collider;
            TouchHelper = touch_helper != null ? touch_helper : Camera.main.GetComponent<CameraTouchHelper>();
        }

        public void StartListen()
        {
            if (IsActive) return;
            IsActive = true;
            TouchHelper.TouchBegan += Helper_TouchBegan;
            TouchHelper.TouchMoved += Helper_TouchMoved;
            TouchHelper.TouchEnded += Helper_TouchEnded;
        }

        /// <summary>
        /// Fingers being followed are dropped without an end event.
        /// </summary>
        public void StopListen()
        {
            if (!IsActive) return;
            IsActive = false;
            if (TouchHelper != null)
            {
                TouchHelper.TouchBegan -= Helper_TouchBegan;
                TouchHelper.TouchMoved -= Helper_TouchMoved;
                TouchHelper.TouchEnded -= Helper_TouchEnded;
            }
            fingers.Clear();
        }

        public void Close()
        {
            StopListen();
            TouchBegan = null;
            TouchMoved = null;
            TouchEnded = null;
            Tapped = null;
            Collider = null;
            TouchHelper = null;
        }

        private bool IsHit(TouchFinger f)
        {
            if (Collider == null) return false;
            var camera = TouchHelper.camera;
            var ray = camera.ScreenPointToRay(f.ScreenPosition);
            var length = camera.farClipPlane - camera.nearClipPlane;
            var hit = useLayermask
                ? Physics2D.Raycast(ray.origin, ray.direction, length, layerMask)
                : Physics2D.Raycast(ray.origin, ray.direction, length);
            return hit.collider == Collider;
        }

        private void Helper_TouchBegan(TouchFinger f)
        {
            if (!IsHit(f)) return;
            fingers.Add(f);
            TouchBegan?.Invoke(this, f);
        }

        private void Helper_TouchMoved(TouchFinger f)
        {
            if (!fingers.Contains(f)) return;
            TouchMoved?.Invoke(this, f);
        }

        private void Helper_TouchEnded(TouchFinger f, bool is_tap)
        {
            if (!fingers.Remove(f)) return;
            TouchEnded?.Invoke(this, f);
            if (is_tap)
            {
                Tapped?.Invoke(this, f);
            }
        }
    }
}
