using System;

namespace Zalvavia.Workflow.Extension.eCTD.Proofreader
{
    /// <summary>
    /// Action Ids (GUIDs)
    /// </summary>
    public static class ActionIds
    {
        /// <summary>
        /// MD5 Value Correction
        /// </summary>
        public static readonly Guid FixMD5 = new ("{B84FEA4C-0A5E-4677-AE73-1A464BC00F24}");
    }
}
