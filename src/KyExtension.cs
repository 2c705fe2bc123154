/*
 * Decodes loosely typed Hashtable data into objects by reflection, and adds small Unity and string
 * helpers. These cover collider and bounds to Rect conversions, rect corners and random points,
 * contact averaging, particle module setters, enum parsing, blank checks and Resources loading.
 * Decode matches each public instance member of T to a table key and sets it through Value<T>,
 * which converts with Convert.ChangeType. DecodeValue picks one or many nested tables from a key
 * and calls Decode on each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Evnonex
{
    public static class KyExtension
    {
        public static T Decode<T>(this Hashtable self)
        {
            var s = typeof(T);
            // The instance is held as object, so a struct T is boxed once and InvokeMember changes
            // that box; the final cast unboxes the filled value. T needs a parameterless
            // constructor.
            object o = Activator.CreateInstance<T>();
            // GetMembers returns every public instance member, methods included. Only fields and
            // properties can be set, so a key matching a method name such as ToString reaches the
            // default case and throws.
            var members = s.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetField | BindingFlags.SetProperty);
            foreach (var member in members)
            {
                var memberConvertKey = member.Name.ToUpper();
                foreach (string orgKey in self.Keys)
                {
                    // Dots and spaces are removed and the comparison is case-insensitive, so
                    // "max.hp", "Max Hp" and "MAXHP" all match a member named MaxHp. The first
                    // matching key wins because of the break below.
                    var organKey = orgKey.Replace(".", string.Empty).Replace(" ", string.Empty);
                    if (organKey.ToUpper() != memberConvertKey)
                    {
                        continue;
                    }

                    Type Type;
                    switch (member.MemberType)
                    {
                        case MemberTypes.Field:
                            Type = ((FieldInfo)member).FieldType;
                            break;
                        case MemberTypes.Property:
                            Type = ((PropertyInfo)member).PropertyType;
                            break;
                        default:
                            throw new Exception();
                    }
                    // Value<T> is called by reflection with the member's type, so
                    // Convert.ChangeType turns the stored value, such as a boxed double, into that
                    // type. A value that cannot be converted throws. The target argument is
                    // ignored because Value is static.
                    MethodInfo method = typeof(KyExtension).GetMethod("Value").MakeGenericMethod(Type);
                    object value = method.Invoke(self, new object[] { self, orgKey });
                    // Sets the field or property on the boxed instance; a property without a
                    // setter makes InvokeMember throw.
                    s.InvokeMember(member.Name, BindingFlags.Instance | BindingFlags.SetField | BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.NonPublic, null, o, new object[] { value });
                    break;
                }
            }
            return (T)o;
        }

        public static T DecodeValue<T>(this Hashtable self, string key)
        {
            // A missing key, or a value that is neither an ArrayList nor a Hashtable, yields
            // default(T).
            if (self.ContainsKey(key) == false)
            {
                return default(T);
            }

            Hashtable[] jsons = null;
            if (self[key] is ArrayList)
            {
                jsons = KyHelper.ArrayList2Array<Hashtable>(self[key] as ArrayList);
            }
            else if (self[key] is Hashtable)
            {
                jsons = new Hashtable[] { self[key] as Hashtable };
            }
            if (jsons == null)
            {
                return default(T);
            }

            if (typeof(T).IsArray == true)
            {
                Type type = typeof(T).GetElementType();
                MethodInfo method = typeof(KyExtension).GetMethod("Decode").MakeGenericMethod(type);
                // Decoded elements are collected in a List of the element type. Null entries are
                // skipped, so the result can be shorter than the source list.
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
                foreach (var json in jsons)
                {
                    if (json == null)
                    {
                        continue;
                    }
                    list.Add(method.Invoke(json, new object[] { json }));
                }

                if (typeof(T).IsGenericType == true)
                {
                    return (T)list;
                }
                else
                {
                    // The list is copied into an array of the exact element type so that the cast
                    // to T succeeds.
                    Array array = Array.CreateInstance(type, list.Count);
                    for (int i = 0; i < list.Count; i++)
                    {
                        array.SetValue(list[i], i);
                    }
                    return (T)(object)array;
                }
            }
            // For a non-array T, only the first table is decoded, and any further entries in a
            // list are ignored.
            return jsons[0].Decode<T>();
        }

        public static string ValueStr(this Hashtable self, string key)
        {
            return self[key].ToString();
        }

        public static T Value<T>(this Hashtable self, string key)
        {
            // A missing key gives null. ChangeType returns null for reference types but throws
            // InvalidCastException for value types.
            return (T)Convert.ChangeType(self[key], typeof(T));
        }

        public static T[] ValueArray<T>(this Hashtable self, string key)
        {
            // A value that is not an ArrayList reaches ArrayList2Array as null.
            return KyHelper.ArrayList2Array<T>(self[key] as ArrayList);
        }

        public static void CopyMergeFrom(this Hashtable self, Hashtable other)
        {
            // Keys present in both tables take other's value; values are copied by reference, not
            // cloned.
            foreach (var key in other.Keys)
            {
                self[key] = other[key];
            }
        }

        public static Vector2 RandomPointWorld(this BoxCollider2D b)
        {
            // Subtracting half the size and adding the offset and the object's world position
            // centres the drawn point on the collider; the transform's rotation and scale are not
            // applied.
            return VectorExtension.RandomMax(b.size, 0f, 0f) - b.size * 0.5f + b.offset + ((Vector2)b.transform.position);
        }

        /// <summary>
        /// The mean of the contact points, and the mean contact normal normalized; both are zero
        /// when there is no contact.
        /// </summary>
        public static Vector2 ContactCenter(this Collision2D c, out Vector2 normal)
        {
            var contacts = c.contacts;
            Vector2 center = Vector2.zero;
            normal = Vector2.zero;
            for (int i = 0; i < contacts.Length; i++)
            {
                center += contacts[i].point;
                normal += contacts[i].normal;
            }
            if (contacts.Length > 0)
            {
                center /= contacts.Length;
                normal = normal.normalized;
            }
            return center;
        }

        public static void SetEmissionRate(this ParticleSystem p, float rate)
        {
            // Particle module properties return handles to the live system, so setting a value
            // through the local copy still changes the particle system.
            var emission = p.emission;
            emission.rateOverTime = rate;
        }

        public static void SetStartSize(this ParticleSystem p, float size)
        {
            var main = p.main;
            main.startSize = size;
        }

        public static void SetStartSpeed(this ParticleSystem p, float speed)
        {
            var main = p.main;
            main.startSpeed = speed;
        }

        /// <summary>
        /// Scales the renderer's object so its sprite shows pixel_size texture pixels; at 100 pixels
        /// per unit, 100 pixels span one world unit.
        /// </summary>
        public static void SetSize(this SpriteRenderer r, Vector2 pixel_size)
        {
            if (r.sprite == null)
            {
                return;
            }
            // The whole texture's size is used, not the sprite's own rect, so a sprite cut from an
            // atlas scales by the atlas dimensions. The z scale is kept.
            var tex = r.sprite.texture;
            r.transform.localScale = new Vector3(pixel_size.x / tex.width, pixel_size.y / tex.height, r.transform.localScale.z);
        }

        public static Rect ToRect(this BoxCollider2D b)
        {
            Vector2 v = b.offset;
            // The rect is in the collider's local space, centred on the offset: offset (1, 2) and
            // size (4, 2) give x -1, y 1, width 4, height 2. Transform position, rotation and
            // scale are ignored.
            return new Rect((v.x - (float)(b.size.x * 0.5f)), (b.offset.y - (float)(b.size.y * 0.5f)), b.size.x, (float)(b.size.y));
        }

        public static Rect ToRectWithLocalPos(this BoxCollider2D b)
        {
            Vector2 localPos = b.gameObject.transform.localPosition;
            Vector2 v = b.offset;
            // Adds the object's local position to the local rect, but not its scale or rotation.
            return new Rect((v.x - (b.size.x / 2f) + localPos.x), (b.offset.y - (b.size.y / 2f) + localPos.y), b.size.x, (b.size.y));
        }

        public static Rect ToRect(this BoxCollider self)
        {
            Vector3 v = self.center;
            // The 3D box's z centre and depth are dropped.
            return new Rect(v.x - self.size.x / 2.0f, self.center.y - self.size.y / 2.0f, self.size.x, self.size.y);
        }

        public static Rect ToRectWithLocalPos(this BoxCollider self)
        {
            Vector2 localPos = self.gameObject.transform.localPosition;
            Vector3 v = self.center;
            return new Rect(v.x - self.size.x / 2f + localPos.x, self.center.y - self.size.y / 2.0f + localPos.y, self.size.x, self.size.y);
        }

        public static Quaternion AddEulerZ(this Quaternion self, float amount)
        {
            Vector3 euler = self.eulerAngles;
            // Rebuilds the rotation from Euler angles with amount degrees added about z. Unity's
            // Euler readback may return a different but equivalent angle set.
            return Quaternion.Euler(euler.x, self.eulerAngles.y, self.eulerAngles.z + amount);
        }

        public static Rect ToRect(this Bounds self)
        {
            Vector3 min = self.min;
            // Projects the bounds onto the XY plane.
            return new Rect(min.x, self.min.y, self.size.x, self.size.y);
        }

        public static Circle2D ToCircle2D(this Bounds self)
        {
            // The radius is the half width, extents.x; height and depth are ignored.
            return new Circle2D(self.center.XY(), self.extents.x);
        }

        public static Rect Scale(this Rect self, Vector2 v)
        {
            // Position and size are both multiplied, scaling about the origin: Rect(1, 1, 2, 2)
            // scaled by (2, 3) gives Rect(2, 3, 4, 6).
            return new Rect(self.xMin * v.x, self.yMin * v.y, self.width * v.x, self.height * v.y);
        }

        public static Vector2 RandomPoint(this Rect self)
        {
            // The float Random.Range includes both ends, so a point may lie exactly on the far
            // edges.
            return new Vector2(UnityEngine.Random.Range(0f, self.width) + self.x, UnityEngine.Random.Range(0f, self.height) + self.y);
        }

        public static bool IsInside(this Rect self, Rect other)
        {
            // Shared edges count as inside; other must fit within self on every side.
            if (other.xMin < self.xMin)
                return false;
            if (other.xMax > self.xMax)
                return false;
            if (other.yMin < self.yMin)
                return false;
            if (other.yMax > self.yMax)
                return false;
            return true;
        }

        public static Circle2D ToCircle2d(this Rect self)
        {
            // Here the radius is the full width, not half of it.
            return new Circle2D(self.center, self.width);
        }


        public static Vector2 LT(this Rect self)
        {
            // The corner names assume y grows upward, so the top edge is yMax.
            return new Vector2(self.x, self.yMax);
        }

        public static Vector2 RT(this Rect self)
        {
            return new Vector2(self.xMax, self.yMax);
        }

        public static Vector2 LB(this Rect self)
        {
            return new Vector2(self.x, self.y);
        }

        public static Vector2 RB(this Rect self)
        {
            return new Vector2(self.xMax, self.y);
        }


        public static Vector2 ToXX(this float v)
        {
            return new Vector2(v, v);
        }

        public static Vector3 ToVector3(this float[] arr)
        {
            // Length 1 or 2 pads with zeros, and length 3 or more takes the first three. An empty
            // array throws IndexOutOfRangeException.
            switch (arr.Length)
            {
                case 1: return new Vector3(arr[0], 0f, 0f);
                case 2: return new Vector3(arr[0], arr[1], 0f);
            }

            return new Vector3(arr[0], arr[1], arr[2]);
        }

        public static Vector2 ToVector2(this float[] arr)
        {
            if (arr.Length >= 2)
            {
                return new Vector2(arr[0], arr[1]);
            }
            // A single element gives y of 0; an empty array throws.
            return new Vector2(arr[0], 0f);
        }

        public static string SubstrInside(this string str, int step = 1)
        {
            // Drops step characters from the front but only one from the end. "[abc]" with step 1
            // gives "abc", while "((abc))" with step 2 gives "abc)".
            return str.Substring(step, str.Length - (step + 1));
        }

        public static int AnimatorHash(this string s)
        {
            if (s == null)
            {
                // A null name maps to 0 instead of throwing.
                return 0;
            }
            return UnityEngine.Animator.StringToHash(s);
        }

        public static T ToEnum<T>(this string self)
        {
            // Parsing ignores case and throws on an unknown name.
            return (T)System.Enum.Parse(typeof(T), self, true);
        }
        public static bool TryParseEnum<T>(this string str, out T type, bool ignorecase = true)
        {
            try
            {
                // Enum.Parse also accepts numeric strings, so "7" parses even if no member has
                // that value.
                type = (T)System.Enum.Parse(typeof(T), str, ignorecase);
            }
            catch (Exception)
            {
                type = default(T);
                return false;
            }
            return true;
        }

        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static bool IsNullOrBlank(this string self, bool use_trim = true, string null_str = null)
        {
            if (string.IsNullOrEmpty(self) == true)
            {
                return true;
            }

            var str = self;
            if (use_trim == true)
            {
                str = self.Trim();
            }
            if (str.Length == 0)
            {
                return true;
            }

            // null_str is matched case-insensitively after trimming: with null_str "null", the
            // input "  NULL " counts as blank.
            if (null_str != null && string.Equals(str, null_str, StringComparison.OrdinalIgnoreCase) == true)
            {
                return true;
            }

            return false;
        }

        public static string Form(this string self, params object[] args)
        {
            if (self == null)
            {
                // A null format returns null rather than throwing.
                return null;
            }
            return string.Format(self, args);
        }

        public static string Unescape(this string self)
        {
            return System.Text.RegularExpressions.Regex.Unescape(self);
        }

        public static TextAsset LoadTextAsset(this string self)
        {
            return Resources.Load(self) as TextAsset;
        }

        public static string LoadText(this string str)
        {
            // Resources.Load returns null for a missing path, and the as cast gives null for a
            // non-text asset; either way .text throws.
            return (Resources.Load(str) as TextAsset).text;
        }

        public static Newtonsoft.Json.Linq.JObject LoadJson(this string path) { return Newtonsoft.Json.Linq.JObject.Parse(LoadText(path)); }
        public static Newtonsoft.Json.Linq.JToken LoadJToken(this string path) { return Newtonsoft.Json.Linq.JToken.Parse(LoadText(path)); }

        public static byte[] LoadBytes(this string str)
        {
            return (Resources.Load(str) as TextAsset).bytes;
        }

        public static void DLog(this string s) { }
        public static void DWarning(this string s) { }
        public static void DError(this string s) { }

        public static void ThrowException(this string s)
        {
            throw new Exception(s);
        }

        public static Exception Exception(this string s)
        {
            return new Exception(s);
        }

        public static bool EqualCaseSensitive(this string a, string b)
        {
            return string.Equals(a, b, System.StringComparison.Ordinal);
        }

        public static bool EqualIgnoreCase(this string a, string b)
        {
            return string.Equals(a, b, System.StringComparison.OrdinalIgnoreCase);
        }

        public static T ForceCast<T>(this object v)
        {
            // Converts through IConvertible; a double 2.5 cast to int becomes 2 under Convert's
            // round-half-to-even rule. A value that cannot be converted throws.
            return (T)Convert.ChangeType(v, typeof(T));
        }
    }
}
