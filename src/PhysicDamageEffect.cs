using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// The physical side of a hit: push knocks the target's body away (an impulse), and a hit
    /// whose toughness damage reaches the target's toughness breaks off its running action and
    /// keeps it from acting for stunTime actor seconds.
    /// </summary>
    public class PhysicDamageEffect : ReferenceCountObject, IDamageEffect
    {
        public float toughReduction;
        public Vector2 push;
        public float stunTime;

        public static PhysicDamageEffect Claim(float toughReduction, Vector2 push, float stunTime)
        {
            return new PhysicDamageEffect { toughReduction = toughReduction, push = push, stunTime = stunTime };
        }

        public void ApplyDamageEffect(HpUnit target)
        {
            var actor = target.CachedActor;
            if (actor == null)
                return;

            actor.CachedMovingUnit?.AddForce(push, ForceMode2D.Impulse);

            var toughness = actor.LiveModel?.Toughness;
            if (toughness != null && toughReduction >= toughness.toughnessMax)
                actor.CachedActionController?.Interrupt(stunTime);
        }
    }
}
