// Stand-in for TMPro.TMP_FontAsset (TextMesh Pro): a font asset and its atlas material; no glyphs.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : Object
    {
        [SerializeField] Material m_Material;

        // A font asset always comes with its material; a blank font gets a blank one.
        public Material material
        {
            get { return m_Material ??= new Material(); }
        }
    }
}
