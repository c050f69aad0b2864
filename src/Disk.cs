/*
 * Stores each named text as a file under root: UTF-8 bytes go through protect before writing and
 * through unprotect after reading.
 */
using System;
using System.IO;
using System.Text;

namespace Ixdaria.Printing
{
    /// <summary>Named records, a file each under root, encrypted through protect and unprotect.</summary>
    public sealed class Disk
    {
        private readonly string root;
        private readonly Func<byte[], byte[]> protect, unprotect;

        public Disk(string root, Func<byte[], byte[]> protect, Func<byte[], byte[]> unprotect) { this.root = root; this.protect = protect; this.unprotect = unprotect; }

        /// <summary>
        /// A missing file reads as null, not as empty text.
        /// </summary>
        public string Read(string name) { name = Path.Combine(root, name); return File.Exists(name) ? Encoding.UTF8.GetString(unprotect(File.ReadAllBytes(name))) : null; }

        /// <summary>
        /// Creating root first lets the first write succeed on a fresh root.
        /// </summary>
        public void Write(string name, string text) { Directory.CreateDirectory(root); File.WriteAllBytes(Path.Combine(root, name), protect(Encoding.UTF8.GetBytes(text))); }

        public void Delete(string name) { File.Delete(Path.Combine(root, name)); }
    }
}
