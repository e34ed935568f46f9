using System.Net;
using System.Net.Http;
using System.Security;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ProxyAssembly
{
    /// <summary>
    /// The web proxy of the client's HTTP calls. Utility.SetProxy and the proxy dialog fill its
    /// static settings from the user configuration; UseConfig = false installs it as
    /// HttpClient.DefaultProxy, true goes back to the system's proxy settings.
    /// </summary>
    public class MyProxy : IWebProxy
    {
        private static readonly IWebProxy SystemProxy = HttpClient.DefaultProxy;
        private static bool _useConfig = true;

        public static bool IsProxyBypass { get; set; }
        public static string ProxyCertStore { get; set; }
        public static string ProxyDomain { get; set; }
        public static string ProxyPassword { get; set; }
        public static string ProxyUrl { get; set; }
        public static string ProxyUser { get; set; }
        public static SecureString PW { get; set; }

        public static bool UseConfig
        {
            get => _useConfig;
            set
            {
                _useConfig = value;
                HttpClient.DefaultProxy = value ? SystemProxy : new MyProxy();
            }
        }

        // Without a user name the logged-on user's credentials are sent.
        public ICredentials Credentials
        {
            get => string.IsNullOrEmpty(ProxyUser) ? CredentialCache.DefaultCredentials : new NetworkCredential(ProxyUser, Password(), ProxyDomain);
            set { }
        }

        public Uri GetProxy(Uri destination) => IsBypassed(destination) ? destination : new Uri(ProxyUrl);

        public bool IsBypassed(Uri host) => IsProxyBypass || string.IsNullOrEmpty(ProxyUrl) || host.IsLoopback;

        /// <summary>
        /// PW holds the password as stored: plain, or "base64 CMS/!!!/thumbprint" (encrypted by the
        /// proxy dialog for a certificate in the ProxyCertStore store).
        /// </summary>
        private static string Password()
        {
            var text = PW == null ? "" : new NetworkCredential("", PW).Password;
            var marker = text.IndexOf("/!!!/", StringComparison.Ordinal);
            if (marker < 0)
            {
                return text;
            }

            if (!Enum.TryParse<StoreName>(ProxyCertStore, out var storeName))
            {
                storeName = StoreName.My;
            }

            var thumbprint = text[(marker + 5)..];
            foreach (var location in new[] { StoreLocation.LocalMachine, StoreLocation.CurrentUser })
            {
                using var store = new X509Store(storeName, location);
                store.Open(OpenFlags.ReadOnly);
                var certs = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                if (certs.Count > 0)
                {
                    var cms = new EnvelopedCms();
                    cms.Decode(Convert.FromBase64String(text[..marker]));
                    cms.Decrypt(certs);
                    return Encoding.UTF8.GetString(cms.ContentInfo.Content);
                }
            }

            return text;
        }
    }
}
