// Stand-in for ES2 (Easy Save 2): saves, loads, checks and deletes one entry per path. PlayerPrefs
// saves go to UnityEngine.PlayerPrefs under the path itself; File saves are
// files named by the path in ES2Init's folder. Strings are kept as they are, other data as JSON.
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public static class ES2
{
    public static bool Exists(string path, ES2Settings settings)
    {
        if (settings.saveLocation == ES2Settings.SaveLocation.PlayerPrefs)
        {
            return PlayerPrefs.HasKey(path);
        }
        return File.Exists(FilePath(path));
    }

    public static void Save<T>(T data, string path, ES2Settings settings)
    {
        string text = data is string s ? s : JsonConvert.SerializeObject(data);
        if (settings.saveLocation == ES2Settings.SaveLocation.PlayerPrefs)
        {
            PlayerPrefs.SetString(path, text);
            PlayerPrefs.Save();
            return;
        }
        string file = FilePath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
    }

    public static T Load<T>(string path, ES2Settings settings)
    {
        if (!Exists(path, settings))
        {
            throw new FileNotFoundException("ES2: nothing is saved at " + path);
        }
        string text = settings.saveLocation == ES2Settings.SaveLocation.PlayerPrefs
            ? PlayerPrefs.GetString(path)
            : File.ReadAllText(FilePath(path));
        if (typeof(T) == typeof(string))
        {
            return (T)(object)text;
        }
        return JsonConvert.DeserializeObject<T>(text);
    }

    public static void Delete(string path, ES2Settings settings)
    {
        if (settings.saveLocation == ES2Settings.SaveLocation.PlayerPrefs)
        {
            PlayerPrefs.DeleteKey(path);
            PlayerPrefs.Save();
            return;
        }
        string file = FilePath(path);
        if (File.Exists(file))
        {
            File.Delete(file);
        }
    }

    static string FilePath(string path)
    {
        return Path.Combine(ES2Init.SaveFolder, path);
    }
}
