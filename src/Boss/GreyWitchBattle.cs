/*
 * Runs the grey witch encounter as one coroutine of staged steps. A witch NPC waits until the hero
 * triggers the room and hits it, and a morph animation then gives way to the big boss. Defeating
 * the big boss plays a second morph and runs the room's terrain destroyer before the small boss
 * spawns. The small boss switches its AI to phase 2 at 60% HP, and after it falls two bosses share
 * one HP bar. Asset paths and monster keys come from a shared JSON model, and a single BossHpUI is
 * created, reused and destroyed across the fights.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using Evnonex;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Playables;

namespace Evnonex.Boss
{
	/// <summary>
	/// 氷の魔女ーじいさんボスのバトル
	///
	///
	/// - 掘っ立て小屋に降りてくる魔女
	/// - 変身し大ボスへ
	/// - 撃破すると部屋のタイルを転がし 小ボスを登場
	/// </summary>
	public class GreyWitchBattle : BossBattleRunner
    {
		/// <summary>
		/// Loaded from the runner's shared model. Close releases the three asset paths and drops
		/// the two monster keys.
		/// </summary>
		public class RunModel : IClosable
		{
			[JsonProperty("assetReady")]
			public AssetPath pathReadyNpc;
			[JsonProperty("assetBig")]
			public AssetPath pathBigBoss;
			[JsonProperty("assetSmall")]
			public AssetPath pathSmallBoss;

			[JsonProperty("whiteSmall")]
			public string whiteSmall;
			[JsonProperty("blackSmall")]
			public string blackSmall;

			public void Close ()
			{
				this.pathReadyNpc?.Close();
				this.pathReadyNpc = null;

				this.pathBigBoss?.Close();
				this.pathBigBoss = null;

				this.pathSmallBoss?.Close();
				this.pathSmallBoss = null;

				this.whiteSmall = null;
				this.blackSmall = null;
			}
		}

		private RunModel runModel;

		private NpcActor npc;

        public GreyWitchBattle()
        {

        }



		protected override void DoClose()
		{
			this.runModel = null;
			base.DoClose();
		}

		protected override IEnumerator InternalRun()
		{
			// The model must be loaded before Init and every stage, since each spawn reads paths
			// or keys from it.
			runModel = this.Model.runner.GetSharedModel<RunModel>();
			Init();

			yield return CO_AppearBig();

			yield return CO_BigBoss();

			yield return CO_ApearSmall();

			yield return CO_SmallBoss();

			yield return CO_TwoBoss();

 			if(BattleRunComposer.Shared != null) BattleRunComposer.Shared.isBossDead = true;

            KyExtension.DWarning("CLEAR");
		}


		#region Part1

		IEnumerator CO_AppearBig()
		{

			// 1. 氷の魔女登場
			npc = runModel.pathReadyNpc.NewNow<NpcActor>(BattleStage.Shared.NodeObject,this.bossInitialPos);
			npc.Init(DummyActorLiveModel.Create());
			npc.Look(Vector2.left);

			// The witch gives way only once the room trigger has fired and it has taken some
			// damage; either condition alone keeps the wait going.
			yield return this.WaitUntil(()=>{return this.isRoomTriggered && npc.TotalDamaged>0;});

			// 2. 倒すと変身
			Destroy(npc.gameObject);
			npc = null;

			// The morph prefab is resolved by a fixed key in the big boss's bundle and spawned at
			// the boss's initial position.
			var path = runModel.pathBigBoss.MakeSameBundlePath(kMORPH_TO_BIG);
			var morph = path.NewNow(BattleStage.Shared.NodeObject, this.bossInitialPos);
			morph.transform.SetScaleX(1f);

			var morphani = morph.GetComponentInChildren<AnimatorHelper>();
			this.SetCameraTargetGroup(1, morph.transform,4.0f);
			this.bcam.Target = hero;

			RunCamOrthoSizeSmooth(this.roomSetting.bigCamSize,3.0f);

			// 3.終わった演出をして変身ボスと戦闘開始へ
			yield return this.WaitUntil(()=>{return morphani.IsFinished;});
			Destroy(morph.gameObject);
			morph = null;

			this.vcam.Follow = bcam.cameraTarget;
		}
        protected override void RoomtriggerOnDidEnterHero()
        {
            base.RoomtriggerOnDidEnterHero();
			// Sets up two camera slots: slot 0 follows the hero camera target and slot 1 the
			// witch, which may be null here.
			this.PrepareCameraTargetGroup(2);
			SetCameraTargetGroup(0,this.bcam.cameraTarget,2.0f);
			SetCameraTargetGroup(1,this.npc?.transform,2.0f);
            this.vcam.MoveToTopOfPrioritySubqueue();

			this.roomSetting.DoorOn();
        }

		#endregion

		#region Part2

		IEnumerator CO_BigBoss()
		{
			// ボスの一生を～
			var boss = runModel.pathBigBoss.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject,this.bossInitialPos);
			boss.Actor.Look(Vector2.left);
			// Facing is locked to the left before initialization completes.
			boss.Actor.View.LookLock();
			yield return this.WaitUntil(()=>boss.Actor.IsInitialized);

			// bossUiを生成する
			var ui = BossHpUI.DestroyAndCreate();
			var mtdata = VkDB.monsterTable[this.Model.bigBossKey];
			// Both HP values are scaled by the stage's HP scale; for example, table hp 1000 with
			// HpScale 1.5 gives 1500. The small boss's value is shown alongside from the start.
			var big_hp = mtdata.hp * BattleStage.Shared.HpScale;
			var small_hp = VkDB.monsterTable[this.Model.smallBossKey].hp * BattleStage.Shared.HpScale;
			ui.Init(big_hp,small_hp);
			// Time stays paused while the bar charges, and resumes only after the boss is linked
			// and its HP set.
			yield return this.PauseTimeAndShowBossHpCharge(ui);

			// 処理開始
			ui.Link (boss);
			boss.Hp.Init(big_hp);
			SetCameraTargetGroup(1,boss.transform,4.0f);

			this.ResumeTime();
			this.OnBattleBegan();

			//　大ボスに勝つまで待機
			yield return this.WaitUntil(()=>boss.Actor.IsDead);

			// ui 撃破処理
			ui.Unlink(boss);
			this.vcam.Follow = bcam.cameraTarget;

			OnBigBossClear();

			// 3. 倒すと床が回転し小ボス登場演出
			BattleStage.Shared.World.ForEachAllMonster (a =>a.Hp.Damage(a.Hp.HpMax, true));

			

			// Two frames pass before the world graph is rescanned.
			yield return null;
			yield return null;
			BattleStage.Shared.World.ScanGraph();
		}

		#endregion

		#region Part3

		IEnumerator CO_ApearSmall()
		{
			var path = runModel.pathBigBoss.MakeSameBundlePath(kMORPH_TO_SMALL);
			var morph = path.NewNow(BattleStage.Shared.NodeObject, this.bossInitialPos);
			var morphani = morph.GetComponentInChildren<AnimatorHelper>();

			RunCamOrthoSizeSmooth(this.roomSetting.smallCamSize,3.0f);
			// Camera slot 1 points at the morph animation while it plays.
			this.SetCameraTargetGroup(1, morphani.transform,2.0f);

			yield return this.WaitUntil(()=>{
				return morphani.IsFinished;
			});
			Destroy(morphani.gameObject);
			morph = null;

			// The terrain destroyer is optional, and rooms without one skip this step.
			var td = this.roomSetting.GetComponentInChildren<TerrainDestroyer>();
			if (td != null)
				td.Run();

			this.vcam.Follow = bcam.cameraTarget;
		}
		#endregion

		#region Part4

		IEnumerator CO_SmallBoss()
		{
			// Reuses the HP UI created for the big boss, refilled to the small boss's scaled HP.
			var ui = MonoBehaviourSingleton<BossHpUI>.Shared;
			var small_hp = VkDB.monsterTable[this.Model.smallBossKey].hp * BattleStage.Shared.HpScale;
			ui.HpCurrent = small_hp;
			// ボスの一生を～
			var boss = runModel.pathSmallBoss.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject,this.bossInitialPos);
			boss.Actor.Look( (BattleStage.Shared.LastHeroPosition - this.bossInitialPos).normalized);

			// Also waits for the AI runner, because the cast and the room assignments below need
			// it.
			yield return this.WaitUntil(()=>{return boss.Actor.IsInitialized && boss.Actor.AiRunner != null;});

			// 処理開始
			ui.Link (boss);
			boss.Hp.Init(small_hp);

			var ai = boss.Actor.AiRunner as AiBoss.GreySmallBossAI;
			ai.BossRoomSetting = this.roomSetting as GreyBossRoomSetting;
			ai.WitchBattle = this;

			SetCameraTargetGroup(1,boss.transform,2.0f);

			OnBattle2Began();

			// 60% 以下でフェーズ2
			yield return this.WaitUntil(()=>
				boss.Hp.HpRatio <= 0.60f
			);
			ai.SetPhase2();



			//　小ボスに勝つまで待機
			yield return this.WaitUntil(()=>boss.Actor.IsDead);

			// 3. 倒すと小ボス終わりへ
			BattleStage.Shared.World.ForEachAllMonster (a =>a.Hp.Damage(a.Hp.HpMax, true));

			ui.Unlink(boss);
			MonoBehaviourSingleton<BossHpUI>.Destroy();
			this.vcam.Follow = bcam.cameraTarget;
		}
		#endregion

		#region Part5

		IEnumerator CO_TwoBoss()
		{
			var greyroom = this.roomSetting as GreyBossRoomSetting;

			var wbmodel = this.runModel.whiteSmall.GetKeyedModel<AiActorBaseModel>();
			var bbmodel = this.runModel.blackSmall.GetKeyedModel<AiActorBaseModel>();

			// Each boss's HP is its table hp times HpScale, and both values feed the shared bar.
			var wmtdata = VkDB.monsterTable[this.runModel.whiteSmall];
			var whp = wmtdata.hp * BattleStage.Shared.HpScale;
			var bhp = VkDB.monsterTable[this.runModel.blackSmall].hp * BattleStage.Shared.HpScale;

			// bossUiを生成する
			var ui = BossHpUI.DestroyAndCreate();
			ui.Init(whp, bhp);
			ui.HpCurrent = ui.HpMax;

			// ボスの一生を～
			var wboss = wbmodel.pathAsset.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject,greyroom.posWhite.position);
			var bboss = bbmodel.pathAsset.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject,greyroom.posBlack.position);

			// Both bosses must be initialized and have AI runners before linking, HP init and the
			// AI casts.
			yield return this.WaitUntil(()=>{
				return wboss.Actor.IsInitialized && wboss.Actor.AiRunner != null
				&& bboss.Actor.IsInitialized && bboss.Actor.AiRunner != null;
			});

			// 処理開始
			ui.Link (wboss);
			ui.Link (bboss);
			wboss.Hp.Init(whp);
			bboss.Hp.Init(bhp);

			var warm = wboss.Actor.AiRunner as AiBoss.WhiteSmallBossAI;
			var barm = bboss.Actor.AiRunner as AiBoss.BlackSmallBossAI;

			// Both AIs share this room and this battle, and their move patterns read the room.
			barm.BossRoomSetting = warm.BossRoomSetting = greyroom;
			barm.WitchBattle = warm.WitchBattle = this;

			PrepareCameraTargetGroup(3);
			SetCameraTargetGroup(0,bcam.cameraTarget,2.0f);
			SetCameraTargetGroup(1,wboss.transform,2.0f);
			SetCameraTargetGroup(2,bboss.transform,2.0f);


			//　小ボスに勝つまで待機
			yield return this.WaitUntil(()=>ui.HpCurrent<=0);

			// 3. 倒すと終了
			if(wboss.Actor != null && !wboss.Actor.IsDead)
			wboss.Hp.Damage(wboss.Hp.HpMax,true);
			if(bboss.Actor != null && !bboss.Actor.IsDead)
			bboss.Hp.Damage(bboss.Hp.HpMax,true);

			// Any exception from unlinking is swallowed, so the UI teardown, camera reset and
			// clear callback still run.
			try{
				ui.Unlink(wboss);
				ui.Unlink(bboss);

			}catch(System.Exception e){ }

			MonoBehaviourSingleton<BossHpUI>.Destroy();
			this.vcam.Follow = bcam.cameraTarget;
			// The lens size is reset to the fixed 7.58 before the clear callback.
			vcam.m_Lens.OrthographicSize =7.58f;
			OnSmallBossClear();
		}

		#endregion

    }
}
