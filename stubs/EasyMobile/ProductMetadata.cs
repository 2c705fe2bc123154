// Stand-in for UnityEngine.Purchasing.ProductMetadata (Unity IAP): the localized store data that
// EasyMobile returns for a product. The store is a service that is not rebuilt here, so none is made.
namespace UnityEngine.Purchasing
{
    public class ProductMetadata
    {
        public string localizedPriceString { get; }
    }
}
