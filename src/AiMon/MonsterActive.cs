/*
 * Drives an active monster from two values clamped to 0..1: a hate factor that selects attacks and
 * a survival factor that selects movement. Each tick first refreshes the blackboard target from
 * the target sensor. It then shifts both factors by whether a target is held or an action target
 * is in range, and by the HP change since the last tick. Last, it advances the think enumerator
 * one step. That enumerator maps the factors to action types through selectors built from the
 * pattern model, and it restarts a job only when a chosen type changes. A dispose proxy keeps
 * whatever the enumerator last created, so DoClose can release it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Evnonex.QueueWorker;
using UnityEngine;

namespace Evnonex.AiMon
{
    public class MonsterActive : ActorAI
    {
        //////////// In `MonsterActive`, the thinking process continues indefinitely!!! ////////////////////////////////
        private IEnumerator thinkRoutine;
        
        /// <summary>
        /// Minimum seconds since the blackboard's targetedTime before a newly sensed target may
        /// replace the current one.
        /// </summary>
        private const float kRETARGET_DELAY = 1.5f;
        /// <summary>
        /// Seconds without any sensed target before the blackboard target is cleared.
        /// </summary>
        private const float kTARGET_LOST_TIME = 5f;
        private bool seeingTarget;
        private float targetLostTime;


        #region factor

        /// <summary>
        /// About 1/30 per second, so with HateScale 1 and a target held, hate climbs from 0 to 1 in
        /// about 30 s. With an action target also present the step is added twice, which takes
        /// about 15 s.
        /// </summary>
        private const float kHATE_PER_SEC = 0.033333335f;
        /// <summary>
        /// Used only for decay: with no target, survival falls from 1 to 0 in 20 s.
        /// </summary>
        private const float kSURVIVAL_PER_SEC = 0.05f;
        /// <summary>
        /// HP at the previous tick; each tick's HP delta is measured against it.
        /// </summary>
        private float lastHp;
        private float hateFactor = 0.5f;
        private float survivalFactor;

        #endregion

        #region run

        private const float kACTION_RESELECT_DELAY = 2f;

        protected ActorActionTargetContext actionTargetContext;

        /// <summary>
        /// Struct field, so Dispose called through it changes the stored copy in place.
        /// </summary>
        private AiThinkDisposeProxy disposeProxy;

        #endregion
        private MonsterUnit Monster => Actor.GetComponent<MonsterUnit>();

        private AiActorLiveModel AiLiveModel => Actor.LiveModel as AiActorLiveModel;


        /// <summary>
        /// The selectors and actions live as locals inside PatternThink and cannot be reached from
        /// here, so they are released through the proxy.
        /// </summary>
        protected override void DoClose()
        {
            thinkRoutine = null;
            disposeProxy.Dispose();
            actionTargetContext?.Dispose();
            actionTargetContext = null;
            base.DoClose();
        }

        protected override void OnRun()
        {
            base.OnRun();
            actionTargetContext = ActorActionTargetContext.Build(Actor);
            hateFactor = AiLiveModel.HateInit;
            survivalFactor = AiLiveModel.SurvivalInit;
            // Starting the lost timer at run time means a monster that never sees a target clears
            // its target 5 s after OnRun.
            targetLostTime = Time.time;
            // Seeding lastHp makes the first tick's HP delta zero instead of the full current HP.
            lastHp = Actor.Hp.HpCurrent;
            // Keeps an existing think routine if OnRun runs again, so its selectors and current
            // actions are not rebuilt.
            thinkRoutine ??= PatternThink();
        }

        protected override void OnTick(float local_delta)
        {
            base.OnTick(local_delta);
            // Targeting runs before the factor update so that the hate step sees this tick's
            // blackboard target.
            UpdateTargeting();
            UpdateFactorWithTargetDistance(local_delta);
            UpdateFactorWithHpChanged();
            // Advances the think loop by exactly one step per tick, using the factors just
            // updated.
            thinkRoutine.MoveNext();
        }


        /// <summary>
        /// Example: if the target is lost at t=10, this turns true from t=15 on, until a target is
        /// sensed again.
        /// </summary>
        public bool IsTargetLostTimeout => !seeingTarget && (Time.time - targetLostTime) >= kTARGET_LOST_TIME;

        private void UpdateTargeting()
        {
            var target = Actor.TargetSensor.AnyTarget;
            if (target != null)
            {
                seeingTarget = true;
                // Example: if the target was set at t=3.0, another sensed target can replace it
                // from t=4.5 onward. An empty blackboard is filled at once.
                if (Actor.AiBoard.Target == null || ((Time.time - Actor.AiBoard.targetedTime) >= kRETARGET_DELAY))
                    Actor.AiBoard.Target = target;
            }
            else
            {
                // The lost time is recorded only on the transition from seeing to not seeing, so
                // later empty ticks do not push the timeout back.
                if (seeingTarget)
                {
                    seeingTarget = false;
                    targetLostTime = Time.time;
                }

                if (IsTargetLostTimeout) Actor.AiBoard.Target = null;
            }
            
            Actor.LookAiTarget(false);
        }

        private void UpdateFactorWithHpChanged()
        {
            var max = Actor.Hp.HpMax;
            var delta = Actor.Hp.HpCurrent - lastHp;
            lastHp = Actor.Hp.HpCurrent;
            // A zero delta goes to HpHealed with 0, and that leaves survival unchanged.
            if (delta >= 0)
                HpHealed(delta, max);
            else
                HpDamaged(-delta, max);
        }

        private void UpdateFactorWithTargetDistance(float local_delta)
        {
            if (Actor.AiBoard.Target!=null) {
                AddHateFactor(kHATE_PER_SEC * local_delta);
            } else {
                // When they lose track of the target, both the attack intention and the desire to run away are reduced.
                AddHateFactor(-kHATE_PER_SEC * local_delta);
                AddSurvivalFactor(-kSURVIVAL_PER_SEC * local_delta);
            }

            // Whenever an action target is detected, the intention to attack rises further.
            var target = actionTargetContext.GetAnyTarget();
            if (target!=null) {
                AddHateFactor(kHATE_PER_SEC * local_delta);
            }
        }

        protected void AddHateFactor(float amount)
        {
            // HateScale applies to both gains and losses. Example: amount 0.1 at scale 2 from 0.5
            // gives 0.7, and the result is clamped to 0..1.
            hateFactor = Mathf.Clamp(hateFactor + amount * AiLiveModel.HateScale, 0, 1);
        }

        protected void AddSurvivalFactor(float amount)
        {
            // Decreases are applied unscaled, while increases are multiplied by SurvivalScale.
            if (amount<0) {
                survivalFactor = Mathf.Clamp(survivalFactor + amount, 0, 1);
            }
            else {
                survivalFactor = Mathf.Clamp(survivalFactor + amount * AiLiveModel.SurvivalScale, 0, 1);
            }
        }

        private void HpHealed(float amount, float max)
        {
            // Healing lowers survival by the healed fraction of max HP. Example: 20 healed at max
            // 200 lowers it by 0.1.
            AddSurvivalFactor(-(amount / max));
        }

        private void HpDamaged(float amount, float max)
        {
            // Example: falling from 150 to 120 HP at max 200 gives ratio 0.15, which is added to
            // both hate and survival before their scales.
            var ratio = amount / max;
            AddHateFactor(ratio);
            AddSurvivalFactor(ratio);
        }

        //////////// In `MonsterActive`, the thinking process continues indefinitely!!! ////////////////////////////////
        // The entirety of this thinking process is executed over time, as designed.
        protected virtual IEnumerator PatternThink() {
            var mon = Monster;
            var ai_model = AiLiveModel;
            AiPatternModel pattern = ai_model.Pattern;
            var attack_selector = new ActionFactorSelector(pattern.hatePatterns);
            var moving_selector = new ActionFactorSelector(pattern.survivalPatterns);
            
            // Starting from NULL makes the first pass build both actions, unless a selector itself
            // returns NULL.
            AiActionTypes last_attack = AiActionTypes.NULL;
            AiActionTypes last_moving = AiActionTypes.NULL;
            AiAction attack_action = null;
            AiAction moving_action = null;
            QueueWorker.QueueWorkerHandle handle_attack = null;
            QueueWorker.QueueWorkerHandle handle_moving = null;

            // Selectors are registered with the proxy before the loop, so DoClose closes them even
            // if no action was ever created.
            disposeProxy.attackSelector = attack_selector;
            disposeProxy.movingSelector = moving_selector;

            while (true) {
                // to attack
                AiActionTypes new_attack = attack_selector.GetFactorAction(hateFactor);
                if (new_attack != last_attack) {
                    // The old job is stopped before its action is disposed, so the running routine
                    // never works on a disposed action.
                    if (attack_action!=null) {
                        StopJob(handle_attack);
                        attack_action.Dispose();
                    }
                    attack_action = AiAction.CreateAttack(new_attack);
                    last_attack = new_attack;
                    // The proxy always holds the current attack action, so DoClose disposes the
                    // one still running.
                    disposeProxy.attackAction = attack_action;
                    // Attack and move actions share the one target context built in OnRun; DoClose
                    // disposes it.
                    attack_action.cachedTargetContext = actionTargetContext;
                    handle_attack = StartJob(attack_action.Run(Actor));
                }

                // to move
                AiActionTypes new_moving = moving_selector.GetFactorAction(survivalFactor);
                if (new_moving != last_moving) {
                    if (moving_action!=null) {
                        StopJob(handle_moving);
                        moving_action.Dispose();
                    }
                    moving_action = AiAction.CreateMove(new_moving);
                    last_moving = new_moving;
                    disposeProxy.movingAction = moving_action;
                    moving_action.cachedTargetContext = actionTargetContext;
                    handle_moving = StartJob(moving_action.Run(Actor));
                }

                // The yielded wait is handed back to whatever calls MoveNext; OnTick advances the
                // routine each tick without examining it.
                yield return ScheduleExtension.WaitUnscaledSec(kACTION_RESELECT_DELAY);
            }
        }

        /// <summary>
        /// Returns true for every runner; subclasses can override this to veto a runner.
        /// </summary>
        public virtual bool ThinkExecutable(ActorMotionActionRunner r)
        {
            return true;
        }

        private struct AiThinkDisposeProxy : IDisposable
        {
            public IClosable attackSelector;
            public IClosable movingSelector;
            public IDisposable attackAction;
            public IDisposable movingAction;

            /// <summary>
            /// Each field is nulled after release, so a second Dispose does nothing.
            /// </summary>
            public void Dispose()
            {
                attackSelector?.Close();
                attackSelector = null;
                movingSelector?.Close();
                movingSelector = null;
                attackAction?.Dispose();
                attackAction = null;
                movingAction?.Dispose();
                movingAction = null;
            }
        }
    }
}
