// Stand-in for UnityEngine.Random (Unity engine): only the members the game calls.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random s_Rng = new System.Random();

        // Both ends inclusive.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = (float)(s_Rng.Next(0, 0x1000000) / (double)0xFFFFFF);
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // Max exclusive; equal bounds return min; min > max gives a value in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
                return minInclusive;
            if (minInclusive < maxExclusive)
                return (int)(minInclusive + s_Rng.NextInt64((long)maxExclusive - minInclusive));
            return (int)(minInclusive - s_Rng.NextInt64((long)minInclusive - maxExclusive));
        }

        // Uniform point inside the unit disc.
        public static Vector2 insideUnitCircle
        {
            get
            {
                double r = Math.Sqrt(s_Rng.NextDouble());
                double theta = s_Rng.NextDouble() * 2.0 * Math.PI;
                return new Vector2((float)(r * Math.Cos(theta)), (float)(r * Math.Sin(theta)));
            }
        }
    }
}
