// The boss rooms (`scene-<theme>-boss`): a StageRoom of type BOSS with the boss's room setting (the
// area and corners the bosses roam, the door, the terrain the small boss breaks), the trigger that
// starts the battle, the boss's place and the camera group of the battle.
// Layout, in world units: the hero enters at the bottom (0, -7), the trigger covers the floor from
// its line at y -4.5 up, the boss stands at (0, 3), the exit is at the top (0, 8).
using System;
using System.Collections.Generic;
using System.Reflection;
using Cinemachine;
using Evnonex;
using UnityEngine;

namespace EvnonexHost
{
    public static partial class Scenes
    {
        public static void BossRoom(string sceneName)
        {
            BossRoom(sceneName, CurrentBossKey());
        }

        /// The boss room as the scene of the boss bossKey (a BossModel key).
        public static void BossRoom(string sceneName, string bossKey)
        {
            var root = new GameObject("StageRoom");
            root.SetActive(false);
            var room = root.AddComponent<StageRoom>();
            room.roomType = RoomTypes.BOSS;
            room.nodeEnter.position = new Vector3(0f, -7f, 0f);
            room.goEnterGate.transform.position = new Vector3(0f, -9f, 0f);
            Terrain(room.goEnterGate, new Vector2(4f, 1f));
            room.exitGate.transform.position = new Vector3(0f, 8f, 0f);
            TriggerBox(room.exitGate.gameObject, new Vector2(2f, 1f));

            var trigger = new GameObject("BossRoomTrigger");
            trigger.transform.SetParent(root.transform, false);
            trigger.transform.position = new Vector3(0f, 1.5f, 0f);
            TriggerBox(trigger, new Vector2(12f, 12f));
            trigger.AddComponent<BossRoomTrigger>();

            var pos = new GameObject("BOSS-POSITION");
            pos.transform.SetParent(root.transform, false);
            pos.transform.position = new Vector3(0f, 3f, 0f);
            pos.AddComponent<StageRoomPositionDefine>().key = StageRoomPositionDefine.kBOSS_POSITION;

            new GameObject("CamTargetGroup", typeof(CinemachineTargetGroup)).transform.SetParent(root.transform, false);

            string runner = bossKey.GetKeyedModel<BossModel>().runner.classType.ClassType.Name;
            Type type = typeof(BossRoomSetting).Assembly.GetType("Evnonex." + runner.Replace("WitchBattle", "BossRoomSetting"), true);
            var go = new GameObject(type.Name);
            go.transform.SetParent(root.transform, false);
            go.SetActive(false);
            var setting = (BossRoomSetting)go.AddComponent(type);
            setting.center.isTrigger = true;
            setting.center.size = new Vector2(10f, 6f);
            var corners = new List<CircleCollider2D>();
            foreach (var p in new[] { new Vector2(-5f, 3f), new Vector2(5f, 3f), new Vector2(-5f, -2f), new Vector2(5f, -2f) })
            {
                var corner = new GameObject("corner");
                corner.transform.SetParent(go.transform, false);
                corner.transform.position = p;
                var circle = corner.AddComponent<CircleCollider2D>();
                circle.isTrigger = true;
                circle.radius = 1f;
                corners.Add(circle);
            }
            setting.corners = corners.ToArray();
            setting.goDoor.transform.position = new Vector3(0f, -5.5f, 0f);
            Terrain(setting.goDoor, new Vector2(12f, 1f));
            if (setting is GreyBossRoomSetting grey)
            {
                grey.posWhite.position = new Vector3(-3f, 2f, 0f);
                grey.posBlack.position = new Vector3(3f, 2f, 0f);
            }

            // Two pillars beside the boss, broken when the small boss has morphed in.
            var floor = new GameObject("TerrainDestroyer", typeof(TerrainDestroyer));
            floor.transform.SetParent(go.transform, false);
            foreach (float x in new[] { -3f, 3f })
            {
                var pillar = new GameObject("pillar");
                pillar.transform.SetParent(floor.transform, false);
                pillar.transform.position = new Vector3(x, 0f, 0f);
                Terrain(pillar, new Vector2(1f, 1f));
            }

            go.SetActive(true);
            root.SetActive(true);
        }

        /// The boss of the run's stage: every boss fights in its theme's boss room, and the boss
        /// AIs take the room's setting by their own type, so the room holds the setting of the
        /// boss it is loaded for. BattleRunComposer keeps its bosses to itself.
        static string CurrentBossKey()
        {
            var brc = BattleRunComposer.Shared;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            var bosses = (List<BossModel>)typeof(BattleRunComposer).GetField("bossModels", flags).GetValue(brc);
            int stage = (int)typeof(BattleRunComposer).GetField("stageIndex", flags).GetValue(brc);
            return bosses[stage].GetDbKey();
        }

        static void TriggerBox(GameObject go, Vector2 size)
        {
            var box = go.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = size;
        }

        static void Terrain(GameObject go, Vector2 size)
        {
            go.layer = CommonConsts.kLAYER_TERRAIN;
            go.AddComponent<BoxCollider2D>().size = size;
        }
    }
}
