/*
 * Adds items to a report section, one per parameter other than section_id, save_success_to and
 * border_top. An item that contains both [xpath] and [file] is a lookup. Its XPath is evaluated
 * against an XML source, which is either given directly or resolved through the backbone manager.
 * The resulting node text, wrapped in optional [text] prefix and suffix, replaces the item. All
 * items then go to Reporting.AddSectionItems, and the combined result is stored in
 * save_success_to.
 */
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Xml;

namespace Zalvavia.Workflow.Extension.Internal;

public class AddReportSectionItemsAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<AddReportSectionItemsAction> _logger;
    private readonly IBackboneManager _backboneManager;

    public IEnumerable<string> Parameters { get; } = new HashSet<string> {
        "section_id",
        "save_success_to",
        "item",
        "border_top"
    };

    public AddReportSectionItemsAction(IWorkflowEngine engine, ILogger<AddReportSectionItemsAction> logger, IBackboneManager backboneManager)
    {
        _engine = engine;
        _logger = logger;
        _backboneManager = backboneManager;
    }

    public string Id => ActionIds.AddReportSectionItems.ToString();

    public string Category => "Internal";

    public string Subject => "Reporting";

    public string Name => "Add Report Section Items";

    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string sectionId = parameters.GetParameterResolved("section_id", false, "");
        bool borderTop = _engine.BoolFromString(parameters.GetParameterResolved("border_top", false, "false"));

        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, "").Trim();

        List<string> items = [];
        bool success = true;

        foreach (string param in parameters.Names)
        {
            if (!param.Equals("section_id") &&
                !param.Equals("save_success_to") &&
                !param.Equals("border_top"))
            {
                var item = parameters.GetParameterResolved(param, false, "");

                //if lookup is used
                if (item.Contains("[xpath]") && item.Contains("[file]"))
                {
                    string pre = "";
                    string post = "";

                    // Worked example: "[text]Total: [xpath]/r/n[file]idx[text] kg" yields pre
                    // "Total: ", post " kg", path /r/n and source idx. Without a leading [text],
                    // any text before [xpath] is dropped.
                    if (item.StartsWith("[text]"))
                    {
                        item = item[(item.IndexOf("[text]") + 6)..];
                        pre = item.Substring(0, item.IndexOf("[xpath]"));
                    }

                    if (item.Contains("[text]"))
                    {
                        post = item[(item.IndexOf("[text]") + 6)..];
                        item = item.Replace("[text]" + post, "");
                    }

                    // The path runs from after [xpath] (7 characters) up to the last [file]. The
                    // source is everything after that last [file] (6 characters).
                    string path = item[(item.IndexOf("[xpath]") + 7)..];
                    path = path[..path.LastIndexOf("[file]")];

                    string xmlInput = item[(item.LastIndexOf("[file]") + 6)..];
                    // A source shorter than 10 characters is treated as a backbone key or file and
                    // resolved by the backbone manager. Longer sources go to GetXmlDocument
                    // unchanged.
                    if (xmlInput.Length < 10)
                    {
                        xmlInput = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlInput);
                    }

                    // An unresolved source leaves this item out of the list and makes the final
                    // result false.
                    if (string.IsNullOrEmpty(xmlInput))
                    {
                        success = false;
                        continue;
                    }

                    // If loading the source fails, the item becomes empty but is still wrapped by
                    // pre and post.
                    try
                    {
                        XmlDocument xdoc = new();
                        xdoc = _engine.GetXmlDocument(xmlInput);
                        XmlNamespaceManager xnsMan = _engine.GetXmlNameSpaceManager(xmlInput);

                        try
                        {
                            // A path that matches no node gives null, which the concatenation
                            // below reduces to pre + post. An invalid XPath is logged and gives an
                            // empty item.
                            item = xdoc.SelectSingleNode(path, xnsMan)?.InnerText;
                        }
                        catch (Exception ex)
                        {
                            item = string.Empty;
                            _logger.LogError(ex, path);
                        }
                    }
                    catch
                    {
                        item = "";
                    }

                    item = pre + item + post;
                }

                items.Add(item);
            }
        }

        // AddSectionItems is always called, so the resolved items are added even when a source
        // failed to resolve.
        success = _engine.Reporting.AddSectionItems(sectionId, borderTop, [.. items]) && success;

        if (!String.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, success.ToString());
        }
    }
}
