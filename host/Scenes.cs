// The scenes: there are no scene files, so each scene name has the shortest code that creates its
// root objects with the game's real components, as the scene would hold them.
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
    }
}
