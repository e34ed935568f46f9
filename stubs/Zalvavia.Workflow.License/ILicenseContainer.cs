// Stand-in for ILicenseContainer of the maker's licensing component (Zalvavia.Workflow.License),
// which is not available. See LicenseContainer.
using System.Collections.Generic;

namespace Zalvavia.Workflow.License;

/// <summary>
/// Holds the values of the installed licence.
/// </summary>
public interface ILicenseContainer
{
    IReadOnlyDictionary<string, string> Values { get; }
}
