using System.Collections;
using Evnonex.AiHero;
using Evnonex.QueueWorker;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Battle AI of a servant. Its actor follows the hero's line by itself; while the hero shoots,
    /// the servant fires its shot whenever its stamina holds one: at the hero's target, or along
    /// the hero's aim when there is none.
    /// </summary>
    public class ServantAI : ActorAI
    {
        public ServantUnit Servant { get; protected set; }

        private QueueWorkerHandle handleShooting;

        protected override void DoClose()
        {
            StopShooting();
            Servant = null;
            base.DoClose();
        }

        protected override void OnRun()
        {
            base.OnRun();
            Servant = GetComponent<ServantUnit>();
        }

        public void StartShooting()
        {
            StopShooting();
            handleShooting = StartJob(CO_Shooting());
        }

        public void StopShooting()
        {
            handleShooting?.Invalidate();
            handleShooting = null;
        }

        private IEnumerator CO_Shooting()
        {
            var shot = Servant.LiveModel.baseModel.servantShot;
            while (true)
            {
                var hero = PlayerHeroAi.Shared;
                if (hero != null && Actor.Stamina.TryPayCost(shot.cost))
                    Shoot(hero, shot.castProxy.Value);

                yield return null;
            }
        }

        private void Shoot(PlayerHeroAi hero, CastModel cast)
        {
            var target = hero.WActor.TargetingController.Target;
            var dir = target != null
                ? target.GetTargetingPosition() - Actor.BodyCenterPosition
                : hero.WActor.WeaponView.Direction;
            dir = hero.GetRangeFireDirection(dir.normalized);
            Actor.Look(dir, true);

            var runner = cast.runner.New();
            runner.Init(Actor, cast);
            runner.Execute(dir);
        }
    }
}
