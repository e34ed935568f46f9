namespace Zalvavia.Configuration.Secrets
{
  /// <summary>
  ///   Interface defining the contract for a secret service that can refresh and retrieve secret values.
  ///   This interface extends ISecretsProvider.
  /// </summary>
  public interface ISecretService: ISecretsProvider
  {
    /// <summary>
    ///   Indicates whether the secret service is properly configured.
    /// </summary>
    bool IsConfigured { get; }

    /// <summary>
    ///   Retrieves a refreshed secret value by its key.
    /// </summary>
    /// <param name="key">The key identifying the secret to retrieve.</param>
    /// <param name="value">The refreshed value of the secret, or null if not found.</param>
    /// <returns>True if the secret was found in the refreshed values; otherwise, false.</returns>
    bool TryGetRefreshedValue(string key, out string value);
  }
}
