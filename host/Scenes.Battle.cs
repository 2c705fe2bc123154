// Scenes of the battle run: `battle-root` (the stage with its vcam and clocks, the main camera with
// touch, the stage input, the UI camera and canvas, the run composer, the hero-died cover, the
// fader, the hero spawner and the BattleUI prefab), `clear` (the clear runner showing the hero),
// and the room scenes `scene-<theme>-<room>` that BattleRunComposer loads additively from their
// bundles: a StageRoom with its waves of spawners, gates, vcams and object node (the boss rooms are
// built by BossRoom, Scenes.Boss.cs). Serialized fields left null get their placeholders (a child
// named after the field).
using Cinemachine;
using DarkTonic.MasterAudio;
using Evnonex;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace EvnonexHost
{
    public static partial class Scenes
    {
        /// Where the hero enters a room.
        static readonly Vector2 kROOM_ENTER = new Vector2(0f, -4f);

        /// The room scenes, by the themes and rooms of the room table: its normal rooms and the
        /// boss room of each theme.
        public static readonly string[] kROOM_SCENES = {
            "scene-cforest-room1", "scene-cforest-room2", "scene-cforest-boss",
            "scene-rworkshop-room1", "scene-rworkshop-room2", "scene-rworkshop-boss",
        };

        public static void BattleRoot()
        {
            StageObjects();

            // VirtualPad looks the "UI" canvas up by name.
            var ui = new GameObject("UI", typeof(Canvas));
            new GameObject("StageFader", typeof(StageFader)).transform.SetParent(ui.transform, false);
            new GameObject("HeroDiedUI", typeof(Animator), typeof(AnimatorHelper), typeof(HeroDiedUI)).transform.SetParent(ui.transform, false);
            Object.Instantiate(Resources.Load<GameObject>("UI/Battle/BattleUI")).name = "BattleUI";

            new GameObject("BattleRunComposer", typeof(BattleRunComposer));
            // Each room spawns the hero at its entrance; the spawner only follows a change of hero.
            new GameObject("HeroSpawner", typeof(HeroSpawner));

            new GameObject("EventSystem", typeof(EventSystem));
            new GameObject("MasterAudio", typeof(MasterAudio));
        }

        /// The clear scene holds the hero it shows, a display copy of the hero unit.
        public static void Clear()
        {
            new GameObject("UiCamera", typeof(Camera), typeof(UiCamera));
            var runner = new GameObject("ClearRunner");
            var hero = Object.Instantiate(Resources.Load<GameObject>("Unit/HERO"), runner.transform);
            hero.name = "hero";
            runner.AddComponent<ClearRunner>();

            new GameObject("EventSystem", typeof(EventSystem));
            new GameObject("MasterAudio", typeof(MasterAudio));
        }

        /// A room scene `scene-<theme>-<room>`: the hero enters at the bottom, the exit gate is at
        /// the top. room1 has one wave of two spawners of one kind, room2 two waves (two kinds,
        /// then three spawners); `scene-<theme>-boss` is the boss room of the stage's boss.
        public static void Room(string sceneName)
        {
            string room_name = sceneName.Substring(sceneName.LastIndexOf('-') + 1);
            if (room_name == "boss") {
                BossRoom(sceneName);
                return;
            }

            var go = new GameObject(sceneName);
            go.SetActive(false);
            var room = go.AddComponent<StageRoom>();
            room.roomType = RoomTypes.NORMAL;
            room.nodeEnter.position = kROOM_ENTER;

            // The way back, shut once the hero is in.
            room.goEnterGate.transform.position = kROOM_ENTER + new Vector2(0f, -2f);
            Terrain(room.goEnterGate, new Vector2(6f, 1f));
            room.exitGate.transform.position = new Vector2(0f, 6f);
            TriggerBox(room.exitGate.gameObject, new Vector2(4f, 1f));

            if (room_name == "room1") {
                Wave(room, new Vector2(-3f, 2f), 0, new Vector2(3f, 2f), 0);
            }
            else {
                Wave(room, new Vector2(-3f, 2f), 0, new Vector2(3f, 2f), 1);
                Wave(room, new Vector2(-4f, 3f), 0, new Vector2(0f, 4f), 1, new Vector2(4f, 3f), 0);
            }
            go.SetActive(true);
        }

        /// A wave node under nodeWaves with a spawner per (position, type) pair.
        static void Wave(StageRoom room, params object[] spawners)
        {
            var wave = new GameObject("wave" + (room.nodeWaves.childCount + 1));
            wave.transform.SetParent(room.nodeWaves, false);
            for (int i = 0; i < spawners.Length; i += 2) {
                var s = new GameObject("spawner" + (i / 2 + 1));
                s.transform.SetParent(wave.transform, false);
                s.transform.position = (Vector2)spawners[i];
                s.AddComponent<MonsterDelegateSpawner>().type = (int)spawners[i + 1];
            }
        }
    }
}
