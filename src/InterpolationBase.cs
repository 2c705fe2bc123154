/*
 * Runs a clock over durationSec, either once or back and forth for yoyoMax round trips, and on
 * each UpdateTime turns the eased time into a weight t for the subclass to blend begin toward end
 * into value. elapsedSec, direction and CompleteCount form the shared state read by IsFinished,
 * ElapsedRatio and the Total properties. The subclasses blend a float, vectors component by
 * component, float arrays element by element, and string-keyed float maps. UpdateTime needs
 * easingFunc set and a positive durationSec, which SetEase and Reset supply. Close releases the
 * state.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Evnonex
{
    public abstract class InterpolationBase<T> : IClosable, IPoolable, IClearInit
    {
        /// <summary>
        /// UpdateTime calls this with (0, 1, elapsedSec, durationSec), and its result is the weight
        /// passed to InternalInterpolate. Clear nulls it, so SetEase or a direct assignment has to
        /// come before the next update.
        /// </summary>
        public Interpolate.Function easingFunc;

        public float elapsedSec;
        public float durationSec;

        public T begin;
        public T end;

        public T value;

        /// <summary>
        /// When false, UpdateTime returns at once and value keeps its last result; Reset sets it
        /// back to true.
        /// </summary>
        public bool enable = true;

        /// <summary>
        /// When positive, this is the number of forward-and-back round trips. Zero or less means a
        /// single one-way run (see Yoyo).
        /// </summary>
        public int yoyoMax;

        protected abstract void InternalInterpolate(float t);

        public virtual void Close()
        {
            Clear();
        }

        public bool IsInPool { get; set; }
        public IPool LinkedPool { get; set; }

        /// <summary>
        /// Only drops the easing delegate; times, endpoints and CompleteCount are kept.
        /// </summary>
        public void Clear()
        {
            this.easingFunc = null;
        }
        /// <summary>
        /// Rewinds time and direction but leaves CompleteCount, enable and durationSec unchanged,
        /// unlike Reset.
        /// </summary>
        public void Init()
        {
            elapsedSec = 0f;
            direction = 1f;
        }

        /// <summary>
        /// This is +1 while moving from begin toward end and -1 on the return leg of a yoyo;
        /// UpdateTime scales each delta by it.
        /// </summary>
        protected float direction = 1;

        /// <summary>
        /// A one-way run adds one when it reaches durationSec. A yoyo adds one each time the clock
        /// comes back to zero and turns forward, once per full round trip.
        /// </summary>
        public int CompleteCount { get; private set; }
        /// <summary>
        /// Setting true keeps any nonzero yoyoMax and turns 0 into 1; setting false zeroes yoyoMax.
        /// </summary>
        public bool Yoyo
        {
            get
            {
                return yoyoMax > 0;
            }
            set
            {
                if (value == false)
                    yoyoMax = 0;
                else
                {
                    if (yoyoMax == 0)
                        yoyoMax = 1;
                }
            }
        }

        /// <summary>
        /// A durationSec of 0 makes a one-way run report finished at once, because IsFinished then
        /// compares elapsedSec 0 with durationSec 0.
        /// </summary>
        public virtual void Reset(float duration_sec)
        {
            this.enable = true;
            this.durationSec = duration_sec;
            this.elapsedSec = 0;
            this.direction = 1f;
            CompleteCount = 0;
        }
        /// <summary>
        /// With durationSec 0 this float division gives NaN. During a yoyo's return leg the ratio
        /// falls back toward 0.
        /// </summary>
        public float ElapsedRatio { get { return elapsedSec / durationSec; } }
        public float TotalElapsedRatio { get { return TotalElapsedSec / TotalDurationSec; } }

        public float TotalDurationSec
        {
            get
            {
                // Example: durationSec 2 and yoyoMax 3 give 12 seconds.
                return this.Yoyo ? (2 * this.yoyoMax * this.durationSec) : this.durationSec;
            }
        }
        public float TotalElapsedSec
        {
            get
            {
                // Example: durationSec 2 and CompleteCount 1, moving backward at elapsedSec 0.5,
                // give 4 + 2 + 1.5 = 7.5.
                return this.Yoyo == false ? elapsedSec : (2 * CompleteCount * this.durationSec)
                    + (direction > 0 ? elapsedSec : (2 * durationSec - elapsedSec));
            }
        }

        public bool IsFinished
        {
            get
            {
                // The exact float comparison holds because UpdateTime clamps elapsedSec to
                // durationSec on overrun. A yoyo finishes once CompleteCount reaches yoyoMax.
                return (this.Yoyo == false && this.elapsedSec == this.durationSec)
                    || (this.Yoyo == true && yoyoMax <= CompleteCount == true);
            }
        }

        public void UpdateTime(float delta_sec)
        {
            if (!enable || IsFinished)
                return;
            this.elapsedSec += delta_sec * direction;

            if (Yoyo == false)
            {
                if (elapsedSec >= durationSec)
                {
                    elapsedSec = durationSec;
                    ++CompleteCount;
                }
            }
            else
            {
                var _reverse = false;
                if (direction > 0)
                {
                    if (elapsedSec >= durationSec)
                    {
                        _reverse = true;
                        // Subtracting the overshoot leaves elapsedSec at exactly durationSec, so
                        // the forward leg ends on the end time before it turns back.
                        elapsedSec -= (elapsedSec - durationSec);
                    }
                }
                else
                {
                    if (elapsedSec <= 0)
                    {
                        _reverse = true;
                        // Reflects the overshoot past zero. For example, direction -1, elapsedSec
                        // 0.2 and delta 0.3 give -0.1, which becomes 0.1 on the forward leg.
                        elapsedSec = -elapsedSec;
                    }
                }
                if (_reverse == true)
                {
                    direction = direction * -1;

                    // Only the back-to-forward turn counts, so one CompleteCount is a full forward
                    // and backward pass.
                    if (direction == 1)
                        ++CompleteCount;
                }
            }

            // This also runs on the update that finishes the run, so value reflects the clamped or
            // reflected time of that update.
            float t = easingFunc(0, 1, elapsedSec, durationSec);
            InternalInterpolate(t);
        }
        /// <summary>
        /// Replaces any earlier easing delegate with the one Interpolate.Ease returns for the type.
        /// </summary>
        public void SetEase(Interpolate.EaseType type)
        {
            this.easingFunc = Interpolate.Ease(type);
        }

    }

    public class InterpolationFloat : InterpolationBase<float>
    {
        public InterpolationFloat()
        {
            this.begin = 0;
            this.end = 1;
        }
        protected override void InternalInterpolate(float t)
        {
            // Linear blend: begin 2, end 6 and t 0.25 give 3. A t outside 0 to 1 would place value
            // beyond the endpoints.
            value = begin + (end - begin) * t;
        }
    }
    public class InterpolationVector2 : InterpolationBase<Vector2>
    {
        public InterpolationVector2()
        {
            this.begin = Vector2.zero;
            this.end = Vector2.one;
        }
        protected override void InternalInterpolate(float t)
        {
            // Writes the components of the value field in place; begin and end are only read.
            value.x = begin.x + (end.x - begin.x) * t;
            value.y = begin.y + (end.y - begin.y) * t;
        }
    }
    public class InterpolationVector3 : InterpolationBase<Vector3>
    {
        public InterpolationVector3()
        {
            this.begin = Vector3.zero;
            this.end = Vector3.one;
        }
        protected override void InternalInterpolate(float t)
        {
            value.x = begin.x + (end.x - begin.x) * t;
            value.y = begin.y + (end.y - begin.y) * t;
            value.z = begin.z + (end.z - begin.z) * t;
        }
    }
    public class InterpolationVector4 : InterpolationBase<Vector4>
    {
        public InterpolationVector4()
        {
            this.begin = Vector4.zero;
            this.end = Vector4.one;
        }
        protected override void InternalInterpolate(float t)
        {
            value.x = begin.x + (end.x - begin.x) * t;
            value.y = begin.y + (end.y - begin.y) * t;
            value.z = begin.z + (end.z - begin.z) * t;
            value.w = begin.w + (end.w - begin.w) * t;
        }
    }
    /// <summary>
    /// The loop runs over begin.Length, so end and value must be at least as long. The constructor
    /// allocates all three at the same length.
    /// </summary>
    public class InterpolationArray : InterpolationBase<float[]>
    {
        public InterpolationArray(int array_length)
        {
            begin = new float[array_length];
            end = new float[array_length];
            value = new float[array_length];
        }
        public override void Close()
        {
            // After this, all three arrays are null, and new ones must be assigned before the next
            // interpolation.
            value = begin = end = null;
            base.Close();
        }
        protected override void InternalInterpolate(float t)
        {
            for (int i = 0; i < begin.Length; i++)
            {
                value[i] = begin[i] + (end[i] - begin[i]) * t;
            }
        }
    }

    public class InterpolationStringFloatMap : InterpolationBase<Dictionary<string,float>>
    {
        public InterpolationStringFloatMap()
        {
            // All three maps compare keys case-insensitively, so "Alpha" and "alpha" are one
            // entry.
            begin = new Dictionary<string,float>(StringComparer.OrdinalIgnoreCase);
            end = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            value = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        }
        public override void Close()
        {
            begin = null;
            end = null;
            value = null;
            base.Close();
        }
        /// <summary>
        /// Gives each key in end a begin entry of 0 if it is missing, so the begin[key] lookup in
        /// InternalInterpolate finds it. Example: begin {} and end {A: 4} give begin {A: 0}, and at
        /// t 0.5 value[A] is 2.
        /// </summary>
        public override void Reset(float duration_sec)
        {
            foreach (var item in end)
            {
                if(begin.ContainsKey(item.Key)==false)
                    begin.Add(item.Key, 0);
            }
            base.Reset(duration_sec);
        }
        protected override void InternalInterpolate(float t)
        {
            float last_value;
            // Only keys in end are written, so a key found only in begin never appears in value. A
            // key added to end after Reset has no begin entry, and the lookup throws
            // KeyNotFoundException.
            foreach (var item in end)
            {
                last_value = begin[item.Key];
                value[item.Key] = last_value + (item.Value - last_value) * t;
            }
        }
    }
}
