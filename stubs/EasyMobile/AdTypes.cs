// Stand-in for EasyMobile's ad identification types (Easy Mobile plug-in). Ads are a service that is
// not rebuilt here; the game only names these types in its ad-event handlers.
namespace EasyMobile
{
    public sealed class AdPlacement
    {
        AdPlacement() { }
    }

    public enum InterstitialAdNetwork
    {
        None,
    }

    public enum RewardedAdNetwork
    {
        None,
    }
}
