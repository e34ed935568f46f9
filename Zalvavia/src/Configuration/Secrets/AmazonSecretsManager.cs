/*
 * Reads secrets from AWS Secrets Manager. The options class is filled from XML attributes and
 * builds a configured client. The provider it returns looks up each key as a secret ID on every
 * call. Lookups block on the SDK's async call. A missing secret or any other failure becomes a
 * false result with a null value, logged at debug or error level.
 */
using Amazon;
using Amazon.SecretsManager;
using Amazon.SecretsManager.Model;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Zalvavia.Configuration.Secrets;

public class AmazonSecretsManagerOptions : SecretsProviderFactory
{
    [XmlAttribute("accessKey")]
    public string AccessKey { get; set; }

    [XmlAttribute("secretAccessKey")]
    public string SecretAccessKey { get; set; }

    [XmlAttribute("profile")]
    public string Profile { get; set; }

    [XmlAttribute("region")]
    public string Region { get; set; }

    public override ISecretsProvider CreateService(string name, ILoggerFactory loggerFactory)
    {
        return new AmazonSecretsManagerSecretsProvider(name, CreateClient(loggerFactory.CreateLogger<AmazonSecretsManagerOptions>()), loggerFactory.CreateLogger<AmazonSecretsManagerSecretsProvider>());
    }

    private AmazonSecretsManagerClient CreateClient(ILogger logger)
    {
        var config = new AmazonSecretsManagerConfig();

        if (!string.IsNullOrEmpty(Region))
        {
            // Region names match a known endpoint's system name ignoring case, so "EU-West-1"
            // selects eu-west-1. An unknown name throws here, before any client exists.
            var regionEndpoint = RegionEndpoint.EnumerableAllRegions.FirstOrDefault(ep => ep.SystemName.Equals(Region, StringComparison.OrdinalIgnoreCase));
            if (regionEndpoint != null)
                config.RegionEndpoint = regionEndpoint;
            else
                throw new Exception($"Unknown region '{Region}'");
        }

        if (!string.IsNullOrEmpty(Profile))
        {
            config.Profile = new Profile(Profile);
        }

        // Explicit keys are used only when both are set. With either one missing, the client falls
        // back to the configured profile or the SDK's own credential lookup.
        if (string.IsNullOrEmpty(AccessKey) || string.IsNullOrEmpty(SecretAccessKey))
            return new AmazonSecretsManagerClient(config);

        return new AmazonSecretsManagerClient(AccessKey, SecretAccessKey, config);
    }
}

class AmazonSecretsManagerSecretsProvider : ISecretsProvider, IDisposable
{
    private readonly AmazonSecretsManagerClient _client;
    private readonly ILogger<AmazonSecretsManagerSecretsProvider> _logger;

    public string Name { get; }

    public AmazonSecretsManagerSecretsProvider(string name, AmazonSecretsManagerClient client, ILogger<AmazonSecretsManagerSecretsProvider> logger)
    {
        Name = name;
        _client = client;
        _logger = logger;
    }

    public bool TryGetValue(string key, out string value)
    {
        try
        {
            // Blocks the calling thread until the request completes. Only the text SecretString of
            // the response is read into the value.
            var result = _client.GetSecretValueAsync(new GetSecretValueRequest { SecretId = key }).ConfigureAwait(false).GetAwaiter().GetResult();
            _logger.LogDebug(Name + " - Secret '" + key + "' resolved.");
            value = result.SecretString;
            return true;
        }
        catch (ResourceNotFoundException)
        {
            _logger.LogDebug(Name + " - Secret '" + key + "' not found.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, Name + " - Failed to retrieve secret '" + key + "'");
        }

        value = null;
        return false;
    }

    public void Dispose()
    {
        _client?.Dispose();
    }
}
