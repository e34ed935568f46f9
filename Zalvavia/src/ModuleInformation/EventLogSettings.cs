using System.Xml.Serialization;

namespace Zalvavia.ModuleInformation;

/// <summary>
/// The module's eventLog element: which severities of its events are logged (Any when absent).
/// </summary>
public class EventLogSettings
{
    [XmlAttribute("severity")]
    public EventSeverity Severity { get; set; } = EventSeverity.Any;
}
