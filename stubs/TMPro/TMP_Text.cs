// Stand-in for TMPro.TMP_Text, TextMeshProUGUI and TextMeshPro (TextMesh Pro): the text state the
// game sets; nothing is laid out or drawn. TMP_Text is concrete here so that a scene or
// [RequireComponent(typeof(TMP_Text))] can add it directly.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] TMP_FontAsset m_fontAsset;
        [System.NonSerialized] Material m_fontMaterial;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        // The material set for this text, else its font's material.
        public Material fontMaterial
        {
            get { return m_fontMaterial != null ? m_fontMaterial : (m_fontAsset != null ? m_fontAsset.material : null); }
            set { m_fontMaterial = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
