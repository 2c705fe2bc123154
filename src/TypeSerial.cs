/*
 * Hands out a separate increasing serial number for each Type, starting at 0 on that type's first
 * call and again after Clear.
 */
using System;
using System.Collections.Generic;

namespace Evnonex
{
    public static class TypeSerial
    {
        /// <summary>
        /// Holds the last serial given out for each type.
        /// </summary>
        private static Dictionary<Type, long> serialTable = new Dictionary<Type, long>();
        public static long GetNextSerial(Type type)
        {
            long lastSerial;
            if(serialTable.TryGetValue(type, out lastSerial))
            {
                lastSerial += 1;
                // long.MaxValue is never returned: the step that would reach it wraps to 0, so the
                // value after MaxValue - 1 is 0.
                if (lastSerial == long.MaxValue)
                    lastSerial = 0;
                serialTable[type] = lastSerial;
                return lastSerial;
            }
            
            lastSerial = 0;
            serialTable.Add(type, lastSerial);
            return lastSerial;
        }

        public static long GetNextSerial<T>() => GetNextSerial(typeof(T));

        public static void Clear()
        {
            serialTable.Clear();
        }
    }
}
