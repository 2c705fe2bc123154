using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Colours of the battle actors' feedback: the action touch indicator per input type, the
    /// arts charging outline and the flashing of an actor in danger of dying.
    /// </summary>
    public class BattleActorColors : ScriptableObject
    {
        public Color actShortColor;
        public Color actLongColor;
        public Color actChargeColor;
        public Color actCharge2Color;

        public Gradient artsChargingOutline;

        /// <summary>
        /// Tint of the after-images an evading actor leaves.
        /// </summary>
        public Gradient evasion;

        public Gradient dangerHpFlashing;
        /// <summary>
        /// Phase speed of the danger flashing, in radians per second of actor time.
        /// </summary>
        public float dangerHpFreq;
    }
}
