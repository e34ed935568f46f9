/*
 * Places a picture file into an Excel worksheet, anchored at the top-left corner of a cell picked
 * from the action's parameters, and can then resize it and give it a border. Execute reads all
 * parameters first, sets the success variable, asks the document manager for the target cell, and
 * then changes that worksheet's drawings. Any failure is passed to the engine's HandleError with
 * the same success and error variable names, and Execute then returns without throwing. Failures
 * include resolving the cell, library errors and bad size or border values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Style;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    /// <summary>
    /// Adds an image to a specific cell of an Excel spreadsheet document.
    /// </summary>
    public class AddImageAction : IWorkflowExtensionAction
    {
        /// <summary>
        /// Supplies BoolFromString, SetVariable, HandleError and localization, while the document
        /// manager resolves the workbook cell that gets edited.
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
                "image_path",
                "worksheet",
                "address",
                "row",
                "column",
                "hyperlink",
                "size_width",
                "size_height",
                "border_color",
                "border_style",
                "border_width",
                "image_id"
            };

        /// <summary>
        /// Initializes a new instance of <see cref="AddImageAction" />.
        /// </summary>
        /// <param name="engine">An instance of <see cref="IWorkflowEngine" />.</param>
        /// <param name="documentManager">An instance of <see cref="IDocumentManager" />.</param>
        public AddImageAction(IWorkflowEngine engine, IDocumentManager documentManager)
        {
            _engine = engine;
            _documentManager = documentManager;
        }

        /// <summary>
        /// Gets the unique ID of this action.
        /// </summary>
        public string Id => ActionIds.AddImage.ToString();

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
        public string Name => "Add Image";

        /// <summary>
        /// Gets the license key of this action.
        /// </summary>
        public string LicenseKey => "General";

        /// <summary>
        /// Executes this instance of <see cref="AddImageAction"/>.
        /// </summary>
        /// <param name="action">An instance of <see cref="IWorkflowAction"/>.</param>
        /// <param name="parameters">An instance of <see cref="IActionParameters"/>.</param>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string imagePath = parameters.GetParameterResolved("image_path");
            string hyperlinkAddress = parameters.GetParameterResolved("hyperlink");
            string width = parameters.GetParameterResolved("size_width");
            string height = parameters.GetParameterResolved("size_height");
            string borderStyle = parameters.GetParameterResolved("border_style");
            string borderColorName = parameters.GetParameterResolved("border_color");
            string borderWidth = parameters.GetParameterResolved("border_width");
            string imageId = parameters.GetParameterResolved("image_id");
            string errorCode = parameters.GetParameterResolved("save_error_to");
            string successCode = parameters.GetParameterResolved("save_success_to");
            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false"));

            // The success variable is set before any work starts, and each failure path below
            // passes the same variable name to HandleError.
            if (!string.IsNullOrEmpty(successCode))
                _engine.SetVariable(successCode, true);

            ExcelRange targetCell;
            try {
                // The whole parameter set is passed on, so the document manager decides which
                // file, worksheet and cell are addressed. Any exception it raises is reported with
                // its own message, and no picture is added.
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
                // An empty hyperlink gives no link. A non-empty value that the Uri constructor
                // cannot parse as an absolute URI makes it throw, and the outer catch reports
                // that.
                ExcelPicture picture = targetCell.Worksheet
                        .Drawings
                        .AddPicture(imageId, new FileInfo(imagePath), string.IsNullOrEmpty(hyperlinkAddress) ? null : new Uri(hyperlinkAddress));
                // SetPosition takes zero-based row and column indexes while ExcelRange addresses
                // are one-based, hence the minus one. For cell B3, Start.Row 3 and Start.Column 2
                // become SetPosition(2, 0, 1, 0), and the zero offsets put the picture flush at
                // the cell's top-left corner.
                picture.SetPosition(targetCell.Start.Row - 1, 0, targetCell.Start.Column - 1, 0);

                // The size changes only when both width and height are given. If either one is
                // missing, the picture keeps the size the library gave it.
                if (!string.IsNullOrEmpty(width) && !string.IsNullOrEmpty(height)) {
                    int widthInt;
                    int heightInt;

                    try {
                        // A non-numeric value such as "120px" ends up in this catch. The picture
                        // has already been added, so it stays in the worksheet at its default size
                        // while the error is reported.
                        widthInt = int.Parse(width);
                        heightInt = int.Parse(height);
                    } catch (Exception e) {
                        _engine.HandleError(
                                action: action,
                                saveSuccessTo: successCode,
                                saveErrorTo: errorCode,
                                reportError: reportError,
                                subject: string.Empty,
                                wrappedErrorText: "Unable to convert the width and height to an integer.",
                                exc: e
                            );
                        return;
                    }

                    picture.SetSize(widthInt, heightInt);
                }

                if (!string.IsNullOrEmpty(borderStyle)) {
                    // Enum.TryParse is case-sensitive here and also accepts a numeric string. An
                    // unknown name is reported, and the picture stays in place without a border.
                    if (!Enum.TryParse(borderStyle, out eLineStyle style)) {
                        _engine.HandleError(
                                action: action,
                                saveSuccessTo: successCode,
                                saveErrorTo: errorCode,
                                reportError: reportError,
                                subject: string.Empty,
                                wrappedErrorText: _engine.Localization.AddWrapperWithDefault("i18n_office_error_unknown_border_style", "The border style \"{0}\" is not valid", borderStyle)
                            );
                        return;
                    }

                    picture.Border.LineStyle = style;
                    // Black is passed to the conversion helper as the fallback colour.
                    picture.Border.Fill.Color = borderColorName.ToSystemDrawingColor(Color.Black, _engine.Localization);
                    // A border width that is missing or not an integer is skipped without an
                    // error, so the library's default border width stays.
                    if (!string.IsNullOrEmpty(borderWidth) && int.TryParse(borderWidth, out int asInt))
                        picture.Border.Width = asInt;
                }
            } catch (Exception e) {
                // Catches library failures that occur after the cell was resolved, including those
                // from AddPicture, the Uri constructor and SetSize, and reports each with the
                // exception's own message.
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
