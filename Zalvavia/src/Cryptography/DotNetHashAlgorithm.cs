/*
 * Adapts a .NET HashAlgorithm factory to HashAlgorithmBase; each ComputeHash call creates a new
 * instance from the factory and delegates to it, so calls share no hash state.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Zalvavia.Cryptography
{
    public class DotNetHashAlgorithm : HashAlgorithmBase
    {
        private readonly Func<HashAlgorithm> _createHash;

        public DotNetHashAlgorithm(Func<HashAlgorithm> createHash)
        {
            _createHash = createHash;
        }

        public override byte[] ComputeHash(Stream stream)
        {
            return _createHash().ComputeHash(stream);
        }

        public override byte[] ComputeHash(byte[] input)
        {
            return _createHash().ComputeHash(input);
        }
    }
}
