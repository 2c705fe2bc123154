/*
 * Forwards pointer clicks on its object to DidClick subscribers, passing itself, after logging the
 * press, the click and the boot ready state.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Evnonex
{
    // = 요런 류의 형태가 마음에 들지만 이건 임시 목적 구현
    public class UiButton : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
    {
        // send ui-self
        public event Action<UiButton> DidClick;
        void OnDestroy()
        {
            // Clearing the event on destroy releases every reference held to the subscribed
            // handlers.
            DidClick = null;
        }
        public void OnPointerDown(PointerEventData eventData)
        {
            KyExtension.DWarning(string.Format("[P-DOWN] {0}", name));
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            KyExtension.DWarning(string.Format("[P-CLICK] {0}, Boot:{1}", name, Boot.IsReady));
            Boot.PrintReadyState();
            if (DidClick == null)
            {
                return;
            }
            DidClick(this);
        }
    }
}
