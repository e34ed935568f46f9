/*
 * Resolves the system client certificate configuration. A zalvavia-system.pfx file in the current
 * config directory takes precedence. That file is loaded eagerly with the password from the
 * ZALVAVIA_SYSTEM_CERT_PWD environment variable and placed in Certificate. Store lookup attributes
 * are read from the clientCertificate element only when that file is absent.
 * CopyFileToCurrentUserStore uses the same file to install the certificate in the current user's
 * personal store.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Security;

public class SystemCertificateOptions : CertificateOptions {
    public const string CertificatePwdVariable = "ZALVAVIA_SYSTEM_CERT_PWD";
    public static string CertificateFilename = Path.Combine(ZalvaviaConfigPath.CurrentConfig, "zalvavia-system.pfx");

    public static XmlConfigSource ConfigSource = new() {
        QualifiedTypeName = typeof(SystemCertificateOptions).AssemblyQualifiedName,
        SourceFileName = Path.Combine(ZalvaviaConfigPath.CurrentConfig, "serviceauth.xml"),
        SchemaFileName = Path.Combine(ZalvaviaConfigPath.Schemas, "serviceauth.xsd"),
        SourceXPath = "//clientCertificate",
        FileNotFoundAction = FileNotFoundAction.None
    };

    /// <summary>
    /// Returns null when there is no file and the element lacks usable store attributes. A file
    /// that exists but fails to load throws rather than falling back to the element.
    /// </summary>
    public static SystemCertificateOptions Parse(XElement element) {
        X509Certificate2 certFile = ReadCertificateFile();
        if (certFile != null) {
            return new SystemCertificateOptions {
                Certificate = certFile
            };
        }

        return ReadCertificateOptions(element);
    }

    public static void CopyFileToCurrentUserStore() {
        X509Certificate2 cert = ReadCertificateFile();
        // Without the file there is nothing to copy.
        if (cert == null) {
            return;
        }
            
        using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser)) {
            store.Open(OpenFlags.ReadWrite);
            // The certificate is added only when the store does not already hold it, so repeated
            // calls add it once.
            if (!store.Certificates.Contains(cert)) {
                store.Add(cert);
            }
            store.Close();
        }
    }

    private static X509Certificate2 ReadCertificateFile() {
        // The config file system is created here and disposed in finally, when it implements
        // IDisposable, even if loading throws.
        IConfigFileSystem cfs = ConfigFileSystemHelper.CreateBase(null);
        try {
            if (!cfs.FileExists(CertificateFilename)) {
                return null;
            }
                
            var cfo = new CertificateFromFileOptions {
                Path = CertificateFilename,
                Password = Environment.GetEnvironmentVariable(CertificatePwdVariable) ?? string.Empty
            };

            return cfo.LoadCertificate(cfs);
        } finally {
            (cfs as IDisposable)?.Dispose();
        }
    }

    private static SystemCertificateOptions ReadCertificateOptions(XElement element) {
        if (element == null) {
            return null;
        }

        // All three of storeLocation, storeName and x509FindType must parse, as enum names matched
        // case-sensitively or as numbers. If any one fails, the result is null. findValue is not
        // checked and may be null.
        if (Enum.TryParse(element.Attribute("storeLocation")?.Value, out StoreLocation storeLocation)) {
            if (Enum.TryParse(element.Attribute("storeName")?.Value, out StoreName storeName)) {
                if (Enum.TryParse(element.Attribute("x509FindType")?.Value, out X509FindType findType)) {
                    return new SystemCertificateOptions {
                        Store = new CertificateFromStoreOptions {
                            StoreLocation = storeLocation,
                            StoreName = storeName,
                            FindType = findType,
                            FindValue = element.Attribute("findValue")?.Value
                        }
                    };
                }
            }
        }

        return null;
    }
}
