using Amazon;
using Amazon.SimpleSystemsManagement;
using Amazon.SimpleSystemsManagement.Model;
using Microsoft.Extensions.Logging;
using System;
using System.Xml.Serialization;

namespace Zalvavia.Configuration.Secrets;

/// <summary>
/// Configuration element that creates a <see cref="ISecretsProvider"/> which retrieves values from AWS Systems Manager Parameter Store.
/// See <see href="https://aws.amazon.com/systems-manager/"/> for more details.
/// </summary>
/// <seealso cref="Zalvavia.Configuration.SecretsProviderFactory" />
public class AmazonSimpleSystemsManagementOptions : SecretsProviderFactory
{
    /// <summary>
    /// Gets or sets the AWS access key.
    /// </summary>
    /// <value>
    /// The access key.
    /// </value>
    [XmlAttribute("accessKey")]
    public string AccessKey { get; set; }

    /// <summary>
    /// Gets or sets the AWS access secret.
    /// </summary>
    /// <value>
    /// The secret access key.
    /// </value>
    [XmlAttribute("secretAccessKey")]
    public string SecretAccessKey { get; set; }

    /// <summary>
    /// Gets or sets the profile to be used as credentials source.
    /// </summary>
    /// <value>
    /// The profile.
    /// </value>
    [XmlAttribute("profile")]
    public string Profile { get; set; }

    /// <summary>
    /// Gets or sets the AWS region.
    /// </summary>
    /// <value>
    /// The region.
    /// </value>
    [XmlAttribute("region")]
    public string Region { get; set; }

    /// <summary>
    /// Creates the <see cref="T:Zalvavia.Configuration.Secrets.ISecretsProvider" />.
    /// </summary>
    /// <param name="name">The service name.</param>
    /// <param name="loggerFactory">The logger factory.</param>
    /// <returns></returns>
    public override ISecretsProvider CreateService(string name, ILoggerFactory loggerFactory)
    {
        return new AmazonSimpleSystemsManagementSecretsProvider(name, CreateClient(loggerFactory.CreateLogger<AmazonSimpleSystemsManagementOptions>()), loggerFactory.CreateLogger<AmazonSimpleSystemsManagementSecretsProvider>());
    }

    /// <summary>
    /// Creates the SSM client.
    /// </summary>
    /// <param name="logger">The logger.</param>
    protected AmazonSimpleSystemsManagementClient CreateClient(ILogger logger)
    {
        var config = new AmazonSimpleSystemsManagementConfig();

        // RegionEndpoint.GetBySystemName does not reject unknown names, unlike the lookup in the
        // Secrets Manager options.
        if (!string.IsNullOrEmpty(Region))
            config.RegionEndpoint = RegionEndpoint.GetBySystemName(Region);

        if (!string.IsNullOrEmpty(Profile))
        {
            config.Profile = new Profile(Profile);
        }

        // Explicit keys are used only when both are set. Otherwise the SDK's default credential
        // chain or the configured profile applies.
        if (string.IsNullOrEmpty(AccessKey) || string.IsNullOrEmpty(SecretAccessKey))
            return new AmazonSimpleSystemsManagementClient(config);

        return new AmazonSimpleSystemsManagementClient(AccessKey!, SecretAccessKey, config);
    }
}

class AmazonSimpleSystemsManagementSecretsProvider : ISecretsProvider, IDisposable
{
    private readonly AmazonSimpleSystemsManagementClient _client;
    private readonly ILogger _logger;

    public string Name { get; }

    public AmazonSimpleSystemsManagementSecretsProvider(string name, AmazonSimpleSystemsManagementClient client, ILogger<AmazonSimpleSystemsManagementSecretsProvider> logger)
    {
        Name = name;
        _client = client;
        _logger = logger;
    }

    public bool TryGetValue(string key, out string value)
    {
        try
        {
            // WithDecryption returns SecureString parameters in plain text.
            var result = _client.GetParameterAsync(new GetParameterRequest { Name = key, WithDecryption = true }).ConfigureAwait(false).GetAwaiter().GetResult();
            _logger.LogDebug(Name + " - Parameter '" + key + "' resolved.");
            value = result.Parameter.Value;
            return true;
        }
        catch (ParameterNotFoundException)
        {
            _logger.LogDebug(Name + " - Parameter '" + key + "' not found.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, Name + " - Failed to retrieve parameter '" + key + "'");
        }

        value = null;
        return false;
    }

    public void Dispose()
    {
        _client?.Dispose();
    }
}
