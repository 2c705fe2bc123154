using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Sizes a spawned hit to its performer: the hit's own scale is multiplied by the size of the
    /// performer's body.
    /// </summary>
    public class ActorScaleApplier : MonoBehaviour
    {
        private Vector3 baseScale;

        private void Awake() {
            baseScale = transform.localScale;
        }

        /// <summary>
        /// Only the size is taken from the performer; the sign of X stays the hit's own, so a flip
        /// already applied to the hit is kept.
        /// </summary>
        public void SetPerformer(BattleActor performer) {
            var ps = performer.transform.lossyScale;
            var s = transform.localScale;
            s.x = Mathf.Sign(s.x) * Mathf.Abs(baseScale.x * ps.x);
            s.y = baseScale.y * Mathf.Abs(ps.y);
            transform.localScale = s;
        }
    }
}
