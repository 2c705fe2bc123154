using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Sits on a collider's object and hands its trigger messages to a listener elsewhere, along
    /// with itself and its value, so one listener can tell several colliders apart.
    /// </summary>
    public class ColliderProxy<T> : MonoBehaviour
    {
        public T value;
        public I2DCollisionListener<T> listener2D;
        public I3DCollisionListener<T> listener3D;

        private void OnDestroy() {
            listener2D = null;
            listener3D = null;
        }

        private void OnTriggerEnter2D(Collider2D c) {
            listener2D?.OnTriggerEnter2D(c, this);
        }

        private void OnTriggerStay2D(Collider2D c) {
            listener2D?.OnTriggerStay2D(c, this);
        }

        private void OnTriggerExit2D(Collider2D c) {
            listener2D?.OnTriggerExit2D(c, this);
        }

        private void OnTriggerEnter(Collider c) {
            listener3D?.OnTriggerEnter(c, this);
        }

        private void OnTriggerStay(Collider c) {
            listener3D?.OnTriggerStay(c, this);
        }

        private void OnTriggerExit(Collider c) {
            listener3D?.OnTriggerExit(c, this);
        }
    }
}
