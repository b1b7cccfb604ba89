/*
 * Holds the values for one invoice CSV row. The first group comes from the invoice header, totals
 * and withholding, and the second group comes from a single Line and its Tax element. InvoiceToCsv
 * keeps the first group across all lines of an invoice and overwrites the second group for each
 * line. The text properties hold values already wrapped in the field marker, and the decimal
 * properties are formatted only when the row is built.
 */
namespace ImportSaftFac.Models
{
    class InvoiceModel
    {
        /// <summary>
        /// Header values that stay the same for every line row of one invoice.
        /// </summary>
        public string InvoiceNo { get; set; }
        public string InvoiceStatus { get; set; }
        public string InvoiceDate { get; set; }
        public string InvoiceType { get; set; }
        public string SystemEntryDate { get; set; }
        public string CustomerId { get; set; }
        /// <summary>
        /// The three document totals, parsed with the invariant culture.
        /// </summary>
        public decimal TaxPayable { get; set; }
        public decimal NetTotal { get; set; }
        public decimal GrossTotal { get; set; }
        public string WithholdingTaxType { get; set; }
        public string WithholdingTaxDescription { get; set; }
        public decimal WithholdingTaxAmount { get; set; }
        /// <summary>
        /// The values from here down are reassigned for every Line element.
        /// </summary>
        public int LineNumber { get; set; }
        public string ProductCode { get; set; }
        public string Reference { get; set; }
        public string ProductDescription { get; set; }
        public decimal ProductQuantity { get; set; }
        /// <summary>
        /// Receives the UnitOfMeasure element's text.
        /// </summary>
        public string UnitOfMesure { get; set; }
        public decimal UnitPrice { get; set; }
        public string TaxPointDate { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Only one of DebitAmount and CreditAmount is nonzero for a line, because InvoiceToCsv
        /// sets the other to 0.
        /// </summary>
        public decimal DebitAmount { get; set; }
        public decimal CreditAmount { get; set; }
        public string TaxType { get; set; }
        public string TaxCountry { get; set; }
        public string TaxCode { get; set; }
        public decimal TaxPercentage { get; set; }
        public string TaxExemptionReason { get; set; }
        public string TaxExemptionCode { get; set; }
        public decimal SettlementAmount { get; set; }

        /// <summary>
        /// Resets all thirty properties to empty strings or 0. InvoiceToCsv calls it once per
        /// invoice, not once per line.
        /// </summary>
        public void Clean()
        {
            InvoiceNo = "";
            InvoiceStatus = "";
            InvoiceDate = "";
            InvoiceType = "";
            SystemEntryDate = "";
            CustomerId = "";
            TaxPayable = 0;
            NetTotal = 0;
            GrossTotal = 0;
            WithholdingTaxType = "";
            WithholdingTaxDescription = "";
            WithholdingTaxAmount = 0;
            LineNumber = 0;
            ProductCode = "";
            Reference = "";
            ProductDescription = "";
            ProductQuantity = 0;
            UnitOfMesure = "";
            UnitPrice = 0;
            TaxPointDate = "";
            Description = "";
            DebitAmount = 0;
            CreditAmount = 0;
            TaxType = "";
            TaxCountry = "";
            TaxCode = "";
            TaxPercentage = 0;
            TaxExemptionReason = "";
            TaxExemptionCode = "";
            SettlementAmount = 0;
        }
    }
}
