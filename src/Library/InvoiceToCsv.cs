/*
 * Exports invoice lines from a loaded XML document to CSV, one row per Line element, with each row
 * repeating its parent invoice's header fields. Save first switches the calling thread to the
 * invariant culture, then fills one reused InvoiceModel. Header, totals and withholding values are
 * set once per Invoice, and the line, tax and exemption values are overwritten for each Line
 * before its row is appended. All rows collect in a StringBuilder and are written to the file in
 * one step at the end. Save returns the number of line rows, not the number of invoices.
 */
using ImportSaftFac.Models;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ImportSaftFac.Library
{
    /// <summary>
    /// Has no fields other than the three formatting strings, so one instance can be used for more
    /// than one Save call.
    /// </summary>
    class InvoiceToCsv
    {
        /// <summary>
        /// Separates the thirty columns of each row.
        /// </summary>
        readonly string delimiter = ",";
        /// <summary>
        /// Wraps every text field. Numeric and decimal columns are written without it.
        /// </summary>
        readonly string dblQ = "$";
        readonly string crlf = "\r\n";

        public int  Save(XDocument doc, XNamespace ns, string csvFile)
        {
            
            // Force in ProgramFile to use US Culture
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            // The invariant culture makes the decimal.ToString calls in the row output use "." as
            // the decimal separator, so 1230.50 is written as "1230.50". The setting stays on the
            // calling thread after Save returns.
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
            // Create Csv File 


            InvoiceModel invoiceModel = new InvoiceModel();
            StringBuilder csv = new StringBuilder();

            // Every Invoice element in the document, found at any depth, in document order.
            var xmlInvoice = doc.Descendants(ns + "Invoice").ToList();


            // Loop Invoices for each Document Number
            int totalRows = 0;
            foreach (XElement xmlDetail in xmlInvoice)
            {
                // Clean runs once per invoice, not once per line. Each line field is reassigned in
                // the inner loop, so no value carries over from one line to the next.
                invoiceModel.Clean();

                //<InvoiceNo>A1/125</InvoiceNo>
                invoiceModel.InvoiceNo = dblQ + xmlDetail.Element(ns + "InvoiceNo").Value + dblQ;

                //<InvoiceStatus>N</InvoiceStatus>
                invoiceModel.InvoiceStatus = dblQ + xmlDetail.Element(ns + "DocumentStatus").Descendants(ns + "InvoiceStatus").FirstOrDefault().Value + dblQ;
                
                //<InvoiceDate>2013-12-04</InvoiceDate>
                invoiceModel.InvoiceDate = dblQ + xmlDetail.Element(ns + "InvoiceDate").Value + dblQ;

                //<InvoiceType>FT</InvoiceType>
                invoiceModel.InvoiceType = dblQ + xmlDetail.Element(ns + "InvoiceType").Value + dblQ;

                //<SystemEntryDate>2013-12-04T13:30:00</SystemEntryDate>
                invoiceModel.SystemEntryDate = dblQ + xmlDetail.Element(ns + "SystemEntryDate").Value + dblQ;

                // The header and totals read here are repeated on every row for this invoice.
                // Totals are parsed with the invariant culture, so "8946.00" becomes 8946.00
                // whatever the machine's locale.
                invoiceModel.CustomerId = dblQ + xmlDetail.Element(ns + "CustomerID").Value + dblQ;
                //<TaxPayable>144000000</TaxPayable>
                invoiceModel.TaxPayable = Convert.ToDecimal(xmlDetail.Element(ns + "DocumentTotals").Descendants(ns + "TaxPayable").FirstOrDefault().Value, CultureInfo.InvariantCulture);
                //<NetTotal>8946000000</NetTotal>
                invoiceModel.NetTotal = Convert.ToDecimal(xmlDetail.Element(ns + "DocumentTotals").Descendants(ns + "NetTotal").FirstOrDefault().Value, CultureInfo.InvariantCulture);

                //<GrossTotal>10000000000</GrossTotal>
                invoiceModel.GrossTotal = Convert.ToDecimal(xmlDetail.Element(ns + "DocumentTotals").Descendants(ns + "GrossTotal").FirstOrDefault().Value, CultureInfo.InvariantCulture);

                // The withholding fields default to empty strings and 0 for invoices without a
                // WithholdingTax element.
                invoiceModel.WithholdingTaxType = "";
                invoiceModel.WithholdingTaxDescription = "";
                invoiceModel.WithholdingTaxAmount = 0;

                // Only the first WithholdingTax child and its first matching descendant are read.
                // Any further withholding entries do not appear in the output.
                if (xmlDetail.Descendants(ns + "WithholdingTax").Descendants(ns + "WithholdingTaxType").Any())
                {
                    invoiceModel.WithholdingTaxType = dblQ + xmlDetail.Element(ns + "WithholdingTax").Descendants(ns + "WithholdingTaxType").FirstOrDefault().Value + dblQ;
                }

                if (xmlDetail.Descendants(ns + "WithholdingTax").Descendants(ns + "WithholdingTaxDescription").Any())
                {
                    invoiceModel.WithholdingTaxDescription = dblQ + xmlDetail.Element(ns + "WithholdingTax").Descendants(ns + "WithholdingTaxDescription").FirstOrDefault().Value + dblQ;
                }

                if (xmlDetail.Descendants(ns + "WithholdingTax").Descendants(ns + "WithholdingTaxAmount").Any())
                {
                    invoiceModel.WithholdingTaxAmount = Convert.ToDecimal(xmlDetail.Element(ns + "WithholdingTax").Descendants(ns + "WithholdingTaxAmount").FirstOrDefault().Value, CultureInfo.InvariantCulture);
                }

                // The /AuditFile/SourceDocuments/SalesInvoices/Invoice/*/Line elements can be repeated as many times as necessary.
                foreach (XElement xmlInvoiceLines in xmlDetail.Descendants(ns + "Line").ToList())
                {

                    // Convert.ToInt32 throws on a non-integer LineNumber, which aborts the export
                    // before anything is written.
                    invoiceModel.LineNumber = Convert.ToInt32(xmlInvoiceLines.Element(ns + "LineNumber").Value);
                    invoiceModel.ProductCode = dblQ + xmlInvoiceLines.Element(ns + "ProductCode").Value + dblQ;
                    // Reset for each line, because Reference is optional and a value from the
                    // previous line would otherwise remain.
                    invoiceModel.Reference = "";
                    if (xmlInvoiceLines.Descendants(ns + "References").Descendants(ns + "Reference").Any())
                    {
                        // Only the first Reference under References is exported.
                        invoiceModel.Reference = dblQ + xmlInvoiceLines.Element(ns + "References").Descendants(ns + "Reference").FirstOrDefault().Value + dblQ;
                    }

                    invoiceModel.ProductDescription = dblQ + xmlInvoiceLines.Element(ns + "ProductDescription").Value + dblQ;
                    // Quantity and unit price are parsed with the invariant culture and keep their
                    // scale, so "2.000" is written back as "2.000".
                    invoiceModel.ProductQuantity = Convert.ToDecimal(xmlInvoiceLines.Element(ns + "Quantity").Value, CultureInfo.InvariantCulture);
                    invoiceModel.UnitOfMesure = dblQ + xmlInvoiceLines.Element(ns + "UnitOfMeasure").Value + dblQ;
                    invoiceModel.UnitPrice = Convert.ToDecimal(xmlInvoiceLines.Element(ns + "UnitPrice").Value, CultureInfo.InvariantCulture);
                    invoiceModel.TaxPointDate = dblQ + xmlInvoiceLines.Element(ns + "TaxPointDate").Value + dblQ;
                    invoiceModel.Description = dblQ + xmlInvoiceLines.Element(ns + "Description").Value + dblQ;

                    // Debit Amount
                    // Must have one or the other [CreditAmount][DebitAmount]
                    if (xmlInvoiceLines.Descendants(ns + "CreditAmount").Any())
                    {
                        // When CreditAmount is present, debit is forced to 0 even if DebitAmount
                        // also exists. For example, CreditAmount 50.00 gives the columns 0 and
                        // 50.00.
                        invoiceModel.DebitAmount = 0;
                        invoiceModel.CreditAmount = Convert.ToDecimal(xmlInvoiceLines.Element(ns + "CreditAmount").Value, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Only reached when there is no CreditAmount. DebitAmount must then be a
                        // direct child of the Line, or Element returns null and the call throws.
                        invoiceModel.DebitAmount = Convert.ToDecimal(xmlInvoiceLines.Element(ns + "DebitAmount").Value, CultureInfo.InvariantCulture);
                        invoiceModel.CreditAmount = 0;
                    }

                    //<TaxType>IVA</TaxType>
                    invoiceModel.TaxType = dblQ + xmlInvoiceLines.Element(ns + "Tax").Descendants(ns + "TaxType").FirstOrDefault().Value + dblQ;

                    //<TaxCountry>PT</TaxCountry>
                    invoiceModel.TaxCountry = dblQ + xmlInvoiceLines.Element(ns + "Tax").Descendants(ns + "TaxCountryRegion").FirstOrDefault().Value + dblQ;

                    //<TaxCode>NOR</TaxCode>
                    invoiceModel.TaxCode = dblQ + xmlInvoiceLines.Element(ns + "Tax").Descendants(ns + "TaxCode").FirstOrDefault().Value + dblQ;

                    //<TaxPercentage>2300</TaxPercentage>
                    invoiceModel.TaxPercentage = Convert.ToDecimal(xmlInvoiceLines.Element(ns + "Tax").Descendants(ns + "TaxPercentage").FirstOrDefault().Value, CultureInfo.InvariantCulture);

                    // The exemption and settlement values are cleared for each line because they
                    // are optional.
                    invoiceModel.TaxExemptionReason = "";
                    invoiceModel.TaxExemptionCode = "";
                    invoiceModel.SettlementAmount = 0;

                    if (xmlInvoiceLines.Descendants(ns + "TaxExemptionReason").Any())
                    {
                        invoiceModel.TaxExemptionReason = dblQ + xmlInvoiceLines.Element(ns + "TaxExemptionReason").Value + dblQ ;
                    }
                    if (xmlInvoiceLines.Descendants(ns + "TaxExemptionCode").Any())
                    {
                        invoiceModel.TaxExemptionCode = dblQ + xmlInvoiceLines.Element(ns + "TaxExemptionCode").Value + dblQ;
                    }
                    // Elements looks only at direct children, unlike the Descendants checks above,
                    // so only a SettlementAmount placed directly under Line is picked up.
                    if (xmlInvoiceLines.Elements(ns + "SettlementAmount").Any())
                    {
                        invoiceModel.SettlementAmount = Convert.ToDecimal(xmlInvoiceLines.Element(ns + "SettlementAmount").Value, CultureInfo.InvariantCulture);
                    }

                    // The row has thirty columns: six invoice header fields, three totals, three
                    // withholding fields, then eighteen line fields. Decimals print with their
                    // parsed scale, for example 144.00 prints as "144.00".
                    csv.Append(invoiceModel.InvoiceNo + delimiter
                        + invoiceModel.InvoiceStatus + delimiter
                        + invoiceModel.InvoiceDate + delimiter
                        + invoiceModel.InvoiceType + delimiter
                        + invoiceModel.SystemEntryDate + delimiter
                        + invoiceModel.CustomerId + delimiter
                        + invoiceModel.TaxPayable.ToString() + delimiter
                        + invoiceModel.NetTotal.ToString() + delimiter
                        + invoiceModel.GrossTotal.ToString() + delimiter
                        + invoiceModel.WithholdingTaxType + delimiter
                        + invoiceModel.WithholdingTaxDescription + delimiter
                        + invoiceModel.WithholdingTaxAmount.ToString() + delimiter
                        + invoiceModel.LineNumber.ToString() + delimiter
                        + invoiceModel.ProductCode + delimiter
                        + invoiceModel.Reference + delimiter
                        + invoiceModel.ProductDescription + delimiter
                        + invoiceModel.ProductQuantity.ToString() + delimiter
                        + invoiceModel.UnitOfMesure + delimiter
                        + invoiceModel.UnitPrice.ToString() + delimiter
                        + invoiceModel.TaxPointDate + delimiter
                        + invoiceModel.Description + delimiter
                        + invoiceModel.DebitAmount.ToString() + delimiter
                        + invoiceModel.CreditAmount.ToString() + delimiter
                        + invoiceModel.TaxType + delimiter
                        + invoiceModel.TaxCountry + delimiter
                        + invoiceModel.TaxCode + delimiter
                        + invoiceModel.TaxPercentage.ToString() + delimiter
                        + invoiceModel.TaxExemptionReason + delimiter
                        + invoiceModel.TaxExemptionCode + delimiter
                        + invoiceModel.SettlementAmount.ToString() + crlf);
                    // Counts lines across all invoices, so two invoices with 3 and 2 lines return
                    // 5. An invoice without Line elements adds no rows.
                    totalRows++;

                }

            }

            // Save To File
            var streamWriter = new StreamWriter(csvFile);

            // WriteLine adds a trailing empty line, and the path constructor replaces any existing
            // file.
            streamWriter.WriteLine(csv.ToString());
            streamWriter.Close();

            return totalRows;
        }

        public string ConvertToDecimal()
        {
            return "";
        }
}
}
