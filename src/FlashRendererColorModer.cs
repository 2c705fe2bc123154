/*
 * Applies a color to one renderer through a MaterialPropertyBlock. MULTIPLY lerps from the
 * material's starting color; TINT sets a full-strength flash color. A set texture also overrides
 * the main texture.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Evnonex
{
    public class FlashRendererColorModer : MonoBehaviour, IColorModer
    {
        public ColorModerMethods method;
        public Renderer cachedRenderer;
        private Color baseColor;

        private MaterialPropertyBlock matProp;
        public Texture texture;
        public void SetColor(Color c, float t) {
            // Reading the current block first keeps properties already set on this renderer.
            cachedRenderer.GetPropertyBlock(matProp);
            switch(method) {
                case ColorModerMethods.MULTIPLY: {
                    matProp.SetColor(ShaderConsts.Color, Color.Lerp(baseColor, c, t));
                    break;
                }

                // TINT ignores t and always writes a FlashAmount of 1.
                case ColorModerMethods.TINT: {
                    matProp.SetColor(ShaderConsts.FlashColor, c);
                    matProp.SetFloat(ShaderConsts.FlashAmount, 1f);
                    break;
                }
            }

            if(texture != null) {
                matProp.SetTexture(ShaderConsts.MainTex, texture);
            }
            cachedRenderer.SetPropertyBlock(matProp);
        }

        private void Awake() {
            if(cachedRenderer == null) {
                cachedRenderer = GetComponent<Renderer>();
            }
            // baseColor is captured once here, so MULTIPLY with t of 0 returns that color
            // unchanged.
            baseColor = cachedRenderer.material.color;
            matProp = new MaterialPropertyBlock();
        }

        private void OnDestroy() {
            matProp = null;
        }
    }
}
