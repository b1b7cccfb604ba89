/*
 * Converts the Payment elements of a SAF-T style XML document into a flat text file with
 * comma-separated columns, and returns how many rows it wrote. Save walks each Payment, first
 * writing one "M" row per PaymentMethod and then one "L" row per Line. It reuses a single
 * PaymentModel throughout, so header values set once per payment repeat on every row of that
 * payment. Clean, CleanMethod and CleanLine are called between payments, method rows and line
 * rows. The rows are built in memory and written to the file in one step at the end.
 */
namespace ImportSaftFac.Library
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;
    using ImportSaftFac.Models;

    /// <summary>
    /// Holds no state between calls apart from the two line flags, which Save resets before each
    /// Line it reads.
    /// </summary>
    internal class PaymentToCsv
    {
        private readonly string delimiter = ",";
        /// <summary>
        /// Each text value is wrapped between two copies of this marker, and numeric columns are
        /// written without it, so a reader can tell the two kinds of column apart.
        /// </summary>
        private readonly string dblQ = "$";
        private readonly string crlf = "\r\n";

        /// <summary>
        /// These are set while one Line's Tax element is read and decide whether that row's InfoIva
        /// becomes 1.
        /// </summary>
        private bool lineTaxType;
        private bool lineTaxPercentage;

        public int Save(XDocument doc, XNamespace ns, string csvFile)
        {
            // The invariant culture stays on the calling thread after Save returns. It makes
            // decimal.ToString write "." as the decimal separator, so 1234.5 is written as 1234.5
            // and never as 1234,5.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

            // One model instance carries values across rows, so each row's output depends on which
            // fields the Clean methods reset.
            PaymentModel paymentModel = new PaymentModel();
            StringBuilder csvPayments = new StringBuilder();

            // Only Payment elements under SourceDocuments/Payments are taken. Payment elements
            // elsewhere in the document are ignored.
            var xElements = doc.Descendants(ns.GetName("SourceDocuments"))
                .Descendants(ns.GetName("Payments"))
                .Descendants(ns.GetName("Payment"))
                .ToList();
            int totalRows = 0;

            foreach (XElement xe in xElements)
            {
                // Runs at the start of every payment so that optional fields such as the
                // withholding values do not carry over from the previous payment.
                paymentModel.Clean();
                // These elements are required: if one is missing, Element returns null and reading
                // .Value throws NullReferenceException, which aborts the whole save before
                // anything is written.
                paymentModel.PaymentRefNo = dblQ + xe.Element(ns.GetName("PaymentRefNo")).Value + dblQ;
                paymentModel.Atcud = dblQ + xe.Element(ns.GetName("ATCUD")).Value + dblQ;

                paymentModel.TransactionDate = dblQ + xe.Element(ns.GetName("TransactionDate")).Value + dblQ;
                paymentModel.PaymentType = dblQ + xe.Element(ns.GetName("PaymentType")).Value + dblQ;
                // Metodo is always written as an empty column between PaymentType and
                // PaymentStatus.
                paymentModel.Metodo = "";
                paymentModel.SystemEntryDate = dblQ + xe.Element(ns.GetName("SystemEntryDate")).Value + dblQ;

                paymentModel.CustomerID = dblQ + xe.Element(ns.GetName("CustomerID")).Value + dblQ;
                // Takes the first PaymentStatus under DocumentStatus. If there is none,
                // FirstOrDefault returns null and .Value throws.
                paymentModel.PaymentStatus = dblQ + xe.Element(ns.GetName("DocumentStatus"))
                    .Descendants(ns.GetName("PaymentStatus"))
                    .ToList()
                    .FirstOrDefault().Value + dblQ;

                // The totals are parsed with the invariant culture, so "150.75" becomes 150.75. A
                // value in a different format throws FormatException.
                paymentModel.TaxPayable = Convert.ToDecimal(
                    xe.Element(ns.GetName("DocumentTotals"))
                        .Descendants(ns.GetName("TaxPayable"))
                        .ToList()
                        .FirstOrDefault().Value,
                    CultureInfo.InvariantCulture);

                paymentModel.NetTotal = Convert.ToDecimal(
                    xe.Element(ns.GetName("DocumentTotals"))
                        .Descendants(ns.GetName("NetTotal"))
                        .ToList()
                        .FirstOrDefault().Value,
                    CultureInfo.InvariantCulture);

                paymentModel.GrossTotal = Convert.ToDecimal(
                    xe.Element(ns.GetName("DocumentTotals"))
                        .Descendants(ns.GetName("GrossTotal"))
                        .ToList()
                        .FirstOrDefault().Value,
                    CultureInfo.InvariantCulture);

                // Withholding values are optional. When they are absent, the columns keep whatever
                // Clean left at the start of the payment.
                if (xe.Descendants(ns.GetName("WithholdingTax")).Descendants(ns.GetName("WithholdingTaxType")).Any())
                {
                    paymentModel.WithholdingTaxType = dblQ + xe.Element(ns.GetName("WithholdingTax"))
                        .Descendants(ns.GetName("WithholdingTaxType"))
                        .ToList()
                        .FirstOrDefault().Value + dblQ;
                }

                if (xe.Descendants(ns.GetName("WithholdingTax")).Descendants(ns.GetName("WithholdingTaxAmount")).Any())
                {
                    paymentModel.WithholdingTaxAmount = Convert.ToDecimal(
                        xe.Element(ns.GetName("WithholdingTax"))
                            .Descendants(ns.GetName("WithholdingTaxAmount"))
                            .ToList()
                            .FirstOrDefault().Value,
                        CultureInfo.InvariantCulture);
                }

                // Each PaymentMethod produces one "M" row. A payment with no PaymentMethod
                // produces no "M" rows at all.
                foreach (var xeMethod in xe.Descendants(ns.GetName("PaymentMethod")).ToList())
                {
                    paymentModel.Tipo = dblQ + "M" + dblQ;
                    // Method rows always report InfoIva 0. InfoMp becomes 1 only when a
                    // PaymentMechanism is present.
                    paymentModel.InfoIva = 0;
                    if (xeMethod.Descendants(ns.GetName("PaymentMechanism")).Any())
                    {
                        paymentModel.PaymentMechanism = dblQ + xeMethod.Element(ns.GetName("PaymentMechanism")).Value + dblQ;
                        paymentModel.InfoMp = 1;
                    }
                    if (xeMethod.Descendants(ns.GetName("PaymentAmount")).Any())
                    {
                        paymentModel.PaymentAmount = Convert.ToDecimal(xeMethod.Element(ns.GetName("PaymentAmount")).Value, CultureInfo.InvariantCulture);
                    }
                    if (xeMethod.Descendants(ns.GetName("PaymentDate")).Any())
                    {
                        paymentModel.PaymentDate = dblQ + xeMethod.Element(ns.GetName("PaymentDate")).Value + dblQ;
                    }

                    // The 27 columns run in a fixed order that the "L" row append repeats exactly.
                    // Adding or moving a column means changing both appends the same way.
                    csvPayments.Append(
                        paymentModel.Tipo + delimiter +
                        paymentModel.PaymentRefNo + delimiter +
                        paymentModel.Atcud + delimiter +
                        paymentModel.TransactionDate + delimiter +
                        paymentModel.PaymentType + delimiter +
                        paymentModel.Metodo + delimiter +
                        paymentModel.PaymentStatus + delimiter +
                        paymentModel.SystemEntryDate + delimiter +
                        paymentModel.CustomerID + delimiter +
                        paymentModel.TaxPayable.ToString() + delimiter +
                        paymentModel.NetTotal.ToString() + delimiter +
                        paymentModel.GrossTotal.ToString() + delimiter +
                        paymentModel.PaymentMechanism + delimiter +
                        paymentModel.PaymentAmount.ToString() + delimiter +
                        paymentModel.PaymentDate + delimiter +
                        paymentModel.LineNumber.ToString() + delimiter +
                        paymentModel.OriginatingON + delimiter +
                        paymentModel.InvoiceDate + delimiter +
                        paymentModel.DebitAmount.ToString() + delimiter +
                        paymentModel.CreditAmount.ToString() + delimiter +
                        paymentModel.TaxType + delimiter +
                        paymentModel.TaxCode + delimiter +
                        paymentModel.TaxPercentage.ToString() + delimiter +
                        paymentModel.WithholdingTaxType + delimiter +
                        paymentModel.WithholdingTaxAmount.ToString() + delimiter +
                        paymentModel.InfoIva.ToString() + delimiter +
                        paymentModel.InfoMp.ToString() +
                        crlf);

                    // Counts rows, not payments. A payment with 2 PaymentMethod and 3 Line
                    // elements adds 5.
                    totalRows++;
                    // Clears the method values between "M" rows, so one method's mechanism, amount
                    // or date does not appear on the next row.
                    paymentModel.CleanMethod();
                }

                // Line rows follow all the method rows of the same payment. They are written with
                // the header and withholding values of that payment.
                if (xe.Descendants(ns.GetName("Line")).Any())
                {
                    foreach (var xeLine in xe.Descendants(ns.GetName("Line")).ToList())
                    {
                        paymentModel.Tipo = dblQ + "L" + dblQ;
                        paymentModel.InfoMp = 0;
                        // LineNumber must be an integer string. A value such as "1.0" makes
                        // Convert.ToInt32 throw FormatException.
                        paymentModel.LineNumber = Convert.ToInt32(xeLine.Element(ns.GetName("LineNumber")).Value);
                        paymentModel.OriginatingON = dblQ + xeLine.Element(ns.GetName("SourceDocumentID"))
                            .Descendants(ns.GetName("OriginatingON"))
                            .ToList()
                            .FirstOrDefault().Value + dblQ;
                        paymentModel.InvoiceDate = dblQ + xeLine.Element(ns.GetName("SourceDocumentID"))
                            .Descendants(ns.GetName("InvoiceDate"))
                            .ToList()
                            .FirstOrDefault().Value + dblQ;

                        // A line normally carries a debit or a credit. The amount that is absent
                        // keeps the value left by Clean or CleanLine.
                        if (xeLine.Descendants(ns.GetName("DebitAmount")).Any())
                        {
                            paymentModel.DebitAmount = Convert.ToDecimal(xeLine.Element(ns.GetName("DebitAmount")).Value, CultureInfo.InvariantCulture);
                        }

                        if (xeLine.Descendants(ns.GetName("CreditAmount")).Any())
                        {
                            paymentModel.CreditAmount = Convert.ToDecimal(xeLine.Element(ns.GetName("CreditAmount")).Value, CultureInfo.InvariantCulture);
                        }

                        // Both flags are reset for every line, so a previous line's Tax cannot
                        // turn on InfoIva for this one.
                        this.lineTaxType = false;
                        this.lineTaxPercentage = false;
                        if (xeLine.Descendants(ns.GetName("Tax")).Any())
                        {
                            if (xeLine.Element(ns.GetName("Tax")).Descendants(ns.GetName("TaxType")).Any())
                            {
                                paymentModel.TaxType = dblQ + xeLine.Element(ns.GetName("Tax")).Descendants(ns.GetName("TaxType"))
                                                   .ToList()
                                                   .FirstOrDefault().Value + dblQ;
                                this.lineTaxType = true;
                            }

                            if (xeLine.Element(ns.GetName("Tax")).Descendants(ns.GetName("TaxCode")).Any())
                            {
                                paymentModel.TaxCode = dblQ + xeLine.Element(ns.GetName("Tax")).Descendants(ns.GetName("TaxCode"))
                            .ToList()
                            .FirstOrDefault().Value + dblQ;
                            }

                            if (xeLine.Element(ns.GetName("Tax")).Descendants(ns.GetName("TaxPercentage")).Any())
                            {
                                paymentModel.TaxPercentage = Convert.ToDecimal(xeLine.Element(ns.GetName("Tax")).Descendants(ns.GetName("TaxPercentage"))
                                                                     .ToList()
                                                                     .FirstOrDefault().Value, CultureInfo.InvariantCulture);
                                this.lineTaxPercentage = true;
                            }

                            // InfoIva is set to 1 only when both TaxType and TaxPercentage are
                            // found. TaxCode alone does not affect it.
                            if (this.lineTaxType & this.lineTaxPercentage)
                            {
                                paymentModel.InfoIva = 1;
                            }

                        }

                        // Uses the same column layout as the "M" rows. Here Tipo is "L", InfoMp is
                        // 0, and the method columns hold whatever CleanMethod left.
                        csvPayments.Append(
                            paymentModel.Tipo + delimiter +
                            paymentModel.PaymentRefNo + delimiter +
                            paymentModel.Atcud + delimiter +
                            paymentModel.TransactionDate + delimiter +
                            paymentModel.PaymentType + delimiter +
                            paymentModel.Metodo + delimiter +
                            paymentModel.PaymentStatus + delimiter +
                            paymentModel.SystemEntryDate + delimiter +
                            paymentModel.CustomerID + delimiter +
                            paymentModel.TaxPayable.ToString() + delimiter +
                            paymentModel.NetTotal.ToString() + delimiter +
                            paymentModel.GrossTotal.ToString() + delimiter +
                            paymentModel.PaymentMechanism + delimiter +
                            paymentModel.PaymentAmount.ToString() + delimiter +
                            paymentModel.PaymentDate + delimiter +
                            paymentModel.LineNumber.ToString() + delimiter +
                            paymentModel.OriginatingON + delimiter +
                            paymentModel.InvoiceDate + delimiter +
                            paymentModel.DebitAmount.ToString() + delimiter +
                            paymentModel.CreditAmount.ToString() + delimiter +
                            paymentModel.TaxType + delimiter +
                            paymentModel.TaxCode + delimiter +
                            paymentModel.TaxPercentage.ToString() + delimiter +
                            paymentModel.WithholdingTaxType + delimiter +
                            paymentModel.WithholdingTaxAmount.ToString() + delimiter +
                            paymentModel.InfoIva.ToString() + delimiter +
                            paymentModel.InfoMp.ToString() +
                            crlf);

                        totalRows++;
                        // Clears the line values before the next Line so that tax and amount
                        // fields do not carry forward.
                        paymentModel.CleanLine();
                    }
                }
            }

            // The StreamWriter overwrites any existing file at csvFile and writes UTF-8 text.
            var sw = new StreamWriter(csvFile);

            // WriteLine adds one more line break after the final row's crlf, so the file ends with
            // an empty line.
            sw.WriteLine(csvPayments.ToString());

            sw.Close();

            // The count covers both "M" and "L" rows and is 0 when the document has no Payment
            // elements.
            return totalRows;
        }
    }
}
