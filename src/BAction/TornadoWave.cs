/*
 * Each hit event packs the timing damage, the actor's hit info, a fire point and clones of the run
 * model's path and arrays into a TornadoWaveShooter, which is then run and registered with the
 * stage. The shooter's coroutine walks the waves array in order. For wave i it waits delays[i]
 * scaled seconds, then fires waves[i] projectiles spread over angles[i] degrees around the hit
 * info's direction, each at speeds[i] and scaled by scale. It invalidates its handle and marks
 * itself dead after the last wave.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;

namespace Evnonex.BAction
{
    [System.Serializable]
    public class TornadoWave : AlertMotionAction
    {
		public TornadoWave()
		{
		}
        RunModel runModel;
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

            // The fire point is read once here, so every wave leaves from where that point was at
            // the hit event, even if the actor moves later.
            var worker = new TornadoWaveShooter
            {
                dInfo = BattleHelper.CreateHitInfo(this.Actor,dmg),
                firePos = (Vector2)Actor.PositionMap[runModel.positionKey].position,
                pathPrj = runModel.pathProjectile.Clone(),
                angles = runModel.angles.Clone(),
                waves = runModel.waves.Clone(),
                speeds = runModel.speeds.Clone(),
                delays = runModel.delays.Clone(),
                scale = runModel.scale,
            };
            worker.Run();

            Stage.Shared.AddMortalObject(worker) ;

            // The shooter draws damage from dInfo.Damage, not from this local dmg.
            Damage.Release(ref dmg);
        }

        protected override void OnAlertComplete()
        {
        }

        public class RunModel : IClosable
        {
            [JsonProperty("position")]
            public string positionKey ;
            [JsonProperty("prj")]
            public AssetPath pathProjectile ;
            [JsonProperty("angles")]
            public FloatArray angles ;
            [JsonProperty("waves")]
            public FloatArray waves ;
            [JsonProperty("speeds")]
            public FloatArray speeds ;
            [JsonProperty("delays")]
            public FloatArray delays ;
            [JsonProperty("scale")]
            public float scale = 1;

            public void Close()
            {
                this.positionKey = null;
                if(pathProjectile != null)
                    this.pathProjectile.Close() ;
                pathProjectile = null;
                if(angles != null)
                    this.angles.Close() ;
                angles = null;

                if(waves != null)
                    this.waves.Close();
                waves = null;

                if(speeds != null)
                    this.speeds.Close();
                speeds = null;

                if(delays != null)
                    this.delays.Close();
                delays = null;
            }
        }

    }

    /// <summary>
    /// Every field is set by TornadoWave before Run. Close invalidates the scheduler handle and
    /// closes the hit info, the projectile path and all four arrays.
    /// </summary>
    public class TornadoWaveShooter : IMortal,IClosable,IUpdateTime
    {
        public HitDelegateInfo dInfo ;
        public Vector2 firePos ;
        public AssetPath pathPrj ;
        public FloatArray angles ;
        public FloatArray waves ;
        public FloatArray speeds ;
        public FloatArray delays ;
        public float scale;
        Scheduler.UpdateHandle handleRun ;
        public void Close()
        {
            handleRun.Invalidate() ;
            if(dInfo != null)
                dInfo.Close() ;
            dInfo = null ;
            if(pathPrj != null)
                pathPrj.Close() ;
            pathPrj = null ;
            if(angles != null)
                angles.Close() ;
            angles = null;
            if(this.waves != null)
                this.waves.Close();
            waves = null;

            if(this.speeds != null)
                this.speeds.Close();
            speeds = null;

            if(this.delays != null)
                this.delays.Close();
            delays = null;
        }

        public void UpdateTime(float delta)
        {

        }

        public bool IsDead { get ; protected set ; }
        public void Run()
        {
            IsDead = false ;
            ScheduleExtension.StartSchedulerUpdate(CO_Run(),ref handleRun) ;
        }

        private IEnumerator CO_Run()
        {
            // The waves array sets the wave count. delays, speeds and angles are read at the same
            // index, so each needs at least as many entries as waves.
            var num = waves.Count ;
            for(int idx = 0 ; idx < num ; idx ++)
            {
                var d = delays[idx] ;
                // A delay of zero or less fires that wave in the same frame as the one before it.
                if(d > 0)
                {
                    yield return ScheduleExtension.WaitScaledSec(d) ;
                }

                var speed = speeds[idx] ;
                var tornado_num = waves[idx] ;
                float angle_step = 0;
                float angle_begin = 0;
                // The same centred spread as a fan: angles 90 with 4 projectiles gives a step of
                // 30 and a start of -45, so the projectiles fly at -45, -15, 15 and 45 around
                // dInfo.direction. A single projectile flies straight along it.
                if(tornado_num > 1)
                {
                    angle_step = angles[idx] / (tornado_num - 1) ;
                    angle_begin = - angle_step * (tornado_num - 1) / 2 ;
                }
                var angle = angle_begin ;
                for(int a = 0 ; a < tornado_num;a ++)
                {
                    var go = pathPrj.NewNow(BattleStage.Shared.NodeProjectile,this.firePos) ;
                    var hit = go.GetComponent<IHitObject>() ;
                    var dir = this.dInfo.direction.Rotate(angle) ;
                    BattleHelper.SetupHitObject(hit,this.dInfo.side,BattleEntityFlags.RANGE_HIT,dir) ;
                    hit.Velocity = dir * speed ;
                    hit.transform.SetScale2D(scale);
                    // Each projectile runs with its own damage clone, while dInfo keeps the
                    // original until Close.
                    hit.Run(this.dInfo.Damage.Clone(),this.dInfo.hitmask) ;
                    angle += angle_step ;
                }
            }
            this.handleRun.Invalidate() ;
            IsDead = true ;
        }
    }
}
