/*
 * Keeps keyed time-scale requests, each with a level, a scale and an optional duration, and
 * reduces them to one TimeScale value. UpdateTime ages every request, drops expired ones and
 * recomputes the value from the highest-level request. TimeScale holds 0 until Clear or UpdateTime
 * sets it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
    public class TimeScaler : ClosableBase
    {
        class TimeScaleData : IClosable
        {
            public TimeScaleLevel level;
            public object key;
            public float scale;
            public float durationSec;
            public float elapsedSec;
            public void Close()
            {
                key = null;
            }
        }

        public TimeScaler()
        {
            
        }

        private LinkedList<TimeScaleData> scales = new LinkedList<TimeScaleData>();

        public static void Pooling()
        {
            CacheManager.Shared.WarmUpLightPool<TimeScaleData>(
                5,
                (count, result) =>
                {
                    for (int i = 0; i < count; ++i)
                    {
                        result.Add(new TimeScaleData());
                    }
                },
                (o) =>
                {
                    (o as TimeScaleData).Close();
                }
            );
        }

        public float TimeScale { get; protected set; }

        protected override void DoClose()
        {
            scales = null;
        }

        public void Clear()
        {
            if (null != scales)
            {
                scales.Clear();
            }

            TimeScale = 1f;
        }

        public void UpdateTime(float dt_sec)
        {
            // The next node is read before a possible removal so the walk continues past removed
            // entries. A durationSec of zero or less never expires. With durationSec 2 and dt_sec
            // 0.5, the entry is removed on the fourth call, when elapsedSec reaches 2.
            LinkedListNode<TimeScaleData> next, node = scales.First;
            while(null != node)
            {
                next = node.Next;

                var data = node.Value;
                data.elapsedSec += dt_sec;

                if (data.durationSec > 0 && data.elapsedSec >= data.durationSec)
                {
                    scales.Remove(node);
                }

                node = next;
            }
            
            CalculateTimeMultiplier();
        }

        void CalculateTimeMultiplier()
        {
            // Starting at LOW with scale 1 means that with no qualifying request the result is 1,
            // and only the enum's numeric order decides which level wins.
            TimeScaleLevel lv = TimeScaleLevel.LOW;
            var scale = 1f;
            for (var node = scales.First; null != node; node = node.Next)
            {
                var data = node.Value;
                var lvInt = (int) lv;
                var scaleLvInt = (int) data.level;
                
                // The comparison is strict, so a request at LOW is never chosen, and among
                // requests at the same level the earliest in the list wins.
                if (lvInt < scaleLvInt)
                {
                    scale = data.scale;
                    lv = data.level;
                }
            }

            TimeScale = scale;
        }
        
        public void SetScaler(TimeScaleLevel level, object key, float scale, float duration_sec)
        {
            // Keys compare by reference, so each key holds one request at a time. Replacing it
            // moves the request to the end of the list, behind others at its level.
            RemoveScaler(key);

            var data = new TimeScaleData()
            {
                level = level,
                key = key,
                scale = scale,
                durationSec = duration_sec,
                elapsedSec = 0f
            };
            
            scales.AddLast(data);
        }

        public void RemoveScaler(TimeScaleLevel level)
        {
            scales.RemoveOneMatch((data) => data.level == level);
        }
        
        public void RemoveScaler(object key)
        {
            scales.RemoveOneMatch((data) => data.key == key);
        }
    }
}
