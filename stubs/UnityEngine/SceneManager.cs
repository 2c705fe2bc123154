// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes are made by the host's scene
// builders; a load happens at the end of the current frame, as Unity's does.
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.QueueSceneLoad(sceneName, mode == LoadSceneMode.Additive); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Engine.QueueSceneLoad(sceneName, mode == LoadSceneMode.Additive); }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return Engine.UnloadScene(sceneName); }
    }
}
