/*
 * Hashing contract over a file name, a stream or a byte array, returning raw bytes or a string
 * form.
 */
using System.IO;

namespace Zalvavia.Cryptography
{
  public interface IHashAlgorithm
  {
    string ComputeHashString(string filename);
    byte[] ComputeHash(string filename);
    string ComputeHashString(Stream stream);
    byte[] ComputeHash(Stream stream);
    string ComputeHashString(byte[] input);
    byte[] ComputeHash(byte[] input);
  }
}
