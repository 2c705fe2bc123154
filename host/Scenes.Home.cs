// Scene `home`: the walkable home stage (BattleStage with its vcam and clocks, the main camera with
// touch, the stage input with its background bound), the UI camera, the home UI with its top bar,
// the home runner and hero spawner, the station triggers, the event system and Master Audio.
// Serialized fields left null get their placeholders (a child named after the field).
using System;
using Chronos;
using Cinemachine;
using DarkTonic.MasterAudio;
using Evnonex;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace EvnonexHost
{
    public static partial class Scenes
    {
        public static void Home()
        {
            StageObjects();

            // VirtualPad looks the "UI" canvas up by name.
            var ui = new GameObject("UI", typeof(Canvas), typeof(HomeRootUICanvas));
            new GameObject("HomeUI", typeof(HomeUI)).transform.SetParent(ui.transform, false);
            new GameObject("HomeTopSoulUI", typeof(HomeTopSoulUI)).transform.SetParent(ui.transform, false);

            var runner = new GameObject("HomeRunner", typeof(HomeRunner)).GetComponent<HomeRunner>();
            runner.goTitle.AddComponent<AnimatorHelper>();

            new GameObject("HeroSpawner", typeof(HeroSpawner)).GetComponent<HeroSpawner>().autoSpawn = true;

            Station<ServantManagerTrigger>(new Vector2(-6f, 2f));
            Station<ServantSummonTrigger>(new Vector2(-3f, 2f));
            Station<WeaponSmithTrigger>(new Vector2(3f, 2f));
            Station<TipTrigger>(new Vector2(6f, 2f));
            // Its message node needs a text before Awake reads it, so it wakes after.
            Station<WitchSayingTrigger>(new Vector2(0f, 4f), t => t.goMessage.AddComponent<TextMeshProUGUI>());

            new GameObject("EventSystem", typeof(EventSystem));
            new GameObject("MasterAudio", typeof(MasterAudio));
        }

        /// A trigger box at pos with the station component, woken after setup has run on it.
        static void Station<T>(Vector2 pos, Action<T> setup = null) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.position = pos;
            var box = go.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(2f, 2f);
            var t = go.AddComponent<T>();
            setup?.Invoke(t);
            go.SetActive(true);
        }
    }
}
