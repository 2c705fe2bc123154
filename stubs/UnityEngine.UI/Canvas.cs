// Stand-in for UnityEngine.Canvas, CanvasGroup and RenderMode (Unity UI module, namespace UnityEngine):
// the settings the game makes; nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera }

    public class Canvas : Behaviour
    {
        Camera m_Camera;
        int m_SortingOrder;
        RenderMode m_RenderMode;
        bool m_PixelPerfect;

        public Camera worldCamera
        {
            get { return m_Camera; }
            set { m_Camera = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; }
        }

        public bool pixelPerfect
        {
            get { return m_PixelPerfect; }
            set { m_PixelPerfect = value; }
        }
    }

    // interactable = false makes every Selectable under it non-interactable.
    public class CanvasGroup : Behaviour
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }
    }
}
