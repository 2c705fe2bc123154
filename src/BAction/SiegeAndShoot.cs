/*
 * Each hit event of the motion builds the timing damage, wraps it in hit info for the actor, and
 * hands it to a new SiegeShooter together with the run model's settings. The shooter is then
 * registered with the battle stage as a mortal object. The shooter's scheduler coroutine places
 * num projectiles on an arc around the hero's last position, each dist away and aimed at that
 * position, and pauses delay scaled seconds between them. Each projectile gets a DelayShoot that
 * holds it still for hold seconds, then gives it velocity and runs its hit. Both helpers set
 * IsDead and invalidate their handle when their coroutine ends.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;

namespace Evnonex.BAction
{
    [System.Serializable]
    public class SiegeAndShoot : ActorMotionActionRunner
    {
		RunModel runModel ;
		public SiegeAndShoot()
		{
		}
		protected override void DoClose()
		{
            runModel = null ;
			base.DoClose() ;
		}

		protected override void DoOnetimeInit()
        {
			// Read once per action instance. DoClose only clears this reference and never calls
			// Close on the model.
			runModel = Model.runner.GetSharedModel<RunModel>() ;
		}

		protected override void InternalOnExecute()
		{
		}
        public override void ExecutionUpdateTime(float delta)
		{
		}
        public override void Handle_MotionStateChanged(ActionMotionStates oldvalue,ActionMotionStates newvalue)
		{
		}
		protected override void InternalStopExecution(bool motion_finished)
		{
		}
        protected override void InternalHandle_HitEvent(TimingEventData.Info info, MotionVar vars)
         {
            // The timing damage goes only into the hit info; the shooter and its DelayShoots read
            // damage from there.
            var dmg = BuildTimingDamage() ;
            var hinfo = BattleHelper.CreateHitInfo(this.Actor,dmg) ;
            // The shooter closes its own prj in Close, so it gets a clone rather than the run
            // model's AssetPath.
            SiegeShooter shoot = new SiegeShooter() {
                hInfo = hinfo,
                dist = runModel.dist,
                angle = runModel.angle,
                delay = runModel.delay,
                num = runModel.num,
                hold = runModel.hold,
                speed = runModel.speed,
                prj = runModel.prj.Clone(),
            } ;
            shoot.Run();
            BattleStage.Shared.AddMortalObject(shoot) ;
        }       

        public class RunModel : IClosable
        {
            public float dist ;
			public float angle ;
			public float delay ;
            public int num ;
            public float hold ;
            public float speed ;
            public AssetPath prj ;

            public void Close()
            {
                if(prj != null)
                    prj.Close() ;
                prj = null ;
            }
        }
        
    }

    /// <summary>
    /// The creating action fills every field before Run. Close invalidates the scheduler handle and
    /// closes the hit info and projectile path held here.
    /// </summary>
    public class SiegeShooter : IMortal,IClosable,IUpdateTime
    {
        public HitDelegateInfo hInfo ;
        public float dist ;
        public float angle ;
        public float delay ;
        public int num ;
        public float hold ;
        public float speed ;
        public AssetPath prj ;

        Scheduler.UpdateHandle handleRun ;
        public void Close()
        {
            handleRun.Invalidate() ;
            if(hInfo != null)
                hInfo.Close() ;
            hInfo = null ;
            if(prj != null)
                prj.Close() ;
            prj = null ;
        }

        public void UpdateTime(float delta)
        {

        }

        public bool IsDead { get ; protected set ; }
        public void Run()
        {
            ScheduleExtension.StartSchedulerUpdate(CO_Run(),ref handleRun) ;
        }
        private IEnumerator CO_Run()
        {
            // The hero position is read once, so every projectile of the volley rings the spot
            // where the hero stood when the volley began.
            var hpos = BattleStage.Shared.LastHeroPosition ;
            // The arc runs from -angle/2 to +angle/2 in num-1 equal steps. For example, angle 90
            // and num 4 give a step of 30, so the angles are -45, -15, 15 and 45 degrees relative
            // to Vector2.up.
            var degree = - angle / 2 ;
            var degree_step = angle / (num - 1) ;
            for(int idx = 0 ; idx < num;idx ++)
            {
                var pos = hpos + (Vector2)(degree.ToDegreeVector(Vector2.up) * dist) ;
                // The direction points from the spawn point back to the hero position, so all
                // projectiles of the arc converge on one centre.
                var hdir = hpos - pos ;
                var dir = hdir.normalized ;
                var go = prj.NewNow(BattleStage.Shared.NodeProjectile,pos) ;
                var hit = go.GetComponent<IHitObject>() ;
                BattleHelper.SetupHitObject(hit,hInfo.side,BattleEntityFlags.RANGE_HIT,dir) ;
                hit.WorldPosition2D = pos ;
                var dshoot = new DelayShoot()
                {
                    hInfo = (HitDelegateInfo)hInfo.Clone(),
                    hold = hold,
                    hit = hit,
                    velocity = dir * speed,
                } ;
                dshoot.Run();
                BattleStage.Shared.AddMortalObject(dshoot) ;

                // With delay zero or less the whole arc is spawned in one frame without yielding.
                if(delay > 0)
                {
                    yield return ScheduleExtension.WaitScaledSec(delay) ;
                }

                degree += degree_step ;
            }
            // Dead as soon as the last projectile is placed. The shooter does not wait for its
            // DelayShoot objects to launch.
            IsDead = true ;
            handleRun.Invalidate() ;
        }
    }

    /// <summary>
    /// Keeps a spawned hit object motionless for hold scaled seconds, then launches it with the
    /// stored velocity and the damage and mask from its own hit info.
    /// </summary>
    public class DelayShoot : IMortal,IClosable,IUpdateTime
    {
        public HitDelegateInfo hInfo ;
        public float hold ;
        public IHitObject hit ;
        public Vector2 velocity ;
        Scheduler.UpdateHandle handleRun ;
        public void Close()
        {
            handleRun.Invalidate() ;
            if(hInfo != null)
                hInfo.Close() ;
            hInfo = null ;
            hit = null ;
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
            yield return ScheduleExtension.WaitScaledSec(hold) ;
            hit.Velocity = this.velocity ;
            hit.Run(hInfo.Damage,hInfo.hitmask) ;
            IsDead = true ;
            handleRun.Invalidate() ;
        }
    }

}
