/*
 * Caches the renderer and filter on Awake and keeps its own copy of each shader value it sets, so
 * the getters answer from fields instead of reading the renderer back. Every setter goes through
 * SetColor, SetFloat or SetTexture, which read the renderer's current block, change one property
 * and write the block back, so values set earlier survive. BakeMesh takes a snapshot copy of the
 * current mesh for callers.
 */
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// The renderer of an actor's body mesh. Body colour, flash and outline are shader properties
    /// set through one property block, so the shared material stays untouched.
    /// </summary>
    [RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
    public class MeshActorRenderer : MonoBehaviour, IActorRenderer
    {
        public static readonly int kOUTLINE_COLOR = Shader.PropertyToID("_OutlineColor");
        public static readonly int kOUTLINE = Shader.PropertyToID("_Outline");

        private MeshRenderer cachedRenderer;
        private MeshFilter cachedFilter;
        private MaterialPropertyBlock matProp;
        private Texture texture;
        private Color bodyColor = Color.white;
        private Color outlineColor = Color.white;
        private bool showOutline;
        private float flashAmount;
        private Color flashColor = Color.white;

        private void Awake() {
            cachedRenderer = GetComponent<MeshRenderer>();
            cachedFilter = GetComponent<MeshFilter>();
            matProp = new MaterialPropertyBlock();
            // Texture starts as the shared material's main texture, so the getter reports it
            // before any set, while the block stays empty.
            texture = cachedRenderer.sharedMaterial.mainTexture;
        }

        private void OnDestroy() {
            cachedRenderer = null;
            cachedFilter = null;
            matProp = null;
            texture = null;
        }

        public Renderer Renderer => cachedRenderer;

        public Texture Texture {
            get { return texture; }
            set { texture = value; SetTexture(ShaderConsts.MainTex, value); }
        }

        public Color BodyColor {
            get { return bodyColor; }
            set { bodyColor = value; SetColor(ShaderConsts.Color, value); }
        }

        public Color OutlineColor {
            get { return outlineColor; }
            set { outlineColor = value; SetColor(kOUTLINE_COLOR, value); }
        }

        public bool ShowOutline {
            get { return showOutline; }
            // A property block has no bool, so the outline switch is sent as 1 or 0.
            set { showOutline = value; SetFloat(kOUTLINE, value ? 1f : 0f); }
        }

        public float FlashAmount {
            get { return flashAmount; }
            set { flashAmount = value; SetFloat(ShaderConsts.FlashAmount, value); }
        }

        public Color FlashColor {
            get { return flashColor; }
            set { flashColor = value; SetColor(ShaderConsts.FlashColor, value); }
        }

        /// <summary>
        /// A copy of the mesh as it is now, so a clone keeps the pose after the body moves on.
        /// </summary>
        public Mesh BakeMesh() {
            // The caller owns this new mesh, and nothing here destroys it; with no shared mesh it
            // stays empty.
            var mesh = new Mesh();
            var src = cachedFilter.sharedMesh;
            if(src != null) {
                // Only vertices and triangles are copied onto the new mesh.
                mesh.vertices = src.vertices;
                mesh.triangles = src.triangles;
            }
            return mesh;
        }

        private void SetColor(int id, Color c) {
            // Reading the renderer's block first keeps properties that were set on the renderer
            // elsewhere; writing matProp alone would replace them.
            cachedRenderer.GetPropertyBlock(matProp);
            matProp.SetColor(id, c);
            cachedRenderer.SetPropertyBlock(matProp);
        }

        private void SetFloat(int id, float v) {
            cachedRenderer.GetPropertyBlock(matProp);
            matProp.SetFloat(id, v);
            cachedRenderer.SetPropertyBlock(matProp);
        }

        private void SetTexture(int id, Texture t) {
            cachedRenderer.GetPropertyBlock(matProp);
            matProp.SetTexture(id, t);
            cachedRenderer.SetPropertyBlock(matProp);
        }
    }
}
