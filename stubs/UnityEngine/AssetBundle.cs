// Stand-in for UnityEngine.AssetBundle and AssetBundleManifest (Unity engine): a bundle is a folder
// StreamingAssets/AB/<bundle>/ holding its assets in the forms Resources holds them, keyed by asset
// name (a bundle with no folder is empty: its assets load as null); the scene of a bundle
// is the scene built under the bundle's name. Async loads complete on a later frame. The manifest
// lists the bundle folders beside the manifest bundle; a bundle names the bundles it depends on in
// an optional deps.json (a JSON array of bundle names).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundle : Object
    {
        readonly string folder;

        AssetBundle(string path)
        {
            folder = path;
            name = Path.GetFileName(path);
        }

        public static AssetBundle LoadFromFile(string path) { return new AssetBundle(path); }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            Engine.Schedule(() => true, () =>
            {
                request.assetBundle = LoadFromFile(path);
                request.Complete();
            });
            return request;
        }

        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

        public Object LoadAsset(string name, Type type)
        {
            if (typeof(AssetBundleManifest).IsAssignableFrom(type))
            {
                return new AssetBundleManifest(Path.GetDirectoryName(folder)) { name = name };
            }
            return Resources.LoadFrom(folder, name, type);
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var request = new AssetBundleRequest { asset = LoadAsset(name, type) };
            Engine.Schedule(() => true, request.Complete);
            return request;
        }

        public string[] GetAllScenePaths()
        {
            return Engine.SceneBuilders.ContainsKey(name) ? new[] { name } : new string[0];
        }

        /// The bundle is gone; the assets loaded from it stay, as with Unload(false), the game's only use.
        public void Unload(bool unloadAllLoadedObjects)
        {
            destroyed = true;
        }
    }

    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, string[]> dependencies = new Dictionary<string, string[]>();

        internal AssetBundleManifest(string root)
        {
            if (!Directory.Exists(root)) { return; }
            foreach (string dir in Directory.GetDirectories(root))
            {
                string deps = Path.Combine(dir, "deps.json");
                dependencies[Path.GetFileName(dir)] = File.Exists(deps) ? JsonConvert.DeserializeObject<string[]>(File.ReadAllText(deps)) : new string[0];
            }
        }

        /// The bundle's dependencies, direct and indirect.
        public string[] GetAllDependencies(string assetBundleName)
        {
            var all = new List<string>();
            Collect(assetBundleName, all);
            return all.ToArray();
        }

        void Collect(string bundle, List<string> all)
        {
            if (!dependencies.TryGetValue(bundle, out string[] direct)) { return; }
            foreach (string d in direct)
            {
                if (all.Contains(d)) { continue; }
                all.Add(d);
                Collect(d, all);
            }
        }
    }
}
