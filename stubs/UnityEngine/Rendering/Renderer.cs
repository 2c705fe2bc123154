// Stand-in for UnityEngine.Renderer, SpriteRenderer, MeshRenderer, MeshFilter and Mesh (Unity
// engine): the values a renderer holds (material, sorting, property block, sprite, colour), kept but
// never drawn; and the visibility messages, from whether a camera's view holds the object.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Renderer : Component
    {
        static readonly List<Renderer> all = new List<Renderer>();

        bool m_Enabled = true;
        int m_SortingOrder;
        Material m_Material = new Material();
        [NonSerialized] bool instanced;
        [NonSerialized] bool visible;
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        public Renderer() { all.Add(this); }

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        public Material sharedMaterial
        {
            get { return m_Material; }
            set { m_Material = value; instanced = false; }
        }

        /// This renderer's own copy of the shared material, made on first use, as Unity does.
        public Material material
        {
            get
            {
                if (!instanced && m_Material != null)
                {
                    m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    instanced = true;
                }
                return m_Material;
            }
            set { m_Material = value; instanced = true; }
        }

        /// Copies this renderer's per-renderer values into properties.
        public void GetPropertyBlock(MaterialPropertyBlock properties) { properties.CopyFrom(block); }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { block.Clear(); } else { block.CopyFrom(properties); }
        }

        /// Whether there is anything to draw: enabled, on an active object.
        internal virtual bool Drawable { get { return m_Enabled && gameObject.activeInHierarchy; } }

        /// Called by the engine loop once per frame after LateUpdate, where Unity renders: a drawable
        /// renderer whose object lies in an enabled camera's view is visible. Scripts on its object
        /// get OnBecameVisible / OnBecameInvisible when that changes, and OnWillRenderObject for each
        /// camera that sees it.
        internal static void RenderFrame()
        {
            all.RemoveAll(r => r.destroyed);
            Camera[] cameras = Camera.enabledCameras.ToArray();
            foreach (Renderer r in all.ToArray())
            {
                if (r.destroyed) { continue; }
                int seenBy = 0;
                if (r.Drawable)
                {
                    Vector3 p = r.transform.position;
                    foreach (Camera c in cameras)
                    {
                        if (c.isActiveAndEnabled && c.Sees(p)) { seenBy++; }
                    }
                }
                if (seenBy > 0 && !r.visible)
                {
                    r.visible = true;
                    r.Send("OnBecameVisible");
                }
                else if (seenBy == 0 && r.visible)
                {
                    r.visible = false;
                    r.Send("OnBecameInvisible");
                }
                for (int i = 0; i < seenBy; i++) { r.Send("OnWillRenderObject"); }
            }
        }

        void Send(string message)
        {
            foreach (Component c in gameObject.components.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed) { Engine.SendMessageTo(c, message); }
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        Sprite m_Sprite;
        Color m_Color = Color.white;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }

        /// A sprite renderer with no sprite draws nothing.
        internal override bool Drawable { get { return base.Drawable && m_Sprite != null; } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];

        /// Kept as given; nothing is drawn from them.
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value ?? new Vector3[0]; } }
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = value ?? new int[0]; } }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Triangles = new int[0];
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }
}
