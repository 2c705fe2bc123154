/*
 * An asset that only holds a serialized list of sprites.
 */
using UnityEngine;

namespace Evnonex
{
    [CreateAssetMenu(fileName = "sprite-grab", menuName = "Valkyrie/SpriteGrabber")]
    public class SpriteGrabber : ScriptableObject
    {
        [SerializeField]
        public Sprite[] sprites;
    }
}
