using System.Collections;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Spawns a projectile at pos that turns to face the hero for delay scaled seconds, then flies
    /// at the hero's position of that moment with speed.
    /// </summary>
    public class DelayShootToHero : Mortal
    {
        public HitDelegateInfo dInfo;
        public AssetPath pathPrj;
        public float delay;
        public Vector2 pos;
        public float speed;

        public override void Close()
        {
            dInfo?.Close();
            dInfo = null;
            pathPrj?.Close();
            pathPrj = null;
            base.Close();
        }

        protected override IEnumerator CO_Run()
        {
            var go = pathPrj.NewNow(Stage.Shared.NodeProjectile, pos);
            var hit = go.GetComponent<IHitObject>();
            var dir = GetHeroDirection();
            hit.SetupHitObject(dInfo.side, BattleEntityFlags.RANGE_HIT, dir);
            hit.WorldPosition2D = pos;

            float endtime = Time.time + delay;
            while (Time.time < endtime)
            {
                dir = GetHeroDirection();
                hit.transform.SetRotation2D(dir);
                yield return null;
            }

            hit.Velocity = dir * speed;
            hit.Run(dInfo.Damage.Clone(), dInfo.hitmask);
            Kill();
        }

        private Vector2 GetHeroDirection()
        {
            return (BattleStage.Shared.LastHeroPosition - pos).normalized;
        }
    }
}
