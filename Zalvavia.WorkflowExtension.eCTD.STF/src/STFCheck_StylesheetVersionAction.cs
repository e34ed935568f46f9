/*
 * Loads the XML of each selected backbone in the current sequence, finds its xml-stylesheet
 * processing instruction and checks that the referenced stylesheet file exists relative to the
 * backbone. Missing stylesheet files, missing instructions and load or parse failures all go
 * through the engine's HandleError, together with the report_errors, save_errors_to and
 * save_success_to settings. The backbone list comes from r_backbones_found, which an earlier step
 * must set.
 */
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public class STFCheck_StylesheetVersionAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>()
    {
        "backbones",
        "parse_dtd",
        "save_errors_to",
        "report_errors",
        "save_success_to"
    };

    public STFCheck_StylesheetVersionAction(IWorkflowEngine engine)
    {
        _engine = engine;
    }

    public string Id => ActionIds.STFCheck_StylesheetVersion.ToString();

    public string Category => "eCTD";

    public string Subject => "STF Analysis";
        
    public string Name => "STF stylesheet version used";

    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // Every parameter read here has a default: an empty backbones value goes to the selection
        // filter unchanged, and errors are reported only when report_errors is true.
        var backbones = parameters.GetParameterResolved("backbones", false, "");
        var reportErrors = _engine.BoolFromString(parameters.GetParameterResolved("report_errors", false, "false"));
        var saveErrorsInVariable = parameters.GetParameterResolved("save_errors_to", false, "");
        var saveSuccessInVariable = parameters.GetParameterResolved("save_success_to", false, "");

        var var_backbones_found = _engine.GetVariable("r_backbones_found", (List<IdentifiedBackbone>?) null);
        // Without the backbone list the action reports a processing error and stops before
        // checking anything.
        if (var_backbones_found is null)
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"),
                true, false, false, new[] { _engine.Localization.AddWrapper("i18n_rpt_no_backbones_found") });
            return;
        }

        foreach (var backbone in var_backbones_found)
        {
            if (backbone.IsBackboneSelectedAndInCurrentSequence(backbones))
            {
                try
                {
                    var xmlObject = XDocument.Load(backbone.FileName);
                    // First throws when the document has no xml-stylesheet instruction, and the
                    // catch below turns that into a "Missing stylesheet?" error for this backbone.
                    var pi = (XProcessingInstruction)xmlObject.Nodes()
                        .First(node => node.NodeType == XmlNodeType.ProcessingInstruction &&
                                       ((XProcessingInstruction)node).Target == "xml-stylesheet");
                    // Processing-instruction pseudo-attributes are not real attributes, so the
                    // data is wrapped in a dummy element to parse them: type="text/xsl"
                    // href="../style/s.xsl" becomes <n type="text/xsl" href="../style/s.xsl" />,
                    // which yields ../style/s.xsl. An instruction without href makes the
                    // null-forgiving access throw, and the catch handles that too.
                    var href = XDocument.Parse("<n " + pi.Data + " />").Root!.Attribute("href")!.Value;
                        
                    // The href is resolved against the backbone's own directory, and forward
                    // slashes are first turned into the platform separator.
                    if (!File.Exists(IO.BuildFullPath1(Path.GetDirectoryName(backbone.FileName)!, href.Replace('/', Path.DirectorySeparatorChar))!))
                    {
                        // The reported name drops the r_sequence_path prefix, ignoring case; if
                        // that variable is unset, the fallback "?" is removed instead, which
                        // leaves the path whole unless it contains that character.
                        _engine.HandleError(action, saveSuccessInVariable, saveErrorsInVariable, reportErrors, string.Empty,
                            backbone.FileName.Replace(_engine.GetVariable<string>("r_sequence_path", "?"), "",
                                StringComparison.InvariantCultureIgnoreCase) + ": " + href);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from loading or parsing goes to HandleError with the exception
                    // attached, and the loop moves on to the next backbone.
                    _engine.HandleError(action, saveSuccessInVariable, saveErrorsInVariable, reportErrors, string.Empty,
                        backbone.FileName.Replace(_engine.GetVariable<string>("r_sequence_path", "?"), "",
                            StringComparison.InvariantCultureIgnoreCase) + ": Missing stylesheet?", ex);
                }

            }
        }
    }
}
