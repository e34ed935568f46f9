using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Zalvavia.Configuration
{
    /// <summary>
    /// A value-based <see cref="ISimpleSettings"/> implementation which is loaded from Xml.
    /// </summary>
    public class SimpleSettings : ISimpleSettings
    {
        /// <summary>
        /// Keys ignore case, so "Key" and "key" are the same setting.
        /// </summary>
        private readonly Dictionary<string, string> _settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <inheritdoc />
        public string this[string key] => _settings.TryGetValue(key, out var value) ? value : null;

        /// <summary>
        /// Loads SimpleSettings from <see cref="XElement"/> in the format:
        /// <code>
        /// &lt;settings&gt;
        ///    &lt;setting key="test" value="world" /&gt;
        /// &lt;/settings&gt;
        /// </code>
        /// </summary>
        public static SimpleSettings Parse(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            var settings = new SimpleSettings();

            foreach (var settingsItem in element.Elements())
            {
                // Any child element counts, whatever its name; a missing value attribute stores
                // null.
                settings.Add(settingsItem.Attribute("key")?.Value, settingsItem.Attribute("value")?.Value);
            }

            return settings;
        }

        private void Add(string key, string value)
        {
            // Elements without a key attribute are skipped; for a repeated key the last one wins.
            if (key == null)
            {
                return;
            }

            _settings[key] = value;
        }
    }
}
