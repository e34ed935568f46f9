/*
 * Hosts the eCTD STF workflow extension and the shared checks its actions call. Initialize builds
 * a dependency-injection container with the engine, lock provider, logging, a backbone manager and
 * the actions that AddWorkflowActions registers from this assembly, and returns those actions;
 * Dispose releases the container. CheckStudyIdHistory compares study ids between STF files and the
 * files they modify. CheckValidValues looks node values up in a valid-values file.
 * GetStfSpecificXPath and ShouldSkipStf filter leaves by the IDs in r_stf_leaf_ids.
 */
using System.Xml;
using System.Xml.XPath;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public sealed class WorkflowExtensionEctdStf : IWorkflowExtension
{
    /// <summary>
    /// Mode codes that GetStfSpecificXPath returns and ShouldSkipStf reads; StfCheckFor mirrors
    /// them.
    /// </summary>
    private const int NOT_PROCESSING_STF = 0;
    private const int PROCESS_IDSTFVARIABLE = 1;
    private const int SKIP_IDSTFVARIABLE = -1;

    /// <summary>
    /// The modes GetStfSpecificXPath returns, as named values.
    /// </summary>
    internal enum StfCheckFor
    {
        None = NOT_PROCESSING_STF,
        Process = PROCESS_IDSTFVARIABLE,
        Skip = SKIP_IDSTFVARIABLE
    }

    private ServiceProvider? _serviceProvider;

    public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider,
        ILoggerFactory? loggerFactory)
    {
        ServiceCollection serviceCollection = [];
        serviceCollection.AddSingleton(engine);
        serviceCollection.AddSingleton(lockProvider);
        // A null factory is not registered; AddLogging then supplies a default one.
        if (loggerFactory != null) serviceCollection.AddSingleton(loggerFactory);
        serviceCollection.AddSingleton<IBackboneManager, BackboneManager>();
        serviceCollection.AddLogging();
        serviceCollection.AddWorkflowActions(GetType().Assembly);
        _serviceProvider = serviceCollection.BuildServiceProvider();

        // The actions are resolved from the container, so their constructor arguments, such as the
        // engine and a typed logger, come from the registrations above.
        return _serviceProvider!.GetServices<IWorkflowExtensionAction>();
    }

    public void Cleanup()
    {
    }

    public int GetMaxThreads()
    {
        return -1;
    }

    public void InitializeThread(object? param)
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
    /// For each selected leaf, loads the STF file its href names and the earlier file its
    /// modified-file names. When their study ids differ, it reports a finding as "sequence: [old]
    /// ===&gt; [new]".
    /// </summary>
    internal static void CheckStudyIdHistory(IWorkflowEngine engine, IBackboneManager backboneManager,
        ILogger logger,
        IWorkflowAction action, string file, string xPath, string sequence, bool parseDtd)
    {
        XmlDocument? xmlDoc = engine.GetXmlDocument(file, parseDtd);
        XmlNamespaceManager? xmlNsManager = engine.GetXmlNameSpaceManager(file, parseDtd);
        if (xmlNsManager == null || xmlDoc == null)
        {
            logger.LogError("Could not load xml file {0}", file);
            return;
        }

        List<string> stfIds = [];
        // May rewrite xPath and fill stfIds; for example, r_stf_leaf_ids:[@operation='new']
        // becomes //leaf[@operation='new'].
        int modeStf = GetStfSpecificXPath(engine, ref xPath, ref stfIds);

        // Hrefs are resolved against the index file's directory, and that directory is also cut
        // from pathIn in the finding text.
        string fileDirectory = new FileInfo(file).DirectoryName!;
        var leaves = xmlDoc.SelectNodes(xPath, xmlNsManager)!;
        foreach (XmlNode? xNLeaf in leaves)
        {
            if (ShouldSkipStf(modeStf, stfIds, xNLeaf)) continue;

            string href = xNLeaf.SelectSingleNode("@xlink:href", xmlNsManager).ValueFromNode<string>("");
            string modifiedFile = xNLeaf.SelectSingleNode("@modified-file", xmlNsManager).ValueFromNode<string>("");
            if (string.IsNullOrEmpty(href) || string.IsNullOrEmpty(modifiedFile)) continue;

            string pathIn = backboneManager.BuildFullPath(fileDirectory, href);
            if (string.IsNullOrEmpty(pathIn)) continue;
            XmlDocument? xmlDocStf = engine.GetXmlDocument(pathIn, parseDtd);
            XmlNamespaceManager? xmlNsManagerStf = engine.GetXmlNameSpaceManager(pathIn, parseDtd);
            if (xmlNsManagerStf == null || xmlDocStf == null)
            {
                logger.LogError("Could not load xml file {0}", pathIn);
                continue;
            }

            // modified-file is resolved relative to the current index file. An empty result skips
            // the leaf silently.
            string pathOut = backboneManager.ResolveIndexReference(modifiedFile, file);
            if (string.IsNullOrEmpty(pathOut)) continue;
            XmlDocument? xmlDocOut = engine.GetXmlDocument(pathOut, parseDtd);
            XmlNamespaceManager? xmlNsManagerOut = engine.GetXmlNameSpaceManager(pathOut, parseDtd);
            // An unreadable STF file is only logged, but an unloadable earlier file is also
            // reported, with the modified-file value and its resolved path.
            if (xmlNsManagerOut == null || xmlDocOut == null)
            {
                engine.Reporting.AddFinding(action, null, null,
                    engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_ISSUES_FOUND),
                    false, false, false, engine.Localization.AddWrapper("i18n_rpt_cannot_process_file") + " " +
                    modifiedFile + " (" + pathOut + ")");
                logger.LogError("Could not load xml file {0}", pathOut);
                continue;
            }

            string studyIdStf = xmlDocStf
                .SelectSingleNode("//study-identifier/study-id", xmlNsManagerStf).ValueFromNode<string>("");
            // The ??? default marks a missing study-id so that the doc-id fallback can run. The
            // STF side has no fallback and defaults to empty.
            string studyIdOut = xmlDocOut
                .SelectSingleNode("//study-identifier/study-id", xmlNsManagerOut)
                .ValueFromNode("???");
            if (studyIdOut.Equals("???"))
            {
                studyIdOut = xmlDocOut
                    .SelectSingleNode("//document-identifier/doc-id", xmlNsManagerOut)
                    .ValueFromNode<string>("");
            }

            // Exact comparison: for example, STF id ABC-1 against earlier ABC-01 reports a change,
            // while two empty ids do not.
            if (!studyIdStf.Equals(studyIdOut))
            {
                engine.Reporting.AddFinding(action, null, null,
                    engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_STF_STUDY_ID_CHANGED),
                    false, false, false, $"{sequence}: [{studyIdOut}] ===> [{studyIdStf}] ({pathIn.Replace(fileDirectory, "")})");
            }
        }
    }

    /// <summary>
    /// Recognizes two prefixes. r_stf_leaf_ids: keeps only listed leaf IDs and returns 1;
    /// !r_stf_leaf_ids: drops them and returns -1. Either prefix is replaced by //leaf, and the
    /// engine variable is split on colons into stfIds, where an empty variable gives one empty
    /// entry. Without a prefix, xPath is unchanged and 0 is returned.
    /// </summary>
    internal static int GetStfSpecificXPath(IWorkflowEngine engine, ref string xPath, ref List<string> stfIds)
    {
        if (xPath.StartsWith("r_stf_leaf_ids:"))
        {
            xPath = "//leaf" + xPath["r_stf_leaf_ids:".Length..];
            stfIds.AddRange(engine.GetVariable("r_stf_leaf_ids", "").Split(':'));
            return PROCESS_IDSTFVARIABLE;
        }

        if (xPath.StartsWith("!r_stf_leaf_ids:"))
        {
            xPath = "//leaf" + xPath["!r_stf_leaf_ids:".Length..];
            stfIds.AddRange(engine.GetVariable("r_stf_leaf_ids", "").Split(':'));
            return SKIP_IDSTFVARIABLE;
        }

        return NOT_PROCESSING_STF;
    }

    /// <summary>
    /// Fills the node's name, info-type and text into the template as XPath literals and returns
    /// true when the template matches in the valid-values file. A miss reports the node's outer XML
    /// against stfFile. A file that fails to load reports its path instead. Both of these return
    /// false.
    /// </summary>
    internal static bool CheckValidValues(
        IWorkflowEngine engine, IWorkflowAction action,
        string stfFile, XPathNavigator xn,
        string validValuesFile, string xPathValidValues
    )
    {
        var sXn = xn.ToString();
        string name = xn.GetAttributeFromXPathNavigator("name");
        string infoType = xn.GetAttributeFromXPathNavigator("info-type");

        XmlDocument? xValid = new XmlDocument();
        try
        {
            xValid.Load(validValuesFile);
        }
        catch
        {
            xValid = null;
        }

        if (xValid != null)
        {
            if (xValid.SelectSingleNode(FormatXPathWithLiterals(xPathValidValues, name, infoType, sXn)) != null)
                return true;

            engine.Reporting.AddFinding(
                action, null, null,
                stfFile,
                false, false, false,
                engine.Localization.AddWrapper("I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE") + ": " + xn.OuterXml);
            return false;
        }

        engine.Reporting.AddFinding(action, null, null,
            engine.Localization.AddWrapper("i18n_rpt_cannot_find_file"),
            false, false, false, validValuesFile);
        return false;
    }

    private static string FormatXPathWithLiterals(string format, params string?[] values)
    {
        var literals = new object[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            string placeholder = "{" + i + "}";
            format = format.Replace("'" + placeholder + "'", placeholder)
                .Replace("\"" + placeholder + "\"", placeholder);
            literals[i] = ToXPathLiteral(values[i] ?? "");
        }

        return string.Format(format, literals);
    }

    /// <summary>
    /// XPath 1.0 literals cannot escape quotes, so a value holding both kinds is joined with
    /// concat: x'y"z becomes concat('x',"'",'y"z').
    /// </summary>
    private static string ToXPathLiteral(string value)
    {
        if (!value.Contains('\'')) return "'" + value + "'";
        if (!value.Contains('"')) return "\"" + value + "\"";
        return "concat('" + value.Replace("'", "',\"'\",'") + "')";
    }

    /// <summary>
    /// Skips a leaf when, in skip mode, its ID is listed, or, in process mode, it is not; mode 0
    /// never skips. In both listed modes, each leaf must carry an ID attribute.
    /// </summary>
    internal static bool ShouldSkipStf(int modeStf, List<string> stfIds, XmlNode nLeaf)
    {
        switch (modeStf)
        {
            case SKIP_IDSTFVARIABLE when stfIds.Contains(nLeaf.SelectSingleNode("@ID")!.Value):
            case PROCESS_IDSTFVARIABLE when !stfIds.Contains(nLeaf.SelectSingleNode("@ID")!.Value):
                return true;
        }

        return false;
    }
}
