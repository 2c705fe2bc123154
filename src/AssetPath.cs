/*
 * Splits an address string once, at construction, into a bundle part, an asset part and the
 * bundle's hash, and never changes them until Close. Loading then takes one of two routes, chosen
 * by whether the bundle part is null: Unity's Resources, or the shared AssetManager. The NewNow
 * overloads load a GameObject synchronously and instantiate it. The JSON converter writes the
 * address through ToString and reads it back through the constructor, so one string form serves
 * both storage and parsing.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// An asset's address. "bundle@asset" loads from an asset bundle through AssetManager,
    /// "@path" (no bundle) loads from Resources, and a bare "bundle" names a whole bundle, such as
    /// a room scene. Models hold it in JSON as that plain string.
    /// </summary>
    [JsonConverter(typeof(Converter))]
    public class AssetPath : IClosable
    {
        public class Converter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value == null) { writer.WriteNull(); return; }
                writer.WriteValue(value.ToString());
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A JSON null leaves the field null rather than creating an AssetPath with empty
                // parts.
                if (reader.TokenType == JsonToken.Null) { return null; }
                return new AssetPath(JToken.Load(reader).Value<string>());
            }

            public override bool CanConvert(Type object_type) => typeof(AssetPath).IsAssignableFrom(object_type);
        }

        const char kSEPARATOR = '@';

        public string BundleName { get; private set; }
        public int BundleNameHash { get; private set; }
        public string AssetName { get; private set; }

        public AssetPath(string path)
        {
            // Only the first separator splits, so "a@b@c" gives bundle "a" and asset "b@c".
            int index = path.IndexOf(kSEPARATOR);
            if (index < 0)
            {
                BundleName = path;
            }
            else
            {
                // An empty bundle part leaves BundleName null: the asset is a Resources path.
                BundleName = index > 0 ? path.Substring(0, index) : null;
                AssetName = path.Substring(index + 1);
            }
            // The hash is computed once here, and LoadAssetAsync passes it to AssetManager
            // together with the name.
            BundleNameHash = KyExtension.AnimatorHash(BundleName);
        }

        public static implicit operator AssetPath(string path)
        {
            // A null string converts to a null path, so an unset field stays unset.
            return path == null ? null : new AssetPath(path);
        }

        public AssetPath MakeSameBundlePath(string asset_name)
        {
            // A null BundleName formats as an empty string, so a Resources path stays one:
            // "@ui/icon" with "x" gives "@x".
            return new AssetPath(string.Format("{0}{1}{2}", BundleName, kSEPARATOR, asset_name));
        }

        public T LoadAssetNow<T>() where T : UnityEngine.Object
        {
            if (BundleName == null)
                return AssetName.LoadResourceAsset<T>();
            return AssetManager.Shared.LoadAssetNow<T>(BundleName, AssetName);
        }

        public AsyncAssetLoadOperationToken LoadAssetAsync<T>() where T : UnityEngine.Object
        {
            if (BundleName == null)
            {
                // On the Resources route the token is filled by the request's completed callback,
                // so isDone becomes true only once Unity finishes the load; bundle stays null.
                var token = new AsyncAssetLoadOperationToken();
                var req = Resources.LoadAsync<T>(AssetName);
                req.completed += (op) =>
                {
                    token.asset = req.asset;
                    token.isDone = true;
                };
                return token;
            }

            var request = new AssetManager.LoadAssetRequest()
            {
                bundleName = BundleName,
                bundleNameHash = BundleNameHash,
                assetName = AssetName,
                assetType = typeof(T),
            };
            // The request is built from the parsed parts, hash included.
            return AssetManager.Shared.LoadAssetAsync<T>(request);
        }

        /// <summary>
        /// Instantiates under the parent keeping the prefab's local position. With init, every
        /// IClearInit of the new object is initialised at once; otherwise they start on their own.
        /// </summary>
        public T NewNow<T>(Transform parent = null, bool init = false) where T : Component
        {
            var c = LoadAssetNow<GameObject>().NewAndGetOrAdd<T>(parent);
            // With init, AllInitComponent runs at once on the new component's object; without it,
            // the caller gets the instance before any of that initialisation.
            if (init)
                c.AllInitComponent();
            return c;
        }

        public T NewNow<T>(Transform parent, Vector3 world_pos, bool init = false) where T : Component
        {
            var c = LoadAssetNow<GameObject>().NewAndGetOrAdd<T>(parent, world_pos);
            if (init)
                c.AllInitComponent();
            return c;
        }

        public GameObject NewNow(Transform parent)
        {
            return LoadAssetNow<GameObject>().New(parent);
        }

        public GameObject NewNow(Transform parent, Vector3 world_pos)
        {
            return LoadAssetNow<GameObject>().New(parent, world_pos);
        }

        public void Close()
        {
            BundleName = null;
            BundleNameHash = 0;
            AssetName = null;
        }

        public override string ToString()
        {
            // A bare bundle name round-trips without a separator. A Resources path writes
            // "@asset", because its null bundle formats as empty, and parses back the same way.
            if (AssetName == null)
                return BundleName;
            return string.Format("{0}{1}{2}", BundleName, kSEPARATOR, AssetName);
        }
    }
}
