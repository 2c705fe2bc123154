/*
 * Extension helpers for Unity vectors: component-wise arithmetic and swizzles, 2D rotation about
 * Z, angle conversion, random picks, clamping and a downward 2D raycast test. Angles follow one
 * convention: 0 degrees points along +X and positive angles turn counter-clockwise, as with
 * Quaternion.Euler on Z and with Atan2.
 */
using System;
using UnityEngine;

namespace Evnonex
{
    public static class VectorExtension
    {
        public static Vector3 XY0(this Vector3 v3)
        {
            return new Vector3(v3.x, v3.y, 0);
        }

        public static Vector3 XYN(this Vector3 v3, float z)
        {
            return new Vector3(v3.x, v3.y, z);
        }

        /// <summary>
        /// v needs at least three entries. v3 is a copy, so the caller sees the change only through
        /// the returned value.
        /// </summary>
        public static Vector3 SetXYZ(this Vector3 v3, float[] v)
        {
            v3.x = v[0];
            v3.y = v[1];
            v3.z = v[2];
            return v3;
        }

        public static Vector2 XY(this Vector3 v3)
        {
            return new Vector2(v3.x, v3.y);
        }

        /// <summary>
        /// Vector3 is a struct, so this builds the same value a plain assignment would.
        /// </summary>
        public static Vector3 Copy(this Vector3 v3)
        {
            return new Vector3(v3.x, v3.y, v3.z);
        }

        public static Vector3 AddXY(this Vector3 v3, Vector2 v2)
        {
            return new Vector3(v3.x + v2.x, v3.y + v2.y, v3.z);
        }

        public static Vector3 SubXY(this Vector3 v3, Vector2 v2)
        {
            return new Vector3(v3.x - v2.x, v3.y - v2.y, v3.z);
        }

        public static Vector3 Multiply(this Vector3 self, Vector3 other)
        {
            return new Vector3(self.x * other.x, self.y * other.y, self.z * other.z);
        }

        public static Vector3 Multiply(this Vector3 self, float v)
        {
            return new Vector3(self.x * v, self.y * v, self.z * v);
        }

        /// <summary>
        /// x is the lower bound and y the upper; the float Random.Range can return either end.
        /// </summary>
        public static float RandomRangeXY(this Vector2 v)
        {
            return UnityEngine.Random.Range(v.x, v.y);
        }

        /// <summary>
        /// The implicit Vector2 to Vector3 conversion sets each z to 0.
        /// </summary>
        public static Vector3[] ToVector3Array(this Vector2[] v2d)
        {
            var len = v2d.Length;
            var v3d = new Vector3[len];
            for (int i = 0; i < len; ++i)
                v3d[i] = v2d[i];
            return v3d;
        }

        /// <summary>
        /// The angle comes from Atan2(y, x); for example (0, 1) gives a 90 degree rotation about Z.
        /// </summary>
        public static Quaternion QuaternionEulerZ(this Vector2 v)
        {
            return UnityEngine.Quaternion.Euler(0, 0, (float)v.ToDegree());
        }

        public static Vector2 Toward(this Vector2 v, Vector2 target, float learp_factor)
        {
            return Vector2.Lerp(v, target, learp_factor);
        }

        /// <summary>
        /// Turns at most maxdelta degrees from v's direction toward target's and returns a unit
        /// vector, whatever v's length. Example: v (1, 0), target (0, 1) and maxdelta 30 give about
        /// (0.866, 0.5).
        /// </summary>
        public static Vector2 RotateToward(this Vector2 v, Vector2 target, Degree maxdelta)
        {
            var Q_From = UnityEngine.Quaternion.Euler(0, 0, (float)v.ToDegree());
            var Q_To = UnityEngine.Quaternion.Euler(0, 0, (float)target.ToDegree());
            return Quaternion.RotateTowards(Q_From, Q_To, (float)maxdelta).eulerAngles.z.ToDegreeVectorBasisRight();
        }

        /// <summary>
        /// Applies a plain counter-clockwise 2D rotation matrix. Example: (1, 0) rotated by 90
        /// gives (0, 1) up to rounding.
        /// </summary>
        public static Vector2 Rotate2(this Vector2 v, float degree)
        {
            var radian = degree * Mathf.Deg2Rad;
            var sin = Mathf.Sin(radian);
            var cos = Mathf.Cos(radian);
            var tx = v.x;
            var ty = v.y;
            return new Vector2(cos * tx - sin * ty, sin * tx + cos * ty);
        }

        /// <summary>
        /// Shifts so the axis point sits at the origin, rotates, then shifts back. Example: (2, 0)
        /// around (1, 0) by 90 gives (1, 1).
        /// </summary>
        public static Vector2 RotateAround(this Vector2 v, float degree, Vector2 axis)
        {
            return Rotate(v - axis, degree) + axis;
        }

        public static Vector2 Rotate(this Vector2 self, float zdegree)
        {
            // An exact 0 skips the quaternion. The cast back to Vector2 drops the product's z.
            return zdegree == 0 ? self : (Vector2)(UnityEngine.Quaternion.Euler(0, 0, zdegree) * self.ToXY0());
        }

        public static Vector2 RotateNormal(this Vector2 self, float zdegree)
        {
            return zdegree == 0 ? self : (Vector2)(UnityEngine.Quaternion.Euler(0, 0, zdegree) * self.normalized.ToXY0());
        }

        /// <summary>
        /// Returns the point at the given distance and angle from self. Example: self (1, 1),
        /// distance 2 and 90 degrees give (1, 3).
        /// </summary>
        public static Vector2 Around(this Vector2 self, float distance, float zdegree)
        {
            return self + new Vector2(distance, 0).Rotate(zdegree);
        }

        /// <summary>
        /// Example: 90 degrees turns up into (-1, 0).
        /// </summary>
        public static Vector2 RotateUpVector(this float z_degree)
        {
            return UnityEngine.Quaternion.Euler(0, 0, z_degree) * new Vector3(0, 1, 0);
        }

        /// <summary>
        /// Example: 90 degrees turns right into (0, 1).
        /// </summary>
        public static Vector2 RotateRightVector(this float z_degree)
        {
            return UnityEngine.Quaternion.Euler(0, 0, z_degree) * new Vector3(1, 0, 0);
        }

        /// <summary>
        /// baseDir rotated counter-clockwise by this many degrees.
        /// </summary>
        public static Vector2 ToDegreeVector(this float degree, Vector2 baseDir)
        {
            return baseDir.Rotate(degree);
        }

        /// <summary>
        /// Unit vector for an angle measured from +X; 180 gives (-1, 0).
        /// </summary>
        public static Vector2 ToDegreeVectorBasisRight(this float degree)
        {
            return degree.ToDegreeVector(Vector2.right);
        }

        /// <summary>
        /// Casts straight down from pos and compares the first collider hit. With no hit the
        /// result's collider is null, so a null argument then gives true.
        /// </summary>
        public static bool IsHitRaycast2D(this UnityEngine.Vector2 pos, UnityEngine.Collider2D collider)
        {
            return UnityEngine.Physics2D.Raycast(pos, -Vector2.up).collider == collider;
        }

        public static bool IsHitRaycast2D(this UnityEngine.Vector2 pos, UnityEngine.Collider2D collider, int layermask)
        {
            // float.MaxValue leaves the ray length unbounded, and only layers in layermask can be
            // hit.
            return UnityEngine.Physics2D.Raycast(pos, -Vector2.up, float.MaxValue, layermask).collider == collider;
        }

        public static Vector2 Clamp(this Vector2 self, Vector2 min, Vector2 max)
        {
            return new Vector2(
                Mathf.Clamp(self.x, min.x, max.x),
                Mathf.Clamp(self.y, min.y, max.y)
                );
        }

        public static Vector3 Clamp(this Vector3 self, Vector3 min, Vector3 max)
        {
            return new Vector3(
                Mathf.Clamp(self.x, min.x, max.x),
                Mathf.Clamp(self.y, min.y, max.y),
                Mathf.Clamp(self.z, min.z, max.z)
                );
        }

        /// <summary>
        /// When the components are equal, y is returned.
        /// </summary>
        public static float GetLargerValue(this Vector2 self)
        {
            return self.x > self.y ? self.x : self.y;
        }

        public static float GetSmallerValue(this Vector2 self)
        {
            return self.x < self.y ? self.x : self.y;
        }

        public static Vector2 Invert(this Vector2 self)
        {
            return new Vector2(-self.x, -self.y);
        }

        public static Vector2 InvertX(this Vector2 self)
        {
            return new Vector2(-self.x, self.y);
        }

        public static Vector2 InvertY(this Vector2 self)
        {
            return new Vector2(self.x, -self.y);
        }

        public static Vector3 InvertXY(this Vector3 v)
        {
            return new Vector3(-v.x, -v.y, v.z);
        }

        public static Vector3 ToXYN(this Vector2 self, float n)
        {
            return new Vector3(self.x, self.y, n);
        }

        public static Vector3 ToXY0(this Vector2 self)
        {
            return new Vector3(self.x, self.y, 0);
        }

        public static Radian ToRad(this Vector2 self)
        {
            // Atan2 gives an angle between -pi and pi; for example (0, -1) gives -pi/2.
            return new Radian(Mathf.Atan2(self.y, self.x));
        }

        public static Degree ToDegree(this Vector2 self)
        {
            return (Degree)self.ToRad();
        }

        public static float Dot(this Vector2 self, Vector2 other)
        {
            return self.x * other.x + self.y * other.y;
        }

        /// <summary>
        /// Unsigned angle from 0 to pi, found as the acos of the dot product divided by both
        /// lengths. Example: (1, 0) and (0, 2) have dot 0, giving pi/2.
        /// </summary>
        public static float angleRadian(this Vector2 self, Vector2 other)
        {
            return Mathf.Acos(Dot(self, other) / (self.magnitude * other.magnitude));
        }

        public static float angleDegree(this Vector2 self, Vector2 other)
        {
            return Mathf.Rad2Deg * angleRadian(self, other);
        }

        public static Vector2 Multiply(this Vector2 self, float x, float y)
        {
            return new Vector2(self.x * x, self.y * y);
        }

        public static Vector2 Multiply(this Vector2 self, Vector2 other)
        {
            return new Vector2(self.x * other.x, self.y * other.y);
        }

        /// <summary>
        /// Divides component by component, the inverse of Multiply(Vector2).
        /// </summary>
        public static Vector2 DivEach(this Vector2 self, Vector2 other)
        {
            return new Vector2(self.x / other.x, self.y / other.y);
        }

        public static Vector2 Abs(this Vector2 self)
        {
            return new Vector2(Math.Abs(self.x), Mathf.Abs(self.y));
        }

        /// <summary>
        /// Each component is picked between its min argument and the matching component of self;
        /// for example (4, 2) gives x in [0, 4] and y in [0, 2].
        /// </summary>
        public static Vector2 RandomMax(this Vector2 self, float minx=0, float miny=0)
        {
            return new Vector2(UnityEngine.Random.Range(minx, self.x), UnityEngine.Random.Range(miny, self.y));
        }

        /// <summary>
        /// Here self holds the lower bounds and the arguments the upper ones.
        /// </summary>
        public static Vector2 RandomMin(this Vector2 self, float maxx = 1, float maxy = 1)
        {
            return new Vector2(UnityEngine.Random.Range(self.x, maxx), UnityEngine.Random.Range(self.y, maxy));
        }

        /// <summary>
        /// The receiver is ignored and only lets the method be called on any object. The direction
        /// comes from normalizing a random point inside the unit circle.
        /// </summary>
        public static Vector2 RandomDirection(this object dummy)
        {
            return UnityEngine.Random.insideUnitCircle.normalized;
        }

        public static void SetLocalScale(this Vector2 v, GameObject go)
        {
            // The existing z scale is kept.
            go.transform.localScale = new Vector3(v.x, v.y, go.transform.localScale.z);
        }

        public static bool IsApproximatelyEqual(this Vector2 a, Vector2 b)
        {
            // Compares each component with Mathf.Approximately, which allows a small
            // floating-point tolerance.
            return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y);
        }
    }
}
