// Stand-in for UnityEngine.Input (Unity engine): keys and one finger, set by the host's commands
// before the frame they take effect in.
namespace UnityEngine
{
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        static KeyCode key;
        static int keyFrame = -1;
        static Touch touch;
        static bool touching;
        public static bool GetKeyUp(KeyCode k) { return key == k && keyFrame + 1 == Time.frameCount; }

        public static int touchCount { get { return touching ? 1 : 0; } }
        public static Touch GetTouch(int index) { return touch; }

        /// The host's `key NAME`: the key is down for the next frame and up the frame after.
        public static void PressKey(KeyCode k)
        {
            key = k;
            keyFrame = Time.frameCount + 1;
        }

        /// The host's `touch down|move|up X Y`, for the next frame.
        public static void SetTouch(TouchPhase phase, Vector2 position)
        {
            Vector2 delta = touching && phase != TouchPhase.Began ? position - touch.position : Vector2.zero;
            touch = new Touch { fingerId = 0, position = position, deltaPosition = delta, phase = phase, tapCount = 1 };
            touching = true;
        }

        internal static void EndFrame()
        {
            if (!touching) { return; }
            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) { touching = false; }
            else { touch.phase = TouchPhase.Stationary; touch.deltaPosition = Vector2.zero; }
        }
    }
}
