// Stand-in for LicenseContainer of the maker's licensing component (Zalvavia.Workflow.License),
// which is not available. It holds no licence: there is no licence reader and no key here.
using System.Collections.Generic;

namespace Zalvavia.Workflow.License;

/// <summary>
/// A container without a licence: Values is always empty.
/// </summary>
public class LicenseContainer : ILicenseContainer
{
    public IReadOnlyDictionary<string, string> Values { get; } = new Dictionary<string, string>();
}
