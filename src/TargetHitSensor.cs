/*
 * Applies a Damage to whatever the inherited contact sensor touches, either once or on a timed
 * multi-hit schedule, and can also move and spin the sensor. Run initialises the sensor, stores
 * the Damage and starts CO_Hit on the scheduler. Each pass of CO_Hit calls TestHit, which skips
 * evading targets and fires OnHit and then DidHit for every target struck. Setting Velocity or
 * RotateSpeed starts a separate routine, and setting it to zero stops that routine. Clear stops
 * all three routines and releases the Damage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
    //+-------------------------------------------------------------------------
    //| class TargetHitSensor
    //+-------------------------------------------------------------------------
    public class TargetHitSensor : TargetSensor, IHitObject
	{
        [HideInInspector]
        public List<Collider2D> bodyColliders;
        public BattleEntity ignoreTarget;
        Damage damage;
        public Damage Damage
        {
            get => damage;
            set
            {
                // Assigning the same instance returns early; otherwise the release below would
                // free the Damage that is being kept.
                if ((object)damage == (object)value)
                    return;

                // The old Damage is released before the new one is stored. Setting null also stops
                // the hit routine, which reads Damage on every pass.
                Damage.Release(ref damage);

                damage = value;
                if (damage == null)
                    handleHit.Invalidate();
            }
        }

        public override void ClearEvent()
        {
            DidHit = null;
            base.ClearEvent();
        }

        public System.Action<TargetHitSensor, HpUnitTargetInfo> DidHit;
        public override void Clear()
        {
            handleMove.Invalidate();
            handleHit.Invalidate();
            handleRotate.Invalidate();
            Damage = null;
            ignoreTarget = null;
            base.Clear();
        }

        public int TestHit()
        {
            if (!HasTarget)
                return 0;

            // Copying into a pooled set strikes duplicate entries only once per call. It also
            // keeps the loop unaffected if OnHit or DidHit change detectedTargets.
            HashSet<HpUnitTargetInfo> attackedTargets = CacheManager.Shared.ClaimLightPoolItem<HashSet<HpUnitTargetInfo>>();
            attackedTargets.Clear();
            int hit_cnt = 0;

            foreach (HpUnitTargetInfo target in detectedTargets)
            {
                attackedTargets.Add(target);
            }
            foreach (HpUnitTargetInfo target in attackedTargets)
            {
                if (target.HpUnit.TestEvasion(Damage, target.collider))
                    continue;

                hit_cnt++;
                OnHit(target);
                DidHit?.Invoke(this, target);
            }
            // The set is emptied before it goes back to the pool so it keeps no target references.
            attackedTargets.Clear();
            CacheManager.Shared.ReleaseLightPoolItem(attackedTargets);

            return hit_cnt;
        }

        protected virtual void OnHit(HpUnitTargetInfo target)
        {
        }

        protected override bool ValidateTarget(BattleEntity target)
        {
            // Rejects the ignored entity and anything that is not an HpUnit before the base mask
            // and custom checks run.
            if (ignoreTarget && ignoreTarget == target || !(target is HpUnit))
                return false;

            return base.ValidateTarget(target);
        }

        public BattleActor Attacker => Damage?.Attacker;

        public virtual void Run(Damage d, BattleEntityInfo hitmask)
        {
            Init();
            Damage = d;
            this.detectMask = hitmask;
            CO_Hit().StartSchedulerUpdate(ref this.handleHit);
        }

        protected IEnumerator CO_Hit()
        {
            // Waiting for a fixed update lets a physics step run with the new position and mask
            // before contacts are read.
            yield return Scheduler.waitForFixedUpdate;
            if (this.Damage.multiHitDelays == null)
            {
                TestHit();
            }
            else
            {
                int idx = 0;

                // An infinite multi-hit ends only when handleHit is invalidated elsewhere, as by
                // Fadeout, Clear or setting Damage to null.
                bool is_infinite = this.Damage.IsInfiniteMultiHit;
                int hitlimit = this.Damage.multiHitCount;

                // Example: a count of 3 with delays 0.1, 0.1 and 0 hits at once, after 0.1 and
                // after 0.2 scaled seconds, then ends without waiting. A delay of 0 or less runs
                // the next hit in the same frame.
                for (idx = 0; is_infinite || idx < hitlimit; idx++)
                {
                    TestHit();

                    float d = this.Damage.multiHitDelays[idx];
                    if (d > 0)
                        yield return d.WaitScaledSec();
                }
            }

            handleHit.Invalidate();
            OnTestHitRoutineFinished();
        }

        protected virtual void OnTestHitRoutineFinished()
        {
        }

        public float Accel { get; set; }
        Vector2 velocity;
        public Vector2 Velocity
        {
            get => velocity;
            set
            {
                velocity = value;
                // Zero stops the move routine; a non-zero value starts it only when none is
                // running, so repeated sets never stack routines.
                if (velocity == Vector2.zero)
                    handleMove.Invalidate();
                else
                if (handleMove.IsInvalid)
                    CO_Move().StartSchedulerUpdate(ref this.handleMove);
            }
        }
        IEnumerator CO_Move()
        {
            for (; ; )
            {
                if (!Mathf.Approximately(Accel, 0))
                {
                    // Accel acts along the current direction. The field is written rather than the
                    // property, so the routine keeps running even if the speed reaches zero.
                    velocity += velocity.normalized * (Accel * Time.deltaTime);
                }
                WorldPosition2D += velocity * Time.deltaTime;
                yield return null;
            }
        }

        public virtual void Fadeout()
        {
            // 대미지 전달가능으로 되기전에 끝남. 
            handleHit.Invalidate();

            // Hit testing stops even for a closed sensor; only the visual fade is skipped.
            if (IsClosed)
                return;

            var fx = GetComponent<FxObject>();
            if (fx != null)
                fx.Fadeout();
        }

        float rotateSpeed;
        /// <summary> degree 회전 </summary>
        public float RotateSpeed
        {
            get => rotateSpeed;
            set
            {
                rotateSpeed = value;
                if (!rotateSpeed.Approximatley(0))
                {
                    if (handleRotate.IsInvalid)
                        CO_Rotate().StartSchedulerUpdate(ref handleRotate);
                }
                else
                {
                    handleRotate.Invalidate();
                }
            }
        }
        protected Scheduler.UpdateHandle handleHit;
        Scheduler.UpdateHandle handleMove;
        Scheduler.UpdateHandle handleRotate;
        IEnumerator CO_Rotate()
        {
            for (; ; )
            {
                transform.AddRotation(0, 0, RotateSpeed * Time.deltaTime);
                yield return null;
            }
        }
        Transform IHitObject.transform => transform;
    }
}
