/*
 * Launches a wave spawner once per motion execution. It builds a WaveGroupSpawner from the run
 * model's step, delay and angle arrays, the hit path and life time, and the actor's action point,
 * side and hit mask. It runs the spawner and hands it to Stage.Shared as a mortal object. After
 * that, this runner keeps no reference to it. Stop and generic events do nothing here.
 */
using Evnonex.BAction;
using Newtonsoft.Json;

namespace Evnonex.WeaponArts
{
    public class MultiSpawnerH : WeaponMotionRunner
    {
        public class RunModel : IClosable
        {
            public AssetPath hit;
            public FloatArray step;
            public FloatArray delay;
            public FloatArray angle;
            public float life;

            /// <summary>
            /// Each field is closed only if present and then nulled, so a second call finds nothing
            /// left to close.
            /// </summary>
            public void Close()
            {
                if(hit != null){
                    hit.Close();
                }
                hit = null;
                if(step != null){
                    step.Close();
                }
                step = null;
                if(delay != null){
                    delay.Close();
                }
                delay = null;
                if(angle != null){
                    angle.Close();
                }
                angle = null;
            }
        }
        RunModel runModel;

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
        
        protected override void InternalHandleHitEvent(TimingEventData.Info info, MotionVar vars)
        {
            // Hit events on any timing other than index 0 are ignored.
            if(timingIndex != 0){
                return;
            }
            
            // The damage is built with a null model argument and the action direction.
            var dmg = BuildTimingDamage(actPointInfo.direction,null);
            var spawner = new WaveGroupSpawner(){
                groupDelay = 0,
                beginPos = actPointInfo.beginPoint,
                baseDir = actPointInfo.direction,
                side = Actor.EntityInfo.side,
                hitmask = Actor.DamageableEntityMask,
                damage = dmg,
                delays = runModel.delay,
                steps =runModel.step,
                angles = runModel.angle,
                pathWaveHit = runModel.hit.Clone(),
                lifeTime = runModel.life
            };
            spawner.Run();
            Stage.Shared.AddMortalObject(spawner);
        }

        protected override void InternalHandleGenericEvent(TimingEventData.Info info, MotionVar vars)
        {
        }

        public override void Handle_MotionStateChanged(ActionMotionStates oldvalue, ActionMotionStates newvalue)
        {
        }
    }
}
