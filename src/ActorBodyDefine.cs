/*
 * Registers this object's transform and CircleCollider2D as the body of the parent BattleActor on
 * Awake, and sets CenterOffset to the local position plus the collider offset.
 */
using UnityEngine;

namespace Evnonex
{
    public class ActorBodyDefine : MonoBehaviour
    {
        private void Awake() {
            BattleActor actor = GetComponentInParent<BattleActor>();
            if(actor != null) {
                actor.BodyNode = transform;
                actor.BodyCollider = GetComponent<CircleCollider2D>();
                // The object needs a CircleCollider2D. For example, a local position of (0, 0.5)
                // plus an offset of (0, 0.2) gives (0, 0.7).
                actor.CenterOffset = (Vector2)transform.localPosition + actor.BodyCollider.offset;
            }
        }
    }
}
