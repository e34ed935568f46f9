/*
 * Exposes a workflow engine container to callers as simple commands. These cover reading and
 * writing variables, loading profiles, running all or part of a profile, and reading results as
 * delimited strings or XML. Full runs go through a background worker. The listener keeps a coarse
 * status string: RunAll sets it to executing, the worker's completion handler sets it to
 * completed, and Abort sets it to aborted. After RunAll, RunItem or RunFromItem, a suspended
 * engine has its variables persisted and a report snapshot written to the folder named by
 * r_adam_snapshot_path. Resume restores from that folder before running again.
 */
using System.Xml;
using System.Xml.Linq;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.Profiles;
using Zalvavia.Workflow.Engine.Reporting;
using Microsoft.Extensions.Logging;
using IActivityResult = Zalvavia.Workflow.Engine.ExtensionContracts.v1.IActivityResult;

namespace Zalvavia.Workflow.Engine;

public class LocalWorkflowEngineListener : IWorkflowEngineListener
{
    private const string EngineStatusAborted = "Aborted";
    private const string EngineStatusExecuting = "Executing";
    private const string EngineStatusCompleted = "Completed";
    private const string EngineStatusUnknown = "?";

    private readonly ILogger<LocalWorkflowEngineListener> _logger;
    private readonly IEngineContainer _engine;
    /// <summary>
    /// Used only to create the background worker's logger in RunAll.
    /// </summary>
    private readonly ILoggerFactory _loggerFactory;

    /// <summary>
    /// Starts as "?". It gates RunAll, which refuses to start while this value is "Executing", and
    /// GetEngineStatus reports it.
    /// </summary>
    private string _engineStatus = EngineStatusUnknown;

    public LocalWorkflowEngineListener(ILogger<LocalWorkflowEngineListener> logger, IEngineContainer engine, ILoggerFactory loggerFactory)
    {
        _logger = logger;
        _engine = engine;
        _loggerFactory = loggerFactory;
    }

    /// <summary>
    /// Only logs the signal and returns it unchanged; nothing is passed to the engine.
    /// </summary>
    public string SendSignal(string signal)
    {
        _logger.LogInformation("WorkflowEngineListener Signal received: '{signal}'.", signal);
        return signal;
    }

    public bool IsReadyForAdam()
    {
        // Passes false as the fallback value for r_ready_for_adam.
        return _engine.GetVariable("r_ready_for_adam", false);
    }

    public void Abort(bool keepReports)
    {
        _engine.Abort(keepReports);
        _engineStatus = EngineStatusAborted;
    }

    /// <summary>
    /// Returns the variable's string form, or null when the engine holds null for the key. If the
    /// lookup throws, a given defaultValue is returned instead. Without one, the error is logged
    /// and rethrown, so such callers must expect the exception.
    /// </summary>
    public object? Get(string key, string? defaultValue = null)
    {
        try
        {
            return _engine.GetVariable(key)?.ToString();
        }
        catch (Exception e)
        {
            if (defaultValue != null)
            {
                return defaultValue;
            }

            _logger.LogError(e, "Not found: '{key}'.", key);
            throw;
        }
    }

    public void Set(string key, string value)
    {
        _engine.SetVariable(key, value);
    }

    /// <summary>
    /// Walks from the loaded profile to the activity, to the action by index, to the first
    /// parameter with a matching name. An ArgumentException names the first link that is missing,
    /// and a null LoadedProfile is reported as a missing activity. Parameters not enabled for user
    /// edit can be changed only in advanced mode.
    /// </summary>
    public void SetActionParam(string activityId, int actionIndex, string paramName, string value, bool isAdvancedMode)
    {
        var activity = _engine.LoadedProfile?.GetActivity(activityId) ?? throw new ArgumentException($"Activity not found: '{activityId}'.", nameof(activityId));
        var action = activity.GetActionByActionIndex(actionIndex) ?? throw new ArgumentException($"Action with specified index not found: '{actionIndex}'.", nameof(actionIndex));
        var parameter = action.Parameters.FirstOrDefault(parameter => parameter.Name == paramName) ?? throw new ArgumentException($"Action parameter not found: '{paramName}'.", nameof(paramName));

        if (!parameter.EnableUserEdit && !isAdvancedMode)
        {
            throw new ArgumentException($"Action parameter not enabled for editing: '{paramName}'.", nameof(paramName));
        }

        parameter.Value = value;
    }

    public void Reset(bool isResetExtensions, bool isResetProfileVariables, bool isResetRuntimeVariables, bool isInitEngine = false)
    {
        _engine.Reset(isResetExtensions, isResetProfileVariables, isResetRuntimeVariables, isInitEngine);
    }

    /// <summary>
    /// Starts the run on a WorkflowBackgroundWorker and returns at once; RunAllCompleted later
    /// saves the report and sets the status. The status is set to executing before the worker
    /// starts, so a second call is refused. If creating or starting the worker throws, the status
    /// falls back to "?" and the error is logged only at debug level, so the caller sees no
    /// exception.
    /// </summary>
    public void RunAll()
    {
        if (_engineStatus == EngineStatusExecuting)
        {
            throw new Exception("Already executing");
        }

        try
        {
            _engineStatus = EngineStatusExecuting;
            var worker = new WorkflowBackgroundWorker(_engine, _loggerFactory.CreateLogger<WorkflowBackgroundWorker>())
            {
                WorkerSupportsCancellation = true,
                WorkerReportsProgress = true
            };
            worker.RunWorkerCompleted += RunAllCompleted;
            worker.RunWorkerAsync();
        }
        catch (Exception e)
        {
            _engineStatus = EngineStatusUnknown;
            _logger.LogDebug(e, "Unable to run profile.");
        }
    }

    /// <summary>
    /// Runs when the worker finishes. A suspended engine gets persisted variables plus a report
    /// snapshot instead of a normal report save. Save failures are logged, and the status still
    /// becomes completed.
    /// </summary>
    private void RunAllCompleted(object? sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
    {
        try
        {
            // Save report
            if (_engine.IsSuspended)
            {
                SaveStatusAndSnapshot();
            }
            else
            {
                _engine.Reporting.Save();
            }
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Unable to save report after 'RunAll()' completed.");
        }

        _engineStatus = EngineStatusCompleted;
    }

    /// <summary>
    /// Runs one item synchronously on the caller's thread, outside the background worker and
    /// without touching the status field. An unknown guid or a disabled item is rejected before
    /// r_execution_mode is set to running.
    /// </summary>
    public void RunItem(string itemGuid)
    {
        var item = _engine.LoadedProfile!.GetItem(itemGuid);
        if (item == null)
        {
            _logger.LogError("Could not find '{itemGuid}'.", itemGuid);
            throw new ArgumentException($"Could not find '{itemGuid}'.", nameof(itemGuid));
        }

        if (!item.IsEnabled)
        {
            throw new Exception($"Destination item is disabled.");
        }

        _engine.SetVariable("r_execution_mode", "running");

        item.Execute(new ModParams(_engine));

        if (_engine.IsSuspended)
        {
            SaveStatusAndSnapshot();
        }
    }

    private void SaveStatusAndSnapshot()
    {
        // Directory.CreateDirectory runs before PersistVariables so the folder exists to write
        // into. A snapshot failure after that is only logged, inside CreateReportSnapshot.
        var snapshotPath = _engine.GetVariable("r_adam_snapshot_path", string.Empty);
        Directory.CreateDirectory(snapshotPath);
        _engine.PersistVariables(snapshotPath);
        CreateReportSnapshot();
    }

    /// <summary>
    /// A null module from the profile reader ends the call silently. Unlike the other run methods,
    /// this one never checks for suspension, so no snapshot is taken here.
    /// </summary>
    public void RunModule(string moduleFile, bool isLoopContext)
    {
        var module = _engine.ProfileReader.LoadModule(_engine, moduleFile, isLoopContext);
        if (module == null)
        {
            return;
        }

        _engine.SetVariable("r_execution_mode", "running");
        module.Execute(new ModParams(_engine));
    }

    public void RunFromItem(string itemGuid)
    {
        // When RunSubset returns, either the engine is suspended and its state is persisted
        // without a full report save, or the report is saved normally.
        _engine.RunSubset(false, itemGuid);

        if (_engine.IsSuspended)
        {
            SaveStatusAndSnapshot();
            return;
        }

        _engine.Reporting.Save();
    }

    /// <summary>
    /// The order of steps matters. Saved variables are restored first, then the caller's values
    /// overwrite them, then the resume point is set, so neither is lost to the restore. Values are
    /// stored through their ToString form. An empty itemGuid leaves p_profile_resume_at as
    /// restored. The run goes through RunAll, so it is asynchronous and is refused while already
    /// executing, after the restore has already happened.
    /// </summary>
    public void Resume(string itemGuid, Dictionary<string, object> valuesToSet)
    {
        var snapshotPath = _engine.GetVariable("r_adam_snapshot_path", string.Empty);
        _engine.RestoreVariables(snapshotPath, true);

        foreach (var entry in valuesToSet)
        {
            Set(entry.Key, entry.Value.ToString()!);
        }

        if (!string.IsNullOrEmpty(itemGuid))
        {
            _engine.SetVariable("p_profile_resume_at", itemGuid);
        }

        RunAll();
    }

    public string GetEngineStatus()
    {
        return _engineStatus;
    }

    public void LoadProfile(string profile, string culture)
    {
        _engine.LoadProfile(profile, culture);
    }

    public void SetupApplication(string pathOrDescription, string sequence, string reportPath)
    {
        _engine.SetupApplication(pathOrDescription, sequence, reportPath);
    }

    /// <summary>
    /// Returns the path of the HTML report file in the report folder after saving a snapshot.
    /// Returns an empty string if saving throws, and that error is logged only at debug level.
    /// </summary>
    public string CreateReportSnapshot(bool isAbort = false)
    {
        try
        {
            _engine.Reporting.SaveReportSnapshot(null, true, false, false);
            return Path.Combine(_engine.Reporting.ReportFolder, _engine.Reporting.HtmlReportFileName);
        }
        catch (Exception e)
        {
            _logger.LogDebug(e, "Unable to save report snapshot.");
        }

        return string.Empty;
    }

    /// <summary>
    /// Sums the finding counters per severity level over all root groups and returns
    /// "name:count;...|color;...". The colors are listed in the same order as the counts, because
    /// both halves enumerate the same unchanged dictionary. Example: if one group reports level 1
    /// with 3 findings, and another reports level 1 with 2 and level 3 with 1, the totals are 1→5
    /// and 3→1. That yields the level-1 name ":5;" the level-3 name ":1|", then the two colors. Any
    /// failure, including EvaluateResults failing, yields an empty string.
    /// </summary>
    public string GetResults()
    {
        try
        {
            try
            {
                _engine.Reporting.EvaluateResults();
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Unable to calculate the results.");
                return string.Empty;
            }

            var totals = new Dictionary<int, int>();

            foreach (var group in _engine.LoadedProfile!.GetRootGroups())
            {
                foreach (var result in _engine.Reporting.GetGroupResults(group.Guid))
                {
                    // TryAdd seeds a level at 0 the first time it appears, so the += that follows
                    // works for every group.
                    totals.TryAdd(result.Level, 0);
                    totals[result.Level] += result.Counter;
                }
            }

            var localizedResults = string.Join(';', totals.Select(result => _engine.LoadedProfile.GetSeverity(result.Key).Name + ":" + result.Value.ToString()));
            localizedResults += "|";
            localizedResults += string.Join(';', totals.Keys.Select(level => _engine.LoadedProfile.GetSeverity(level).Color));
            _logger.LogInformation("Localized results: {localizedResults}", localizedResults);
            return localizedResults;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error getting progress info.");
            return string.Empty;
        }
    }

    /// <summary>
    /// Returns an empty array when GetItem gives null, or when the item is disabled or not yet
    /// completed. Unlike GetResults, a failure in EvaluateResults propagates to the caller.
    /// </summary>
    public IEnumerable<Severity> GetGroupResults(string guid)
    {
        _engine.Reporting.EvaluateResults();

        var item = _engine.LoadedProfile!.GetItem(guid);
        if (item is not {IsCompleted: true, IsEnabled: true})
        {
            return Array.Empty<Severity>();
        }

        return _engine.Reporting.GetGroupResults(item.Guid);
    }

    public void ConfigureLogging(string? logFile = null, bool? isEnabled = null, bool? isDebug = null, string? logLevel = null)
    {
        _engine.ManageLog(isEnabled, false, logFile, isDebug, logLevel);
    }

    public void LoadCustomResources(string resName, string culture, string resxPath, bool logErrors = true, string? scope = null)
    {
        _engine.Localization.LoadCustomResources(resName, culture, resxPath, logErrors, scope);
    }

    [Obsolete("Use LoadCustomResources")]
    public bool LoadCustomResourcesBool(string resName, string culture, string resxPath, bool logErrors = true, string? scope = null)
    {
        return _engine.Localization.LoadCustomResources(resName, culture, resxPath, logErrors, scope);
    }

    public void PurgeResources(string culture, string resName, string? scope = null)
    {
        _engine.Localization.PurgeResources(culture, resName, scope);
    }

    [Obsolete("Use PurgeResources")]
    public bool PurgeResourcesBool(string culture, string resName, string? scope = null)
    {
        return _engine.Localization.PurgeResources(culture, resName, scope);
    }

    /// <summary>
    /// Builds one &lt;results&gt; element with count, severity and color attributes. The count is
    /// the findings counter only for a completed, enabled activity and is -1 otherwise. Severity
    /// and color always come from the activity's configured severity. If the result lookup throws,
    /// the error is logged and the ActivityResult(0, null) placeholder is used. Any later failure
    /// is rethrown as a plain Exception that carries only the original message.
    /// </summary>
    public string GetActivityResultDetails(string guid, bool returnFullDetails)
    {
        try
        {
            IActivityResult result = new ActivityResult(0, null);

            try
            {
                result = _engine.Reporting.GetActivityResult(guid);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Activity not found or not executed.");
            }

            var xmlDocumentEmpty = new XmlDocument();
            var xmlElement = xmlDocumentEmpty.CreateElement("results");

            var activity = _engine.LoadedProfile!.GetActivity(guid);
            xmlElement.Attributes.Append(activity is { IsCompleted: true, IsEnabled: true }
                ? XmlHelper.Attr(xmlDocumentEmpty, "count", result.FindingsCounter.ToString())
                : XmlHelper.Attr(xmlDocumentEmpty, "count", "-1"));

            xmlElement.Attributes.Append(XmlHelper.Attr(xmlDocumentEmpty, "severity", activity.Severity.ToString()));
            xmlElement.Attributes.Append(XmlHelper.Attr(xmlDocumentEmpty, "color", _engine.LoadedProfile.GetSeverity(activity.Severity).Color));
            xmlDocumentEmpty.AppendChild(xmlElement);

            if (returnFullDetails)
            {
                // With full details, the activity report's XML replaces the element's content,
                // while the attributes set above are kept.
                xmlDocumentEmpty.DocumentElement!.InnerXml = result.ActivityReport.OuterXml;
            }

            return xmlDocumentEmpty.OuterXml;
        }
        catch (Exception e)
        {
            throw new Exception("Activity results not available. " + e.Message);
        }
    }

    /// <summary>
    /// Returns a &lt;results&gt; element holding currentItemGuid, followed by entries gathered
    /// depth-first from the root groups. On failure, the partly built element is still returned, so
    /// callers can receive fewer entries than there are items.
    /// </summary>
    public string GetResultDetails()
    {
        var xResults = new XElement("results");

        try
        {
            _engine.Reporting.EvaluateResults();

            var currentItemGuid = Get("r_progress_current_group_guid")!.ToString();
            xResults.Add(new XElement("currentItemGuid", currentItemGuid));

            foreach (var group in _engine.LoadedProfile!.GetRootGroups())
            {
                GetResultFromItem(group, ref xResults);
            }

            return xResults.ToString(SaveOptions.DisableFormatting);
        }
        catch (Exception e)
        {
            if (e is ReportingNotInitializedException)
            {
                // Nothing to log yet. Reporting will be initialized after first store results
                _logger.LogDebug(e, "Could not get result details because reporting was not initialized yet.");
            }
            else
            {
                _logger.LogError(e, "Could not get result details.");
            }

            return xResults.ToString(SaveOptions.DisableFormatting);
        }
    }

    /// <summary>
    /// Skips hidden items, and skips disabled items unless they are WorkflowCondition items, which
    /// are still walked. Each activity adds a &lt;rule&gt; whose count is -1 unless it is completed
    /// and enabled. Its severity shows the activity's severity only when findings are above 0 and
    /// otherwise repeats the count, so 0 findings gives "0" and an activity that has not run gives
    /// "-1". An activity whose lookup throws is logged at debug level and left out.
    /// </summary>
    private void GetResultFromItem(IWorkflowCompositeItem item, ref XElement xResults)
    {
        if (!item.IsVisible || (!item.IsEnabled && item is not WorkflowCondition))
        {
            return;
        }

        if (item is IWorkflowActivity activity)
        {
            try
            {
                var findings = -1;
                if (activity is { IsCompleted: true, IsEnabled: true })
                {
                    findings = _engine.Reporting.GetActivityResult(activity.Guid).FindingsCounter;
                }

                xResults.Add(new XElement("rule",
                    new XElement("guid", activity.Guid),
                    new XElement("results",
                        new XAttribute("count", findings.ToString()),
                        new XAttribute("severity", findings > 0 ? activity.Severity.ToString() : findings.ToString()),
                        new XAttribute("color", _engine.LoadedProfile!.GetSeverity(activity.Severity).Color))));
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Activity not found or not executed.");
            }
        }
        else
        {
            // Children are visited before the group's own entry, so groups appear after their
            // contents. Only completed groups add a <group> entry.
            foreach (var child in item.Children.OfType<IWorkflowCompositeItem>())
            {
                GetResultFromItem(child, ref xResults);
            }

            if (!item.IsCompleted)
            {
                return;
            }

            var xGroup = new XElement("group", new XElement("guid", item.Guid));
            foreach (var result in _engine.Reporting.GetGroupResults(item.Guid))
            {
                xGroup.Add(new XElement("severity",
                    new XElement("level", result.Level),
                    new XElement("name", result.Name),
                    new XElement("color", result.Color),
                    new XElement("counter", result.Counter)));
            }

            xResults.Add(xGroup);
        }
    }

    /// <summary>
    /// Returns null, after logging, if the named report cannot be fetched.
    /// </summary>
    public string? GetXmlReport(string reportName)
    {
        try
        {
            return _engine.Reporting.GetReportXml(reportName).ToString();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error getting report '{reportName}'.", reportName);
            return null;
        }
    }

    public void Log(string text, bool isError = false)
    {
        if (isError)
        {
            _logger.LogError(text);
        }
        else
        {
            _logger.LogInformation(text);
        }
    }
}
