using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Tints one renderer through the shader's tint property; an assigned texture replaces the main
    /// texture, so a baked clone shows the source actor's texture.
    /// </summary>
    public class TintColorModer : MonoBehaviour, IColorModer
    {
        public Renderer cachedRenderer;
        public Texture texture;
        private MaterialPropertyBlock matProp;

        private void Awake() {
            if(cachedRenderer == null) {
                cachedRenderer = GetComponent<Renderer>();
            }
            matProp = new MaterialPropertyBlock();
        }

        private void OnDestroy() {
            matProp = null;
            texture = null;
        }

        /// <summary>
        /// The tint is applied in full, so t is not used.
        /// </summary>
        public void SetColor(Color c, float t) {
            cachedRenderer.GetPropertyBlock(matProp);
            matProp.SetColor(ShaderConsts.Tint, c);
            if(texture != null) {
                matProp.SetTexture(ShaderConsts.MainTex, texture);
            }
            cachedRenderer.SetPropertyBlock(matProp);
        }
    }
}
