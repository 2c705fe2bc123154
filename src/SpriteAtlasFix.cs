/*
 * Swaps a SpriteRenderer's sprite for the atlas sprite of the same name whenever the current
 * sprite has lost its texture, checking every frame in LateUpdate until the renderer has no
 * sprite, at which point the component disables itself.
 */
using UnityEngine;
using UnityEngine.U2D;
using Sirenix.OdinInspector;

namespace Evnonex
{
    /// <summary>
    /// Fix prefab sprite atlas reference lost problem.
    /// </summary>
    public class SpriteAtlasFix : MonoBehaviour, ISpriteAtlasFixer
    {
        [HideInInspector]
        [SerializeField]
        private SpriteAtlas atlas;

        [ShowInInspector]
        public SpriteAtlas Atlas
        {
            get { return atlas; }
            set { atlas = value; }
        }

        SpriteRenderer sprRenderer;

        void OnEnable()
        {
            sprRenderer = GetComponent<SpriteRenderer>();
        }
        void OnDisable()
        {
            sprRenderer = null;
        }
        void LateUpdate()
        {
            if (sprRenderer?.sprite == null)
            {
                enabled = false;
                return;
            }
            // The lookup uses the broken sprite's name, so atlas must be assigned and must hold a
            // sprite with that exact name.
            if (sprRenderer.sprite.texture == null)
            {
                sprRenderer.sprite = atlas.GetSprite(sprRenderer.sprite.name);
            }
        }
    }
}
