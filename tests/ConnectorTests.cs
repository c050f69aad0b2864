/*
 * Runs one end-to-end pass against the real listener and spooler: pairs through HTTP, lists and
 * prints, checks refused prints, then shows that re-pairing and Revoke each shut out the old token
 * and that the history logged the first print.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Xunit;

namespace Ixdaria.Printing
{
    /// <summary>The jobs, through the classes as MainForm joins them.</summary>
    public sealed class ConnectorTests
    {
        [Fact]
        public void PairListPrintAndRevoke()
        {
            var disk = new Disk(Path.GetTempFileName() + ".d", data => ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser), data => ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
            var pairing = new Pairing(disk); var erp = new WebClient { BaseAddress = "http://localhost:17843/" };
            using (var server = new LocalServer(pairing, new PrintCore(disk, WindowsPrinter.Check, WindowsPrinter.Spool), WindowsPrinter.List))
            {
                server.Start();
                var replaced = pairing.Generate(); var code = pairing.Generate();
                // Two Generate calls can draw the same code, so the replaced one is only checked
                // as refused when it differs.
                if (code != replaced) Assert.Null(pairing.Connect(replaced));
                // The body {"token":"..."} split on quotes leaves the token at index 3, since
                // Base64 holds no quote.
                erp.Headers["Authorization"] = "Bearer " + erp.UploadString("pair", code).Split('"')[3];
                Assert.Null(pairing.Connect(code)); Assert.Contains("Termica", erp.DownloadString("printers"));
                // CUPS keeps each job's bytes.
                var job = erp.UploadString("print?printer=Termica", "\u001b@Oi\n").Split(':', '}')[1];
                // A job number such as 7 is padded to the spool file d00007-001.
                Assert.Equal("\u001b@Oi\n", File.ReadAllText("/var/spool/cups/d" + job.PadLeft(5, '0') + "-001"));
                Assert.Throws<WebException>(() => erp.UploadString("print?printer=Nenhuma", "Oi"));
                Assert.Throws<WebException>(() => erp.UploadString("print?printer=Termica", ""));
                // The refused prints spooled nothing.
                Assert.Contains(":" + (int.Parse(job) + 1) + "}", erp.UploadString("print?printer=Termica", "Oi"));
                var token = pairing.Connect(pairing.Generate()); Assert.Contains("401", Assert.Throws<WebException>(() => erp.DownloadString("printers")).Message);
                Assert.True(pairing.Accepts(token)); pairing.Revoke(); Assert.False(pairing.Accepts(token));
                // The first print's five bytes, ESC @ O i and a newline, are logged with its job
                // number.
                Assert.Contains("Termica\t5 bytes\tjob " + job + "\n", disk.Read("historico"));
            }
        }
    }
}
