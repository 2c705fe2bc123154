// Stand-in for EasyMobile.SavedGame (Easy Mobile plug-in): a saved game in the platform's cloud.
// Saved games are a service that is not rebuilt here; none is ever opened or fetched.
namespace EasyMobile
{
    public sealed class SavedGame
    {
        SavedGame() { }
    }
}
