/*
 * Declares hashing over a file path, a stream or a byte array, each returned as raw bytes or as a
 * string.
 */
using System.Buffers.Text;
using System.IO;
using System.Security.Cryptography;

namespace Zalvavia.Data.Cryptography
{
  public interface IHashAlgorithm
  {
    string ComputeHashString( string filename );
    byte[] ComputeHash( string filename );

    string ComputeHashString( Stream stream );
    byte[] ComputeHash( Stream stream );

    string ComputeHashString( byte[] input );
    byte[] ComputeHash( byte[] input );
  }
}
