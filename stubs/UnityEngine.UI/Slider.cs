// Stand-in for UnityEngine.UI.Slider, Scrollbar and ScrollRect (Unity UI): values the game sets and reads.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    // The value stays in the slider's default 0..1 range (the game never changes the range).
    public class Slider : Selectable
    {
        [SerializeField] float m_Value;

        public float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp01(value); }
        }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;
        [NonSerialized] internal Action<float> valueChanged;

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (v == m_Value) { return; }
                m_Value = v;
                valueChanged?.Invoke(v);
            }
        }
    }

    // Moving the horizontal scrollbar scrolls the view and reports the new normalized position: the
    // content (set in prefab data) slides left over the viewport (this object unless set), from its
    // left edge on the viewport's left edge at 0 to its right edge on the viewport's right edge at 1.
    public class ScrollRect : Behaviour
    {
        [SerializeField] Scrollbar m_HorizontalScrollbar;
        [SerializeField, HideInInspector] RectTransform m_Content;
        [SerializeField, HideInInspector] RectTransform m_Viewport;
        [NonSerialized] Scrollbar hooked;
        [NonSerialized] UnityEvent<Vector2> m_OnValueChanged;
        [NonSerialized] Vector2 normalizedPosition;

        public Scrollbar horizontalScrollbar
        {
            get { Hook(); return m_HorizontalScrollbar; }
            set { m_HorizontalScrollbar = value; Hook(); }
        }

        public UnityEvent<Vector2> onValueChanged
        {
            get { return m_OnValueChanged ??= new UnityEvent<Vector2>(); }
        }

        void Hook()
        {
            if (ReferenceEquals(hooked, m_HorizontalScrollbar)) { return; }
            if (!ReferenceEquals(hooked, null)) { hooked.valueChanged -= HorizontalScrolled; }
            hooked = m_HorizontalScrollbar;
            if (!ReferenceEquals(hooked, null)) { hooked.valueChanged += HorizontalScrolled; }
        }

        void HorizontalScrolled(float x)
        {
            normalizedPosition.x = x;
            if (m_Content != null)
            {
                // As Unity's SetNormalizedPosition: the content's left edge, in the viewport's space (its
                // local position plus its rect, i.e. from its anchors and pivot), goes to the viewport's
                // left edge less x times the hidden width.
                var view = (m_Viewport != null ? m_Viewport : transform as RectTransform).rect;
                var content = m_Content.rect;
                float hidden = Mathf.Max(0f, content.width - view.width);
                float contentMin = m_Content.localPosition.x + content.xMin;
                float targetMin = view.xMin - x * hidden;
                m_Content.anchoredPosition = new Vector2(m_Content.anchoredPosition.x + targetMin - contentMin, m_Content.anchoredPosition.y);
            }
            if (isActiveAndEnabled) { onValueChanged.Invoke(normalizedPosition); }
        }
    }
}
