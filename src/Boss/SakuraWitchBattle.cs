/*
 * Scripts the two-stage Sakura witch boss fight. InternalRun loads the shared RunModel and then
 * runs these steps in order: a placeholder NPC waits for the hero to enter the room and hit it, a
 * morph animation turns it into the big boss, the big boss fight runs, a morph into the small boss
 * plays with terrain destruction, and the small boss fight runs. After that the composer is told
 * the boss is dead. Camera target-group slot 1 is retargeted at each stage, and one HP bar UI
 * carries both bosses. When the small boss reaches 60% HP it switches to phase two and a servant
 * is spawned asynchronously; the servant is killed when the small boss dies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using Evnonex.AiBoss;
using Evnonex.AiMon;
using Newtonsoft.Json;
using UnityAsync;
using UnityEngine;

namespace Evnonex.Boss
{
    using static AssetPath;

    public class SakuraWitchBattle : BossBattleRunner
    {
        /// <summary>
        /// Holds the asset paths and servant key read from the runner's shared model; Close
        /// releases each path and clears the references.
        /// </summary>
        public class RunModel : IClosable
        {
            [JsonProperty("event-char-path")] public AssetPath pathEventChar;
            [JsonProperty("big-boss-path")] public AssetPath pathBigBoss;
            [JsonProperty("small-boss-path")] public AssetPath pathSmallBoss;
            [JsonProperty("servant")] public string servantKey;

            public void Close()
            {
                servantKey = null;
                pathEventChar?.Close();
                pathEventChar = null;
                pathBigBoss?.Close();
                pathBigBoss = null;
                pathSmallBoss?.Close();
                pathSmallBoss = null;
            }
        }

        RunModel runModel;
        NpcActor npc;

        /// <summary>
        /// The servant spawned in phase two; CKnight_Hp_Died clears it on death.
        /// </summary>
        MonsterUnit servantMon;

        protected override void DoClose()
        {
            runModel = null;
            base.DoClose();
        }

        protected override IEnumerator InternalRun()
        {
            // Must be loaded before Init, which reads pathBigBoss for the bundle name.
            runModel = Model.runner.GetSharedModel<RunModel>();

            Init();

            yield return CO_AppearBig();

            yield return CO_BigBoss();

            //本体モーフイン
            yield return CO_ApearSmall();

            yield return CO_SmallBoss();

            // The composer is optional; without it the defeat is not recorded there.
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

        IEnumerator CO_AppearBig()
        {
            // Placeholder event character with a dummy live model, shown before the fight;
            // RoomtriggerOnDidEnterHero puts it into the camera group.
            npc = runModel.pathEventChar.NewNow<NpcActor>(BattleStage.Shared.NodeObject, bossInitialPos, false);
            npc.Init(DummyActorLiveModel.Create());
            npc.Look(Vector2.left, true);

            // Both conditions are required: the hero must be inside the room and must have damaged
            // the NPC at least once.
            yield return this.WaitUntil(() =>
                isRoomTriggered && npc.TotalDamaged > 0f
            );

            GameObject.Destroy(npc.gameObject);
            npc = null;

            // The morph animation is loaded from the same bundle as the big boss asset.
            var morph_path = runModel.pathBigBoss.MakeSameBundlePath(kMORPH_TO_BIG);
            var morph = morph_path.NewNow(BattleStage.Shared.NodeObject, bossInitialPos).GetComponentInChildren<AnimatorHelper>();

            SetCameraTargetGroup(1, morph.transform, 4f);
            BattleStage.Shared.BattleCamera.Target = BattleStage.Shared.Hero;

            RunCamOrthoSizeSmooth(roomSetting.bigCamSize, 3.0f);
            yield return this.WaitUntil(() => morph.IsFinished);
            GameObject.Destroy(morph.gameObject);
            morph = null;

            vcam.Follow = BattleStage.Shared.BattleCamera.cameraTarget;
        }

        /// <summary>
        /// Builds a two-slot target group, with slot 0 the battle camera target at radius 2 and
        /// slot 1 the NPC at radius 4. It then raises the virtual camera's priority and closes the
        /// door. The NPC must already exist when the hero enters.
        /// </summary>
        protected override void RoomtriggerOnDidEnterHero()
        {
            base.RoomtriggerOnDidEnterHero();

            PrepareCameraTargetGroup(2);
            SetCameraTargetGroup(0, bcam.cameraTarget, 2);
            SetCameraTargetGroup(1, npc.transform, 4);
            vcam.MoveToTopOfPrioritySubqueue();

            roomSetting.DoorOn();
        }

        IEnumerator CO_BigBoss()
        {
            var boss = runModel.pathBigBoss.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject, bossInitialPos, false);

            boss.Actor.Look(Vector2.left, true);

            yield return this.WaitUntil(() => boss.Actor.IsInitialized);

            var bhpui = MonoBehaviourSingleton<BossHpUI>.Shared;
            // Both bars are sized up front as table HP × stage HP scale + stage bonus, for example
            // 1000 × 1.5 + 200 = 1700.
            var boss_hp = VkDB.monsterTable[Model.bigBossKey].hp * BattleStage.Shared.HpScale + this.StageHpAdd;
            var boss2_hp = VkDB.monsterTable[Model.smallBossKey].hp * BattleStage.Shared.HpScale + this.StageHpAdd;
            bhpui.Init(boss_hp, boss2_hp);

            yield return PauseTimeAndShowBossHpCharge(bhpui);

            bhpui.Link(boss);

            boss.Hp.Init(boss_hp);

            var tgt = new CinemachineTargetGroup.Target
            {
                weight = 1.0f,
                radius = 4.0f,
                target = boss.transform
            };
            // Slot 1 now follows the boss itself at radius 4.
            camTargetGroup.m_Targets[1] = tgt;
            vcam.Follow = camTargetGroup.transform;

            // Normal time scale is restored before the battle begins.
            BattleStage.Shared.UnityTimeScale = 1f;
            this.OnBattleBegan();

            yield return this.WaitUntil(() => boss.Actor.IsDead);

            yield return bhpui.Unlink(boss);
                    
            vcam.Follow = BattleStage.Shared.BattleCamera.cameraTarget;

            this.OnBigBossClear();

            // Waits one frame and then three scaled seconds before the world graph is rescanned
            // without the big boss.
            yield return null;

            yield return ScheduleExtension.WaitScaledSec(3.0f);

            BattleStage.Shared.World.ScanGraph();
        }

        IEnumerator CO_ApearSmall()
        {
            var morph_path = runModel.pathBigBoss.MakeSameBundlePath(kMORPH_TO_SMALL);
            var morph = morph_path.NewNow(BattleStage.Shared.NodeObject, bossInitialPos).GetComponentInChildren<AnimatorHelper>();
            RunCamOrthoSizeSmooth(roomSetting.smallCamSize, 3.0f);

            SetCameraTargetGroup(1, morph.transform, 2f);

            yield return this.WaitUntil(() => morph.IsFinished);
            GameObject.Destroy(morph.gameObject);
            morph = null;

            //terrain destroy
            TerrainDestroyer td = roomSetting.GetComponentInChildren<TerrainDestroyer>();
            if (td != null)
            {
                td.Run();
            }

            vcam.Follow = BattleStage.Shared.BattleCamera.cameraTarget;
        }

        IEnumerator CO_SmallBoss()
        {
            var boss = runModel.pathSmallBoss.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject, bossInitialPos, false);

            // AiRunner must exist as well, because it is cast to SakuraSmallBossAI and handed the
            // room setting and this battle right after.
            yield return this.WaitUntil(() =>
                boss.Actor.IsInitialized && boss.Actor.AiRunner != null
            );

            boss.Actor.Look(Vector2.left, true);

            var b = boss.Actor.AiRunner as SakuraSmallBossAI;
            // GetCornerRandom reads this; a room setting of another type would leave it null.
            b.BossRoomSetting = this.roomSetting as SakuraBossRoomSetting;
            b.WitchBattle = this;    //for servant

            //init hp later
            var boss2_hp = VkDB.monsterTable[Model.smallBossKey].hp * BattleStage.Shared.HpScale + this.StageHpAdd;
            var bhpui = MonoBehaviourSingleton<BossHpUI>.Shared;
            // CO_BigBoss already initialised the UI with both bars, so only the current HP is
            // reset here before linking.
            bhpui.HpCurrent = boss2_hp;
            bhpui.Link(boss);

            boss.Hp.Init(boss2_hp);
            var tgt = new CinemachineTargetGroup.Target
            {
                weight = 1.0f,
                radius = 2,
                target = boss.transform
            };
            camTargetGroup.m_Targets[1] = tgt;
            vcam.Follow = camTargetGroup.transform;

            this.OnBattle2Began();

            // Phase two starts once the HP ratio reaches 0.6, for example at 1020 or less of 1700.
            // SpawnServant is async void and not awaited, so the fight continues while the servant
            // appears.
            yield return this.WaitUntil(() => boss.Hp.HpRatio <= 0.6f);
            b.SetPhase2();
            SpawnServant(boss);

            yield return this.WaitUntil(() => boss.Actor.IsDead);
            this.OnSmallBossClear();

            yield return bhpui.Unlink(boss);
            MonoBehaviourSingleton<BossHpUI>.Destroy();

            vcam.Follow = BattleStage.Shared.BattleCamera.cameraTarget;

            //self destruction
            if (servantMon != null && !servantMon.Actor.IsDead)
            {
                // Deals the servant's full maximum HP as damage, so it does not outlive the boss.
                servantMon.Hp.Damage(servantMon.Hp.HpMax, true);
            }

            yield return ScheduleExtension.WaitScaledSec(3.0f);
        }
        /// <summary>
        /// Null when no servant exists, after it has died, or if its AI does not implement
        /// ISakuraBossServant.
        /// </summary>
        public ISakuraBossServant BossServant
        {
            get { return servantMon?.Actor?.AiRunner as ISakuraBossServant; }
        }

        /// <summary>
        /// Slows Unity time to 0.3 while a spawn effect and three impact flashes 0.3 s apart play
        /// at a point within 1.28 units of the boss, then restores time. It instantiates the
        /// servant and waits until its AI exists, because BossServant casts that runner. Then it
        /// hooks the servant's death and tells it to follow the boss.
        /// </summary>
        async void SpawnServant(MonsterUnit boss)
        {
            BattleStage.Shared.UnityTimeScale = 0.3f;
            var mdl = runModel.servantKey.GetKeyedModel<AiActorBaseModel>();
            Vector2 pos = boss.GetWorldPosition2D() + UnityEngine.Random.insideUnitCircle * 1.28f;
            var fx_sp = Fx.NewSpawningFx(mdl.spawnFxSize, pos)
                .GetComponent<FxObject>();
            int n = 3;
            do
            {
                await Await.Seconds(0.3f); 
                n--;
                Fx.NewTransientSimple(Fx.ImpactStarA, pos);
            } while (n > 0);

            await Await.Seconds(0.3f);
            BattleStage.Shared.UnityTimeScale = 1f;

            servantMon = mdl.pathAsset.NewNow<MonsterUnit>(BattleStage.Shared.NodeObject, pos, false);
            await Await.Until(() => servantMon.Actor.IsInitialized && servantMon.Actor.AiRunner != null);
            servantMon.Hp.Died += CKnight_Hp_Died;
            BossServant.HandleFollowMe(boss.Actor);
        }

        /// <summary>
        /// Clearing the reference makes BossServant null, so combinations stop and the final
        /// self-destruction is skipped.
        /// </summary>
        void CKnight_Hp_Died(HpUnit hp)
        {
            servantMon = null;
        }
    }
}
