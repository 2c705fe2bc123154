// Stand-in for UnityEngine.Material, Shader and MaterialPropertyBlock (Unity engine): shader
// property values kept by property id; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// A stable id per property name, numbered in order of first use.
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) { id = ids.Count + 1; ids[name] = id; }
                return id;
            }
        }
    }

    public class Material : Object
    {
        static readonly int kColor = Shader.PropertyToID("_Color");
        static readonly int kMainTex = Shader.PropertyToID("_MainTex");

        Dictionary<int, Color> colors = new Dictionary<int, Color>();
        Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        internal Material() { }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<int, Color>(source.colors);
            textures = new Dictionary<int, Texture>(source.textures);
        }

        public Color color { get { return GetColor(kColor); } set { SetColor(kColor, value); } }
        public Texture mainTexture { get { return textures.TryGetValue(kMainTex, out Texture t) ? t : null; } set { SetTexture(kMainTex, value); } }

        /// An unset colour reads white, the default tint of the sprite shaders.
        public Color GetColor(int nameID) { return colors.TryGetValue(nameID, out Color c) ? c : Color.white; }
        public void SetColor(int nameID, Color value) { colors[nameID] = value; }
        public void SetTexture(int nameID, Texture value) { textures[nameID] = value; }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetColor(int nameID, Color value) { values[nameID] = value; }
        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public void SetTexture(int nameID, Texture value) { values[nameID] = value; }

        internal void Clear() { values.Clear(); }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            if (ReferenceEquals(other, this)) { return; }
            values.Clear();
            foreach (var pair in other.values) { values[pair.Key] = pair.Value; }
        }
    }
}
