/*
 * Writes one formatted run of text into the rich-text content of an Excel cell. The run is
 * appended at the end, inserted at a given position, or put in place of the run at that position.
 * Execute reads the parameters up front, sets the success variable and resolves the target cell
 * through the document manager. It then builds a RichTextSegment that holds the text and font
 * settings. The library call that adds the text returns the new rich-text entry, and the segment's
 * MergeInto is applied to that entry. Every failure goes to the engine's HandleError, and Execute
 * returns without throwing.
 */
using System;
using System.Collections.Generic;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    /// <summary>
    /// Adds or sets a cell segment of an Excel spreadsheet document.
    /// </summary>
    public class AddSetCellSegmentAction : IWorkflowExtensionAction
    {
        /// <summary>
        /// The engine converts parameter text, sets variables and reports errors, while the
        /// document manager resolves the cell whose rich text is changed.
        /// </summary>
        private readonly IWorkflowEngine _engine;
        private readonly IDocumentManager _documentManager;

        /// <summary>
        /// Gets a list of all parameters supported by this extension action.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string> {
                "save_error_to",
                "save_success_to",
                "report_error",
                "file_path",
                "column",
                "row",
                "worksheet",
                "address",
                "index",
                "preserve_spaces",
                "font_name",
                "is_bold",
                "font_color",
                "is_italic",
                "is_underlined",
                "is_strikethrough",
                "font_size",
                "vertical_alignment",
                "text",
                "mode"
            };

        /// <summary>
        /// Initializes a new instance of <see cref="AddSetCellSegmentAction" />.
        /// </summary>
        /// <param name="engine">An instance of <see cref="IWorkflowEngine" />.</param>
        /// <param name="documentManager">An instance of <see cref="IDocumentManager" />.</param>
        public AddSetCellSegmentAction(IWorkflowEngine engine, IDocumentManager documentManager)
        {
            _engine = engine;
            _documentManager = documentManager;
        }

        /// <summary>
        /// Gets the unique ID of this action.
        /// </summary>
        public string Id => ActionIds.AddSetCellSegment.ToString();

        /// <summary>
        /// Gets the category of this action.
        /// </summary>
        public string Category => "Office Documents";

        /// <summary>
        /// Gets the subject of this action.
        /// </summary>
        public string Subject => "Excel spreadsheet documents";

        /// <summary>
        /// Gets the name of this action.
        /// </summary>
        public string Name => "Add/Set Cell Segment";

        /// <summary>
        /// Gets the license key of this action.
        /// </summary>
        public string LicenseKey => "General";

        /// <summary>
        /// Executes this instance of <see cref="AddSetCellSegmentAction"/>.
        /// </summary>
        /// <param name="action">An instance of <see cref="IWorkflowAction"/>.</param>
        /// <param name="parameters">An instance of <see cref="IActionParameters"/>.</param>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string errorCode = parameters.GetParameterResolved("save_error_to");
            string successCode = parameters.GetParameterResolved("save_success_to");
            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false"));
            // Mode defaults to append, which is the only mode that does not read the index
            // parameter.
            string mode = parameters.GetParameterResolved("mode", defaultValue: "append");
            // Defaults to true, and the flag becomes the string "preserve" or "default" that is
            // stored on the segment.
            bool preserveWhitespaces = _engine.BoolFromString(parameters.GetParameterResolved("preserve_spaces", defaultValue: "true"));
            string index = parameters.GetParameterResolved("index");
            string fontName = parameters.GetParameterResolved("font_name");
            bool isBold = _engine.BoolFromString(parameters.GetParameterResolved("is_bold", defaultValue: "FF000000"));
            string fontColor = parameters.GetParameterResolved("font_color");
            bool isItalic = _engine.BoolFromString(parameters.GetParameterResolved("is_italic", defaultValue: "false"));
            bool isUnderlined = _engine.BoolFromString(parameters.GetParameterResolved("is_underlined", defaultValue: "false"));
            bool isStrikethrough = _engine.BoolFromString(parameters.GetParameterResolved("is_strikethrough", defaultValue: "false"));
            // The font size is kept as text here and parsed inside the try block below, so a bad
            // value is reported rather than thrown.
            string size = parameters.GetParameterResolved("font_size", defaultValue: "11");
            string verticalAlignment = parameters.GetParameterResolved("vertical_alignment", defaultValue: "None");
            string text = parameters.GetParameterResolved("text");

            // Set before any work starts, and each failure path below passes the same variable
            // name to HandleError.
            if (!string.IsNullOrEmpty(successCode))
                _engine.SetVariable(successCode, true);

            ExcelRange targetCell;
            try {
                // The document manager resolves the file, worksheet and cell from the full
                // parameter set. Its exceptions are reported with their own message, and no text
                // is written.
                targetCell = _documentManager.GetAddressedCells(parameters);
            } catch (Exception e) {
                _engine.HandleError(
                        action: action,
                        saveSuccessTo: successCode,
                        saveErrorTo: errorCode,
                        reportError: reportError,
                        subject: string.Empty,
                        wrappedErrorText: e.Message,
                        exc: e
                    );
                return;
            }

            try {
                // float.Parse uses the current culture's number format, so "10.5" parses only
                // where the period is the decimal separator. A failure is caught by the outer
                // catch.
                float asFloat = float.Parse(size);
                // Matching is case-sensitive and happens before the cell is touched, so an unknown
                // value such as "middle" leaves the cell unchanged.
                if (!Enum.TryParse(verticalAlignment, out ExcelVerticalAlignmentFont excelVerticalAlignment)) {
                    _engine.HandleError(
                            action: action,
                            saveSuccessTo: successCode,
                            saveErrorTo: errorCode,
                            reportError: reportError,
                            subject: string.Empty,
                            wrappedErrorText: _engine.Localization.AddWrapperWithDefault("i18n_office_error_unknown_vertical_alignment", "The vertical alignment \"{0}\" is unknown", verticalAlignment)
                        );
                    return;
                }

                // Only the text is passed to the library calls below, and the other properties
                // stay on the segment until MergeInto uses them.
                RichTextSegment richSegment = new RichTextSegment {
                    PreserveSpaces = preserveWhitespaces ? "preserve" : "default",
                    FontName = fontName,
                    IsBold = isBold,
                    FontColor = fontColor,
                    IsItalic = isItalic,
                    IsUnderlined = isUnderlined,
                    IsStrikethrough = isStrikethrough,
                    FontSize = asFloat,
                    VerticalAlignment = excelVerticalAlignment,
                    Text = text
                };
                ExcelRichText targetText;
                // Mode names are compared with case ignored, so "Append" or "INSERT" select the
                // same branches as their lowercase forms.
                if ("append".Equals(mode, StringComparison.InvariantCultureIgnoreCase)) {
                    targetText = targetCell.RichText.Add(richSegment.Text);
                } else {
                    // The index is parsed before the mode is checked. So with an unknown mode and
                    // a missing or non-numeric index, the parse exception is reported instead of
                    // the unknown-mode message. int.Parse throws on null as well as on empty text.
                    int selectedIndex = int.Parse(index!);

                    if ("insert".Equals(mode, StringComparison.InvariantCultureIgnoreCase)) {
                        targetText = targetCell.RichText.Insert(selectedIndex, richSegment.Text);
                    } else if ("replace".Equals(mode, StringComparison.InvariantCultureIgnoreCase)) {
                        // Replace removes and then inserts at the same index, so the new run takes
                        // the old one's place. For example, runs [A, B, C] with index 1 become [A,
                        // C] and then [A, X, C].
                        targetCell.RichText.RemoveAt(selectedIndex);
                        targetText = targetCell.RichText.Insert(selectedIndex, richSegment.Text);
                    } else {
                        // Reached for any mode other than the three known ones, and only after the
                        // index parsed successfully. Nothing has been written to the cell at this
                        // point.
                        _engine.HandleError(
                                action: action,
                                saveSuccessTo: successCode,
                                saveErrorTo: errorCode,
                                reportError: reportError,
                                subject: string.Empty,
                                wrappedErrorText: _engine.Localization.AddWrapperWithDefault("i18n_office_error_unknown_mode", "The mode \"{0}\" is unknown", mode)
                            );
                        return;
                    }
                }

                // MergeInto receives the entry just returned by Add or Insert, together with the
                // engine's localization.
                richSegment.MergeInto(targetText, _engine.Localization);
            } catch (Exception e) {
                // Catches parse failures of the size and index and any library exception, and
                // reports each with the exception's own message.
                _engine.HandleError(
                        action: action,
                        saveSuccessTo: successCode,
                        saveErrorTo: errorCode,
                        reportError: reportError,
                        subject: string.Empty,
                        wrappedErrorText: e.Message,
                        exc: e
                    );
            }
        }
    }
}
