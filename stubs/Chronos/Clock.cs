// Stand-in for Chronos.Clock and Chronos.GlobalClock (Chronos plug-in): a time scale that
// multiplies down a chain of parent clocks.
using UnityEngine;

namespace Chronos
{
    public abstract class Clock : MonoBehaviour
    {
        public float localTimeScale = 1f;

        /// Key of the global clock this one is nested under; empty for none.
        public string parentKey = "";

        /// This clock's scale times its parents'. Unity's Time.timeScale is not part of it: it
        /// already scales Time.deltaTime and the physics step.
        internal float timeScale
        {
            get
            {
                float scale = localTimeScale;
                int depth = 0;
                for (Clock parent = Parent(this); parent != null && depth < 32; parent = Parent(parent), depth++)
                {
                    scale *= parent.localTimeScale;
                }
                return scale;
            }
        }

        static Clock Parent(Clock clock)
        {
            GlobalClock parent = Timekeeper.TryFindClock(clock.parentKey);
            return parent == clock ? null : parent;
        }
    }

    public class GlobalClock : Clock
    {
        public string key = "";
    }
}
