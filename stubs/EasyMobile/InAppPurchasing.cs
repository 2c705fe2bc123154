// Stand-in for EasyMobile.InAppPurchasing (Easy Mobile plug-in). The store is a service that is not
// rebuilt here: it gives no product data, and every purchase ends unpaid (PurchaseFailed on a later
// frame). Only a test may complete one, through CompletePurchaseForTest.
using System;
using UnityEngine.Purchasing;
using UnityEngine.StandIn;

namespace EasyMobile
{
    public static class InAppPurchasing
    {
        static bool initialized;
        static bool initializing;

        public static event Action<IAPProduct> PurchaseCompleted;
        public static event Action<IAPProduct> PurchaseFailed;

        public static bool IsInitialized()
        {
            return initialized;
        }

        // Like the store's own setup, it becomes ready on a later frame.
        internal static void StartInitialization()
        {
            if (initialized || initializing)
            {
                return;
            }
            initializing = true;
            Engine.Schedule(() => true, () =>
            {
                initializing = false;
                initialized = true;
            });
        }

        public static IAPProduct[] GetAllIAPProducts()
        {
            return new IAPProduct[0];
        }

        // No store is reachable, so there is no localized data (price) for any product.
        public static ProductMetadata GetProductLocalizedData(string productName)
        {
            return null;
        }

        public static void Purchase(string productName)
        {
            // No store is reachable: the purchase never gets paid.
            IAPProduct product = new IAPProduct(productName);
            Engine.Schedule(() => true, () => PurchaseFailed?.Invoke(product));
        }

        /// Test-only: completes a purchase as a paid store would, raising PurchaseCompleted now.
        public static void CompletePurchaseForTest(string productName)
        {
            PurchaseCompleted?.Invoke(new IAPProduct(productName));
        }
    }
}
