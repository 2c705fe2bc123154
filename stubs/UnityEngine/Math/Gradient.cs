// Stand-in for UnityEngine.Gradient with its key structs (Unity engine): Evaluate blends the
// colour keys and the alpha keys linearly.
using System;

namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys;
        private GradientAlphaKey[] m_AlphaKeys;

        // Unity's default gradient: opaque white throughout.
        public Gradient()
        {
            SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
        }

        /// <summary>
        /// This stub keeps any number of keys. Unity's Gradient allows at most eight colour keys
        /// and eight alpha keys.
        /// </summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = (GradientColorKey[])(colorKeys ?? Array.Empty<GradientColorKey>()).Clone();
            m_AlphaKeys = (GradientAlphaKey[])(alphaKeys ?? Array.Empty<GradientAlphaKey>()).Clone();
            Array.Sort(m_ColorKeys, (p, q) => p.time.CompareTo(q.time));
            Array.Sort(m_AlphaKeys, (p, q) => p.time.CompareTo(q.time));
        }

        /// <summary>
        /// This stub always blends linearly between keys. Unity's Gradient also has a mode property
        /// whose Fixed setting jumps from one key's value to the next, and this stub does not offer
        /// it.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = EvaluateColor(time);
            c.a = EvaluateAlpha(time);
            return c;
        }

        private Color EvaluateColor(float t)
        {
            GradientColorKey[] k = m_ColorKeys;
            if (k.Length == 0)
                return Color.white;
            if (t <= k[0].time)
                return k[0].color;
            if (t >= k[k.Length - 1].time)
                return k[k.Length - 1].color;
            int i = 1;
            while (k[i].time < t)
                i++;
            float span = k[i].time - k[i - 1].time;
            return span <= 0f ? k[i].color : Color.Lerp(k[i - 1].color, k[i].color, (t - k[i - 1].time) / span);
        }

        private float EvaluateAlpha(float t)
        {
            GradientAlphaKey[] k = m_AlphaKeys;
            if (k.Length == 0)
                return 1f;
            if (t <= k[0].time)
                return k[0].alpha;
            if (t >= k[k.Length - 1].time)
                return k[k.Length - 1].alpha;
            int i = 1;
            while (k[i].time < t)
                i++;
            float span = k[i].time - k[i - 1].time;
            float u = span <= 0f ? 1f : (t - k[i - 1].time) / span;
            return k[i - 1].alpha + (k[i].alpha - k[i - 1].alpha) * u;
        }
    }
}
