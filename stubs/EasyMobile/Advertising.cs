// Stand-in for EasyMobile.Advertising (Easy Mobile plug-in). Ads are a service that is not rebuilt
// here: there is no ad network, so no ad is ever loaded or ready and the completion events never fire.
using System;

namespace EasyMobile
{
    public static class Advertising
    {
        public static event Action<InterstitialAdNetwork, AdPlacement> InterstitialAdCompleted;
        public static event Action<RewardedAdNetwork, AdPlacement> RewardedAdCompleted;
        public static event Action<RewardedAdNetwork, AdPlacement> RewardedAdSkipped;

        internal static bool DataPrivacyConsentGranted { get; private set; }

        public static void GrantDataPrivacyConsent()
        {
            DataPrivacyConsentGranted = true;
        }

        public static bool IsInterstitialAdReady()
        {
            // No ad network is present, so nothing is ever loaded.
            return false;
        }

        public static void ShowInterstitialAd()
        {
            // No ad is ever ready, so there is nothing to show and InterstitialAdCompleted never fires.
        }

        public static bool IsRewardedAdReady()
        {
            return false;
        }

        public static void ShowRewardedAd()
        {
            // No ad is ever ready, so there is nothing to show and no reward or skip is reported.
        }
    }
}
