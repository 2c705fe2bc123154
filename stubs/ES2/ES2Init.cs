// Stand-in for ES2Init (Easy Save 2): fixes the folder that File saves go to, as ES2 captures
// Unity's paths on the main thread before saving.
using UnityEngine;

public static class ES2Init
{
    static string saveFolder;

    public static void Init()
    {
        saveFolder = Application.persistentDataPath;
    }

    internal static string SaveFolder
    {
        get { return saveFolder ?? Application.persistentDataPath; }
    }
}
