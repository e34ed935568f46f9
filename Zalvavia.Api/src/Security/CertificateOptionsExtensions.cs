/*
 * Resolves an X509Certificate2 from certificate options. A preloaded certificate wins, then a
 * store lookup, then a certificate file read from disk or from a config file system. Failure to
 * find or load a certificate ends in an exception, so callers never get null back.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Security;

public static class CertificateOptionsExtensions {
    public static X509Certificate2 LoadCertificate(this CertificateOptions options) {
        if (options.Certificate != null) {
            return options.Certificate;
        }

        // Store is checked before File, so when both are configured the file is ignored.
        if (options.Store != null) {
            return LoadCertificate(options.Store);
        }

        if (options.File != null) {
            return LoadCertificate(options.File);
        }

        throw new Exception("Invalid certificate options. No Certificate, File or Store configured.");
    }
        
    /// <summary>
    /// Opens the store read-only and demands exactly one match. Zero or several matches throw,
    /// naming the location, store, find type and value. Passing false to Find means certificates
    /// are matched whether or not they are currently valid.
    /// </summary>
    public static X509Certificate2 LoadCertificate(this CertificateFromStoreOptions options) {
        using var store = new X509Store(options.StoreName, options.StoreLocation);
        store.Open(OpenFlags.ReadOnly);
            
        X509Certificate2Collection certs = store.Certificates.Find(options.FindType, options.FindValue, false);
        if (certs.Count == 0) {
            throw new Exception($"No valid matching certificate found in {options.StoreLocation}/{options.StoreName}: {options.FindType} '{options.FindValue}'");
        }

        if (certs.Count > 1) {
            throw new Exception($"Multiple matching certificates found in {options.StoreLocation}/{options.StoreName}: {options.FindType} '{options.FindValue}'");
        }

        return certs[0];
    }

    /// <summary>
    /// With a config file system the bytes come through its stream; otherwise they are read
    /// straight from disk. Any failure, such as a missing file or a wrong password, is rethrown as
    /// one Exception naming the path, with the cause kept as the inner exception.
    /// </summary>
    public static X509Certificate2 LoadCertificate(this CertificateFromFileOptions options, IConfigFileSystem cfs = null) {
        try {
            byte[] data;
            if (cfs != null) {
                using Stream file = cfs.OpenStream(options.Path);
                using var ms = new MemoryStream();

                file.CopyTo(ms);
                data = ms.ToArray();
            } else {
                data = File.ReadAllBytes(options.Path);
            }
                
            X509Certificate2 cert;
            // A null or empty password uses the password-less constructor. Otherwise the password
            // is copied char by char into a SecureString, and the key goes to the default key set.
            if (string.IsNullOrEmpty(options.Password)) {
                cert = new X509Certificate2(data);
            } else {
                var pass = new SecureString();
                foreach (char c in options.Password) {
                    pass.AppendChar(c);
                }
                cert = new X509Certificate2(data, pass, X509KeyStorageFlags.DefaultKeySet);
            }

            return cert;
        } catch (Exception ex) {
            throw new Exception($"Failed to load certificate from file: '{options.Path}'.", ex);
        }
    }
}
