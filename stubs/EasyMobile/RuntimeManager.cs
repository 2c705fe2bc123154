// Stand-in for EasyMobile.RuntimeManager (Easy Mobile plug-in). Ads, store and sign-in are services
// that are not rebuilt here; Init only starts the in-app purchasing stand-in.
using UnityEngine;

namespace EasyMobile
{
    public static class RuntimeManager
    {
        static bool initialized;

        public static bool IsInitialized()
        {
            return initialized;
        }

        public static void Init()
        {
            if (initialized)
            {
                Debug.LogWarning("EasyMobile: RuntimeManager is already initialized.");
                return;
            }
            initialized = true;
            InAppPurchasing.StartInitialization();
        }
    }
}
