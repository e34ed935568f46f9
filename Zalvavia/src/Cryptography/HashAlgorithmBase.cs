/*
 * Supplies path, stream and byte overloads that all end in the two abstract ComputeHash methods,
 * plus string forms that render the digest as lowercase hex.
 */
using System.IO;
using System.Linq;

namespace Zalvavia.Cryptography
{
    public abstract class HashAlgorithmBase : IHashAlgorithm
    {
        public abstract byte[] ComputeHash(Stream stream);

        public abstract byte[] ComputeHash(byte[] input);

        public string ComputeHashString(string filename)
        {
            return this.ToString(this.ComputeHash(filename));
        }

        /// <summary>
        /// A string argument here is a file path, not text to hash; the file is opened read-only
        /// while still letting others write to or delete it.
        /// </summary>
        public byte[] ComputeHash(string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                return this.ComputeHash(fs);
            }
        }

        public string ComputeHashString(Stream stream)
        {
            return this.ToString(this.ComputeHash(stream));
        }

        public string ComputeHashString(byte[] input)
        {
            return this.ToString(this.ComputeHash(input));
        }

        private string ToString(byte[] value)
        {
            // Gives two lowercase hex digits per byte, e.g. bytes 0x0A, 0xFF give "0aff".
            return string.Join("", value.Select(n => n.ToString("x2")).ToArray());
        }
    }
}
