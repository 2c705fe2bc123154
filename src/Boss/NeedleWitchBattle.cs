/*
 * Runs the two-stage needle witch boss fight as one coroutine sequence. A ready NPC waits until
 * the room is triggered and the NPC has taken damage, then a morph animation brings in the big
 * boss. Once the big boss dies, a second morph brings in the small boss, whose AI switches to
 * phase 2 and gains a servant at 60 percent HP. One BossHpUI is created for the big boss and
 * reused for the small one. When the small boss dies, any live servant is killed and the composer
 * is told the boss is dead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using Newtonsoft.Json;
using Evnonex.Boss;
using Evnonex.AiMon;
using Evnonex.AiBoss;
using UnityEngine;

namespace Evnonex.Boss
{
	public class NeedleWitchBattle : BossBattleRunner
	{
		/// <summary>
		/// Deserialized from the runner's shared model using the JSON keys below. Close closes each
		/// asset path it holds.
		/// </summary>
		public class RunModel : IClosable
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
				this.pathReadyNpc?.Close();
				this.pathReadyNpc = null;
				this.pathBigBoss?.Close();
				this.pathBigBoss = null;
				this.pathSmallBoss?.Close();
				this.pathSmallBoss = null;
				this.servantKey = null;
			}
		}

		private RunModel runModel;
		private NpcActor npc;
		private MonsterUnit servantMon;

		protected override void DoClose()
		{
			this.runModel = null;

			
			base.DoClose();
		}

		protected override IEnumerator InternalRun()
		{
			// Loaded before Init, because Init reads the big boss's bundle name from it.
			runModel = Model.runner.GetSharedModel<RunModel>();
			Init();

			yield return CO_AppearBig();
			yield return CO_BigBoss();
			yield return CO_ApearSmall();
			yield return CO_SmallBoss();

			if (Evnonex.BattleRunComposer.Shared)
				Evnonex.BattleRunComposer.Shared.isBossDead = true;
		}

		protected override void Init()
		{
			base.Init();
			bundleName = runModel.pathBigBoss.BundleName;
		}

		IEnumerator CO_AppearBig()
		{
			this.npc = runModel.pathReadyNpc.NewNow<NpcActor>(BattleStage.Shared.NodeObject, bossInitialPos, false);
			this.npc.Init(DummyActorLiveModel.Create());
			this.npc.Look(Vector2.left, lockView: true);

			// The NPC is replaced only after the hero has entered the room and hit it at least
			// once.
			yield return this.WaitUntil(()=>{ return this.isRoomTriggered && npc.TotalDamaged > 0; });
			GameObject.Destroy(this.npc.gameObject);
			this.npc = null;

			// The morph prefab is resolved from the big boss's bundle using the kMORPH_TO_BIG key.
			AssetPath path = this.runModel.pathBigBoss.MakeSameBundlePath(kMORPH_TO_BIG);
			var morph = path.NewNow(BattleStage.Shared.NodeObject, bossInitialPos);
			morph.transform.SetScaleX(1);
			var morphani = morph.GetComponentInChildren<AnimatorHelper>();
			SetCameraTargetGroup(1, morph.transform, 4);
			bcam.Target = hero;

			RunCamOrthoSizeSmooth(this.roomSetting.bigCamSize, 3);
			
			yield return this.WaitUntil(()=>{ return morphani.IsFinished; });
			Destroy(morph.gameObject);
			morph = null;
			this.vcam.Follow = bcam.cameraTarget;
		}

		protected override void RoomtriggerOnDidEnterHero()
		{
			base.RoomtriggerOnDidEnterHero();
			PrepareCameraTargetGroup(2);
			SetCameraTargetGroup(0, this.bcam.cameraTarget, 2);
			// npc may already be gone, in which case a null transform is passed.
			SetCameraTargetGroup(1, npc?.transform, 2);
			this.vcam.MoveToTopOfPrioritySubqueue();
			roomSetting.DoorOn();
		}

		IEnumerator CO_BigBoss()
		{
			MonsterUnit boss = runModel.pathBigBoss.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject, bossInitialPos, false);
			boss.Actor.Look(Vector2.left, lockView: true);
			boss.Actor.View.LookLock();

			yield return this.WaitUntil(()=>{ return boss.Actor.IsInitialized; });

			BossHpUI ui = BossHpUI.DestroyAndCreate();

			var mondata = VkDB.monsterTable[Model.bigBossKey];
			// Each bar's HP is the table hp times the stage HpScale plus StageHpAdd, for example
			// 1000 * 1.5 + 200 = 1700. Both totals are handed to the UI up front.
			var bighp = mondata.hp * BattleStage.Shared.HpScale + this.StageHpAdd;
			var smallhp = VkDB.monsterTable[Model.smallBossKey].hp * BattleStage.Shared.HpScale + StageHpAdd;
			ui.Init(bighp, smallhp);
			yield return PauseTimeAndShowBossHpCharge(ui);
			ui.Link(boss);
			// HP is set after the charge-up display and before time resumes, so the fight starts
			// at the full scaled value.
			boss.Hp.Init(bighp);
			SetCameraTargetGroup(1, boss.transform, 4);

			ResumeTime();
			OnBattleBegan();
			
			yield return this.WaitUntil(()=>{ return boss.Actor.IsDead; });
			ui.Unlink(boss);
			vcam.Follow = bcam.cameraTarget;
			OnBigBossClear();

			yield return null;
			yield return null;
			BattleStage.Shared.World.ScanGraph();
		}

		IEnumerator CO_ApearSmall()
		{
			AssetPath path = runModel.pathBigBoss.MakeSameBundlePath(kMORPH_TO_SMALL);
			var morph = path.NewNow(BattleStage.Shared.NodeObject, bossInitialPos).GetComponentInChildren<AnimatorHelper>();

			RunCamOrthoSizeSmooth(this.roomSetting.smallCamSize, 3);
			SetCameraTargetGroup(1, morph.transform, 2);
			yield return this.WaitUntil(()=>{ return morph.IsFinished; });
			Destroy(morph.gameObject);
			morph = null;

			var td = roomSetting.GetComponentInChildren<TerrainDestroyer>();
			// The terrain destroyer is optional, and rooms without one skip this step.
			if (td)
			{
				td.Run();
			}

			this.vcam.Follow = bcam.cameraTarget;
		}

		IEnumerator CO_SmallBoss()
		{
			// Reuses the BossHpUI created in CO_BigBoss and refills it to the small boss's total.
			var ui = MonoBehaviourSingleton<BossHpUI>.Shared;
			var smallhp = VkDB.monsterTable[Model.smallBossKey].hp * BattleStage.Shared.HpScale + StageHpAdd;
			ui.HpCurrent = smallhp;
			MonsterUnit boss = this.runModel.pathSmallBoss.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject, this.bossInitialPos, false);
			boss.Actor.Look((BattleStage.Shared.LastHeroPosition - this.bossInitialPos).normalized, true);
			// The wait also requires an AiRunner, because it is cast to NeedleSmallBossAI below to
			// hand over the room setting and this runner.
			yield return this.WaitUntil(()=>{ return boss.Actor.IsInitialized && boss.Actor.AiRunner != null; });

			ui.Link(boss);
			boss.Hp.Init(smallhp);

			var ai = boss.Actor.AiRunner as NeedleSmallBossAI;
			ai.BossRoomSetting = this.roomSetting as NeedleBossRoomSetting;
			ai.WitchBattle = this;
			SetCameraTargetGroup(1, boss.transform, 2);

			OnBattle2Began();

			// Phase 2 starts once HP is at or below 60 percent, for example 600 out of 1000.
			yield return this.WaitUntil(()=>{ return boss.Hp.HpRatio <= 0.6f; });
			ai.SetPhase2();
			// SpawnServant is async void, so it runs on its own and the wait for the boss's death
			// starts at once.
			SpawnServant(boss);

			yield return this.WaitUntil(()=>{ return boss.Actor.IsDead; });
			OnSmallBossClear();
			ui.Unlink(boss);
			BossHpUI.Destroy();
			vcam.Follow = bcam.cameraTarget;
			// Only a servant that is still referenced and alive is killed, by damage equal to its
			// maximum HP.
			if (this.servantMon && this.servantMon.Actor.IsDead == false)
			{
				this.servantMon.Hp.Damage(this.servantMon.Hp.HpMax, true);
			}
		}

		async void SpawnServant(MonsterUnit boss)
		{
			// Time runs at 0.3 speed while the spawn effect plays, then returns to normal before
			// the monster appears within 1.28 units of the boss.
			BattleStage.Shared.UnityTimeScale = 0.3f;
			var dna = this.runModel.servantKey.GetKeyedModel<AiActorBaseModel>();
			Vector2 spawnpos = boss.GetWorldPosition2D() + UnityEngine.Random.insideUnitCircle * 1.28f;
			Fx.NewSpawningFx(dna.spawnFxSize, spawnpos);
			await UnityAsync.Await.Seconds(0.3f);
			BattleStage.Shared.UnityTimeScale = 1;
			this.servantMon = dna.pathAsset.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject, spawnpos, false);
			await UnityAsync.Await.Until(()=>{
				return this.servantMon.Actor.IsInitialized && this.servantMon.Actor.AiRunner != null;
			});
			// Clearing the reference on death lets CO_SmallBoss skip the servant at the end of the
			// fight.
			this.servantMon.Hp.Died += Servant_Died;
		}

		void Servant_Died(Evnonex.HpUnit obj)
		{
			this.servantMon = null;
		}
	}
}
