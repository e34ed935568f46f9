/*
 * Internal digest contract: feed bytes singly or in blocks, write the result into a buffer, and
 * reset.
 */
namespace Org.BouncyCastle.Crypto
{
  internal interface IDigest
  {
    string AlgorithmName { get; }
    int GetDigestSize();
    int GetByteLength();
    void Update(byte input);
    void BlockUpdate(byte[] input, int inOff, int length);
    int DoFinal(byte[] output, int outOff);
    void Reset();
  }
}
