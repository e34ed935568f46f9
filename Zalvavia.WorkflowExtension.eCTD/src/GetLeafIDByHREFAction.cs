/*
 * Finds the IDs of the leaf elements in a backbone index XML whose xlink:href, resolved against a
 * base path, matches one of the given file paths. It gets the index file from a backbone key or
 * file through the backbone manager and loads it through the engine, with or without DTD handling.
 * It then selects every leaf and compares its lowercased resolved path with the lowercased,
 * pipe-separated input paths. Matching IDs are joined with colons into a variable and appended as
 * lines to a file. Failures go to the engine's HandleError together with the success and error
 * variable names.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD;

public class GetLeafIDByHREFAction(
    IWorkflowEngine engine,
    IBackboneManager backboneManager) : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine = engine;
    private readonly IBackboneManager _backboneManager = backboneManager;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>([
        ParameterNames.FilePath,
        ParameterNames.BasePath,
        ParameterNames.BackboneId,
        ParameterNames.SaveResultToVar,
        ParameterNames.SaveResultToFile,
        ParameterNames.ReportError,
        ParameterNames.SaveSuccessTo,
        ParameterNames.SaveErrorTo,
        ParameterNames.IgnoreDtd
    ]);

    #region IWorkflowExtensionAction Members

    public string Id => ActionIds.GetLeafIDByHREF.ToString();

    public string Category => MetaDataConstants.Category;

    public string Subject => MetaDataConstants.SubjectFileReference;

    public string Name => "Get Leaf ID from file path";

    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // May hold several paths separated by |.
        string filePath = parameters.GetParameterResolved(
            ParameterNames.FilePath);
        string basePath = parameters.GetParameterResolved(
            ParameterNames.BasePath);
        string targetKey = parameters.GetParameterResolved(
            ParameterNames.BackboneId);
        // Trim is applied to the resolved values, so surrounding spaces in a variable or file name
        // are ignored.
        string recordLeafId = parameters.GetParameterResolved(
            ParameterNames.SaveResultToVar).Trim();
        string recordFile = parameters.GetParameterResolved(
            ParameterNames.SaveResultToFile).Trim();
        bool reportError = _engine.BoolFromString(parameters
            .GetParameterResolved(ParameterNames.ReportError));
        string saveSuccessTo = parameters.GetParameterResolved(
            ParameterNames.SaveSuccessTo).Trim();
        string saveErrorTo = parameters.GetParameterResolved(
            ParameterNames.SaveErrorTo).Trim();
        bool ignoreDtd = _engine.BoolFromString(parameters
            .GetParameterResolved(
            ParameterNames.IgnoreDtd, false, defaultValue: "false"));

        // init the 'success' variable
        try
        {
            // Success starts as true and error as empty, so both hold defined values even when the
            // action returns early. HandleError is given both names on failure.
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "true");
            }
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                _engine.SetVariable(saveErrorTo, string.Empty);
            }

            // An empty result stops the action with a message naming the backbone key. This early
            // exit passes false where the later HandleError calls pass reportError.
            string indexFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(
                action, targetKey, reportError);
            if (string.IsNullOrEmpty(indexFile))
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, false,
                    string.Empty, _engine.Localization.AddWrapper(
                    "i18n_rpt_cannot_load_file") + " " + targetKey, null);
                return;
            }

            // The inverted ignore_dtd flag is passed to both loaders.
            XmlDocument xmlDoc = _engine.GetXmlDocument(indexFile, !ignoreDtd);
            XmlNamespaceManager nsm = _engine.GetXmlNameSpaceManager(indexFile,
                !ignoreDtd);
            // Without a namespace manager the xxx prefix in the leaf query cannot be resolved, so
            // the action stops here.
            if (nsm == null)
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError,
                    string.Empty, _engine.Localization.AddWrapper(
                    "i18n_rpt_cannot_load_file") + " " + indexFile, null);
                return;
            }

            List<string> paths = [];
            List<string> leafs = [];
            // Both sides are lowercased, so Docs\A.PDF and docs\a.pdf match. Apart from case, an
            // input must equal exactly what BuildFullPath returns.
            paths.AddRange(filePath.ToLower().Split('|'));
            XmlNodeList nodes = xmlDoc.SelectNodes("//xxx:leaf", nsm);
            foreach (XmlNode node in nodes)
            {
                // IDs follow the leaf order in the document, and a leaf that matches several input
                // paths is still added only once.
                if (node.Attributes["xlink:href"] != null)
                {
                    string href = node.Attributes["xlink:href"].Value;
                    string leafPath = _backboneManager.BuildFullPath(basePath,
                        href, false);
                    leafPath = leafPath.ToLower();
                    if (paths.Contains(leafPath))
                    {
                        leafs.Add(node.Attributes["ID"].Value);
                    }
                }
            }
            if (!string.IsNullOrEmpty(recordLeafId))
            {
                // Joined with colons, so two matches give ID1:ID2. With no match an empty string
                // is stored.
                _engine.SetVariable(recordLeafId, string.Join(":", leafs));
            }
            if (!string.IsNullOrEmpty(recordFile))
            {
                // Appends one line per ID to any existing content.
                File.AppendAllLines(recordFile, leafs);
            }
        }
        catch (Exception ex)
        {
            // Any exception, including from loading the XML or writing the file, reaches
            // HandleError along with a general message.
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError,
                string.Empty, "Error getting leaf ID(s)", ex);
        }
    }

    #endregion IWorkflowExtensionAction Members
}
