/*
 * Scans the sequences of one application, from the first up to the current one, for leaf entries
 * under the listed m4-2 and m5-3 section elements, and writes the findings to an XML report.
 * Execute reads three parameters and asks the backbone manager for the sequence folders under
 * r_app_path. It then loads each folder's index.xml and runs two XPath queries on it. Each checked
 * sequence adds a sequence element, and the first one with any hit also adds an application
 * element and may set a workflow variable to the scope found. The report goes to the given file or
 * to StudySections.xml in the report folder.
 */
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.CA;

/// <summary>
/// Parameters lists the only parameter names Execute reads; the remaining properties are fixed
/// metadata taken from ActionIds and MetaDataConstants.
/// </summary>
public class CheckHistoryOfNodeExtensionAndSTFAction : IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } =
        new HashSet<string>()
        {
            ParameterNames.SaveApplicationScopeTo,
            ParameterNames.SaveResultToFile,
            ParameterNames.ParseDtd
        };

    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<CheckHistoryOfNodeExtensionAndSTFAction> _logger;

    /// <summary>
    /// The dependencies are resolved from the service container built in
    /// WorkflowExtensionEctdCa.Initialize.
    /// </summary>
    public CheckHistoryOfNodeExtensionAndSTFAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<CheckHistoryOfNodeExtensionAndSTFAction> logger)
    {
        _engine = engine;
        _backboneManager = backboneManager;
        _logger = logger;
    }

    public string Id => ActionIds.CheckHistoryOfNodeExtensionAndSTF.ToString();
    public string Category => MetaDataConstants.Category;
    public string Subject => MetaDataConstants.SubjectCa;
    public string Name => "Check Node Extensions vs. STF";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // An empty string means the parameter was not given: then no scope variable is written and
        // the report goes to the default path.
        var lSaveApplicationScopeTo = parameters.GetParameterResolved(ParameterNames.SaveApplicationScopeTo, false, string.Empty);
        var saveResultToFile = parameters.GetParameterResolved(ParameterNames.SaveResultToFile, false, string.Empty);
        var lParseDtd = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.ParseDtd, false));

        XmlDocument lXDoc = new XmlDocument();
        lXDoc.AppendChild(XmlHelper.Child(lXDoc, "root", string.Empty));

        // Keys are sequence names and values are folder paths: the loop compares and reports Key,
        // and looks for index.xml in Value.
        SortedDictionary<string, string> alSeqFolders = _backboneManager.GetListOfAllSequenceFolders(_engine.GetVariable<string>("r_app_path", string.Empty), null);

        // Starts the scope variable at none, so it keeps that value when no checked sequence has a
        // hit.
        if (!string.IsNullOrEmpty(lSaveApplicationScopeTo))
        {
            _engine.SetVariable(lSaveApplicationScopeTo, "none");
        }

        // Cleared after the first sequence with a hit, so only that sequence decides the
        // application element and the scope variable.
        var doSetVariable = true;
        foreach (KeyValuePair<string, string> kvp in alSeqFolders)
        {
            // Folders are visited in the dictionary's key order, and the loop stops at the first
            // key that CompareTo ranks after r_app_sequence. With keys 0000, 0001, 0002 and
            // r_app_sequence 0001, only 0000 and 0001 are checked. An empty r_app_sequence stops
            // the loop at the first non-empty key, leaving only the root element.
            if (kvp.Key.CompareTo(_engine.GetVariable<string>("r_app_sequence", string.Empty)) > 0)
            {
                break;
            }

            var findNodeExtensions = false;
            var findStfFile = false;

            XmlDocument lXmlDoc;
            XmlNamespaceManager lXmlNamespaceManager;
            // A sequence whose index.xml fails to load is logged and skipped, so it gets no
            // sequence element and the loop moves on to the next folder.
            try
            {
                lXmlDoc = XmlHelper.LoadXmlFile(Path.Combine(kvp.Value, "index.xml"), lParseDtd ? DtdProcessing.Parse : DtdProcessing.Ignore, _engine.GetVariable<bool>("r_offline_validation", false), Path.Combine(_engine.Config.ConfigPath, @"DTD", @"UriMappings.xml"));
                lXmlNamespaceManager = new XmlNamespaceManager(lXmlDoc.NameTable);
                XmlHelper.SetNamespaces(lXmlNamespaceManager, lXmlDoc, null);
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
                continue;
            }

            // Matches leaf elements that are, or lie inside, a node-extension element and also lie
            // under an element whose local name contains one of the listed strings. contains is a
            // substring test, so longer names that include a listed string match too.
            var sXPathExtension = "//leaf[ancestor-or-self::node-extension][ancestor-or-self::*[contains(local-name(),'m4-2-1-1') or contains(local-name(),'m4-2-1-2') or contains(local-name(),'m4-2-1-3') or contains(local-name(),'m4-2-1-4') or contains(local-name(),'m4-2-2-1') or contains(local-name(),'m4-2-2-2') or contains(local-name(),'m4-2-2-3') or contains(local-name(),'m4-2-2-4') or contains(local-name(),'m4-2-2-5') or contains(local-name(),'m4-2-2-6') or contains(local-name(),'m4-2-2-7') or contains(local-name(),'m4-2-2-8') or contains(local-name(),'m4-2-3-1') or contains(local-name(),'m4-2-3-2') or contains(local-name(),'m4-2-3-3-1') or contains(local-name(),'m4-2-3-3-2') or contains(local-name(),'m4-2-3-4-1') or contains(local-name(),'m4-2-3-4-2') or contains(local-name(),'m4-2-3-4-3') or contains(local-name(),'m4-2-3-5-1') or contains(local-name(),'m4-2-3-5-2') or contains(local-name(),'m4-2-3-5-3') or contains(local-name(),'m4-2-3-5-4') or contains(local-name(),'m4-2-3-6') or contains(local-name(),'m4-2-3-7-1') or contains(local-name(),'m4-2-3-7-2') or contains(local-name(),'m4-2-3-7-3') or contains(local-name(),'m4-2-3-7-4') or contains(local-name(),'m4-2-3-7-5') or contains(local-name(),'m4-2-3-7-6') or contains(local-name(),'m4-2-3-7-7') or contains(local-name(),'m5-3-1-1') or contains(local-name(),'m5-3-1-2') or contains(local-name(),'m5-3-1-3') or contains(local-name(),'m5-3-1-4') or contains(local-name(),'m5-3-2-1') or contains(local-name(),'m5-3-2-2') or contains(local-name(),'m5-3-2-3') or contains(local-name(),'m5-3-3-1') or contains(local-name(),'m5-3-3-2') or contains(local-name(),'m5-3-3-3') or contains(local-name(),'m5-3-3-4') or contains(local-name(),'m5-3-3-5') or contains(local-name(),'m5-3-4-1') or contains(local-name(),'m5-3-4-2') or contains(local-name(),'m5-3-5-1') or contains(local-name(),'m5-3-5-2') or contains(local-name(),'m5-3-5-3') or contains(local-name(),'m5-3-5-4') or contains(local-name(),'m5-3-6') or contains(local-name(),'m5-3-7')]]";
            // Matches leaf elements whose xlink:href contains both /stf- and .xml, under the same
            // list of section names. The xlink prefix must be bound in lXmlNamespaceManager for
            // this query to evaluate.
            var sXPathSTF = "//leaf[contains(@xlink:href,'/stf-') and contains(@xlink:href,'.xml')][ancestor-or-self::*[contains(local-name(),'m4-2-1-1') or contains(local-name(),'m4-2-1-2') or contains(local-name(),'m4-2-1-3') or contains(local-name(),'m4-2-1-4') or contains(local-name(),'m4-2-2-1') or contains(local-name(),'m4-2-2-2') or contains(local-name(),'m4-2-2-3') or contains(local-name(),'m4-2-2-4') or contains(local-name(),'m4-2-2-5') or contains(local-name(),'m4-2-2-6') or contains(local-name(),'m4-2-2-7') or contains(local-name(),'m4-2-2-8') or contains(local-name(),'m4-2-3-1') or contains(local-name(),'m4-2-3-2') or contains(local-name(),'m4-2-3-3-1') or contains(local-name(),'m4-2-3-3-2') or contains(local-name(),'m4-2-3-4-1') or contains(local-name(),'m4-2-3-4-2') or contains(local-name(),'m4-2-3-4-3') or contains(local-name(),'m4-2-3-5-1') or contains(local-name(),'m4-2-3-5-2') or contains(local-name(),'m4-2-3-5-3') or contains(local-name(),'m4-2-3-5-4') or contains(local-name(),'m4-2-3-6') or contains(local-name(),'m4-2-3-7-1') or contains(local-name(),'m4-2-3-7-2') or contains(local-name(),'m4-2-3-7-3') or contains(local-name(),'m4-2-3-7-4') or contains(local-name(),'m4-2-3-7-5') or contains(local-name(),'m4-2-3-7-6') or contains(local-name(),'m4-2-3-7-7') or contains(local-name(),'m5-3-1-1') or contains(local-name(),'m5-3-1-2') or contains(local-name(),'m5-3-1-3') or contains(local-name(),'m5-3-1-4') or contains(local-name(),'m5-3-2-1') or contains(local-name(),'m5-3-2-2') or contains(local-name(),'m5-3-2-3') or contains(local-name(),'m5-3-3-1') or contains(local-name(),'m5-3-3-2') or contains(local-name(),'m5-3-3-3') or contains(local-name(),'m5-3-3-4') or contains(local-name(),'m5-3-3-5') or contains(local-name(),'m5-3-4-1') or contains(local-name(),'m5-3-4-2') or contains(local-name(),'m5-3-5-1') or contains(local-name(),'m5-3-5-2') or contains(local-name(),'m5-3-5-3') or contains(local-name(),'m5-3-5-4') or contains(local-name(),'m5-3-6') or contains(local-name(),'m5-3-7')]]";

            if (lXmlDoc.SelectNodes(sXPathExtension, lXmlNamespaceManager).Count > 0)
            {
                findNodeExtensions = true;
            }

            if (lXmlDoc.SelectNodes(sXPathSTF, lXmlNamespaceManager).Count > 0)
            {
                findStfFile = true;
            }

            if (doSetVariable)
            {
                if (findNodeExtensions | findStfFile)
                {
                    XmlNode xn = lXDoc.DocumentElement.AppendChild(XmlHelper.Child(lXDoc, "application", string.Empty));
                    xn.Attributes.Append(XmlHelper.Attr(lXDoc, "stf", findStfFile.ToString().ToLower()));
                    xn.Attributes.Append(XmlHelper.Attr(lXDoc, "node-extensions", findNodeExtensions.ToString().ToLower()));
                    if (!string.IsNullOrEmpty(lSaveApplicationScopeTo))
                    {
                        // When both flags are true, the second call overwrites the first, so stf
                        // takes precedence over node-extensions.
                        if (findNodeExtensions)
                        {
                            _engine.SetVariable(lSaveApplicationScopeTo, "node-extensions");
                        }

                        if (findStfFile)
                        {
                            _engine.SetVariable(lSaveApplicationScopeTo, "stf");
                        }
                    }

                    doSetVariable = false;
                }
            }

            // Every loaded sequence up to the current one gets its own element with lowercase
            // flags, for example seq 0001, stf true, node-extensions false.
            XmlNode seq = lXDoc.DocumentElement.AppendChild(XmlHelper.Child(lXDoc, "sequence", string.Empty));
            seq.Attributes.Append(XmlHelper.Attr(lXDoc, "seq", kvp.Key));
            seq.Attributes.Append(XmlHelper.Attr(lXDoc, "stf", findStfFile.ToString().ToLower()));
            seq.Attributes.Append(XmlHelper.Attr(lXDoc, "node-extensions", findNodeExtensions.ToString().ToLower()));
        }

        // A failure while saving is logged and swallowed, so Execute returns normally even when no
        // report is written.
        try
        {
            if (!string.IsNullOrEmpty(saveResultToFile))
            {
                lXDoc.Save(saveResultToFile);
            }
            else
            {
                lXDoc.Save(Path.Combine(_engine.Reporting.ReportPath, "StudySections.xml"));
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error saving file");
        }
    }
}
