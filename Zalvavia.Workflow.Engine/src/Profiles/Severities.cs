/*
 * The profile's severity levels with a default color; Profile.GetSeverity searches Levels by level
 * or by name.
 */
using Zalvavia.Workflow.Engine.Reporting;

namespace Zalvavia.Workflow.Engine.Profiles;

public class Severities
{
    public string DefaultColor { get; set; } = string.Empty;
    public List<Severity> Levels { get; set; } = [];

    public Severities() { }
}
