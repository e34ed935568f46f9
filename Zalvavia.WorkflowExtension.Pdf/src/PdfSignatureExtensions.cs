/*
 * Verifies the digital signatures embedded in PDF documents and extracts their signer
 * certificates. It works on signature objects from a PDFium wrapper and uses BouncyCastle for CMS
 * and the cryptography. The signed bytes are rebuilt from the signature's ByteRange by joining two
 * ranges of the document stream. They are then checked either as a bare PKCS#1 signature or as CMS
 * SignedData, whose signer infos are verified one by one. When BouncyCastle's generic verification
 * throws SecurityUtilityException, SM2 and DSTU 4145 signatures are checked by hand, with helpers
 * for the GOST 34.311 S-box and compressed binary-curve points. Each result is a pair: the signer
 * certificate and the exception that stopped verification, which is null on success.
 */
namespace Zalvavia.Workflow.Extension.Pdf;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Common;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Asn1.UA;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.IO;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using CmsSignedData = Org.BouncyCastle.Cms.CmsSignedData;

internal static class PdfSignatureExtensions
{
    /// <summary>
    /// Compressed S-box table of 64 bytes, holding two 4-bit entries per byte, for the GOST 34.311
    /// digest. ResolveDigest falls back to it when the signature parameters carry no table. Its
    /// length is also the only length accepted for a table read from parameters.
    /// </summary>
    private static readonly byte[]
        DefaultDke =
        {
            0xA9, 0xD6, 0xEB, 0x45, 0xF1, 0x3C, 0x70, 0x82, 0x80, 0xC4, 0x96, 0x7B, 0x23, 0x1F, 0x5E, 0xAD, 0xF6, 0x58,
            0xEB, 0xA4, 0xC0, 0x37, 0x29, 0x1D, 0x38, 0xD9, 0x6B, 0xF0, 0x25, 0xCA, 0x4E, 0x17, 0xF8, 0xE9, 0x72, 0x0D,
            0xC6, 0x15, 0xB4, 0x3A, 0x28, 0x97, 0x5F, 0x0B, 0xC1, 0xDE, 0xA3, 0x64, 0x38, 0xB5, 0x64, 0xEA, 0x2C, 0x17,
            0x9F, 0xD0, 0x12, 0x3E, 0x6D, 0xB8, 0xFA, 0xC5, 0x79, 0x04
        };

    /// <summary>
    /// Computes the trace of a binary-field element. Each of the FieldSize-1 rounds squares the
    /// running value and adds fe, so for m = 3 the result is fe + fe^2 + fe^4. In GF(2^m) this is
    /// always zero or one, which is why DecodePoint can compare it with curve.A or the stored y
    /// bit.
    /// </summary>
    private static Org.BouncyCastle.Math.EC.ECFieldElement Trace(Org.BouncyCastle.Math.EC.ECFieldElement fe)
    {
        var result = fe;
        for (var i = 1; i < fe.FieldSize; i++)
            result = result.Square().Add(fe);

        return result;
    }

    /// <summary>
    /// Solves z^2 + z = beta over a binary field with a randomised half-trace method. It returns
    /// null when no root exists. Zero input returns zero, since 0 + 0 = 0.
    /// </summary>
    private static Org.BouncyCastle.Math.EC.ECFieldElement? SolveQuadraticEquation(Org.BouncyCastle.Math.EC.ECCurve curve,
        Org.BouncyCastle.Math.EC.ECFieldElement beta)
    {
        if (beta.IsZero)
            return beta;

        var zero = curve.FromBigInteger(BigInteger.ValueOf(0));

        Org.BouncyCastle.Math.EC.ECFieldElement? z;
        Org.BouncyCastle.Math.EC.ECFieldElement? omega;

        // Random only picks the rho value; an unlucky rho just makes the outer loop run again.
        var rand = new Random();
        var m = beta.FieldSize;
        do
        {
            // Draws a random m-bit integer and maps it into the field as rho.
            var rhoVal = curve.FromBigInteger(new BigInteger(m, rand));

            z = zero;
            var w = beta;
            // After the m-1 rounds, w holds the trace of beta, while z has accumulated the
            // candidate root built from rho.
            for (var i = 1; i < m; i++)
            {
                var w2 = w.Square();
                z = z.Square().Add(w2.Multiply(rhoVal));
                w = w2.Add(beta);
            }

            // A nonzero trace of beta means the equation has no root in the field, so the caller
            // gets null.
            if (!w.IsZero)
                return null;

            // If z^2 + z is zero, then z is 0 or 1, which cannot solve the equation for a nonzero
            // beta, so a new rho is tried.
            omega = z.Square().Add(z);
        } while (omega.IsZero);

        return z;
    }

    /// <summary>
    /// Decompresses a point on a binary curve y^2 + xy = x^3 + ax^2 + b from its x bytes. The low
    /// bit of the last byte is the y hint. If the trace of x does not equal a, x's low bit is
    /// flipped. Dividing the curve equation by x^2 gives (y/x)^2 + y/x = x + a + b/x^2; that is
    /// solved for z, and then y = x·z. ValidatePoint rejects results that are not on the curve.
    /// </summary>
    private static ECPoint DecodePoint(Org.BouncyCastle.Math.EC.ECCurve curve, byte[] data)
    {
        var ypTilde =
            curve.FromBigInteger(BigInteger.ValueOf(data[^1] & 1));

        // The bytes are read as an unsigned big-endian integer, and they still include the hint
        // bit.
        var xp = curve.FromBigInteger(new BigInteger(1, data));
        if (!Trace(xp).Equals(curve.A))
            xp = xp.AddOne();

        Org.BouncyCastle.Math.EC.ECFieldElement? beta = null;

        if (xp.IsZero)
        {
            // At x = 0 the curve equation reduces to y^2 = b.
            beta = curve.B.Sqrt();
        }
        else
        {
            var bt = xp.Square().Invert().Multiply(curve.B).Add(curve.A).Add(xp);
            var z = SolveQuadraticEquation(curve, bt);

            if (z != null)
            {
                // Of the two roots z and z+1, the one whose trace matches the hint bit is kept.
                if (!Trace(z).Equals(ypTilde))
                    z = z.AddOne();

                beta = xp.Multiply(z);
            }
        }

        // Reached when SolveQuadraticEquation found no root, meaning the bytes are not a valid
        // x-coordinate.
        if (beta == null)
            throw new SignatureException("Invalid point compression");

        return curve.ValidatePoint(xp.ToBigInteger(), beta.ToBigInteger());
    }

    /// <summary>
    /// Builds curve parameters from an explicit DSTU binary-curve description. It reads: an
    /// optional tagged element that is skipped, the field (m plus one trinomial k or three
    /// pentanomial k values), aNum as a, aOctets as the b coefficient, nb as the order, and bOctets
    /// as the compressed base point. When littleEndian is set, the octet strings are reversed
    /// first.
    /// </summary>
    private static X9ECParameters? GetBinaryEcParameters(Org.BouncyCastle.Asn1.Asn1Sequence seq,
        bool littleEndian)
    {
        seq = Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(seq[0]);
        var n = 0;

        if (seq[n] is Asn1TaggedObject te)
        {
            // An explicit tag, or an implicit tag with number 0, is skipped; any other tagged
            // element is rejected.
            if (!te.IsExplicit() && te.TagNo != 0)
                throw new SignatureException("Error parsing public key information");

            n++;
        }

        var curveSeq = Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(seq[n++]);

        var k1 = 0;
        var k2 = 0;
        var k3 = 0;
        var m = DerInteger.GetInstance(curveSeq[0]).IntPositiveValueExact;
        // A single integer gives a trinomial basis and leaves k2 and k3 at zero; a sequence gives
        // the three pentanomial exponents.
        if (curveSeq[1] is DerInteger integer)
        {
            k1 = integer.IntPositiveValueExact;
        }
        else if (curveSeq[1] is Org.BouncyCastle.Asn1.Asn1Sequence kSeq)
        {
            k1 = DerInteger.GetInstance(kSeq[0]).IntPositiveValueExact;
            k2 = DerInteger.GetInstance(kSeq[1]).IntPositiveValueExact;
            k3 = DerInteger.GetInstance(kSeq[2]).IntPositiveValueExact;
        }

        var aNum = DerInteger.GetInstance(seq[n++]);
        var aOctets = Org.BouncyCastle.Asn1.Asn1OctetString.GetInstance(seq[n++]);
        var nb = DerInteger.GetInstance(seq[n++]);
        var bOctets = Org.BouncyCastle.Asn1.Asn1OctetString.GetInstance(seq[n]);

        var aBytes = aOctets.GetOctets();
        if (littleEndian)
            aBytes = Org.BouncyCastle.Utilities.Arrays.Reverse(aBytes);

        var curve = new F2mCurve(m, k1, k2, k3, aNum.Value, new BigInteger(1, aBytes));

        var bBytes = bOctets.GetOctets();
        if (littleEndian)
            bBytes = Org.BouncyCastle.Utilities.Arrays.Reverse(bBytes);

        return new X9ECParameters(curve, new X9ECPoint(DecodePoint(curve, bBytes), false),
            nb.Value);
    }

    /// <summary>
    /// Pulls the S-box table from the second element of DSTU signature-algorithm parameters. It
    /// succeeds only for the two DSTU OIDs, a two-element sequence, and an octet string of
    /// DefaultDke's length. Otherwise it returns false with dke null.
    /// </summary>
    private static bool GetDstu4145DKE(AlgorithmIdentifier algId, out byte[]? dke)
    {
        dke = null;
        if (algId.Parameters == null)
            return false;

        if (!algId.Algorithm.On(UAObjectIdentifiers.Dstu4145WithGost34311) &&
            !algId.Algorithm.On(UAObjectIdentifiers.Dstu4145WithDstu7564))
            return false;

        var seq = Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(algId.Parameters);
        if (seq.Count != 2)
            return false;

        var octetString = Org.BouncyCastle.Asn1.Asn1OctetString.GetInstance(seq[1])
            .GetOctets();

        if (octetString.Length != DefaultDke.Length)
            return false;

        dke = octetString;

        return true;
    }

    /// <summary>
    /// Decodes a DSTU 4145 public key. The BIT STRING wraps an octet string holding the compressed
    /// point, and its bytes are reversed for the Gost34311 variant. The curve comes from standard
    /// X9 parameters if the first element is an integer, from the named-curve table if it is an
    /// OID, and from GetBinaryEcParameters otherwise. An unknown named OID ends in the exception
    /// below.
    /// </summary>
    private static ECPublicKeyParameters GetDstu4145PublicKey(SubjectPublicKeyInfo info)
    {
        var data = Org.BouncyCastle.Asn1.Asn1OctetString.GetInstance(info.PublicKey.GetOctets())
            .GetOctets();

        if (info.Algorithm.Algorithm.On(UAObjectIdentifiers.Dstu4145WithGost34311))
            data = data.Reverse().ToArray();

        var seq = Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(info.Algorithm.Parameters);
        if (seq.Count == 0)
            throw new SignatureException("Error parsing public key information");

        var parameters = seq[0] is DerInteger
            ? X9ECParameters.GetInstance(seq)
            : (seq[0] is DerObjectIdentifier oid
                ? (Dstu4145NamedCurves.GetByOid(oid) is { } named ? new X9ECParameters(named.Curve, new X9ECPoint(named.G, false), named.N, named.H, named.GetSeed()) : null)
                : GetBinaryEcParameters(seq,
                    info.Algorithm.Algorithm.On(UAObjectIdentifiers.Dstu4145WithGost34311)));

        if (parameters == null)
            throw new SignatureException("Error parsing public key information");

        // An optional second element must be an S-box table of the expected length.
        if (seq.Count == 2 && Org.BouncyCastle.Asn1.Asn1OctetString.GetInstance(seq[1])
                .GetOctets()
                .Length != DefaultDke.Length)
            throw new SignatureException("Error parsing public key information");

        return new ECPublicKeyParameters(DecodePoint(parameters.Curve, data),
            new ECDomainParameters(parameters.Curve, parameters.G, parameters.N, parameters.H,
                parameters.GetSeed()));
    }

    /// <summary>
    /// Splits each byte into its high nibble and then its low nibble, so 0x3C becomes entries 3 and
    /// 12. Callers only pass 64-byte arrays, which fill all 128 entries.
    /// </summary>
    private static byte[] ExpandSBox(byte[] compressed)
    {
        var res = new byte[128];
        for (var i = 0; i < compressed.Length; i++)
        {
            res[i * 2] = (byte)((compressed[i] >> 4) & 0xF);
            res[(i * 2) + 1] = (byte)(compressed[i] & 0xF);
        }

        return res;
    }

    /// <summary>
    /// Chooses the digest for a signer. SM3 is matched by OID prefix. GOST 34.311 gets its S-box
    /// from the signature-algorithm parameters or from DefaultDke. Everything else goes through
    /// BouncyCastle's OID lookup. signatureAlgId matters only in the GOST case.
    /// </summary>
    internal static IDigest ResolveDigest(AlgorithmIdentifier digestAlgId, AlgorithmIdentifier signatureAlgId)
    {
        if (digestAlgId.Algorithm.On(GMObjectIdentifiers.sm3))
            return new SM3Digest();

        if (digestAlgId.Algorithm.Equals(UAObjectIdentifiers.Gost34311))
        {
            if (!GetDstu4145DKE(signatureAlgId, out var dke))
                dke = DefaultDke;

            return new Gost3411Digest(ExpandSBox(dke!));
        }

        return DigestUtilities.GetDigest(digestAlgId.Algorithm);
    }

    /// <summary>
    /// Joins the two ByteRange segments [start1, len1, start2, len2], skipping the gap between
    /// them. For [0, 100, 200, 50] the stream yields bytes 0–99 and then 200–249. No bounds are
    /// checked here; Verify calls ByteRangeValid before hashing.
    /// </summary>
    internal static Stream GetByteRangeStream(this PDFiumCore.PdfSignature signature, Stream documentStream)
    {
        var byteRange = signature.GetByteRange();

        var rangeStream = new Streams.RangeStream(documentStream, byteRange[2], byteRange[3]);
        return new Streams.ConcatStream(new Streams.RangeStream(documentStream, byteRange[0], byteRange[1]), rangeStream);
    }

    /// <summary>
    /// Parses Contents only, with no detached content attached. This is enough to list certificates
    /// but not to verify a detached signature. Signers pad Contents with zeros, so the CMS is read as
    /// the first object of the stream and the padding after it is left alone.
    /// </summary>
    internal static CmsSignedData? GetCmsSignedData(this PDFiumCore.PdfSignature signature)
    {
        if (signature.IsPkcs1())
            return null;

        var data = signature.GetContents();

        if (data.Length != 0)
            return new CmsSignedData(new MemoryStream(data));

        return null;
    }

    /// <summary>
    /// Encapsulated and timestamp signatures carry their content inside the CMS, so Contents is
    /// parsed alone. Detached signatures get the ByteRange stream attached as the signed content,
    /// which signer verification then hashes.
    /// </summary>
    internal static CmsSignedData? GetCmsSignedData(this PDFiumCore.PdfSignature signature, Stream documentStream)
    {
        if (signature.IsPkcs1())
            return null;

        var signedData = signature.GetContents();

        if (signedData.Length == 0)
            return null;

        return signature.IsPkcs1() || signature.IsPkcs7Encapsulated() || signature.IsTimestampSignature()
            ? new CmsSignedData(new MemoryStream(signedData))
            : new CmsSignedData(new CmsProcessableInputStream(signature.GetByteRangeStream(documentStream)),
                new MemoryStream(signedData));
    }

    /// <summary>
    /// Writes the whole content through a sink feeding the digest, then finalises it. The digest
    /// object is used up by the call, so each call needs a fresh one.
    /// </summary>
    internal static byte[] GetContentDigest(IDigest digest, CmsProcessable content)
    {
        using (var dOut = new DigestSink(digest))
        {
            content.Write(dOut);
        }

        return DigestUtilities.DoFinal(digest);
    }

    /// <summary>
    /// Wraps each BouncyCastle certificate as a .NET X509Certificate2; the conversion runs lazily
    /// as the sequence is enumerated.
    /// </summary>
    internal static IEnumerable<X509Certificate2> GetSignerCertificates2(this PDFiumCore.PdfSignature signature)
    {
        return signature.GetSignerCertificates().Select(cert => new X509Certificate2(DotNetUtilities.ToX509Certificate(cert)));
    }

    /// <summary>
    /// PKCS#1 signatures yield the single certificate stored in Cert. For CMS, each signer info is
    /// matched to the first certificate with its SignerID, and signers with no match are dropped,
    /// so fewer certificates than signers may come back.
    /// </summary>
    internal static IEnumerable<Org.BouncyCastle.X509.X509Certificate> GetSignerCertificates(this PDFiumCore.PdfSignature signature)
    {
        if (signature.IsPkcs1())
            return
            [
                new Org.BouncyCastle.X509.X509Certificate(signature.GetCert())
            ];

        var signedData = signature.GetCmsSignedData();
        if (signedData == null)
            return Array.Empty<Org.BouncyCastle.X509.X509Certificate>();

        var certs = signedData.GetCertificates();
        return signedData.GetSignerInfos()
            .GetSigners()
            .Select(signer => certs.EnumerateMatches(signer.SignerID).FirstOrDefault())
            .Where(cert => cert != null)
            .Cast<Org.BouncyCastle.X509.X509Certificate>();
    }

    /// <summary>
    /// The SubFilter names are compared exactly with an ordinal comparison, so a difference in case
    /// does not match.
    /// </summary>
    internal static bool IsPkcs1(this PDFiumCore.PdfSignature signature)
    {
        return string.Equals("adbe.x509.rsa_sha1", signature.GetSubFilter(), StringComparison.Ordinal);
    }

    internal static bool IsPkcs7Encapsulated(this PDFiumCore.PdfSignature signature)
    {
        return string.Equals("adbe.pkcs7.sha1", signature.GetSubFilter(), StringComparison.Ordinal);
    }

    /// <summary>
    /// Document timestamps are recognised by the Type entry of the V dictionary, not by SubFilter;
    /// a missing V gives false.
    /// </summary>
    internal static bool IsTimestampSignature(this PDFiumCore.PdfSignature signature)
    {
        return string.Equals("DocTimeStamp", signature.GetDictionaryValue("V")?.GetByteStringValue("Type"), StringComparison.Ordinal);
    }

    /// <summary>
    /// Same pairs as Verify, with certificates converted to X509Certificate2 and a null signer kept
    /// as null.
    /// </summary>
    internal static IEnumerable<(X509Certificate2? signer, Exception? doesntVerify)> Verify2(this PDFiumCore.PdfSignature signature, Stream documentStream)
    {
        return signature.Verify(documentStream)
            .Select(t => (t.signer == null ? null : new X509Certificate2(DotNetUtilities.ToX509Certificate(t.signer)),
                t.doesntVerify));
    }

    /// <summary>
    /// Lazy iterator; nothing is read until it is enumerated. Failures never escape: each one is
    /// caught and returned with the certificate found so far. PKCS#1 yields exactly one pair, CMS
    /// yields one pair per signer info, and an empty or absent CMS yields nothing.
    /// </summary>
    internal static IEnumerable<(Org.BouncyCastle.X509.X509Certificate? signer, Exception? doesntVerify)> Verify(
        this PDFiumCore.PdfSignature signature, Stream documentStream)
    {
        if (signature.IsPkcs1())
        {
            Org.BouncyCastle.X509.X509Certificate? cert = null;
            Exception? verificationException = null;

            try
            {
                // A certificate that fails to parse is also caught, so the pair then carries a
                // null certificate.
                cert = new Org.BouncyCastle.X509.X509Certificate(signature.GetCert());
                if (!signature.VerifyPkcs1(cert, documentStream))
                {
                    throw new SignatureException("Signature validation failed");
                }
            }
            catch (Exception ex)
            {
                verificationException = ex;
            }

            yield return (cert, verificationException);
            yield break;
        }

        var cms = signature.GetCmsSignedData(documentStream);
        if (cms == null)
            yield break;

        var certs = cms.GetCertificates();
        var signers = cms.GetSignerInfos();

        foreach (var signer in signers.GetSigners())
        {
            Org.BouncyCastle.X509.X509Certificate? cert = null;
            Exception? verificationException = null;

            try
            {
                cert = certs.EnumerateMatches(signer.SignerID).FirstOrDefault();
                if (cert == null)
                {
                    // Document timestamps may leave out the TSA certificate. The ID's certificate
                    // is then reported, and verification fails without a certificate.
                    cert = signer.SignerID.Certificate;
                    if (!signature.IsTimestampSignature())
                        throw new SignatureException("Signer certificate not found");
                }

                // The ByteRange is checked once per signer, before any hashing, and an
                // out-of-range value is reported as that signer's exception.
                if (!ByteRangeValid(signature.GetByteRange(), (ulong)documentStream.Length))
                {
                    throw new SignatureException("Invalid ByteRange");
                }

                if (!signature.Verify(cms, signer, documentStream))
                {
                    throw new SignatureException("Signature validation failed");
                }
            }
            catch (Exception ex)
            {
                verificationException = ex;
            }

            yield return (cert, verificationException);
        }
    }

    /// <summary>
    /// Accepts exactly four entries where the first range starts at 0 and is non-empty, the second
    /// starts after the first ends, and the second ends inside the document. For [0, 100, 200, 50]:
    /// end1 = 99 and end2 = 249, so a 250-byte file passes and a 249-byte file fails.
    /// </summary>
    internal static bool ByteRangeValid(uint[] value, ulong documentSize)
    {
        if (value.Length != 4)
            return false;

        var start1 = value[0];
        var length1 = value[1];
        var start2 = value[2];
        var length2 = value[3];

        var end1 = start1 + length1 - 1;
        var end2 = start2 + length2 - 1;

        return start1 == 0 && length1 > 0 && start2 > end1 && end2 < documentSize;
    }

    /// <summary>
    /// Checks one signer info against the document. signer.Verify checks the signature and the
    /// message digest against the content held by cms. Timestamp and encapsulated signatures then
    /// also compare a digest inside the CMS with a fresh digest of the ByteRange. If BouncyCastle
    /// cannot handle the algorithm and throws SecurityUtilityException, SM2 and DSTU 4145 are
    /// verified manually and any other algorithm is rethrown.
    /// </summary>
    internal static bool Verify(this PDFiumCore.PdfSignature signature, CmsSignedData cms, SignerInformation signer,
        Stream documentStream)
    {
        var certs = cms.GetCertificates();
        var cert = certs.EnumerateMatches(signer.SignerID).FirstOrDefault();
        // This throw sits outside the try, so it always reaches the caller, where Verify's
        // iterator catches it.
        if (cert == null && !signature.IsTimestampSignature())
            throw new Exception("Signer certificate not found");

        try
        {
            // A timestamp whose TSA certificate is absent gets here with a null cert and fails
            // rather than throwing.
            if (cert == null || !signer.Verify(cert))
                return false;

            if (signature.IsTimestampSignature())
            {
                // Reads the digest that the timestamp token recorded for the document bytes.
                var tst = new ArchiveTimeStamp(cms.ContentInfo);

                var timestampDigestValue = tst.GetTimeStampDigestValue();
                var contentAsInputStream = new CmsProcessableInputStream(signature.GetByteRangeStream(documentStream));

                var digestAlgId = signer.DigestAlgorithmID;
                // The certificate's key algorithm is preferred so that a DSTU S-box in its key
                // parameters reaches ResolveDigest.
                var signMethodAlgId = cert?.SubjectPublicKeyInfo.Algorithm ?? signer.SignatureAlgorithm;

                var contentDigest = GetContentDigest(ResolveDigest(digestAlgId, signMethodAlgId),
                    contentAsInputStream);

                if (!Arrays.AreEqual(timestampDigestValue, contentDigest))
                    throw new CmsException("timestamp-digest value does not match calculated value");
            }
            else if (signature.IsPkcs7Encapsulated())
            {
                // The encapsulated content must be plain data: an octet string holding the digest
                // of the ByteRange bytes.
                if (!PkcsObjectIdentifiers.Data.Equals(cms.SignedData.EncapContentInfo.ContentType))
                    throw new CmsException("Invalid encapsulated content type");

                var octetString =
                    Org.BouncyCastle.Asn1.Asn1OctetString.GetInstance(cms.SignedData.EncapContentInfo.Content)
                        .GetOctets();

                var contentAsInputStream = new CmsProcessableInputStream(signature.GetByteRangeStream(documentStream));

                var digestAlgId = signer.DigestAlgorithmID;
                var signMethodAlgId = cert?.SubjectPublicKeyInfo.Algorithm ?? signer.SignatureAlgorithm;

                var contentDigest = GetContentDigest(ResolveDigest(digestAlgId, signMethodAlgId),
                    contentAsInputStream);

                if (!Arrays.AreEqual(octetString, contentDigest))
                    throw new CmsException("digest value does not match calculated value");
            }

            return true;
        }
        catch (SecurityUtilityException)
        {
            ISigner sigSigner;
            CmsProcessable processableContent;

            if (signer.SignatureAlgorithm.Algorithm.Equals(GMObjectIdentifiers.sm2sign))
            {
                processableContent = new CmsProcessableInputStream(signature.GetByteRangeStream(documentStream));

                var digestAlgId = signer.DigestAlgorithmID;
                var signMethodAlgId = cert?.SubjectPublicKeyInfo.Algorithm ?? signer.SignatureAlgorithm;

                sigSigner = new SM2Signer(ResolveDigest(digestAlgId, signMethodAlgId));
            }
            else if (signer.SignatureAlgorithm.Algorithm.On(UAObjectIdentifiers.Dstu4145WithGost34311) ||
                     signer.SignatureAlgorithm.Algorithm.On(UAObjectIdentifiers.Dstu4145WithDstu7564))
            {
                processableContent = new CmsProcessableInputStream(signature.GetByteRangeStream(documentStream));

                var digestAlgId = signer.DigestAlgorithmID;
                var signMethodAlgId = cert?.SubjectPublicKeyInfo.Algorithm ?? signer.SignatureAlgorithm;

                sigSigner = new Dstu4145Signer(ResolveDigest(digestAlgId, signMethodAlgId), true);
            }
            else
            {
                throw;
            }

            // Uses the certificate's own signature algorithm to choose the key decoding:
            // DSTU-signed certificates go through GetDstu4145PublicKey, and the rest go through
            // cert.GetPublicKey.
            var signSpec = !(cert!.SignatureAlgorithm.Algorithm.On(UAObjectIdentifiers.Dstu4145WithGost34311) ||
                             cert.SignatureAlgorithm.Algorithm.On(UAObjectIdentifiers.Dstu4145WithDstu7564))
                ? cert.GetPublicKey()
                : GetDstu4145PublicKey(cert.SubjectPublicKeyInfo);

            // false puts the signer into verification mode.
            sigSigner.Init(false, signSpec);

            // With signed attributes, the message-digest attribute must equal the ByteRange
            // digest, and the signature covers the DER-encoded attributes. Without them, the
            // signature covers the content bytes directly.
            if (signer.SignedAttributes != null)
            {
                var expectedDigest = Asn1OctetString.GetInstance(signer.SignedAttributes[CmsAttributes.MessageDigest].AttrValues
                    .First()).GetOctets();

                var digestAlgId = signer.DigestAlgorithmID;
                var signMethodAlgId = cert?.SubjectPublicKeyInfo.Algorithm ?? signer.SignatureAlgorithm;

                var digest = GetContentDigest(ResolveDigest(digestAlgId, signMethodAlgId), processableContent);

                if (!Arrays.AreEqual(expectedDigest, digest))
                    throw new CmsException("message-digest attribute value does not match calculated value");

                var attr = signer.GetEncodedSignedAttributes();
                sigSigner.BlockUpdate(attr, 0, attr.Length);
            }
            else
            {
                using (SignerSink sOut = new(sigSigner))
                {
                    processableContent.Write(sOut);
                }
            }

            return sigSigner.VerifySignature(signer.GetSignature());
        }
    }

    /// <summary>
    /// Checks an adbe.x509.rsa_sha1 signature. The verifier is built from the certificate's public
    /// key and the certificate's signature algorithm, and the ByteRange bytes are streamed through
    /// it. A signature with a different SubFilter returns false.
    /// </summary>
    internal static bool VerifyPkcs1(this PDFiumCore.PdfSignature signature, Org.BouncyCastle.X509.X509Certificate cert, Stream documentStream)
    {
        if (!signature.IsPkcs1())
            return false;

        var signedData = signature.GetContents();

        // Contents is padded with zeros in the file, so the octet string is read as the first object
        // of the stream and the padding after it is left alone. Anything that is not an octet string
        // is treated as an empty signature, which then fails verification.
        var sigoctet = Asn1Object.FromStream(new MemoryStream(signedData)) is Org.BouncyCastle.Asn1.Asn1OctetString oct ? oct.GetOctets() : Array.Empty<byte>();

        var calc = new Asn1VerifierFactoryProvider(cert.GetPublicKey())
            .CreateVerifierFactory(cert.SignatureAlgorithm)
            .CreateCalculator();

        // The calculator stream is closed after all document bytes are copied and before GetResult
        // is read.
        using (var stream = calc.Stream)
        using (var pdfData = signature.GetByteRangeStream(documentStream))
        {
            pdfData.CopyTo(stream);
        }

        return calc.GetResult()
            .IsVerified(sigoctet);
    }
}
