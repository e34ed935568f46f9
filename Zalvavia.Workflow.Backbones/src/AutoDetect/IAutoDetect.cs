namespace Zalvavia.Workflow.Backbones.AutoDetect;

/// <summary>
/// Interface to an auto detection hook
/// </summary>
public interface IAutoDetect
{
    /// <summary>
    /// Gets the submission format (eCTD or Custom) it conforms to.
    /// </summary>
    /// <param name="path">Specifies the path to the submission.</param>
    /// <param name="autoDetectionMode">Mode of auto detection</param>
    /// <param name="useOfflineValidation"><code>True</code> if network access to referenced files is prevented and only local caches shall be used; otherwise, <code>false</code>.</param>
    /// <param name="configPath">Path to configuration path</param>
    /// <returns>Format name.</returns>
    string GetSubmissionFormat(string path, string autoDetectionMode, bool useOfflineValidation, string configPath);

    /// <summary>
    /// Tries to detect if the path contains an eCTD format.
    /// </summary>
    /// <param name="path">The path to examine.</param>
    /// <param name="useOfflineValidation"><code>True</code> if network access to referenced files is prevented and only local caches shall be used; otherwise, <code>false</code>.</param>
    /// <param name="configPath">The configuration path to check for</param>
    /// <param name="formatDetected">The name of the detected format is retrieved there.</param>
    /// <returns><c>True</c> if eCTD format was detected; otherwise <c>false</c>.</returns>
    bool DetectECtd(string path, bool useOfflineValidation, string configPath, out string formatDetected);
}
