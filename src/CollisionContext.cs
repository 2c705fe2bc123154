using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// The last body collision: what was hit, where, the contact normal and the direction the actor
    /// was attacking in.
    /// </summary>
    public class CollisionContext
    {
        public HpUnit target;
        public Vector2 center;
        public Vector2 normal;
        public Vector2 direction;
    }
}
