using System.Collections.Generic;

namespace Evnonex
{
    /// <summary>
    /// Picks an action by a factor (0..1) from a pattern that maps each action to the factor from
    /// which it is chosen: the action with the highest threshold not above the factor wins.
    /// </summary>
    public class ActionFactorSelector : IClosable
    {
        private List<KeyValuePair<AiActionTypes, float>> thresholds;

        public ActionFactorSelector(Dictionary<AiActionTypes, float> patterns)
        {
            thresholds = new List<KeyValuePair<AiActionTypes, float>>(patterns);
            thresholds.Sort((a, b) => a.Value.CompareTo(b.Value));
        }

        /// <summary>
        /// NULL when the factor is below every threshold.
        /// </summary>
        public AiActionTypes GetFactorAction(float factor)
        {
            var result = AiActionTypes.NULL;
            for (int i = 0, imax = thresholds.Count; i < imax; ++i)
            {
                if (thresholds[i].Value > factor) break;
                result = thresholds[i].Key;
            }
            return result;
        }

        public void Close()
        {
            thresholds = null;
        }
    }
}
