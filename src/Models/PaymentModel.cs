/*
 * Holds the values for a payment export, split into three groups that can each be reset alone.
 * Header values are cleared by Clean, payment method values by CleanMethod, and line values by
 * CleanLine. Resetting one group leaves the others as they are, so header values can stay in place
 * while method or line values are replaced.
 */
namespace ImportSaftFac.Models
{
    class PaymentModel
    {
        // Header Model
        public string Tipo { get; set; }
        public string PaymentRefNo { get; set; }
        public string Atcud { get; set; }
        public string TransactionDate { get; set; }
        public string PaymentType { get; set; }
        public string Metodo { get; set; }
        public string PaymentStatus { get; set; }
        public string SystemEntryDate { get; set; }
        public string CustomerID { get; set; }
        public decimal TaxPayable { get; set; }
        public decimal NetTotal { get; set; }
        public decimal GrossTotal { get; set; }
        public string WithholdingTaxType { get; set; }
        public decimal WithholdingTaxAmount { get; set; }

        // Method
        public string PaymentMechanism { get; set; }
        public decimal PaymentAmount { get; set; }
        public string PaymentDate { get; set; }

        // Line Model
        public int LineNumber { get; set; }
        public string OriginatingON { get; set; }
        public string InvoiceDate { get; set; }
        public decimal DebitAmount { get; set; }
        public decimal CreditAmount { get; set; }
        public string TaxType { get; set; }
        public string TaxCode { get; set; }
        public decimal TaxPercentage { get; set; }

        // External Info
        public int InfoIva { get; set; }
        public int InfoMp { get; set; }

        /// <summary>
        /// Resets only the fourteen header properties. The method, line and Info values keep
        /// whatever they held before.
        /// </summary>
        public void Clean()
        {
            Tipo = "";
            PaymentRefNo = "";
            Atcud = "";
            TransactionDate = "";
            PaymentType = "";
            Metodo = "";
            PaymentStatus = "";
            SystemEntryDate = "";
            CustomerID = "";
            TaxPayable = 0;
            NetTotal = 0;
            GrossTotal = 0;
            WithholdingTaxType = "";
            WithholdingTaxAmount = 0;
        }

        /// <summary>
        /// Resets the three method properties and InfoMp.
        /// </summary>
        public void CleanMethod()
        {
            PaymentMechanism = "";
            PaymentAmount = 0;
            PaymentDate = "";
            InfoMp = 0;
        }

        /// <summary>
        /// Resets the eight line properties and InfoIva.
        /// </summary>
        public void CleanLine()
        {
            LineNumber = 0;
            OriginatingON = "";
            InvoiceDate = "";
            DebitAmount = 0;
            CreditAmount = 0;
            TaxType = "";
            TaxCode = "";
            TaxPercentage = 0;
            InfoIva = 0;
        }
    }
}
