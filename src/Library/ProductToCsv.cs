/*
 * Writes every Product element in the document as one five-column row to a text file, and returns
 * how many products it wrote. A single ProductModel is cleaned and refilled for each product. The
 * text values are wrapped in the "$" marker and joined with commas, and the whole text is written
 * to the file at the end.
 */
namespace ImportSaftFac.Library
{
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using ImportSaftFac.Models;

    public class ProductToCsv
    {
        private readonly string delimiter = ",";
        private readonly string dblQ = "$";
        private readonly string crlf = "\r\n";

        public int Save(XDocument doc, XNamespace ns, string csvFile)
        {
            ProductModel productModel = new ProductModel();
            StringBuilder csvProducts = new StringBuilder();

            // Matches Product at any depth in the document, not only under a particular parent.
            var xElements = doc.Descendants(ns.GetName("Product")).ToList();
            int totalRows = 0;

            foreach (XElement xe in xElements)
            {
                productModel.Clean();
                // ProductType, ProductCode, ProductDescription and ProductNumberCode are required.
                // A missing one makes .Value throw NullReferenceException, and no file is written.
                productModel.ProductType = dblQ + xe.Element(ns.GetName("ProductType")).Value + dblQ;

                productModel.ProductCode = dblQ + xe.Element(ns.GetName("ProductCode")).Value + dblQ;
                // ProductGroup is optional. Without it, the column holds whatever Clean left.
                if (xe.Descendants(ns.GetName("ProductGroup")).Any())
                {
                    productModel.ProductGroup = dblQ + xe.Element(ns.GetName("ProductGroup")).Value + dblQ;
                }

                productModel.ProductDescription = dblQ + xe.Element(ns.GetName("ProductDescription")).Value + dblQ;
                productModel.ProductNumberCode = dblQ + xe.Element(ns.GetName("ProductNumberCode")).Value + dblQ;

                csvProducts.Append(
                    productModel.ProductType + delimiter +
                    productModel.ProductCode + delimiter +
                    productModel.ProductGroup + delimiter +
                    productModel.ProductDescription + delimiter +
                    productModel.ProductNumberCode +
                    crlf);

                totalRows++;
            }

            // Overwrites the file. WriteLine adds a trailing empty line after the last row.
            var sw = new StreamWriter(csvFile);

            sw.WriteLine(csvProducts.ToString());

            sw.Close();

            return totalRows;
        }
    }
}
