// Stand-in for EasyMobile.IAPProduct (Easy Mobile plug-in): one entry of the in-app product catalogue.
// The store is a service that is not rebuilt here.
namespace EasyMobile
{
    public sealed class IAPProduct
    {
        internal IAPProduct(string name, string id, string price)
        {
            Name = name;
            Id = id;
            Price = price;
        }

        public string Name { get; }
        public string Id { get; }
        internal string Price { get; }
    }
}
