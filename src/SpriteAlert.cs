/*
 * Blinks a sprite while an alert is active. Alert(true) shows the renderer and starts a loop that
 * pulses alpha between 0 and 1. Alert(false) hides the renderer and invalidates the loop's handle.
 */
using UnityEngine;

namespace Evnonex
{
    public class SpriteAlert : MonoBehaviour, IAlert {
        public float freq = 3f;
        private SpriteRenderer cachedRenderer;
        private Scheduler.UpdateHandle handleAlert;
        private void Awake() {
            cachedRenderer = GetComponent<SpriteRenderer>();
        }

        private void OnDestroy() {
            handleAlert.Invalidate();
            cachedRenderer = null;
        }

        public void Alert(bool active) {
            if (active) {
                cachedRenderer.enabled = true;
                CO_Alert().StartSchedulerUpdate(ref handleAlert);
            } else {
                cachedRenderer.enabled = false;
                handleAlert.Invalidate();
            }
        }

        /// <summary>
        /// The phase starts again at 0 each time the loop is started.
        /// </summary>
        private System.Collections.IEnumerator CO_Alert() {
            float sinf = 0f;
            while (true) {
                // The phase grows by 360*freq degrees per second, in radians for Mathf.Sin, so the
                // alpha pulses at freq Hz.
                sinf += Time.deltaTime * 360f * freq * Mathf.Deg2Rad;
                // Maps the sine from -1..1 to 0..1, so alpha starts at 0.5 and rises first.
                var s = (1f + Mathf.Sin(sinf)) * 0.5f;
                
                var color = cachedRenderer.color;
                color.a = s;
                cachedRenderer.color = color;

                yield return null;
            }
        }
    }
}
