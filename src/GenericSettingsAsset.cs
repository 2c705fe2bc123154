using TMPro;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Game-wide asset settings: the text font for each locale.
    /// </summary>
    public class GenericSettingsAsset : ScriptableObject
    {
        public const string kPATH = "Data/generic";

        public TMP_FontAsset fontKor;
        public TMP_FontAsset fontEng;
        public TMP_FontAsset fontJpn;
        public TMP_FontAsset fontChn;

        public static GenericSettingsAsset Load()
        {
            return Resources.Load<GenericSettingsAsset>(kPATH);
        }
    }
}
