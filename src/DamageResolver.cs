/*
 * Collects HitContext records queued by Damage.Apply and applies them in batches. Resolve damages
 * each still-open target, spawns hit fx, raises Damaged and returns the record to the light pool.
 * A single shared instance is made through CreateShared. Its constructor warms a pool of 50
 * HitContext records and keeps the pool token, which DoClose closes along with any records still
 * queued.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Evnonex
{
    public partial class DamageResolver : ClosableBase
    {
        private static DamageResolver shared = null;

        public static DamageResolver CreateShared()
        {
            // Creates the instance only once; later calls return the same one until DoClose clears
            // it.
            if (shared == null) shared = new DamageResolver();
            return shared;
        }

        public static DamageResolver Shared { get { return shared; } }

        protected DamageResolver()
        {
            var tk = CacheManager.Shared.WarmUpLightPool<HitContext>(50,
                (num, buff) => {
                    for (int i = 0; i < num; ++i)
                        buff.Add(new HitContext());
                }
            );

            poolTokens.Add(tk);
        }

        public override void ClearEvent()
        {
            base.ClearEvent();
            damaged = null;
        }

        protected override void DoClose()
        {
            // Queued records are returned to the pool only while the application is not quitting
            // and the cache manager still exists.
            if (unresolveHits != null && CacheManager.isQuitting == false && CacheManager.Shared != null)
            {
                unresolveHits.ForEach(d => {
                    d.Clear();
                    CacheManager.Shared.ReleaseLightPoolItem(d);
                });
            }
            unresolveHits = null;

            poolTokens?.CloseItems();
            poolTokens = null;

            if (shared == this)
                shared = null;

        }
        private List<IClosable> poolTokens = new List<IClosable>();
        private List<HitContext> unresolveHits = new List<HitContext>();

        public void Add(HitContext c)
        {
            unresolveHits.Add(c);
        }

        /// <summary>
        /// Applies every queued hit, then returns each record to the pool and removes it from the
        /// queue. Records added while resolving are not reached in this pass, since the count is
        /// read once up front; they stay queued for the next pass.
        /// </summary>
        public void Resolve()
        {
            int num = unresolveHits.Count;
            for (int i = 0; i < num; ++i)
            {
                HitContext c = unresolveHits[i];

                // Hits on targets closed since they were queued deal nothing, but their record is
                // still cleared and pooled below.
                if (c.target.IsClosed == false)
                {
                    var damage = c.target.Damage(c);
                    SpawnDamageFx(c);
                    if (damaged!= null) damaged.Invoke(c, damage);
                }


                c.Clear();
                CacheManager.Shared.ReleaseLightPoolItem(c);
            }
            unresolveHits.RemoveRange(0, num);
        }

        public static void SpawnDamageFx(HitContext hit)
        {
            AssetPath path;
            // The fx path comes from the hit's own override first, then the configured map for its
            // damage type, then the default hit fx.
            if (hit.pathFxOnHit != null)
                path = hit.pathFxOnHit;
            else if (Config.settings.damageFxMap.TryGetValue(hit.type, out path) == false)
                path = BattleHelper.GetDefaultFxOnHit();

            // Each fx is offset by a random point within 0.1 units of the hit position.
            Fx.Spawn(path, hit.position + 0.1f * UnityEngine.Random.insideUnitCircle, (Degree)hit.degree);

            int num = hit.conditionDamages.Count;
            for (int i = 0; i < num; ++i)
            {
                var cd = hit.conditionDamages[i];
                string fx_path = BattleHelper.GetConditionDamageHitFxPath(cd.type);
                // Condition types with no hit fx path spawn nothing.
                if (fx_path != null)
                    Fx.SpawnResource(fx_path, hit.position + 0.1f * UnityEngine.Random.insideUnitCircle, (Degree)hit.degree);
            }
        }
    }
}
