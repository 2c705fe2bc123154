/*
 * Spawns spinning melee hit objects centred on the actor and removes them again. A HIT_TOGGLE
 * timing event with the ON flag creates a new whirl hit, and the OFF flag fades out every live
 * hit. Each new hit takes its spin speed from whirlRotateSpeed at the current whirlCount, so
 * successive ON toggles step through that array. Stopping execution or closing destroys the hits
 * at once, and clearing always resets whirlCount to 0. Ordinary hit events skip the whirl and go
 * through MeleeDefault's default dispatch.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Evnonex.WeaponArts
{
    public class MeleeWhirl : WeaponMotionRunner
    {
        public class RunModel : ChargeableMotionRunModel
        {
            [JsonProperty("whirlSpeed")]
            public FloatArray whirlRotateSpeed;

            /// <summary>
            /// Closes the speed array only when it is present, then nulls it before closing the
            /// base model.
            /// </summary>
            public override void Close()
            {
                if(whirlRotateSpeed != null){
                    whirlRotateSpeed.Close();
                }
                whirlRotateSpeed = null;
                base.Close();
            }
        }

        RunModel runModel = null;
        List<IHitObject> liveHits = new List<IHitObject>();
        int whirlCount = 0;

        protected override void DoClose()
        {
            // Hits are destroyed before liveHits is nulled, because DestroyLiveWhirlHits iterates
            // that list and would throw on a null one.
            DestroyLiveWhirlHits();
            base.DoClose();
            runModel = null;
            liveHits = null;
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
            DestroyLiveWhirlHits();
        }
        protected override void InternalHandleHitEvent(TimingEventData.Info info, MotionVar vars)
        {
            MeleeDefault.DefaultHitEventDispatch(this,runModel,ref actPointInfo);
        }
        public override void Handle_MotionStateChanged(ActionMotionStates oldvalue, ActionMotionStates newvalue)
        {
        }
        protected override void InternalHandleGenericEvent(TimingEventData.Info info, MotionVar vars)
        {
            var type = info.type;
            if(type != TimingTypes.HIT_TOGGLE ){
                return;
            }
            DoToggle(info,vars);
        }

        void DoToggle(TimingEventData.Info info,MotionVar vars){
            var toggle = info.HitToggleFlag;
            // ON is checked before OFF, so an event carrying both flags creates a hit and fades it
            // out within the same call.
            if(toggle.HasFlag(HitToggleTimingFlags.ON)){
                KyExtension.DLog("[Toggle.ON] whrirl");  
                GetActionDirectionAndPoint(info,vars,ref actPointInfo);
                RunWhirlHitOn();
            }
            if(toggle.HasFlag(HitToggleTimingFlags.OFF)){
                KyExtension.DLog("[Toggle.OFF] whrirl");  
                DestroyLiveWhirlHits(true);
            }
        }

        void RunWhirlHitOn(){
            // 무한타격 적용.
            var damage = BuildTimingDamage(actPointInfo.direction,null);
            damage.multiHitCount = 0;
            // 블레이드를 나선형으로 증가 시키는 기법.
            var timing = CurrentTiming;
            var path = GetHitPath(Actor.WeaponLiveModel,runModel,timing);
            var hit = Actor.NewWeaponHit<IHitObject>(path,Actor.BodyCenterPosition,actPointInfo.direction,true,BattleEntityFlags.MELEE_HIT);
            hit.WorldPosition2D = Actor.BodyCenterPosition;
            // The sign follows facing: with speeds [90, 180], the second ON while facing left gets
            // 180 * -1 = -180.
            hit.RotateSpeed = runModel.whirlRotateSpeed[whirlCount] * (Actor.View.FaceDirection == FaceDirection.FACING_RIGHT?1f:-1f);
            hit.Run(damage,Actor.DamageableEntityMask);
            Actor.OnMeleeHitDispatched(hit);
            liveHits.Add(hit);
            ++whirlCount;
        }

        /// <summary>
        /// With fadeout the hit objects are left to Fadeout; otherwise their GameObjects are
        /// destroyed now. Either way the next ON starts again at speed index 0.
        /// </summary>
        void DestroyLiveWhirlHits(bool fadeout=false){
            foreach(var hit in liveHits){
                if(fadeout){
                    hit.Fadeout();
                    continue;
                }
                Object.Destroy(hit.transform.gameObject);
            }
            liveHits.Clear();
            whirlCount = 0;
        }
    }
}
