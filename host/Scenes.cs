// The scenes: there are no scene files, so each scene name has the shortest code that creates its
// root objects with the game's real components, as the scene would hold them.
using Chronos;
using Cinemachine;
using Evnonex;
using UnityEngine;
using UnityEngine.StandIn;

namespace EvnonexHost
{
    public static partial class Scenes
    {
        public static void Register()
        {
            Engine.SceneBuilders["home"] = Home;
            Engine.SceneBuilders["battle-root"] = BattleRoot;
            Engine.SceneBuilders["clear"] = Clear;
            foreach (string name in kROOM_SCENES)
            {
                string scene = name;
                Engine.SceneBuilders[scene] = () => Room(scene);
            }
        }

        /// What home and battle-root share: the stage with its vcam and clocks, the main camera with
        /// touch, the stage input with its background bound, and the UI camera.
        static void StageObjects()
        {
            var stage = new GameObject("BattleStage", typeof(BattleStage));
            new GameObject("CM vcam", typeof(CinemachineVirtualCamera)).transform.SetParent(stage.transform, false);
            var keeper = new GameObject("Timekeeper", typeof(Timekeeper));
            keeper.transform.SetParent(stage.transform, false);
            Clock(keeper, "Stage", "");
            Clock(keeper, "World", "Stage");
            Clock(keeper, "Hero", "Stage");

            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.transform.position = new Vector3(0f, 0f, -10f);
            cam.AddComponent<Camera>();
            cam.AddComponent<CinemachineBrain>();
            cam.AddComponent<CameraTouchHelper>();

            var input = new GameObject("StageInput", typeof(StageInput), typeof(CameraFollow));
            var bound = new GameObject("BackgroundBound") { layer = CommonConsts.kLAYER_UI_CUSTOM };
            bound.transform.SetParent(input.transform, false);
            // Wider than any view of the stage, so every touch lands on it.
            bound.AddComponent<BoxCollider2D>().size = new Vector2(100f, 60f);

            new GameObject("UiCamera", typeof(Camera), typeof(UiCamera));
        }

        static void Clock(GameObject keeper, string key, string parent_key)
        {
            var c = keeper.AddComponent<GlobalClock>();
            c.key = key;
            c.parentKey = parent_key;
        }
    }
}
