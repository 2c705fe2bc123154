/*
 * Caches this GameObject's Collider2D in Awake so other code can read it, and drops the reference
 * on destroy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Evnonex
{
    public class SelectUIHitCollider : MonoBehaviour
    {
        [HideInInspector]
        public Collider2D cachedCollider;

        private void Awake() {
            this.cachedCollider = this.GetComponent<Collider2D>();
        }

        private void OnDestroy() {
            this.cachedCollider = null;
        }
    };

};
