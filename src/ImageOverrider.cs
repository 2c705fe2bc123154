/*
 * Switches this object's Image among serialized sprites by index, using overrideSprite so the
 * Image's own sprite stays unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

using Sirenix.OdinInspector;

namespace Evnonex
{
    public class ImageOverrider : SerializedMonoBehaviour
    {
        [SerializeField] public Sprite[] sprites = null!;
        private Image cachedImage = null!;

        private void Awake()
        {
            cachedImage = GetComponent<Image>();
        }

        private void OnDestroy()
        {
            cachedImage = null!;
            sprites = null!;
        }

        public void SetImage(int index)
        {
            // The index goes through NumberExtension.WrapIndex with the array length before the
            // lookup.
            index = NumberExtension.WrapIndex(index, sprites.Length);
            cachedImage.overrideSprite = sprites[index];
        }
    }
}
