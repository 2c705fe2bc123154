using Cinemachine;
using UnityAsync;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// The root of a room scene. On start it becomes the run's active room, gives the room's vcam
    /// the battle camera target, resets the stage for the new room and spawns the hero anew at
    /// nodeEnter; its waves are the children of nodeWaves, each with the spawners under it.
    /// </summary>
    public class StageRoom : ClosableMonoBehaviour
    {
        public RoomTypes roomType;
        public Transform nodeObject;
        public Transform nodeEnter;
        public Transform nodeWaves;
        public GameObject goEnterGate;
        public StageRoomGate exitGate;
        public CinemachineVirtualCamera vcam;
        public CinemachineVirtualCamera vcamSub;

        public RoomWaveDefine[] Waves { get; protected set; }

        protected override void Awake()
        {
            base.Awake();
            goEnterGate.SetActive(false);
            exitGate.gameObject.SetActive(false);
            // A boss room's trigger stays off until its battle runner listens and the witch is in.
            GetComponentInChildren<BossRoomTrigger>()?.gameObject.SetActive(false);
        }

        protected override void DoClose()
        {
            Waves = null;
            nodeObject = nodeEnter = nodeWaves = null;
            goEnterGate = null;
            exitGate = null;
            vcam = vcamSub = null;
        }

        private async void Start()
        {
            if (BattleRunComposer.Shared != null) {
                BattleRunComposer.Shared.ActiveRoom = this;
            }

            await Await.Until(() => BattleStage.IsReady);

            Waves = new RoomWaveDefine[nodeWaves.childCount];
            for (int i = 0; i < Waves.Length; i++) {
                var node = nodeWaves.GetChild(i);
                Waves[i] = new RoomWaveDefine { node = node, spawners = node.GetComponentsInChildren<MonsterDelegateSpawner>(true) };
            }

            var stage = BattleStage.Shared;
            vcam.Follow = stage.BattleCamera.cameraTarget;
            vcam.MoveToTopOfPrioritySubqueue();

            // The hero comes into the room anew at nodeEnter, with the touch input of the room:
            // its state goes over in the battle hero context, and its servants come along.
            stage.SnapshotHeroAndDestroy();
            await Await.Until(() => AiHero.PlayerHeroAi.Shared == null);
            stage.OnRoomReset();
            var ud = VKGameSystem.Shared.userData;
            await stage.SpawnHero(nodeEnter.position, ud.RaidActiveHeroInstanceKey);
            foreach (var im in ud.GetBattleActiveInstancedServantModels()) {
                stage.SpawnServant(nodeEnter.position, im);
            }

            IsInitialized = true;
        }

        /// <summary>
        /// Closes the way back once the hero is inside.
        /// </summary>
        public void ActivateEnterGate()
        {
            goEnterGate.SetActive(true);
        }

        public StageRoomGate OpenGate()
        {
            exitGate.Open();
            return exitGate;
        }
    }
}
