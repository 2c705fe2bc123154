/*
 * Stacks per-Clock time-scale multipliers that can expire. AddTimeModifier lazily builds shared
 * static state, gives each Clock one pooled CoValueFloat whose change handler writes the clock's
 * localTimeScale, and adds a pooled ClockModifier that multiplies its scale into that value. On
 * each Scheduler WillUpdate, timed modifiers count down and are released when they run out;
 * RemoveModifier and RemoveAllModifiers drop them early. When the shared Scheduler closes the
 * state is discarded, and the next AddTimeModifier initializes it again.
 */
using Chronos;
using System;
using System.Collections.Generic;

namespace Evnonex
{
    public static class ChronosExtension
    {
        static bool isInitialized = false;
        static Dictionary<Clock, CoValueFloat> clockMap;
        static LinkedList<ClockModifier> clockModifiers;

        private static void Initialize()
        {
            // AddTimeModifier needs a shared Scheduler; without one this throws instead of
            // initializing.
            if (isInitialized) return;
            else if (!Scheduler.IsExistSharedInstance) throw KyExtension.Exception("NO Scheduler Exist");

            isInitialized = true;
            clockMap = new Dictionary<Clock, CoValueFloat>();
            clockModifiers = new LinkedList<ClockModifier>();

            CacheManager.Shared.WarmUpLightPool<CoValueFloat>(5, (int count, List<object> result) =>
            {
                for (int i = 0; i < count; i++)
                {
                    result.Add(new CoValueFloat(1));
                }
            }
            , null);
            CacheManager.Shared.WarmUpLightPool<ClockModifier>(5, (int count, List<object> result) =>
            {
                for (int i = 0; i < count; i++)
                {
                    result.Add(new ClockModifier());
                }
            }
            , (o) => (o as IClosable)?.Close());

            // Removing before adding keeps exactly one handler when Initialize runs again after a
            // scheduler close.
            Scheduler.WillUpdate -= Scheduler_WillUpdate;
            Scheduler.WillUpdate += Scheduler_WillUpdate;

            Scheduler.Shared.WillClose -= Shared_WillClose;
            Scheduler.Shared.WillClose += Shared_WillClose;
        }

        /// <summary>
        /// Drops the clock map and releases every pending modifier, then clears isInitialized so
        /// the next AddTimeModifier starts fresh.
        /// </summary>
        private static void Shared_WillClose(object obj)
        {
            if (!isInitialized)
                return;

            clockMap = null;

            clockModifiers.ReleaseOrCloseItems();
            clockModifiers = null;
            isInitialized = false;
        }

        private static void Scheduler_WillUpdate()
        {
            // The countdown uses Unity's scaled deltaTime, not the modified clock's own time.
            var elapsed = UnityEngine.Time.deltaTime;
            {
                var node = clockModifiers.First;
                LinkedListNode<ClockModifier> next;
                while (node != null)
                {
                    // next is read before Remove so unlinking the current node does not end the
                    // walk.
                    next = node.Next;
                    var item = node.Value;
                    // A modifier created with a duration of zero or less is never counted down and
                    // stays until removed. Example: 0.05 seconds at a deltaTime of 0.016 leaves
                    // 0.034, 0.018, 0.002, then goes negative and is released on the fourth
                    // update.
                    if (item.leftTime > 0)
                    {
                        item.leftTime -= elapsed;
                        if (item.leftTime <= 0)
                        {
                            item.ReleaseOrClose();
                            clockModifiers.Remove(node);
                        }
                    }
                    node = next;
                }
            }
        }

        /// <summary>
        /// Each call adds a new modifier even if the key is already in use, so modifiers of 0.5 and
        /// 0.2 on one clock both multiply in, folding the base of 1 to 0.1.
        /// </summary>
        public static void AddTimeModifier(this Clock c, object key, float scale, float duration)
        {
            Initialize();

            CoValueFloat co_scale;
            if (!clockMap.TryGetValue(c, out co_scale))
            {
                co_scale = CacheManager.Shared.ClaimLightPoolItem<CoValueFloat>();
                co_scale.Base = 1;
                co_scale.ChangedEx += (CoValue<float> sender, float old, float @new) => 
                {
                    c.localTimeScale = @new;
                };
                clockMap.Add(c, co_scale);
            }

            var modi = CacheManager.Shared.ClaimLightPoolItem<ClockModifier>();
            modi.Init(key, c, co_scale, scale, duration);
            clockModifiers.AddLast(modi);
        }

        /// <summary>
        /// Returns false when nothing was initialized or the clock has no entry; otherwise closes
        /// the clock's CoValueFloat, releases every modifier bound to that clock and sets
        /// localTimeScale back to 1.
        /// </summary>
        public static bool RemoveAllModifiers(this Clock c)
        {
            if (!isInitialized)
                return false;

            CoValueFloat coop_scale;

            if (clockMap.TryGetValue(c, out coop_scale))
            {
                clockMap.Remove(c);
                coop_scale?.Close();

                {
                    var node = clockModifiers.First;
                    LinkedListNode<ClockModifier> next;
                    while (node != null)
                    {
                        next = node.Next;
                        var item = node.Value;

                        if (item.clock == c)
                        {
                            item?.ReleaseOrClose();
                            clockModifiers.Remove(node);
                        }
                        node = next;
                    }
                }

                c.localTimeScale = 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keys are compared with object ==, that is by reference, across the modifiers of every
        /// clock; only the first match is removed.
        /// </summary>
        public static bool RemoveModifier(this Clock c, object key)
        {
            if (!isInitialized)
                return false;

            var node = clockModifiers.FindNodeIf(t => t.key == key);
            if (node != null)
            {
                var item = node.Value;
                item?.ReleaseOrClose();
                clockModifiers.Remove(node);
                return true;
            }
            return false;
        }


        /// <summary>
        /// http://answers.unity.com/answers/1595626/view.html
        /// </summary>
        public static bool VelocityClamp2D(this Timeline t, float max)
        {
            // Example: velocity (3, 4) with max 2.5 has magnitude 5 and becomes (1.5, 2); the
            // return value tells whether it was clamped.
            var magnitude = t.rigidbody2D.velocity.magnitude;
            if (magnitude > max)
            {
                t.rigidbody2D.velocity = t.rigidbody2D.velocity.normalized * max;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Pooled link between a key, a clock and its CoValueFloat; while registered it multiplies its
    /// scale into the value's cooperative chain, and leftTime holds the remaining seconds.
    /// </summary>
    public class ClockModifier : IClosable, IPoolable, IClearInit
    {
        public object key;
        public Clock clock;
        public CoValueFloat coopValue;
        public float leftTime;
        public float scale;

        public void Close()
        {
            this.Clear();
        }

        public bool IsInPool { get; set; }
        public IPool LinkedPool { get; set; }

        /// <summary>
        /// Unregisters first, while coopValue is still set, then drops the references so a pooled
        /// instance holds no clock.
        /// </summary>
        public void Clear()
        {
            this.Unregister();

            this.key = null;
            this.clock = null;
            this.coopValue = null;
        }

        public void Init()
        {

        }

        public void Init(object key, Clock clock, CoValueFloat clock_scale, float scale, float duration)
        {
            this.key = key;
            this.clock = clock;
            this.coopValue = clock_scale;
            this.scale = scale;
            this.leftTime = duration;
            this.Init();
            this.Register();
        }

        void Register()
        {
            if (coopValue != null)
            {
                // Unsubscribing first keeps a single subscription if Register runs twice;
                // Update(true) then recomputes with this factor included.
                coopValue.CooperatingMultiplicative -= LocalTime_Cooperating;
                coopValue.CooperatingMultiplicative += LocalTime_Cooperating;
                coopValue.Update(true);
            }
        }

        public void Unregister()
        {
            if (coopValue != null)
            {
                coopValue.CooperatingMultiplicative -= LocalTime_Cooperating;
                coopValue.Update(true);
            }
        }
        void LocalTime_Cooperating(ref float newscale)
        {
            newscale = newscale * scale;
        }
    }
}
