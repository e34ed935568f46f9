namespace Zalvavia.Workflow.Engine;

using System.Text.RegularExpressions;

/// <summary>
/// Container class for <see cref="System.Text.RegularExpressions.Regex"/> expressions.
/// </summary>
internal static partial class RegularExpressions
{
    /// <summary>
    /// Regular expression matching occurrences of [mod_param:xyz] or nested profile variables within {{profile_variable}}
    /// </summary>
    [GeneratedRegex(@"\{\{(?>\{\{(?<c>)|[^{}]+|\}\}(?<-c>))*(?(c)(?!))\}\}|\[mod_param:(?>\[mod_param:(?<m>)|[^\[\]]+|\](?<-m>))*(?(m)(?!))\]|\[mod_param_lc:(?>\[mod_param_lc:(?<l>)|[^\[\]]+|\](?<-l>))*(?(l)(?!))\]")]
    public static partial Regex OuterVariableModParamsReferences();

    /// <summary>
    /// Regular expression matching occurrences of [mod_param:xyz]
    /// </summary>
    [GeneratedRegex(@"\[mod_param:(?>\[mod_param:(?<m>)|[^\[\]]+|\](?<-m>))*(?(m)(?!))\]|\[mod_param_lc:(?>\[mod_param_lc:(?<l>)|[^\[\]]+|\](?<-l>))*(?(l)(?!))\]")]
    public static partial Regex OuterModParamsReferences();

    /// <summary>
    /// Regular expression matching occurrences of {{variable}}
    /// </summary>
    [GeneratedRegex(@"{{((?!{|})(.(?!{{|}}))*.)}}")]
    public static partial Regex VariableReference();

    /// <summary>
    /// Regular expression matching occurrences of [mod_param:variable]
    /// </summary>
    [GeneratedRegex(@"\[mod_param:([^\]]+)\]")]
    public static partial Regex ModParamReference();

    /// <summary>
    /// Regular expression matching occurrences of [mod_param_lc:variable]
    /// </summary>
    [GeneratedRegex(@"\[mod_param_lc:([^\]]+)\]")]
    public static partial Regex ModParamLcReference();
}
