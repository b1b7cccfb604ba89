/*
 * Flattens every Customer element of a loaded XML document into one CSV row and writes all rows to
 * a file in a single pass. Save walks the customers in document order, fills one shared
 * CustomerModel for each, and appends a comma-separated line to a StringBuilder. The file is
 * written only after the loop ends, so a failure on any customer leaves no file at all. The return
 * value is the number of rows produced, which equals the number of Customer elements found.
 */
using ImportSaftFac.Models;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ImportSaftFac.Library
{
    public class CustomerToCsv
    {
        /// <summary>
        /// Column separator for the rows built in Save. Field values are not escaped, so a comma
        /// inside a value shows up as an extra column.
        /// </summary>
        readonly string delimiter = ",";
        /// <summary>
        /// Every text field is wrapped on both sides with this character. The numeric
        /// SelfBillingIndicator column is written bare, so "ABC" becomes "$ABC$" while 1 stays 1.
        /// </summary>
        readonly string dblQ = "$";
        readonly string crlf = "\r\n";

        public int Save(XDocument doc, XNamespace ns, string csvFile)
        {
            // Create Csv File 

            // Create Data

            // Set Filter Data
            CustomerModel customerModel = new CustomerModel();
            StringBuilder csv = new StringBuilder();

            // Descendants searches the whole tree, so Customer elements at any depth are included.
            // ToList takes a snapshot before the loop runs.
            var xmlCustomer = doc.Descendants(ns + "Customer").ToList();

            // Loop each Customer
            int totalRows = 0;
            string FieldAddress = "";
            string FieldCountry = "";
            foreach (XElement xmlDetail in xmlCustomer)
            {
                // A single model instance is reused for every customer, so it is reset here before
                // the new values are assigned.
                customerModel.Clean();

                customerModel.CustomerId =  dblQ + xmlDetail.Element(ns + "CustomerID").Value + dblQ;
                customerModel.AccountId = dblQ + xmlDetail.Element(ns + "AccountID").Value + dblQ;
                customerModel.CustomerTaxId = dblQ + xmlDetail.Element(ns + "CustomerTaxID").Value + dblQ;
                customerModel.CompanyName = dblQ + xmlDetail.Element(ns + "CompanyName").Value + dblQ;
                // The text of the first AddressDetail under BillingAddress is wrapped in the field
                // marker. If there is no BillingAddress or AddressDetail, the call throws.
                FieldAddress = dblQ + xmlDetail.Element(ns + "BillingAddress").Descendants(ns + "AddressDetail").FirstOrDefault().Value + dblQ;
                // Line feeds become spaces so one customer stays on one CSV row; for example "Rua
                // A\nLoja 2" is written as "$Rua A Loja 2$". Only "\n" is replaced.
                customerModel.AddressDetail = FieldAddress.Replace("\n", " ");
                customerModel.City = dblQ + xmlDetail.Element(ns + "BillingAddress").Descendants(ns + "City").FirstOrDefault().Value + dblQ;
                customerModel.PostalCode = dblQ + xmlDetail.Element(ns + "BillingAddress").Descendants(ns + "PostalCode").FirstOrDefault().Value + dblQ;
                // The country is upper-cased before the comparison, so "Desconhecido" also
                // matches, and the upper-cased value is what gets written, so "pt" becomes "$PT$".
                FieldCountry = xmlDetail.Element(ns + "BillingAddress").Descendants(ns + "Country").FirstOrDefault().Value.ToUpper();
                if(FieldCountry=="DESCONHECIDO")
                {
                    // The placeholder country is blanked, so the column is written as "$$".
                    FieldCountry = "";
                }
                customerModel.Country = dblQ + FieldCountry + dblQ;
                // Convert.ToInt16 throws on text that is not an integer, which aborts the whole
                // export.
                customerModel.SelfBillingIndicator = Convert.ToInt16(xmlDetail.Element(ns + "SelfBillingIndicator").Value);

                // The optional contact fields default to empty strings with no field markers.
                // Absent values therefore leave an empty column and the row keeps twelve columns.
                customerModel.Telephone = "";
                customerModel.Fax = "";
                customerModel.Email = "";
                if (xmlDetail.Descendants(ns + "Telephone").Any())
                {
                    customerModel.Telephone = dblQ + xmlDetail.Element(ns + "Telephone").Value + dblQ;
                }
                if (xmlDetail.Descendants(ns + "Fax").Any())
                {
                    customerModel.Fax = dblQ + xmlDetail.Element(ns + "Fax").Value + dblQ;
                }
                if (xmlDetail.Descendants(ns + "Email").Any())
                {
                    customerModel.Email = dblQ + xmlDetail.Element(ns + "Email").Value + dblQ;
                }

                // The row has twelve columns in a fixed order and ends with CRLF. Any code that
                // reads this file depends on this column order.
                csv.Append(customerModel.CustomerId + delimiter
                    + customerModel.AccountId + delimiter
                    + customerModel.CustomerTaxId + delimiter
                    + customerModel.CompanyName + delimiter
                    + customerModel.AddressDetail + delimiter
                    + customerModel.City + delimiter
                    + customerModel.PostalCode + delimiter
                    + customerModel.Country + delimiter
                    + customerModel.SelfBillingIndicator.ToString() + delimiter
                    + customerModel.Telephone + delimiter
                    + customerModel.Fax + delimiter
                    + customerModel.Email + crlf);
                // Counts one row per Customer element.
                totalRows++;


            }
            // Save To File
            var streamWriter = new StreamWriter(csvFile);

            // WriteLine adds one more line break after the final CRLF, so the file ends with an
            // empty line. The StreamWriter path constructor replaces any existing file.
            streamWriter.WriteLine(csv.ToString());
            streamWriter.Close();

            // When there are no customers, the count is 0 and the file still holds only a line
            // break.
            return totalRows;
        }

    }

}
