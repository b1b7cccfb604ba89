/*
 * Serves as a COM-visible entry point that loads one XML document and exports parts of it to CSV
 * files. Read must be called first: it loads the document, captures its root namespace and reads
 * three header values. Each Save method then passes the shared document and namespace to a helper
 * class and returns that helper's row count. The invoice and payment exports also copy
 * NumberOfEntries, TotalDebit and TotalCredit from their section into public fields, so a caller
 * can compare them with the rows written.
 */
using System;
using System.Linq;
using System.Xml.Linq;

// For COM Visible and register in RegAsm
using System.Runtime.InteropServices;

// For SAF-T process 
using ImportSaftFac.Library;
using System.Threading;
using System.Globalization;



namespace ImportSaftFac
{
    /// <summary>
    /// AutoDual makes the public methods and fields callable from COM clients, and the ProgId is
    /// the name those clients use to create the object.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("ImportSaftFac.ReadXml")]
    public class ReadXml
    {
        // XML Read
        public static XDocument doc;
        /// <summary>
        /// These fields are static, so every instance shares the last document loaded by any Read
        /// call. Calling a Save method before any Read leaves doc null.
        /// </summary>
        public static XNamespace ns;

        // Class Variables
        // Before recompile change contents and also change ProductVersion in AssemblyInfo
        public string dllVersion = "1.08";

        /// <summary>
        /// Filled by Read from the header. They stay empty until Read runs.
        /// </summary>
        public string version = "";
        public string nif = "";
        public string companyName = "";

        // Main Invoice File Details
        public int invoiceEntries;
        /// <summary>
        /// Set by SaveInvoiceToCsv from the SalesInvoices section. They keep their earlier values
        /// if the document has no such section.
        /// </summary>
        public decimal invoiceDebit;
        public decimal invoiceCredit;

        // Main Payment File Details
        public int paymentEntries;
        /// <summary>
        /// Set by SavePaymentToCsv from the Payments section, under the same rule as the invoice
        /// fields.
        /// </summary>
        public decimal paymentDebit;
        public decimal paymentCredit;

        // Counters
        private int totalPaymentLines;




        public void Read(string xmlFile)
        {
            doc = XDocument.Load(xmlFile);
            // The root's namespace is used for every element lookup, so the code expects all
            // elements to share the root's default namespace.
            ns = doc.Root.Name.Namespace;

            // Read SAF-T[PT] Basic Header
            foreach (XElement xmlHeader in doc.Descendants(ns + "Header").ToList())
            {
                // If the document has more than one Header element, the values from the last one
                // remain.
                version = xmlHeader.Element(ns + "AuditFileVersion").Value;
                nif = xmlHeader.Element(ns + "TaxRegistrationNumber").Value;
                companyName = xmlHeader.Element(ns + "CompanyName").Value;
            }

        }

        public int SaveProductToCsv(string csvFile)
        {
            // Create Csv File 


            ProductToCsv saveToCsv =  new ProductToCsv();
            // Returns whatever count the product helper returns for the shared document.
            return saveToCsv.Save(doc, ns, csvFile);
        }

        public int SaveCustomerToCsv(string csvFile)
        {
            // Create Csv File 


            CustomerToCsv saveToCsv = new CustomerToCsv();
            // Returns the number of Customer elements exported.
            return saveToCsv.Save(doc, ns, csvFile); 
        }

        public int  SaveInvoiceToCsv(string csvFile)
        {
            // Force in ProgramFile to use US Culture
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Switches the calling thread to the invariant culture before any parsing. The change
            // stays on the thread after the method returns.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            // Read Invoice Header Details
            foreach (XElement xmlDetail in doc.Descendants(ns + "SalesInvoices").ToList())
            {
                // int.Parse throws on a malformed count. If there are several SalesInvoices
                // elements, the last one's values remain.
                invoiceEntries = int.Parse(xmlDetail.Element(ns + "NumberOfEntries").Value);
                invoiceDebit = Convert.ToDecimal(xmlDetail.Element(ns + "TotalDebit").Value, CultureInfo.InvariantCulture);
                invoiceCredit = Convert.ToDecimal(xmlDetail.Element(ns + "TotalCredit").Value, CultureInfo.InvariantCulture);
            }

            // Create Csv File 
            InvoiceToCsv saveToCsv = new InvoiceToCsv();
            // Returns the number of line rows, which can differ from invoiceEntries because each
            // invoice can have several lines.
            return saveToCsv.Save(doc, ns, csvFile);
        }

        public int  SavePaymentToCsv(string csvFile)
        {
            // Force in ProgramFile to use US Culture
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

            // The counter is reset first so the method returns 0 when no Payments section exists
            // under SourceDocuments. In that case no file is written.
            totalPaymentLines = 0;

            // Read Payment Header Details
            if (doc.Descendants(ns + "SourceDocuments").ToList().Descendants(ns + "Payments").Any())
            {
                foreach (XElement xmlDetail in doc.Descendants(ns + "Payments").ToList())
                {
                    // When several Payments elements exist, the last one's values remain. These
                    // elements are found anywhere in the document, not only under SourceDocuments.
                    paymentEntries = int.Parse(xmlDetail.Element(ns + "NumberOfEntries").Value);
                    paymentDebit = Convert.ToDecimal(xmlDetail.Element(ns + "TotalDebit").Value, CultureInfo.InvariantCulture);
                    paymentCredit = Convert.ToDecimal(xmlDetail.Element(ns + "TotalCredit").Value, CultureInfo.InvariantCulture);
                }
                PaymentToCsv saveToCsv = new PaymentToCsv();
                // Stores the helper's row count, which becomes the return value.
                totalPaymentLines = saveToCsv.Save(doc, ns, csvFile);
            }


            // 0 when the current document has no Payments
            return totalPaymentLines;
        }
    }
}
