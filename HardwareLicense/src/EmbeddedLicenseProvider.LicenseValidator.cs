/*
 * Verifies a signed license blob against an RSA key that is loaded once and cached in activeKey.
 * On first use, an embedded resource is read, decrypted in CBC mode with the algorithm from
 * CipherFactory, and parsed in sequence by ReadComponent into a modulus and exponent. The private
 * components are also read when enough bytes remain. The blob is then split into a length-prefixed
 * signature and trailing data, which go with the key to the outer
 * EmbeddedLicenseProvider.VerifySignature.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace HardwareLicense
{
    internal partial class EmbeddedLicenseProvider : LicenseProvider
    {
        internal partial class LicenseValidator
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool VerifySignature(byte[] l)
            {
                try
                {
                    // The key is loaded only while activeKey is null, and the empty catch swallows
                    // any loading failure, so verification below still runs with whatever
                    // activeKey holds.
                    if (activeKey == null)
                    {
                        BinaryReader binaryReader = new BinaryReader(typeof(EmbeddedResources.CipherFactory).Assembly.GetManifestResourceStream(EmbeddedResources.CipherFactory.GetString(7040)))
                        {
                            BaseStream = {Position = 0L}
                        };
                        var array = binaryReader.ReadBytes((int)binaryReader.BaseStream.Length);
                        var array2 = new byte[32];
                        var array3 = new byte[16];
                        var symmetricAlgorithm = EmbeddedResources.CipherFactory.CreateAlgorithm();
                        symmetricAlgorithm.Mode = CipherMode.CBC;
                        var dec = symmetricAlgorithm.CreateDecryptor(array2, array3);
                        var memoryStream = new MemoryStream();
                        var cryptoStream = new CryptoStream(memoryStream, dec, CryptoStreamMode.Write);
                        cryptoStream.Write(array, 0, array.Length);
                        // FlushFinalBlock processes the last block and strips padding before
                        // memoryStream is read, so without it array4 would lack its final bytes.
                        cryptoStream.FlushFinalBlock();
                        var array4 = memoryStream.ToArray();
                        memoryStream.Close();
                        cryptoStream.Close();
                        binaryReader.Close();
                        activeKey = new RsaKey(1024);
                        // num is the shared read offset that each ReadComponent call advances, so
                        // the call order must match the layout of the decrypted bytes.
                        var num = 0;
                        activeKey.Modulus = new KeyComponent(ReadComponent(ref num, array4));
                        activeKey.Exponent = new KeyComponent(ReadComponent(ref num, array4));
                        // More than one byte left after the public part means the private
                        // components follow.
                        if (num < array4.Length - 1)
                        {
                            activeKey.PrimeP = new KeyComponent(ReadComponent(ref num, array4));
                            activeKey.PrimeQ = new KeyComponent(ReadComponent(ref num, array4));
                            activeKey.ExponentP = new KeyComponent(ReadComponent(ref num, array4));
                            activeKey.ExponentQ = new KeyComponent(ReadComponent(ref num, array4));
                            activeKey.Coefficient = new KeyComponent(ReadComponent(ref num, array4));
                            activeKey.PrivateExponent = new KeyComponent(ReadComponent(ref num, array4));
                        }
                    }
                }
                catch
                {
                }
                if (l == null)
                {
                    return false;
                }
                try
                {
                    var stream = new MemoryStream(l);
                    var binaryReader2 = new BinaryReader(stream);
                    stream.Position = 0L;
                    // The layout is a 4-byte Int32 length n, then n signature bytes, then data.
                    // For example, a 100-byte blob with n = 64 leaves 100 - 4 - 64 = 32 data
                    // bytes.
                    var array5 = binaryReader2.ReadBytes(binaryReader2.ReadInt32());
                    var array6 = binaryReader2.ReadBytes((int)(stream.Length - 4L - array5.Length));
                    binaryReader2.Close();
                    // Arguments go in the order key, data, signature.
                    return EmbeddedLicenseProvider.VerifySignature(activeKey, array6, array5);
                }
                catch
                {
                    // Any exception while parsing or verifying yields false, such as one from a
                    // negative length prefix.
                    return false;
                }
            }
        }
    }
}
