/*
 * Exposes PDF inspection steps as workflow actions that MEF discovers through their Export and
 * WorkflowExtensionExport attributes: reading the XMP metadata stream, reading one Info dictionary
 * item, testing for an AcroForm, reading a form field value, testing for XFA data and extracting
 * the XFA XML. Every action follows the same path. It resolves its parameters through the shared
 * Extension helper using the implementation index, then returns early for ignored documents, names
 * not ending in ".pdf" and test runs. It then calls LoadPDFDocument and branches on the result:
 * null, the "file not found" string, a PDFEx (the whole action is handed to the matching pdfium_
 * method of _pdfiumExtension) or a PDIDocument. Results go into workflow variables via
 * Extension.SetVariable, and the document is closed only when LoadPDFDocument set
 * bCloseAfterUsage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;
using IFilterTextReader;
using Patagames.Pdf.Enums;
using Zalvavia.YAPP;
using System.Xml;
using Zalvavia.YAPP.Tools.FontsAnalyzer;
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDF
    {
        #region Constants

        /// <summary>
        /// Category name placed on every exported action attribute in this file, grouping these
        /// actions together in the workflow catalog.
        /// </summary>
        private const string CATEGORY = "PDF";

        /// <summary>
        /// Parameter keys used both in the attribute Parameters lists, where they are joined with
        /// commas, and as lookup keys for Extension.GetParam and GetParamResolved.
        /// </summary>
        private const string P_PDF = "pdf";
        private const string P_PDIDOCUMENT = "pdidocument";
        private const string P_IGNORE_FILE_LIST = "ignore_file_list";
        private const string P_THRESHOLD = "threshold";
        private const string P_TYPE_LIST = "type_list";
        private const string P_LINK_TYPE = "link_type";

        #endregion

        #region Members

        /// <summary>
        /// MEF assigns the [Import] fields when the part is composed; the declarations themselves
        /// give them no value, so they are null before composition.
        /// </summary>
        [Import]
        private System.ComponentModel.Composition.Hosting.CompositionContainer _myCC;

        [Import]
        private IProfileData _profileData;

        [Import]
        private IWorkflowRuntimeData _runtimeData;

        [Import]
        private ILicenseData _licenseData;

        /// <summary>
        /// Shared helper that every action uses to find its parameter set, resolve parameters,
        /// write workflow variables, report errors and record findings.
        /// </summary>
        private Extension Extension = new Extension();

#pragma warning disable CS0414
        /// <summary>
        /// Instance fields, so anything added to these collections stays for the life of this
        /// extension object and is visible to the other parts of the partial class through the
        /// internal ones.
        /// </summary>
        private Dictionary<int, Queue<PDICache>> _cachedPDIDocuments = new Dictionary<int, Queue<PDICache>>();
        internal Dictionary<string, long[]> _linkTotals = new Dictionary<string, long[]>();

        internal List<string> _corruptedOrInvalidPDFs = new List<string>();
        internal Dictionary<string, List<LinkInfo>> _listHyperlinks = new Dictionary<string, List<LinkInfo>>();
        internal Dictionary<string, List<LinkInfo>> _listBookmarks = new Dictionary<string, List<LinkInfo>>();
        internal Dictionary<string, List<LinkInfo>> _listAnnotations = new Dictionary<string, List<LinkInfo>>();
        internal Dictionary<string, int> _ignoredFilesCounters = new Dictionary<string, int>();
        internal Dictionary<string, string> _ignoredFilesFilters = new Dictionary<string, string>();
        internal List<string> _examinedFiles_ev5_549 = new List<string>();
        internal int _maxBookmarkCount = -1;

        #region PDIRobot Configuration

        /// <summary>
        /// Static, so a single value is shared by every instance of this class.
        /// </summary>
        static IFilterTextReader.Job _job;

#endregion
#pragma warning restore CS0414

        /// <summary>
        /// PDFium-based counterpart; each action forwards its original activity and modParams here
        /// when LoadPDFDocument hands back a PDFEx, and the counterpart then does the whole job
        /// itself.
        /// </summary>
        private WorkflowExtension_PDFIUM _pdfiumExtension = new WorkflowExtension_PDFIUM();

        /// <summary>
        /// The declaration gives this field no initializer, so it stays null until some other code
        /// assigns it.
        /// </summary>
        private Dictionary<string, List<FontInfo>> _listFonts;

        /// <summary>
        /// Win32 LoadLibrary with an ANSI path; it returns a module handle, or IntPtr.Zero on
        /// failure, and SetLastError lets the caller read the error code through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "LoadLibrary", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpFileName);

        #endregion

        #region Logging

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>
        /// The logger.
        /// </value>
        private static ILog Logger { get; } = LogManager.GetCurrentClassLogger();

        #endregion

        #region GetPDFMetaData

        /// <summary>
        /// Retrieves the XMP metadata of a PDF document.
        /// </summary>
        /// <param name="activity">An activity instance.</param>
        /// <param name="modParams">dictionary with modifyable workflow activity params.</param>
        [Export("MethodExport"),
         WorkflowExtensionExport(Id = "{19003AB9-0390-46EF-8372-092683924DE4}",
                                             Category = CATEGORY,
             Subject = "Misc",
             Check = "Retrieve Metadata XMP from PDF document",
                       Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",show_ignored,save_value_to",
             LicKey = "PDF")]
        public void GetPDFMetaData(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects which implementation of the activity supplies ActionParameters; modParams is
            // passed to every lookup together with them.
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[index].ActionParameters;
            // The path goes through GetParamResolved, while the ignore list and show_ignored go
            // through plain GetParam, so only the former gets resolution.
            string pdf = Extension.GetParamResolved(P_PDF, actionParams, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            string saveValueTo = Extension.GetParamResolved("save_value_to", actionParams, modParams).Trim();

            // Guard order matters: the ignore check runs first so that IgnoreThisDocument can
            // report ignored files, then other extensions return silently, and test runs stop
            // before any file is opened.
            if (IgnoreThisDocument(activity, index, pdf, ignoreFileList, showIgnored)) return;
            if (!pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;
            if (activity.IsTest) return;

            // LoadPDFDocument sets this flag through ref; when it stays false, this method leaves
            // the document open at the end.
            bool bCloseAfterUsage = false;
            object nav = LoadPDFDocument(pdf, modParams, ref bCloseAfterUsage, true);
            if (nav == null)
            {
                // An unopenable document is reported with no success or error variable names and
                // with the report flag forced to true.
                Extension.HandleError(activity, index, "", "", true,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                    pdf);
                return;
            }
            // The "file not found" sentinel ends the action with nothing written.
            if (nav is string && ((String)nav).Equals("file not found")) return;

            // The PDFium path reads its own parameters from activity and modParams; the object
            // loaded here is not passed to it.
            if (nav is PDFEx)
            {
                _pdfiumExtension.pdfium_GetPDFMetaData(activity, modParams);
                return;
            }

            PDIDocument pdi = (PDIDocument)nav;

            // get XMP
            try
            {
                // Follows the document catalog to its Metadata entry, which holds the XMP stream
                // when present.
                PDObject oMetaData = pdi.Navigator.GetObject("/Catalog").GetDict().Lookup("Metadata");
                if (!oMetaData.IsNull())
                {
                    // The empty buffer is passed by ref, so GetData can replace it with an array
                    // holding the stream bytes.
                    byte[] buffer = new byte[0];

                    int offs = 0;
                    offs += oMetaData.GetStream().GetData(ref buffer, offs);

                    // The stream bytes are decoded as UTF-8; the variable is written only when
                    // save_value_to is set, and a document without Metadata leaves it untouched.
                    string xmp = Encoding.UTF8.GetString(buffer);
                    if (!string.IsNullOrEmpty(saveValueTo)) Extension.SetVariable(saveValueTo, xmp);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged with the file name and never reported to the workflow,
                // so the activity still finishes normally.
                Logger.Error(delegate (FormatMessageHandler handler) { handler("Error in MetaData detection: {0}", pdi.Filename); }, ex);
            }

            try
            {
                // Closes only a document this call owns; any exception from Close is swallowed so
                // cleanup cannot fail the action.
                if (bCloseAfterUsage) pdi.Close();
            }
            catch { }
        }

        #endregion

        #region GetPDFInfoItem

        /// <summary>
        /// Retrieves an item of the info dictionary of a PDF document.
        /// </summary>
        /// <param name="activity">An activity instance.</param>
        /// <param name="modParams">dictionary with modifyable workflow activity params.</param>
        [Export("MethodExport"),
         WorkflowExtensionExport(Id = "{B2AB86CF-54A8-44A1-91C0-D7CA6F971010}",
                                             Category = CATEGORY,
             Subject = "Misc",
             Check = "Retrieve Info dictionary item from PDF document",
              Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",show_ignored,save_value_to,metadata_item_name,save_success_to,save_error_to,report_error",
             LicKey = "PDF")]
        public void GetPDFInfoItem(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[index].ActionParameters;
            string pdf = Extension.GetParamResolved(P_PDF, actionParams, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            string saveValueTo = Extension.GetParamResolved("save_value_to", actionParams, modParams).Trim();
            string metadataItem = Extension.GetParamResolved("metadata_item_name", actionParams, modParams).Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams).Trim();
            string saveErrorsTo = Extension.GetParamResolved("save_error_to", actionParams, modParams).Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParam("report_error", actionParams, modParams, "false"));

            // Success is preset to "false" and the value to "" before any guard, so an ignored,
            // skipped or failed run leaves defined values instead of ones left over from an
            // earlier step.
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "false");

            if (!string.IsNullOrEmpty(saveValueTo)) Extension.SetVariable(saveValueTo, "");

            if (IgnoreThisDocument(activity, index, pdf, ignoreFileList, showIgnored)) return;
            if (!pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;
            if (activity.IsTest) return;

            // no metadata item name
            if (string.IsNullOrEmpty(metadataItem))
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorsTo, reportErrors,
                    "Missing metadata item name");
                return;
            }

            bool bCloseAfterUsage = false;
            object nav = LoadPDFDocument(pdf, modParams, ref bCloseAfterUsage, true);
            if (nav == null)
            {
                // HandleError receives "" for the error variable here, so the fixed text is
                // written to save_error_to directly on the next line.
                Extension.HandleError(activity, index, saveSuccessTo, "", reportErrors,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                    pdf);
                if (!string.IsNullOrEmpty(saveErrorsTo)) Extension.SetVariable(saveErrorsTo, "Could not open document");
                return;
            }
            if (nav is string && ((String)nav).Equals("file not found"))
            {
                if (!string.IsNullOrEmpty(saveErrorsTo)) Extension.SetVariable(saveErrorsTo, "Could not open document");
                return;
            }

            if (nav is PDFEx)
            {
                _pdfiumExtension.pdfium_GetPDFInfoItem(activity, modParams);
                return;
            }

            PDIDocument pdi = (PDIDocument)nav;
            string result = "";
            // Success turns true as soon as the document is open, before the item name is checked;
            // an unknown name then passes the same success variable to HandleError.
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");

            // Exact, case-sensitive match against eight names; for example "author" falls to the
            // default branch and is reported as unknown.
            switch (metadataItem)
            {
                case "Creator":
                    result = pdi.Creator;
                    break;
                case "Subject":
                    result = pdi.Subject;
                    break;
                case "Keywords":
                    result = pdi.Keywords;
                    break;
                case "Producer":
                    result = pdi.Producer;
                    break;
                case "Author":
                    result = pdi.Author;
                    break;
                case "CreationDate":
                    result = pdi.CreationDate;
                    break;
                case "ModifyDate":
                    result = pdi.ModifyDate;
                    break;
                case "Title":
                    result = pdi.Title;
                    break;
                default:
                    result = "";
                    Extension.HandleError(activity, index, saveSuccessTo, saveErrorsTo, reportErrors,
                        "Unknown metadata item name");
                    break;
            }
            // An empty or null property value is not written, so the variable keeps the "" preset.
            if (!string.IsNullOrEmpty(saveValueTo) && !string.IsNullOrEmpty(result)) Extension.SetVariable(saveValueTo, result);

            try
            {
                if (bCloseAfterUsage) pdi.Close();
            }
            catch { }
        }

        #endregion

        #region IsAcroForm

        /// <summary>
        /// Checks whether a PDF document is an AcroForm.
        /// </summary>
        /// <param name="activity">An activity instance.</param>
        /// <param name="modParams">dictionary with modifyable workflow activity params.</param>
        [Export("MethodExport"),
         WorkflowExtensionExport(Id = "{98BC3100-5602-478F-9863-766D9759BBCE}",
                                             Category = CATEGORY,
             Subject = "Misc",
             Check = "Check if document is AcroForm",
                       Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",show_ignored,save_result_to,save_success_to,report_errors,save_errors_to,without_fields",
             LicKey = "PDF")]
        public void IsAcroForm(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[index].ActionParameters;
            string pdf = Extension.GetParamResolved(P_PDF, actionParams, modParams);
            // When without_fields is true, the presence of the AcroForm entry alone counts as a
            // form.
            bool bWithoutFields = Misc.BoolFromString(Extension.GetParamResolved("without_fields", actionParams, modParams, false, "false"));
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            string saveResultTo = Extension.GetParamResolved("save_result_to", actionParams, modParams).Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams).Trim();
            string saveErrorsTo = Extension.GetParamResolved("save_errors_to", actionParams, modParams).Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved("report_errors", actionParams, modParams, "false"));

            // Both outputs start as "False", so every early return reports a negative result.
            if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, Boolean.FalseString);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, Boolean.FalseString);

            if (IgnoreThisDocument(activity, index, pdf, ignoreFileList, showIgnored)) return;
            if (!pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;
            if (activity.IsTest) return;

            PDIDocument pdi = null;
            bool bCloseAfterUsage = false;
            object nav = LoadPDFDocument(pdf, modParams, ref bCloseAfterUsage, true);
            if (nav == null)
            {
                Extension.HandleError(activity, index, saveSuccessTo, "", reportErrors,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                        pdf);
                if (!string.IsNullOrEmpty(saveErrorsTo)) Extension.SetVariable(saveErrorsTo, "Could not open document");
                return;
            }
            if (nav is string && ((String)nav).Equals("file not found"))
            {
                if (!string.IsNullOrEmpty(saveErrorsTo)) Extension.SetVariable(saveErrorsTo, "Could not open document");
                return;
            }

            if (nav is PDFEx)
            {
                _pdfiumExtension.pdfium_IsAcroForm(activity, modParams);
                return;
            }

            pdi = (PDIDocument)nav;

            try
            {
                // A document counts as a candidate only if its catalog has an AcroForm entry.
                if (!pdi.Navigator.GetObject("/Catalog/AcroForm").IsNull())
                {
                    bool bHasFields = true;
                    // When fields are required, pages are scanned until the first one with a
                    // non-empty field list; for example, with fields first on page 3 of 10, the
                    // loop stops at i = 2 and pages 4 to 10 are never read.
                    if (!bWithoutFields)
                    {
                        // check if there are form fields
                        bHasFields = false;

                        for (int i = 0; i < pdi.PageCount; i++)
                        {
                            PDIPage p = pdi.GetPage(i);
                            if (p.GetFieldInfo() != null && p.GetFieldInfo().Length > 0)
                            {
                                foreach (PDFieldInfo fi in p.GetFieldInfo())
                                {
                                    bHasFields = true;
                                    break;
                                }
                            }
                            if (bHasFields) break;
                        }
                    }

                    // The result becomes "True" only when the AcroForm entry exists and either
                    // without_fields is set or a field was found; otherwise it stays "False".
                    if (bHasFields)
                    {
                        if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, Boolean.TrueString);
                    }
                }

                // Success means the check ran to the end, so it is "True" even when the result is
                // "False".
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, Boolean.TrueString);
            }
            catch (Exception ex)
            {
                // Any exception while reading the catalog or pages is reported as a corrupted or
                // invalid document through the success and error variables.
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorsTo, reportErrors,
                    I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), ex);
            }

            try
            {
                if (bCloseAfterUsage) pdi.Close();
            }
            catch { }
        }

        #endregion

        #region GetPDFFormFieldValue

        /// <summary>
        /// Reads the value of a specific form field of a PDF document.
        /// </summary>
        /// <param name="activity">An activity instance.</param>
        /// <param name="modParams">dictionary with modifyable workflow activity params.</param>
        [Export("MethodExport"),
         WorkflowExtensionExport(Id = "{A8D38EAF-16BF-4529-8829-641EF22F0B2F}",
                                             Category = CATEGORY,
             Subject = "Misc",
             Check = "Read value from specific PDF form field",
                       Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",show_ignored,field_name,save_value_to,save_success_to,error_message,hide_findings",
             LicKey = "PDF")]
        public void GetPDFFormFieldValue(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[index].ActionParameters;
            string pdf = Extension.GetParamResolved(P_PDF, actionParams, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            // Unlike the other actions, field_name and both variable names use plain GetParam with
            // an empty default.
            string fieldName = Extension.GetParam("field_name", actionParams, modParams, "");
            string saveValueTo = Extension.GetParam("save_value_to", actionParams, modParams, "").Trim();
            string saveSuccessTo = Extension.GetParam("save_success_to", actionParams, modParams, "").Trim();
            string sErrorMessage = Extension.GetParamResolved("error_message", actionParams, modParams);
            bool bHideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, "false"));

            if (IgnoreThisDocument(activity, index, pdf, ignoreFileList, showIgnored)) return;
            if (!pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;
            if (activity.IsTest) return;

            // With no field name, success becomes "False" and a finding is recorded only when a
            // custom error_message is given and findings are not hidden.
            if (string.IsNullOrEmpty(fieldName))
            {
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, Boolean.FalseString);

                if (!string.IsNullOrEmpty(sErrorMessage) && !bHideFindings) Extension.Finding(activity, index, I18N.AddWrapper("i18n_txt_rpt_pdf_error_reading_form_field"), false, sErrorMessage);
                return;
            }

            PDIDocument pdi = null;

            bool bCloseAfterUsage = false;

            // Success is preset to "False" so every later early return and every not-found case
            // leaves it negative.
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, Boolean.FalseString);

            object nav = LoadPDFDocument(pdf, modParams, ref bCloseAfterUsage, true);
            if (nav == null)
            {
                // A document that cannot be loaded is both logged and, unless hidden, recorded as
                // a form that cannot be read.
                Logger.Error(delegate (FormatMessageHandler handler) { handler("Could not load document {0}", pdf); });
                if (!bHideFindings) Extension.Finding(activity, index, pdf, false, I18N.AddWrapper("i18n_txt_rpt_pdf_form_not_readable"));
                return;
            }
            else if (nav is string && ((String)nav).Equals("file not found"))
            {
                if (!bHideFindings) Extension.Finding(activity, index, pdf, false, I18N.AddWrapper("i18n_txt_rpt_pdf_form_not_readable"));
                return;
            }

            if (nav is PDFEx)
            {
                _pdfiumExtension.pdfium_GetPDFFormFieldValue(activity, modParams);
                return;
            }

            pdi = (PDIDocument)nav;

            bool fieldFound = false;

            bool noForm = false;

            if (pdi != null)
            {
                // check if there is XFA data

                if (HasXfaData(pdi))
                {
                    try
                    {
                        string xfaData = XfaDataSet(pdi);
                        XmlDocument xml = new XmlDocument();
                        // With no resolver, external DTDs and entities in the XFA XML are not
                        // fetched while it is parsed.
                        xml.XmlResolver = null;
                        xml.LoadXml(xfaData);
                        // noForm is set to true once the XFA XML parses; further down, a false
                        // value leads to the no-fields or not-a-form findings.
                        noForm = true;

                        XmlNode found = null;
                        try
                        {
                            // Selects the first element with that name anywhere in the XML; a name
                            // that is not valid XPath, such as one containing a space, throws, the
                            // exception is swallowed, and the field counts as not found.
                            found = xml.SelectSingleNode("//" + fieldName);
                        }
                        catch { }

                        // InnerText joins the text of all descendant nodes, so a field element
                        // with child nodes returns their combined text.
                        string result = found != null ? found.InnerText : "";

                        if (!string.IsNullOrEmpty(saveValueTo) && found != null) Extension.SetVariable(saveValueTo, result);
                        if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, found != null ? "true" : "false");

                        if (found != null) fieldFound = true;
                    }
                    catch (Exception e)
                    {
                        // Any failure to read or parse the XFA data resets noForm, so the document
                        // is then reported as having no fields or as not being a form.
                        noForm = false;
                    }
                }
                else
                {
                    // AcroForm path: noForm turns true as soon as any page has fields, names are
                    // compared exactly and case-sensitively, and the first match stops both loops.
                    for (int i = 0; i < pdi.PageCount; i++)
                    {
                        PDIPage p = pdi.GetPage(i);
                        if (p.GetFieldInfo() != null && p.GetFieldInfo().Length > 0)
                        {
                            noForm = true;
                            foreach (PDFieldInfo fi in p.GetFieldInfo())
                            {
                                if (!string.IsNullOrEmpty(fi.Name) && fi.Name.Equals(fieldName))
                                {
                                    string valueAsString = "";

                                    try
                                    {
                                        // A null PDF value becomes ""; if reading the Unicode
                                        // string throws, the value stays "" and the field still
                                        // counts as found.
                                        valueAsString = fi.Value.IsNull() ? "" : fi.Value.GetUnicodeString();
                                    }
                                    catch { }

                                    if (valueAsString == null) valueAsString = "";

                                    if (!string.IsNullOrEmpty(saveValueTo)) Extension.SetVariable(saveValueTo, valueAsString);
                                    if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, Boolean.TrueString);

                                    fieldFound = true;

                                    break;
                                }
                            }
                        }
                        if (fieldFound) break;
                    }
                }

                // No form data: an AcroForm entry with no fields gives the no-fields finding,
                // otherwise the not-a-form finding; a non-empty error_message replaces either
                // text.
                if (!noForm)
                {
                    if (!pdi.Navigator.GetObject("/Catalog/AcroForm").IsNull())
                    {
                        if (!bHideFindings) Extension.Finding(activity, index, pdf, false, string.IsNullOrEmpty(sErrorMessage) ? I18N.AddWrapper("i18n_txt_rpt_pdf_form_has_no_fields") : sErrorMessage);
                    }
                    else
                    {
                        if (!bHideFindings) Extension.Finding(activity, index, pdf, false, string.IsNullOrEmpty(sErrorMessage) ? I18N.AddWrapper("i18n_txt_rpt_pdf_not_a_form") : sErrorMessage);
                    }
                }
                else
                {
                    if (fieldFound == false)
                    {
                        // Form data exists but the field does not: the field name is appended
                        // directly to the wrapped message unless a custom error_message replaces
                        // it.
                        if (!bHideFindings) Extension.Finding(activity, index, pdf, false, string.IsNullOrEmpty(sErrorMessage) ? I18N.AddWrapper("i18n_txt_rpt_pdf_form_field_not_found") + fieldName : sErrorMessage);
                    }
                }
            }
            try
            {
                if (bCloseAfterUsage) pdi.Close();
            }
            catch { }
        }

        #endregion

        #region HasXFAData

        /// <summary>
        /// Checks whether a PDF document contains XFA data.
        /// </summary>
        /// <param name="activity">An activity instance.</param>
        /// <param name="modParams">dictionary with modifyable workflow activity params.</param>
        [Export("MethodExport"),
         WorkflowExtensionExport(Id = "{A745D3BC-0583-4AAA-88CE-14B8D8B1FD38}",
                                             Category = CATEGORY,
             Subject = "Misc",
             Check = "Checks if a document contains XFA data",
                       Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",show_ignored,save_success_to,save_result_to",
             LicKey = "PDF")]
        public void HasXFAData(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[index].ActionParameters;
            string pdf = Extension.GetParamResolved(P_PDF, actionParams, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            // Unlike the other actions, show_ignored is read here through GetParamResolved.
            bool showIgnored = Misc.BoolFromString(Extension.GetParamResolved("show_ignored", actionParams, modParams, "false"));
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams).Trim();
            string saveResultTo = Extension.GetParamResolved("save_result_to", actionParams, modParams).Trim();

            if (IgnoreThisDocument(activity, index, pdf, ignoreFileList, showIgnored)) return;
            if (!pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;
            if (activity.IsTest) return;

            // The presets come after the guards, so ignored, non-PDF and test runs leave both
            // variables untouched.
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, Boolean.FalseString);
            if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, Boolean.FalseString);

            PDIDocument pdi;
            bool bCloseAfterUsage = false;
            object nav = LoadPDFDocument(pdf, modParams, ref bCloseAfterUsage, true);
            if (nav == null)
            {
                // The report flag is false, so an unopenable file only goes through HandleError
                // with the success variable and no error variable.
                Extension.HandleError(activity, index, saveSuccessTo, "", false,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                        pdf);
                return;
            }
            if (nav is string && ((String)nav).Equals("file not found")) return;

            if (nav is PDFEx)
            {
                _pdfiumExtension.pdfium_HasXFAData(activity, modParams);
                return;
            }

            pdi = (PDIDocument)nav;

            try
            {
                // HasXfaData returns a bool, so the stored result is "True" or "False".
                if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, HasXfaData(pdi).ToString());
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, Boolean.TrueString);
            }
            catch (Exception ex)
            {
                // On an exception, success keeps its "False" preset and the failure is only
                // logged.
                Logger.Error(delegate (FormatMessageHandler handler) { handler("Could not check for XFA data in document {0}", pdf); }, ex);
            }

            try
            {
                if (bCloseAfterUsage) pdi.Close();
            }
            catch { }
        }

        #endregion

        #region GetPDFXFAData

        /// <summary>
        /// Retrieves the XFA data (xml) of a PDF document.
        /// </summary>
        /// <param name="activity">An activity instance.</param>
        /// <param name="modParams">dictionary with modifyable workflow activity params.</param>
        [Export("MethodExport"),
         WorkflowExtensionExport(Id = "{ADDEA975-3F7D-456C-8E9F-62697BE3EFFD}",
                                             Category = CATEGORY,
             Subject = "Misc",
             Check = "Retrieve XFA data (xml)",
                       Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",show_ignored,save_value_to_variable,save_value_to_file,save_success_to,save_value_as_memory_xml",
             LicKey = "PDF")]
        public void GetPDFXFAData(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[index].ActionParameters;
            string pdf = Extension.GetParamResolved(P_PDF, actionParams, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParamResolved("show_ignored", actionParams, modParams, "false"));
            string saveValueToVariable = Extension.GetParamResolved("save_value_to_variable", actionParams, modParams).Trim();
            // The file path is not trimmed, unlike the variable names.
            string saveValueToFile = Extension.GetParamResolved("save_value_to_file", actionParams, modParams);
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams).Trim();
            bool saveValueAsMemoryXml = Misc.BoolFromString(Extension.GetParamResolved("save_value_as_memory_xml", actionParams, modParams, "false"));

            if (IgnoreThisDocument(activity, index, pdf, ignoreFileList, showIgnored)) return;
            if (!pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;
            if (activity.IsTest) return;

            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, Boolean.FalseString);
            // The value variable is cleared up front so a failed extraction leaves it empty.
            if (!string.IsNullOrEmpty(saveValueToVariable)) Extension.SetVariable(saveValueToVariable, "");

            PDIDocument pdi;
            bool bCloseAfterUsage = false;
            object nav = LoadPDFDocument(pdf, modParams, ref bCloseAfterUsage, true);
            if (nav == null)
            {
                Extension.HandleError(activity, index, saveSuccessTo, "", false,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                        pdf);
                return;
            }
            if (nav is string && ((String)nav).Equals("file not found")) return;

            if (nav is PDFEx)
            {
                _pdfiumExtension.pdfium_GetPDFXFAData(activity, modParams);
                return;
            }

            pdi = (PDIDocument)nav;

            string result = null;

            try
            {
                // If XfaDataSet throws, result stays null, so no variable or file is written and
                // success keeps "False".
                result = XfaDataSet(pdi);
            }
            catch (Exception ex)
            {
                Logger.Error(delegate (FormatMessageHandler handler) { handler("Could not retrieve XFA data from document {0}", pdf); }, ex);
            }

            if (!string.IsNullOrEmpty(result))
            {
                if (!string.IsNullOrEmpty(saveValueToVariable))
                {
                    // Memory-XML mode writes three variables; for a name "x": x_pointer holds the
                    // XML, x holds the text "x_pointer", and x_ holds the XML again.
                    if (saveValueAsMemoryXml)
                    {
                        Extension.SetVariable(saveValueToVariable + "_pointer", result);
                        Extension.SetVariable(saveValueToVariable, saveValueToVariable + "_pointer");
                        Extension.SetVariable(saveValueToVariable + "_", result);
                    }
                    else
                        Extension.SetVariable(saveValueToVariable, result);
                }
                // Success is set before the file write, so a write failure still leaves success
                // "True".
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, Boolean.TrueString);

                if (!string.IsNullOrEmpty(saveValueToFile))
                {
                    try
                    {
                        // The single-argument StreamWriter constructor creates or overwrites the
                        // file and writes UTF-8; write errors are only logged.
                        StreamWriter streamWriter = new StreamWriter(saveValueToFile);
                        streamWriter.Write(result);
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(delegate (FormatMessageHandler handler) { handler("Error wrting to file {0}", saveValueToFile); }, ex);
                    }
                }
            }

            // As in the other actions, only an owned document is closed, and a failing Close is
            // ignored.
            try
            {
                if (bCloseAfterUsage) pdi.Close();
            }
            catch { }
        }

        #endregion
    }

}
