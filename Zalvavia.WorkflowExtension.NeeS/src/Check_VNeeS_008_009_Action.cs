/*
 * Finds every file ending in "-toc.pdf" anywhere below the sequence folder and reports each one
 * whose name prefix does not match the folder it sits in. Files starting p1- to p6- must sit in a
 * folder whose path ends with a separator and the same pN. Files starting m2- or m3- must sit in a
 * folder whose last segment begins with m2 or m3. Every other prefix is never flagged.
 */
using System.Text.RegularExpressions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.NeeS;

public partial class Check_VNeeS_008_009_Action : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;

    public IEnumerable<string> Parameters { get; } = new HashSet<string> { ParameterNames.Path };

    public Check_VNeeS_008_009_Action(IWorkflowEngine engine)
    {
        _engine = engine;
    }

    /// <inheritdoc/>
    public string Id => ActionIds.CheckVNeeS008009.ToString();

    /// <inheritdoc/>
    public string Category => MetaDataConstants.CategoryVNeeS;

    /// <inheritdoc/>
    public string Subject => MetaDataConstants.SubjectTablesOfContents;

    public string Name => "Module TOC existence";

    public string LicenseKey => MetaDataConstants.CategoryNeeS;

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // As in the criterion 1.4 check, an empty parameter falls back to the engine variable.
        var pathParameterValue = parameters.GetParameterResolved("path");
        if (string.IsNullOrEmpty(pathParameterValue))
            pathParameterValue = _engine.GetVariable<string>("r_sequence_path_backslash");

        // The search is recursive, so nested TOCs are all checked. A folder that does not exist
        // makes the call throw.
        var tocPaths = Directory.GetFiles(pathParameterValue, "*-toc.pdf", SearchOption.AllDirectories);
        foreach (var fullPath in tocPaths)
        {
            var pathSeparator = Path.DirectorySeparatorChar;
            var fileName = Path.GetFileName(fullPath);
            var path = Path.GetDirectoryName(fullPath);
            // "p1-toc.pdf" in "...\p1" is fine, but the same file in "...\p10" or "...\m1" is
            // misplaced. "m2-toc.pdf" in "...\m2-quality" passes the regex, while in "...\m2\32"
            // it fails.
            var misplaced =
                CheckStartsEndsWithIgnoreCase(fileName, "p1-", path!, $"{pathSeparator}p1") ||
                CheckStartsEndsWithIgnoreCase(fileName, "p2-", path!, $"{pathSeparator}p2") ||
                CheckStartsEndsWithIgnoreCase(fileName, "p3-", path!, $"{pathSeparator}p3") ||
                CheckStartsEndsWithIgnoreCase(fileName, "p4-", path!, $"{pathSeparator}p4") ||
                CheckStartsEndsWithIgnoreCase(fileName, "p5-", path!, $"{pathSeparator}p5") ||
                CheckStartsEndsWithIgnoreCase(fileName, "p6-", path!, $"{pathSeparator}p6") ||
                (fileName.StartsWith("m2-", StringComparison.InvariantCultureIgnoreCase) && !M2Regex().IsMatch(path!)) ||
                (fileName.StartsWith("m3-", StringComparison.InvariantCultureIgnoreCase) && !M3Regex().IsMatch(path!));
            if (!misplaced)
                continue;

            // The message text is a fixed "?", and the offending full path goes into the detail
            // line.
            _engine.Reporting.AddFinding(action, null, modParams: null, "?", false, false, false, [$"Incorrect folder location for TOC: {fullPath}"]);
        }
    }

    /// <summary>
    /// Returns true only when the name has the prefix and the folder path does not end with the
    /// suffix. Both comparisons ignore case.
    /// </summary>
    private static bool CheckStartsEndsWithIgnoreCase(string fileName, string prefix, string path, string suffix) =>
        fileName.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase) &&
        !path!.EndsWith(suffix, StringComparison.InvariantCultureIgnoreCase);


    /// <summary>
    /// Matches a slash or backslash, then "m2", then non-separator characters up to the end,
    /// meaning the last folder segment starts with m2. Either separator is accepted here.
    /// </summary>
    [GeneratedRegex("[\\\\\\/]m2[^\\\\\\/]*$")]
    private static partial Regex M2Regex();

    [GeneratedRegex("[\\\\\\/]m3[^\\\\\\/]*$")]
    private static partial Regex M3Regex();
}
