/*
 * The first hit event starts a scheduler coroutine that pauses the actor's motion with a token and
 * spawns the timing's hit object at a named point. For runModel.waitTime seconds the coroutine
 * turns that spear toward the hero's last position at a limited rate. When the wait ends, the
 * spear gets its velocity and the token is released, so the motion plays on. The second hit event
 * runs the spear's hit with the timing damage and drops the reference. An interrupted stop
 * destroys a spear whose hit has not run, and every stop invalidates the coroutine and releases
 * any held token.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;

namespace Evnonex.BAction
{
    [System.Serializable]
    public class UnicornSpearThrow : AlertMotionAction
    {
        private RunModel runModel;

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

        /// <summary>
        /// Set by the spawn coroutine and cleared when hit event 1 runs it, so a non-null value
        /// means a spawned spear whose hit has not run yet.
        /// </summary>
        private UnityEngine.GameObject goSpear;
        private Scheduler.UpdateHandle handleWait;

        /// <summary>
        /// A token claiming false on the motion's EnablePlaying flag while the spear aims; null
        /// whenever no pause is held.
        /// </summary>
        CoBool.Token motionPauseToken;

        protected override void InternalHandle_HitEvent(TimingEventData.Info info, MotionVar vars)
        {
            switch (this.hitIndex)
            {
                case 0:
                    // Spawning and aiming continue over several frames in the scheduler, while
                    // this handler returns at once.
                    ScheduleExtension.StartSchedulerUpdate(CO_SpawnSpearAndWait(), ref this.handleWait);
                    break;
                case 1:
                    var hit = goSpear.GetComponent<IHitObject>();
                    hit.Run(BuildTimingDamage(), this.Actor.DamageableEntityMask);
                    goSpear = null;
                    break;
            }
        }

        IEnumerator CO_SpawnSpearAndWait()
        {
            this.motionPauseToken = this.Actor.ActionMotion.EnablePlaying.ClaimToken(false);

            var pos = (Vector2)this.Actor.PositionMap[runModel.positionKey].position;
            this.goSpear = CurrentTiming.damage.pathHit.NewNow(BattleStage.Shared.NodeProjectile, pos);
            var hit = goSpear.GetComponent<IHitObject>();
            var dir = this.actPointInfo.direction;
            BattleHelper.SetupHitObject(hit, Actor.EntityInfo.side, BattleEntityFlags.RANGE_HIT, dir);

            // Aiming lasts waitTime seconds of Time.time. Each frame the turn is capped at
            // rotationSpeed × deltaTime degrees, so 90 at 30 frames per second gives 3 degrees a
            // frame.
            var endtime = Time.time + runModel.waitTime;
            while (Time.time < endtime)
            {
                var hpos = BattleStage.Shared.LastHeroPosition;
                // The aim is measured from the spawn point pos, and only the spear's rotation
                // follows it.
                var hdir = hpos - pos;

                var target_dir = hdir.normalized;

                dir = dir.RotateToward(target_dir, (Degree)(runModel.rotationSpeed * Time.deltaTime));
                hit.transform.SetRotation2D(dir);
                yield return null;
            }

            // The spear starts moving only here, and its damage is not applied until hit event 1
            // calls Run.
            hit.Velocity = dir * runModel.speed;

            motionPauseToken.Release();
            motionPauseToken = null;

            handleWait.Invalidate();
        }

        protected override void InternalStopExecution(bool motion_finished)
        {
            // Only an interrupted stop destroys the spear. When the motion finished normally, a
            // spawned spear is left in place.
            if (!motion_finished && goSpear != null)
            {
                Object.Destroy(goSpear);
                goSpear = null;
            }
            this.handleWait.Invalidate();
            if (this.motionPauseToken != null)
                this.motionPauseToken.Release();
            motionPauseToken = null;
            base.InternalStopExecution(motion_finished);
        }

        protected override void OnAlertComplete()
        {
            
        }

        class RunModel : IClosable
        {
            [JsonProperty("position")]
            public string positionKey;
            [JsonProperty("wait")]
            public float waitTime;
            [JsonProperty("rotation")]
            public float rotationSpeed;
            [JsonProperty("speed")]
            public float speed;
            public void Close()
            {
                this.positionKey = null;
            }
        }
    }
}
