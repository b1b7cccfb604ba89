/*
 * Holds five text fields for one product, each reset to an empty string by Clean.
 */
namespace ImportSaftFac.Models
{
    class ProductModel
    {
        public string ProductType { get; set; }
        public string ProductCode { get; set; }
        public string ProductGroup { get; set; }
        public string ProductDescription { get; set; }
        public string ProductNumberCode { get; set; }

        /// <summary>
        /// Sets every field to an empty string rather than null.
        /// </summary>
        public void Clean()
        {
            ProductType = "";
            ProductCode = "";
            ProductGroup = "";
            ProductDescription = "";
            ProductNumberCode = "";
        }
    }
}
