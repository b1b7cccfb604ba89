/*
 * xUnit tests that drive ReadXml against the sample file in the test binaries' base directory and
 * against small documents built by WriteXml. Each test class instance gets its own random temp
 * folder, created in the constructor and deleted in Dispose, so files never leak between tests.
 * The expected rows pin the CSV format: text is wrapped in $, a missing value is an unquoted empty
 * field, and numbers are bare with "." decimals.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using ImportSaftFac;
using Xunit;

namespace ImportSaftFac.Tests
{
    /// <summary>
    /// Goes through ReadXml as a COM client does: Read, then a Save method, then the CSV it wrote.
    /// One class, so tests never run in parallel over the static document that Read loads.
    /// </summary>
    public class ReadXmlTests : IDisposable
    {
        private readonly string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-saft.xml");
        /// <summary>
        /// xUnit builds one instance per test, so each test gets a fresh random folder name.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ReadXmlTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The true flag deletes the CSVs and saft.xml inside; without it Delete throws on a
            // non-empty folder.
            Directory.Delete(folder, true);
        }

        private string Csv(string name)
        {
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// Each row ends with CRLF and WriteLine adds one more line break after the last.
        /// </summary>
        private static void AssertRows(string csvFile, params string[] rows)
        {
            // For rows "a" and "b", the expected text is "a\r\nb\r\n" followed by
            // Environment.NewLine, so on Unix it ends with "\r\n\n".
            Assert.Equal(string.Join("\r\n", rows) + "\r\n" + Environment.NewLine, File.ReadAllText(csvFile));
        }

        private string WriteXml(string body)
        {
            // The XML lives in the same temp folder, so Dispose removes it too; a second call in
            // one test overwrites it.
            string file = Csv("saft.xml");
            // Unprefixed elements in body inherit this default namespace from the root.
            File.WriteAllText(file, "<AuditFile xmlns=\"urn:OECD:StandardAuditFile-Tax:PT_1.04_01\">" + body + "</AuditFile>");
            return file;
        }

        [Fact]
        public void ReadFillsHeaderFields()
        {
            ReadXml readXml = new ReadXml();
            readXml.Read(sample);

            Assert.Equal("1.04_01", readXml.version);
            Assert.Equal("500000000", readXml.nif);
            Assert.Equal("Exemplo Comercio Lda", readXml.companyName);
        }

        [Fact]
        public void ProductsWriteOneRowEachWithEmptyMissingGroup()
        {
            ReadXml readXml = new ReadXml();
            readXml.Read(sample);

            // In the second row the missing product group is a bare empty field, while every
            // present value is $-quoted.
            Assert.Equal(2, readXml.SaveProductToCsv(Csv("products.csv")));
            AssertRows(Csv("products.csv"),
                "$P$,$A001$,$Papelaria$,$Caderno A4$,$5600000000011$",
                "$S$,$S001$,,$Servico de entrega$,$S001$");
        }

        [Fact]
        public void CustomersFlattenAddressEmptyUnknownCountryAndMissingContacts()
        {
            ReadXml readXml = new ReadXml();
            readXml.Read(sample);

            // In the second row the unknown country comes out as "$$", a quoted empty value,
            // whereas the missing phone, fax and email are bare empty fields.
            Assert.Equal(2, readXml.SaveCustomerToCsv(Csv("customers.csv")));
            AssertRows(Csv("customers.csv"),
                "$C1$,$211001$,$501000001$,$Cliente Um SA$,$Avenida Central 10 2 Esquerdo$,$Porto$,$4000-100$,$PT$,0,$220000001$,$220000002$,$geral@cliente-um.example$",
                "$CF$,$Desconhecido$,$999999990$,$Consumidor final$,$Desconhecido$,$Desconhecido$,$Desconhecido$,$$,0,,,");
        }

        [Fact]
        public void CustomerWithoutBillingAddressThrowsAndWritesNoFile()
        {
            ReadXml readXml = new ReadXml();
            readXml.Read(WriteXml("<MasterFiles><Customer><CustomerID>C9</CustomerID><AccountID>1</AccountID>"
                + "<CustomerTaxID>1</CustomerTaxID><CompanyName>X</CompanyName></Customer></MasterFiles>"));

            // The customer has no BillingAddress, so the save is expected to throw before any file
            // is created.
            Assert.Throws<NullReferenceException>(() => readXml.SaveCustomerToCsv(Csv("customers.csv")));
            Assert.False(File.Exists(Csv("customers.csv")));
        }

        /// <summary>
        /// Header repeated per line, credit or debit, first Reference, exemption and settlement reset
        /// per line, withholding reset per invoice, and "." decimals under a "," culture.
        /// </summary>
        [Fact]
        public void InvoicesWriteOneRowPerLineWithInvariantDecimals()
        {
            // The culture is saved so the finally block restores it even when an assert throws;
            // otherwise pt-PT would stay set for later tests on this thread.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            ReadXml readXml = new ReadXml();
            readXml.Read(sample);
            try
            {
                // pt-PT uses "," as its decimal separator, so the expected "4.60" shows the output
                // ignores the current culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-PT");
                Assert.Equal(3, readXml.SaveInvoiceToCsv(Csv("invoices.csv")));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // The three rows count lines, while 2 counts invoices. The credit is 100.00 + 20.00
            // from the FT lines, and the debit of 10.00 is the NC line.
            Assert.Equal(2, readXml.invoiceEntries);
            Assert.Equal(10.00m, readXml.invoiceDebit);
            Assert.Equal(120.00m, readXml.invoiceCredit);
            // The NC row has empty withholding fields and amount 0, which shows the FT's IRS 2.30
            // does not carry over.
            AssertRows(Csv("invoices.csv"),
                "$FT A/1$,$N$,$2026-01-10$,$FT$,$2026-01-10T10:00:00$,$C1$,4.60,120.00,124.60,$IRS$,$Retencao IRS$,2.30,"
                + "1,$A001$,,$Caderno A4$,40,$UN$,2.50,$2026-01-10$,$Caderno A4$,0,100.00,$IVA$,$PT$,$ISE$,0,$Artigo 14.º do RITI$,$M16$,5.00",
                "$FT A/1$,$N$,$2026-01-10$,$FT$,$2026-01-10T10:00:00$,$C1$,4.60,120.00,124.60,$IRS$,$Retencao IRS$,2.30,"
                + "2,$S001$,,$Servico de entrega$,1,$UN$,20.00,$2026-01-10$,$Entrega$,0,20.00,$IVA$,$PT$,$NOR$,23,,,0",
                "$NC A/1$,$N$,$2026-01-20$,$NC$,$2026-01-20T09:30:00$,$CF$,2.30,10.00,12.30,,,0,"
                + "1,$S001$,$FT A/1$,$Servico de entrega$,0.5,$UN$,20.00,$2026-01-20$,$Desconto entrega$,10.00,0,$IVA$,$PT$,$NOR$,23,,,0");
        }

        /// <summary>
        /// Method rows before line rows; InfoMp only with a PaymentMechanism, InfoIva only with both
        /// TaxType and TaxPercentage; withholding, method and line values do not carry over.
        /// </summary>
        [Fact]
        public void PaymentsWriteMethodRowsThenLineRows()
        {
            ReadXml readXml = new ReadXml();
            readXml.Read(sample);

            // The first receipt gives 2 method rows and 2 line rows, and the second gives 1 of
            // each, for 6 in total.
            Assert.Equal(6, readXml.SavePaymentToCsv(Csv("payments.csv")));
            Assert.Equal(2, readXml.paymentEntries);
            // The credit is 112.30 = 100.00 + 12.30 from the first receipt's lines; the debit of
            // 10.00 is the second receipt's line referencing the NC.
            Assert.Equal(10.00m, readXml.paymentDebit);
            Assert.Equal(112.30m, readXml.paymentCredit);
            // These hold the document-level columns that repeat on every row of each receipt.
            string first = "$RC A/1$,$ABCD1236-1$,$2026-01-25$,$RC$,,$N$,$2026-01-25T11:00:00$,$C1$,0.00,112.30,112.30,";
            string second = "$RC A/2$,$ABCD1236-2$,$2026-01-28$,$RC$,,$N$,$2026-01-28T16:00:00$,$CF$,0.00,10.00,10.00,";
            AssertRows(Csv("payments.csv"),
                "$M$," + first + "$TB$,100.00,$2026-01-25$,0,,,0,0,,,0,$IRS$,2.30,0,1",
                "$M$," + first + ",12.30,$2026-01-25$,0,,,0,0,,,0,$IRS$,2.30,0,0",
                "$L$," + first + ",0,,1,$FT A/1$,$2026-01-10$,0,100.00,$IVA$,$NOR$,23,$IRS$,2.30,1,0",
                "$L$," + first + ",0,,2,$FT A/1$,$2026-01-10$,0,12.30,$IVA$,$NOR$,0,$IRS$,2.30,0,0",
                "$M$," + second + "$NU$,10.00,$2026-01-28$,0,,,0,0,,,0,,0,0,1",
                "$L$," + second + ",0,,1,$NC A/1$,$2026-01-20$,10.00,0,,,0,,0,0,0");
        }

        [Fact]
        public void NoPaymentsSectionWritesNoFileAndReturnsZero()
        {
            ReadXml readXml = new ReadXml();
            // A SourceDocuments element with no Payments is expected to return 0 and create no
            // file.
            readXml.Read(WriteXml("<SourceDocuments><SalesInvoices/></SourceDocuments>"));

            Assert.Equal(0, readXml.SavePaymentToCsv(Csv("payments.csv")));
            Assert.False(File.Exists(Csv("payments.csv")));
        }
    }
}
