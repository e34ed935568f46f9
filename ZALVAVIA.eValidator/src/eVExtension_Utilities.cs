/*
 * Runs a workflow action that detects a submission format, with its dependencies filled in by MEF
 * imports. Initialize builds the Extension helper from the imported profile and runtime data.
 * AutoDetectFormat then resolves its parameters through that helper, fills a missing path from a
 * runtime variable and a missing mode from an app setting, and stores the detected format in a
 * workflow variable. Initialize has to run first, because AutoDetectFormat dereferences Extension
 * before its try block.
 */
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// Extensions to handle Profile Configuration
    /// </summary>
    public class eVExtension_Utilities
    {
        #region Variables
        /// <summary>
        /// Filled by MEF composition and never assigned in this class; the profile and runtime data
        /// reach Extension only through Initialize.
        /// </summary>
        [Import] private CompositionContainer _myCC;
        [Import] private IProfileData _profileData;
        [Import] private IWorkflowRuntimeData _runtimeData;
        [Import] private ILicenseData _licenseData;

        /// <summary>
        /// Stays null until Initialize runs, and every call in AutoDetectFormat goes through it.
        /// </summary>
        private Extension Extension;
        #endregion

        #region Constants
        private const string
            CATEGORY = "Tools and Utilities",
            SUBJECT = "Profile Config",
            LIC_KEY_GENERAL = "General";

        #region Action parameter names
        public const string
            P_PATH = "path",
            P_AUTO_DETECTION_MODE = "auto_detection_mode",
            P_SAVE_SUCCESS_TO = "save_success_to",
            P_SAVE_ERROR_TO = "save_error_to",
            P_SAVE_RESULT_TO = "save_result_to",
            P_REPORT_ERROR = "report_error";
        #endregion
        #endregion

        #region eV Extension Methods
        /// <summary>
        /// Unlike the action below, this export has an empty Id, Check and Parameters, and it only
        /// creates the Extension helper.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "",
            Category = CATEGORY,
            Subject = SUBJECT,
            Check = "",
            Parameters = "",
            LicKey = LIC_KEY_GENERAL)]
        public void Initialize(string context = null)
        {
            // Initialize the extension globals object
            Extension = new Extension(_profileData, _runtimeData);
        }

        /// <summary>
        /// Parameters joins the six names with commas, in the order path, mode, success, error,
        /// result, report.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{B1806836-B0B0-42CF-A1CE-ECF15BCFF194}",
            Category = CATEGORY,
            Subject = SUBJECT,
            Check = "AutoDetect",
            Parameters = P_PATH + "," + P_AUTO_DETECTION_MODE + "," + P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR,
            LicKey = LIC_KEY_GENERAL)]
        public void AutoDetectFormat(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // The same index picks the implementation whose parameters are read and is passed
            // again to HandleError.
            int implIndex = Extension.GetActionParamsIndex(rule, modParams);
            var aParams = rule.Implementations[implIndex].ActionParameters;

            // Retrieve parameters
            string
                path = Extension.GetParamResolved(P_PATH, aParams, modParams, false, string.Empty),
                mode = Extension.GetParamResolved(P_AUTO_DETECTION_MODE, aParams, modParams, false, string.Empty),
                successTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, aParams, modParams, false),
                errorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, aParams, modParams, false),
                resultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, aParams, modParams, false);
            // When the parameter is absent, the string "false" is used as the fallback before
            // conversion.
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, aParams, modParams, false, "false"));

            // The success variable is preset to true before detection, and an exception from any
            // step below goes to HandleError.
            try
            {
                // Default the success variable to 'true'
                if (!string.IsNullOrEmpty(successTo)) { Extension.SetVariable(successTo, true); }

                // Check for the path from the runtime data
                if (string.IsNullOrEmpty(path)) { path = Extension.GetVariable("r_sequence_path", ""); }

                // Check for the mode from the application config
                if (string.IsNullOrEmpty(mode)) { mode = Config.GetAppSetting(P_AUTO_DETECTION_MODE); }

                // The mode fallback uses the parameter name as the app setting key, so path and
                // mode can still be empty at this point.
                Extension.SetVariable(resultTo, AutoDetect.GetSubmissionFormat(path, mode, null));
            }
            catch (Exception e)
            {
                // Passes both the message and the exception, along with the success and error
                // variable names.
                Extension.HandleError(rule, implIndex, successTo, errorTo, reportError, e.Message, e);
            }
        }
        #endregion
    }
}
