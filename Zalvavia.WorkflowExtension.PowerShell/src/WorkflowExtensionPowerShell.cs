/*
 * Extension entry point: Initialize stores the engine and a logger in static fields for cmdlets,
 * builds a dependency container from the engine, lock provider, logger factory and this assembly's
 * workflow actions, and returns the actions it resolves. Dispose releases that container. The
 * static helpers serve actions: resolving a script path or inline script, setting progress text,
 * and turning an XML result of subject elements into report findings, info entries and hyperlinks.
 */
using System.Management.Automation;
using System.Xml;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;

namespace Zalvavia.Workflow.Extension.PowerShell;

public sealed class WorkflowExtensionPowerShell : IWorkflowExtension, IDisposable
{
    private ServiceProvider? _serviceProvider;
    /// <summary>
    /// Static because PowerShell creates cmdlet instances itself; null until Initialize runs,
    /// shared by all instances, and overwritten by each later Initialize call.
    /// </summary>
    public static IWorkflowEngine? CmdLetEngine;
    public static ILogger<Cmdlet>? CmdLetLogger;

    public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
    {
        CmdLetEngine = engine;
        CmdLetLogger = new Logger<Cmdlet>(loggerFactory);

        IServiceCollection services = new ServiceCollection();
        services.AddSingleton(engine);
        services.AddSingleton(lockProvider);
        services.AddSingleton(loggerFactory);
        services.AddLogging();
        services.AddWorkflowActions(typeof(WorkflowExtensionPowerShell).Assembly);

        _serviceProvider = services.BuildServiceProvider();
        // The provider is kept in a field so Dispose can release it; the returned actions are
        // resolved from it.
        return _serviceProvider.GetServices<IWorkflowExtensionAction>();
    }

    public void Cleanup()
    {
    }

    public int GetMaxThreads()
    {
        return -1;
    }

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
    /// Falls back to the script text when progressInfo is null or empty. A message starting with
    /// "[OOB!]" sets the last flag to true, any other to false; for example "[OOB!] step 2" gives
    /// true and "step 2" gives false, and the marker stays in the message.
    /// </summary>
    public static void SetProgressInfo(IWorkflowEngine engine, IWorkflowAction action, string progressInfo, string script)
    {
        if (!String.IsNullOrEmpty(progressInfo))
        {
            if (progressInfo.StartsWith("[OOB!]"))
                engine.SetProgressText(action, new Progress { Message = progressInfo }, null, true);
            else
                engine.SetProgressText(action, new Progress { Message = progressInfo }, null, false);
        }
        else
            engine.SetProgressText(action, new Progress { Message = script }, null, false);
    }

    // Create findings/info entries/hyperlink(s)
    public static void WriteFindingsToReport(IWorkflowEngine engine, IWorkflowAction action, XmlDocument xDoc)
    {
        XmlNodeList? xnList = xDoc.SelectNodes("//subject");

        if (xnList == null)
            return;
        
        foreach (XmlNode xn in xnList)
        {
            // An infoonly child anywhere in the subject turns all its findings into info entries
            // and marks all its links informational.
            bool isInformational = xn.SelectSingleNode("infoonly") != null;

            XmlNodeList? findingNodes = xn.SelectNodes("finding");
            if (findingNodes != null)
            {
                foreach (XmlNode findingNode in findingNodes)
                {
                    // Each finding child makes its own entry, sharing the subject's details text,
                    // which is empty when absent, with the finding's text as the only array item.
                    if (isInformational)
                        engine.Reporting.AddInfo(action, null, null, xn.SelectSingleNode("details")?.InnerText ?? String.Empty, true, false, false, new[] { findingNode.InnerText });
                    else
                        engine.Reporting.AddFinding(action, null, null, xn.SelectSingleNode("details")?.InnerText ?? String.Empty, true, false, false, new[] { findingNode.InnerText });
                }
            }
            
            XmlNodeList? linkNodes = xn.SelectNodes("link");
            if (linkNodes != null)
            {
                foreach (XmlNode linkNode in linkNodes)
                {
                    string details = xn.SelectSingleNode("details")?.InnerText ?? String.Empty;
                    // Without both url and text children, the link's whole inner text serves as
                    // address and label; for example <link>x</link> gives x for both.
                    if (linkNode.SelectSingleNode("url") != null && linkNode.SelectSingleNode("text") != null)
                    {
                        engine.Reporting.AddHyperLink(action, details, linkNode.SelectSingleNode("url")?.InnerText??String.Empty, linkNode.SelectSingleNode("text")?.InnerText??String.Empty, String.Empty, isInformational);
                    }
                    else
                    {
                        engine.Reporting.AddHyperLink(action, details, linkNode.InnerText, linkNode.InnerText, String.Empty, isInformational);
                    }
                }
            }
        }
    }
    
    // Resolves either the script from file or the inline script
    public static string GetScriptFromParameters(IWorkflowEngine engine, IActionParameters parameters, out bool isInline)
    {
        // A non-empty script_file wins over the inline script. A relative path is joined under the
        // config path's Profiles folder; for example a.ps1 with config path C:\cfg becomes
        // C:\cfg\Profiles\a.ps1. The returned string is that path, not the file's content.
        string script = parameters.GetParameterResolved("script_file", false, string.Empty);
        isInline = false;
        
        if (!String.IsNullOrEmpty(script))
        {
            if (Path.IsPathRooted(script) == false)
            {
                script = Path.Combine(engine.Config.ConfigPath, "Profiles", script);
            }
        } 
        else
        {
            // isInline is true whenever script_file is empty, even if the inline script is empty
            // as well.
            isInline = true;
            
            script = parameters.GetParameterResolved("script", false, String.Empty);
            if (String.IsNullOrEmpty(script))
                return script;
        }

        // The result is trimmed whether it is a file path or inline script text.
        return script.Trim();
    }
}
