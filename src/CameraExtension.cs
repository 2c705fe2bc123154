/*
 * Gives an orthographic camera's visible area as Bounds; size 5 and aspect 2 give 20 by 10, zero
 * depth.
 */
using UnityEngine;

namespace Evnonex
{
    public static class CameraExtension
    {
        public static Bounds OrthoBounds(this Camera c)
        {
            float size = c.orthographicSize * 2;
            return new Bounds(
                c.transform.position,
                new Vector3(size * c.aspect, size, 0));
        }
    }
}
