// Stand-in for UnityEngine.EventSystems.EventSystem (Unity engine): the scene's one event system.
// The stand-in draws no UI, so no screen point lands on a UI object; the host's `click` reaches UI
// objects by name instead.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        void OnEnable() { if (current == null) { current = this; } }

        void OnDisable() { if (current == this) { current = null; } }

        /// Whether the pointer (a touch's finger id, or -1 for the mouse) is over a UI object.
        public bool IsPointerOverGameObject(int pointerId) { return false; }
    }
}
