using System.Collections;
using Cinemachine;
using DarkTonic.MasterAudio;
using UnityAsync;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Base of the witch battles of the boss rooms: made by BossModel.runner, it takes the room's
    /// setting, camera and trigger in Init, runs the subclass's InternalRun inside the run's
    /// coroutine and closes itself when the battle is over.
    /// </summary>
    public abstract class BossBattleRunner : ClosableMonoBehaviour
    {
        /// <summary>
        /// Asset names of the morph effects, in the bundle of the big boss.
        /// </summary>
        public const string kMORPH_TO_BIG = "MORPH-TO-BIG";
        public const string kMORPH_TO_SMALL = "MORPH-TO-SMALL";

        /// <summary>
        /// HP every boss gains per stage already cleared.
        /// </summary>
        public const float kSTAGE_HP_ADD = 100f;

        /// <summary>
        /// Seconds the HP bar takes to fill when a boss shows up.
        /// </summary>
        public const float kHP_CHARGE_TIME = 1.5f;

        public BossModel Model { get; protected set; }

        protected WeaponActor hero;
        protected BattleCamera bcam;
        protected CinemachineVirtualCamera vcam;
        protected CinemachineTargetGroup camTargetGroup;
        protected BossRoomSetting roomSetting;
        protected Vector2 bossInitialPos;
        protected bool isRoomTriggered;
        protected string bundleName;
        protected int stageIndex;

        BossRoomTrigger roomtrigger;
        Scheduler.UpdateHandle handleCamSize;

        protected float StageHpAdd
        {
            get { return stageIndex * kSTAGE_HP_ADD; }
        }

        /// <summary>
        /// Runs the whole battle; the runner is closed once InternalRun has ended.
        /// </summary>
        public IEnumerator Run(BossModel model, int stage_index)
        {
            Model = model;
            stageIndex = stage_index;

            yield return InternalRun();

            Close();
        }

        protected abstract IEnumerator InternalRun();

        /// <summary>
        /// Takes the hero, the cameras and the boss room's objects, and creates the boss HP bar,
        /// hidden until a boss is shown.
        /// </summary>
        protected virtual void Init()
        {
            var stage = BattleStage.Shared;
            hero = stage.Hero;
            bcam = stage.BattleCamera;

            var room = FindObjectOfType<StageRoom>();
            vcam = room.vcam;
            roomSetting = room.GetComponentInChildren<BossRoomSetting>();
            camTargetGroup = room.GetComponentInChildren<CinemachineTargetGroup>();

            foreach (var p in room.GetComponentsInChildren<StageRoomPositionDefine>())
            {
                if (p.key == StageRoomPositionDefine.kBOSS_POSITION)
                {
                    bossInitialPos = p.transform.position;
                }
            }

            isRoomTriggered = false;
            roomtrigger = room.GetComponentInChildren<BossRoomTrigger>(true);
            roomtrigger.DidEnterHero += RoomtriggerOnDidEnterHero;
            EnableRoomTrigger(roomtrigger);

            BossHpUI.DestroyAndCreate();
        }

        /// <summary>
        /// The room holds its trigger off until the battle listens to it; it goes on once the
        /// witch's NPC stands in the room, so however early the hero walks in, she is there.
        /// </summary>
        static async void EnableRoomTrigger(BossRoomTrigger trigger)
        {
            await Await.Until(() => FindObjectOfType<NpcActor>() != null);
            trigger.gameObject.SetActive(true);
        }

        protected virtual void RoomtriggerOnDidEnterHero()
        {
            isRoomTriggered = true;
            roomtrigger = null;
        }

        protected override void DoClose()
        {
            if (roomtrigger != null)
            {
                roomtrigger.DidEnterHero -= RoomtriggerOnDidEnterHero;
            }
            roomtrigger = null;
            handleCamSize.Invalidate();

            // The boss's assets came from the big boss's bundle.
            AssetManager.Shared.UnloadBundle(bundleName);
            bundleName = null;

            Model = null;
            hero = null;
            bcam = null;
            vcam = null;
            camTargetGroup = null;
            roomSetting = null;
        }

        #region -- Battle events --

        protected void OnBattleBegan()
        {
            StartSong(SongConsts.kBOSS);
        }

        protected void OnBigBossClear()
        {
            MasterAudio.FadePlaylistToVolume(0f, 1f);
            MasterAudio.PlaySoundAndForget(SoundConsts.kCRASH);
        }

        protected void OnBattle2Began()
        {
            StartSong(SongConsts.kBOSS2);
        }

        protected void OnSmallBossClear()
        {
            MasterAudio.FadePlaylistToVolume(0f, 1f);
            MasterAudio.PlaySoundAndForget(SoundConsts.kWITCH_CLEAR);
        }

        static void StartSong(string song)
        {
            MasterAudio.PlaylistMasterVolume = 1f;
            MasterAudio.FadePlaylistToVolume(1f, 0f);
            MasterAudio.StartPlaylist(song);
        }

        #endregion

        #region -- Time --

        /// <summary>
        /// Stops the battle's time and fills the bar from empty to HpMax in unscaled time. Time
        /// stays stopped: the caller resumes it once the boss is linked.
        /// </summary>
        protected IEnumerator PauseTimeAndShowBossHpCharge(BossHpUI ui, float charge_time = kHP_CHARGE_TIME)
        {
            BattleStage.Shared.UnityTimeScale = 0f;
            StartSong(SongConsts.kBOSS_HP);

            float t = 0f;
            while (t < charge_time)
            {
                ui.HpCurrent = ui.HpMax * (t / charge_time);
                yield return null;
                t += Time.unscaledDeltaTime;
            }
            ui.HpCurrent = ui.HpMax;
        }

        protected void ResumeTime()
        {
            BattleStage.Shared.UnityTimeScale = 1f;
        }

        #endregion

        #region -- Camera --

        protected void PrepareCameraTargetGroup(int count)
        {
            camTargetGroup.m_Targets = new CinemachineTargetGroup.Target[count];
        }

        /// <summary>
        /// Puts target in slot index of the group and makes the vcam follow the group.
        /// </summary>
        protected void SetCameraTargetGroup(int index, Transform target, float radius)
        {
            camTargetGroup.m_Targets[index] = new CinemachineTargetGroup.Target
            {
                weight = 1f,
                radius = radius,
                target = target
            };
            vcam.Follow = camTargetGroup.transform;
        }

        /// <summary>
        /// Eases the vcam's orthographic size to size over time seconds; a new call takes over
        /// from the running one.
        /// </summary>
        protected void RunCamOrthoSizeSmooth(float size, float time)
        {
            ScheduleExtension.StartSchedulerUpdate(CO_CamOrthoSize(size, time), ref handleCamSize);
        }

        IEnumerator CO_CamOrthoSize(float size, float time)
        {
            var lens = new InterpolationFloat
            {
                easingFunc = Interpolate.Smoothstep,
                begin = vcam.m_Lens.OrthographicSize,
                end = size,
            };
            lens.Reset(time);
            while (!lens.IsFinished)
            {
                lens.UpdateTime(Time.deltaTime);
                vcam.m_Lens.OrthographicSize = lens.value;
                yield return null;
            }
            lens.Close();
        }

        #endregion
    }
}
