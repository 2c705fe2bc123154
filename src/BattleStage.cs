/*
 * Runs the battle scene on top of Stage. Init waits for stage input, then builds the damage
 * resolver, world graph, touch manager and camera, and DoRun starts them. The stage spawns or
 * replaces the hero and servants, passes monster damage and death on to event subscribers, and
 * drops reward chests near the hero's last known position. The static instance is set in Awake and
 * cleared in DoClose. While running, LateUpdate records the hero position, updates the world and
 * then resolves damage, once per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Chronos;
using Cinemachine;
using UnityAsync;
using UnityEngine;
using UnityEngine.UI;
using Evnonex.AiHero;

namespace Evnonex
{
    public class BattleStage : Stage
    {
        /// <summary>
        /// Static instance, filled in Awake from the base singleton. It is cleared in DoClose, so
        /// Shared is null before Awake and after close.
        /// </summary>
        private static BattleStage shared;

        public BattleStage() : base()
        {

        }
        public static BattleStage Shared
        {
            get
            {
                return shared;
            }
        }
        /// <summary>
        /// True only when the instance exists, has finished initializing and Boot reports ready.
        /// Check it before reaching into Shared's members.
        /// </summary>
        public static bool IsReady { get { return shared != null && shared.IsInitialized && Boot.IsReady; } }

        public GlobalClock WorldExcludeHeroClock { get; protected set; }
        public GlobalClock HeroClock { get; protected set; }

        public ActionTouchManager TouchManager { get; protected set; }
        public GraphWorld World { get; protected set; }
        public BattleCamera BattleCamera { get; protected set; }
        public WeaponActor Hero { get; protected set; }
        /// <summary>
        /// Survives the hero's destruction, so chests can still spawn where the hero last stood. It
        /// is written in SpawnHero and in every running LateUpdate.
        /// </summary>
        public Vector2 LastHeroPosition { get; protected set; }

        protected override void Awake()
        {
            base.Awake();

            // The cast uses `as`, so it yields null when the stage singleton is not a BattleStage.
            shared = Stage.Shared as BattleStage;
        }

        protected override void DoClose()
        {
            // Drops subscriber lists before teardown, so no handlers stay reachable through this
            // stage.
            this._evtDidHeroKillMonster = null;
            this._evtDidMonsterDie = null;

            // The null checks let a stage close even when init never got far enough to create the
            // camera or the touch manager.
            if (BattleCamera != null) BattleCamera.Close();
            this.BattleCamera = null;

            if (TouchManager != null) TouchManager.Close();
            this.TouchManager = null;

            this.WorldExcludeHeroClock = null;
            this.HeroClock = null;

            // Cleared before base.DoClose runs, so IsReady already reads false during the base
            // teardown.
            shared = null;

            base.DoClose();
        }

        protected override async Task WorksBeforeInit()
        {
            // The clocks are looked up by key on the Chronos Timekeeper singleton. The keys
            // "World" and "Hero" must match clocks set up on the Timekeeper.
            this.WorldExcludeHeroClock = Chronos.Singleton<Timekeeper>.instance.Clock("World");
            this.HeroClock = Chronos.Singleton<Timekeeper>.instance.Clock("Hero");
        }

        protected override async Task DoInit()
        {
            await base.DoInit();

            KyExtension.DLog("Stage.DoInit complete");
            KyExtension.DLog("await StageInput");

            //await StageInput is ready
            await Await.Until(delegate () {
                return StageInput.Shared != null && StageInput.Shared.BgTouch != null;
            });

            // Creates the shared resolver that LateUpdate calls Resolve on every running frame.
            DamageResolver.CreateShared();

            this.World = new GraphWorld();

            this.TouchManager = new ActionTouchManager();
            TouchManager.Init();
            // The camera starts with no target. SpawnHero assigns one later.
            this.BattleCamera = new BattleCamera( null );
        }

        protected override async Task DoRun()
        {
            // Activates the graph under the stage's NodeObject, then turns on input, then starts
            // the camera.
            World.ActiveGraph( NodeObject );
            TouchManager.ListenInput( true );
            BattleCamera.Run();
        }

        /// <summary>
        /// Copies the hero's stats into BattleHeroContext, when one exists, before the hero goes
        /// away.
        /// </summary>
        public void SnapshotHeroAndDestroy()
        {
            if ( BattleHeroContext.Shared != null )
            {
                BattleHeroContext.Shared.GrabHeroStat();
            }
            DestroyHero();
        }

        /// <summary>
        /// Takes the hero out of the world before destroying its GameObject. Does nothing when
        /// there is no hero.
        /// </summary>
        public void DestroyHero()
        {
            if ( this.Hero != null )
            {
                World.Exit( Hero );
                Destroy( this.Hero.gameObject );
                this.Hero = null;
            }
        }

        /// <summary>
        /// Coroutine. Hero is null from the first step until the last line, so code running during
        /// the waits sees no hero. The new hero enters the world and becomes the camera target only
        /// after its AI has started.
        /// </summary>
        public IEnumerator SpawnHero( Vector2 pos, string instance_key )
        {

            // Captured before DestroyHero nulls Hero.
            bool is_destroy = (Hero != null);
            this.DestroyHero();

            KyExtension.DWarning( "[Hero DESTORY WAIT Cleanup...]" );

            //phase1. first delay for clear old GO
            if ( PlayerHeroAi.Shared != null )
            {
                // Waits only while an old AI instance still exists, and resumes once
                // PlayerHeroAi.Shared becomes null.
                yield return this.WaitUntil( delegate () {
                    return PlayerHeroAi.Shared == null;
                } );
            }
            KyExtension.DWarning( "[Hero DESTORY COMPLETE]" );

            if (is_destroy)
            {
                // Unity defers Destroy to the end of the frame, so one extra frame passes before
                // the replacement is created.
                yield return null;
            }

            //phase2. create hero
            var unit = CacheManagerExtension.LoadResourceAsset<GameObject>( "Unit/HERO" );
            WeaponActor h = unit.NewAndGetOrAdd<WeaponActor>( Stage.Shared.NodeObject, pos );

            //create model and init
            HeroLiveModel live_model = new HeroLiveModel();
            // The live model must be loaded from instance_key before Init receives it.
            live_model.Load( instance_key );
            KyExtension.DWarning( $"[HERO CREATE] {live_model.baseModel.GetDbKey()}" );
            h.Init( live_model );
            h.Run();

            yield return null;
            // The AI starts one frame after Run, and the hero enters the world after that.
            h.StartAi<PlayerHeroAi>();
            World.Enter( h );

            BattleCamera.Target = h;
            LastHeroPosition = pos;
            this.Hero = h;
        }

        /// <summary>
        /// The servant is attached to the hero's AI only when a hero exists. Otherwise it is
        /// returned unattached.
        /// </summary>
        public ServantUnit SpawnServant( Vector2 pos, ServantInstanceModel imodel )
        {
            ServantUnit serv = ServantUnit.Create( imodel );
            serv.transform.position = pos;
            if ( Hero != null )
            {
                this.Hero.HeroAi.AddServant(serv);
            }
            return serv;
        }

        protected override void UpdateRunningTime( float delta )
        {
            // Only the camera is advanced by the stage's running time here.
            BattleCamera.UpdateTime( delta );
        }

        /// <summary>
        /// Skipped until the stage is running. The order is: record the hero position, update the
        /// world, then resolve damage.
        /// </summary>
        private void LateUpdate()
        {
            if (!IsRunning)
                return;

            if (this.Hero != null)
                this.LastHeroPosition = this.Hero.WorldPosition2D;

            this.World.LateUpdate();
            DamageResolver.Shared.Resolve();
        }

        public override void HandleStageBackgroundTap( TouchFinger f )
        {
        }

        public override void HandleStageBackgroundTouchBegan( TouchFinger f )
        {

        }

        public override void HandleStageBackgroundTouchMoved( TouchFinger f )
        {

        }

        public override void HandleStageBackgroundTouchEnded( TouchFinger f )
        {

        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Action<MonsterUnit> _evtDidHeroKillMonster;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Action<MonsterUnit> _evtDidMonsterDie;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Action<MonsterUnit, HitContext> _evtDidMonsterDamage;
        public event Action<MonsterUnit> DidHeroKillMonster
        {
            add { this._evtDidHeroKillMonster += value; }
            remove { this._evtDidHeroKillMonster -= value; }
        }
        public event Action<MonsterUnit> DidMonsterDie
        {
            add { this._evtDidMonsterDie += value; }
            remove { this._evtDidMonsterDie -= value; }
        }
        public event Action<MonsterUnit, HitContext> DidMonsterDamage
        {
            add { this._evtDidMonsterDamage += value; }
            remove { this._evtDidMonsterDamage -= value; }
        }

        public void HandleMonsterDamaged( MonsterUnit mon, HitContext hit )
        {
            if (_evtDidMonsterDamage != null)
                this._evtDidMonsterDamage.Invoke(mon, hit);
        }

        /// <summary>
        /// DidMonsterDie always fires. DidHeroKillMonster also fires when the killer reference
        /// equals the current Hero, and that includes a null killer while no hero exists.
        /// </summary>
        public void HandleMonsterDead( MonsterUnit mon )
        {
            if (_evtDidMonsterDie != null)
                this._evtDidMonsterDie.Invoke( mon );

            if (mon.Hp.killer == this.Hero)
            {
                if (_evtDidHeroKillMonster != null)
                    this._evtDidHeroKillMonster.Invoke( mon );
            }
        }

        /// <summary>
        /// The int Random.Range excludes its maximum, so souls are 10 to 24. The chest lands inside
        /// a circle of radius 0.64 around LastHeroPosition.
        /// </summary>
        public void SpawnNormalRoomRewardChest()
        {
            var ch = CacheManagerExtension.NewResourceGameObjectAsset<RewardChest>( "Unit/reward-chest", NodeObject );
            ch.SoulDropAmount = UnityEngine.Random.Range( 10, 25);
            var pos = this.LastHeroPosition + 0.64f * UnityEngine.Random.insideUnitCircle;
            ch.DropAndOpen( pos, 3 );

            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget( "Reward" );
        }

        public void SpawnBossRoomRewardChest()
        {
            var ch = CacheManagerExtension.NewResourceGameObjectAsset<RewardChest>( "Unit/reward-chest", NodeObject );
            // Boss chests hold 35 to 44 souls, since the maximum is exclusive, plus one potion.
            ch.SoulDropAmount = UnityEngine.Random.Range(35, 45);
            ch.PotionDropAmount = 1;
            var pos = this.LastHeroPosition + 0.64f * UnityEngine.Random.insideUnitCircle;
            ch.DropAndOpen( pos, 3 );

            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget( "Reward" );
        }

        /// <summary>
        /// This scale and AttackScale both come from the raid context's SoulScale, and both fall
        /// back to 1 when there is no raid.
        /// </summary>
        public float HpScale
        {
            get
            {
                if (RaidRunContext.Shared != null)
                {
                    return RaidRunContext.Shared.SoulScale;
                }
                return 1;
            }
        }

        public float AttackScale
        {
            get
            {
                if (RaidRunContext.Shared != null)
                {
                    return RaidRunContext.Shared.SoulScale;
                }
                return 1;
            }
        }

        /// <summary>
        /// Notifies every IRoomCleanup under NodeObject. GetComponentsInChildren with no argument
        /// skips inactive objects.
        /// </summary>
        public void RoomCleanup()
        {
            var cleanups = this.NodeObject.GetComponentsInChildren<IRoomCleanup>();
            foreach ( var clean in cleanups )
            {
                clean.OnStageRoomCleanup();
            }

        }

        /// <summary>
        /// Resets for a new room. The camera re-reads its vars, input is relinked, the old touch
        /// manager is closed and replaced with a fresh one that listens for input, and the graph is
        /// rescanned.
        /// </summary>
        public void OnRoomReset()
        {
            this.BattleCamera.GrabVars();

            StageInput.Shared.Relink();

            this.TouchManager.Close();
            this.TouchManager = new ActionTouchManager();
            TouchManager.Init();
            TouchManager.ListenInput( true );

            this.World.ScanGraph();
        }
    };

};
