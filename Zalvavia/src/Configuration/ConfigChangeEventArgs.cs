using System;

namespace Zalvavia.Configuration
{
    /// <summary>
    /// Event args for the ConfigChanged event
    /// </summary>
    public class ConfigChangeEventArgs : EventArgs
    {
        /// <summary>
        /// The configuration type the change applies to.
        /// </summary>
        public Type Type {get;set;}

        public string Name { get; set; }
    }
}
