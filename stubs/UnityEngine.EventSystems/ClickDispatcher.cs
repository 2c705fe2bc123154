// Host-side helper, not a Unity type: what a left-mouse tap on a GameObject does through Unity's
// EventSystem (as its standalone input module sends it), for the host's `click` command.
namespace UnityEngine.EventSystems
{
    public static class ClickDispatcher
    {
        const int kMOUSE_LEFT = -1;

        // Press: pointer down goes to go or its nearest parent with a down handler; that object
        // (or else the nearest click handler) is the pressed object. Release: pointer up goes to the
        // pressed object, and the click too if it is still the nearest click handler from go.
        // Returns false when nothing under go took the press (go inactive, or no handlers).
        public static bool Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) { return false; }
            var data = new PointerEventData(kMOUSE_LEFT);

            GameObject pressed = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(go, data, (h, d) => h.OnPointerDown((PointerEventData)d));
            if (pressed == null) { pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go); }
            if (pressed == null) { return false; }

            ExecuteEvents.Execute<IPointerUpHandler>(pressed, data, (h, d) => h.OnPointerUp((PointerEventData)d));
            if (ExecuteEvents.GetEventHandler<IPointerClickHandler>(go) == pressed)
            {
                ExecuteEvents.Execute<IPointerClickHandler>(pressed, data, (h, d) => h.OnPointerClick((PointerEventData)d));
            }
            return true;
        }
    }
}
