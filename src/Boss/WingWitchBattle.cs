/*
 * Runs the wing boss encounter as a chain of coroutine stages. A waiting NPC morphs into a large
 * boss once the hero has entered the room and hit it. The large boss is fought, another morph
 * brings in the small boss, and at 60% HP the small boss AI switches to its second pattern set.
 * RunModel supplies the three asset paths and is loaded at the start of InternalRun, before Init
 * reads its bundle name. One HP bar spans both fights: it is created with both totals, relinked to
 * the small boss and destroyed when that boss dies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex.Boss
{
    public class WingWitchBattle : BossBattleRunner
    {
        /// <summary>
        /// The JSON keys map to the NPC, large-boss and small-boss asset paths. Close releases each
        /// of them.
        /// </summary>
        public class RunModel : IClosable
        {
            [Newtonsoft.Json.JsonProperty("assetReady")]
            public AssetPath pathReadyNpc;
            [Newtonsoft.Json.JsonProperty("assetBig")]
            public AssetPath pathBigBoss;
            [Newtonsoft.Json.JsonProperty("assetSmall")]
            public AssetPath pathSmallBoss;

            public void Close()
            {
                pathReadyNpc?.Close();
                pathReadyNpc = null;
                pathBigBoss?.Close();
                pathBigBoss = null;
                pathSmallBoss?.Close();
                pathSmallBoss = null;
            }
        }

        private RunModel runModel;

        private NpcActor npc;
        protected override void DoClose()
        {
            runModel = null;
            base.DoClose();
        }

        protected override System.Collections.IEnumerator InternalRun()
        {
            // This must run before Init, because Init reads pathBigBoss.BundleName.
            runModel = Model.runner.GetSharedModel<RunModel>();

            Init();

            yield return CO_AppearBig();
            yield return CO_BigBoss();

            yield return CO_ApearSmall();

            yield return CO_SmallBoss();

            if (BattleRunComposer.Shared != null)
            {
                BattleRunComposer.Shared.isBossDead = true;
            }
        }

        protected override void Init()
        {
            base.Init();
            this.bundleName = runModel.pathBigBoss.BundleName;
        }

        private System.Collections.IEnumerator CO_AppearBig()
        {
            npc = runModel.pathReadyNpc.NewNow<NpcActor>(BattleStage.Shared.NodeObject, this.bossInitialPos, false);
            npc.Init(DummyActorLiveModel.Create());
            npc.Look(UnityEngine.Vector2.right);

            yield return this.WaitUntil(() =>
            {
                // Both conditions are needed: hitting the NPC before the room trigger fires does
                // not start the morph.
                return this.isRoomTriggered && npc.TotalDamaged > 0;
            });

            // The NPC is destroyed before the morph spawns at the same position.
            UnityEngine.Object.Destroy(npc.gameObject);
            npc = null;

            var path = runModel.pathBigBoss.MakeSameBundlePath(kMORPH_TO_BIG);
            var morph = path.NewNow(BattleStage.Shared.NodeObject, this.bossInitialPos);

            // The negative X scale mirrors the morph object horizontally.
            morph.transform.SetScaleX(-1.0f);

            var morph_ani = morph.GetComponentInChildren<AnimatorHelper>();

            this.SetCameraTargetGroup(1, morph.transform, 4.0f);
            this.bcam.Target = this.hero;

            // The camera widens to the large-boss size over 3 seconds while the morph plays.
            this.RunCamOrthoSizeSmooth(this.roomSetting.bigCamSize, 3.0f);

            yield return this.WaitUntil(() =>
            {
                return morph_ani.IsFinished;
            });

            UnityEngine.Object.Destroy(morph.gameObject);
            morph = null;

            this.vcam.Follow = this.bcam.cameraTarget;
        }

        protected override void RoomtriggerOnDidEnterHero()
        {
            base.RoomtriggerOnDidEnterHero();

            this.PrepareCameraTargetGroup(2);
            this.SetCameraTargetGroup(0, this.bcam.cameraTarget, 2.0f);
            // This reads npc.transform directly, so it expects the NPC from CO_AppearBig to still
            // exist when the hero enters.
            this.SetCameraTargetGroup(1, this.npc.transform, 2.0f);

            this.vcam.MoveToTopOfPrioritySubqueue();
            this.roomSetting.DoorOn();
        }

        private System.Collections.IEnumerator CO_BigBoss()
        {

            MonsterUnit boss = runModel.pathBigBoss.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject, this.bossInitialPos, false);
            boss.Actor.Look(UnityEngine.Vector2.right, true);
            yield return this.WaitUntil(() =>
            {
                return boss.Actor.IsInitialized;
            });

            var ui = BossHpUI.DestroyAndCreate();

            var bigtable = VkDB.monsterTable[this.Model.bigBossKey];
            // For example, table hp 800, HpScale 2 and StageHpAdd 100 give 1700.
            float big_hp = bigtable.hp * BattleStage.Shared.HpScale + this.StageHpAdd;

            var small_tbl = VkDB.monsterTable[this.Model.smallBossKey];
            float small_hp = small_tbl.hp * BattleStage.Shared.HpScale + this.StageHpAdd;
            ui.Init(big_hp, small_hp);

            // Time stays paused while the bar charges. It resumes only after linking and the HP
            // init.
            yield return this.PauseTimeAndShowBossHpCharge(ui);

            ui.Link(boss);
            boss.Hp.Init(big_hp);

            this.SetCameraTargetGroup(1, boss.transform, 4.0f);


            this.ResumeTime();

            this.OnBattleBegan();

            yield return this.WaitUntil(() =>
            {
                return boss.Actor.IsDead;
            });

            ui.Unlink(boss);

            this.vcam.Follow = this.bcam.cameraTarget;

            this.OnBigBossClear();

            yield return null;
            yield return null;

            // The world graph is rescanned two frames after the large boss clears.
            BattleStage.Shared.World.ScanGraph();
        }

        private System.Collections.IEnumerator CO_ApearSmall()
        {
            var path = runModel.pathBigBoss.MakeSameBundlePath(kMORPH_TO_SMALL);
            var morph = path.NewNow(BattleStage.Shared.NodeObject, this.bossInitialPos).GetComponentInChildren<AnimatorHelper>();

            this.RunCamOrthoSizeSmooth(this.roomSetting.smallCamSize, 3.0f);
            this.SetCameraTargetGroup(1, morph.transform, 2.0f);

            yield return this.WaitUntil(() =>
            {
                return morph.IsFinished;
            });

            UnityEngine.Object.Destroy(morph.gameObject);
            morph = null;

            // The terrain destroyer is optional, and nothing happens if the room has none.
            var td = roomSetting.GetComponentInChildren<TerrainDestroyer>();
            td?.Run();

            this.vcam.Follow = this.bcam.cameraTarget;
        }

        private System.Collections.IEnumerator CO_SmallBoss()
        {
            var ui = global::BossHpUI.Shared;

            var small_tbl = VkDB.monsterTable[this.Model.smallBossKey];
            float small_hp = small_tbl.hp * BattleStage.Shared.HpScale + this.StageHpAdd;

            // This reuses the bar from CO_BigBoss and sets it to the small boss total before
            // linking.
            ui.HpCurrent = small_hp;

            var boss = runModel.pathSmallBoss.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject, this.bossInitialPos, false);
            boss.Actor.Look(UnityEngine.Vector2.right, true);
            yield return this.WaitUntil(() =>
            {
                // The wait also covers AiRunner, because the AI is cast and configured right
                // after.
                return boss.Actor.IsInitialized && boss.Actor.AiRunner != null;
            });
            ui.Link(boss);
            boss.Hp.Init(small_hp);

            var ai = boss.Actor.AiRunner as Evnonex.AiBoss.WingSmallBossAI;
            // The AI needs this room setting to pick its corner and centre destinations.
            ai.BossRoomSetting = this.roomSetting as WingBossRoomSetting;
            ai.WitchBattle = this;

            this.SetCameraTargetGroup(1, boss.transform, 2.0f);
            this.OnBattle2Began();

            yield return this.WaitUntil(() =>
            {
                // With a small_hp of 1000, for example, this fires at 600 HP or less.
                return boss.Hp.HpRatio <= 0.6f;
            });

            // Phase two is set once. The AI resets its pattern index to the start of the new list.
            ai.SetPhase2();

            yield return this.WaitUntil(() =>
            {
                return boss.Actor.IsDead;
            });

            this.OnSmallBossClear();

            ui.Unlink(boss);
            global::BossHpUI.Destroy();

            this.vcam.Follow = this.bcam.cameraTarget;
        }
    }
}
