// Stand-in for EasyMobile.IAPProduct (Easy Mobile plug-in): one product of the in-app store, known
// here by its name only. The store is a service that is not rebuilt here.
namespace EasyMobile
{
    public sealed class IAPProduct
    {
        internal IAPProduct(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Id { get; }
    }
}
