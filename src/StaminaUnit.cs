using UnityEngine;

namespace Evnonex {
    /// <summary>
    /// A battle actor's stamina: actions pay from current, which regenerates toward max at regen
    /// per second while enableRegen holds. max and regen take scaling tokens, enableRegen takes
    /// on/off tokens.
    /// </summary>
    public class StaminaUnit : IClosable {
        public float current;
        public CoValueFloat max = new CoValueFloat(0f);
        public CoValueFloat regen = new CoValueFloat(0f);
        public CoBool enableRegen = new CoBool(true);

        /// <summary>
        /// Sets the base values and fills current up to the new max.
        /// </summary>
        public void Init(float max_value, float regen_per_sec) {
            max.Base = max_value;
            regen.Base = regen_per_sec;
            current = max.Final;
        }

        /// <summary>
        /// Pays only when the whole cost is there; otherwise nothing is taken.
        /// </summary>
        public bool TryPayCost(float cost) {
            if (current < cost) return false;
            current -= cost;
            return true;
        }

        /// <summary>
        /// Pays as long as at least one point is left; current stops at zero.
        /// </summary>
        public bool TryPayCostLimitOne(float cost) {
            if (current < 1f) return false;
            current = Mathf.Max(0f, current - cost);
            return true;
        }

        public void UpdateTime(float delta_sec) {
            if (!enableRegen.Value) return;
            float m = max.Final;
            if (current >= m) return;
            current = Mathf.Min(m, current + regen.Final * delta_sec);
        }

        public void Close() {
            max?.Close();
            max = null;
            regen?.Close();
            regen = null;
            enableRegen?.Close();
            enableRegen = null;
        }
    }
}
