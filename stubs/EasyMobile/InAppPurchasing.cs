// Stand-in for EasyMobile.InAppPurchasing (Easy Mobile plug-in). The store is a service that is not
// rebuilt here: the catalogue is local, and every purchase ends unpaid (PurchaseFailed on a later
// frame). Only a test may complete one, through CompletePurchaseForTest.
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.StandIn;

namespace EasyMobile
{
    public static class InAppPurchasing
    {
        // The game's catalogue: the names it purchases and matches in its purchase handlers.
        static readonly IAPProduct[] catalogue =
        {
            new IAPProduct("STARTER_PACK", "evnonex.starter_pack", "$2.99"),
            new IAPProduct("CORE10", "evnonex.core10", "$0.99"),
            new IAPProduct("CORE25", "evnonex.core25", "$1.99"),
            new IAPProduct("CORE60", "evnonex.core60", "$4.99"),
            new IAPProduct("CORE160", "evnonex.core160", "$9.99"),
        };

        static bool initialized;
        static bool initializing;

        public static event Action<IAPProduct> PurchaseCompleted;
        public static event Action<IAPProduct> PurchaseFailed;

        public static bool IsInitialized()
        {
            return initialized;
        }

        // Like the store's own setup, the catalogue becomes ready on a later frame.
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
            return (IAPProduct[])catalogue.Clone();
        }

        public static ProductMetadata GetProductLocalizedData(string productName)
        {
            IAPProduct product = Find(productName);
            if (!initialized || product == null)
            {
                return null;
            }
            return new ProductMetadata(product.Price);
        }

        public static void Purchase(string productName)
        {
            IAPProduct product = Find(productName);
            if (product == null)
            {
                Debug.LogWarning("EasyMobile: cannot purchase unknown product " + productName);
                return;
            }
            // No store is reachable: the purchase never gets paid.
            Engine.Schedule(() => true, () => PurchaseFailed?.Invoke(product));
        }

        /// Test-only: completes a purchase as a paid store would, raising PurchaseCompleted now.
        public static void CompletePurchaseForTest(string productName)
        {
            IAPProduct product = Find(productName);
            if (product == null)
            {
                throw new ArgumentException("Unknown product: " + productName, nameof(productName));
            }
            PurchaseCompleted?.Invoke(product);
        }

        static IAPProduct Find(string productName)
        {
            return Array.Find(catalogue, p => p.Name == productName);
        }
    }
}
