/*
 * Fixed category and subject strings, "eCTD" and "XML Analysis", kept as shared metadata
 * constants.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;using System.Collections.Generic;


namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
    public static class MetaDataConstants
    {
        public const string Category = "eCTD";
        public const string SubjectXmlAnalysis = "XML Analysis";
    }
}
