/*
 * Fires a burst of projectiles from the action point each time a hit event arrives, using a
 * coroutine run through the scheduler. The burst fires runModel.count projectiles. Each one is
 * aimed along the action direction, turned by a fresh reading of the random angle, and moves at a
 * fixed speed. A positive delay yields between shots. Stopping execution invalidates the stored
 * handle.
 */
using System.Collections;
using Evnonex.BAction;
using Newtonsoft.Json;
using UnityEngine;

namespace Evnonex.WeaponArts
{
    public class MultiShoot : WeaponMotionRunner
    {
        public class RunModel : IClosable 
        {
            public DamageModel damage;
            public int count;
            public FloatRandomValue angle;
            public float speed;
            public float delay;

            /// <summary>
            /// Only damage is closed here; the other fields are plain values or are left untouched.
            /// </summary>
            public void Close()
            {
                if(damage == null){
                    return;
                }
                damage.Close();
                damage = null;
            }
        }
        RunModel runModel;
        private Scheduler.UpdateHandle handleShoot;

        protected override void DoClose()
        {
            runModel = null;
            base.DoClose();
        }

        protected override void DoInit()
        {
            runModel =  Model.runner.GetSharedModel<RunModel>();
        }

        public override void ExecutionUpdateTime(float delta)
        {
        }

        protected override void InternalStopExecution(bool motion_finished)
        {
            handleShoot.Invalidate();
        }

        protected override void InternalHandleHitEvent(TimingEventData.Info info, MotionVar vars)
        {
            CO_Shoot().StartSchedulerUpdate(ref handleShoot);
        }

        IEnumerator CO_Shoot(){
            // 타격 정보를 생성
            var damage = BuildTimingDamage(Actor.WeaponView.Direction,runModel.damage);
            var path = runModel.damage.pathHit;
            // 타격 생성
            for(int idx = 0;idx < runModel.count;++idx){
                // angle.Value is read inside the loop, so with count 5 each of the five shots gets
                // its own read.
                var dir = actPointInfo.direction.Rotate(runModel.angle.Value);
                var hit = Actor.NewWeaponHit<IHitObject>(path,actPointInfo.beginPoint,dir,false,BattleEntityFlags.RANGE_HIT);
                hit.Velocity = dir * runModel.speed;
                hit.Run(damage.Clone(),Actor.DamageableEntityMask);
                // Only the first projectile of a burst is reported to the actor.
                if(idx == 0){
                    Actor.OnRangeHitDispatched(hit);
                }
                // With delay 0 the loop never yields, and every shot is fired in one pass.
                if(runModel.delay > 0f){
                    yield return runModel.delay;
                }
            }
        }

        protected override void InternalHandleGenericEvent(TimingEventData.Info info, MotionVar vars)
        {
        }

        public override void Handle_MotionStateChanged(ActionMotionStates oldvalue, ActionMotionStates newvalue)
        {
        }
    }
}
