/*
 * Builds an XML history of the values an XPath picks out of each sequence's index file, for
 * sequences 0000 through the number held in the engine variable r_app_sequence. Every selected
 * node becomes a value element under a seq element numbered with the four-digit sequence; when
 * that node's parent is a leaf, the leaf's ID and xlink:href are copied onto it. The collected
 * document is stored in a variable and/or saved to a file, with the same loop and output as
 * CheckWithdrawalConstraintsAction.
 */
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.AU;

public class GetOperationHistoryPerNodeAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<GetOperationHistoryPerNodeAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "xml_file",
        "xpath",
        "parse_dtd",
        "save_result_to_variable",
        "save_result_to_file",
    };

    public GetOperationHistoryPerNodeAction(IWorkflowEngine engine,
        IBackboneManager backboneManager,
        ILogger<GetOperationHistoryPerNodeAction> logger)
    {
        _engine = engine;
        _backboneManager = backboneManager;
        _logger = logger;
    }

    public string Id => ActionIds.GetOperationHistoryPerNode.ToString();
    public string Category => MetaDataConstants.Category;
    public string Subject => MetaDataConstants.SubjectAu;
    public string Name => "Get Operation History per Node";
    public string? LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action,
        IActionParameters parameters)
    {
        var xmlFilespec = parameters.GetParameterResolved("xml_file", false, string.Empty);
        var xpath = parameters.GetParameterResolved("xpath", false, string.Empty);
        var parseDtd = _engine.BoolFromString(
            parameters.GetParameterResolved("parse_dtd", false));
        var saveResultToVariable =
            parameters.GetParameterResolved("save_result_to_variable", false, string.Empty);
        var saveResultToFile = parameters.GetParameterResolved("save_result_to_file", false,
            string.Empty);

        // The resolved path is the base from which GetSpecifiedIndexFile derives each sequence's
        // index file in the loop.
        xmlFilespec = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFilespec, true);

        if (string.IsNullOrEmpty(xmlFilespec)) return;

        var xDoc = _engine.GetXmlDocument(xmlFilespec, parseDtd);
        var xNsMgr = _engine.GetXmlNameSpaceManager(xmlFilespec, parseDtd);

        // Only a successful load of this file is required; its document is not queried.
        if (xNsMgr == null || xDoc == null) return;

        var requestedSequence = _engine.GetVariable("r_app_sequence", string.Empty);
        var i = 0;
        var sequence = 0;

        // A non-numeric or empty r_app_sequence keeps sequence at 0, so only 0000 is read; '0003'
        // gives 3 and four passes.
        if (_engine.IsNumeric(requestedSequence))
            sequence = Convert.ToInt32(requestedSequence);

        var results = new XmlDocument();
        results.AppendChild(results.CreateElement("results"));

        while (i <= sequence)
        {
            //get folder for sequence
            _engine.SetProgressText(
                action,
                new Progress { Message = i.ToString("0000"), Current = sequence, Total = i },
                null
            );

            // The 0000 format zero-pads the counter, so 7 becomes '0007', the same label used for
            // progress and the seq no attribute.
            var specIndexFile = _backboneManager.GetSpecifiedIndexFile(i.ToString("0000"), xmlFilespec);

            // A missing or non-XML index file skips the sequence without a seq element; i must be
            // advanced here since continue skips the increment below.
            if (specIndexFile.Length == 0 || !specIndexFile.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
            {
                i++;
                continue;
            }

            //Load file of each sequence
            try
            {
                var seqNode = results.DocumentElement.AppendChild(XmlHelper.Child(results, "seq", "",
                    XmlHelper.Attr(results, "no", i.ToString("0000"))));
                var sDoc = _engine.GetXmlDocument(specIndexFile, parseDtd);
                // The namespace manager is rebuilt from each sequence file so its prefixes fit
                // that file.
                xNsMgr = _engine.GetXmlNameSpaceManager(specIndexFile, parseDtd);
                try
                {
                    // SelectNodes throws on an invalid XPath; that is logged per file and the
                    // remaining sequences still run.
                    foreach (XmlNode xmlNode in sDoc.SelectNodes(xpath, xNsMgr))
                    {
                        var parentNode = xmlNode.SelectSingleNode("..");
                        var valueNode = seqNode.AppendChild(XmlHelper.Child(results, "value", xmlNode.InnerText));
                        // Only parents whose name contains 'leaf' contribute attributes; other
                        // parents leave a bare value element.
                        if (parentNode != null && parentNode.Name.Contains("leaf")) 
                            try
                            {
                                // A leaf lacking an ID attribute throws here, and the empty catch
                                // leaves the value without attributes.
                                valueNode.Attributes.Append(XmlHelper.Attr(results, "ID",
                                    parentNode.Attributes["ID"].Value));
                                valueNode.Attributes.Append(XmlHelper.Attr(results, "href",
                                    parentNode.Attributes["xlink:href"] != null
                                        ? parentNode.Attributes["xlink:href"].Value
                                        : ""));
                            }
                            catch
                            {
                            }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "(GetOperationHistoryPerNode) Error selecting nodes in file {0}", specIndexFile);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "(GetOperationHistoryPerNode) Error loading file {0}", specIndexFile);
            }

            i++;
        }

        if (!string.IsNullOrEmpty(saveResultToVariable)) 
            _engine.SetVariableWithIndirection(saveResultToVariable, results.OuterXml);

        // Saving happens after the variable is set, and a save error is only logged.
        if (!string.IsNullOrEmpty(saveResultToFile))
            try
            {
                results.Save(saveResultToFile);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving file {0}", saveResultToFile);
            }
    }
}
