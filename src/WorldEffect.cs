namespace Evnonex
{
    /// <summary>
    /// What a hit does to the world around it rather than to its target: stunned stops the world
    /// for a moment (the stage's hit slow) and slip shakes the camera lightly.
    /// </summary>
    public class WorldEffect : ReferenceCountObject, IDamageEffect
    {
        public bool stunned;
        public bool slip;

        public static WorldEffect Claim(bool stunned, bool slip)
        {
            return new WorldEffect { stunned = stunned, slip = slip };
        }

        public void ApplyDamageEffect(HpUnit target)
        {
            if (stunned && Stage.Shared != null)
                Stage.Shared.SlowTime();
            if (slip && VCameraShake.Shared != null)
                VCameraShake.Shared.Shake(VCameraShake.ShakeTypes.LIGHT);
        }
    }
}
