/*
 * Loads every parameter under two Parameter Store paths, "/SHARED/" and "/<instance>/", into one
 * case-insensitive dictionary and answers lookups from it. The options reuse the Systems Manager
 * client setup and add the instance name and a cache flag. With caching, the dictionary is built
 * on the first lookup and kept. Without it, both paths are fetched again for every key. A
 * retrieval error is logged, rethrown, and finally reported to callers as a not-found result.
 */
using Amazon.SimpleSystemsManagement;
using Amazon.SimpleSystemsManagement.Model;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace Zalvavia.Configuration.Secrets;

public class ZalvaviaSecretsProviderOptions : AmazonSimpleSystemsManagementOptions
{
    [XmlAttribute("instanceName")]
    public string InstanceName { get; set; }

    [XmlAttribute("cache")]
    public bool UseCache { get; set; } = true;

    public override ISecretsProvider CreateService(string name, ILoggerFactory loggerFactory)
    {
        return new ZalvaviaSecretsProvider(name, InstanceName, UseCache, CreateClient(loggerFactory.CreateLogger<ZalvaviaSecretsProviderOptions>()), loggerFactory.CreateLogger<ZalvaviaSecretsProvider>());
    }
}

class ZalvaviaSecretsProvider : ISecretsProvider, IDisposable
{
    private readonly string _instanceName;
    private readonly AmazonSimpleSystemsManagementClient _client;
    private readonly ILogger _logger;

    private readonly Lazy<Dictionary<string, string>> _parametersLazy;

    public string Name { get; }

    public ZalvaviaSecretsProvider(string name, string instanceName, bool useCache, AmazonSimpleSystemsManagementClient client, ILogger<ZalvaviaSecretsProvider> logger)
    {
        Name = name + " - Zalvavia - " + instanceName;
        _instanceName = instanceName;
        _client = client;
        _logger = logger;

        if (useCache)
        {
            // PublicationOnly does not cache an exception thrown by GetParameters, so a failed
            // load is retried on the next lookup instead of failing on every later one.
            _parametersLazy = new Lazy<Dictionary<string, string>>(GetParameters, LazyThreadSafetyMode.PublicationOnly);
        }
    }

    private Dictionary<string, string> GetParameters()
    {
        // SHARED is read first and the instance path second, into the same dictionary, so an
        // instance value overrides a shared value with the same key.
        return GetParameters(_instanceName, GetParameters("SHARED"));
    }

    private Dictionary<string, string> GetParameters(string name, Dictionary<string, string> parameters = null)
    {
        // When the SHARED dictionary is passed in, its case-insensitive comparer carries over to
        // the instance keys.
        if (parameters == null)
            parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // Keys are parameter names with the "/name/" prefix removed, and they are
        // case-insensitive. All response pages are read.
        var path = "/" + name + "/";
        try
        {
            string nextToken = null;
            do
            {
                var result = _client.GetParametersByPathAsync(new GetParametersByPathRequest
                {
                    Path = path,
                    WithDecryption = true,
                    NextToken = nextToken
                }).ConfigureAwait(false).GetAwaiter().GetResult();

                _logger.LogDebug("Retrieved parameters by path '" + path+"': "+string.Join(",", result.Parameters.Select(p => p.Name.Substring(path.Length))));

                foreach (var param in result.Parameters)
                {
                    // For example, with path "/prod/", the parameter "/prod/DbPassword" is stored
                    // under DbPassword.
                    parameters[param.Name.Substring(path.Length)] = param.Value;
                }

                nextToken = result.NextToken;
            } while (!string.IsNullOrEmpty(nextToken));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to retrieve parameters by path '" + path + "'");
            throw;
        }

        return parameters;
    }

    public bool TryGetValue(string key, out string value)
    {
        try
        {
            // Exceptions from loading are swallowed here, so a Parameter Store failure looks the
            // same to the caller as an absent key.
            return (_parametersLazy?.Value ?? GetParameters()).TryGetValue(key, out value);
        }
        catch (Exception)
        {
            value = null;
            return false;
        }
    }

    public void Dispose()
    {
        _client?.Dispose();
    }
}
