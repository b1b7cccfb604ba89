/*
 * Holds one customer's values for CustomerToCsv, with the text fields stored already wrapped in
 * the field marker and ready to be joined into a row. The same instance is reused for each
 * customer and reset with Clean first.
 */
namespace ImportSaftFac.Models
{
    class CustomerModel
    {
        public string CustomerId { get; set; }
        public string AccountId { get; set; }
        public string CustomerTaxId { get; set; }
        public string CompanyName { get; set; }
        public string AddressDetail { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public int SelfBillingIndicator { get; set; }
        public string Telephone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// Resets every string to an empty string rather than null and the indicator to 0, so a
        /// field left unassigned adds an empty column.
        /// </summary>
        public void Clean()
        {
            CustomerId = "";
            AccountId = "";
            CustomerTaxId = "";
            CompanyName = "";
            AddressDetail = "";
            City = "";
            PostalCode = "";
            Country = "";
            SelfBillingIndicator = 0;
            Telephone = "";
            Fax = "";
            Email = "";
        }
    }
}
