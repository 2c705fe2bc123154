// Stand-in for UnityEngine.Resources and TextAsset (Unity engine): Unity's Assets/Resources is the
// Resources folder next to the program. "DB/x" reads DB/x.json (or .txt/.bytes) as a TextAsset; a
// ScriptableObject is a .json file whose fields fill it; a GameObject is a prefab file
// (<path>.prefab.json), and a prefab with no file loads as null.
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text { get { return Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        static string FindFile(string root, string path, params string[] extensions)
        {
            foreach (string ext in extensions)
            {
                string file = Path.Combine(root, path + ext);
                if (File.Exists(file)) { return file; }
            }
            return null;
        }

        public static Object Load(string path) { return Load(path, typeof(TextAsset)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type type) { return LoadFrom(Root, path, type); }

        /// Loads from a folder laid out as Resources is (an asset bundle's folder too).
        internal static Object LoadFrom(string root, string path, Type type)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = Prefabs.Load(Path.Combine(root, path), FindFile(root, path, ".prefab.json"));
                return type == typeof(GameObject) || prefab == null ? (Object)prefab : prefab.GetComponent(type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                string file = FindFile(root, path, ".json", ".asset.json");
                if (file == null) { return null; }
                string json = File.ReadAllText(file);
                // An asset of a subclass of the requested type names it with "$type" (e.g. a
                // timeline loaded as a PlayableAsset), as a Unity asset file knows its own class.
                Type assetType = type;
                if (Newtonsoft.Json.Linq.JObject.Parse(json)["$type"] is Newtonsoft.Json.Linq.JValue named)
                {
                    Type t = Type.GetType((string)named, false) ?? Prefabs.FindType(((string)named).Split(',')[0].Trim());
                    if (t != null && type.IsAssignableFrom(t)) { assetType = t; }
                }
                ScriptableObject so = ScriptableObject.CreateInstance(assetType);
                so.name = Path.GetFileName(path);
                JsonConvert.PopulateObject(json, so, Prefabs.JsonSettings);
                return so;
            }
            string text = FindFile(root, path, ".json", ".txt", ".bytes", ".csv", ".xml", "");
            if (text == null) { return null; }
            return new TextAsset(File.ReadAllBytes(text)) { name = Path.GetFileName(path) };
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            var request = new ResourceRequest { asset = Load<T>(path) };
            Engine.Schedule(() => true, request.Complete);
            return request;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
