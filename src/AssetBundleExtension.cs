using UnityEngine;
using UnityEngine.SceneManagement;

namespace Evnonex
{
    public static class AssetBundleExtension
    {
        /// <summary>
        /// Loads the scene a scene bundle holds; its path is what UnloadSceneAsync takes later.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(this AssetBundle bundle, out string scene_path, LoadSceneMode loadSceneMode = LoadSceneMode.Single)
        {
            scene_path = bundle.GetAllScenePaths()[0];
            return SceneManager.LoadSceneAsync(scene_path, loadSceneMode);
        }
    }
}
