/*
 * Sets the Image on this GameObject to the normal, selected or disabled sprite on request. The
 * Image is looked up on first use and cached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Evnonex
{
    public class SelectableButtonImageSwap : MonoBehaviour
    {
        public Sprite normal;
        public Sprite selected;
        public Sprite disabled;

        private Image cachedImage;

        private void OnDestroy() {
            this.normal = null;
            this.selected = null;
            this.disabled = null;
            this.cachedImage = null;
        }

        private void GrabImage() {
            // The lookup is retried on each call for as long as the cached reference stays null.
            if ( this.cachedImage == null ) {
                this.cachedImage = this.GetComponent<Image>();
            }
        }

        public void SetNormalSprite() {
            GrabImage();
            this.cachedImage.sprite = this.normal;
        }

        public void SetSelectedSprite() {
            GrabImage();
            this.cachedImage.sprite = this.selected;
        }

        public void SetDisabledSprite() {
            GrabImage();
            this.cachedImage.sprite = this.disabled;
        }
    };

};
