/*
 * Flags backbones of the current sequence that sort before a backbone with the same configured
 * prefix from an earlier sequence. For each comma-separated prefix in check_transition_for, every
 * name in r_backbones_found_current_sequence starting with that prefix is compared with every
 * matching entry in r_backbones_found_previous_sequences, written as sequence#name. An ordinally
 * lower current name adds a finding that describes the previous backbone through the profile's
 * definitions.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
    public class CheckTransitionAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;

        public IEnumerable<string> Parameters { get; } = [
            "check_transition_for"
        ];

        public CheckTransitionAction(IWorkflowEngine engine)
        {
            _engine = engine;
        }

        public string Id => ActionIds.CheckTransition.ToString();
        public string Category => "eCTD";
        public string Subject => "XML Analysis";
        public string Name => "Check Transition Phase";
        public string LicenseKey => "eCTD";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var sVal = parameters.GetParameterResolved("check_transition_for", false, "");
            string[] sTransArr = sVal.Split(',');

            var backboneDefinitions = _engine.Profile.GetBackboneDefinitions();
            string sBackbonesCurSeq = _engine.GetVariable<string>("r_backbones_found_current_sequence", "");
            string sBackbonesPrevSeqs = _engine.GetVariable<string>("r_backbones_found_previous_sequences", "");
            // An empty parameter means nothing is checked and no finding is added, even though the
            // split above still yields one empty element.
            if (!string.IsNullOrEmpty(sVal))
            {
                // Both variables default to "", which splits into a single empty name; that name
                // matches no non-empty prefix.
                string[] backboneCurSeq = sBackbonesCurSeq.Split(',');
                string[] backbonesPrevSeqs = sBackbonesPrevSeqs.Split(',');

                foreach (string sTransitionKey in sTransArr)
                {

                    foreach (string backboneName in backboneCurSeq)
                    {

                        if (backboneName.StartsWith(sTransitionKey))
                        {
                            foreach (string backboneNameAndPrev in backbonesPrevSeqs)
                            {
                                // Drops the sequence part, so "0003#eu-regional_3.0" gives
                                // "eu-regional_3.0"; an entry without '#' is kept whole because
                                // IndexOf returns -1.
                                string backboneNamePrev = backboneNameAndPrev[(backboneNameAndPrev.IndexOf('#') + 1)..];
                                if (backboneNamePrev.StartsWith(sTransitionKey))
                                {
                                    // Compares the full names ordinally. For example, current
                                    // "eu-regional_2.0" against previous "eu-regional_3.0" is
                                    // negative and reported, while equal or later names pass.
                                    if (string.Compare(backboneName, backboneNamePrev, StringComparison.Ordinal) < 0)
                                    {
                                        string sBbDesc;
                                        //Try get a pretty backbone description
                                        if (backboneDefinitions.TryGetValue(backboneNamePrev, out var backboneDefinition))
                                        {
                                            sBbDesc = backboneDefinition.Description;
                                        }
                                        else
                                        {
                                            sBbDesc = backboneNamePrev + "(?)"; //Added (?) so, that the user knows, that this is not a known backbone according to the current profile
                                        }

                                        // The sequence part (before '#') is named in the message.
                                        // An entry without '#' names an empty sequence part,
                                        // because IndexOf returns -1.
                                        _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_identified_xml_files_with_transition_error_subject"), true, false, false, [_engine.Localization.AddWrapper("i18n_txt_rpt_identified_xml_files_with_transition_error", [sBbDesc, backboneNameAndPrev[..Math.Max(0, backboneNameAndPrev.IndexOf('#'))]])]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }



    }
}
