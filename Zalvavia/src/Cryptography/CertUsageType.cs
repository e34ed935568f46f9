/*
 * Distinguishes certificate use for verification from use for decryption.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Zalvavia.Cryptography;

[Serializable]
internal enum CertUsageType
{
  Verification,
  Decryption
}
