/*
 * Fades a TextMeshPro text by blending its color from a remembered original, and puts that
 * original back in Init. When no TMP_Text is assigned or found on this object, the component
 * disables itself.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Evnonex
{
    public class TextMeshProVertextColorModer : MonoBehaviour, IColorModer, IPoolable, IClearInit
    {
        public TMP_Text target;
        Color original;

        public bool IsInPool { get; set; }

        public IPool LinkedPool { get; set; }

        void Awake()
        {
            original = Color.white;
            if (target == null)
            {
                target = this.GetComponent<TMP_Text>();
                if (target == null)
                    this.enabled = false;
            }
            else
                original = target.color;
        }

        void Start()
        {
            // Reads the color again, so changes made between Awake and Start become the original.
            if (target != null)
                original = target.color;
        }

        public void SetColor(Color c, float t)
        {
            target.color = Color.Lerp(original, c, t);
        }

        public void Clear()
        {
        }

        public void Init()
        {
            target.color = original;
        }
    }
}
