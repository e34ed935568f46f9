/*
 * Adapts a BouncyCastle digest to HashAlgorithmBase, creating a fresh digest from the supplied
 * factory on every call so no digest state carries over between hashes.
 */
using Org.BouncyCastle.Crypto;
using System;
using System.IO;

namespace Zalvavia.Cryptography
{
    public class BouncyCastleHashAlgorithm : HashAlgorithmBase
    {
        private readonly Func<IDigest> _createHash;

        public BouncyCastleHashAlgorithm(Func<IDigest> createHash)
        {
            _createHash = createHash;
        }

        public override byte[] ComputeHash(Stream stream)
        {
            IDigest md5 = _createHash();
            byte[] result = new byte[md5.GetDigestSize()];
            byte[] buffer = new byte[4092];
            int bytes;
            // Feeds the stream in chunks until Read returns 0; DoFinal then writes the digest into
            // result, which is sized from GetDigestSize.
            while ((bytes = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                md5.BlockUpdate(buffer, 0, bytes);
            }
            md5.DoFinal(result, 0);
            return result;
        }

        public override byte[] ComputeHash(byte[] input)
        {
            IDigest md5 = _createHash();
            byte[] result = new byte[md5.GetDigestSize()];

            md5.BlockUpdate(input, 0, input.Length);
            md5.DoFinal(result, 0);

            return result;
        }
    }
}
