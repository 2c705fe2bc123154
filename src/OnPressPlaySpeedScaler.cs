/*
 * While pressed, multiplies the Animator's speed by speedScale, and on release restores the speed
 * saved at press. For example, speed 1 with scale 1.5 runs at 1.5 until release.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Evnonex
{
    public class OnPressPlaySpeedScaler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private Animator cachedAnimator;
        private float orgSpeed;
        public float speedScale = 1.5f;

        public void OnPointerDown( PointerEventData eventData )
        {
            this.cachedAnimator = this.GetComponent<Animator>();
            this.orgSpeed = this.cachedAnimator.speed;
            this.cachedAnimator.speed = this.orgSpeed * this.speedScale;
            KyExtension.DLog( "ani.speed:"+this.cachedAnimator.speed );

        }

        public void OnPointerUp( PointerEventData eventData )
        {
            // Restores only when a press saved an Animator.
            if ( this.cachedAnimator != null )
            {
                this.cachedAnimator.speed = this.orgSpeed;
                this.cachedAnimator = null;
            }
        }
    }
};
