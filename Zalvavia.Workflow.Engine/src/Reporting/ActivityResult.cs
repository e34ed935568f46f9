using System.Xml;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Engine.Reporting;

/// <summary>
/// The findings count of one activity and its findings as XML (null when it has no report entry).
/// </summary>
public class ActivityResult(int findingsCounter, XmlDocument? activityReport) : IActivityResult
{
    public int FindingsCounter { get; } = findingsCounter;
    public XmlDocument? ActivityReport { get; } = activityReport;
}
