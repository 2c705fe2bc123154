/*
 * Eases a sibling Slider toward targetValue each frame by closing 1/smooth of the remaining gap,
 * snapping once within 0.001. The slider is fetched on enable and cleared on disable, and
 * SetImmediately fetches it if needed and skips easing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Evnonex
{
    [RequireComponent(typeof(Slider))]
    public class SmoothSlider : MonoBehaviour
    {
        public Slider CachedSlider { get; protected set; }


        public float smooth = 4.0f;
        public float targetValue = 0.01f;

        public void SetImmediately(float v)
        {
            this.targetValue = v;
            if (this.CachedSlider == null)
                this.CachedSlider = this.GetComponent<Slider>();
            this.CachedSlider.value = v;
        }

        void OnEnable()
        {
            this.CachedSlider = this.GetComponent<Slider>();

        }
        void OnDisable()
        {
            this.CachedSlider = null;
        }


        void Update()
        {
            float d = targetValue - CachedSlider.value;
            if (Mathf.Abs(d) <= 0.001f)
            {
                CachedSlider.value = targetValue;
            }
            else
            {
                // With smooth 4, value 0 and target 1, frames reach 0.25, then 0.4375.
                CachedSlider.value += d / smooth;
            }

        }




    }


}
