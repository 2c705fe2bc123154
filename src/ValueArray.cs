/*
 * Base for containers that hold either one value or an array of values. Reads never fail on a null
 * array, and closing passes on to elements that are IClosable.
 */
using System;

namespace Evnonex
{
    public abstract class ValueArray<T> : IClosable, ICloneable
    {
        public T[] array;
        public abstract object Clone();

        protected ValueArray() { }

        protected ValueArray(T v) {
            SetSingle(v);
        }

        protected ValueArray(T[] ar) {
            SetValues(ar);
        }

        public bool IsSingleValue {
            get {
                return (array == null || array.Length <= 1);
            }
        }

        public T Value
        {
            get { return this[0]; }
        }

        /// <summary>
        /// Reads are clamped: a null array gives default(T), a negative index gives the first
        /// element and an index past the end gives the last, so for {1, 2, 3} index 5 reads 3. The
        /// setter indexes the array directly, with no clamping.
        /// </summary>
        public T this[int index] {
            get {
                if (array == null) {
                    return default(T);
                }
                else if (index < 0) {
                    return array.First();
                }
                else if (index >= array.Length)
                {
                    return array.Last();
                }

                return array[index];
            }

            set {
                array[index] = value;
            }
        }

        public int Count
        {
            get {
                return (array != null) ? array.Length : 0;
            }
        }

        /// <summary>
        /// Each IClosable element is closed before the array is dropped, which leaves the instance
        /// with Count 0.
        /// </summary>
        public void Close()
        {
            if (array != null) {
                for (int i = 0, max = array.Length; i < max; ++i) {
                    (array[i] as IClosable)?.Close();
                }
            }
            array = null;
        }

        public void SetSingle(T v) {
            array = new T[] {v};
        }

        /// <summary>
        /// The caller's array is stored as it is and is not copied.
        /// </summary>
        public void SetValues(T[] v) {
            array = v;
        }

        /// <summary>
        /// Yields Value, the first element, even when several are held.
        /// </summary>
        public static implicit operator T(ValueArray<T> ar) {
            return ar.Value;
        }

        public void ForEach(Action<T, int> act)
        {
            array.ForEach(act);
        }
    }
}
