/*
 * Turns weapon timing events into hit objects. BasicShoot fires a moving ranged shot, LaserOneshot
 * places a single stationary hit, MeleeDefault handles slashes and toggled continual hits, and
 * DashMelee pauses its motion to chase the hero before the slash. Each runner fetches its tuning
 * from the runner's shared model in DoInit and drops the reference in DoClose. DashMelee reuses
 * MeleeDefault's hit handling and adds token-based pausing on top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Playables;

namespace Evnonex.WeaponArts
{
    /// <summary>
    /// Short range ranged attack
    /// </summary>
    public class BasicShoot : WeaponMotionRunner
    {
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
        public override void ExecutionUpdateTime(float delta)
        {
        }

        protected override void InternalStopExecution(bool motion_finished)
        {
        }

        protected override void
            InternalHandleHitEvent(TimingEventData.Info info, MotionVar vars)
        {
            // Damage is aimed along the weapon view's direction, while the shot spawns at the
            // action point and travels along the action point's direction.
            var dmg = BuildTimingDamage(Actor.WeaponView.Direction, runModel.damage);
            var path = runModel.damage.pathHit;
            var shoot = WeaponMotionRunnerExtension.NewWeaponHit<IHitObject>(Actor, path, actPointInfo.beginPoint, actPointInfo.direction, false, BattleEntityFlags.RANGE_HIT);
            var FxRef = shoot.transform.GetComponent<FxObject>();
            // The hit prefab must carry an FxObject. Its fade-out delay is set to the model's
            // life.
            FxRef.fadeoutPreDelayTime = runModel.life;

            // Example: direction (1,0) with speed 8 gives velocity (8,0). It is set before Run so
            // the shot starts moving at once.
            shoot.Velocity = actPointInfo.direction * runModel.speed;
            shoot.Run(dmg, Actor.DamageableEntityMask);
            Actor.OnRangeHitDispatched(shoot);
        }

        protected override void InternalHandleGenericEvent(TimingEventData.Info info, MotionVar vars)
        {
        }

        public override void Handle_MotionStateChanged(ActionMotionStates oldvalue, ActionMotionStates newvalue)
        {
        }

        /// <summary>
        /// Tuning read from the shared runner model: the damage data including the hit asset path,
        /// the fade-out delay, and the shot speed.
        /// </summary>
        public class RunModel : IClosable
        {
            public DamageModel damage;

            public float life;
            public float speed;
            
            public void Close()
            {
                damage?.Close();
                damage = null;
            }
        }
    }
    
    
    public class DashMelee : MeleeDefault
    {
        /// <summary>
        /// Claimed false at the PAUSE timing to halt the motion; releasing it lets the motion
        /// resume.
        /// </summary>
        private CoBool.Token motionPauseToken;
        /// <summary>
        /// Claimed false for the length of the dash, while the dash loop sets Velocity itself.
        /// </summary>
        private CoBool.Token movingStopToken;
        private Scheduler.UpdateHandle handleDash;
        /// <summary>
        /// The base runModel field holds a DashMeleeRunModel, assigned in DoInit, so this cast
        /// returns the subclass view.
        /// </summary>
        private DashMeleeRunModel meleeRunModel => runModel as DashMeleeRunModel;

        protected override void DoClose()
        {
            motionPauseToken?.Release();
            motionPauseToken = null;
            movingStopToken?.Release();
            movingStopToken = null;
            handleDash.Invalidate();
            runModel = null;
            base.DoClose();
        }

        protected override void DoInit()
        {
            runModel = Model.runner.GetSharedModel<DashMeleeRunModel>();
        }

        /// <summary>
        /// Releasing both tokens when execution stops mid-dash keeps the actor from being left
        /// paused or unable to move.
        /// </summary>
        protected override void InternalStopExecution(bool motion_finished)
        {
            handleDash.Invalidate();
            movingStopToken?.Release();
            movingStopToken = null;
            motionPauseToken?.Release();
            motionPauseToken = null;
            base.InternalStopExecution(motion_finished);
        }

        // The key point is that SLASH should be treated as another timing,
        // and upon arriving at that PAUSE timing, it should move at a set speed and stop.
        protected override void InternalHandleGenericEvent(TimingEventData.Info info, MotionVar vars)
        {
            // The default handling occurs first.
            base.InternalHandleGenericEvent(info, vars);

            switch (info.type)
            {
                case TimingTypes.TIMELINE:
                    if (info.TimelineFlag == TimelineTimingFlags.PAUSE)
                    {
                        // The motion stays paused until CO_MoveAndResume or InternalStopExecution
                        // releases this token.
                        motionPauseToken = Actor.ActionMotion.EnablePlaying.ClaimToken(false);
                        ScheduleExtension.StartSchedulerUpdate(CO_MoveAndResume(), ref handleDash);
                    }
                    break;
                case TimingTypes.HIT_TOGGLE: break;
                case TimingTypes.CUSTOM:     break;
                default:
                    break;
            }
        }

        private IEnumerator CO_MoveAndResume()
        {
            movingStopToken = Actor.CachedMovingUnit.EnableMove.ClaimToken(false);
            // The dash is capped at 3 seconds of scaled time.
            var time_limit = UnityEngine.Time.time + 3f;    //3sec for dashing
            while (UnityEngine.Time.time < time_limit)
            {
                var target = BattleStage.Shared.Hero.WorldPosition2D;
                // The direction to the hero is recomputed every frame. Example: MoveSpeed 5 and
                // moveScale 1 give a speed of 5 × 1 × 0.64 = 3.2.
                Actor.CachedMovingUnit.Velocity = (target - Actor.WorldPosition2D).normalized
                                                *((float)Actor.CachedMovingUnit.MoveSpeed * meleeRunModel.moveScale * 0.64f);
                Actor.BodyMotion.SetMovingSpeed(1.0f);  // Moving Animation Speed [Normal]

                // Once the melee sensor has a target, the actor turns to face it and the dash ends
                // early.
                if (Actor.MeleeSensor.HasTarget) {
                    Actor.Look(Actor.MeleeSensor.AnyTarget.WorldPosition2D, true);
                    break;
                }
                yield return null;
            }
            // Reached on both timeout and early break. Releasing the pause token lets the motion
            // resume from the PAUSE point into the slash.
            movingStopToken.Release();
            movingStopToken = null;
            motionPauseToken.Release();
            motionPauseToken = null;
            handleDash.Invalidate();
        }

        public class DashMeleeRunModel : MeleeDefault.RunModel
        {
            /// <summary>
            /// Multiplier on the dash speed, 1 by default.
            /// </summary>
            [JsonProperty("moveScale")] public float moveScale = 1;
        }
    }
    
    
    
    public class LaserOneshot : WeaponMotionRunner
    {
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

        public override void ExecutionUpdateTime(float delta)
        {
        }

        protected override void InternalStopExecution(bool motion_finished)
        {
        }

        protected override void
            InternalHandleHitEvent(TimingEventData.Info info, MotionVar vars)
        {
            // Only the first hit timing of a motion spawns the laser; later hit timings are
            // ignored.
            if (timingIndex != 0) return;

            var dmg = BuildTimingDamage(Actor.WeaponView.Direction, runModel.damage);
            var path = runModel.damage.pathHit;
            // Flagged and reported as a melee hit. No velocity is set, so the hit stays at the
            // action point.
            var hit = WeaponMotionRunnerExtension.NewWeaponHit<IHitObject>(Actor, path, actPointInfo.beginPoint, actPointInfo.direction, false, BattleEntityFlags.MELEE_HIT);
            var fx = hit.transform.GetComponent<FxObject>();
            fx.fadeoutPreDelayTime = runModel.life;
            hit.Run(dmg, Actor.DamageableEntityMask);
            Actor.OnMeleeHitDispatched(hit);
        }

        protected override void InternalHandleGenericEvent(TimingEventData.Info info, MotionVar vars)
        {
        }

        public override void Handle_MotionStateChanged(ActionMotionStates oldvalue, ActionMotionStates newvalue)
        {
        }

        /// <summary>
        /// Tuning for the laser: the damage data including its hit asset path, and the delay before
        /// the effect fades out.
        /// </summary>
        public class RunModel : IClosable
        {
            public DamageModel damage;

            public float life;

            public void Close()
            {
                damage?.Close();
                damage = null;
            }
        }
    }
    
    
    
    
    public class MeleeDefault : WeaponMotionRunner
    {
        protected MeleeDefault.RunModel runModel;
        /// <summary>
        /// Hits created between HIT_TOGGLE ON and OFF; null when none are alive.
        /// </summary>
        private List<IHitObject> liveHits;

        protected override void DoClose()
        {
            runModel = null;
            base.DoClose();
        }

        protected override void DoInit()
        {
            runModel = Model.runner.GetSharedModel<MeleeDefault.RunModel>();
        }

        public override void ExecutionUpdateTime(float delta)
        {
            // Nothing to do because no input is trailing
        }

        protected override void InternalStopExecution(bool motion_finished)
        {
            // Stopping execution destroys live continual hits immediately instead of fading them
            // out.
            StopContinualHit(false);
        }

        protected override void
            InternalHandleHitEvent(TimingEventData.Info info, MotionVar vars)
        {
            DefaultHitEventDispatch(this, this.runModel, ref actPointInfo);
        }

        protected override void InternalHandleGenericEvent(TimingEventData.Info info, MotionVar vars)
        {
            switch (info.type)
            {
                case TimingTypes.HIT_TOGGLE:
                    DoHitToggle(info, vars);
                    break;
                default:
                    break;
            }
        }

        public override void Handle_MotionStateChanged(ActionMotionStates oldvalue, ActionMotionStates newvalue)
        {
        }

        /// <summary>
        /// Static so that other runners can pass their own run model. The hit asset path is chosen
        /// from the actor's weapon live model, the run model and the current timing.
        /// </summary>
        public static void DefaultHitEventDispatch(WeaponMotionRunner runner, IChargeableMotionModel run_model, ref ActionPointInfo act_info)
        {
            // Play the sound effect of SWING -> SLASH timing
            MasterAudio.PlaySoundAndForget("Swing");
            
            var damage = runner.BuildTimingDamage(act_info.direction);
            var tim = runner.CurrentTiming;
            var path = runner.GetHitPath(runner.Actor.WeaponLiveModel, run_model, tim);
            var hit = WeaponMotionRunnerExtension.NewWeaponHit<IHitObject>(runner.Actor, path, act_info.beginPoint, act_info.direction, false, BattleEntityFlags.MELEE_HIT);
            hit.Run(damage, runner.Actor.DamageableEntityMask);
            runner.Actor.OnMeleeHitDispatched(hit);
        }

        private void DoHitToggle(TimingEventData.Info info, MotionVar vars)
        {
            var flags = info.HitToggleFlag;
            // ON and OFF are checked independently. An event with both flags starts a continual
            // hit and then fades it out at once.
            if ((flags & HitToggleTimingFlags.ON) != 0) {
                GetActionDirectionAndPoint(info, vars, ref actPointInfo);
                StartContinualHit();
            }

            if ((flags & HitToggleTimingFlags.OFF) != 0) {
                StopContinualHit(true);
            }
        }

        protected virtual void StopContinualHit(bool fadeout)
        {
            if (liveHits == null) return;
            for (int i = 0; i < liveHits.Count; ++i)
            {
                var hit = liveHits[i];
                // Fadeout tolerates null entries. Destruction goes through each hit's game object
                // and happens right away.
                if (fadeout) {
                    hit?.Fadeout();
                } else {
                    UnityEngine.Object.Destroy(hit.transform.gameObject);
                }
            }
            // Clearing the list makes the next StartContinualHit begin with a fresh list.
            liveHits = null;
        }

        protected virtual void StartContinualHit()
        {
            if (liveHits == null) liveHits = new List<IHitObject>();
            
            // Nothing special! Sending Single Damage once at the beginning..
            var damage = BuildTimingDamage(actPointInfo.direction);
            // Setting the multi-hit count to zero limits this hit to a single damage at the start,
            // as the comment above says.
            damage.multiHitCount = 0;
            var tim = CurrentTiming;
            var path = GetHitPath(Actor.WeaponLiveModel, runModel, tim);
            var hit = WeaponMotionRunnerExtension.NewWeaponHit<IHitObject>(Actor, path, actPointInfo.beginPoint, actPointInfo.direction, true, BattleEntityFlags.MELEE_HIT);
            // The position is assigned again after creation so the hit sits exactly at the action
            // point's begin point.
            hit.WorldPosition2D = actPointInfo.beginPoint;
            hit.Run(damage, Actor.DamageableEntityMask);
            liveHits.Add(hit);
        }

        public class RunModel : ChargeableMotionRunModel
        {
        }
    }
    
    
    public class ChargeableMotionRunModel : WeaponHitAssetModel
    {
    }
}
