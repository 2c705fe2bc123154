/*
 * Turns Unity pointer callbacks into four events (down, up, cancel and tap) and tracks one pointer
 * id so that up and exit can be matched to the press. Clear resets the tracking and drops every
 * subscriber; Init and OnDestroy both call it, so pooled reuse starts with no listeners.
 */
namespace Evnonex
{
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class UITouchListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerClickHandler, IPoolable, IClearInit
    {
        /// <summary>
        /// kNO_POINTER means no pointer is being tracked; 0 is a real id (the first finger).
        /// </summary>
        private const int kNO_POINTER = int.MinValue;
        /// <summary>
        /// Id of the pointer from the latest press.
        /// </summary>
        private int validId = kNO_POINTER;
        public bool IsInPool { get; set; }
        public IPool LinkedPool { get; set; }

        public void Clear()
        {
            this.validId = kNO_POINTER;
            this.DidTouchDown = this.DidTouchTap = this.DidTouchUp = this.DidTouchCancel = null;
        }

        public void Init()
        {
            this.Clear();
        }

        private void OnDestroy()
        {
            Clear();
        }

        public void OnPointerDown(PointerEventData d)
        {
            // Each press overwrites the tracked id, so a second finger takes over tracking.
            this.validId = d.pointerId;
            this.DidTouchDown?.Invoke(this, d);
        }

        public void OnPointerUp(PointerEventData d)
        {
            // Only an untracked release is dropped. A release from another pointer still raises
            // DidTouchUp but keeps tracking: tracking 0, an up from 1 fires the event and validId
            // stays 0.
            if (d.pointerId != this.validId && this.validId == kNO_POINTER)
            {
                return;
            }
            if (d.pointerId == this.validId) this.validId = kNO_POINTER;
            this.DidTouchUp?.Invoke(this, d);
        }

        public void OnPointerExit(PointerEventData d)
        {
            // Only the tracked pointer leaving cancels. Its later release then meets the untracked
            // branch above and raises no DidTouchUp.
            if (d.pointerId != this.validId)
            {
                return;
            }
        
            this.validId = kNO_POINTER;
            this.DidTouchCancel?.Invoke(this, d);
        }

        public void OnPointerClick(PointerEventData d)
        {
            // Taps are not filtered by pointer id.
            this.DidTouchTap?.Invoke(this, d);
        }

        public event Action<UITouchListener, PointerEventData> DidTouchDown;
        public event Action<UITouchListener, PointerEventData> DidTouchUp;
        public event Action<UITouchListener, PointerEventData> DidTouchCancel;
        public event Action<UITouchListener, PointerEventData> DidTouchTap;
    }
}
