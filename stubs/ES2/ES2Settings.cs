// Stand-in for ES2Settings (Easy Save 2): where ES2 keeps a saved entry.
public class ES2Settings
{
    public enum SaveLocation
    {
        File,
        PlayerPrefs,
    }

    public ES2Settings(SaveLocation location)
    {
        saveLocation = location;
    }

    internal readonly SaveLocation saveLocation;
}
