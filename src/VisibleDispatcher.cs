/*
 * Turns Unity's renderer visibility messages for this GameObject into C# events that carry the
 * dispatcher itself. On destroy, it clears both events and the listener field.
 */
using System;
using UnityEngine;

namespace Evnonex
{
    public class VisibleDispatcher : MonoBehaviour
    {
        public IVisibleListener listener;

        public event Action<VisibleDispatcher> DidBecomeInvisible;
        public event Action<VisibleDispatcher> DidBecomeVisible;

        void OnDestroy()
        {
            Clear();
            listener = null;
        }

        public void Clear()
        {
            DidBecomeInvisible = null;
            DidBecomeVisible = null;
        }

        /// <summary>
        /// Unity sends this message only when the GameObject has a Renderer, once no camera renders
        /// it any longer.
        /// </summary>
        void OnBecameInvisible()
        {
            DidBecomeInvisible?.Invoke(this);
        }
        void OnBecameVisible()
        {
            DidBecomeVisible?.Invoke(this);
        }
    }
}
