/*
 * Each hit event fires a fan of projectiles from a named actor point, centred on the actor's look
 * direction, using the current timing's hit asset and damage. The count, total spread and speed
 * are picked by hitIndex from the run model's arrays, so successive hits of one motion can fire
 * different fans.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Evnonex.BAction
{
    [System.Serializable]
    public class TimingMultiShoot : AlertMotionAction
    {
        RunModel runModel;
        protected override void DoClose()
        {
            this.runModel = null;
            base.DoClose();
        }

        protected override void DoOnetimeInit()
        {
            this.runModel = Model.runner.GetSharedModel<RunModel>();
        }

        protected override void InternalOnExecute()
        {
        }
        public override void ExecutionUpdateTime(float delta)
        {
        }
        public override void Handle_MotionStateChanged(ActionMotionStates oldvalue, ActionMotionStates newvalue)
        {
        }
        protected override void InternalHandle_HitEvent(TimingEventData.Info info, MotionVar vars)
        {
            var dmg = BuildTimingDamage();
            var pathPrj = CurrentTiming.damage.pathHit;
            var pos = (Vector2)Actor.PositionMap[runModel.positionKey].position;
            // The look direction is read once, so every projectile of this fan is spread around
            // the same axis.
            var dir = Actor.LookDirection;

            var num = runModel.nums.SafeIndexClamp(hitIndex);
            var angle = runModel.angles[hitIndex];

            var speed = runModel.speeds[hitIndex];

            float anglestep = 0;
            float beginangle = 0;
            // The fan is centred on dir. Angle 60 with 3 projectiles gives a step of 30 and a
            // start of -30, so the projectiles fly at -30, 0 and 30. With a single projectile both
            // values stay 0 and it flies straight ahead.
            if (num > 1)
            {
                anglestep = angle / (num - 1);
                beginangle = -anglestep * (num - 1) / 2;
            }
            var ang = beginangle;
            for (int idx = 0; idx < num; idx++)
            {
                var pdir = dir.Rotate(ang);
                var go = pathPrj.NewNow(BattleStage.Shared.NodeProjectile, pos);
                var hit = go.GetComponent<IHitObject>();
                BattleHelper.SetupHitObject(hit, Actor.EntityInfo.side, BattleEntityFlags.RANGE_HIT, pdir);
                hit.Velocity = pdir * speed;
                // Each projectile runs with its own clone of dmg, and the built damage is released
                // after the loop.
                hit.Run(dmg.Clone(), Actor.DamageableEntityMask);
                ang += anglestep;
            }
            Damage.Release(ref dmg);

        }

        protected override void OnAlertComplete()
        {
        }

        public class RunModel : IClosable
        {
            [JsonProperty("position")]
            public string positionKey;
            public FloatArray angles;
            public int[] nums;
            public FloatArray speeds;
            public void Close()
            {
                this.positionKey = null;
                if (angles != null)
                    angles.Close();
                angles = null;
                nums = null;
                if (speeds != null)
                    speeds.Close();
                speeds = null;
            }
        }

    }
}
