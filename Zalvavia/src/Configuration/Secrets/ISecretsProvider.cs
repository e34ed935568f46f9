namespace Zalvavia.Configuration.Secrets;

/// <summary>
/// Provides access to secret key-value pairs used for variable resolution in configuration.
/// </summary>
/// <remarks>
/// Implementations should retrieve secrets from a secure storage mechanism, such as AWS Secrets Manager.
/// This interface is designed to decouple the variable resolver from specific secret storage implementations.
/// </remarks>
public interface ISecretsProvider
{
  /// <summary>
  /// Gets the unique name of the secrets provider instance.
  /// </summary>
  /// <value>The secret provider's name.</value>
  string Name { get; }

  /// <summary>
  /// Retrieves a secret value corresponding to the specified key.
  /// </summary>
  /// <param name="key">The key identifying the secret to retrieve.</param>
  /// <param name="value">The value of the secret if found; otherwise, null.</param>
  /// <returns>True if the secret exists; otherwise, false.</returns>
  bool TryGetValue(string key, out string value);
}
