/*
 * Exposes PDF rendering from an XSL-FO file as a workflow action through MEF composition. The
 * container fills the profile, runtime and license imports, and both public methods are exported
 * under the MethodExport contract. Initialize must run before RenderPDFfromXML, because it builds
 * the Extension helper that the latter uses to resolve parameters, set workflow variables and
 * report errors. The rendering itself is delegated to an IPDFHelper taken from the workflow
 * variable r_pdf_helper.
 */
using System;
using System.IO;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Collections.Generic;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.PDFGEN;
using Common.Logging;

namespace ZALVAVIA.Automator
{
    public class WorkflowExtension_PDFGen
    {
        #region Lazy Logger
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_PDFGen>);

        private static ILog Logger => LoggerLazy.Value;
        #endregion

        [Import]
        CompositionContainer _myCC;

        [Import] 
        IProfileData _profileData;

        [Import] 
        IWorkflowRuntimeData _runtimeData;

        [Import]
        ILicenseData _licenseData;

        #region Parameter
        Extension Extension;

        const string P_PATH = "path";
        const string P_FILE = "pdf_file";
        #endregion
        const string P_SAVE_RESULT_TO = "save_result_to";
        const string CATEGORY = "PDF (Apache FOP)";

        [Export(@"MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = "", Check = "", Parameters = "", LicKey = @"General")]
        public void Initialize(string context = null)
        {
            // The profile and runtime data are read from the imports, so this call must happen
            // after composition has filled them.
            Extension = new Extension(_profileData, _runtimeData);
        }

        [Export(@"MethodExport")]
        [WorkflowExtensionExport(Id = "{F14E4927-EA08-4282-A30A-6EB10E011D0B}", Category = CATEGORY, Subject = "Create PDF", Check = "Render PDF from XSL-FO", Parameters =
                @"pdf_file,xslfo_file,save_success_to,report_error,save_error_to,fop_config_file", LicKey = @"General")]
        public void RenderPDFfromXML(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The index selects which implementation's parameters are used, and the same index is
            // later passed to HandleError.
            int zIdx = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> dctParams = activity.Implementations[zIdx].ActionParameters;
            string file = Extension.GetParamResolved(P_FILE, dctParams, modParams, false, "");
            string xslFo = Extension.GetParamResolved(@"xslfo_file", dctParams, modParams, false, "");
            string fopConfFile = Extension.GetParamResolved(@"fop_config_file", dctParams, modParams, false, "");
            // Both variable names are trimmed, so a name made only of whitespace counts as empty
            // and no variable is written.
            string saveSuccessTo = Extension.GetParamResolved(@"save_success_to", dctParams, modParams, false, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(@"report_error", dctParams, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(@"save_error_to", dctParams, modParams, false, "").Trim();


            // Test runs resolve the parameters but return before any variable is set or any PDF is
            // rendered.
            if (activity.IsTest)
                return;

            // The success variable is set to false first, so it stays false if rendering throws or
            // produces no file.
            if (!String.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable(saveSuccessTo, "false");

            try
            {
                IPDFHelper pdfHelper = Extension.GetVariable<IPDFHelper>(@"r_pdf_helper");
                pdfHelper.CreatePDF(fopConfFile, xslFo, file);
                // Success is judged only by the file's existence, so a file already present at
                // that path also counts as success.
                if (File.Exists(file))
                {
                    #region Save success as variable
                    if (!String.IsNullOrEmpty(saveSuccessTo))
                        Extension.SetVariable(saveSuccessTo, "true");
                    #endregion
                }
            }
            catch (Exception e)
            {
                // Any exception from fetching the helper or rendering ends here, together with the
                // variable names, the report flag and a fixed message.
                Extension.HandleError(
                    activity,
                    zIdx,
                    saveSuccessTo,
                    saveErrorTo,
                    reportError,
                    "Error creating PDF",
                    e);
            }
        }

        #region Debug assistance
        /// <summary>
        /// For test-instantiating during development.
        /// </summary>
        public static CompositionContainer _debugCC = null;
        #endregion
    }

}
