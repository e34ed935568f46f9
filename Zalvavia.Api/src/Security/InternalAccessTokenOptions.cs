/*
 * Holds settings for internal access tokens, read from serviceauth.xml: issuer and audience names,
 * lifetime bounds, cache and blacklist intervals, and client certificate options. Parse builds the
 * token settings from the accessToken child. It builds the certificate settings through
 * SystemCertificateOptions.Parse on the clientCertificate child. Each token setting keeps its
 * default when its attribute is absent, empty or not an integer.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Security;

public class InternalAccessTokenOptions {
    public static XmlConfigSource ConfigSource = new() {
        QualifiedTypeName = typeof(InternalAccessTokenOptions).AssemblyQualifiedName,
        SourceFileName = Path.Combine(ZalvaviaConfigPath.CurrentConfig, "serviceauth.xml"),
        SchemaFileName = Path.Combine(ZalvaviaConfigPath.Schemas, "serviceauth.xsd"),
        FileNotFoundAction = FileNotFoundAction.None
    };

    public string Issuer { get; set; } = "Zalvavia System";
    public string Audience { get; set; } = "Zalvavia System";
    public TimeSpan MaxLifeTime { get; set; } = TimeSpan.FromHours(1);
    public TimeSpan MinLifeTime { get; set; } = TimeSpan.FromMinutes(1);
    public TimeSpan SessionBlacklistRefreshInterval { get; set; } = TimeSpan.FromMinutes(1);
    public TimeSpan ProviderCacheCleanupInterval { get; set; } = TimeSpan.FromMinutes(10);
    public TimeSpan ValidatorCacheCleanupInterval { get; set; } = TimeSpan.FromMinutes(10);
        
    public CertificateOptions Certificate { get; set; }

    /// <summary>
    /// Certificate ends up null when no system PFX file exists and the clientCertificate element is
    /// missing or lacks usable store attributes.
    /// </summary>
    public static InternalAccessTokenOptions Parse(XElement element) {
        InternalAccessTokenOptions options = ReadTokenOptions(element.Element("accessToken"));
        options.Certificate = SystemCertificateOptions.Parse(element.Element("clientCertificate"));
        return options;
    }

    private static InternalAccessTokenOptions ReadTokenOptions(XElement element) {
        var options = new InternalAccessTokenOptions();
        // A missing accessToken element leaves every default in place.
        if (element == null) {
            return options;
        }

        string issuer = element.Attribute("issuer")?.Value;
        if (!string.IsNullOrEmpty(issuer)) {
            options.Issuer = issuer;
        }

        string audience = element.Attribute("audience")?.Value;
        if (!string.IsNullOrEmpty(audience)) {
            options.Audience = audience;
        }

        // Lifetimes and intervals are whole seconds. For example, maxLifeTime="7200" gives two
        // hours, while "1h" fails to parse and the default stays.
        if (int.TryParse(element.Attribute("maxLifeTime")?.Value, out int seconds)) {
            options.MaxLifeTime = TimeSpan.FromSeconds(seconds);
        }

        if (int.TryParse(element.Attribute("minLifeTime")?.Value, out seconds)) {
            options.MinLifeTime = TimeSpan.FromSeconds(seconds);
        }

        if (int.TryParse(element.Attribute("providerCacheCleanupInterval")?.Value, out seconds)) {
            options.ProviderCacheCleanupInterval = TimeSpan.FromSeconds(seconds);
        }

        if (int.TryParse(element.Attribute("validatorCacheCleanupInterval")?.Value, out seconds)) {
            options.ValidatorCacheCleanupInterval = TimeSpan.FromSeconds(seconds);
        }

        // The attribute name blackListCacheRefreshInterval differs from the property it sets.
        if (int.TryParse(element.Attribute("blackListCacheRefreshInterval")?.Value, out seconds)) {
            options.SessionBlacklistRefreshInterval = TimeSpan.FromSeconds(seconds);
        }

        return options;
    }
}
