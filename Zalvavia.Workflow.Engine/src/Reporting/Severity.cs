using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Engine.Reporting;

/// <summary>
/// One severity level of a profile: I18N is the resource key stored in the profile, Name its
/// localized text; Counter counts the findings at this level.
/// </summary>
public class Severity : ISeverity
{
    public int Level { get; }
    public string I18N { get; set; }
    public string Name { get; }
    public string Color { get; }
    public int Counter { get; set; }

    public Severity(int level, string i18N, string name, string color)
    {
        Level = level;
        I18N = i18N;
        Name = name;
        Color = color;
    }

    public Severity(Severity other)
        : this(other.Level, other.I18N, other.Name, other.Color)
    {
        Counter = other.Counter;
    }
}
