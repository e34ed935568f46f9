using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Connector.DataTypes;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;

namespace Zalvavia.Workflow.Extension.docuBridge;

/// <summary>
/// The docuBridge extension: its actions reach docuBridge and the suite's services through the
/// connection manager; outside a solution (no Foundation) every connection request fails. Also holds
/// the helpers that the actions share.
/// </summary>
public sealed class WorkflowExtensionDocuBridge : IWorkflowExtension, IDisposable
{
    private ServiceProvider? _serviceProvider;

    public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
    {
        var services = new ServiceCollection();
        services.AddSingleton(engine);
        services.AddSingleton(lockProvider);
        services.AddSingleton(loggerFactory);
        services.AddSingleton<IBackboneManager, BackboneManager>();
        services.AddLogging();
        services.AddWorkflowActions(typeof(WorkflowExtensionDocuBridge).Assembly);

        if (engine.Config.IsSolutionContext)
        {
            services.ConfigureZalvaviaConnectorClients();
            services.AddSingleton<IZalvaviaServiceClient, ZalvaviaServiceClient>();
            services.AddSingleton<IConnectionManager, ConnectionManager>();
        }
        else
        {
            services.AddSingleton<IZalvaviaServiceClient, ZalvaviaServiceClientNoFoundation>();
            services.AddSingleton<IConnectionManager, ConnectionManagerNoFoundation>();
        }

        _serviceProvider = services.BuildServiceProvider();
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

    public void Dispose()
    {
        _serviceProvider?.Dispose();
    }

    /// <summary>
    /// Reads the parameters that every docuBridge action shares: the credentials
    /// (docubridge_user, docubridge_password), docubridge_user_mode_connection,
    /// docubridge_use_new_connection, foundation_url, report_error, the save_error_to,
    /// save_errorcode_to and save_success_to variable names and progress_text.
    /// </summary>
    public static void GetDefaultParameters(IWorkflowEngine engine, IActionParameters parameters, out string user, out string password, out bool userModeConnection,
        out bool useNewConnection, out string foundationUrl, out bool reportError, out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo, out string progressText)
    {
        user = parameters.GetParameterResolved("docubridge_user", false, string.Empty).Trim();
        password = parameters.GetParameterResolved("docubridge_password", false, string.Empty);
        userModeConnection = engine.BoolFromString(parameters.GetParameterResolved("docubridge_user_mode_connection", false, "false"));
        useNewConnection = engine.BoolFromString(parameters.GetParameterResolved("docubridge_use_new_connection", false, "false"));
        foundationUrl = parameters.GetParameterResolved("foundation_url", false, string.Empty).Trim();
        reportError = engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
        saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        saveErrorCodeTo = parameters.GetParameterResolved("save_errorcode_to", false, string.Empty).Trim();
        saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        progressText = parameters.GetParameterResolved("progress_text", false, string.Empty);
    }

    /// <summary>
    /// Reports and logs the error as <see cref="WorkflowEngineExtensions.SetError"/> does; the error
    /// code is the exception's localisation key ("i18n..."), empty for other messages.
    /// </summary>
    public static void SetError(IWorkflowEngine engine, ILogger logger, IWorkflowAction action, Exception exception, string subject, bool reportError, string saveErrorTo, string saveErrorCodeTo)
    {
        engine.SetError(logger, action, exception, subject, reportError, saveErrorTo);
        if (!string.IsNullOrEmpty(saveErrorCodeTo))
            engine.SetVariable(saveErrorCodeTo, exception.Message.StartsWith("i18n") ? exception.Message : string.Empty);
    }

    /// <summary>
    /// Shows the action's progress text; an empty text leaves the progress as it is.
    /// </summary>
    public static void SetProgressText(IWorkflowEngine engine, IWorkflowAction action, string progressText)
    {
        if (!string.IsNullOrEmpty(progressText))
            engine.SetProgressText(action, new Progress { Message = progressText });
    }

    /// <summary>
    /// The values of the object's attribute joined by <paramref name="concatString"/>, empty when the
    /// object does not carry it. With <paramref name="resolveDictionaryKeys"/> each value is taken as
    /// a key of the dictionary <paramref name="resolveWithDictionary"/> (default: the attribute's own)
    /// and replaced by its text; values that are no key stay as they are.
    /// </summary>
    public static string GetAttribute(IDocuBridge docuBridge, string dvoId, string attributeKey, string concatString, bool resolveDictionaryKeys, string resolveWithDictionary = null)
    {
        var dvo = docuBridge.Get([dvoId]).FirstOrDefault() ?? throw new Exception($"Object '{dvoId}' not found.");
        var values = dvo.Attributes.FirstOrDefault(a => a.Key.Equals(attributeKey, StringComparison.OrdinalIgnoreCase))?.Value
            .Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)) ?? [];
        if (resolveDictionaryKeys)
        {
            var dictionary = GetDictionary(docuBridge, string.IsNullOrEmpty(resolveWithDictionary) ? attributeKey : resolveWithDictionary)
                .GroupBy(item => Convert.ToString(item.Key, CultureInfo.InvariantCulture)).ToDictionary(g => g.Key ?? string.Empty, g => Convert.ToString(g.First().Value, CultureInfo.InvariantCulture));
            values = values.Select(v => v != null && dictionary.TryGetValue(v, out var text) ? text : v);
        }

        return string.Join(concatString, values);
    }

    public static IEnumerable<DictionaryItem> GetDictionary(IDocuBridge docuBridge, string attributeKey) => docuBridge.GetDictionary(attributeKey).ToArray();

    /// <summary>
    /// The job as XML: &lt;job id="..."&gt; with one &lt;item name="..."&gt; per job detail, the activity
    /// results as &lt;result name="..."&gt;&lt;value/&gt;...&lt;/result&gt; and, with
    /// <paramref name="logIncluded"/>, the log page skip/take as &lt;log&gt;&lt;entry .../&gt;&lt;/log&gt;.
    /// Without job details (job not found) the document stays empty.
    /// </summary>
    public static XmlDocument ToJobXml(IDocuBridge docuBridge, ILogger logger, string jobId, Dictionary<string, string> job, bool logIncluded, int skip, int take)
    {
        var xml = new XmlDocument();
        if (job == null || job.Count == 0)
            return xml;

        var root = xml.AppendChild(XmlHelper.Child(xml, "job", null, XmlHelper.Attr(xml, "id", jobId)))!;
        foreach (var (name, value) in job)
            root.AppendChild(XmlHelper.Child(xml, "item", value, XmlHelper.Attr(xml, "name", name)));

        var results = root.AppendChild(XmlHelper.Child(xml, "results"))!;
        foreach (var (name, values) in docuBridge.GetJobResults(jobId) ?? new Dictionary<string, ICollection<string>>())
        {
            var result = results.AppendChild(XmlHelper.Child(xml, "result", null, XmlHelper.Attr(xml, "name", name)))!;
            foreach (var value in values ?? [])
                result.AppendChild(XmlHelper.Child(xml, "value", value));
        }

        if (logIncluded)
        {
            var log = root.AppendChild(XmlHelper.Child(xml, "log"))!;
            foreach (var entry in docuBridge.GetJobLog(jobId, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, skip, take))
            {
                log.AppendChild(XmlHelper.Child(xml, "entry", entry.Message,
                    XmlHelper.Attr(xml, "time", entry.TimeStamp.ToString("o", CultureInfo.InvariantCulture)),
                    XmlHelper.Attr(xml, "type", entry.InfoType.ToString()),
                    XmlHelper.Attr(xml, "activity", entry.ActivityId),
                    XmlHelper.Attr(xml, "error", entry.Error)));
            }
        }

        logger.LogTrace("Job {jobId} read as XML.", jobId);
        return xml;
    }

    /// <summary>
    /// Polls the job every <paramref name="pollMilliseconds"/> until it has ended, showing its
    /// progress; returns the job as XML (<see cref="ToJobXml"/>) when it completed and throws when
    /// it ended otherwise (aborted, faulted, infeasible).
    /// </summary>
    public static XmlDocument WaitForJobCompletion(IWorkflowEngine engine, IWorkflowAction action, IDocuBridge docuBridge, ILogger logger, string jobId, string progressText, int pollMilliseconds)
    {
        var client = docuBridge.Get<IJobManagementServicesClient>();
        while (true)
        {
            var job = client.GetJob(jobId);
            var status = job.GetValueOrDefault("_status");
            if (status is "Completed")
                return ToJobXml(docuBridge, logger, jobId, job, false, 0, 0);
            if (status is "Aborted" or "Faulted" or "Infeasible")
                throw new Exception($"Job '{jobId}' ended with status '{status}'.");

            // "_progress_info" reads "percent;message;..."; the message is shown after the action's text.
            var jobProgress = job.GetValueOrDefault("_progress_info")?.Split(';');
            var message = jobProgress is { Length: > 1 } && !string.IsNullOrEmpty(jobProgress[1]) ? $"{progressText} {jobProgress[1]}".Trim() : progressText;
            engine.SetProgressText(action, new Progress { Message = message }, jobId);
            Thread.Sleep(pollMilliseconds);
        }
    }
}
