using UnityEngine;
using UnityEngine.UI;

namespace Evnonex
{
    /// <summary>
    /// The Image-fill sibling of SmoothSlider: the fill eases toward targetValue each frame, and
    /// with a colorGradient the image takes the gradient's colour at its fill.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class SmoothImageFill : MonoBehaviour
    {
        public Image CachedImage { get; protected set; }

        public float smooth = 4.0f;
        public float targetValue = 0.01f;
        /// <summary>
        /// Set from code; null leaves the image colour alone.
        /// </summary>
        [System.NonSerialized]
        public Gradient colorGradient;

        void Awake()
        {
            this.CachedImage = this.GetComponent<Image>();
        }

        void OnDestroy()
        {
            this.CachedImage = null;
            this.colorGradient = null;
        }

        public void SetImmediately(float v)
        {
            this.targetValue = v;
            this.SetFill(v);
        }

        void SetFill(float v)
        {
            this.CachedImage.fillAmount = v;
            if (this.colorGradient != null)
            {
                this.CachedImage.color = this.colorGradient.Evaluate(this.CachedImage.fillAmount);
            }
        }

        void Update()
        {
            float d = targetValue - CachedImage.fillAmount;
            // Snap once within 0.001, since the fractional step alone never reaches the target.
            if (Mathf.Abs(d) <= 0.001f)
            {
                SetFill(targetValue);
            }
            else
            {
                // Covers 1/smooth of the gap per frame: smooth 4 turns a 1.0 gap into 0.75.
                SetFill(CachedImage.fillAmount + d / smooth);
            }
        }
    }
}
