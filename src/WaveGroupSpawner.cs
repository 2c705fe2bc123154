using System.Collections;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Releases a line of wave hits on its own after the art that made it ends. After groupDelay,
    /// wave i waits delays[i] and lands steps[i] further on from the wave before it (the first from
    /// beginPos), along baseDir turned by angles[i]. Each wave lasts lifeTime before it fades.
    /// </summary>
    public class WaveGroupSpawner : Mortal
    {
        public float groupDelay;
        public Vector2 beginPos;
        public Vector2 baseDir;
        public BattleSideFlags side;
        public BattleEntityInfo hitmask;
        public Damage damage;
        public FloatArray delays;
        public FloatArray steps;
        public FloatArray angles;
        public AssetPath pathWaveHit;
        public float lifeTime;

        public override void Close()
        {
            Damage.Release(ref damage);
            delays = steps = angles = null;
            pathWaveHit?.Close();
            pathWaveHit = null;
            base.Close();
        }

        protected override IEnumerator CO_Run()
        {
            if (groupDelay > 0f)
                yield return ScheduleExtension.WaitScaledSec(groupDelay);

            // The longest list sets the wave count; shorter lists repeat their last entry.
            int num = Mathf.Max(steps.Count, Mathf.Max(delays.Count, angles.Count));
            var pos = beginPos;
            for (int i = 0; i < num; ++i)
            {
                float d = delays[i];
                if (d > 0f)
                    yield return ScheduleExtension.WaitScaledSec(d);

                var dir = baseDir.Rotate(angles[i]);
                pos += dir * steps[i];

                var go = pathWaveHit.NewNow(Stage.Shared.NodeProjectile, pos);
                var hit = go.GetComponent<IHitObject>();
                hit.SetupHitObject(side, BattleEntityFlags.MELEE_HIT, dir);
                hit.WorldPosition2D = pos;
                var fx = go.GetComponent<FxObject>();
                if (fx != null)
                    fx.fadeoutPreDelayTime = lifeTime;
                // Each wave gets its own copy; this spawner keeps the original until Close.
                hit.Run(damage.Clone(), hitmask);
            }
            Kill();
        }
    }
}
