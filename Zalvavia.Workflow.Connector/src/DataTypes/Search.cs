using System;

namespace Zalvavia.Workflow.Connector.DataTypes
{

    /// <summary>
    /// Datatype for a saved search.
    /// </summary>
    [Serializable]
    public class Search : InfoObject
    {
        /// <summary>
        /// Search types enumeration
        /// </summary>
        public Int32 Type { get; set; }
        /// <summary>
        /// Search criteria string
        /// </summary>
        public string Criteria { get; set; }
    }
}
