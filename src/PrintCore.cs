using System;

namespace Ixdaria.Printing
{
    /// <summary>Checks and spools a RAW print, and keeps the send history on the Disk.</summary>
    public sealed class PrintCore
    {
        private readonly Disk disk; private readonly Action<string, byte[]> check; private readonly Func<string, byte[], int> spool;

        public PrintCore(Disk disk, Action<string, byte[]> check, Func<string, byte[], int> spool) { this.disk = disk; this.check = check; this.spool = spool; }

        public int Print(string printer, byte[] raw)
        {
            check(printer, raw); var job = spool(printer, raw);
            // One lock, so two prints at once keep both lines.
            lock (disk) disk.Write("historico", disk.Read("historico") + $"{DateTime.Now}\t{printer}\t{raw.Length} bytes\tjob {job}\n");
            return job;
        }
    }
}
