using System.IO;

namespace item.Products
{
    /// <summary>
    /// Loads the product list shipped with the core (embedded resource lanlaNia.itemProductList.xml).
    /// </summary>
    public static class itemProductsLoader
    {
        public static itemProductData Load()
        {
            using (Stream stream = typeof(itemProductsLoader).Assembly.GetManifestResourceStream("lanlaNia.itemProductList.xml"))
            {
                return itemProductData.DeserializeFromXML(stream);
            }
        }
    }
}
