using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Fires the cast's hit as a projectile from the caster's body centre, moving along the given
    /// direction at speed; its fade delay is set from life.
    /// </summary>
    public class ShootCast : CastRunner
    {
        public class RunModel : IClosable
        {
            public float speed;
            public float life;

            public void Close()
            {
                speed = 0f;
                life = 0f;
            }
        }

        private RunModel runModel;

        protected override void DoClose()
        {
            runModel = null;
            base.DoClose();
        }

        protected override void DoInit()
        {
            runModel = Model.runner.GetSharedModel<RunModel>();
        }

        protected override Damage BuildDamage()
        {
            return Model.damage.BuildDamage(Caster);
        }

        public override void Execute(Vector2 dir)
        {
            var go = Model.damage.pathHit.NewNow(Stage.Shared.NodeProjectile);
            var shoot = go.GetComponent<IHitObject>();
            shoot.WorldPosition2D = Caster.BodyCenterPosition;
            shoot.SetupHitObject(Caster.EntityInfo.side, BattleEntityFlags.RANGE_HIT, dir);
            var fx = go.GetComponent<FxObject>();
            fx.fadeoutPreDelayTime = runModel.life;

            var dmg = BuildDamage();
            shoot.Velocity = dir * runModel.speed;
            shoot.Run(dmg, Caster.DamageableEntityMask);
        }
    }
}
