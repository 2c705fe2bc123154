/*
 * On-screen joystick driven by a touch finger. OnTouchBegan schedules a delayed show and starts a
 * coroutine that runs each frame: it measures the finger's offset from a drifting origin, moves
 * the handle, turns the offset into a direction and a power past a dead zone, and updates the
 * state machine. It then raises DidInputUpdate and records a sample in a ring buffer, which
 * DispatchFlick scans for a quick move from idle to full power. OnTouchEnded stops the coroutine,
 * hides the pad and records a NO_INPUT sample. Pads sit in a static registry that GetOrCreate
 * searches by name.
 */
namespace Evnonex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Sirenix.OdinInspector;
    using UnityEngine;

    using States = Evnonex.VirtualPad.States;

    public class VirtualPad : ClosableMonoBehaviour, IGameObjectDestroyable, IPoolable, IClearInit
    {
        /// <summary>
        /// Registry shared by all pads; Register skips duplicates and DoClose removes the pad.
        /// </summary>
        static readonly LinkedList<VirtualPad> allPads = new LinkedList<VirtualPad>();

        public const float kDEF_RADIUS = 0.8f;
        public string padName;
        public Transform nodeFrame;
        public Transform nodeHandle;
        private SpriteRenderer sprFrame;
        private SpriteRenderer sprHandle;

        /// <summary>
        /// Seconds of history kept; Awake sizes the buffer at 60 samples per second, so 1 gives 60
        /// entries.
        /// </summary>
        public float recordTime = 1f;
        /// <summary>
        /// Scaled seconds a touch lasts before the pad is drawn.
        /// </summary>
        public float showThreshold = 0.2f;

        /// <summary>
        /// Dead zone as a fraction of the radius.
        /// </summary>
        public float inputThresholdRatio = 0.1f;
        /// <summary>
        /// Seconds of zero power before the state becomes IDLE.
        /// </summary>
        public float idleStateTimeThreshold = 0.1f;
        /// <summary>
        /// How far back, in seconds, DispatchFlick looks for an idle sample.
        /// </summary>
        public float flickTimeThreshold = 0.15f;

        /// <summary>
        /// Screen offsets are scaled by 0.01 before being compared with this radius, so 0.8 means
        /// an 80-pixel drag.
        /// </summary>
        private float padRadius;

        public struct PadInputRecordData
        {
            public float time;
            public Vector2 dir;
            public float power;
            public States state;
        }

        private Scheduler.UpdateHandle handleDelayShow;
        GameObject IGameObjectDestroyable.gameObject => gameObject;

        /// <summary>
        /// IDLE_RAW only appears in recorded samples, for zero-power frames shorter than
        /// idleStateTimeThreshold; the state machine itself is never set to it.
        /// </summary>
        public enum States
        {
            NO_INPUT = 0,
            IDLE_RAW = 1,
            IDLE = 2,
            INPUT = 3,
        }

        private static void Register(VirtualPad pad)
        {
            if (!allPads.Contains(pad))
            {
                allPads.AddLast(pad);
            }
        }

        private static void Unregister(VirtualPad pad)
        {
            allPads.Remove(pad);
        }

        /// <summary>
        /// Matches padName case-sensitively. A new pad is parented under the object named UI when
        /// one exists. The radius argument overrides the pad's radius in both cases.
        /// </summary>
        public static VirtualPad GetOrCreate(string padname, float radius = kDEF_RADIUS)
        {
            VirtualPad r = VirtualPad.allPads.FindMatch(t => t.padName.EqualCaseSensitive(padname));
            if (r == null)
            {
                r = "@UI/VirtualPad".ToAssetPath().NewNow<VirtualPad>(GameObject.Find("UI")?.transform);
                Register(r);
            }

            r.PadRadius = radius;
            return r;
        }

        // #Note: Unity Api
        protected override void Awake()
        {
            base.Awake();

            // Created before anything reads State.
            this.State = new BasicFSM<VirtualPad, States>(this, States.NO_INPUT);
            this.State.SetOnChanged(this.State_Changed);

            this.history = new RingBuffer<PadInputRecordData>(Mathf.CeilToInt(recordTime * 60f));
            Register(this);

            this.sprHandle = this.nodeHandle.GetComponent<SpriteRenderer>();
            this.sprFrame = this.nodeFrame.GetComponent<SpriteRenderer>();

            // A CircleCollider2D, if present, only supplies the radius and is then disabled.
            // sprFrame must already be fetched because the PadRadius setter resizes it.
            var col = GetComponent<CircleCollider2D>();
            if (col != null)
            {
                this.PadRadius = col.radius;
                col.enabled = false;
            }
            else
            {
                this.PadRadius = kDEF_RADIUS;
            }

            this.Hide();
        }

        public override void ClearEvent()
        {
            base.ClearEvent();
            this.DidInputUpdate = null;
        }

        /// <summary>
        /// Drops subscribers, zeroes the input values, resets the state machine and cancels a
        /// pending delayed show.
        /// </summary>
        public void Clear()
        {
            this.ClearEvent();

            this.HasInput = false;
            this.InputValue = 0f;
            this.InputDirection = Vector2.zero;
            this.State.Clear();

            this.handleDelayShow.Invalidate();
        }

        protected override void DoClose()
        {
            this.SafeStopCoroutine(ref this.routineInputUpdate);
            Unregister(this);
            this.nodeFrame = this.nodeHandle = null;
            this.sprHandle = this.sprFrame = null;
            this.history?.Close();
            this.history = null;
        }

        public void Init()
        {
            this.State.Value = States.NO_INPUT;
            this.LastInputTime = Time.time;
        }

        // #Note: Custom Method
        public float PadRadius
        {
            get { return this.padRadius; }
            set
            {
                this.padRadius = value;
                // Frame size is the diameter times 100 pixels, so radius 0.8 gives 160 by 160.
                this.sprFrame.SetSize(new Vector2(padRadius * 2f, padRadius * 2f) * 100f);
            }
        }

        IEnumerator CO_DelayShow()
        {
            yield return ScheduleExtension.WaitScaledSec(this.showThreshold);
            this.Show();

            this.handleDelayShow.Invalidate();
        }

        public void OnTouchBegan(TouchFinger finger)
        {
            // The pad becomes visible only after showThreshold scaled seconds.
            ScheduleExtension.StartSchedulerUpdate(CO_DelayShow(), ref handleDelayShow);
            this.SafeStartCoroutine(ref this.routineInputUpdate, this.CO_InputUpdate(finger));
        }

        public void OnTouchMoved(TouchFinger finger)
        {
            // Positions are read from the finger inside CO_InputUpdate; this only sets the flag.
            this.HasInput = true;
        }

        public void OnTouchEnded(TouchFinger finger)
        {
            Scheduler.Del(this);
            this.Hide();

            this.SafeStopCoroutine(ref this.routineInputUpdate);
            this.HasInput = false;
            this.InputValue = 0f;
            this.State.Value = States.NO_INPUT;

            // Records the release so flick checks see the power fall back to zero.
            if (this.recordTime > 0)
            {
                var data = new PadInputRecordData() { time = Time.time, dir = Vector2.zero, power = 0f, state = States.NO_INPUT };
                this.history.Enqueue(ref data);
            }
        }

        private void State_Changed(VirtualPad sender, States oldvalue, States newvalue)
        {
            switch (newvalue)
            {
                case States.NO_INPUT:
                    break;

                case States.IDLE:
                    break;

                case States.INPUT:
                    break;
            }
        }

        public event Action<Vector2, float> DidInputUpdate;

        public BasicFSM<VirtualPad, States> State { get; protected set; }

        public Vector2 InputDirection { get; protected set; }
        public float InputValue { get; protected set; }
        public bool HasInput { get; protected set; }

        public bool IsIdle
        {
            get { return this.State.Value == States.IDLE; }
        }

        public float LastInputTime { get; protected set; }

        public bool IsInPool { get; set; }
        public IPool LinkedPool { get; set; }

        IEnumerator CO_InputUpdate(TouchFinger f)
        {
            // Each touch starts idle, and the pad is moved to where the finger began.
            this.State.Value = States.IDLE;
            this.HasInput = true;

            var origin = f.BeganScreenPosition;
            this.WorldPosition2D = f.BeganWorldPosition;

            float idle_elapsed = 0f;

            while (true)
            {
                var dist = (f.ScreenPosition - origin);
                var mag = dist.magnitude * 0.01f;
                var dir = dist.normalized;

                // Dragging past the rim pulls the origin toward the finger so the handle stays on
                // the rim. Radius 0.8 and a 120-pixel drag give mag 1.2, so the origin moves 40
                // pixels and mag is capped at 0.8.
                if (mag >= this.PadRadius)
                {
                    origin += dir * (mag - this.PadRadius) * 100f;
                    mag = PadRadius;
                }
                else if (mag / PadRadius <= this.inputThresholdRatio)
                {
                    mag = 0f;
                }

                nodeHandle.SetLocalXY(dir * mag);

                // Rescales power so it runs from 0 at the dead-zone edge to 1 at the rim: mag 0.44
                // with dead 0.08 gives 0.36 / 0.72 = 0.5.
                var dead = this.inputThresholdRatio * this.PadRadius;
                mag = Math.Max(0f, mag - dead);
                this.InputValue = mag / (this.PadRadius - dead);
                this.InputDirection = dir;

                // #Record
                var record_data = new PadInputRecordData();
                record_data.time = Time.time;
                record_data.dir = this.InputDirection;
                record_data.power = this.InputValue;
                
                if (this.InputValue > 0f)
                {
                    this.LastInputTime = Time.time;

                    this.State.Value = States.INPUT;
                    idle_elapsed = 0f;
                    record_data.state = States.INPUT;
                }
                else
                {
                    idle_elapsed += Time.deltaTime;

                    // Each zero-power frame re-arms flick detection.
                    this.isSetFlickIdle = true;

                    if (idle_elapsed >= this.idleStateTimeThreshold)
                    {
                        this.State.Value = States.IDLE;
                        record_data.state = States.IDLE;
                    }
                    else
                    {
                        record_data.state = States.IDLE_RAW;
                    }
                }

                // Listeners get this frame's values before the sample is added to history.
                this.DidInputUpdate?.Invoke(this.InputDirection, this.InputValue);
                this.history.Enqueue(ref record_data);

                this.DispatchFlick();
                
                yield return null;
            }
        }

        public void Show()
        {
            if (this.IsClosed)
            {
                return;
            }

            this.sprHandle.enabled = true;
            this.sprFrame.enabled = true;
        }

        public void Hide()
        {
            if (this.IsClosed)
            {
                return;
            }

            this.sprHandle.enabled = false;
            this.sprFrame.enabled = false;
        }

        RingBuffer<PadInputRecordData> history;
        Coroutine routineInputUpdate;

        public event Action<VirtualPad> DidFlick;

        bool isSetFlickIdle = true;
        /// <summary>
        /// Fires only while armed, in INPUT at full power with at least two samples, and only when
        /// the head-offset-1 sample was below full power. It then scans from head offset 1 and
        /// stops at the first sample older than flickTimeThreshold. Any IDLE or IDLE_RAW sample
        /// within that window raises DidFlick and disarms detection until the next zero-power
        /// frame.
        /// </summary>
        private void DispatchFlick()
        {
            // #Note: IDLE상태로 전이된경우에만 Idle상태인지를 검사
            if (this.isSetFlickIdle == false)
            {
                return;
            }

            if (this.State.Value != States.INPUT || this.InputValue < 1f || this.history.Count < 2)
            {
                return;
            }

            var last = this.history.GetHead(1);
            if (last.power >= 1f)
            {
                return;
            }

            var current = Time.time;
            var count = this.history.Count;
            for (int i = 1; i < count; i++)
            {
                var probe = this.history.GetHead(i);
                if (current - probe.time > this.flickTimeThreshold)
                {
                    return;
                }

                if (probe.state == States.IDLE || probe.state == States.IDLE_RAW)
                {
                    this.isSetFlickIdle = false;
                    this.DidFlick?.Invoke(this);
                    return;
                }
            }
        }
    }
}
