using System;

namespace Zalvavia.Configuration
{
    /// <summary>
    /// Event args for the ConfigSourceChanged event
    /// </summary>
    public class ConfigSourceChangedEventArgs : EventArgs
    {
        public string Name { get; }

        /// <summary>
        /// A null name means the change is not tied to one named object.
        /// </summary>
        public ConfigSourceChangedEventArgs(string name = null)
        {
            Name = name;
        }
    }
}
