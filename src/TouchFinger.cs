using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// One finger on the screen from began to ended, as CameraTouchHelper tracks it: positions in
    /// screen pixels, the dragged length, the elapsed unscaled time and a short history of moves.
    /// </summary>
    public class TouchFinger : IClosable
    {
        /// <summary>
        /// About one second of frames at 60 fps.
        /// </summary>
        public const int kRECORD_CAPACITY = 60;

        public CameraTouchHelper touchHelper;

        public int FingerId { get; protected set; }
        public Vector2 ScreenPosition { get; protected set; }
        public Vector2 BeganScreenPosition { get; protected set; }
        public Vector2 BeganWorldPosition { get; protected set; }

        public Vector2 WorldPosition
        {
            get { return touchHelper.camera.ScreenToWorldPoint(ScreenPosition); }
        }

        public bool isBeganOverUiObject;
        /// <summary>
        /// Sum of every move in screen pixels, so a finger that goes and comes back has dragged
        /// both ways.
        /// </summary>
        public float totalDraggedLength;
        /// <summary>
        /// Unscaled seconds since the finger began.
        /// </summary>
        public float touchElapsedSec;

        private RingBuffer<FingerRecordData> records = new RingBuffer<FingerRecordData>(kRECORD_CAPACITY);

        public TouchFinger(CameraTouchHelper touch_helper)
        {
            touchHelper = touch_helper;
        }

        public void Began(int finger_id, Vector2 screen_pos, bool over_ui)
        {
            FingerId = finger_id;
            ScreenPosition = BeganScreenPosition = screen_pos;
            BeganWorldPosition = touchHelper.camera.ScreenToWorldPoint(screen_pos);
            isBeganOverUiObject = over_ui;
            totalDraggedLength = 0f;
            touchElapsedSec = 0f;

            records.Clear();
            Record(Vector2.zero);
        }

        public void Moved(Vector2 screen_pos)
        {
            var delta = screen_pos - ScreenPosition;
            ScreenPosition = screen_pos;
            totalDraggedLength += delta.magnitude;
            Record(delta);
        }

        public void UpdateTime(float unscaled_delta)
        {
            touchElapsedSec += unscaled_delta;
        }

        private void Record(Vector2 delta)
        {
            var data = new FingerRecordData() { timeStamp = Time.unscaledTime, screenPosition = ScreenPosition, screenDelta = delta };
            records.Enqueue(ref data);
        }

        /// <summary>
        /// The screen movement of the last past_sec seconds: returns its direction and gives its
        /// length in pixels. A finger that went right 30 and back left 10 in that time moved 20
        /// to the right.
        /// </summary>
        public Vector2 GetPastMoving(float past_sec, out float magnitude)
        {
            var since = Time.unscaledTime - past_sec;
            var moved = Vector2.zero;
            records.ForEachHeadToTail((r, i) => {
                if (r.timeStamp < since) return false;
                moved += r.screenDelta;
                return true;
            });

            magnitude = moved.magnitude;
            return moved.normalized;
        }

        public void Close()
        {
            records?.Close();
            records = null;
            touchHelper = null;
        }
    }
}
