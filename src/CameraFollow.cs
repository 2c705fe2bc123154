using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Keeps this object's x and y on the main camera after every camera move, so what it holds
    /// (the stage's background touch bound) always covers the view. Its own z is kept.
    /// </summary>
    public class CameraFollow : MonoBehaviour
    {
        private Transform target;

        /// <summary>
        /// Takes the current main camera as the target; false while there is none.
        /// </summary>
        public bool TryTargetGrab()
        {
            var cam = Camera.main;
            target = cam != null ? cam.transform : null;
            return target != null;
        }

        private void Start()
        {
            TryTargetGrab();
        }

        private void LateUpdate()
        {
            if (target == null && !TryTargetGrab()) return;

            transform.SetWorldXY(target.position);
        }

        private void OnDestroy()
        {
            target = null;
        }
    }
}
