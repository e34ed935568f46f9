/*
 * Resolves keys from process environment variables, reporting found only when the variable lookup
 * returns a non-null value.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Zalvavia.Configuration.Secrets;

public class EnvVarSecretsProvider : ISecretsProvider
{
    public string Name => "EnvVar";
    
    public bool TryGetValue(string key, out string value)
    {
        // ReSharper disable once AssignNullToNotNullAttribute
        value = Environment.GetEnvironmentVariable(key);
        return value != null;
    }
}
