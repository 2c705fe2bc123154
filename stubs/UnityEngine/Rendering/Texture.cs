// Stand-in for UnityEngine.Texture, Texture2D, Sprite and UnityEngine.U2D.SpriteAtlas (Unity
// engine): blank art that keeps its size and names; no pixels.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width = 1;
        internal int m_Height = 1;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }
    }

    public sealed class Sprite : Object
    {
        Texture2D m_Texture;

        /// A blank sprite on a blank 1x1 texture.
        internal Sprite() : this(new Texture2D(1, 1)) { }

        internal Sprite(Texture2D texture) { m_Texture = texture; }

        public Texture2D texture { get { return m_Texture; } }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
        [NonSerialized] Texture2D page;

        /// The packed sprite of that name: a blank sprite on the atlas's page, the same object for
        /// the same name.
        public Sprite GetSprite(string name)
        {
            if (name == null) { return null; }
            if (!sprites.TryGetValue(name, out Sprite s))
            {
                if (page == null) { page = new Texture2D(1, 1) { name = this.name }; }
                s = new Sprite(page) { name = name };
                sprites[name] = s;
            }
            return s;
        }
    }
}
