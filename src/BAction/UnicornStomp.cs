/*
 * Each hit event spawns a melee stomp hit at a named actor point and runs it with the timing
 * damage. It then places runModel.num wave hits at waveDistance from the hero's last position,
 * each in a random direction. Each wave runs with a clone of damage built from the wave-damage
 * model, and a HeroTraceHit steers it toward the hero after wave-delay. When the wave prefab has
 * an FxObject, its fade-out pre-delay and life time are overridden. The wave damage template is
 * released after the loop, once every wave holds its own clone.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Evnonex.BAction
{
    [System.Serializable]
    public class UnicornStomp : AlertMotionAction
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
            // positionKey names an entry in the actor's position map, whose position is flattened
            // to 2D for the stomp origin.
            var pos = (Vector2)Actor.PositionMap[runModel.positionKey].position ;
            var dmg = BuildTimingDamage() ;
            var go = runModel.pathStompHit.NewNow(BattleStage.Shared.NodeProjectile,pos) ;
            var hit = go.GetComponent<IHitObject>() ;

            // The stomp is set up along the action point's direction and then placed exactly at
            // pos.
            BattleHelper.SetupHitObject(hit,Actor.EntityInfo.side,BattleEntityFlags.MELEE_HIT,this.actPointInfo.direction) ;
            hit.WorldPosition2D = pos ;
			hit.Run(dmg,this.Actor.DamageableEntityMask) ;

            // The template is built once from waveDamage and cloned for each wave hit below.
            var wdmg = BattleHelper.BuildDamage(runModel.waveDamage,Actor,null) ;
            var hpos = BattleStage.Shared.LastHeroPosition ;
            for(int idx = 0 ; idx < runModel.num ; idx ++)
            {
                // The random unit direction keeps every wave exactly waveDistance from the hero.
                // For example, a distance of 2 and a sample of (0.3, 0.4) place the wave at an
                // offset of (1.2, 1.6).
                var ppos = hpos + runModel.waveDistance * Random.insideUnitCircle.normalized ;
                go = runModel.pathWaveHit.NewNow(BattleStage.Shared.NodeProjectile,ppos) ;
                var hit2 = go.GetComponent<IHitObject>() ;
                BattleHelper.SetupHitObject(hit2,Actor.EntityInfo.side,BattleEntityFlags.MELEE_HIT,this.actPointInfo.direction) ;
                hit2.Run(wdmg.Clone(),this.Actor.DamageableEntityMask) ;

                var fx = go.GetComponent<FxObject>() ;
                if(fx != null)
                {
                    // Only a wave prefab that carries an FxObject gets wave-life as its fade-out
                    // pre-delay and has its lifeTime set to 0.01.
                    fx.fadeoutPreDelayTime = runModel.waveLife ;
                    fx.lifeTime = 0.01f;
                }

                // After wave-delay scaled seconds, the trace moves the wave at wave-trace-speed
                // and turns it up to wave-trace-rotation × deltaTime degrees a frame toward the
                // hero.
                var trace = new HeroTraceHit()
                {
                    hit = hit2,
                    delay = runModel.waveDelay,
                    speed = runModel.waveTraceSpeed,
                    rotaionSpeed = runModel.waveRotationSpeed,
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
        /// Fields without a JsonProperty, angle and num, are matched by their field names.
        /// </summary>
        class RunModel : IClosable
        {
            [JsonProperty("position")]
            public string positionKey ;
            [JsonProperty("stomp-hit")]
            public AssetPath pathStompHit ;
            [JsonProperty("wave-hit")]
            public AssetPath pathWaveHit ;
            public float angle ;
            public int num ;
            [JsonProperty("wave-dist")]
            public float waveDistance ;
            [JsonProperty("wave-delay")]
            public float waveDelay ;
            [JsonProperty("wave-life")]
            public float waveLife ;
            [JsonProperty("wave-damage")]
            public DamageModel waveDamage ;
            [JsonProperty("wave-trace-speed")]
            public float waveTraceSpeed ;
            [JsonProperty("wave-trace-rotation")]
            public float waveRotationSpeed ;
            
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
}
