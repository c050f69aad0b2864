/*
 * Pairs the ERP: Generate holds one six-digit code for five minutes, Connect spends it on a random
 * token kept on the Disk, and Accepts compares each request's token with it. Locks take the Disk,
 * as PrintCore does.
 */
using System;
using System.Security.Cryptography;

namespace Ixdaria.Printing
{
    /// <summary>One-time pairing codes, in memory, and the ERP's access token, on the Disk.</summary>
    public sealed class Pairing
    {
        private readonly Disk disk; private string pending; private DateTime expires;

        public Pairing(Disk disk) { this.disk = disk; }

        /// <summary>
        /// Four random bytes modulo 1000000, padded by D6, give codes such as 000042; a new code
        /// replaces any pending one.
        /// </summary>
        public string Generate() { var code = (BitConverter.ToUInt32(Random(4), 0) % 1000000).ToString("D6"); lock (disk) { pending = code; expires = DateTime.UtcNow.AddMinutes(5); } return code; }

        public string Connect(string code)
        {
            lock (disk)
            {
                if (pending == null || code != pending || DateTime.UtcNow > expires) return null;
                var token = Convert.ToBase64String(Random(32)); pending = null; disk.Write("token", token); return token;
            }
        }

        public bool Accepts(string token) { return token != null && token == disk.Read("token"); }

        public void Revoke() { lock (disk) { pending = null; disk.Delete("token"); } }

        private static byte[] Random(int count) { var bytes = new byte[count]; new RNGCryptoServiceProvider().GetBytes(bytes); return bytes; }
    }
}
