using System;

namespace Zalvavia.Workflow.Connector.DataTypes
{
    /// <summary>
    /// Contains a property of a .NET object for setting attributes
    /// </summary>
    [Serializable]
    public class DictionaryItem
    {
        /// <summary>
        /// Name of the property
        /// </summary>
        public object Key { get; set; }
        /// <summary>
        /// Property value
        /// </summary>
        public object Value { get; set; }
    }
}
