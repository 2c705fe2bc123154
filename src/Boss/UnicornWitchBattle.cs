using UnityEngine;
using System.Collections;
using Cinemachine;
using Newtonsoft.Json;

namespace Evnonex.Boss
{

	public class UnicornWitchBattle : BossBattleRunner
	{
		RunModel runModel;
		NpcActor npc;

		protected override void DoClose ()
		{
			this.runModel = null;
			base.DoClose();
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
			
			// The fight begins only after the room trigger has fired and the NPC has taken some
			// damage; either condition alone is not enough.
			yield return this.WaitUntil( ()=> isRoomTriggered && this.npc.TotalDamaged > 0f );

			UnityEngine.Object.Destroy( this.npc.gameObject );
			this.npc = null;
			
			var morph_path = runModel.pathBigBoss.MakeSameBundlePath( kMORPH_TO_BIG );
			var morph = morph_path.NewNow( BattleStage.Shared.NodeObject, bossInitialPos );
			morph.transform.SetScaleX( 1f );

			var morphani = morph.GetComponentInChildren<AnimatorHelper>();
			// The morph object takes camera slot 1 and the ortho size eases over 3 toward the
			// big-boss size while the animation plays.
			this.SetCameraTargetGroup( 1, morph.transform, 4f );
			this.bcam.Target = hero;
			this.RunCamOrthoSizeSmooth( roomSetting.bigCamSize, 3f );

			yield return this.WaitUntil( ()=> morphani.IsFinished );

			UnityEngine.Object.Destroy( morph.gameObject );
			morph = null;
			this.vcam.Follow = this.bcam.cameraTarget;

		}

		/// <summary>
		/// Sets up two camera slots, with the bcam target in slot 0 and the NPC in slot 1 (null
		/// when the NPC is gone), then closes the room doors.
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
			// Each max is table hp × HpScale + StageHpAdd; for example, 800 × 2 + 100 gives 1700.
			// The UI receives both maxima, but only the big boss's HP is initialized here.
			var big_hpmax = (VkDB.monsterTable[ modelkey ].hp * BattleStage.Shared.HpScale) + this.StageHpAdd;
			var small_hpmax = (VkDB.monsterTable[ this.Model.smallBossKey ].hp * BattleStage.Shared.HpScale) + this.StageHpAdd;
			ui.Init( big_hpmax, small_hpmax );
			boss.Hp.Init( big_hpmax );

			// Time remains paused during the 2f HP charge display and resumes once the bar is
			// linked and the camera is on the boss.
			yield return this.PauseTimeAndShowBossHpCharge( ui, 2f );

			ui.Link( boss );
			this.SetCameraTargetGroup( 1, boss.transform, 4f );
			this.ResumeTime();
			this.OnBattleBegan();
			yield return this.WaitUntil( ()=> boss.Actor.IsDead );
			ui.Unlink( boss );
			this.vcam.Follow = this.bcam.cameraTarget;
			this.OnBigBossClear();

			// The world graph is rescanned only after two more frames have passed.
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

			// The terrain step runs only when the room setting has a TerrainDestroyer child.
			var td = this.roomSetting.GetComponentInChildren<TerrainDestroyer>();
			if ( td != null )
			{
				td.Run();
			}

			this.vcam.Follow = this.bcam.cameraTarget;
		}

		IEnumerator CO_SmallBoss()
		{
			// Takes the HP bar left over from CO_BigBoss and resets its current value to the small
			// boss's max.
			var ui = BossHpUI.Shared;
			var small_hpmax = (VkDB.monsterTable[ this.Model.smallBossKey ].hp * BattleStage.Shared.HpScale) + this.StageHpAdd;
			ui.HpCurrent = small_hpmax;

			var path = runModel.pathSmallBoss;
			var boss = path.NewNow<MonsterUnit>( BattleStage.Shared.NodeObject, bossInitialPos  );
			boss.Actor.Look( (BattleStage.Shared.LastHeroPosition - bossInitialPos).normalized, true );
			// The AI runner must exist before continuing, since it is cast and given the room
			// setting and this runner below.
			yield return this.WaitUntil( ()=> boss.Actor.IsInitialized && boss.Actor.AiRunner != null );
			
			ui.Link( boss );
			boss.Hp.Init( small_hpmax );

			var bigas = (boss.Actor.AiRunner as AiBoss.UnicornSmallBossAI);
			bigas.BossRoomSetting =  this.roomSetting as UnicornBossRoomSetting;
			bigas.WitchBattle = this;

			this.SetCameraTargetGroup( 1, boss.transform, 2f );
			this.OnBattle2Began();

			// At 60% HP or lower the AI switches to phase 2; with a max of 1700 that happens at
			// 1020.
			yield return this.WaitUntil( ()=> boss.Hp.HpRatio <= 0.6f );
			bigas.SetPhase2();

			yield return this.WaitUntil( ()=> boss.Actor.IsDead );

			this.OnSmallBossClear();
			ui.Unlink( boss );
			// The HP bar is destroyed only after the small boss dies, which ends the shared bar's
			// life.
			BossHpUI.Destroy();
			this.vcam.Follow = this.bcam.cameraTarget;
		}

		/// <summary>
		/// Maps JSON properties to the NPC, big boss and small boss asset paths plus a key. Close
		/// releases each path and nulls every field.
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
