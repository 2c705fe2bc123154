/*
 * Applies a fade color to the SpriteRenderers on this object and its children, which are collected
 * once in Awake. In MULTIPLY mode SetColor blends each renderer from its color captured in Awake
 * toward the given color by t. In TINT mode it writes the color into each renderer's shader tint
 * property through a shared MaterialPropertyBlock and ignores t.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
    public class SpriteColorModer : MonoBehaviour, IColorModer
    {
        public ColorModerMethods mode;
        private List<SpriteRenderer> renderers = new List<SpriteRenderer>(1);
        Color[] originalColors;
        MaterialPropertyBlock propBuffer;

        void Awake()
        {
            this.GetComponentsInChildren<SpriteRenderer>(renderers);
            switch (mode)
            {
                case ColorModerMethods.MULTIPLY:
                    // Captured only when mode is MULTIPLY at Awake, and indexed in the same order
                    // as renderers.
                    originalColors = new Color[renderers.Count];
                    for (int i = 0; i < originalColors.Length; ++i)
                    {
                        var r = renderers[i];
                        originalColors[i] = r.color;
                    }
                    break;
            }
        }

        void OnDestroy()
        {
            renderers = null;
            originalColors = null;
            propBuffer = null;
        }

        public void SetColor(Color c, float t)
        {
            var cnt = renderers.Count;
            switch (mode)
            {
                case ColorModerMethods.MULTIPLY:
                    for (int i = 0; i < cnt; ++i)
                    {
                        var r = renderers[i];
                        // Example: an original of white, c of black and t of 0.5 give mid grey
                        // (0.5, 0.5, 0.5, 1), while t of 0 restores the original.
                        r.color = Color.Lerp(originalColors[i], c, t);
                    }
                    break;

                case ColorModerMethods.TINT:
                    if (propBuffer == null)
                        propBuffer = new MaterialPropertyBlock();
                    for (int i = 0; i < cnt; ++i)
                    {
                        var r = renderers[i];
                        // Reading the block first keeps the renderer's other per-renderer
                        // properties and replaces only the tint.
                        r.GetPropertyBlock(propBuffer);
                        propBuffer.SetColor(ShaderConsts.Tint, c);
                        r.SetPropertyBlock(propBuffer);
                    }
                    break;
            }
        }
    }
}
