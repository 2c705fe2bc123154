/*
 * Runs the snake witch boss encounter as one coroutine. A dummy NPC waits until the hero has
 * entered the room and damaged it; then a morph animation plays, the big boss fights, a second
 * morph plays, and the small boss fights. When a composer exists, its isBossDead flag is set at
 * the end. The shared RunModel supplies the asset paths and must be loaded before Init, which
 * reads the big boss bundle name from it. One boss HP bar is created in the big stage and reused
 * for the small one, whose SnakeSmallBossAI is given the room setting and this runner.
 */
using UnityEngine;
using System.Collections;
using Cinemachine;
using Newtonsoft.Json;

namespace Evnonex.Boss
{
	
	public class SnakeWitchBattle : BossBattleRunner 
	{
		RunModel runModel;
		NpcActor npc;

		protected override void DoClose () 
		{
			this.runModel = null;
			base.DoClose (); 
		}

		protected override IEnumerator InternalRun () 
		{ 
			this.runModel = this.Model.runner.GetSharedModel<RunModel>();

			this.Init();
			yield return this.CO_AppearBig();
			yield return this.CO_BigBoss();
			yield return this.CO_ApearSmall();
			yield return this.CO_SmallBoss();

			if ( BattleRunComposer.Shared != null ) { BattleRunComposer.Shared.isBossDead = true; }
		}

		protected override void Init() 
		{
			base.Init();
			this.bundleName = this.runModel.pathBigBoss.BundleName;
		}

		IEnumerator CO_AppearBig()
		{
			this.npc = this.runModel.pathReadyNpc.NewNow<NpcActor>( BattleStage.Shared.NodeObject, bossInitialPos );
			this.npc.Init( DummyActorLiveModel.Create() );
			this.npc.Look( Vector2.left, isResetIdleState: true );
			
			// Both conditions are needed, so damage dealt before the room trigger has fired does
			// not start the fight.
			yield return this.WaitUntil( ()=> isRoomTriggered && this.npc.TotalDamaged > 0f );

			UnityEngine.Object.Destroy( this.npc.gameObject );
			this.npc = null;
			
			var morph_path = runModel.pathBigBoss.MakeSameBundlePath( kMORPH_TO_BIG );
			var morph = morph_path.NewNow( BattleStage.Shared.NodeObject, bossInitialPos );
			morph.transform.SetScaleX( 1f );

			var morphani = morph.GetComponentInChildren<AnimatorHelper>();
			// The morph takes camera slot 1 while the ortho size eases toward the big-boss size.
			this.SetCameraTargetGroup( 1, morph.transform, 4f );
			this.bcam.Target = hero;
			this.RunCamOrthoSizeSmooth( roomSetting.bigCamSize, 3f );

			yield return this.WaitUntil( ()=> morphani.IsFinished );

			UnityEngine.Object.Destroy( morph.gameObject );
			morph = null;
			this.vcam.Follow = this.bcam.cameraTarget;
		}

		/// <summary>
		/// Builds a two-slot camera group with the bcam target in slot 0 and the waiting NPC in
		/// slot 1, or null there when no NPC exists, then closes the doors.
		/// </summary>
		protected override void RoomtriggerOnDidEnterHero() 
		{  
			base.RoomtriggerOnDidEnterHero (); 

			this.PrepareCameraTargetGroup( 2 );
			this.SetCameraTargetGroup( 0, this.bcam.cameraTarget, 2f );
			this.SetCameraTargetGroup( 1, this.npc != null ? this.npc.transform : null, 2f );
			this.vcam.MoveToTopOfPrioritySubqueue();

			this.roomSetting.DoorOn();
		}

		IEnumerator CO_BigBoss()
		{
			var path = runModel.pathBigBoss;
			var boss = path.NewNow<MonsterUnit>( BattleStage.Shared.NodeObject, bossInitialPos  );
			boss.Actor.Look( Vector2.left, true );
			boss.Actor.View.LookLock();

			yield return this.WaitUntil( ()=> boss.Actor.IsInitialized );

			var ui = BossHpUI.DestroyAndCreate();

			var modelkey = this.Model.bigBossKey;
			// Max HP = table hp × stage HpScale + StageHpAdd; for example, hp 1000, scale 1.5 and
			// add 200 give 1700. The UI is initialized with both the big and the small maxima.
			var big_hpmax = (VkDB.monsterTable[ modelkey ].hp * BattleStage.Shared.HpScale) + this.StageHpAdd;
			var small_hpmax = (VkDB.monsterTable[ this.Model.smallBossKey ].hp * BattleStage.Shared.HpScale) + this.StageHpAdd;
			ui.Init( big_hpmax, small_hpmax );
			boss.Hp.Init( big_hpmax );

			// Time stays paused through the HP charge display and resumes only after the bar is
			// linked to the boss.
			yield return this.PauseTimeAndShowBossHpCharge( ui, 2f );

			ui.Link( boss );
			this.SetCameraTargetGroup( 1, boss.transform, 4f );
			this.ResumeTime();
			this.OnBattleBegan();
			yield return this.WaitUntil( ()=> boss.Actor.IsDead );
			ui.Unlink( boss );
			this.vcam.Follow = this.bcam.cameraTarget;
			this.OnBigBossClear();

			// Two frames pass after the big boss clears before the world graph is rescanned.
			yield return null;
			yield return null;

			BattleStage.Shared.World.ScanGraph();
		}

		IEnumerator CO_ApearSmall()
		{ 
			var morph_path = runModel.pathBigBoss.MakeSameBundlePath( kMORPH_TO_SMALL );
			var morph = morph_path.NewNow( BattleStage.Shared.NodeObject, bossInitialPos ).GetComponentInChildren<AnimatorHelper>();

			this.RunCamOrthoSizeSmooth( roomSetting.smallCamSize, 3f );
			this.SetCameraTargetGroup( 1, morph.transform, 2f );
			yield return this.WaitUntil( ()=> morph.IsFinished );
			UnityEngine.Object.Destroy( morph.gameObject );
			morph = null;

			// Runs the room's TerrainDestroyer when it has one; rooms without one skip this step.
			var td = this.roomSetting.GetComponentInChildren<TerrainDestroyer>();
			if ( td != null )
			{
				td.Run();
			}

			this.vcam.Follow = this.bcam.cameraTarget;
		}

		IEnumerator CO_SmallBoss()
		{
			// Reuses the HP bar created in CO_BigBoss and sets its current value to the small
			// boss's max HP, using the same formula.
			var ui = BossHpUI.Shared;
			var small_hpmax = (VkDB.monsterTable[ this.Model.smallBossKey ].hp * BattleStage.Shared.HpScale) + this.StageHpAdd;
			ui.HpCurrent = small_hpmax;

			var path = runModel.pathSmallBoss;
			var boss = path.NewNow<MonsterUnit>( BattleStage.Shared.NodeObject, bossInitialPos  );
			boss.Actor.Look( (BattleStage.Shared.LastHeroPosition - bossInitialPos).normalized, true );
			// Also waits for the AI runner, because the code below casts it and hands it the room
			// setting and this runner.
			yield return this.WaitUntil( ()=> boss.Actor.IsInitialized && boss.Actor.AiRunner != null );
			
			ui.Link( boss );
			boss.Hp.Init( small_hpmax );

			var bigas = (boss.Actor.AiRunner as AiBoss.SnakeSmallBossAI);
			bigas.BossRoomSetting =  this.roomSetting as SnakeBossRoomSetting;
			bigas.WitchBattle = this;

			this.SetCameraTargetGroup( 1, boss.transform, 2f );
			this.OnBattle2Began();

			// Phase 2 starts once HP is at or below 60% of max; with a max of 1700 that means 1020
			// or less.
			yield return this.WaitUntil( ()=> boss.Hp.HpRatio <= 0.6f );
			bigas.SetPhase2();

			yield return this.WaitUntil( ()=> boss.Actor.IsDead );

			this.OnSmallBossClear();
			ui.Unlink( boss );
			BossHpUI.Destroy();
			this.vcam.Follow = this.bcam.cameraTarget;
		}

		/// <summary>
		/// Holds asset paths and a key read from JSON under the listed property names. Close
		/// releases each path and clears every field.
		/// </summary>
		class RunModel : IClosable
		{	
			[JsonProperty("assetReady")]
			public AssetPath pathReadyNpc;
			[JsonProperty("assetBig")]
			public AssetPath pathBigBoss;
			[JsonProperty("assetSmall")]
			public AssetPath pathSmallBoss;
			[JsonProperty("servantKey")]
			public string servantKey;
						
			public void Close()
			{
				pathReadyNpc?.Close(); pathReadyNpc = null;
				pathBigBoss?.Close(); pathBigBoss = null;
				pathSmallBoss?.Close(); pathSmallBoss = null;
				servantKey = null;
			}
		}
	}	

}
