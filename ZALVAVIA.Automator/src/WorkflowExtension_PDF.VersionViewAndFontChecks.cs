/*
 * Runs six workflow checks on a single PDF: the declared version, the initial view settings, a
 * readout of layout and magnification, linearization, corruption, and font usage. The exported
 * methods share one sequence. They resolve their parameters from the activity implementation at
 * the chosen index, reset their output variables, and return early for ignored or non-.pdf paths
 * and for test runs. They then load the file through LoadPDFDocument, and its result picks the
 * path. Null is reported as unopenable, the string "file not found" ends the check quietly, a
 * PDFEx hands the whole check to the matching _pdfiumExtension method, and anything else is cast
 * to PDIDocument and analysed here. Results go to workflow variables and to findings, where a
 * non-empty report_text replaces the default finding text, and FindNonStandardFonts keeps scanned
 * fonts in _listFonts keyed by file path.
 */
using BouncyCastle = Org.BouncyCastle;
using ZALVAVIA.Automator.Globals;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Zalvavia.YAPP;
using Zalvavia.YAPP.Tools;
using static Zalvavia.YAPP.Tools.FontsAnalyzer;
using System.Collections.Generic;
using Common.Logging;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Common.Logging.Simple;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDF
    {
        /// <summary>
        /// Exported under the "MethodExport" contract with the parameter names listed below.
        /// Determines the PDF version from both the file header and the catalog /Version entry,
        /// picks one of them, and raises a finding when that version is not one of the
        /// comma-separated entries in version_list.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{5697A3A8-B613-4244-8D74-96C0102B4921}",
            Category = "PDF",
            Subject = "Misc",
            Check = "Version Check",
            Parameters = P_PDF + "," +
                         P_IGNORE_FILE_LIST + "," +
                         "version_list,show_ignored,hide_findings,save_result_to,report_text,save_success_to,save_error_to",
            LicKey = "PDF")]
        public void CheckVersion(/*Params*/
            IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            #region Parameters

            // The index selects which implementation of the activity supplies the stored
            // parameters. Every lookup below receives both those stored parameters and modParams.
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> __params = activity.Implementations[index].ActionParameters;

            String param_pdf = Extension.GetParamResolved(P_PDF, __params, modParams, false);
            String param_ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, __params, modParams, "");

            String param_versionList = Extension.GetParamResolved("version_list", __params, modParams, false);

            Boolean param_showIgnored = Misc.BoolFromString(Extension.GetParam
                ("show_ignored", __params, modParams, "false"));

            Boolean param_hideFindings = Misc.BoolFromString(Extension.GetParamResolved
                ("hide_findings", __params, modParams, false, "false"));

            String param_saveResultTo = Extension.GetParamResolved("save_result_to", __params, modParams, false, "").Trim();
            String param_saveSuccessTo = Extension.GetParamResolved("save_success_to", __params, modParams, false, "").Trim();
            String param_saveErrorTo = Extension.GetParamResolved("save_error_to", __params, modParams, false, "").Trim();

            String param_reportText = Extension.GetParamResolved("report_text", __params, modParams, false, "").Trim();

            // spec_versions is a regular expression that decides whether a version string counts
            // as well formed. The default accepts digits, a dot and digits, so "1.7" matches while
            // "1.7a" and "" do not.
            String param_spec_versions = Extension.GetParamResolved("spec_versions", __params, modParams, false, @"^[0-9]+\.[0-9]+$").Trim();
            // Used only when neither the header version nor the catalog version matches
            // spec_versions.
            String param_fallback_version = Extension.GetParamResolved("fallback_version", __params, modParams, false, "").Trim();

            #endregion

            // Outputs are reset before any early return, so a run that stops early never leaves
            // values from a previous run. The result and error variables start empty, and success
            // starts as "true" until a failure path sets it to "false".
            if (!string.IsNullOrEmpty(param_saveResultTo))
                Extension.SetVariable(param_saveResultTo, "");
            if (!string.IsNullOrEmpty(param_saveSuccessTo))
                Extension.SetVariable(param_saveSuccessTo, "true");
            if (!string.IsNullOrEmpty(param_saveErrorTo))
                Extension.SetVariable(param_saveErrorTo, "");

            #region Prepare params and check for empty

            if (IgnoreThisDocument(
                activity,
                index,
                param_pdf,
                param_ignoreFileList,
                param_showIgnored
            ) ||
            !param_pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                // Ignored or non-PDF paths count as unsuccessful but raise no finding. The
                // extension test ignores case, so "REPORT.PDF" passes it.
                if (!string.IsNullOrEmpty(param_saveSuccessTo))
                    Extension.SetVariable(param_saveSuccessTo, "false");
                return;
            }

            // Reached when the resolved pattern is empty or only whitespace, since it was trimmed.
            // Without a pattern no version can be judged, so the error is reported before the file
            // is opened.
            if (string.IsNullOrEmpty(param_spec_versions))
            {
                Extension.HandleError(activity, index, param_saveSuccessTo, param_saveErrorTo, !param_hideFindings, "Missing value for spec_versions", null);
                return;
            }

            // Test runs stop here, after parameters are validated and outputs reset, without
            // opening the file.
            if (activity.IsTest) return;

            #endregion


            // Start PDF process ------------------------------------------------------------------------------------

            #region Load...

            bool hasToBeClosed = false;

            // hasToBeClosed is passed by reference, and the closing step at the end closes the
            // document only when it comes back true.
            var openDocResult = LoadPDFDocument(param_pdf, modParams, ref hasToBeClosed, true);

            if (openDocResult == null)
            {
                // An empty error-variable name goes to HandleError here, which is why the error
                // variable is set separately just below.
                Extension.HandleError(activity, index, param_saveSuccessTo, "", !param_hideFindings,
                             I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", 
                                 "Document(s) could not be opened"), param_pdf, null);
                if (!string.IsNullOrEmpty(param_saveErrorTo))
                    Extension.SetVariable(param_saveErrorTo, "Could not open document");

                return;
            }

            // A missing file is signalled by this exact string. The check ends without a finding
            // and only marks success as "false" and records the error text.
            if ((openDocResult is string resultString) && resultString.Equals("file not found"))
            {
                if (!string.IsNullOrEmpty(param_saveSuccessTo))
                    Extension.SetVariable(param_saveSuccessTo, "false");
                if (!string.IsNullOrEmpty(param_saveErrorTo))
                    Extension.SetVariable(param_saveErrorTo, "Could not open document");

                return;
            }

            // A PDFEx result means the check is done entirely by
            // _pdfiumExtension.pdfium_CheckVersion with the same activity and parameters. Nothing
            // further runs here.
            if (openDocResult is PDFEx)
            {
                _pdfiumExtension.pdfium_CheckVersion(activity, modParams);
                return;
            }

            #endregion

            PDIDocument document = (PDIDocument) openDocResult;

            // Analyse -----------------------

            string documentVersion = "";
            string viewerVersion = "";
            try
            {
                // A PDF file begins with a header line such as "%PDF-1.7", so dropping the first
                // five characters leaves "1.7". If reading fails or the line is too short or null,
                // document.Version is used instead. If that also throws, the header version stays
                // empty.
                using (StreamReader sr = File.OpenText(param_pdf))
                {
                    viewerVersion = sr.ReadLine().Substring(5);
                }
            }
            catch
            {
                try
                {
                    viewerVersion = document.Version;
                }
                catch
                {
                }
            }
            // finalVersion is chosen from the two candidates. If only one matches spec_versions,
            // that one wins. If both match, the higher wins, and equal values give the catalog
            // one. If neither matches, fallback_version is used when set, otherwise the raw header
            // text.
            string finalVersion = "";
            // A missing or null /Version entry in the catalog leaves documentVersion empty. A null
            // name is turned into "" so that the regex tests below never receive null.
            if ((document.Navigator.GetObject("/Catalog/Version") != null) && (!document.Navigator.GetObject("/Catalog/Version").IsNull()))
            {
                documentVersion = document.Navigator.GetObject("/Catalog/Version").GetName();
                if (documentVersion == null) documentVersion = "";
            }

            // Evaluate version
            if (!Regex.IsMatch(viewerVersion, param_spec_versions) &&
                !Regex.IsMatch(documentVersion, param_spec_versions))
            {
                // Header and catalog version both invalid
                if (!string.IsNullOrEmpty(param_fallback_version))
                {
                    // Example: header "abc" and no catalog version, with fallback "1.4", gives
                    // finalVersion "1.4".
                    finalVersion = param_fallback_version;
                }
                else
                {
                    // Without a fallback, the header text is kept even though it failed the
                    // pattern. It is then reported below unless version_list contains that exact
                    // text.
                    finalVersion = viewerVersion;
                }
            }
            else
            if (!Regex.IsMatch(viewerVersion, param_spec_versions) &&
                Regex.IsMatch(documentVersion, param_spec_versions))
            {
                // Viewer error
                finalVersion = documentVersion;
            }
            else
            if (Regex.IsMatch(viewerVersion, param_spec_versions) &&
                !Regex.IsMatch(documentVersion, param_spec_versions))
            {
                // PDF error
                finalVersion = viewerVersion;
            }
            else
            {
                // No errors
                var viewerVerCompared = new Version(viewerVersion);
                // Both strings have passed spec_versions. With the default pattern they have the
                // form major.minor, e.g. "1.4", which Version parses.
                var docVerCompared = new Version(documentVersion);
                // CompareTo is 1 only when the header version is greater. Example: header "1.4"
                // and catalog "1.7" give -1, so "1.7" is chosen. Equal versions also take the
                // catalog value.
                if (viewerVerCompared.CompareTo(docVerCompared) == 1)
                {
                    finalVersion = viewerVersion;
                }
                else
                {
                    finalVersion = documentVersion;
                }
            }

            // Closing ---------------------

            try { if (hasToBeClosed) document.Close(); } catch { };

            // Return / Finding ---------------
            if (!string.IsNullOrEmpty(param_saveResultTo))
            {
                // report_text is resolved again after the variable is written, so the text
                // reflects the variable state that includes the version just stored.
                Extension.SetVariable(param_saveResultTo, finalVersion);
                param_reportText = Extension.GetParamResolved("report_text", __params, modParams, false, "").Trim();
            }

            // version_list is split on commas and each entry is compared exactly, without
            // trimming. So "1.4, 1.5" yields " 1.5", which does not match "1.5". A listed version
            // raises no finding and leaves success as "true".
            if (!param_versionList.Split(',').Contains(finalVersion))
            {
                // Without report_text, the finding names the file and the detected version. With
                // it, the custom text is used instead. hide_findings suppresses both forms but
                // still lets success be set to "false".
                if (!param_hideFindings && string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_pdf, finalVersion);
                if (!param_hideFindings && !string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_reportText);

                if (!string.IsNullOrEmpty(param_saveSuccessTo))
                    Extension.SetVariable(param_saveSuccessTo, "false");
            }
        }

        /// <summary>
        /// Checks the document's initial view through CheckMagnificationAndPageLayout. It reports a
        /// layout or magnification problem and a bookmarks pane visibility mismatch, but only for
        /// the aspects requested in options.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{7BAF1E69-2E61-4770-8A88-838E8C555ECC}",
            Category = "PDF",
            Subject = "Misc",
            Check = "Initial view",
            Parameters = P_PDF + "," +
                         P_IGNORE_FILE_LIST + "," +
                         "options,allow_single_page_layout,show_ignored,check_for_document_level_javascript,hide_findings,save_result_to,report_text",
            LicKey = "PDF")]
        public void CheckInitialView(/*Params*/
            IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            #region Parameters

            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> __params = activity.Implementations[index].ActionParameters;

            String param_pdf = Extension.GetParamResolved(P_PDF, __params, modParams, false);
            String param_ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, __params, modParams);

            // options is tested by substring, so several keywords can share one string, e.g.
            // "layout,no_bookmarks_pane".
            String param_options = Extension.GetParam("options", __params, modParams);

            // Passed to CheckMagnificationAndPageLayout together with
            // check_for_document_level_javascript. Both only shape the returned marker string.
            Boolean param_allowSinglePageLayout = Misc.BoolFromString(Extension.GetParamResolved
                ("allow_single_page_layout", __params, modParams, true, "false"));

            Boolean param_showIgnored = Misc.BoolFromString(Extension.GetParam
                ("show_ignored", __params, modParams, "false"));

            Boolean param_checkForDocumentLevelJavascript = Misc.BoolFromString(Extension.GetParam
                ("check_for_document_level_javascript", __params, modParams, "false"));

            Boolean param_hideFindings = Misc.BoolFromString(Extension.GetParamResolved
                ("hide_findings", __params, modParams, false, "false"));

            String param_saveResultTo = Extension.GetParamResolved("save_result_to", __params, modParams, false, "").Trim();

            String param_reportText = Extension.GetParamResolved("report_text", __params, modParams, false, "").Trim();

            #endregion

            // Only the result variable is reset, because this check has no success or error
            // outputs.
            if (!string.IsNullOrEmpty(param_saveResultTo))
                Extension.SetVariable(param_saveResultTo, "");

            #region Prepare params and check for empty

            if (IgnoreThisDocument(
                activity,
                index,
                param_pdf,
                param_ignoreFileList,
                param_showIgnored
            ) ||
            !param_pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                // Ignored and non-PDF paths end silently, with the result left empty.
                return;
            }

            if (activity.IsTest) return;

            #endregion


            // Start PDF process ------------------------------------------------------------------------------------

            #region Load...

            bool hasToBeClosed = false;

            var openDocResult = LoadPDFDocument(param_pdf, modParams, ref hasToBeClosed, true);

            if (openDocResult == null)
            {
                // Both variable-name arguments are empty because this check has no success or
                // error variables.
                Extension.HandleError(activity, index, "", "", !param_hideFindings,
                             I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid",
                                 "Document(s) could not be opened"), param_pdf, null);
                return;
            }

            if ((openDocResult is string resultString) && resultString.Equals("file not found"))
            {
                return;
            }

            if (openDocResult is PDFEx)
            {
                _pdfiumExtension.pdfium_CheckInitialView(activity, modParams);
                return;
            }

            #endregion

            // All analysis happens in CheckMagnificationAndPageLayout, which returns one string.
            // The result variable receives that string unchanged, and each finding below depends
            // on substrings in it.
            PDIDocument document = (PDIDocument) openDocResult;

            // Analyse / Fixes -----------------------

            string result = CheckMagnificationAndPageLayout(document, param_pdf, param_allowSinglePageLayout, param_checkForDocumentLevelJavascript);

            // Return / Finding ---------------
            if (!string.IsNullOrEmpty(param_saveResultTo))
            {
                Extension.SetVariable(param_saveResultTo, result);
                param_reportText = Extension.GetParamResolved("report_text", __params, modParams, false, "").Trim();
            }


            // A layout finding needs both "layout" somewhere in the result and "layout" requested
            // in options. Either one alone raises nothing.
            if (result.Contains("layout") && param_options.Contains("layout"))
            {
                if (!param_hideFindings && string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_pdf,
                    I18N.AddWrapper("i18n_txt_rpt_pdf_invalid_layout_or_magnification"));
                if (!param_hideFindings && !string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_reportText);
            }

            // The order of these tests matters. "no_bookmarks_pane" also contains
            // "bookmarks_pane", so it must be tested first, or a request to hide the pane would be
            // handled as a request to show it.
            if (param_options.Contains("no_bookmarks_pane"))
            {
                // Raised only when the result carries the exact marker
                // "[no_bookmarks_but_pane_visible]".
                if (result.Contains("[no_bookmarks_but_pane_visible]"))
                {
                    if (!param_hideFindings && string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_pdf,
                        I18N.AddWrapper("i18n_txt_rpt_pdf_bookmarks_panel_visible_but_should_not"));
                    if (!param_hideFindings && !string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_reportText);
                }
            }
            else if (param_options.Contains("bookmarks_pane"))
            {
                // Raised only when the result carries the exact marker
                // "[bookmarks_but_pane_not_visible]".
                if (result.Contains("[bookmarks_but_pane_not_visible]"))
                {
                    if (!param_hideFindings && string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_pdf,
                        I18N.AddWrapper("i18n_txt_rpt_pdf_bookmarks_panel_not_visible"));
                    if (!param_hideFindings && !string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_reportText);
                }
            }
            else if (param_options.Contains("bookmarks_pane_always"))
            {
                // Contains means bookmarks_pane_always, but also bookmarks_pane
                if (result.Contains("[bookmarks_but_pane_not_visible]"))
                {
                    if (!param_hideFindings && string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_pdf,
                        I18N.AddWrapper("i18n_txt_rpt_pdf_bookmarks_panel_not_visible"));
                    if (!param_hideFindings && !string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_reportText);
                }
            }

            // Closing ---------------------

            try { if (hasToBeClosed) document.Close(); } catch { };
        }

        /// <summary>
        /// Copies the document's layout, open-action magnification and navigation mode into
        /// workflow variables without raising any findings. Success becomes "true" only when all
        /// three values are non-empty.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{2FB0B0F4-C350-43DF-B051-2926B905CB71}",
            Category = "PDF",
            Subject = "Misc",
            Check = "Get Layout and Magnification details",
            Parameters = P_PDF + "," +
                         P_IGNORE_FILE_LIST + "," +
                         "save_layout_to,save_magnification_to,show_ignored,save_navigationmode_to,save_success_to",
            LicKey = "PDF")]
        public void GetLayoutAndMagnification(/*Params*/
            IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            #region Parameters

            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> __params = activity.Implementations[index].ActionParameters;

            String param_pdf = Extension.GetParamResolved(P_PDF, __params, modParams, false);
            String param_ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, __params, modParams);

            Boolean param_showIgnored = Misc.BoolFromString(Extension.GetParam
             ("show_ignored", __params, modParams, "false"));

            String param_saveLayoutTo = Extension.GetParamResolved("save_layout_to", __params, modParams, false, "").Trim();
            String param_saveMagnificationTo = Extension.GetParamResolved("save_magnification_to", __params, modParams, false, "").Trim();
            String param_saveNavigationModeTo = Extension.GetParamResolved("save_navigationmode_to", __params, modParams, false, "").Trim();
            String param_saveSuccessTo = Extension.GetParam("save_success_to", __params, modParams, "").Trim();

            #endregion

            // Success starts as "false" and is raised only at the very end. Every early return,
            // whether for an ignored file, a load failure or a partial readout, leaves it "false".
            if (!string.IsNullOrEmpty(param_saveSuccessTo))
                Extension.SetVariable(param_saveSuccessTo, "false");

            #region Prepare params and check for empty

            if (IgnoreThisDocument(
                activity,
                index,
                param_pdf,
                param_ignoreFileList,
                param_showIgnored
            ) ||
            !param_pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            if (activity.IsTest) return;

            #endregion


            // Start PDF process ------------------------------------------------------------------------------------

            #region Load...

            bool hasToBeClosed = false;

            var openDocResult = LoadPDFDocument(param_pdf, modParams, ref hasToBeClosed, true);

            if (openDocResult == null)
            {
                // The display flag that other checks derive from hide_findings is fixed to false
                // here, matching this method's lack of findings. The success variable name is
                // still passed in.
                Extension.HandleError(activity, index, param_saveSuccessTo, "", false,
                             I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", 
                                "Document(s) could not be opened"), param_pdf, null);
                return;
            }

            if ((openDocResult is string resultString) && resultString.Equals("file not found"))
            {
                return;
            }

            if (openDocResult is PDFEx)
            {
                _pdfiumExtension.pdfium_GetLayoutAndMagnification(activity, modParams);
                return;
            }

            #endregion

            PDIDocument document = (PDIDocument) openDocResult;

            // Analyse / Fixes -----------------------

            if (document != null)
            {
                // The keys "layout", "openaction" and "navigationtab" are indexed directly, so the
                // returned dictionary must contain all three. A missing key throws
                // KeyNotFoundException. Each value is written only to a variable whose name was
                // given.
                Dictionary<string, string> result = GetMagnificationAndPageLayout(document);

                if (!string.IsNullOrEmpty(param_saveLayoutTo))
                    Extension.SetVariable(param_saveLayoutTo, result["layout"]);
                if (!string.IsNullOrEmpty(param_saveMagnificationTo))
                    Extension.SetVariable(param_saveMagnificationTo, result["openaction"]);
                if (!string.IsNullOrEmpty(param_saveNavigationModeTo))
                    Extension.SetVariable(param_saveNavigationModeTo, result["navigationtab"]);

                // All three values must be non-empty for success. One empty value, for example no
                // navigation mode, keeps success at "false" even though the other variables were
                // written.
                if (!string.IsNullOrEmpty(result["layout"]) &&
                    !string.IsNullOrEmpty(result["openaction"]) &&
                    !string.IsNullOrEmpty(result["navigationtab"]))
                {
                    if (!string.IsNullOrEmpty(param_saveSuccessTo))
                        Extension.SetVariable(param_saveSuccessTo, "true");
                }
            }

            // Closing ---------------------

            try { if (hasToBeClosed) document.Close(); } catch { };
        }

        /// <summary>
        /// Fast web view corresponds to a linearized PDF. A non-linearized document gets a finding
        /// and the result "not linearized". A linearized one leaves the result empty and raises
        /// nothing.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{7272BAF7-5101-4075-801D-2C292EDB23C1}",
            Category = "PDF",
            Subject = "Misc",
            Check = "Fast web view",
            Parameters = P_PDF + "," +
                         P_IGNORE_FILE_LIST + "," +
                         "show_ignored,hide_findings,save_result_to,report_text",
            LicKey = "PDF")]
        public void CheckFastWebView(/*Params*/
            IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            #region Parameters

            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> __params = activity.Implementations[index].ActionParameters;

            String param_pdf = Extension.GetParamResolved(P_PDF, __params, modParams, false);
            String param_ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, __params, modParams);

            Boolean param_showIgnored = Misc.BoolFromString(Extension.GetParam
                ("show_ignored", __params, modParams, "false"));

            Boolean param_hideFindings = Misc.BoolFromString(Extension.GetParamResolved
                ("hide_findings", __params, modParams, false, "false"));

            String param_saveResultTo = Extension.GetParamResolved("save_result_to", __params, modParams, false, "").Trim();

            String param_reportText = Extension.GetParamResolved("report_text", __params, modParams, false, "").Trim();

            #endregion

            // The result stays empty for linearized, ignored or unloadable files, so only "not
            // linearized" signals a problem.
            if (!string.IsNullOrEmpty(param_saveResultTo))
                Extension.SetVariable(param_saveResultTo, "");

            #region Prepare params and check for empty

            if (IgnoreThisDocument(
                activity,
                index,
                param_pdf,
                param_ignoreFileList,
                param_showIgnored
            ) ||
            !param_pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            if (activity.IsTest) return;

            #endregion


            // Start PDF process ------------------------------------------------------------------------------------

            #region Load...

            bool hasToBeClosed = false;

            var openDocResult = LoadPDFDocument(param_pdf, modParams, ref hasToBeClosed, true);

            if (openDocResult == null)
            {
                Extension.HandleError(activity, index, "", "", !param_hideFindings,
                             I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", 
                                "Document(s) could not be opened"), param_pdf, null);
                return;
            }

            if ((openDocResult is string resultString) && resultString.Equals("file not found"))
            {
                return;
            }

            if (openDocResult is PDFEx)
            {
                _pdfiumExtension.pdfium_CheckFastWebView(activity, modParams);
                return;
            }

            #endregion

            PDIDocument document = (PDIDocument) openDocResult;

            // Analyse / Fixes -----------------------
            Boolean Linearized = false;
            try
            {
                // Reading Linearized may throw. The flag then stays false, so an unreadable
                // property is reported exactly like a non-linearized file.
                Linearized = document.Linearized;
            }
            catch { }

            if (!Linearized)
            {
                // The default finding text is just the file path. The result variable is written
                // regardless of hide_findings.
                if (!param_hideFindings && string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_pdf);
                if (!param_hideFindings && !string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_reportText);

                if (!string.IsNullOrEmpty(param_saveResultTo))
                    Extension.SetVariable(param_saveResultTo, "not linearized");
            }


            // Closing ---------------------

            try { if (hasToBeClosed) document.Close(); } catch { };
        }

        /// <summary>
        /// Decides whether a PDF is corrupted by combining several tests. These are library
        /// validity, page count, an optional per-page content scan, and an XFA placeholder text
        /// check. A corrupted file is added to the corrupted list, reported, and recorded in the
        /// result as "corrupted", with a page number when one is known.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{86C375A8-D9A9-45B2-8922-C03D76DDA0E6}",
            Category = "PDF",
            Subject = "Misc",
            Check = "Corrupted",
            Parameters = P_PDF + "," +
                         P_IGNORE_FILE_LIST + "," +
                         "show_ignored,hide_findings,save_result_to,report_text",
            LicKey = "PDF")]
        public void FindCorrupted(/*Params*/
            IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            #region Parameters

            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> __params = activity.Implementations[index].ActionParameters;

            String param_pdf = Extension.GetParamResolved(P_PDF, __params, modParams, false);
            String param_ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, __params, modParams);

            Boolean param_showIgnored = Misc.BoolFromString(Extension.GetParam
             ("show_ignored", __params, modParams, "false"));

            // When true, CheckInvalidPageContent is not called and InvalidPageNumber stays 0.
            Boolean param_skipPageCheck = Misc.BoolFromString(Extension.GetParam
             ("skip_page_check", __params, modParams, "false"));

            Boolean param_hideFindings = Misc.BoolFromString(Extension.GetParamResolved
                ("hide_findings", __params, modParams, false, "false"));

            String param_saveResultTo = Extension.GetParamResolved("save_result_to", __params, modParams, false, "").Trim();

            String param_reportText = Extension.GetParamResolved("report_text", __params, modParams, false, "").Trim();

            // xfa_corruption holds text fragments separated by "|" that are handed to
            // IsCorrruptedXFA as a list, and the default has two. An empty resolved value is
            // replaced by the same default, so the list is never empty after this point.
            String param_xfaCorruption = Extension.GetParamResolved("xfa_corruption", __params, modParams, false, 
                @"Please wait...|viewer may not be able to display this type of document");
            if (string.IsNullOrEmpty(param_xfaCorruption)) param_xfaCorruption = @"Please wait...|viewer may not be able to display this type of document";

            #endregion

            if (!string.IsNullOrEmpty(param_saveResultTo))
                Extension.SetVariable(param_saveResultTo, "");

            #region Prepare params and check for empty

            if (IgnoreThisDocumentEx(
                activity,
                index,
                param_pdf,
                param_ignoreFileList,
                false,
                param_showIgnored
                ) ||
                !param_pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            if (activity.IsTest) return;

            #endregion


            // Start PDF process ------------------------------------------------------------------------------------

            Boolean Corrupted = false;
            // document and hasToBeClosed are declared outside the try blocks so the closing step
            // at the end can reach them.
            PDIDocument document = null;
            Boolean hasToBeClosed = false;
            // Stays 0 unless the page scan flags a page. A positive value is added to both the
            // default finding and the result.
            int InvalidPageNumber = 0;
            try
            {
                #region Load...

                // Loading runs inside the outer try, so an exception while loading is logged and
                // counts as corruption.
                var openDocResult = LoadPDFDocument(param_pdf, modParams, ref hasToBeClosed, true);

                if (openDocResult == null)
                {
                    Extension.HandleError(activity, index, "", "", !param_hideFindings,
                             I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", 
                                 "Document(s) could not be opened"), param_pdf, null);
                    // An unopenable file gets the result "corrupted" but returns before the block
                    // below, so it is not added to the corrupted list and raises no further
                    // finding.
                    if (!string.IsNullOrEmpty(param_saveResultTo))
                        Extension.SetVariable(param_saveResultTo, "corrupted");
                    return;
                }

                if ((openDocResult is string resultString) && resultString.Equals("file not found"))
                {
                    // A missing file returns quietly, with the result left empty.
                    return;
                }

                if (openDocResult is PDFEx)
                {
                    _pdfiumExtension.pdfium_FindCorrupted(activity, modParams);
                    return;
                }

                document = (PDIDocument) openDocResult;

                #endregion

                try
                {
                    if (document == null)
                    {
                        Corrupted = true;
                    }

                    // An invalid document counts as corrupted only when it has neither a user
                    // password nor encryption. Otherwise the flag is set to false here.
                    if (!document.Valid)
                    {
                        if (!document.IsUserPasswordSet && !document.Encrypted)
                        {
                            Corrupted = true;
                        }
                        else
                        {
                            Corrupted = false;
                        }
                    }

                    // A page count of zero or less marks corruption unless the file is encrypted.
                    // The OR keeps any earlier true.
                    Corrupted = Corrupted || (document.PageCount <= 0 && !document.Encrypted);

                    if (!param_skipPageCheck)
                    {
                        // CheckInvalidPageContent returns 0 when no page is flagged. Any other
                        // value marks the document corrupted.
                        InvalidPageNumber = CheckInvalidPageContent(activity, document);
                        Corrupted = Corrupted || (InvalidPageNumber != 0);
                    }

                    #region XFA

                    try
                    {
                        // The XFA test runs only if nothing else was found. If it throws, the
                        // error is logged and "Error checking document." is written to the result,
                        // while Corrupted stays false.
                        if (!Corrupted) Corrupted = IsCorrruptedXFA(document, param_xfaCorruption.Split('|').ToList());
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(m => m("Error checking for being a corrupted XFA document: {0}", param_pdf), ex);
                        if (!string.IsNullOrEmpty(param_saveResultTo))
                            Extension.SetVariable(param_saveResultTo, "Error checking document.");
                    }

                    #endregion

                }
                catch
                {
                    // Any other exception during these checks, such as a property read failing,
                    // marks the document corrupted.
                    Corrupted = true;
                }
            }
            catch (Exception ex)
            {
                Corrupted = true;
                Logger.Error(m => m("Error in PDF analysis: {0}", param_pdf), ex);
            }

            if (Corrupted)
            {
                // Corrupted files are recorded through AddToListOfCorruptedPDFs before reporting,
                // even when findings are hidden.
                AddToListOfCorruptedPDFs(param_pdf);
                if (!param_hideFindings && string.IsNullOrEmpty(param_reportText))
                {
                    // With a flagged page, the default finding is the path followed by the
                    // localized page message carrying the page number, e.g. "3".
                    if (InvalidPageNumber > 0)
                    {
                        Extension.FindingPDF(activity, index, param_pdf, null, false, param_pdf + 
                            I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid_page", InvalidPageNumber.ToString()));
                    }
                    else
                    {
                        Extension.FindingPDF(activity, index, param_pdf, null, false, param_pdf);
                    }
                }
                if (!param_hideFindings && !string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_reportText);
                // Page 3 gives the result "corrupted:3". Without a flagged page, the result is
                // just "corrupted".
                if (!string.IsNullOrEmpty(param_saveResultTo)) Extension.SetVariable(param_saveResultTo, "corrupted" + (InvalidPageNumber>0? ":" + InvalidPageNumber.ToString() : ""));
            }


            // Closing ---------------------

            try { if (hasToBeClosed) document.Close(); } catch { };
        }

        /// <summary>
        /// Lists the fonts used in a PDF, or reports fonts outside valid_fonts_list by embedding
        /// state, according to check_type. Fonts are scanned once per file path into _listFonts. A
        /// document with no fonts can instead be handed to _pdfiumExtension or reported as having
        /// no text.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{DEA0466F-8FA5-40C4-ADC6-588D331BC56B}",
            Category = "PDF",
            Subject = "Misc",
            Check = "Fonts, non standard",
            Parameters = P_PDF + "," +
                         P_IGNORE_FILE_LIST + "," +
                         "valid_fonts_list,check_type,show_ignored,pdf_a_compliance,hide_findings,save_result_to,report_text",
            LicKey = "PDF")]
        public void FindNonStandardFonts(/*Params*/
            IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            #region Parameters

            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> __params = activity.Implementations[index].ActionParameters;

            String param_pdf = Extension.GetParamResolved(P_PDF, __params, modParams, false);
            String param_ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, __params, modParams);

            // This is one string searched for the lower-cased font name, so entries must be lower
            // case. For example, "arial,helvetica" accepts "Arial", and also "Helv", because
            // "helv" occurs inside "helvetica".
            String param_validFonts = Extension.GetParamResolved("valid_fonts_list", __params, modParams, false);

            // When true, standard fonts are checked as well instead of being skipped.
            Boolean param_pdfaCompliance = Misc.BoolFromString(Extension.GetParamResolved
                ("pdf_a_compliance", __params, modParams, false, "false"));

            // The values compared below are "no_fonts", "list_all", "embedded", "not_embedded" and
            // "both". Any other value runs the listing loop but collects and reports nothing.
            String param_checkType = Extension.GetParamResolved("check_type", __params, modParams, false);

            Boolean param_showIgnored = Misc.BoolFromString(Extension.GetParam
                ("show_ignored", __params, modParams, "false"));

            Boolean param_hideFindings = Misc.BoolFromString(Extension.GetParamResolved
                ("hide_findings", __params, modParams, false, "false"));

            String param_saveResultTo = Extension.GetParamResolved("save_result_to", __params, modParams, false, "").Trim();


            String param_reportText = Extension.GetParamResolved("report_text", __params, modParams, false, "").Trim();

            #endregion
            
            if (!string.IsNullOrEmpty(param_saveResultTo))
                Extension.SetVariable(param_saveResultTo, "");

            #region Prepare params and check for empty

            if (IgnoreThisDocument(
                activity,
                index,
                param_pdf,
                param_ignoreFileList,
                param_showIgnored
            ) ||
            !param_pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            if (activity.IsTest) return;

            #endregion


            // Start PDF process ------------------------------------------------------------------------------------

            #region Load...

            bool hasToBeClosed = false;

            var openDocResult = LoadPDFDocument(param_pdf, modParams, ref hasToBeClosed, true);

            if (openDocResult == null)
            {
                Extension.HandleError(activity, index, "", "", !param_hideFindings,
                             I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", 
                                 "Document(s) could not be opened"), param_pdf, null);
                return;
            }

            if ((openDocResult is string resultString) && resultString.Equals("file not found"))
            {
                return;
            }

            if (openDocResult is PDFEx)
            {
                _pdfiumExtension.pdfium_FindNonStandardFonts(activity, modParams);
                return;
            }

            #endregion

            PDIDocument document = (PDIDocument) openDocResult;

            // Set when the font scan throws. It blocks the no_fonts branch, so a failed scan is
            // never reported as a document without fonts.
            Boolean Error = false;
            #region List Fonts in document (Need to be in this method, because of the possibility of reoccuring calls)
            // Fonts are cached per file path, so repeated calls for the same PDF reuse the first
            // scan; the document is closed here whether or not this call did the scan.
            if (!_listFonts.ContainsKey(param_pdf))
            {
                try
                {
                    // Each font returned by FontsAnalyzer.GetFonts is passed to
                    // UpdateCachedFontsList under this file path, which is the key every later
                    // lookup uses.
                    foreach (FontInfo fontInfo in FontsAnalyzer.GetFonts(document))
                    {
                        UpdateCachedFontsList(param_pdf, fontInfo); 
                    }
                }
                catch
                {
                    Error = true;
                }

                // Closing ---------------------
                try { if (hasToBeClosed) document.Close(); } catch { };

            }
            else
            {
                try { if (hasToBeClosed) document.Close(); } catch { };
            }
            #endregion


            // The no_fonts mode applies only when the document has no user password and the scan
            // did not fail. In every other case, including no_fonts with a password, control goes
            // to the listing branch.
            if (param_checkType.Equals("no_fonts") &&
                !document.IsUserPasswordSet &&
                !Error)
            {
                // With no cached fonts, the check is handed to _pdfiumExtension and this method
                // returns. If that call throws, execution continues to the finding below.
                if (!_listFonts.ContainsKey(param_pdf) || _listFonts[param_pdf].Count == 0)
                {
                    try
                    {
                        _pdfiumExtension.pdfium_FindNonStandardFonts(activity, modParams);
                        return;
                    }
                    catch { }
                }

                // Still no fonts after the fallback attempt. The default finding carries the
                // localized no-text message, and the result becomes "[no fonts]".
                if (!_listFonts.ContainsKey(param_pdf) || _listFonts[param_pdf].Count == 0)
                {
                    if (!param_hideFindings && string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(
                        activity,
                        index,
                        param_pdf,
                        I18N.AddWrapper("i18n_txt_rpt_pdf_without_text"),
                        false,
                        param_pdf);
                    if (!param_hideFindings && !string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(
                        activity,
                        index,
                        param_pdf,
                        null,
                        false,
                        param_reportText);

                    if (!string.IsNullOrEmpty(param_saveResultTo)) Extension.SetVariable(param_saveResultTo, "[no fonts]");
                }

            }
            else
            {

                // With no cached fonts, the listing modes produce nothing and leave the result
                // empty.
                if (!_listFonts.ContainsKey(param_pdf) || _listFonts[param_pdf].Count == 0) return;

                string fntsTxt = "", fntsTxt2 = "", fntsTxt3 = "";
                foreach (FontInfo font in _listFonts[param_pdf])
                {
                    // list_all records every font with its flags, e.g. "[Arial,Subset,Embedded] ",
                    // and skips the filtering below.
                    if (param_checkType.Equals("list_all"))
                    {
                        fntsTxt3 += "[" + font.Name + (font.IsSubset ? ",Subset" : "") + (font.IsEmbedded ? ",Embedded" : "") + "] ";
                        continue;
                    }

                    // Embedded and non-embedded fonts not found in the valid list go into separate
                    // strings, each only when check_type asks for that kind. "both" fills both
                    // strings.
                    if (!font.IsStandard || param_pdfaCompliance)
                    {
                        if (font.IsEmbedded)
                        {
                            if (!param_validFonts.Contains(font.Name.ToLower()) &&
                                (param_checkType.Equals("embedded") ||
                                param_checkType.Equals("both")))
                            {
                                fntsTxt += "[" + font.Name + (font.IsSubset ? ",Subset" : "") + "] ";
                            }
                        }
                        else
                        {
                            if (!param_validFonts.Contains(font.Name.ToLower()) &&
                                (
                                param_checkType.Equals("not_embedded") ||
                                param_checkType.Equals("both")))
                            {
                                fntsTxt2 += "[" + font.Name + (font.IsSubset ? ",Subset" : "") + "] ";
                            }
                        }
                    }
                }

                if (param_checkType.Equals("list_all"))
                {
                    // list_all ignores report_text. When findings are shown, the finding carries
                    // the full list.
                    if (!string.IsNullOrEmpty(param_saveResultTo)) Extension.SetVariable(param_saveResultTo, fntsTxt3);
                    if (!param_hideFindings) Extension.FindingPDF(activity, index, param_pdf, null, false, param_pdf, fntsTxt3);
                    return;
                }

                // The two lists are reported separately, so "both" can raise two findings. The
                // result variable then holds the non-embedded list, because that one is written
                // second.
                if (!string.IsNullOrEmpty(fntsTxt))
                {

                    if (!string.IsNullOrEmpty(param_saveResultTo))
                    {
                        Extension.SetVariable(param_saveResultTo, fntsTxt);
                        param_reportText = Extension.GetParamResolved("report_text", __params, modParams, false, "").Trim();
                    }

                    if (!param_hideFindings && string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_pdf, fntsTxt);
                    if (!param_hideFindings && !string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_reportText);
                }

                if (!string.IsNullOrEmpty(fntsTxt2))
                {

                    if (!string.IsNullOrEmpty(param_saveResultTo))
                    {
                        Extension.SetVariable(param_saveResultTo, fntsTxt2);
                        param_reportText = Extension.GetParamResolved("report_text", __params, modParams, false, "").Trim();
                    }

                    if (!param_hideFindings && string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_pdf, fntsTxt2);
                    if (!param_hideFindings && !string.IsNullOrEmpty(param_reportText)) Extension.FindingPDF(activity, index, param_pdf, null, false, param_reportText);
                }
            }
        }
    }
}
