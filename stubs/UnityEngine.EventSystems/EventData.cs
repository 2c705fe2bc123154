// Stand-in for UnityEngine.EventSystems.BaseEventData and PointerEventData (Unity engine).
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        internal BaseEventData() { }
    }

    public class PointerEventData : BaseEventData
    {
        // -1 is the left mouse button; touches use their finger id.
        public int pointerId { get; set; }

        internal PointerEventData(int pointerId) { this.pointerId = pointerId; }
    }
}
