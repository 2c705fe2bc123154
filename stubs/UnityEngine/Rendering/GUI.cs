// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI, GUILayout, GUIStyle, GUIStyleState,
// GUIContent, RectOffset, GUIUtility, Event, EventType, FocusType): there is no GUI pass and no
// pointer over it, so nothing is drawn, no button is pressed and selections stay as they are.
namespace UnityEngine
{
    public enum FocusType { Passive }

    public enum EventType { MouseUp = 1, Layout = 8 }

    public sealed class Event
    {
        static readonly Event layout = new Event();

        /// The event being processed: with no input on the GUI, always a layout pass.
        public static Event current { get { return layout; } }

        public EventType type { get { return EventType.Layout; } }

        public EventType GetTypeForControl(int controlID) { return type; }
    }

    public static class GUIUtility
    {
        static int lastControlID;

        /// A new id for each control asked for.
        public static int GetControlID(FocusType focus) { return ++lastControlID; }
    }

    public class GUIContent
    {
        public string text { get; set; } = "";
    }

    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
    }

    public class GUIStyle
    {
        const float kLineHeight = 16f;

        public GUIStyleState normal { get; } = new GUIStyleState();
        public GUIStyleState hover { get; } = new GUIStyleState();
        public GUIStyleState onHover { get; } = new GUIStyleState();
        public RectOffset padding { get; } = new RectOffset();

        /// One line of text plus the vertical padding.
        public float CalcHeight(GUIContent content, float width) { return kLineHeight + padding.top + padding.bottom; }
    }

    public sealed class GUILayoutOption
    {
        internal readonly float height;

        internal GUILayoutOption(float height) { this.height = height; }
    }

    public static class GUI
    {
        public static void Box(Rect position, string text, string style) { }

        public static bool Button(Rect position, GUIContent content, string style) { return false; }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }

        public static void EndScrollView() { }

        public static int SelectionGrid(Rect position, int selected, GUIContent[] contents, int xCount, GUIStyle style) { return selected; }
    }

    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }

        public static GUILayoutOption Height(float height) { return new GUILayoutOption(height); }
    }
}
