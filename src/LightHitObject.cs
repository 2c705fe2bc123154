/*
 * Runs a trigger projectile on top of LightHitSensor. Run hands it a Damage and hit mask and
 * enables physics. Velocity and RotateSpeed start scheduler coroutines that move and spin it, and
 * each accepted hit applies the damage at the collider's closest point. Kill destroys or releases
 * it once hitLimit is reached, its travel passes moveDistanceLimit, or it stays off camera for
 * destroyOnOutCamera seconds. When the damage has multi-hit delays, a coroutine re-scans current
 * contacts and feeds them back through the sensor's hit test.
 */
using System.Collections;
using UnityEngine;

using Sirenix.OdinInspector;

using System.Collections.Generic;

namespace Evnonex
{
    public class LightHitObject : LightHitSensor, IGameObjectDestroyable, IHitObject
    {
        [BoxGroup("hit")]
        public int hitLimit = 0;

        [ReadOnly]
        [BoxGroup("hit")]
        public int hitCount = 0;

        public bool useAutoRotate = false;

        private bool isDestroyPhase;

        public IGameObjectDestroyable destroyTarget = null;

        public float destroyOnOutCamera = 5.0f;

        private Scheduler.UpdateHandle handleOutCameraDestroy;

        private Scheduler.UpdateHandle handleMultiHits;

        public bool useAutoDamage = true;

        public float moveDistanceLimit = 0;

        protected Vector2 velocity;

        [ReadOnly]
        public float moveDistance = 0;

        protected Scheduler.UpdateHandle handleMove;

        /// <summary>
        /// Physics stays off after initialization even though the base turns it on; Run enables it,
        /// so the object cannot hit anything before it is given a damage.
        /// </summary>
        public override void Init()
        {
            if (IsInitialized) return;
            base.Init();
            hitCount = 0;
            moveDistanceLimit = 0;
            cachedRBody2D.simulated = false;
        }

        /// <summary>
        /// Invalidating the handles stops the move, off-camera and multi-hit coroutines, so a
        /// reused object does not keep running them.
        /// </summary>
        public override void Clear()
        {
            hitLimit = 0;
            destroyTarget = null;

            handleMove.Invalidate();
            handleOutCameraDestroy.Invalidate();
            handleMultiHits.Invalidate();
            base.Clear();
        }

        /// <summary>
        /// isDestroyPhase blocks re-entry while ReleaseOrDestroy runs; destroyTarget, when set, is
        /// released instead of this object.
        /// </summary>
        public void Kill()
        {
            if (IsClosed == true || isDestroyPhase == true)
                return;

            cachedRBody2D.simulated = false;
            isDestroyPhase = true;

            if (destroyTarget == null)
            {
                this.ReleaseOrDestroy();
            } else if (destroyTarget != null)
            {
                destroyTarget.ReleaseOrDestroy();
            }
            isDestroyPhase = false;
        }

        #region Main

        public void OnBecameInvisible()
        {
            if (this.GetActiveSelf() == false
                || isDestroyPhase == true
                || IsClosed == true)
                return;

            // A positive delay waits that many scaled seconds and is cancelled by OnBecameVisible;
            // zero or less kills at once.
            if (destroyOnOutCamera > 0.0f)
            {
                CO_OutCameraDestroy().StartSchedulerUpdate(ref handleOutCameraDestroy);
            }
            else
            {
                Kill();
            }
        }

        public void OnBecameVisible()
        {
            handleOutCameraDestroy.Invalidate();
        }

        private IEnumerator CO_OutCameraDestroy()
        {
            yield return ScheduleExtension.WaitScaledSec(destroyOnOutCamera);
            // Checked again because the object may have been killed, closed or deactivated during
            // the wait.
            if (isDestroyPhase == true || IsClosed == true || this.GetActiveSelf() == false)
                yield break;

            Kill();
        }

        public void Run(Damage damage, BattleEntityInfo hitmask)
        {
            Init();
            cachedRBody2D.simulated = true;
            Damage = damage;
            hitMask = hitmask;

        }

        protected override void OnHitCollider2D(HpUnit target, Collider2D c)
        {
            ++hitCount;
            base.OnHitCollider2D(target, c);
            if (useAutoDamage)
            {
                Vector3 contact_pos = c.bounds.ClosestPoint(WorldPosition2D);
                // The damage is pointed along the current travel direction just before Apply, so
                // the hit fx angle follows travel.
                Damage.direction = velocity.normalized;

                Damage.Apply(target, (Vector2)contact_pos);
            }

            // The multi-hit loop is started only while no such loop is running.
            if (Damage.multiHitDelays != null && handleMultiHits.IsInvalid)
            {
                CO_MultiHits().StartSchedulerUpdate(ref handleMultiHits);
            }

            // With hitLimit 3 the first two hits return here and the third kills; with hitLimit 0
            // the first hit kills.
            if (hitLimit > 0 && hitCount < hitLimit)
                return;

            Kill();
        }

        IEnumerator CO_MultiHits()
        {
            int p = 0;
            bool is_infinite = Damage.IsInfiniteMultiHit;
            int hitlimit = Damage.multiHitCount;
            while (is_infinite || p < hitlimit)
            {
                // Delays are indexed by pass number, so pass p waits multiHitDelays[p] scaled
                // seconds, or not at all when that entry is zero or less.
                float d = Damage.multiHitDelays[p];
                if (d > 0)
                {
                    yield return ScheduleExtension.WaitScaledSec(d);
                }

                //정적 체크해서 겹친녀석은 찾으면 OnTriggerEnter2d base에 넣어줌
                //재접촉 체계 유지를 위해서
                List<Collider2D> result = CacheManager.Shared.ClaimLightPoolItem<List<Collider2D>>();
                Collider2D[] tmp_arr = CacheManager.Shared.ClaimLightPoolItem<Collider2D[]>();
                result.Clear();
                for (int i = 0; i < bodyColliders.Count; ++i)
                {
                    var num_hit = Physics2D.GetContacts(bodyColliders[i], tmp_arr);
                    result.AddSub(tmp_arr, 0, num_hit);
                }
                CacheManager.Shared.ReleaseLightPoolItem(tmp_arr);

                int result_num = result.Count;
                // Each contact goes through the full hit test; with useOverlapHit false, units
                // already in the hit list are rejected, so repeat hits land only when overlap hits
                // are allowed.
                for (int i = 0; i < result_num; ++i)
                {
                    var c = result[i];
                    //결국 OnTriggerEnter실행하는 거임
                    //ex Damage 여러번 적용
                    InternalOnTriggerEnter2D(c);
                }

                ++p;
            }
        }

        #endregion

        #region Velocity
        public Vector2 Velocity
        {
            get
            {
                return velocity;
            }
            set
            {
                velocity = value;
                UpdateRotationWithVelocity();
                // A zero velocity stops the move coroutine; any other value starts it if it is not
                // already running.
                if (velocity == Vector2.zero)
                {
                    handleMove.Invalidate();
                    return;
                }

                if (handleMove.IsInvalid)
                    CO_Move().StartSchedulerUpdate(ref handleMove);
            }
        }

        public float Accel { get; set; } = 0;

        protected virtual IEnumerator CO_Move()
        {
            moveDistance = 0;
            while (true)
            {
                if (Mathf.Approximately(Accel, 0) == false)
                {
                    // Acceleration is added along the current direction of travel, scaled by frame
                    // time.
                    velocity += velocity.normalized * UnityEngine.Time.deltaTime * Accel;

                }

                Vector2 delta = velocity * UnityEngine.Time.deltaTime;
                WorldPosition2D += delta;
                UpdateRotationWithVelocity();
                // Travel is measured only when a limit is set; for example, speed 20 at 0.1 s per
                // frame covers 2 units a frame, so a limit of 10 kills on the fifth frame.
                if (moveDistanceLimit > 0)
                {
                    moveDistance += delta.magnitude;
                    if (moveDistance >= moveDistanceLimit)
                    {
                        Kill();
                    }
                }
                yield return null;
            }
        }

        protected void UpdateRotationWithVelocity()
        {
            if (useAutoRotate == false)
                return;

            transform.SetRotationZ(velocity.normalized.ToDegree());
        }
        #endregion


        #region RotateSpeed
        private float rotateSpeed;
        public float RotateSpeed
        {
            get
            {
                return rotateSpeed;
            }
            set
            {
                rotateSpeed = value;
                if (rotateSpeed > 0)
                {
                    if (handleRotate.IsInvalid)
                    {
                        // Auto-rotation is turned off so velocity changes do not overwrite the
                        // spin.
                        useAutoRotate = false;
                        CO_Rotate().StartSchedulerUpdate(ref handleRotate);
                    }
                }
                else
                {
                    handleRotate.Invalidate();
                }
            }
        }

        private Scheduler.UpdateHandle handleRotate;

        private IEnumerator CO_Rotate()
        {
            while (true)
            {
                // Reads RotateSpeed each frame, so later changes apply without restarting.
                transform.AddRotation(0, 0, RotateSpeed * UnityEngine.Time.deltaTime);
                yield return null;
            }
        }
        #endregion
        /// <summary>
        /// Forwards to an FxObject on the same object when there is one; otherwise nothing happens.
        /// </summary>
        public void Fadeout()
        {
            var f = GetComponent<FxObject>();
            if (f != null)
                f.Fadeout();
        }

        #region IGameObjectDestroyable
        GameObject IGameObjectDestroyable.gameObject { get { return gameObject; } }
        Transform IHitObject.transform { get { return transform; } }

        #endregion IGameObjectDestroyable
    }
}
