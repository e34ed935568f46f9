namespace Zalvavia.eValidator.SharedLib.Models.Configuration;

/// <summary>
/// Global validator configuration that guards which application paths may be checked.
/// </summary>
public interface IValidatorConfiguration
{
    /// <summary>
    /// Check if the provided Application Path is allowed by running search with the provided <paramref name="applicationPath"/> string against the regular expressions in the whitelist settings.
    /// </summary>
    /// <param name="applicationPath">Application Path</param>
    bool IsApplicationPathAllowed(string applicationPath);
}
