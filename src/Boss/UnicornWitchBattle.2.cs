/*
 * Runs a two-stage boss encounter as one chain of coroutines. A waiting NPC morphs into a large
 * boss, the large boss is fought, a second morph brings in a small boss, and the small boss
 * summons a servant once its HP falls to 60%. Asset paths and the servant key come from a shared
 * JSON-mapped RunModel loaded at the start of InternalRun. One HP bar is created in the large-boss
 * stage, reused for the small boss and destroyed when that boss dies. The composer's boss-dead
 * flag is set only after every stage finishes.
 */
namespace Evnonex.Boss
{
    public class UnicornWitchBattle : BossBattleRunner
    {
        /// <summary>
        /// The JSON keys map to three asset paths and the servant model key. Close releases each
        /// path.
        /// </summary>
        private class RunModel : IClosable
        {
            [Newtonsoft.Json.JsonProperty("assetReady")]
            public AssetPath pathReadyNpc;
            [Newtonsoft.Json.JsonProperty("assetBig")]
            public AssetPath pathBigBoss;
            [Newtonsoft.Json.JsonProperty("assetSmall")]
            public AssetPath pathSmallBoss;
            [Newtonsoft.Json.JsonProperty("servantKey")]
            public string servantKey;

            public void Close()
            {
                pathReadyNpc?.Close();
                pathReadyNpc = null;
                pathBigBoss?.Close();
                pathBigBoss = null;
                pathSmallBoss?.Close();
                pathSmallBoss = null;
                servantKey = null;
            }
        }

        /// <summary>
        /// InternalRun loads this before anything else, and every later stage reads it.
        /// </summary>
        private RunModel runModel;

        private NpcActor npc;
        /// <summary>
        /// SpawnServant sets this, the Died handler clears it, and CO_SmallBoss kills it if it is
        /// still alive at the end.
        /// </summary>
        private MonsterUnit servantMon;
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
            // The morph effects are built from this same bundle through MakeSameBundlePath.
            this.bundleName = runModel.pathBigBoss.BundleName;
        }

        private System.Collections.IEnumerator CO_AppearBig()
        {
            npc = runModel.pathReadyNpc.NewNow<NpcActor>(BattleStage.Shared.NodeObject, this.bossInitialPos, false);
            npc.Init(DummyActorLiveModel.Create());
            npc.Look(UnityEngine.Vector2.left);

            yield return this.WaitUntil(() =>
            {
                // Both conditions are needed: damage dealt to the NPC before the room trigger
                // fires does not start the morph.
                return this.isRoomTriggered && npc.TotalDamaged > 0;
            });

            UnityEngine.Object.Destroy(npc.gameObject);
            npc = null;

            var path = runModel.pathBigBoss.MakeSameBundlePath(kMORPH_TO_BIG);
            // The morph spawns at the same position the NPC was just removed from.
            var morph = path.NewNow(BattleStage.Shared.NodeObject, this.bossInitialPos);

            morph.transform.SetScaleX(1.0f);

            var morphani = morph.GetComponentInChildren<AnimatorHelper>();

            this.SetCameraTargetGroup(1, morph.transform, 4.0f);
            this.bcam.Target = this.hero;

            // The camera widens to the large-boss size over 3 seconds while the morph animation
            // plays.
            this.RunCamOrthoSizeSmooth(this.roomSetting.bigCamSize, 3.0f);

            yield return this.WaitUntil(() =>
            {
                return morphani.IsFinished;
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
            // The null-conditional passes a null transform if the NPC is already gone when the
            // hero enters.
            this.SetCameraTargetGroup(1, this.npc?.transform, 2.0f);

            this.vcam.MoveToTopOfPrioritySubqueue();
            this.roomSetting.DoorOn();
        }

        private System.Collections.IEnumerator CO_BigBoss()
        {

            MonsterUnit boss = runModel.pathBigBoss.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject, this.bossInitialPos, false);
            boss.Actor.Look(UnityEngine.Vector2.left, true);
            boss.Actor.View.LookLock();
            yield return this.WaitUntil(() =>
            {
                return boss.Actor.IsInitialized;
            });

            var ui = BossHpUI.DestroyAndCreate();

            var bigtable = VkDB.monsterTable[this.Model.bigBossKey];
            // For example, table hp 1000, HpScale 1.5 and StageHpAdd 200 give 1700.
            float big_hp = bigtable.hp * BattleStage.Shared.HpScale + this.StageHpAdd;

            var small_tbl = VkDB.monsterTable[this.Model.smallBossKey];
            float small_hp = small_tbl.hp * BattleStage.Shared.HpScale + this.StageHpAdd;
            // The bar gets both totals up front, so one bar can cover both fights.
            ui.Init(big_hp, small_hp);

            // Time stays paused while the bar charges. It resumes only after the bar is linked and
            // the boss HP is set.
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
            // This reuses the bar from CO_BigBoss and sets it to the small boss total before
            // linking.
            var ui = global::BossHpUI.Shared;

            var small_tbl = VkDB.monsterTable[this.Model.smallBossKey];
            float small_hp = small_tbl.hp * BattleStage.Shared.HpScale + this.StageHpAdd;

            ui.HpCurrent = small_hp;

            var boss = runModel.pathSmallBoss.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject, this.bossInitialPos, false);
            boss.Actor.Look((BattleStage.Shared.LastHeroPosition - this.bossInitialPos).normalized, true);
            yield return this.WaitUntil(() =>
            {
                // The wait also covers AiRunner, because the AI is cast and configured right
                // after.
                return boss.Actor.IsInitialized && boss.Actor.AiRunner != null;
            });
            ui.Link(boss);
            boss.Hp.Init(small_hp);

            // The as-cast gives null if the AI is a different type.
            var ai = boss.Actor.AiRunner as Evnonex.AiBoss.UnicornSmallBossAI;
            ai.BossRoomSetting = roomSetting as UnicornBossRoomSetting;
            ai.WitchBattle = this;

            this.SetCameraTargetGroup(1, boss.transform, 2.0f);
            this.OnBattle2Began();

            yield return this.WaitUntil(() =>
            {
                // With a small_hp of 1000, for example, this fires at 600 HP or less.
                return boss.Hp.HpRatio <= 0.6f;
            });

            ai.SetPhase2();
            // SpawnServant is not awaited, so the fight goes on while the servant appears.
            SpawnServant(boss);

            yield return this.WaitUntil(() =>
            {
                return boss.Actor.IsDead;
            });

            this.OnSmallBossClear();

            ui.Unlink(boss);
            global::BossHpUI.Destroy();

            this.vcam.Follow = this.bcam.cameraTarget;

            // A servant still alive is killed by dealing its full maximum HP.
            if (this.servantMon != null && !this.servantMon.Actor.IsDead)
            {
                this.servantMon.Hp.Damage(this.servantMon.Hp.HpMax);
            }
        }

        /// <summary>
        /// This is async void, so the caller does not wait for it and gets no result or error back
        /// from it.
        /// </summary>
        async private void SpawnServant(MonsterUnit boss)
        {
            // Unity time runs at 0.3 while the spawn effect shows and returns to 1.0 after a
            // 0.3-second wait.
            BattleStage.Shared.UnityTimeScale = 0.3f;

            var model = runModel.servantKey.GetKeyedModel<AiActorBaseModel>();

            // The spawn point is a random offset within 1.28 units of the boss.
            var pos = boss.WorldPosition2D + UnityEngine.Random.insideUnitCircle * 1.28f;

            Fx.NewSpawningFx(model.spawnFxSize, pos);

            await UnityAsync.Await.Seconds(0.3f);
            BattleStage.Shared.UnityTimeScale = 1.0f;

            this.servantMon = model.pathAsset.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject, pos);

            await UnityAsync.Await.Until(() =>
            {
                return servantMon.Actor.IsInitialized && servantMon.Actor.AiRunner != null;
            });

            // The Died handler clears servantMon, so the end-of-fight check skips a servant that
            // has already died.
            this.servantMon.Hp.Died += Servant_Died;

        }
        private void Servant_Died(HpUnit obj)
        {
            this.servantMon = null;
        }
    }
}
