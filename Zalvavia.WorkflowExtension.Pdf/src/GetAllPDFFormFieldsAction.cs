/*
 * Exports the form fields of one PDF as XML to a workflow variable, a file or both. Execute
 * applies the ignore list, marks the success variable False, then loads the PDF through the shared
 * context and sends load failures to the engine's error handler. For AcroForm documents it walks
 * each page's Annots array with the local EnumFields walker and writes one field element per
 * widget, holding its one-based page, name and value. For XFA documents the XFA dataset XML
 * replaces the result instead.
 */
namespace Zalvavia.Workflow.Extension.Pdf
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using Zalvavia.PDFiumCore;
    using Zalvavia.Workflow.Common;
    using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
    using Zalvavia.Workflow.Backbones;
    using Microsoft.Extensions.Logging;

    public class GetAllPDFFormFieldsAction : PdfiumAction, IWorkflowExtensionAction
    {
        public GetAllPDFFormFieldsAction(
            IWorkflowEngine engine,
            IBackboneManager backboneManager,
            IPdfWorkflowContext context,
            ILogger<GetAllPDFFormFieldsAction> logger)
            : base(engine, backboneManager, context, logger)
        {
        }

        public virtual string Id => ActionIds.GetAllPDFFormFields.ToString();

        public virtual string Category => "PDFIUM";

        public string Subject => "Misc";
        public string Name => "Get all PDF form fields";

        public string LicenseKey => "PDF";

        public IEnumerable<string> Parameters { get;  } = new HashSet<string>
        {
            "pdf",
            "ignore_file_list",
            "show_ignored",
            "save_to_var",
            "save_to_file",
            "save_success_to",
            "error_message",
            "hide_findings"
        };

        public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var pdfParam = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
            var ignoreFileList = parameters.GetParameter("ignore_file_list");
            var showIgnoredParam = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
            var saveToVarParam = parameters.GetParameterResolved("save_to_var").Trim();
            var saveToFileParam = parameters.GetParameterResolved("save_to_file").Trim();
            var saveSuccessParam = parameters.GetParameterResolved("save_success_to").Trim();
            // Findings are hidden when hide_findings is true or when report_error is false; for
            // example, hide_findings "false" with report_error "false" still hides them.
            var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"))
                || !_engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "true"));
            var saveErrorToParam = parameters.GetParameterResolved("save_error_to");

            // An ignored document returns before anything is written, so the success variable
            // keeps whatever value it already had.
            if (_context.IgnoreThisDocument(
                action,
                parameters.GetImplementationIndex(),
                true,
                pdfParam,
                ignoreFileList,
                showIgnoredParam,
                _logger))
            {
                return;
            }

            if (!string.IsNullOrEmpty(saveSuccessParam))
            {
                // Success is reset to False ahead of loading so that a later early return, such as
                // a failed load, leaves it False.
                _engine.SetVariable(saveSuccessParam, bool.FalseString);
            }

            PdfDocument? pdfDoc;

            try
            {
                pdfDoc = _context.LoadPdfFile(_compatMode, pdfParam);
            }
            catch (Exception ex)
            {
                // If a major error happens here that hasn't been handled by a more specific code, then handle it as a corrupted file error.
                _logger.LogError(ex, ex.Message);

                // A missing file is only logged here; any other load failure is reported as a
                // corrupted or invalid document through HandleError, which receives the success
                // and error variable names and whether to show the finding.
                if (!Common.PdfFileNotFound(ex, pdfParam))
                {
                    _engine.HandleError(
                        action,
                        saveSuccessParam,
                        saveErrorToParam,
                        !hideFindings,
                        _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                        pdfParam);
                }

                return;
            }

            // Walks an annotation or Kids array depth-first and visits only dictionaries whose
            // Subtype is Widget. Each widget's Kids are walked before the widget itself goes to f,
            // and a true result from f at any depth stops the whole walk and returns true.
            bool EnumFields(PdfArray fields, Func<PdfDictionary, bool> f)
            {
                foreach (var field in fields.GetDictionaries().Where(or => string.Equals("Widget", or.GetNameValue("Subtype"))))
                {
                    var kids = field.GetArrayValue("Kids");

                    if (kids is not null)
                    {
                        if (EnumFields(kids, f))
                        {
                            return true;
                        }
                    }

                    if (f(field))
                    {
                        return true;
                    }
                }

                return false;
            }

            using (pdfDoc)
            {
                
                var xDoc = new XmlDocument();
                xDoc.AppendChild(xDoc.CreateElement("root"));

                if (Common.IsAcroForm(pdfDoc, false))
                {
                    // Zero-based counter advanced once per page dictionary, whether or not the
                    // page has annotations, so the written page number stays aligned: the third
                    // page writes "3".
                    int pg = 0;

                    foreach (var page in pdfDoc.EnumeratePageDictionaries())
                    {
                        var annots = page.GetArrayValue("Annots");

                        if (annots is not null)
                        {
                            // The callback always returns false, so every widget the walker
                            // reaches is recorded.
                            EnumFields(annots, f =>
                            {
                                var el = xDoc.Child("field");

                                el.AppendChild(xDoc.Child("page", (pg + 1).ToString()));
                                el.AppendChild(xDoc.Child("name", GetInheritedStringValue(f, "T")));
                                el.AppendChild(xDoc.Child("value", GetInheritedStringValue(f, "V")));

                                xDoc.DocumentElement.AppendChild(el);

                                return false;
                            });
                        }

                        pg++;
                    }
                }
                else if (pdfDoc.HasXFA())
                {
                    // LoadXml discards the root element built above, so XFA output takes the shape
                    // of the dataset rather than root and field elements.
                    xDoc.LoadXml(pdfDoc.GetXfaDataSet());
                }

                // Starts true so that, when no output file is requested, success is still set True
                // at the end.
                var fileSaved = true;

                if (!string.IsNullOrEmpty(saveToFileParam))
                {
                    try
                    {
                        xDoc.Save(saveToFileParam);

                        // A file-save failure is logged and leaves success False.
                        if (!string.IsNullOrEmpty(saveSuccessParam))
                        {
                            _engine.SetVariable(saveSuccessParam, bool.TrueString);
                        }
                    }
                    catch (Exception ex)
                    {
                        fileSaved = false;
                        _logger.LogError(ex, "Error saving form fields");
                    }
                }

                if (!string.IsNullOrEmpty(saveToVarParam))
                {
                    // The variable is written even when the file save failed.
                    _engine.SetVariableWithIndirection(saveToVarParam, xDoc.OuterXml);
                }

                if (fileSaved && !string.IsNullOrEmpty(saveSuccessParam))
                {
                    _engine.SetVariable(saveSuccessParam, bool.TrueString);
                }
            }
        }

        /// <summary>
        /// Looks up key on the field, then recursively on its Parent dictionaries, and returns the
        /// first non-empty string found. For example, a widget with no T whose parent's T is "Name"
        /// yields "Name", and a chain where no dictionary has it yields an empty string.
        /// </summary>
        internal static string GetInheritedStringValue(PdfDictionary field, string key)
        {
            string str = field.GetStringValue(key);
            if (!string.IsNullOrEmpty(str))
            {
                return str;
            }
            var item = field.GetDictionaryValue("Parent");
            if (item is not null)
            {
                return GetInheritedStringValue(item, key);
            }
            return string.Empty;
        }
    }
}
