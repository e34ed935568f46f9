namespace Zalvavia.Workflow.Extension.NeeS;

/// <summary>
/// Contains parameter names.
/// </summary>
public static class ParameterNames
{
    /// <summary>
    /// The parameter name actions declare; Execute reads the same literal "path", so both must stay
    /// equal.
    /// </summary>
    public const string Path = "path";
}
