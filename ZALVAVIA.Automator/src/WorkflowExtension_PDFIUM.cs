/*
 * Provides five workflow actions that act on PDF files through the Pdfium wrapper. They set or
 * remove Info dictionary entries, check the declared PDF version, check the initial view settings,
 * read layout and magnification values into variables, and test for linearization (fast web view).
 * Each action follows the same order: resolve its parameters, reset its output variables, return
 * early for ignored files, non-.pdf paths and test runs, and then get a PDFEx. A PDFEx passed in
 * modParams under P_PDFEX is reused and left open, while one loaded with pdfium_TryLoadPDF is
 * closed by the same action. Results go out through Extension.SetVariable, Extension.FindingPDF
 * and Extension.HandleError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Patagames.Pdf;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// All Workflow Extension Methods for PDF domain
    /// </summary>
    public partial class WorkflowExtension_PDFIUM
    {
        /// <summary>
        /// Writes one Info dictionary entry. Eight standard key names go through the document's
        /// typed properties, and any other name is stored directly in Info as a PDF string. The
        /// success variable is set to "true" before the document is opened, so later failures
        /// depend on HandleError to report them.
        /// </summary>
        [Export("MethodExport"), WorkflowExtensionExport(
            Id = "{1EFF9A90-FAED-40A5-9DBD-810EE56086C8}"
            , Category = "PDFIUM"
            , Subject = "Misc"
            , Check = "Add or modify Info dictionary item in PDF document"
            , Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",show_ignored,item_name,item_value,save_success_to,save_error_to,report_error"
            , LicKey = "PDF"
        )]
        public void pdfium_SetPDFInfoItem(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // modIndex picks which implementation of the activity supplies the stored action
            // parameters; modParams values are passed alongside them to every parameter lookup
            // below.
            int modIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actParamsResolved = activity.Implementations[modIndex].ActionParameters;
            //
            string pdfFile = Extension.GetParamResolved(P_PDF, actParamsResolved, modParams, false);
            string ignoreFileListStr = Extension.GetParam(P_IGNORE_FILE_LIST, actParamsResolved, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actParamsResolved, modParams, "false"));
            //
            string itemName = Extension.GetParamResolved("item_name", actParamsResolved, modParams, false, "").Trim();
            // Name and value are both trimmed, so surrounding whitespace in a value is never
            // stored. A missing item_value defaults to "" and writes an empty string rather than
            // failing.
            string itemValue = Extension.GetParamResolved("item_value", actParamsResolved, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actParamsResolved, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actParamsResolved, modParams, false, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParam("report_error", actParamsResolved, modParams, "false"));

            // Clear output variables
            if (!string.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable(saveSuccessTo, "false");

            // Check if document should be ignored
            if (pdfium_IgnoreThisDocument(activity, modIndex, true, pdfFile, ignoreFileListStr, showIgnored))
                return;

            // Check for integrity check only applicable to PDF files
            if (!pdfFile.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            // Test runs return here, before the item name is validated, so a test run with an
            // empty item_name reports no error.
            if (activity.IsTest)
                return;

            // With no name there is nothing to write; the success variable keeps the "false" it
            // was given above.
            if (string.IsNullOrEmpty(itemName))
            {
                Extension.HandleError(activity, modIndex, saveSuccessTo, saveErrorTo, reportError, "Missing metadata item name");
                return;
            }

            // Success is reported before the document is loaded or changed; the open-failure and
            // close-failure paths below go through HandleError.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable(saveSuccessTo, "true");

            // pdfCreated records ownership: only a document loaded here is closed here, and a
            // PDFEx supplied by the caller stays open for later actions that share it.
            PDFEx pdf;
            bool pdfCreated = false;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pdf = pdfium_TryLoadPDF(pdfFile, modParams);
                pdfCreated = true;
            }
            else
            {
                pdf = (PDFEx)modParams[P_PDFEX].Value;
            }

            // A failed load leaves PdfiumDoc null. saveErrorTo is then overwritten with a fixed
            // text after HandleError has run.
            if (pdf.PdfiumDoc == null)
            {
                Extension.HandleError(activity, modIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfFile);
                if (!string.IsNullOrEmpty(saveErrorTo))
                    Extension.SetVariable(saveErrorTo, "Could not open document");
                return;
            }

            // All cases store the trimmed text as given. CreationDate and ModDate get no parsing
            // or format check here.
            string itemValueTyped = itemValue;
            switch (itemName)
            {
                case "Author":
                    pdf.PdfiumDoc.Author = itemValueTyped;
                    break;

                case "CreationDate":
                    pdf.PdfiumDoc.CreationDate = itemValueTyped;
                    break;

                case "Creator":
                    pdf.PdfiumDoc.Creator = itemValueTyped;
                    break;

                // Both spellings map to the same modification date property.
                case "ModDate":
                case "ModifyDate":
                    pdf.PdfiumDoc.ModificationDate = itemValueTyped;
                    break;

                case "Subject":
                    pdf.PdfiumDoc.Subject = itemValueTyped;
                    break;

                case "Title":
                    pdf.PdfiumDoc.Title = itemValueTyped;
                    break;

                case "Keywords":
                    pdf.PdfiumDoc.Keywords = itemValueTyped;
                    break;

                case "Producer":
                    pdf.PdfiumDoc.Producer = itemValueTyped;
                    break;

                // The switch is case-sensitive, so a name such as "author" falls through to here
                // and becomes its own Info key instead of setting the Author property.
                default:
                    PdfTypeString ua = PdfTypeString.Create(itemValueTyped);
                    pdf.PdfiumDoc.Info.SetAt(itemName, ua);
                    break;
            }
            
            // Marks the PDFEx as changed. When the document came from modParams it is not closed
            // here, so writing it out is left to the code that owns it.
            pdf.IsSaveRequired = true;

            try
            {
                // Errors while closing or saving are passed to HandleError, which is expected to
                // reset the success variable.
                if (pdfCreated)
                    pdf.Close(modParams);
            }
            catch (Exception ex)
            {
                // The exception message and file path are reported through HandleError with the
                // same output variables as the other errors.
                Extension.HandleError(activity, modIndex, saveSuccessTo, saveErrorTo, reportError, ex.Message, pdfFile);
            }
        }


        /// <summary>
        /// Deletes one named entry from the Info dictionary. A key that is absent is reported as an
        /// error, and the document is then not marked as changed.
        /// </summary>
        [Export("MethodExport"), WorkflowExtensionExport(
            Id = "{260FC28F-9E17-4253-945D-0F1E5694F245}"
            , Category = "PDFIUM"
            , Subject = "Misc"
            , Check = "Remove Info dictionary item from PDF document"
            , Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",show_ignored,item_name,save_success_to,save_error_to,report_error"
            , LicKey = "PDF"
        )]
        public void pdfium_RemoveInfoItem(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Same parameter lookup as the other actions: the stored parameters of the selected
            // implementation, combined with any runtime modParams.
            int modIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actParamsResolved = activity.Implementations[modIndex].ActionParameters;
            //
            string pdfFile = Extension.GetParamResolved(P_PDF, actParamsResolved, modParams, false);
            string ignoreFileListStr = Extension.GetParam(P_IGNORE_FILE_LIST, actParamsResolved, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actParamsResolved, modParams, "false"));
            //
            string itemName = Extension.GetParamResolved("item_name", actParamsResolved, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actParamsResolved, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actParamsResolved, modParams, false, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParam("report_error", actParamsResolved, modParams, "false"));

            // Clear output variables
            if (!string.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable(saveSuccessTo, "false");

            // Check if document should be ignored
            if (pdfium_IgnoreThisDocument(activity, modIndex, true, pdfFile, ignoreFileListStr, showIgnored))
                return;

            // Check for integrity check only applicable to PDF files
            if (!pdfFile.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            // Test runs return before the item name check, so they never report a missing name.
            if (activity.IsTest)
                return;

            if (string.IsNullOrEmpty(itemName))
            {
                Extension.HandleError(activity, modIndex, saveSuccessTo, saveErrorTo, reportError, "Missing metadata item name");
                return;
            }

            // Success is set before it is known whether the key exists; the "Item not found" path
            // below relies on HandleError.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable(saveSuccessTo, "true");

            PDFEx pdf;
            bool pdfCreated = false;
            // Reuses a PDFEx handed over in modParams; otherwise loads the file and takes
            // responsibility for closing it.
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pdf = pdfium_TryLoadPDF(pdfFile, modParams);
                pdfCreated = true;
            }
            else
            {
                pdf = (PDFEx)modParams[P_PDFEX].Value;
            }

            // Same handling as in the other actions when the document could not be opened:
            // HandleError, then a fixed message in saveErrorTo.
            if (pdf.PdfiumDoc == null)
            {
                Extension.HandleError(activity, modIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfFile);
                if (!string.IsNullOrEmpty(saveErrorTo))
                    Extension.SetVariable(saveErrorTo, "Could not open document");
                return;
            }

            // Key lookup is exact. IsSaveRequired is set only when something was actually removed,
            // so a missing key leaves the document unmodified.
            if (pdf.PdfiumDoc.Info.ContainsKey(itemName))
            {
                pdf.PdfiumDoc.Info.Remove(itemName);
                pdf.IsSaveRequired = true;
            }
            else
            {
                // A missing key counts as an error, not as a no-op.
                Extension.HandleError(activity, modIndex, saveSuccessTo, saveErrorTo, reportError, "Item not found: " + itemName, pdfFile);
            }

            // Only a document loaded by this method is closed; close errors are reported like
            // other failures.
            try
            {
                if (pdfCreated)
                    pdf.Close(modParams);
            }
            catch (Exception ex)
            {
                Extension.HandleError(activity, modIndex, saveSuccessTo, saveErrorTo, reportError, ex.Message, pdfFile);
            }
        }


        /// <summary>
        /// Finds the PDF version from two sources, the file header line and the catalog's /Version
        /// entry. It picks one using the spec_versions pattern and checks it against the
        /// comma-separated version_list. A version not in the list raises a finding and sets the
        /// success variable to "false".
        /// </summary>
        [Export("MethodExport"), WorkflowExtensionExport(
            Id = "{514087F8-E687-44A1-9C45-13A6050E16F0}"
            , Category = "PDFIUM"
            , Subject = "Misc"
            , Check = "Version Check"
            , Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",version_list,show_ignored,hide_findings,save_result_to,report_text,save_success_to,save_error_to"
            , LicKey = "PDF"
        )]
        public void pdfium_CheckVersion(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int modIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actParamsResolved = activity.Implementations[modIndex].ActionParameters;
            //
            string pdfFile = Extension.GetParamResolved(P_PDF, actParamsResolved, modParams, false);
            // The ignore list is read with an explicit "" default here, so a missing parameter
            // gives an empty list string.
            string ignoreFileListStr = Extension.GetParam(P_IGNORE_FILE_LIST, actParamsResolved, modParams, "");
            string versionList = Extension.GetParamResolved("version_list", actParamsResolved, modParams, false);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actParamsResolved, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actParamsResolved, modParams, false, "false"));
            string saveResultTo = Extension.GetParamResolved("save_result_to", actParamsResolved, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actParamsResolved, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actParamsResolved, modParams, false, "").Trim();
            string reportText = Extension.GetParamResolved("report_text", actParamsResolved, modParams, false, "").Trim();
            // spec_versions and fallback_version are read even though the Parameters string of the
            // attribute does not list them. The default pattern accepts only "major.minor" text
            // such as "1.7".
            string specVersions = Extension.GetParamResolved("spec_versions", actParamsResolved, modParams, false, @"^[0-9]+\.[0-9]+$").Trim();
            string fallback_version = Extension.GetParamResolved("fallback_version", actParamsResolved, modParams, false, "").Trim();

            // Clear output variables
            if (!string.IsNullOrEmpty(saveResultTo))
                Extension.SetVariable(saveResultTo, "");
            // Unlike the other actions, success starts as "true" and is switched to "false" only
            // when the file is skipped or its version is not in the list.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable(saveSuccessTo, "true");
            if (!string.IsNullOrEmpty(saveErrorTo))
                Extension.SetVariable(saveErrorTo, "");

            // Ignored files and non-.pdf paths are treated alike: success becomes "false" and
            // nothing is reported.
            if (pdfium_IgnoreThisDocument(activity, modIndex, false, pdfFile, ignoreFileListStr, showIgnored)
                || !pdfFile.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    Extension.SetVariable(saveSuccessTo, "false");
                return;
            }

            // An empty pattern is reported as an error, with reporting controlled by hide_findings
            // rather than a report_error flag.
            if (string.IsNullOrEmpty(specVersions))
            {
                Extension.HandleError(activity, modIndex, saveSuccessTo, saveErrorTo, !hideFindings, "Missing value for spec_versions");
                return;
            }

            // Test runs stop after parameter validation and before any file access.
            if (activity.IsTest)
                return;

            // Reuses a shared PDFEx from modParams when present; otherwise loads the file and
            // marks it for closing.
            PDFEx pdf;
            bool pdfCreated = false;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pdf = pdfium_TryLoadPDF(pdfFile, modParams);
                pdfCreated = true;
            }
            else
            {
                pdf = (PDFEx)modParams[P_PDFEX].Value;
            }

            // pdfVersion1 holds the header version and pdfVersion2 the catalog version; both stay
            // "" when their source cannot be read.
            string pdfVersion1 = "";
            string pdfVersion2 = "";

            try
            {
                // Reads the first text line and drops its first five characters, so a header
                // "%PDF-1.7" yields "1.7". Any text after the version on that line is kept.
                using (StreamReader reader = File.OpenText(pdfFile))
                {
                    pdfVersion1 = reader.ReadLine().Substring(5);
                }
            }
            catch
            {
                try
                {
                    // Fallback when the header cannot be read as text, for example when the file
                    // has no line or the line is shorter than five characters. The numeric version
                    // from Pdfium is split after its first digit, so 17 becomes "1.7". Any failure
                    // here, including a null PdfiumDoc, leaves pdfVersion1 as "".
                    pdfVersion1 = pdf.PdfiumDoc.Version.ToString();
                    pdfVersion1 = pdfVersion1.Substring(0, 1) + "." + pdfVersion1.Substring(1);
                }
                catch { }
            }
            string realVersion = "";

            // Without a loaded document there is no catalog to read, so the header value is used
            // as is, without any pattern check.
            if (pdf.PdfiumDoc == null)
            {
                realVersion = pdfVersion1;
            }
            else
            {
                pdfVersion2 = "";
                // Root is the catalog dictionary; its optional /Version entry can override the
                // header version.
                if (pdf.PdfiumDoc.Root.TryGetValue("Version", out PdfTypeBase pdfVersionObj))
                {
                    if (pdfVersionObj != null)
                    {
                        // Version could be a name string
                        bool pdfVersion2Error = false;
                        try
                        {
                            // The entry is tried first as a PDF string and then as a PDF name. If
                            // both casts fail, pdfVersion2 stays "".
                            pdfVersion2 = pdfVersionObj.As<PdfTypeString>().UnicodeString;
                        }
                        catch
                        {
                            pdfVersion2Error = true;
                        }
                        if (pdfVersion2Error)
                        {
                            try
                            {
                                pdfVersion2 = pdfVersionObj.As<PdfTypeName>().Value;
                            }
                            catch { }
                        }

                        // The version object obtained from the catalog is disposed once its text
                        // has been copied out.
                        pdfVersionObj.Dispose();
                    }
                }

                // Selection table: if neither value matches the pattern, fallback_version is used
                // when set, otherwise the header value. If only one matches, that one is used. If
                // both match, the higher one is used. Example with the default pattern: header
                // "1.4" and catalog "1.7" both match, and "1.7" is chosen.
                if (!Regex.IsMatch(pdfVersion1, specVersions) && !Regex.IsMatch(pdfVersion2, specVersions))
                {
                    // No match found anyway
                    if (!string.IsNullOrEmpty(fallback_version))  // in any case
                    {
                        realVersion = fallback_version;
                    }
                    else
                    {
                        realVersion = pdfVersion1;
                    }
                }
                else if (!Regex.IsMatch(pdfVersion1, specVersions) && Regex.IsMatch(pdfVersion2, specVersions))
                {
                    // Second version matches
                    realVersion = pdfVersion2;   // at least 2nd chance
                }
                else if (Regex.IsMatch(pdfVersion1, specVersions) && !Regex.IsMatch(pdfVersion2, specVersions))
                {
                    // First version matches
                    realVersion = pdfVersion1;
                }
                else
                {
                    // Both match - return the higher version
                    Version v1 = new Version(pdfVersion1);
                    Version v2 = new Version(pdfVersion2);
                    // CompareTo returns 1 only when the header version is strictly greater; equal
                    // versions take the catalog value, which is the same text in that case.
                    if (v1.CompareTo(v2) == 1)
                        realVersion = pdfVersion1;
                    else
                        realVersion = pdfVersion2;
                }
            }

            // Only a document loaded by this method is closed, and any error while closing is
            // ignored.
            try
            {
                if (pdfCreated)
                    pdf.Close(modParams);
            }
            catch { }

            // report_text is resolved again after the result variable is set, so a report text
            // that refers to that variable gets the value just stored.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                Extension.SetVariable(saveResultTo, realVersion);
                reportText = Extension.GetParamResolved("report_text", actParamsResolved, modParams, false, "").Trim();
            }

            // Entries in version_list are compared as exact strings after splitting on commas, so
            // they must match the chosen version text character for character, with no extra
            // spaces.
            if (!versionList.Split(',').Contains(realVersion))
            {
                // Without report_text the finding carries the file path and the detected version;
                // with it, the custom text alone.
                if (!hideFindings && string.IsNullOrEmpty(reportText))
                    Extension.FindingPDF(activity, modIndex, pdfFile, null, false, pdfFile, realVersion);
                if (!hideFindings && !string.IsNullOrEmpty(reportText))
                    Extension.FindingPDF(activity, modIndex, pdfFile, null, false, reportText);
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    Extension.SetVariable(saveSuccessTo, "false");
            }
        }

        /// <summary>
        /// Initial view check
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport"), WorkflowExtensionExport(
            Id = "{C7E8A9D2-2288-4B07-8510-2FC6EE8BCE36}"
            , Category = "PDFIUM"
            , Subject = "Misc"
            , Check = "Initial view"
            , Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",options,allow_single_page_layout,show_ignored,check_for_document_level_javascript,hide_findings,save_result_to,report_text,save_success_to,save_error_to"
            , LicKey = "PDF"
        )]
        public void pdfium_CheckInitialView(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Checks layout, magnification and bookmarks-pane settings. The findings are picked by
            // substrings of the options parameter and by markers in the text returned from
            // pdfium_CheckMagnificationAndPageLayout.
            int modIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actParamsResolved = activity.Implementations[modIndex].ActionParameters;
            //
            string pdfFile = Extension.GetParamResolved(P_PDF, actParamsResolved, modParams, false);
            string ignoreFileListStr = Extension.GetParam(P_IGNORE_FILE_LIST, actParamsResolved, modParams);
            // options is a free-form string tested only with Contains, so several options can be
            // combined in one value.
            string options = Extension.GetParam("options", actParamsResolved, modParams);
            bool allowSinglePageLayout = Misc.BoolFromString(Extension.GetParamResolved("allow_single_page_layout", actParamsResolved, modParams, true, "false"));
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actParamsResolved, modParams, "false"));
            bool checkForDocumentLevelJavaScript = Misc.BoolFromString(Extension.GetParam("check_for_document_level_javascript", actParamsResolved, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actParamsResolved, modParams, false, "false"));
            string saveResultTo = Extension.GetParamResolved("save_result_to", actParamsResolved, modParams, false, "").Trim();
            string reportText = Extension.GetParamResolved("report_text", actParamsResolved, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actParamsResolved, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actParamsResolved, modParams, false, "").Trim();

            // Clear output variables
            if (!string.IsNullOrEmpty(saveResultTo))
                Extension.SetVariable(saveResultTo, "");

            // Check if document should be ignored
            if (pdfium_IgnoreThisDocument(activity, modIndex, true, pdfFile, ignoreFileListStr, showIgnored)
                || !pdfFile.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                // Skipped files set success to "false"; this method never sets it to "true".
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    Extension.SetVariable(saveSuccessTo, "false");
                return;
            }

            // Test runs return before the document is loaded.
            if (activity.IsTest)
                return;

            // Shared PDFEx from modParams if given, otherwise loaded here and closed at the end.
            PDFEx pdf;
            bool pdfCreated = false;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pdf = pdfium_TryLoadPDF(pdfFile, modParams);
                pdfCreated = true;
            }
            else
            {
                pdf = (PDFEx)modParams[P_PDFEX].Value;
            }

            // The error text includes the file path, and reporting follows hide_findings.
            if (pdf.PdfiumDoc == null)
            {
                // Document could not be opened
                Extension.HandleError(activity, modIndex, saveSuccessTo, saveErrorTo, !hideFindings, "Document could not be opened: " + pdfFile);
                if (!string.IsNullOrEmpty(saveErrorTo))
                    Extension.SetVariable(saveErrorTo, "Could not open document");
                return;
            }

            // The returned text carries markers that the checks below search for, such as "layout"
            // and the bracketed bookmarks-pane tags.
            string result = pdfium_CheckMagnificationAndPageLayout(pdf.PdfiumDoc, pdfFile, allowSinglePageLayout, checkForDocumentLevelJavaScript);
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                // The check result is stored first and report_text is then resolved again, so the
                // report text can include the stored value.
                Extension.SetVariable(saveResultTo, result);
                reportText = Extension.GetParamResolved("report_text", actParamsResolved, modParams, false, "").Trim();
            }

            // A layout or magnification finding needs both conditions: the check result mentions
            // "layout" and the caller asked for layout checking in options.
            if (result.Contains("layout") && options.Contains("layout"))
            {
                if (!hideFindings && string.IsNullOrEmpty(reportText))
                    Extension.FindingPDF(activity, modIndex, pdfFile, null, false, pdfFile, I18N.AddWrapper("i18n_txt_rpt_pdf_invalid_layout_or_magnification"));
                if (!hideFindings && !string.IsNullOrEmpty(reportText))
                    Extension.FindingPDF(activity, modIndex, pdfFile, null, false, reportText);
            }

            // "no_bookmarks_pane" is tested before "bookmarks_pane" because the latter is a
            // substring of the former and would otherwise match it too.
            if (options.Contains("no_bookmarks_pane"))
            {
                // Options: needs no bookmark pane
                if (result.Contains("[no_bookmarks_but_pane_visible]"))
                {
                    if (!hideFindings && string.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, modIndex, pdfFile, null, false, pdfFile, I18N.AddWrapper("i18n_txt_rpt_pdf_bookmarks_panel_visible_but_should_not"));
                    if (!hideFindings && !string.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, modIndex, pdfFile, null, false, reportText);
                }
            }
            else if (options.Contains("bookmarks_pane"))
            {
                // Reports a document whose bookmarks exist but whose bookmarks pane is not shown
                // on opening.
                if (result.Contains("[bookmarks_but_pane_not_visible]"))
                {
                    if (!hideFindings && string.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, modIndex, pdfFile, null, false, pdfFile, I18N.AddWrapper("i18n_txt_rpt_pdf_bookmarks_panel_not_visible"));
                    if (!hideFindings && !string.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, modIndex, pdfFile, null, false, reportText);
                }
            }
            else if (options.Contains("bookmarks_pane_always"))
            {
                // Uses the same marker and message as the bookmarks_pane branch above.
                if (result.Contains("[bookmarks_but_pane_not_visible]"))
                {
                    if (!hideFindings && string.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, modIndex, pdfFile, null, false, pdfFile, I18N.AddWrapper("i18n_txt_rpt_pdf_bookmarks_panel_not_visible"));
                    if (!hideFindings && !string.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, modIndex, pdfFile, null, false, reportText);
                }
            }

            // Only a document loaded here is closed; close errors are ignored.
            try
            {
                if (pdfCreated)
                    pdf.Close(modParams);
            }
            catch { }
        }


        /// <summary>
        /// Copies the layout, magnification (open action) and navigation mode values from
        /// pdfium_GetMagnificationAndPageLayout into caller-named variables. Success becomes "true"
        /// only when all three values are non-empty.
        /// </summary>
        [Export("MethodExport"), WorkflowExtensionExport(
            Id = "{E383C202-992F-42BD-AF88-765C46AA21A0}"
            , Category = "PDFIUM"
            , Subject = "Misc"
            , Check = "Get Layout and Magnification details"
            , Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",save_layout_to,save_magnification_to,show_ignored,save_navigationmode_to,save_success_to,save_error_to,report_error"
            , LicKey = "PDF"
        )]
        public void pdfium_GetLayoutAndMagnification(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose stored parameters are combined with modParams
            // below.
            int modIndex = Extension.GetActionParamsIndex(activity, modParams);

            Dictionary<string, ActionParam> actParamsResolved = activity.Implementations[modIndex].ActionParameters;
            //
            string pdfFile = Extension.GetParamResolved(P_PDF, actParamsResolved, modParams, false);
            string ignoreFileListStr = Extension.GetParam(P_IGNORE_FILE_LIST, actParamsResolved, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actParamsResolved, modParams, "false"));
            string saveLayoutTo = Extension.GetParamResolved("save_layout_to", actParamsResolved, modParams, false, "").Trim();
            string saveMagnificationTo = Extension.GetParamResolved("save_magnification_to", actParamsResolved, modParams, false, "").Trim();
            string saveNavigationmodeTo = Extension.GetParamResolved("save_navigationmode_to", actParamsResolved, modParams, false, "").Trim();
            // save_success_to is read with GetParam, unlike the other output names, which use
            // GetParamResolved.
            string saveSuccessTo = Extension.GetParam("save_success_to", actParamsResolved, modParams, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actParamsResolved, modParams, false, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actParamsResolved, modParams, false, "false"));

            // Clear output variables
            if (!string.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable(saveSuccessTo, "false");

            // Check if document should be ignored
            if (pdfium_IgnoreThisDocument(activity, modIndex, true, pdfFile, ignoreFileListStr, showIgnored))
                return;

            // Check for integrity check only applicable to PDF files
            if (!pdfFile.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            // Test runs return before any file access; success stays "false".
            if (activity.IsTest)
                return;

            // Uses the shared PDFEx when the caller supplied one, otherwise loads the file and
            // closes it afterwards.
            PDFEx pdf;
            bool pdfCreated = false;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pdf = pdfium_TryLoadPDF(pdfFile, modParams);
                pdfCreated = true;
            }
            else
            {
                pdf = (PDFEx)modParams[P_PDFEX].Value;
            }

            // An unreadable document is reported, and saveErrorTo gets a fixed text after
            // HandleError.
            if (pdf.PdfiumDoc == null)
            {
                Extension.HandleError(activity, modIndex, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfFile);
                if (!string.IsNullOrEmpty(saveErrorTo))
                    Extension.SetVariable(saveErrorTo, "Could not open document");
                return;
            }

            // The dictionary must contain the keys "layout", "openaction" and "navigationtab"; the
            // indexers below would throw KeyNotFoundException otherwise.
            Dictionary<string, string> layoutMagnification = pdfium_GetMagnificationAndPageLayout(pdf);

            if (!string.IsNullOrEmpty(saveLayoutTo)) Extension.SetVariable(saveLayoutTo, layoutMagnification["layout"]);
            // The magnification value is taken from the "openaction" entry.
            if (!string.IsNullOrEmpty(saveMagnificationTo)) Extension.SetVariable(saveMagnificationTo, layoutMagnification["openaction"]);
            if (!string.IsNullOrEmpty(saveNavigationmodeTo)) Extension.SetVariable(saveNavigationmodeTo, layoutMagnification["navigationtab"]);
            // If any of the three values is empty, success keeps the "false" set at the start,
            // even though the non-empty values have already been stored.
            if (!string.IsNullOrEmpty(layoutMagnification["layout"]) && !string.IsNullOrEmpty(layoutMagnification["openaction"]) && !string.IsNullOrEmpty(layoutMagnification["navigationtab"]))
            {
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    Extension.SetVariable(saveSuccessTo, "true");
            }

            // Only a document loaded here is closed; close errors are ignored.
            try
            {
                if (pdfCreated)
                    pdf.Close(modParams);
            }
            catch { }
        }


        /// <summary>
        /// Fast web view check
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport"), WorkflowExtensionExport(
            Id = "{1DF9EEB8-A85B-4BCF-A70D-5E901557265A}"
            , Category = "PDFIUM"
            , Subject = "Misc"
            , Check = "Fast web view"
            , Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",show_ignored,hide_findings,save_result_to,report_text,save_success_to,save_error_to"
            , LicKey = "PDF"
        )]
        public void pdfium_CheckFastWebView(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Decides whether the file is linearized (fast web view) by finding the first object
            // named in the file text and checking its /Linearized and /L entries.
            int modIndex = Extension.GetActionParamsIndex(activity, modParams);
            //
            Dictionary<string, ActionParam> actParamsResolved = activity.Implementations[modIndex].ActionParameters;
            //
            string pdfFile = Extension.GetParamResolved(P_PDF, actParamsResolved, modParams, false);
            string ignoreFileListStr = Extension.GetParam(P_IGNORE_FILE_LIST, actParamsResolved, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actParamsResolved, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actParamsResolved, modParams, false, "false"));
            string saveResultTo = Extension.GetParamResolved("save_result_to", actParamsResolved, modParams, false, "").Trim();
            string reportText = Extension.GetParamResolved("report_text", actParamsResolved, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actParamsResolved, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actParamsResolved, modParams, false, "").Trim();

            // Clear output variables
            if (!string.IsNullOrEmpty(saveResultTo))
                Extension.SetVariable(saveResultTo, "");

            // Ignored and non-.pdf files return without touching the success or result variables.
            if (pdfium_IgnoreThisDocument(activity, modIndex, true, pdfFile, ignoreFileListStr, showIgnored)
                || !pdfFile.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            // Test runs return before the file is read.
            if (activity.IsTest)
                return;

            // Shared PDFEx from modParams if given, otherwise loaded here and closed at the end.
            PDFEx pdf;
            bool pdfCreated = false;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pdf = pdfium_TryLoadPDF(pdfFile, modParams);
                pdfCreated = true;
            }
            else
            {
                pdf = (PDFEx)modParams[P_PDFEX].Value;
            }

            // The error text includes the path; reporting follows hide_findings.
            if (pdf.PdfiumDoc == null)
            {
                // Document could not be opened
                Extension.HandleError(activity, modIndex, saveSuccessTo, saveErrorTo, !hideFindings, "Document could not be opened: " + pdfFile);
                if (!string.IsNullOrEmpty(saveErrorTo))
                    Extension.SetVariable(saveErrorTo, "Could not open document");
                return;
            }

            // The check expects the object header on the third text line, after the header line
            // and the binary comment line, for example "1 0 obj". The number before the first
            // space (1) is used to fetch that object from the document.
            bool LinearizedFlag = false;
            LinearizedFlag = false;
            StreamReader reader = new StreamReader(pdfFile);
            reader.ReadLine();   // version
            reader.ReadLine();
            string objectHeader = reader.ReadLine();  // "1 0 obj"
            reader.Close();

            // Accepts a line that ends in "obj" or starts with "number number obj".
            if (objectHeader.EndsWith("obj") || Regex.IsMatch(objectHeader, @"^[0-9]+ [0-9]+ obj"))
            {
                int objectNumber = -1;
                if (int.TryParse(objectHeader.Substring(0, objectHeader.IndexOf(" ")), out objectNumber))
                {
                    // The indirect object list is built from the loaded document so that the
                    // object can be read by the number taken from the raw text.
                    PdfIndirectList indirectList = PdfIndirectList.FromPdfDocument(pdf.PdfiumDoc);
                    PdfTypeBase linearizedObj = indirectList[objectNumber];

                    if (linearizedObj.Is<PdfTypeDictionary>())
                    {
                        if (linearizedObj.As<PdfTypeDictionary>().TryGetValue("Linearized", out PdfTypeBase linearizedValue))
                        {
                            // /Linearized must be a number greater than zero before the length
                            // check is done.
                            if (linearizedValue.Is<PdfTypeNumber>() && linearizedValue.As<PdfTypeNumber>().IntValue > 0)  // not empty
                            {
                                if (linearizedObj.As<PdfTypeDictionary>().TryGetValue("L", out linearizedValue))
                                {
                                    // The file is opened again only to get its byte length, with
                                    // read sharing. /L must equal that length exactly: /L 52340
                                    // passes only for a 52340-byte file, so a file that grew after
                                    // linearization fails.
                                    using (FileStream fs = new FileStream(pdf.File, FileMode.Open, FileAccess.Read, FileShare.Read))
                                    {
                                        if (linearizedValue.Is<PdfTypeNumber>() && linearizedValue.As<PdfTypeNumber>().IntValue == fs.Length)
                                            LinearizedFlag = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // A file that is not linearized raises a finding, using the file path or the custom
            // report_text, and stores "false". The success variable is never set by this method.
            if (!LinearizedFlag)
            {
                if (!hideFindings && string.IsNullOrEmpty(reportText))
                    Extension.FindingPDF(activity, modIndex, pdfFile, null, false, pdfFile);
                if (!hideFindings && !string.IsNullOrEmpty(reportText))
                    Extension.FindingPDF(activity, modIndex, pdfFile, null, false, reportText);
                if (!string.IsNullOrEmpty(saveResultTo))
                    Extension.SetVariable(saveResultTo, "false");
            }
            else
            {
                if (!string.IsNullOrEmpty(saveResultTo))
                    Extension.SetVariable(saveResultTo, "true");
            }

            // Only a document loaded here is closed; close errors are ignored.
            try
            {
                if (pdfCreated)
                    pdf.Close(modParams);
            }
            catch { }
        }
    }
}
