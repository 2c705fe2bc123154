/*
 * Declares the Damaged event, which Resolve raises with each applied hit and the damage its target
 * reported. The add and remove accessors swap the delegate with CompareExchange and retry whenever
 * another thread changed it between the read and the swap, so no subscription is lost.
 */
using System;

namespace Evnonex
{
    public partial class DamageResolver
    {
        private Action<HitContext, float> damaged;
        public event Action<HitContext, float> Damaged
        {
            add
            {
                var o = damaged;
                Action<HitContext, float> prev;
                do
                {
                    prev = o;
                    o = System.Threading.Interlocked.CompareExchange(ref damaged, prev + value, prev);
                } while (!ReferenceEquals(o, prev));
            }
            remove
            {
                var o = damaged;
                Action<HitContext, float> prev;
                do
                {
                    prev = o;
                    o = System.Threading.Interlocked.CompareExchange(ref damaged, prev - value, prev);
                } while (!ReferenceEquals(o, prev));
            }
        }
    }
}
