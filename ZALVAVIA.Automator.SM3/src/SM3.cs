/*
 * Adapts BouncyCastle's SM3 digest to the .NET HashAlgorithm API. Input chunks stream into the
 * digest through HashCore, HashFinal returns the finished hash, and Initialize clears the state so
 * one instance can hash again.
 */
using Org.BouncyCastle.Crypto.Digests;
using System.Security.Cryptography;

namespace ZALVAVIA.Automator
{
    public class SM3 : HashAlgorithm
    {
        private readonly SM3Digest _digest;

        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private SM3()
        {
            _digest = new SM3Digest();
            _digest.Reset();
        }

        public static SM3 Create()
        {
            return new SM3();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            _digest.BlockUpdate(array, ibStart, cbSize);
        }

        protected override byte[] HashFinal()
        {
            byte[] hash = new byte[_digest.GetDigestSize()];
            // DoFinal writes the digest into hash and resets the digest state.
            _digest.DoFinal(hash, 0);
            return hash;
        }

        public override void Initialize()
        {
            _digest.Reset();
        }

        /// <summary>
        /// Reported in bits: SM3's 32-byte digest gives 32 * 8 = 256.
        /// </summary>
        public override int HashSize => _digest.GetDigestSize() * 8;
    }
}
