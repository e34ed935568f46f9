using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;

namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// DSTU 4145 signature check over a digest, as CMS signer verification needs it: the data is
/// hashed with the given digest, and the signature value (an OCTET STRING, or the bare octets)
/// holds s then r, each half of it; littleEndian values are stored byte-reversed. Only
/// verification is supported.
/// </summary>
public class Dstu4145Signer(IDigest digest, bool littleEndian) : ISigner
{
    private readonly Org.BouncyCastle.Crypto.Signers.Dstu4145Signer _signer = new();

    public string AlgorithmName => digest.AlgorithmName + "withDSTU4145";

    public void Init(bool forSigning, ICipherParameters parameters)
    {
        if (forSigning)
            throw new NotSupportedException("DSTU 4145 signing is not supported");
        _signer.Init(false, parameters);
        digest.Reset();
    }

    public void Update(byte input) => digest.Update(input);

    public void BlockUpdate(byte[] input, int inOff, int inLen) => digest.BlockUpdate(input, inOff, inLen);

    public void BlockUpdate(ReadOnlySpan<byte> input) => digest.BlockUpdate(input);

    public int GetMaxSignatureSize() => throw new NotSupportedException();

    public byte[] GenerateSignature() => throw new NotSupportedException("DSTU 4145 signing is not supported");

    public bool VerifySignature(byte[] signature)
    {
        var hash = new byte[digest.GetDigestSize()];
        digest.DoFinal(hash, 0);
        byte[] bytes;
        try
        {
            bytes = Asn1OctetString.GetInstance(signature).GetOctets();
        }
        catch (ArgumentException)
        {
            bytes = signature;
        }
        if (littleEndian)
            bytes = bytes.Reverse().ToArray();
        var half = bytes.Length / 2;
        var s = new BigInteger(1, bytes, 0, half);
        var r = new BigInteger(1, bytes, half, half);
        return _signer.VerifySignature(hash, r, s);
    }

    public void Reset() => digest.Reset();
}
