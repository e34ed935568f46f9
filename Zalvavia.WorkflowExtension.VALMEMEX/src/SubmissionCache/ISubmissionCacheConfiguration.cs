using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache
{
    public interface ISubmissionCacheConfiguration
    {
        /// <summary>
        /// SubmissionCacheType is a flags enum, so typeToCheck may combine values such as Local |
        /// Database. How a combination is matched depends on the implementation.
        /// </summary>
        bool IsSubmissionCacheType(SubmissionCacheType typeToCheck);

        RegionSettings GetRegionSettings(string regionCode);

        string GetApplicationIdentifier(SubmissionUnit submissionUnit);

        /// <summary>
        /// Gets the legacy regulatory activity reference.
        /// </summary>
        /// <param name="submissionUnit">The current submission unit.</param>
        /// <returns>The legacy regulatory activity reference from the given submission unit.</returns>
        string GetLegacyRegulatoryActivityReference(SubmissionUnit submissionUnit);

        /// <summary>
        /// Gets the legacy regulatory activity reference.
        /// </summary>
        /// <param name="submissionUnit">The submission unit.</param>
        /// <param name="submissionRootId">The submission root identifier.</param>
        /// <returns>The legacy regulatory activity reference.</returns>
        string GetLegacyRegulatoryActivityReference(SubmissionUnit submissionUnit, string submissionRootId);

        bool IsForwardCompatibilityAllowed(SubmissionUnit submissionUnit);
    }
}
