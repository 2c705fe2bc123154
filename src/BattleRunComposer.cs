/*
 * Drives one whole battle run as a chain of scheduler coroutines. Start picks a boss for every
 * stage, starts CO_Update, and only then waits for BattleStage to be ready before initialising
 * RaidRunContext. CO_Update builds each stage's room list and monster pool and hands it to
 * CO_RunStage. CO_RunStage loads rooms additively one after another and runs either the wave loop
 * or the boss runner, depending on the room's type. When stageIndex has passed the last boss, the
 * clear scene is loaded. Hero death runs a separate coroutine that ends in the home scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Evnonex.AiHero;
using Sirenix.OdinInspector;
using UnityAsync;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Evnonex {
    public class BattleRunComposer : SerializedMonoBehaviour {

        /// <summary>
        /// The single live instance. Awake throws if a second composer is created, and OnDestroy
        /// clears this field only while it still points to the object being destroyed.
        /// </summary>
        private static BattleRunComposer shared;
        /// <summary>
        /// Holds one boss per stage. CO_RunRoomBoss indexes it by stageIndex, and its Count also
        /// decides when IsGameCleared becomes true.
        /// </summary>
        private readonly List<BossModel> bossModels = new List<BossModel>();


        public const string kSAKURA_BOSS_KEY = "SAKURA@BOSS";
        public const string kWING_BOSS_KEY = "WING@BOSS";
        public const string kNEEDLE_BOSS_KEY = "NEEDLE@BOSS";
        public const string kSNAKE_BOSS_KEY = "SNAKE@BOSS";
        public const string kUNICORN_BOSS_KEY = "UNICORN@BOSS";
        private const string kBOSS_ROOM_NAME = "BOSS";


        /// <summary>
        /// Pool shuffled by BuildRunBosses. The grey boss is not in this list; it is always
        /// appended after the shuffled picks.
        /// </summary>
        private static readonly string[] bossKeyes = new string[] {
            kSAKURA_BOSS_KEY,
            kWING_BOSS_KEY,
            kNEEDLE_BOSS_KEY,
            kSNAKE_BOSS_KEY,
            kUNICORN_BOSS_KEY,
        };


        /// <summary>
        /// The room theme of each stage, indexed by stageIndex; CurrentStageTheme reads it.
        /// </summary>
        private static readonly StageThemeTypes[] stageSequence = new StageThemeTypes[] {
            StageThemeTypes.CFOREST, StageThemeTypes.RWORKSHOP, StageThemeTypes.CFOREST,
            StageThemeTypes.RWORKSHOP, StageThemeTypes.CFOREST, StageThemeTypes.RWORKSHOP
        };

        /// <summary>
        /// Number of normal rooms per stage, indexed by stageIndex. BuildStage adds one boss room
        /// after them, so stage 0 has 4 + 1 = 5 rooms.
        /// </summary>
        private static readonly int[] stageRoomCounts = new int[] {
            4, 6, 8, 8, 8, 8
        };



        /// <summary>
        /// Only CO_Update advances this, once per finished stage. It indexes stageSequence,
        /// stageRoomCounts and bossModels together.
        /// </summary>
        private int stageIndex = 0;
        private List<StageRoomData> stageRooms;
        private List<AiActorBaseModel> stageMonsters;
        /// <summary>
        /// Position in stageRooms of the room to load next. BuildStage resets it to 0, and
        /// CO_RunStage increments it after every non-boss room.
        /// </summary>
        private int roomIndex = 0;
        /// <summary>
        /// LoadSceneAsync reports the loaded scene's path here, and LoadNextRoom uses it to unload
        /// that room. scenePath is the matching bundle path, which is released right after the
        /// scene is unloaded.
        /// </summary>
        private string roomScenePath;
        private AssetPath scenePath;
        private Scheduler.UpdateHandle routineUpdate;
        /// <summary>
        /// Keeps consecutive normal rooms from restarting the battle playlist. The boss room clears
        /// it, so the first normal room of the next stage starts the playlist again.
        /// </summary>
        private bool isBGM;
        /// <summary>
        /// Not set to true anywhere in this class. CO_RunRoomBoss resets it before the boss runs
        /// and again after waiting for it.
        /// </summary>
        public bool isBossDead;


        public static BattleRunComposer Shared {
            get { return shared; }
        }


        /// <summary>
        /// Adds the mortal to the current room's runner. The call is ignored when there is no
        /// composer, no mortal, or no runner, as is the case between rooms after RoomMortals has
        /// been set to null.
        /// </summary>
        public static void AddRoomMortal(IMortal m) {
            if (shared == null || m == null || shared.RoomMortals == null) {
                return;
            }
            shared.RoomMortals.Add(m);
        }


        private void Awake() {
            if (shared != null) {
                throw KyExtension.Exception("이미 인스턴스가 존재하고 있음");
            }
            shared = this;
        }


        /// <summary>
        /// Tears down both run contexts and invalidates both scheduler handles, so neither the run
        /// loop nor the death sequence keeps running after the composer is gone.
        /// </summary>
        private void OnDestroy() {
            BattleHeroContext.Destroy();
            RaidRunContext.Destroy();
            routineUpdate.Invalidate();
            handleDying.Invalidate();
            if (shared == this)
                shared = null;
        }


        /// <summary>
        /// BuildRunBosses must run before CO_Update starts, because the stage loop reads bossModels
        /// right away. IsInitialized is only set after BattleStage is ready and RaidRunContext has
        /// been initialised.
        /// </summary>
        IEnumerator Start() {
            BuildRunBosses();
            ScheduleExtension.StartSchedulerUpdate(CO_Update(), ref routineUpdate);
            if (!BattleStage.IsReady) {
                yield return this.WaitUntil(()=> {
                    return BattleStage.IsReady;
                });
            }
            RaidRunContext.Shared.Init();
            IsInitialized = true;
        }

        public bool IsInitialized {
            get;
            protected set;
        }


        /// <summary>
        /// With 6 entries in stageSequence and 5 keys, k is 5. All five shuffled keys are used, and
        /// the grey boss becomes the sixth entry, so there is one boss for each stage theme.
        /// </summary>
        private void BuildRunBosses() {
            var keys = new List<string>(bossKeyes);
            keys.Shuffle();

            bossModels.Clear();
            int k = Mathf.Min(stageSequence.Length, bossKeyes.Length);
            for (int i = 0; i < k; i++) {
                var model = keys[i].GetKeyedModel<BossModel>();
                bossModels.Add(model);
            }
            bossModels.Add("GREY@BOSS".GetKeyedModel<BossModel>());
        }


        /// <summary>
        /// True on the final boss index, which is 5 when there are six bosses.
        /// </summary>
        private bool IsGreyWitchStage {
            get { return stageIndex == bossModels.LastIndex(); }
        }


        /// <summary>
        /// Turns true once stageIndex has moved past the final boss; with six bosses that happens
        /// when it reaches 6.
        /// </summary>
        private bool IsGameCleared {
            get { return stageIndex >= bossModels.Count; }
        }


        /// <summary>
        /// Read only while a stage is being built or run. Once the run is cleared, stageIndex
        /// equals stageSequence.Length.
        /// </summary>
        public StageThemeTypes CurrentStageTheme {
            get { return stageSequence[stageIndex]; }
        }


        /// <summary>
        /// Includes the trailing boss room. stageRooms is only assigned by BuildStage.
        /// </summary>
        public int StageRoomCount {
            get { return stageRooms.Count; }
        }


        public int CurrentStageRoomIndex {
            get { return roomIndex; }
        }


        /// <summary>
        /// Copies the theme's room entries into a new list before shuffling, so the shared room
        /// table keeps its order. It then takes size normal rooms from that list and adds the boss
        /// room last.
        /// </summary>
        private void BuildStage() {
            var theme = CurrentStageTheme;
            var rp = VkDB.roomTable.themeMap[theme];
            var rpool = new List<RoomTableData>();

            foreach (var i in rp)
                rpool.Add(i);
            rpool.Shuffle();


            int size = stageRoomCounts[stageIndex];
            // The extra capacity slot is for the boss room appended after the loop.
            stageRooms = new List<StageRoomData>(size+1);
            for (int i = 0; i < size; i++) {
                var rp2 = rpool[i.WrapIndex(rpool.Count)];
                var tmp = new StageRoomData();
                // A room named "a1" in theme CFOREST produces "scene-cforest-a1". The boss room
                // below becomes "scene-cforest-boss".
                tmp.path = string.Format("scene-{0}-{1}", theme, rp2.name).ToLower();
                stageRooms.Add(tmp);
            }
            {
                var tmp = new StageRoomData();
                tmp.path = string.Format("scene-{0}-{1}", theme, kBOSS_ROOM_NAME).ToLower();
                stageRooms.Add(tmp);
            }

            // The monster group key is 1-based: stage 0 reads "S1@MSG" and stage 5 reads "S6@MSG".
            var msg = string.Format("S{0}@MSG", stageIndex + 1).GetKeyedModel<MonsterStageGroupModel>();
            stageMonsters = new List<AiActorBaseModel>();
            foreach (var k in msg.monsterkeys) {
                var m = k.GetKeyedModel<AiActorBaseModel>();
                stageMonsters.Add(m);
            }

            roomIndex = 0;
        }


        public StageRoom ActiveRoom { get; set; }


        /// <summary>
        /// The previous scene is unloaded before its bundle is released, and only then are unused
        /// assets freed. This method never assigns ActiveRoom, which is why CO_RunStage waits for
        /// it to become non-null after the new scene loads.
        /// </summary>
        IEnumerator LoadNextRoom() {
            if (ActiveRoom != null) {
                if (roomScenePath != null) {
                    var unload = SceneManager.UnloadSceneAsync(roomScenePath);
                    yield return unload;
                    AssetManager.Shared.UnloadBundle(scenePath.BundleNameHash);
                    scenePath = null;
                    yield return Resources.UnloadUnusedAssets();
                }
                ActiveRoom = null;
            }


            // The room is chosen by roomIndex. The string path is assigned straight to the
            // AssetPath field.
            var rdata = stageRooms[roomIndex];
            scenePath = rdata.path;
            var op = scenePath.LoadAssetAsync<Object>();
            yield return this.WaitUntil(()=> {
                return op.isDone;
            });

            // The room is loaded additively so the composer's own scene stays loaded. The out
            // parameter stores the scene path that the next call will unload.
            yield return op.bundle.LoadSceneAsync(out roomScenePath,loadSceneMode:LoadSceneMode.Additive);

            yield break;
        }


        /// <summary>
        /// Sets up the raid hero stats once, then runs the stages in order. Every BuildStage call
        /// is followed by a full CO_RunStage before stageIndex advances.
        /// </summary>
        IEnumerator CO_Update() {
            BattleHeroContext.Shared.StatSetupRaidActiveModel();


            while (!IsGameCleared) {
                BuildStage();

                yield return CO_RunStage();


                stageIndex += 1;
            }
            
            // The coroutine invalidates its own handle before switching to the clear scene.
            routineUpdate.Invalidate();
            
            RaidRunContext.Shared.OnGameClear();
            SceneManager.LoadScene("clear");
            yield break;
        }


        /// <summary>
        /// Loops over rooms until a boss room finishes, then returns to CO_Update. After the boss
        /// room it leaves roomIndex unchanged, because BuildStage resets it for the next stage.
        /// </summary>
        IEnumerator CO_RunStage() {
            while (true) {
                StageFader.Shared.FadeOut();

                KyExtension.DWarning("[LOAD NEXT ROOM]");

                yield return LoadNextRoom();
                // The first wait is for the new room to register as ActiveRoom, and the second is
                // for that room to finish its own initialisation.
                yield return this.WaitUntil(()=> {
                    return ActiveRoom != null;
                });
                yield return this.WaitUntil(()=> {
                    return ActiveRoom.IsInitialized;
                });

                StageFader.Shared.FadeIn();
                // The half second is scaled time, so it stretches when the game's time scale is
                // lowered.
                yield return ScheduleExtension.WaitScaledSec(0.5f);
                ActiveRoom.ActivateEnterGate();

                KyExtension.DWarning("[LOAD NEXT ROOM FINISHED");



                // A room type other than NORMAL or BOSS runs nothing; the loop simply moves on to
                // the next room index.
                var rt = ActiveRoom.roomType;
                switch (rt) {
                    case RoomTypes.NORMAL: yield return CO_RunRoomNormal(); break;
                    case RoomTypes.BOSS: yield return CO_RunRoomBoss(); yield break;
                }

                roomIndex += 1;
            }
        }


        /// <summary>
        /// The mortal runner for the current room only. Each room run replaces it, and it is null
        /// between rooms.
        /// </summary>
        public MortalRunner RoomMortals { get; protected set; }


        /// <summary>
        /// Starts the battle playlist if needed, then opens a fresh mortal runner. Waves run
        /// strictly one after another, with one scaled second between them. After the reward chest
        /// and the wait for the mortal count to reach zero, it opens the exit gate and cleans the
        /// room up once the hero has entered.
        /// </summary>
        IEnumerator CO_RunRoomNormal() {
            // 맵 브금 시작
            MasterAudio.PlaylistMasterVolume = 1;
            if (!isBGM) {
                MasterAudio.FadePlaylistToVolume(1, 0.0f);
                MasterAudio.StartPlaylist("battle");
                isBGM = true;
            }

            // Any runner left from the previous room is closed before the new one replaces it.
            RoomMortals?.Close();
            RoomMortals = new MortalRunner();
            RoomMortals.Run();

            int max_waves = ActiveRoom.Waves.Length;
            for (int idx = 0; idx < max_waves; idx++) {
                yield return CO_RunRoomWave(idx);
                yield return ScheduleExtension.WaitScaledSec(1);
            }


            BattleStage.Shared.SpawnNormalRoomRewardChest();
            // An unscaled wait, so the three seconds pass in real time whatever the time scale is.
            yield return ScheduleExtension.WaitUnscaledSec(3);


            // Waits until every mortal registered through AddRoomMortal has left the runner, then
            // drops the runner so later registrations are ignored.
            yield return this.WaitUntil(()=> {
                return RoomMortals.Count <= 0;
            });
            RoomMortals.Close(); RoomMortals = null;


            // 힐 비활성화
            PlayerHeroAi.Shared.StopEnduranceRecover();


            RaidRunContext.Shared.OnRoomClear();
            // RoomCleanup only runs after the hero has walked through the gate.
            var gate = ActiveRoom.OpenGate();
            yield return this.WaitUntil(()=> {
                return gate.HasEntered;
            });
            BattleStage.Shared.RoomCleanup();
        }


        /// <summary>
        /// Fades the playlist out over one second and clears isBGM, so the next normal room starts
        /// music again. Unlike a normal room, this path calls neither OnRoomClear nor RoomCleanup
        /// before the stage ends.
        /// </summary>
        IEnumerator CO_RunRoomBoss() {
            // 보스 브금 시작
            MasterAudio.FadePlaylistToVolume(0, 1f);
            isBGM = false;

            RoomMortals?.Close();
            RoomMortals = new MortalRunner();
            RoomMortals.Run();


            isBossDead = false;

            // Boss order follows the shuffled bossModels. The runner also receives stageIndex.
            var boss_model = bossModels[stageIndex];
            var runner = boss_model.runner.New();
            yield return runner.Run(boss_model, stageIndex);

            // The boss runner returning is not enough; the room also waits until isBossDead is
            // raised.
            yield return this.WaitUntil(() => isBossDead);
            isBossDead = false;

            RaidRunContext.Shared.OnKilledBoss(boss_model);

            // 힐 비활성화
            PlayerHeroAi.Shared.StopEnduranceRecover();

            BattleStage.Shared.SpawnBossRoomRewardChest();
            yield return ScheduleExtension.WaitUnscaledSec(3);


            yield return this.WaitUntil(()=> {
                return RoomMortals.Count <= 0;
            });
            RoomMortals.Close();
            RoomMortals = null;



            var gate = ActiveRoom.OpenGate();
            yield return this.WaitUntil(()=> {
                return gate.HasEntered;
            });
        }


        /// <summary>
        /// Spawners with the same type share one randomly drawn model within a wave. For example,
        /// types 1, 1 and 2 produce two random picks. The wave waits until all spawn tasks
        /// complete, and then until the world holds no monsters.
        /// </summary>
        IEnumerator CO_RunRoomWave(int index) {
            var wave = ActiveRoom.Waves[index];

            var map = new Dictionary<int, AiActorBaseModel>();
            var tasks = new List<System.Threading.Tasks.Task<MonsterUnit>>();

            for (int i = 0; i < wave.spawners.Length; i++) {
                var item = wave.spawners[i];

                AiActorBaseModel bmodel;

                if (!map.TryGetValue(item.type, out bmodel)) {
                    bmodel = stageMonsters.GetRandom();
                    map.Add(item.type, bmodel);
                }

                tasks.Add(item.SpawnMonster(bmodel));
            }

            yield return this.WaitTaskWhenAll(tasks);


            var world = BattleStage.Shared.World;
            yield return this.WaitUntil(()=> {
                return world.MonsterCount <= 0;
            });
        }


        /// <summary>
        /// Starts the death sequence on its own handle, separate from the run loop.
        /// </summary>
        public void OnHeroDied() {
            ScheduleExtension.StartSchedulerUpdate(CO_HeroDying(), ref handleDying);
        }


        Scheduler.UpdateHandle handleDying;
        

        /// <summary>
        /// Slows time to 0.2 while the death banner shows for three real seconds, then freezes time
        /// at 0 and shows the result panel. It waits for the continue click, and restores the
        /// playlist volume to 1 before loading the home scene.
        /// </summary>
        IEnumerator CO_HeroDying() {
            MasterAudio.FadePlaylistToVolume(0, 0.5f);
            MasterAudio.PlaySoundAndForget("Lose");


            BattleStage.Shared.UnityTimeScale = 0.2f;
            HeroDiedUI.Shared.Show();
            yield return ScheduleExtension.WaitUnscaledSec(3);

            HeroDiedUI.Shared.Hide();
            BattleStage.Shared.UnityTimeScale = 0;

            var res = BattleRunResultUI.New();
            res.ShowResult();
            RaidRunContext.Shared.OnGameOver();
            yield return this.WaitUntil(()=> {
                return BattleRunResultUI.Shared.IsContinueClicked;
            });

            MasterAudio.StopPlaylist();
            MasterAudio.FadePlaylistToVolume(1, 0);
            SceneManager.LoadScene("home");
            handleDying.Invalidate();
        }
    }
}
