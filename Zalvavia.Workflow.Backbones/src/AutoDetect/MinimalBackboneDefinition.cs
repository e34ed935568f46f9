namespace Zalvavia.Workflow.Backbones.AutoDetect;

using System.Collections.Generic;

/// <summary>
/// A minimal backbone definition used for identification
/// </summary>
public class MinimalBackboneDefinition
{
    /// <summary>
    /// Gets the backbone id
    /// </summary>
    public string Id { get; init; }

    /// <summary>
    /// Gets the XPath used to identify the backbone
    /// </summary>
    public string IdentXPath { get; init; }

    /// <summary>
    /// Gets or sets the namespaces by prefix
    /// </summary>
    public Dictionary<string, string> NameSpaces { get; set; } = new Dictionary<string, string>();
}
