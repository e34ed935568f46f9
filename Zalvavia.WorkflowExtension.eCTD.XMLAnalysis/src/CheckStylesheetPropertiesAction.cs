/*
 * Verifies the xml-stylesheet processing instruction of an index XML against the regular
 * expression given in stylesheet_reference. Execute resolves and loads the file, then reads the
 * href from the first such instruction with one of two generated regexes. It reports a case-only
 * mismatch, a plain mismatch, or a missing instruction or href, and a match adds nothing.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Common;
using System.Text.RegularExpressions;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
    public partial class CheckStylesheetPropertiesAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;

        public IEnumerable<string> Parameters { get; } = [
            "xml_file",
            "stylesheet_reference",
            "parse_dtd"
        ];

        public CheckStylesheetPropertiesAction(IWorkflowEngine engine, IBackboneManager backboneManager)
        {
            _engine = engine;
            _backboneManager = backboneManager;
        }

        public string Id => ActionIds.CheckStylesheetProperties.ToString();
        public string Category => "eCTD";
        public string Subject => "XML Analysis";
        public string Name => "Check style sheet properties";
        public string LicenseKey => "eCTD";



        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string sXmlFile = parameters.GetParameterResolved("xml_file");
            // Used as a regular expression pattern rather than a literal path, so characters such
            // as '.' keep their regex meaning.
            string sStylesheetReference = parameters.GetParameterResolved("stylesheet_reference");
            bool bUseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));

            sXmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, sXmlFile);
            if (string.IsNullOrEmpty(sXmlFile))
            {
                return;
            }

            XmlDocument xmlDoc = _engine.GetXmlDocument(sXmlFile, bUseDtd);
            XmlNamespaceManager namespaceManager = _engine.GetXmlNameSpaceManager(sXmlFile, bUseDtd);
            if (namespaceManager == null)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, findingItems: [sXmlFile]);
                return;
            }

            // Finds the first xml-stylesheet instruction anywhere in the document; the as-cast
            // yields null when there is none.
            XmlProcessingInstruction source = xmlDoc.SelectSingleNode("//processing-instruction(\"xml-stylesheet\")") as XmlProcessingInstruction;
            string sValueInstruction = "";
            if (source is not null)
            {
                // The double-quoted form is tried first and the single-quoted form only if it
                // fails; for example, type="text/xsl" href="util/style.xsl" yields util/style.xsl,
                // without the quotes.
                var match = HrefWithQuotationRegex().Match(source.InnerText);
                if (match.Success)
                {
                    sValueInstruction = match.Value;
                }
                else
                {
                    match = HrefWithApostropheRegex().Match(source.InnerText);
                    if (match.Success)
                    {
                        sValueInstruction = match.Value;
                    }
                }
            }

            Regex rx = new(sStylesheetReference);

            if (source != null && sValueInstruction != "")
            {
                if (rx.IsMatch(sValueInstruction))
                {
                }
                else
                {
                    // A failed exact match is retried with the inline (?i) flag against the
                    // lowercased href. A value that differs only in letter case then gets the
                    // case-sensitivity message instead of the general one.
                    rx = new Regex("(?i)" + sStylesheetReference);

                    if (rx.IsMatch(sValueInstruction.ToLower()))
                    {
                        _engine.Reporting.AddFinding(action, null, null, "Stylesheet Reference", false, false, false, [sValueInstruction + " : " + _engine.Localization.AddWrapper("i18n_txt_rpt_style_path_invalid_casesensitive") + _engine.Reporting.GetReportStringFromRegex(sStylesheetReference)]);
                    }
                    else
                    {
                        _engine.Reporting.AddFinding(action, null, null, "Stylesheet Reference", false, false, false, [sValueInstruction + " : " + _engine.Localization.AddWrapper("i18n_txt_rpt_style_path_invalid") + _engine.Reporting.GetReportStringFromRegex(sStylesheetReference)]);
                    }
                }
            }
            else
            {
                // Reached when there is no instruction or no quoted href was found; the finding is
                // keyed by the XML path with the app path removed.
                _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(sXmlFile, false), false, false, false, [_engine.Localization.AddWrapper("i18n_txt_rpt_style_path_invalid") + _engine.Reporting.GetReportStringFromRegex(sStylesheetReference)]);
            }
        }

        /// <summary>
        /// Lookbehind and lookahead keep href= and the quotes out of the match, and \s* allows
        /// spaces around '='.
        /// </summary>
        [GeneratedRegex(@"(?<=href\s*=\s*\"")[^\""]*(?=\"")")]
        private static partial Regex HrefWithQuotationRegex();

        [GeneratedRegex(@"(?<=href\s*=\s*')[^']*(?=')")]
        private static partial Regex HrefWithApostropheRegex();
    }
}
