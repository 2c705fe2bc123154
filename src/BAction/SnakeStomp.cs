/*
 * The action spawns a stomp hit at a named actor point on each hit event and runs it with the
 * timing damage. It then scatters runModel.num wave hits on a circle of radius dist around the
 * hero's last position. Each wave hit runs with a clone of damage built from the wave-damage model
 * and is handed to a HeroTraceHit. After a delay, that trace turns the hit's velocity toward the
 * hero every frame until the hit's FxObject closes. The wave damage is released only after the
 * loop, once every wave has its clone. All settings come from a JSON-mapped run model fetched once
 * from the runner.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;

namespace Evnonex.BAction
{
    [System.Serializable]
    public class SnakeStomp : AlertMotionAction
    {
        RunModel runModel ;
        protected override void DoClose()
        {
            this.runModel = null ;
            base.DoClose();
        }
        protected override void DoOnetimeInit()
        {
            runModel = Model.runner.GetSharedModel<RunModel>() ;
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
            // positionKey names an entry in the actor's position map. Its transform position is
            // flattened to 2D to give the stomp origin.
            var pos = (Vector2)Actor.PositionMap[runModel.positionKey].position ;
            var dmg = BuildTimingDamage() ;
            var go = runModel.pathStompHit.NewNow(BattleStage.Shared.NodeProjectile,pos) ;
            var hit = go.GetComponent<IHitObject>() ;

            // The stomp is set up as a melee hit along the action point's direction and placed
            // exactly at pos before it runs.
            BattleHelper.SetupHitObject(hit,Actor.EntityInfo.side,BattleEntityFlags.MELEE_HIT,this.actPointInfo.direction) ;
            hit.WorldPosition2D = pos ;
			hit.Run(dmg,this.Actor.DamageableEntityMask) ;

            // Built once and cloned for each wave so each hit runs with its own damage; this
            // template is released after the loop.
            var wdmg = BattleHelper.BuildDamage(runModel.waveDamage,Actor,null) ;
            var hpos = BattleStage.Shared.LastHeroPosition ;
            for(int idx = 0 ; idx < runModel.num ; idx ++)
            {
                // Normalizing the random in-circle point puts every wave exactly dist from the
                // hero in a random direction. For example, dist 3 and a sample of (0.3, 0.4) give
                // an offset of (1.8, 2.4).
                var ppos = hpos + runModel.dist * Random.insideUnitCircle.normalized ;
                go = runModel.pathWaveHit.NewNow(BattleStage.Shared.NodeProjectile,ppos) ;
                var hit2 = go.GetComponent<IHitObject>() ;
                BattleHelper.SetupHitObject(hit2,Actor.EntityInfo.side,BattleEntityFlags.MELEE_HIT,this.actPointInfo.direction) ;
                hit2.Run(wdmg.Clone(),this.Actor.DamageableEntityMask) ;

                // Only a wave prefab that carries an FxObject gets wave-hit-life as its fade-out
                // pre-delay.
                var fx = go.GetComponent<FxObject>() ;
                if(fx != null)
                {
                    fx.fadeoutPreDelayTime = runModel.waveHitLife ;
                }

                // The trace multiplies the rotation by Time.deltaTime, so wave-trace-rotation is a
                // per-second turn rate.
                var trace = new HeroTraceHit()
                {
                    hit = hit2,
                    delay = runModel.waveMoveDelay,
                    speed = runModel.waveSpeed,
                    rotaionSpeed = runModel.waveTraceRotation,
                } ;
                trace.Run();
                BattleStage.Shared.AddMortalObject(trace) ;
            }
            Damage.Release(ref wdmg);
        }

        protected override void OnAlertComplete()
        {

        }

        /// <summary>
        /// Fields without a JsonProperty, num and dist, are matched by their field names.
        /// </summary>
        class RunModel : IClosable
        {
            [JsonProperty("position")]
            public string positionKey ;
            [JsonProperty("stomp-hit")]
            public AssetPath pathStompHit ;
            [JsonProperty("wave-hit")]
            public AssetPath pathWaveHit ;
            public int num ;
            public float dist ;
            [JsonProperty("wave-damage")]
            public DamageModel waveDamage ;
            [JsonProperty("wave-hit-life")]
            public float waveHitLife ;
            [JsonProperty("wave-move-delay")]
            public float waveMoveDelay ;
            [JsonProperty("wave-speed")]
            public float waveSpeed ;
            [JsonProperty("wave-trace-rotation")]
            public float waveTraceRotation ;
            
            public void Close()
            {
                this.positionKey = null ;
                if(pathStompHit != null)
                    this.pathStompHit.Close() ;
                pathStompHit = null ;
                if(this.pathWaveHit != null)
                    this.pathWaveHit.Close() ;
                pathWaveHit = null ;
                if(waveDamage != null)
                    waveDamage.Close() ;
                waveDamage = null ;
            }
        }
    }

    /// <summary>
    /// A Mortal helper whose coroutine waits, then steers a hit object toward the hero's last
    /// position every frame at a fixed speed, and calls Kill when the hit's effect ends.
    /// </summary>
    public class HeroTraceHit : Mortal
    {
        public IHitObject hit ;
        public float delay ;
        public float speed ;
        public float rotaionSpeed ;
        public override void Close()
        {
            hit = null ;
            base.Close() ;
        }

        protected override IEnumerator CO_Run()
        {
            // Without an FxObject on the hit object the trace does not steer. Its closed state is
            // the only thing that ends the loop.
            var fx = hit.transform.GetComponent<FxObject>() ;

            // The wait is in scaled time, and until it ends the hit keeps whatever velocity it
            // already had.
            yield return ScheduleExtension.WaitScaledSec(delay) ;

            // If the effect closed during the wait, the trace ends at once without steering.
            if(fx == null || fx.IsClosed)
            {
                Kill() ;
                yield break;
            }

            while(! fx.IsClosed)
            {
                var hpos = BattleStage.Shared.LastHeroPosition ;
                var hdir = hpos - hit.WorldPosition2D ;
                var tdir = hdir.normalized ;
                var cdir = hit.Velocity.normalized ;
                // The turn is capped at rotaionSpeed × deltaTime degrees per frame; 180 at 60
                // frames per second allows 3 degrees a frame. Speed is reapplied every frame,
                // replacing whatever speed the hit had.
                hit.Velocity = cdir.RotateToward(tdir,(Degree)(rotaionSpeed * Time.deltaTime)) * speed ;
                yield return null ;
            }
            Kill() ;
        }
    }
}
