// Stand-in for UnityEngine.UI.Selectable and Button (Unity UI): interactable state and onClick.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // As in Unity, a Selectable takes pointer down and up itself, so a press on it is never handed to a
    // parent; it only changes its pressed look there, which the stand-in doesn't draw.
    public class Selectable : Behaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        // Interactable itself and not inside a CanvasGroup that turned interaction off.
        internal bool IsInteractable()
        {
            if (!m_Interactable) { return false; }
            var groups = new List<CanvasGroup>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                t.GetComponents(groups);
                foreach (CanvasGroup g in groups)
                {
                    if (g.enabled && !g.interactable) { return false; }
                }
            }
            return true;
        }

        public void OnPointerDown(PointerEventData eventData) { }

        public void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        // Listeners added at run time belong to this button only; a clone starts with none.
        [System.NonSerialized] ButtonClickedEvent m_OnClick;

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick ??= new ButtonClickedEvent(); }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled || !IsInteractable()) { return; }
            onClick.Invoke();
        }
    }
}
