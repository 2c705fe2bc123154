/*
 * A two-hit combo chosen by hitIndex: hit 0 launches sword projectiles from two named points, and
 * hit 1 fires a kick projectile. Other hit indices do nothing. For the swords, one
 * DelayShootToHero worker per point gets hit info built from the timing damage, its own sword path
 * clone, its own delay and the shared speed; each worker is run and registered with the stage. The
 * kick spawns the current timing's hit asset at kickPosition and sends it along the actor's look
 * direction at kickSpeed with the timing damage.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Evnonex.BAction
{
    [System.Serializable]
    public class WingKickCombo : AlertMotionAction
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
            switch(this.hitIndex)
            {
                case 0:
                    SwordShoot() ;
                    break;
                case 1:
                    Kick() ;
                    break;
            }
        }

        private void Kick()
        {
            var dmg = BuildTimingDamage() ;
            var dir = this.Actor.LookDirection ;
            var pos = (Vector2)this.Actor.PositionMap[runModel.kickPosition].position ;
            var go = CurrentTiming.damage.pathHit.NewNow(BattleStage.Shared.NodeProjectile,pos) ;
            var hit = go.GetComponent<IHitObject>() ;
            BattleHelper.SetupHitObject(hit,Actor.EntityInfo.side,BattleEntityFlags.RANGE_HIT,dir) ;
            // The velocity is kickSpeed along the look direction; kickSpeed 8 while facing (1, 0)
            // gives (8, 0).
            hit.Velocity = runModel.kickSpeed * dir ;
            // The damage goes straight to this single hit, and no Release follows as it does in
            // SwordShoot.
            hit.Run(dmg,this.Actor.DamageableEntityMask) ;
        }
        private void SwordShoot()
        {
            var dmg = BuildTimingDamage() ;
            // Sword points are read once at the hit event. Index 0 pairs sword1Pos with
            // swordDelays[0], and index 1 pairs sword2Pos with swordDelays[1], so swordDelay needs
            // at least two entries.
            var poss = new Vector2[]
            {
                (Vector2)Actor.PositionMap[runModel.sword1Pos].position,
                (Vector2)Actor.PositionMap[runModel.sword2Pos].position,
            } ;

            for(int idx = 0 ;idx < poss.Length;idx ++)
            {
                var pos = poss[idx];
                var worker = new DelayShootToHero()
                {
                    dInfo = BattleHelper.CreateHitInfo(this.Actor,dmg),
                    pathPrj = runModel.pathSwordPrjeile.Clone(),
                    delay = runModel.swordDelays[idx],
                    pos = pos,
                    speed = runModel.swordSpeed,
                } ;
                worker.Run();

                Stage.Shared.AddMortalObject(worker) ;
            }

            Damage.Release(ref dmg);
        }
        protected override void OnAlertComplete()
        {
        }

        public class RunModel : IClosable
        {
            [JsonProperty("prjSword")]
            public AssetPath pathSwordPrjeile ;
            [JsonProperty("sword1Pos")]
            public string sword1Pos ;
            [JsonProperty("sword2Pos")]
            public string sword2Pos ;
            [JsonProperty("swordDelay")]
            public FloatArray swordDelays ;
            [JsonProperty("swordSpeed")]
            public float swordSpeed ;

            [JsonProperty("kickPosition")]
            public string kickPosition ;
            [JsonProperty("kickSpeed")]
            public float kickSpeed ;
            /// <summary>
            /// Closes the path and delay array it holds and clears the point names; the float
            /// fields need no cleanup.
            /// </summary>
            public void Close()
            {
                if(pathSwordPrjeile != null)
                    pathSwordPrjeile.Close() ;
                pathSwordPrjeile = null ;
                sword1Pos = sword2Pos = null ;
                if(swordDelays != null)
                    swordDelays.Close() ;
                swordDelays = null ;
                kickPosition = null ;
            }
        }
    }
}
