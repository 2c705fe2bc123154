// Stand-in for UnityEngine.Purchasing.ProductMetadata (Unity IAP): the localized store data that
// EasyMobile returns for a product. The store is a service that is not rebuilt here.
namespace UnityEngine.Purchasing
{
    public class ProductMetadata
    {
        public ProductMetadata(string localizedPriceString)
        {
            this.localizedPriceString = localizedPriceString;
        }

        public string localizedPriceString { get; }
    }
}
