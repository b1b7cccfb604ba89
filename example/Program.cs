/*
 * Command-line driver that loads a SAF-T file through ReadXml and then writes four CSV files into
 * the output folder. Read runs first, and every later call works on the ReadXml instance it
 * filled. The invoice and payment totals are printed right after their matching Save call, which
 * is the same order the tests use.
 */
using System;
using System.IO;
using ImportSaftFac;

namespace Example
{
    /// <summary>
    /// Does the COM client's part: reads a SAF-T (PT) file, prints the header values, then writes
    /// the four CSV files and prints their row counts and the file totals.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Exactly two arguments are needed: the input path and the output folder. Any other
            // count prints usage and exits with code 1 before touching the file system.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono Example.exe <saft.xml> <output folder>");
                return 1;
            }

            // CreateDirectory does nothing when the folder already exists, so the program can be
            // run again into the same folder.
            Directory.CreateDirectory(args[1]);
            ReadXml readXml = new ReadXml();
            readXml.Read(args[0]);
            Console.WriteLine("version: " + readXml.version);
            Console.WriteLine("nif: " + readXml.nif);
            Console.WriteLine("companyName: " + readXml.companyName);

            Console.WriteLine("products: " + readXml.SaveProductToCsv(Path.Combine(args[1], "products.csv")));
            Console.WriteLine("customers: " + readXml.SaveCustomerToCsv(Path.Combine(args[1], "customers.csv")));
            Console.WriteLine("invoice lines: " + readXml.SaveInvoiceToCsv(Path.Combine(args[1], "invoices.csv")));
            Console.WriteLine("invoiceEntries: " + readXml.invoiceEntries);
            Console.WriteLine("invoiceDebit: " + readXml.invoiceDebit);
            Console.WriteLine("invoiceCredit: " + readXml.invoiceCredit);
            Console.WriteLine("payment rows: " + readXml.SavePaymentToCsv(Path.Combine(args[1], "payments.csv")));
            Console.WriteLine("paymentEntries: " + readXml.paymentEntries);
            Console.WriteLine("paymentDebit: " + readXml.paymentDebit);
            Console.WriteLine("paymentCredit: " + readXml.paymentCredit);
            // Only the success path returns a code; an exception from Read or a Save call
            // propagates out of Main uncaught.
            return 0;
        }
    }
}
