using System.Collections;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Pulses a weapon's flash colour while it is broken: the flash amount swings between 0 and 1,
    /// freq times a second, until StopFlashing.
    /// </summary>
    public class WeaponFlashingView : MonoBehaviour
    {
        public Color flashColor = Color.red;
        public float freq = 2f;
        private Renderer cachedRenderer;
        private MaterialPropertyBlock matProp;
        private Scheduler.UpdateHandle handleFlashing;

        private void Awake() {
            cachedRenderer = GetComponent<Renderer>();
            matProp = new MaterialPropertyBlock();
        }

        private void OnDestroy() {
            handleFlashing.Invalidate();
            cachedRenderer = null;
            matProp = null;
        }

        public void StartFlashing() {
            // A second call restarts the pulse through the shared handle.
            CO_Flashing().StartSchedulerUpdate(ref handleFlashing);
        }

        public void StopFlashing() {
            handleFlashing.Invalidate();
            SetFlashAmount(0f);
        }

        private IEnumerator CO_Flashing() {
            float phase = 0f;
            while(true) {
                phase += Time.deltaTime * freq * Mathf.PI * 2f;
                SetFlashAmount((1f - Mathf.Cos(phase)) * 0.5f);
                yield return null;
            }
        }

        private void SetFlashAmount(float amount) {
            cachedRenderer.GetPropertyBlock(matProp);
            matProp.SetColor(ShaderConsts.FlashColor, flashColor);
            matProp.SetFloat(ShaderConsts.FlashAmount, amount);
            cachedRenderer.SetPropertyBlock(matProp);
        }
    }
}
