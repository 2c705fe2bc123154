// Stand-in for Chronos.Timeline and Chronos.RigidbodyTimeline2D (Chronos plug-in): an object's
// own time, scaled by the global clock it follows.
using System;
using UnityEngine;

namespace Chronos
{
    public class Timeline : MonoBehaviour
    {
        /// Key of the global clock this timeline follows; with no such clock it runs at scale 1.
        public string globalClockKey = "";

        [NonSerialized] float elapsed;
        [NonSerialized] RigidbodyTimeline2D body2D;

        internal Clock clock { get { return Timekeeper.TryFindClock(globalClockKey); } }

        internal float timeScale
        {
            get
            {
                Clock c = clock;
                return c == null ? 1f : c.timeScale;
            }
        }

        /// Seconds this timeline has run, at its own scale.
        public float time { get { return elapsed; } }

        public float deltaTime { get { return Time.deltaTime * timeScale; } }

        public RigidbodyTimeline2D rigidbody2D
        {
            get
            {
                if (body2D == null || body2D.body == null)
                {
                    Rigidbody2D rb = GetComponent<Rigidbody2D>();
                    body2D = rb == null ? null : new RigidbodyTimeline2D(this, rb);
                }
                return body2D;
            }
        }

        void FixedUpdate()
        {
            body2D?.Sync();
        }

        void Update()
        {
            elapsed += deltaTime;
        }
    }

    /// The timeline's view of a Rigidbody2D: velocity as it would be at scale 1; the body moves at
    /// the timeline's scale.
    public class RigidbodyTimeline2D
    {
        readonly Timeline timeline;
        internal readonly Rigidbody2D body;
        float appliedScale = 1f;
        Vector2 heldVelocity;

        internal RigidbodyTimeline2D(Timeline timeline, Rigidbody2D body)
        {
            this.timeline = timeline;
            this.body = body;
            appliedScale = timeline.timeScale;
            if (appliedScale == 0f) { heldVelocity = body.velocity; body.velocity = Vector2.zero; }
        }

        public Vector2 velocity
        {
            get
            {
                Sync();
                return appliedScale == 0f ? heldVelocity : body.velocity / appliedScale;
            }
            set
            {
                Sync();
                if (appliedScale == 0f) { heldVelocity = value; }
                else { body.velocity = value * appliedScale; }
            }
        }

        /// Rescales the body's velocity when the timeline's scale has changed; at scale 0 the body
        /// stops and its unscaled velocity is held until time runs again.
        internal void Sync()
        {
            float scale = timeline.timeScale;
            if (scale == appliedScale || body == null) { return; }
            Vector2 unscaled = appliedScale == 0f ? heldVelocity : body.velocity / appliedScale;
            if (scale == 0f)
            {
                heldVelocity = unscaled;
                body.velocity = Vector2.zero;
            }
            else
            {
                body.velocity = unscaled * scale;
            }
            appliedScale = scale;
        }
    }
}
