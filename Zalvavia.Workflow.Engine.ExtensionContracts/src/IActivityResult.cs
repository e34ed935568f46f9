/*
 * One activity's result: how many findings it counted and its report as XML.
 */
using System.Xml;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public interface IActivityResult
    {
        int FindingsCounter { get; }
        XmlDocument ActivityReport { get; }
    }
}
