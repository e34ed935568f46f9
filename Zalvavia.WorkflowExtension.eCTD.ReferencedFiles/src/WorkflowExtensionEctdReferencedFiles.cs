/*
 * Plugs this assembly's workflow actions into the workflow engine and gives them shared helpers
 * for checking a folder and reporting files that are not in a referenced list. Initialize builds a
 * private dependency-injection container holding the engine, lock provider, logger factory and a
 * backbone manager, then resolves the registered actions from it. Dispose releases that container.
 * Both helpers report through engine findings and the logger, and store pipe-separated text in
 * engine variables named by the caller.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zalvavia.Workflow.Extension.eCTD.ReferencedFiles;

public sealed partial class WorkflowExtensionEctdReferencedFiles : IWorkflowExtension, IDisposable
{
    /// <summary>
    /// Stays null until Initialize runs, which is why Dispose uses a null-conditional call.
    /// </summary>
    private ServiceProvider? _serviceProvider;

    public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
    {
        var srvCol = new ServiceCollection();
        srvCol.AddSingleton(engine);
        srvCol.AddSingleton(lockProvider);
        srvCol.AddSingleton(loggerFactory);
        srvCol.AddSingleton<IBackboneManager, BackboneManager>();
        srvCol.AddLogging();
        // Actions resolved from this container get the singletons registered above injected into
        // them.
        srvCol.AddWorkflowActions(typeof(WorkflowExtensionEctdReferencedFiles).Assembly);
        _serviceProvider = srvCol.BuildServiceProvider();
        return _serviceProvider.GetServices<IWorkflowExtensionAction>();
    }

    public void Cleanup()
    {
    }

    public int GetMaxThreads() => -1;

    public void InitializeThread(object param)
    {
    }

    public void FinalizeThread(object param)
    {
    }

    public void Dispose() => _serviceProvider?.Dispose();

    /// <summary>
    /// Returns true at once when the folder exists, and then writes no variable. A finding needs
    /// both hide flags false, while logging depends only on hidePathError.
    /// </summary>
    internal static bool TryFindPath(string path, bool hidePathError, bool hideFindings, string? saveErrorTo, string errors, IWorkflowEngine engine, IWorkflowAction action, ILogger logger)
    {
        if (Directory.Exists(path))
        {
            return true;
        }

        if (!hidePathError && !hideFindings)
        {
            engine.Reporting.AddFinding(action, null, null, engine.Localization.AddWrapper("i18n_rpt_cannot_find_folder"), false, false, false, [path]);
        }
        if (!hidePathError)
        {
            logger.LogError("Cannot find folder: {0}", path);
        }
        if (!string.IsNullOrEmpty(saveErrorTo))
        {
            // Example: errors "A" and path "X" become "A|Cannot find folder:X". Because errors is
            // passed by value, the appended text reaches only the engine variable, not the
            // caller's string.
            errors += (!string.IsNullOrEmpty(errors) ? "|" : "") + "Cannot find folder:" + path;
        }
        if (!string.IsNullOrEmpty(saveErrorTo))
        {
            engine.SetVariable(saveErrorTo, errors);
        }

        return false;
    }

    /// <summary>
    /// Walks every file under path recursively. It skips files that match the ignore filter, then
    /// compares the rest case-insensitively against referencedFiles, using the full paths that the
    /// enumeration returns.
    /// </summary>
    internal static void FindUnreferencedFiles(string path, bool hideFindings, string? saveResultTo, string? saveErrorTo, string errors, string? filterIgnore, List<string> referencedFiles, IWorkflowEngine engine, IWorkflowAction action, ILogger logger, bool cutOffAppPath = false)
    {
        var filter = TryBuildFilter(filterIgnore);
        var result = string.Empty;

        foreach (var file in IO.EnumerateFiles(path, "*", SearchOption.AllDirectories, null, logger))
        {
            // With an empty filterIgnore the regex is not consulted. An invalid pattern falls back
            // to the default regex, so nothing is ignored.
            if (string.IsNullOrEmpty(filterIgnore) || !filter.IsMatch(file))
            {
                if (!referencedFiles.Contains(file, StringComparer.OrdinalIgnoreCase))
                {
                    // The app path is trimmed only for reporting and for the result string. The
                    // comparison above used the untrimmed path.
                    var fp = cutOffAppPath ? engine.RemoveAppPathFromPath(file, false) : file;
                    if (!hideFindings)
                    {
                        engine.Reporting.AddFinding(action, null, null, engine.Localization.AddWrapper("i18n_txt_rpt_reffiles_not_referenced"), false, false, false, [fp]);
                    }
                    if (!string.IsNullOrEmpty(saveResultTo))
                    {
                        result += (!string.IsNullOrEmpty(result) ? "|" : "") + fp;
                    }
                }
            }
        }
        // Set even when no file qualified, in which case the variable becomes an empty string.
        if (!string.IsNullOrEmpty(saveResultTo))
        {
            engine.SetVariable(saveResultTo, result);
        }
        if (!string.IsNullOrEmpty(saveErrorTo))
        {
            // The errors text is stored unchanged.
            engine.SetVariable(saveErrorTo, errors);
        }
    }

    /// <summary>
    /// Any exception while building the regex, such as a malformed pattern, yields the default
    /// regex instead of failing the action.
    /// </summary>
    internal static Regex TryBuildFilter(string? filterIgnore)
    {
        try
        {
            return string.IsNullOrEmpty(filterIgnore) ? DefaultRegex() : new Regex(filterIgnore);
        }
        catch
        {
            return DefaultRegex();
        }
    }

    /// <summary>
    /// Matches only an empty string, so no non-empty path is ever treated as ignored.
    /// </summary>
    [GeneratedRegex("^$")]
    private static partial Regex DefaultRegex();
}

public static class LocalDef
{
    // i18n definitions.
    public const string I18N_TXT_RPT_REFFILES_NOT_REFERENCED = "i18n_txt_rpt_reffiles_not_referenced";
    public const string I18N_TXT_RPT_REFFILE_IS_ROOTED = "i18n_txt_rpt_reffile_is_rooted";
    public const string I18N_TXT_RPT_REFFILE_IS_NOT_IN_THIS_SEQUENCE = "i18n_txt_rpt_reffile_is_not_in_this_sequence";
    public const string I18N_TXT_RPT_REFFILE_IS_NOT_IN_THIS_APP = "i18n_txt_rpt_reffile_is_not_in_this_app";
    public const string I18N_TXT_RPT_REFFILE_MULTIPLE_OPERATIONS = "i18n_txt_rpt_reffile_multiple_operations";
}

public static class ParameterNames
{
    public const string BackboneKey = "backbone_key";
    public const string Backbones = "backbones";
    public const string CheckMode = "check_mode";
    public const string FilterIgnore = "filter_ignore";
    public const string HideFindings = "hide_findings";
    public const string HidePathError = "hide_path_error";
    public const string ParseDtd = "parse_dtd";
    public const string Path = "path";
    public const string SaveErrorTo = "save_error_to";
    public const string SaveResultTo = "save_result_to";
    public const string XpathLeaf = "xpath_leaf";
}

public static class MetaDataConstants
{
    public const string Category = "eCTD";
    public const string SubjectFiles = "Files";
}
