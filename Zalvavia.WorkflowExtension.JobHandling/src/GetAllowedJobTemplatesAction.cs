/*
 * Fetches the job templates a given user may use and stores them as XML text in a workflow
 * variable. Execute first resets the optional error and success variables. It then asks a client
 * built for the user_id and user_name parameters for the allowed templates, wraps them in a
 * JobTemplateList, and serializes that into an XDocument. The XML goes to save_result_to, and
 * success is set to "True" only after that. Any exception in the try block is handed to the
 * engine's HandleError together with a localization key.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zalvavia.Workflow.Extension.JobHandling
{
    public class GetAllowedJobTemplatesAction : IWorkflowExtensionAction
    {
        /// <summary>
        /// Built once and shared by all instances, so the serializer for JobTemplateList is not
        /// regenerated on every Execute.
        /// </summary>
        private static readonly XmlSerializer JobTemplateListSerializer
            = new(typeof(JobTemplateList));

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "user_id",
            "user_name",
            "report_error",
            "save_error_to",
            "save_success_to",
            "save_result_to"
        };

        private readonly IWorkflowEngine _engine;

        public GetAllowedJobTemplatesAction(IWorkflowEngine engine)
        {
            _engine = engine;
        }

        public string Id => ActionIds.GetAllowedJobTemplates.ToString();
        public string Category => "Internal";
        public string Subject => "Job Control";
        public string Name => "Get allowed job templates for User";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // There is no fallback to workflow variables here: user_id and user_name come only
            // from the parameters.
            string userId = parameters.GetParameterResolved("user_id");
            string userName = parameters.GetParameterResolved("user_name");
            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, "").Trim();
            string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, "").Trim();
            string saveResultTo = parameters.GetParameterResolved("save_result_to", false, "").Trim();

            // Clearing the error to empty and setting success to "False" before anything can fail
            // removes values left by an earlier run.
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                _engine.SetVariable(saveErrorTo, string.Empty);
            }

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, bool.FalseString);
            }

            int? userIdNumeric = int.TryParse(userId, out int parsedUserId) ? parsedUserId : null;
            try
            {
                var jobTemplateList = new JobTemplateList(
                    _engine.GetJobManagementServicesClient(userIdNumeric, userName)
                        .GetAllowedTemplates()
                );

                var resultDoc = new System.Xml.Linq.XDocument();
                // The writer must be disposed before resultDoc.ToString() so that the serialized
                // content is fully written into the document.
                using (var writer = resultDoc.CreateWriter())
                {
                    JobTemplateListSerializer.Serialize(writer, jobTemplateList);
                }

                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    // The result is stored through SetVariableWithIndirection, unlike the plain
                    // SetVariable used for the success and error values.
                    _engine.SetVariableWithIndirection(saveResultTo, resultDoc.ToString());
                }

                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, bool.TrueString);
                }
            }
            catch (Exception exception)
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_job_management_error_getting_allowed_job_templates"), exception);
            }
        }
    }
}
