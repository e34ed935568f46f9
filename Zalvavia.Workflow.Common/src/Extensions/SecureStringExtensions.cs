/*
 * Extension-method shortcuts that turn a string into a SecureString and back, each passing
 * straight through to EncryptDecryptKeyBased.
 */
using System.Security;

namespace Zalvavia.Workflow.Common.Extensions
{
    public static class SecureStringExtensions
    {
        public static SecureString ToSecureString(this string value)
            => EncryptDecryptKeyBased.StringToSecureString(value);

        public static string ToNormalString(this SecureString value)
            => EncryptDecryptKeyBased.SecureStringToString(value);
    }
}
