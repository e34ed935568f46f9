/*
 * Checks that the title of each doc-content element in the selected backbones of the current
 * sequence matches the title of the index leaf its href points to. The href has the form file#id.
 * The file part is resolved against the backbone's directory and loaded, the id part selects a
 * leaf by its ID attribute, and the two titles are compared exactly. Unresolved files, missing
 * leaves and title mismatches become findings, while files that fail to load are only logged. For
 * large documents, progress text is updated as the loop runs.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public class STFCheck_TitleMatchDocContentAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<STFCheck_TitleMatchDocContentAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>()
    {
        "backbones",
        "xpath_to_href",
        "parse_dtd"
    };

    public STFCheck_TitleMatchDocContentAction(IWorkflowEngine engine, IBackboneManager backboneManager,
        ILogger<STFCheck_TitleMatchDocContentAction> logger)
    {
        _engine = engine;
        _backboneManager = backboneManager;
        _logger = logger;
    }

    public string Id => ActionIds.STFCheck_TitleMatchDocContent.ToString();

    public string Category => "eCTD";

    public string Subject => "STF Analysis";

    public string Name => "STF doc-content title and leaf element title should match";

    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // backbones filters which entries of r_backbones_found are checked, and xpath_to_href is
        // evaluated relative to each doc-content element to find its href.
        var backbones = parameters.GetParameterResolved("backbones");
        var xpath = parameters.GetParameterResolved("xpath_to_href");
        var parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));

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
                var xmlDoc = _engine.GetXmlDocument(backbone.FileName, parseDtd);
                var nsMan = _engine.GetXmlNameSpaceManager(backbone.FileName, parseDtd);

                if (nsMan is null || xmlDoc is null)
                {
                    _logger.LogError(@"Could not load xml file {0}", backbone.FileName);
                    continue;
                }

                // This count serves only as the progress total shown to the user.
                var matching =  xmlDoc.SelectNodes("//doc-content")!.Count;
                var current = 0;
                var nextProgress = 0;


                foreach (var parentNode in xmlDoc.SelectNodes("//doc-content")!.Cast<XmlNode>())
                {

                    // Progress appears only when there are more than 100 doc-content elements, and
                    // it updates every 31 nodes: with 150 elements, updates come at 31, 62, 93 and
                    // 124.
                    if (matching > 100)
                    {
                        nextProgress++;
                        current++;
                        if (nextProgress > 30)
                        {
                            _engine.SetProgressText(action, new Progress
                            {
                                Message = Path.GetFileName(backbone.FileName) + " " + current + "/" + matching, 
                                Current = current, 
                                Total = matching
                            });
                            nextProgress = 0;
                        }
                    }

                    var leafHref = XmlHelper.ValueFromNode(parentNode.SelectSingleNode(xpath, nsMan), "");
                    var leafTitle = XmlHelper.ValueFromNode(parentNode.SelectSingleNode("title", nsMan), "");

                    // A doc-content element without a title has nothing to compare, so it is
                    // skipped before its href is parsed.
                    if (string.IsNullOrEmpty(leafTitle))
                        continue;

                    // hashLocation is -1 when there is no '#' and 0 when the href starts with one;
                    // both cases are skipped, so only hrefs with both a file part and a fragment
                    // are checked.
                    var hashLocation = leafHref.IndexOf('#');

                    if (hashLocation <= 0) continue;
                    // For "../index.xml#a1b2" the path is "../index.xml" and the key is "a1b2"; an
                    // href ending in '#' gives an empty key.
                    var leafHrefPath = leafHref[..hashLocation];
                    var leafHrefKey = leafHref[(hashLocation + 1)..];

                    leafHrefPath = _backboneManager.BuildFullPath(new FileInfo(backbone.FileName).DirectoryName!, leafHrefPath, true);

                    // A path that cannot be resolved is reported against the backbone, together
                    // with the href and a not-found message.
                    if (string.IsNullOrEmpty(leafHrefPath))
                    {
                        _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(backbone.FileName), 
                            false, false, false, $"{leafHref} ===> " + _engine.Localization.AddWrapper("i18n_txt_rpt_stf_ich_index_file_not_found"));
                        continue;
                    }


                    var doc = _engine.GetXmlDocument(leafHrefPath, parseDtd);
                    var mng = _engine.GetXmlNameSpaceManager(leafHrefPath, parseDtd);

                    // A target that fails to load is only logged, and the element is skipped
                    // without a finding.
                    if (mng is null || doc is null)
                    {
                        _logger.LogError(@"Could not load xml file {0}", leafHrefPath);
                        continue;
                    }

                    // The key is quoted with ToXPathLiteral so that an ID containing quote
                    // characters still forms a valid expression.
                    var targetNode = doc.SelectSingleNode($"//xxx:leaf[@ID={ToXPathLiteral(leafHrefKey)}]", mng);

                    // When no leaf has the fragment as its ID, the href is reported as pointing to
                    // a missing leaf.
                    if (targetNode is null)
                    {
                        _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(backbone.FileName), 
                            false, false, false, $"{leafHref} ===> " + _engine.Localization.AddWrapper("i18n_txt_rpt_stf_missing_leaf_in_index_for_href_in_stf"));
                        continue;
                    }

                    var xmlTitle = XmlHelper.ValueFromNode(targetNode.SelectSingleNode("title"), "");

                    // The comparison is ordinal and case-sensitive, and both titles default to
                    // empty, so two missing titles pass.
                    if (!xmlTitle.Equals(leafTitle))
                    {
                        _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(backbone.FileName),
                            false, false, false, $"{leafHref}: [{xmlTitle}] / [{leafTitle}]");

                    }
                }
            }
        }


    }

    /// <summary>
    /// Builds an XPath 1.0 string literal, which has no escape sequence. Values without an
    /// apostrophe get single quotes, values without a double quote get double quotes, and values
    /// with both are split with concat: a'b"c becomes concat('a', "'", 'b"c').
    /// </summary>
    private static string ToXPathLiteral(string value)
    {
        if (!value.Contains('\''))
            return $"'{value}'";
        if (!value.Contains('"'))
            return $"\"{value}\"";
        return "concat('" + value.Replace("'", "', \"'\", '") + "')";
    }
}
