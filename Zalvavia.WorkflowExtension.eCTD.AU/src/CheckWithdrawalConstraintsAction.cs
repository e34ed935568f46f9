/*
 * Collects, for each sequence from 0000 up to the engine variable r_app_sequence, the nodes an
 * XPath selects in that sequence's index file, into a results document of seq and value elements.
 * Values whose parent is a leaf element also carry the leaf's ID and href. The first resolved file
 * only has to load; each sequence is queried through its own file and namespace manager. The
 * results go to a variable, a file, or both.
 */
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.AU;

public class CheckWithdrawalConstraintsAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<CheckWithdrawalConstraintsAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "xml_file",
        "xpath",
        "parse_dtd",
        "save_result_to_variable",
        "save_result_to_file",
    };

    public CheckWithdrawalConstraintsAction(IWorkflowEngine engine,
        IBackboneManager backboneManager,
        ILogger<CheckWithdrawalConstraintsAction> logger)
    {
        _engine = engine;
        _backboneManager = backboneManager;
        _logger = logger;
    }

    public string Id => ActionIds.CheckWithdrawalConstraints.ToString();
    public string Category => MetaDataConstants.Category;
    public string Subject => MetaDataConstants.SubjectAu;
    public string Name => "Check constrints for Reg Act Withdrawal";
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

        xmlFilespec = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFilespec, true);

        if (string.IsNullOrEmpty(xmlFilespec)) return;

        var xDoc = _engine.GetXmlDocument(xmlFilespec, parseDtd);
        var xNsMgr = _engine.GetXmlNameSpaceManager(xmlFilespec, parseDtd);

        if (xNsMgr == null || xDoc == null) return;

        // r_app_sequence sets the last sequence: '0002' converts to 2, so 0000, 0001 and 0002 are
        // visited; a missing or non-numeric value leaves 0, visiting only 0000.
        var requestedSequence = _engine.GetVariable("r_app_sequence", string.Empty);
        var i = 0;
        var sequence = 0;

        if (_engine.IsNumeric(requestedSequence))
            sequence = Convert.ToInt32(requestedSequence);

        // Output shape is results, then seq with a four-digit no attribute, then value holding the
        // node text with optional ID and href.
        var results = new XmlDocument();
        results.AppendChild(results.CreateElement("results"));

        while (i <= sequence)
        {
            _engine.SetProgressText(
                action,
                new Progress { Message = i.ToString("0000"), Current = sequence, Total = i },
                null
            );

            // Loads file of each sequence
            var specIndexFile = _backboneManager.GetSpecifiedIndexFile(i.ToString("0000"), xmlFilespec);

            // Sequences without an XML index file are skipped; the increment here is needed
            // because continue bypasses the one at the loop's end.
            if (specIndexFile.Length == 0 || !specIndexFile.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
            {
                i++;
                continue;
            }


            try
            {
                // The seq element is added before the file loads, so a file that fails to load
                // still leaves an empty seq entry.
                var seqNode = results.DocumentElement.AppendChild(XmlHelper.Child(results, "seq", "",
                    XmlHelper.Attr(results, "no", i.ToString("0000"))));
                var sDoc = _engine.GetXmlDocument(specIndexFile, parseDtd);
                xNsMgr = _engine.GetXmlNameSpaceManager(specIndexFile, parseDtd);
                try
                {
                    // An XPath error is logged for this sequence only; the loop still goes on to
                    // the next one.
                    foreach (XmlNode xmlNode in sDoc.SelectNodes(xpath, xNsMgr))
                    {
                        var parentNode = xmlNode.SelectSingleNode("..");
                        var valueNode = seqNode.AppendChild(XmlHelper.Child(results, "value", xmlNode.InnerText));
                        // Name.Contains matches any element name containing 'leaf', prefixed or
                        // not.
                        if (parentNode != null && parentNode.Name.Contains("leaf")) 
                            try
                            {
                                // A leaf without an ID throws before either attribute is added,
                                // and the empty catch keeps the value without ID or href; a
                                // missing xlink:href gives an empty href.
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
                    _logger.LogError(ex, "(CheckWithdrawalConstraints) Error evaluating xpath {0} on file {1}", xpath, specIndexFile);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "(CheckWithdrawalConstraints) Error loading file {0}", specIndexFile);
            }

            i++;
        }

        // Both outputs are optional and independent; with neither set, the collected results are
        // discarded.
        if (!string.IsNullOrEmpty(saveResultToVariable)) _engine.SetVariableWithIndirection(saveResultToVariable, results.OuterXml);

        if (!string.IsNullOrEmpty(saveResultToFile))
            try
            {
                // Save failures are logged, not thrown, so the action still completes.
                results.Save(saveResultToFile);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving file {0}", saveResultToFile);
            }
    }
}
