using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Zalvavia.Configuration.Secrets
{
    /// <summary>
    /// A service provides access to all available secrets providers.
    /// It resolves an secret by iterating through the available providers and calling their <see cref="ISecretsProvider.TryGetValue(string, out string)"/> function.
    /// Note that the order in which those services are created is relevant as they are used in the same order.
    /// Therefore, you'll usually use the static <see cref="Create(ILoggerFactory)"/> function to obtain an instance which contains all available and configured secrets providers.
    /// The temporary EnvVarSecretsProvider will be used first, then the SecretProviderOptionsSystem and finally the SecretProvderOptions based on the secrets-config.xml file.
    /// </summary>
    public class SecretService : ISecretService, ISecretsProvider, IDisposable
    {
        private readonly ILogger _logger;
        private readonly List<ISecretsProvider> _services;
        /// <summary>
        /// A friendly name identifying the service.
        /// </summary>
        public string Name => nameof(SecretService);
        /// <summary>
        /// Returns true if an instance is available and has at least one configured secrets provider, otherwise false.
        /// </summary>
        public bool IsConfigured => _services.Count > 1;

        readonly object _lock = new object();
        /// <summary>
        /// Keys compare case-insensitively, so "Db" and "DB" share one entry. A stored null records
        /// a lookup that found nothing, so misses are remembered too.
        /// </summary>
        readonly Dictionary<string, string> _cache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Creates a new instance of a <see cref="SecretService"/>.
        /// </summary>
        /// <param name="services">The services to query in the ordering they are stored in the list.</param>
        /// <param name="logger">An instance of the <see cref="ILogger"/>.</param>
        public SecretService(IEnumerable<ISecretsProvider> services, ILogger<SecretService> logger)
        {
            _logger = logger;
            _services = services.ToList();
        }
        /// <summary>
        /// Tries to retrieve the value for a given key.
        /// </summary>
        /// <param name="key">The key of the secret.</param>
        /// <param name="value">The value of the secret.</param>
        /// <returns>True if the secret could be resolved, otherwise false.</returns>
        public bool TryGetValue(string key, out string value)
        {
            lock (_lock)
            {
                // A cached null still counts as a hit and returns false without asking the
                // providers again; only TryGetRefreshedValue retries such a key.
                if (_cache.TryGetValue(key, out value))
                {
                    if (value != null)
                    {
                        _logger.LogDebug($"Cache hit for key '{key}': Secret found");
                        return true;
                    }
                    else
                    {
                        _logger.LogDebug($"Cache hit for key '{key}': Secret NOT found");
                        return false;
                    }
                }
            }
            // The lookup runs outside the lock, so two threads missing the same key may both query
            // the providers; the last one to finish writes the cache.
            return TryGetRefreshedValue(key, out value);
        }
        /// <summary>
        /// Tries to retrieve the value for a given key bypassing the cache.
        /// </summary>
        /// <param name="key">The key of the secret.</param>
        /// <param name="value">The value of the secret.</param>
        /// <returns>True if the secret could be resolved, otherwise false.</returns>
        public bool TryGetRefreshedValue(string key, out string value)
        {
            value = null;
            var target = _services;
            // The first provider that answers wins, so earlier providers shadow later ones for the
            // same key.
            foreach (var svc in target)
            {
                if (svc.TryGetValue(key, out value))
                {
                    _logger.LogDebug($"Secret '{key}' was provided by service '{svc.Name}'");
                    break;
                }
            }
            lock (_lock)
            {
                // The result is stored even when it is null, so a miss is cached as a negative
                // answer.
                _cache[key] = value;
            }
            return value != null;
        }
        /// <summary>
        /// Creates a new instance of the <see cref="ISecretService"/> interface.
        /// This instance will contain the temporary <see cref="EnvVarSecretsProvider"/> first, followed by any provider configured in the "secrets-system.xml" and finally any provider configured in the "secrets-config.xml" file.
        /// </summary>
        /// <param name="loggerFactory">An instance of the <see cref="ILoggerFactory"/> to use for the creation of loggers.</param>
        /// <returns>A new instance of <see cref="ISecretService"/> configured to use all available services in the pre-defined ordering.</returns>
        public static SecretService Create(ILoggerFactory loggerFactory)
        {
            if (loggerFactory == null) loggerFactory = NullLoggerFactory.Instance;
            var services = new List<ISecretsProvider>
            {
                new EnvVarSecretsProvider(),
            };
            var logger = loggerFactory.CreateLogger<SecretService>();
            // The system file is resolved by a service that holds only the environment provider,
            // so its placeholders can refer only to environment variables.
            var system = SecretsProviderOptions.DeserializeSystem(new SecretService(services, logger));
            logger.LogDebug($"secrets-system.xml: {system.Providers.Count} providers configured.");
            services.AddRange(system.Providers.Select((p, n) => p.CreateService($"System {n + 1}", loggerFactory)));
            // The same list object now also holds the system providers, so placeholders in the
            // custom file may use secrets from either source. The custom file's own providers are
            // added only after it is parsed.
            var custom = SecretsProviderOptions.DeserializeCustom(new SecretService(services, logger));
            logger.LogDebug($"secrets-config.xml: {custom.Providers.Count} providers configured.");
            services.AddRange(custom.Providers.Select((p, n) => p.CreateService($"Custom {n + 1}", loggerFactory)));
            // The temporary services each have their own cache and are left behind. Their
            // providers stay in this shared list and are disposed only through the returned
            // instance.
            return new SecretService(services, logger);
        }
        public void Dispose()
        {
            // Only providers that implement IDisposable are disposed. Calling this twice disposes
            // them twice.
            foreach (var service in _services)
            {
                if (service is IDisposable disposable)
                    disposable.Dispose();
            }
        }
    }
}
