using System;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// A pair of ints, such as a tile position or a grid size.
    /// </summary>
    [Serializable]
    public struct IntVector2
    {
        public int x;
        public int y;

        public IntVector2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public Vector2 ToVector2()
        {
            return new Vector2(x, y);
        }

        /// <summary>
        /// Scales each axis: 5x10 tiles of 64x64 units span 320x640.
        /// </summary>
        public static Vector2 operator *(IntVector2 a, Vector2 b)
        {
            return new Vector2(a.x * b.x, a.y * b.y);
        }

        public override string ToString()
        {
            return $"({x}, {y})";
        }
    }
}
