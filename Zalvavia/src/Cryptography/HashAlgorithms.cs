/*
 * Holds shared IHashAlgorithm instances built once in the static constructor; each wraps a
 * factory, so every hash call gets its own underlying algorithm object.
 */
using System.Security.Cryptography;

namespace Zalvavia.Cryptography
{
    public static class HashAlgorithms
    {
        public static readonly IHashAlgorithm SHA1;
        public static readonly IHashAlgorithm MD5;
        public static readonly IHashAlgorithm SHA256;
        public static readonly IHashAlgorithm SM3;
        static HashAlgorithms()
        {
            SHA1 = new DotNetHashAlgorithm(() => System.Security.Cryptography.SHA1.Create());
            SHA256 = new DotNetHashAlgorithm(() => System.Security.Cryptography.SHA256.Create());
            // The Chinese national standard hash (GB/T 32905), from BouncyCastle's digest.
            SM3 = new DotNetHashAlgorithm(() => ZALVAVIA.Automator.SM3.Create());
            
            try
            {
                // Creating MD5 once up front probes whether the platform allows it; if creation
                // throws, MD5 falls back to the BouncyCastle MD5Digest, so callers get an MD5
                // either way.
                System.Security.Cryptography.MD5.Create();
                MD5 = new DotNetHashAlgorithm(() => System.Security.Cryptography.MD5.Create());
            }
            catch
            {
                MD5 = new BouncyCastleHashAlgorithm(() => new Org.BouncyCastle.Crypto.Digests.MD5Digest());
            }
        }
    }
}
