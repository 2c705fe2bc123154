// Stand-in for UnityEngine.AnimationCurve and Keyframe (Unity engine): Evaluate with linear
// interpolation between keys (Unity's tangents are not modelled).
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set
            {
                m_Keys = value == null ? Array.Empty<Keyframe>() : (Keyframe[])value.Clone();
                Array.Sort(m_Keys, (p, q) => p.time.CompareTo(q.time));
            }
        }

        // Empty curve gives 0; before the first / after the last key the end value holds.
        public float Evaluate(float time)
        {
            Keyframe[] k = m_Keys;
            if (k.Length == 0)
                return 0f;
            if (time <= k[0].time)
                return k[0].value;
            if (time >= k[k.Length - 1].time)
                return k[k.Length - 1].value;
            int i = 1;
            while (k[i].time < time)
                i++;
            Keyframe a = k[i - 1], b = k[i];
            float span = b.time - a.time;
            if (span <= 0f)
                return b.value;
            return a.value + (b.value - a.value) * ((time - a.time) / span);
        }
    }
}
