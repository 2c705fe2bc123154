/*
 * Swaps Image sprites at display time for the sprite of the same name in a chosen atlas, setting
 * overrideSprite so the assigned sprite is kept. It works on this object's Image or, with
 * fixChildren, on every Image below it, and disables itself after one LateUpdate unless
 * fixEveryFrame is set.
 */
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace Evnonex
{ 
    public class ImageAtlasFix : SerializedMonoBehaviour, ISpriteAtlasFixer
    {
        public bool fixChildren     = false;
        public bool fixEveryFrame   = false;

        [SerializeField] public SpriteAtlas atlas = null!;

        //ISpriteAtlasFix
        public SpriteAtlas Atlas => atlas;

        private void LateUpdate()
        {
            if(fixChildren)
            {
                // GetComponentsInChildren includes this object's own Image and by default skips
                // inactive children.
                var list = GetComponentsInChildren<Image>();
                int len  = list.Length;
                for(int i = 0; i < len; ++i)
                {
                    Image img           = list[i];
                    // Skips any child image whose sprite is null.
                    if(img.sprite == null)
                        continue;
                    img.overrideSprite  = Atlas.GetSprite(img.sprite.name);
                }
            }
            else
            {
                Image img           = GetComponent<Image>();
                img.overrideSprite  = Atlas.GetSprite(img.sprite.name);
            }
            if(!fixEveryFrame)
                enabled = false;
        }
    }
}
