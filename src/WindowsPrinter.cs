/*
 * Lists installed printer names and sends byte arrays straight to a named printer through the
 * spooler, reporting Windows errors as Win32Exception and giving back the spooler's job number.
 */
using System;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ixdaria.Printing
{
    /// <summary>The Windows printers, and RAW documents through winspool.drv.</summary>
    public static class WindowsPrinter
    {
        [DllImport("winspool.drv", SetLastError = true)] private static extern bool OpenPrinterA(string name, out IntPtr handle, IntPtr defaults);
        /// <summary>
        /// Level 1 reads the three strings as the document name, output file and data type; with
        /// RAW the spooler sends the bytes to the printer unchanged.
        /// </summary>
        [DllImport("winspool.drv", SetLastError = true)] private static extern int StartDocPrinterA(IntPtr handle, int level, string[] docInfo);
        [DllImport("winspool.drv", SetLastError = true)] private static extern bool StartPagePrinter(IntPtr handle);
        [DllImport("winspool.drv", SetLastError = true)] private static extern bool WritePrinter(IntPtr handle, byte[] data, int count, out int written);
        [DllImport("winspool.drv", SetLastError = true)] private static extern bool EndPagePrinter(IntPtr handle);
        [DllImport("winspool.drv", SetLastError = true)] private static extern bool EndDocPrinter(IntPtr handle);
        [DllImport("winspool.drv")] private static extern bool ClosePrinter(IntPtr handle);

        public static string[] List() { return PrinterSettings.InstalledPrinters.Cast<string>().ToArray(); }

        public static void Check(string printer, byte[] raw)
        {
            // Names must match an installed printer exactly, so a typo in the query fails here
            // with a 400 before anything is spooled.
            if (!List().Contains(printer)) throw new ArgumentException("Impressora " + printer + " não instalada.");
            if (raw.Length == 0) throw new ArgumentException("Documento vazio.");
        }

        public static int Spool(string printer, byte[] raw)
        {
            if (!OpenPrinterA(printer, out var handle, IntPtr.Zero)) throw new Win32Exception();
            try
            {
                var job = StartDocPrinterA(handle, 1, new[] { "Ixdaria", null, "RAW" });
                // The calls stop at the first failure, whose last Windows error becomes the
                // exception; a zero job number means StartDocPrinterA failed.
                if (job == 0 || !StartPagePrinter(handle) || !WritePrinter(handle, raw, raw.Length, out _) || !EndPagePrinter(handle) || !EndDocPrinter(handle)) throw new Win32Exception();
                return job;
            }
            finally { ClosePrinter(handle); }
        }
    }
}
