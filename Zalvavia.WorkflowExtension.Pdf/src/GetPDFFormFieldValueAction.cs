/*
 * Reads the value of one named form field from a PDF into a workflow variable, and adds a finding
 * when the field, or any form, is missing. Execute resolves the parameters, marks success false,
 * lets the context skip ignored documents, then loads and later disposes the document. XFA
 * documents are searched in their XML dataset. AcroForm documents have each page's widget
 * annotations walked by the recursive EnumFields helper, with HasStringValue resolving keys
 * through the Parent chain. The flags isForm and isOK, set in either branch, choose the closing
 * finding.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Zalvavia.Workflow.Extension.Pdf
{
    public class GetPDFFormFieldValueAction : PdfiumAction, IWorkflowExtensionAction
    {
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            PdfiumActionParameters.PDF,
            PdfiumActionParameters.IGNORE_FILE_LIST,
            PdfiumActionParameters.SHOW_IGNORED,
            PdfiumActionParameters.FIELD_NAME,
            PdfiumActionParameters.SAVE_VALUE_TO,
            PdfiumActionParameters.SAVE_SUCCESS_TO,
            PdfiumActionParameters.ERROR_MESSAGE,
            PdfiumActionParameters.HIDE_FINDINGS,
        };

        public virtual string Id => ActionIds.GetPDFFormFieldValue.ToString();

        public virtual string Category => "PDFIUM";

        public string Subject => "Misc";

        public string Name => "Read value from specific PDF form field";

        public string LicenseKey => "PDF";

        public GetPDFFormFieldValueAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<GetPDFFormFieldValueAction> logger) :
            base(engine, backboneManager, context, logger)
        {
        }

        public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // Enumerate all form fields, including nested ones under a field definition
            // and call the given function f.
            bool EnumFields(PdfArray fields, Func<PdfDictionary, bool> f)
            {
                // Only dictionaries whose SUBTYPE entry is the name Widget are visited, at every
                // level. Kids are offered to f before their parent. The first true from f is
                // passed up through every recursion level and ends the whole walk.
                foreach (var field in fields.GetDictionaries().Where(d => string.Equals("Widget", d.GetNameValue(WorkflowConstants.SUBTYPE))))
                {
                    var kids = field.GetArrayValue("Kids");
                    if (kids != null)
                    {
                        if (EnumFields(kids, f))
                            return true;
                    }
                    if (f(field))
                        return true;
                }
                return false;
            }

            var pdfFile = parameters.GetParameterResolvedEx(PdfiumActionParameters.PDF, false) ?? string.Empty;
            var ignoreFileList = parameters.GetParameter(PdfiumActionParameters.IGNORE_FILE_LIST);
            var showIgnored = _engine.BoolFromString(parameters.GetParameter(PdfiumActionParameters.SHOW_IGNORED, "false"));
            var fieldName = parameters.GetParameter(PdfiumActionParameters.FIELD_NAME, string.Empty);
            var saveValueTo = parameters.GetParameter(PdfiumActionParameters.SAVE_VALUE_TO, string.Empty)?.Trim();
            var saveSuccessTo = parameters.GetParameter(PdfiumActionParameters.SAVE_SUCCESS_TO, string.Empty)?.Trim();
            var errorMessage = parameters.GetParameterResolved(PdfiumActionParameters.ERROR_MESSAGE, false, string.Empty);
            var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved(PdfiumActionParameters.HIDE_FINDINGS, false, "false"));
            var saveErrorTo = parameters.GetParameterResolved(PdfiumActionParameters.SAVE_ERROR_TO, false, string.Empty);

            // Success starts as false so every early return below leaves it false; only a found
            // field sets it to true.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, bool.FalseString);

            if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFile, ignoreFileList, showIgnored, _logger))
            {
                return;
            }

            // An empty field name ends the action before loading, and adds a finding only when a
            // custom error message was given and findings are not hidden.
            if (string.IsNullOrEmpty(fieldName))
            {
                // Return false, this is enough reporting for that
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable(saveSuccessTo, bool.FalseString);
                if (!string.IsNullOrEmpty(errorMessage) && !hideFindings)
                {
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper(WorkflowConstants.I18N_TXT_RPT_PDF_ERROR_READING_FORM_FIELD), false, false, false, errorMessage);
                }
                return;
            }

            PdfDocument document;
            try
            {
                document = _context.LoadPdfFile(_compatMode, pdfFile, null, null);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                // When Common.PdfFileNotFound returns true the failure is only logged; otherwise
                // HandleError gets the success and error variable names and the localized
                // corrupt-file text.
                if (!Common.PdfFileNotFound(ex, pdfFile))
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, !hideFindings, _engine.Localization.AddWrapperWithDefault(WorkflowConstants.I18N_TXT_RPT_PDF_CORRUPTED_OR_INVALID, "Document(s) could not be opened"), pdfFile);
                return;
            }

            using (document)
            {
                // isForm records that there was something to search (an XFA dataset or at least
                // one widget); isOK records that the named field was found.
                bool isOK = false;
                bool isForm = false;

                // Check if it uses the XFA type of forms
                if (document.HasXFA())
                {
                    var xfaData = new XmlDocument();
                    xfaData.LoadXml(document.GetXfaDataSet());
                    isForm = true;
                    // The name is appended to an XPath descendant search, so the first element
                    // with that name anywhere in the dataset is used, and a name such as
                    // address/city is read as a path.
                    var xfaForm = xfaData.SelectSingleNode("//" + fieldName);
                    if (isOK = xfaForm != null)
                    {
                        // InnerText joins the text of all descendants, so a matching element with
                        // child elements yields their texts run together.
                        var fieldValue = xfaForm?.InnerText ?? string.Empty;
                        if (!string.IsNullOrEmpty(saveValueTo))
                            _engine.SetVariable(saveValueTo, fieldValue);
                    }
                    if (!string.IsNullOrEmpty(saveSuccessTo))
                        _engine.SetVariable(saveSuccessTo, isOK ? "true" : "false");
                }
                else if (Common.IsAcroForm(document, false))
                {
                    // Pages are scanned in order and the loop stops after the first page holding
                    // the field, so a name repeated on several pages is read from its first
                    // occurrence.
                    foreach (var page in document.EnumeratePageDictionaries())
                    {
                        var annots = page.GetArrayValue("Annots");
                        if (annots == null) continue;

                        EnumFields(annots, field =>
                        {
                            // Set for any widget visited, matching or not, so a form whose widgets
                            // lack the name ends in the field-not-found finding.
                            isForm = true;
                            // T is resolved through Parent: a kid with no T under a parent whose T
                            // is Total matches fieldName Total. Only the nearest non-empty T is
                            // compared, not a dotted full name.
                            if (string.Equals(HasStringValue(field, "T"), fieldName)) 
                            {
                                var fieldValue = HasStringValue(field, "V");

                                isOK = true;
                                if (!string.IsNullOrEmpty(saveValueTo))
                                    _engine.SetVariable(saveValueTo, fieldValue);
                                if (!string.IsNullOrEmpty(saveSuccessTo))
                                    _engine.SetVariable(saveSuccessTo, bool.TrueString);
                                return true;
                            }
                            return false;
                        });
                        if (isOK) break;
                    }
                }

                // Check if the document has at least a forms dictionary.
                if (!isForm)
                {
                    // With no form data found, a second Common.IsAcroForm call, passing true,
                    // chooses between the no-fields and not-a-form findings; a custom error
                    // message replaces either text.
                    if (Common.IsAcroForm(document, true))
                    {
                        if (!hideFindings)
                            _engine.Reporting.AddFinding(action, null, null, pdfFile, false, false, false, string.IsNullOrEmpty(errorMessage) ? _engine.Localization.AddWrapper(WorkflowConstants.I18N_TXT_RPT_PDF_FORM_HAS_NO_FIELDS) : errorMessage);
                    }
                    else if (!hideFindings)
                        _engine.Reporting.AddFinding(action, null, null, pdfFile, false, false, false, string.IsNullOrEmpty(errorMessage) ? _engine.Localization.AddWrapper(WorkflowConstants.I18N_TXT_RPT_PDF_NOT_A_FORM) : errorMessage);
                }
                else if (!isOK && !hideFindings)
                {
                    // The default text gets the field name appended directly; a custom error
                    // message replaces it whole.
                    _engine.Reporting.AddFinding(action, null, null, pdfFile, false, false, false, string.IsNullOrEmpty(errorMessage) ? _engine.Localization.AddWrapper(WorkflowConstants.I18N_TXT_RPT_PDF_FORM_FIELD_NOT_FOUND) + fieldName : errorMessage);
                }
            }
        }

        /// <summary>
        /// Returns the first non-empty string under key, checking the field and then each ancestor,
        /// so a V on the parent serves a kid without one. It returns an empty string once a level
        /// has no Parent.
        /// </summary>
        internal static string HasStringValue(PdfDictionary field, string key)
        {
            var val = field.GetStringValue(key);
            if (!string.IsNullOrEmpty(val))
            {
                return val;
            }

            var parent = field.GetDictionaryValue("Parent");
            if (parent == null)
            {
                return string.Empty;
            }

            return HasStringValue(parent, key);
        }
    }
}
