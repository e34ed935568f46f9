/*
 * Checks every leaf element of an eCTD index XML whose operation is not "delete". Its xlink:href
 * is resolved against the index file's folder, and a finding naming the leaf title is added when
 * the target file is missing. When force_lower_or_same_seq is true, which is also the default, an
 * existing target under r_app_path or one of r_alternative_root_paths must come from a sequence no
 * later than r_app_sequence. Execute resolves the index file, loads the document and its namespace
 * manager, gathers those roots once, then walks the leaves.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Common;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
    public class CheckFileExistence_HREFAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;

        public IEnumerable<string> Parameters { get; } = [
            "xml_file",
            "force_lower_or_same_seq",
            "parse_dtd"
        ];

        public CheckFileExistence_HREFAction(IWorkflowEngine engine, IBackboneManager backboneManager)
        {
            _engine = engine;
            _backboneManager = backboneManager;

        }

        public string Id => ActionIds.CheckFileExistence_HREF.ToString();
        public string Category => "eCTD";
        public string Subject => "XML Analysis";
        public string Name => "Check xlink:href file existence";
        public string LicenseKey => "eCTD";




        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string sXmlFile = parameters.GetParameterResolved("xml_file");
            bool bUseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));
            // The optional parameter falls back to "true", and an empty resolved value is also
            // turned into "true" on the next line, so the sequence check stays on unless it is
            // switched off by a value.
            string forceLowerOrSameSequenceParam = parameters.GetParameterResolved("force_lower_or_same_seq", false, "true");
            if(string.IsNullOrEmpty(forceLowerOrSameSequenceParam)) forceLowerOrSameSequenceParam = "true";
            bool bForceLowerOrSameSequence = _engine.BoolFromString(forceLowerOrSameSequenceParam);

            // The parameter may name a backbone key or a file; an empty result ends the action
            // without adding any finding.
            sXmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, sXmlFile);
            if (string.IsNullOrEmpty(sXmlFile))
            {
                return;
            }

            XmlDocument xmlDoc = _engine.GetXmlDocument(sXmlFile, bUseDtd);
            XmlNamespaceManager namespaceManager = _engine.GetXmlNameSpaceManager(sXmlFile, bUseDtd);
            // A null namespace manager is treated as a load failure: one finding naming the file
            // is added and no leaf is checked.
            if (namespaceManager == null)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, findingItems: [sXmlFile]);
                return;
            }
            List<string> appPaths = new();

            // Roots are collected only when the sequence check is on; otherwise the list stays
            // empty and no referenced file is compared by sequence.
            if (bForceLowerOrSameSequence)
            {
                string customerPath = _engine.GetVariable<string>("r_app_path", string.Empty);
                if (!string.IsNullOrEmpty(customerPath)) appPaths.Add(customerPath);

                string alternativePaths = _engine.GetVariable<string>("r_alternative_root_paths", string.Empty);
                // Roots are separated by '|' with empty entries dropped, so "C:\a||D:\b" yields
                // two roots.
                if (!string.IsNullOrEmpty(alternativePaths)) appPaths.AddRange(alternativePaths.Split('|', StringSplitOptions.RemoveEmptyEntries));

            }

            // Keeps everything up to and including the last separator, so "C:\sub\0003\index.xml"
            // gives "C:\sub\0003\"; with no separator LastIndexOf returns -1 and the result is
            // empty.
            string workdir = sXmlFile[..(sXmlFile.LastIndexOf(Path.DirectorySeparatorChar) + 1)];

            XmlNodeList leafNodes = xmlDoc.SelectNodes("//xxx:leaf", namespaceManager);

            foreach (XmlNode leaf in leafNodes)
            {
                _engine.SetProgressText(action, new Progress
                {
                    Message = XmlHelper.GetXmlValue(leaf, "@ID", namespaceManager, ""),
                    Current = -1,
                    Total = -1,

                });
                // A leaf with no operation attribute reads as "" and is checked; the comparison
                // with "delete" is case-sensitive.
                if (!XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode("@operation"), "").Equals("delete")) //Skip "delete" leaf elements
                {
                    //Get title node
                    string leafTitle = XmlHelper.GetLeafDescription(leaf, namespaceManager);

                    string val;
                    string sRefFile;

                    //Reference file
                    sRefFile = (val = XmlHelper.GetXmlValue(leaf, "@xlink:href", namespaceManager, "")) != "" ? val : "";
                    if (!string.IsNullOrEmpty(sRefFile))
                    {
                        // Relative href values are resolved against workdir, so the existence test
                        // uses the path as seen from the index file's folder.
                        sRefFile = _backboneManager.BuildFullPath(workdir, sRefFile);
                        if (!_backboneManager.FileExists(sRefFile))
                        {
                            _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(sXmlFile, false), false, false, false, [leafTitle]);
                        }
                        else
                        {
                            //Exception checking:
                            if (bForceLowerOrSameSequence && appPaths.Any(appPath => !string.IsNullOrEmpty(appPath) && sRefFile.StartsWith(appPath, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                // Reached only for files whose path begins, ignoring case, with a
                                // collected root. The sequence taken from that path is compared as
                                // a string, so for equal-width numbers "0005" against
                                // r_app_sequence "0003" is greater and reported as a future
                                // reference. When r_app_sequence is unset, "0000" is used, which
                                // makes any later sequence a finding.
                                if (string.Compare(IO.GetSequenceFromFilePath(_engine, sRefFile), _engine.GetVariable<string>("r_app_sequence", "0000"), StringComparison.InvariantCulture) > 0)
                                {
                                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_href_file_in_future_seq"), true, findingItems: [_engine.RemoveAppPathFromPath(sXmlFile, false) + " : " + leafTitle]);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
