/*
 * Turns each target hit reported by the TargetHitSensor base into a Damage.Apply at the closest
 * point on the target, pointing the damage from the sensor toward that point. When
 * isOverrideFadeoutTime is set, the attached FxObject fades out only when the hit-test routine
 * finishes, and physics is switched off as soon as a fade-out begins.
 */
using UnityEngine;

namespace Evnonex
{
    [RequireComponent(typeof(FxObject))]
    public class MeleeHit : TargetHitSensor
    {
        private FxObject cachedFxObject;

        public bool isOverrideFadeoutTime = true;

        protected override void Awake()
        {
            base.Awake();
            cachedFxObject = GetComponent<FxObject>();
        }

        public override void Clear()
        {
            RotateSpeed = 0;
            base.Clear();
        }

        protected override void DoClose()
        {
            cachedFxObject = null;
            base.DoClose();
        }

        public override void Init()
        {
            base.Init();
            if (cachedFxObject != null)
            {
                // Removing before adding keeps repeated Init calls from subscribing the handler
                // twice.
                cachedFxObject.WillFadeout -= FxFadeout_WillFadeout;
                cachedFxObject.WillFadeout += FxFadeout_WillFadeout;
            }
        }

        private void FxFadeout_WillFadeout(FxObject obj)
        {
            cachedRbody2D.simulated = false;
        }

        public override void Run(Damage damage, BattleEntityInfo hitmask)
        {
            base.Run(damage, hitmask);
            if (isOverrideFadeoutTime)
            {
                cachedFxObject.useManualFadeout = true;
            }
        }

        protected override void OnTestHitRoutineFinished()
        {
            base.OnTestHitRoutineFinished();
            if (isOverrideFadeoutTime)
            {
                cachedFxObject.Fadeout();
            }
        }

        protected override void OnHit(HpUnitTargetInfo target)
        {
            base.OnHit(target);
            //타격 효과 관련된 곳에서 실행
            //삭마 체계는 Hit Resolver가 따로 놓이게 된다.
            //예약처리 체계가 따로 놓임
            //단순 예약처리
            var contact_pos = target.GetClosestPoint(WorldPosition2D);

            // For example, a sensor at (0,0) and a contact at (3,4) give the direction (0.6, 0.8).
            Damage.direction = (contact_pos - WorldPosition2D).normalized;
            Damage.Apply(target.HpUnit, contact_pos);
        }

    }

}
