/*
 * Applies formatting to the cells addressed by the action's parameters: fill and font colour,
 * borders, horizontal alignment, number format, column width, row height and text wrapping. Each
 * setting is applied only when its parameter is non-empty, in that fixed order, directly on the
 * range as it goes. A setting that fails validation is reported through HandleError and the method
 * returns. Exceptions from colour parsing or the border style reach the outer catch. In both cases
 * the settings already applied stay in place.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Collections.Generic;
using System.Drawing;
using System;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public class SetCellStyleAction : IWorkflowExtensionAction
    {
        readonly IWorkflowEngine _engine;
        private readonly IDocumentManager _documentManager;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "save_error_to",
            "save_success_to",
            "report_error",
            "file_path",
            "column",
            "row",
            "worksheet",
            "address",
            "background_color",
            "font_color",
            "border_style",
            "border_color",
            "border",
            "border_diagonal_draw_up",
            "border_diagonal_draw_down",
            "horizontal_alignment",
            "number_format",
            "size_width",
            "size_height",
            "wrap_text"
        };

        public SetCellStyleAction(IWorkflowEngine engine, IDocumentManager documentManager)
        {
            _engine = engine;
            _documentManager = documentManager;
        }

        public string Id => ActionIds.SetCellStyle.ToString();

        public string Category => "Office Documents";

        public string Subject => "Excel spreadsheet documents";

        public string Name => "Set Cell Style";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var saveErrorTo = parameters.GetParameterResolved("save_error_to");
            var saveSuccessTo = parameters.GetParameterResolved("save_success_to");
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            var backgroundColor = parameters.GetParameterResolved("background_color");
            var fontColor = parameters.GetParameterResolved("font_color");
            var borderStyle = parameters.GetParameterResolved("border_style");
            var borderColor = parameters.GetParameterResolved("border_color");
            var border = parameters.GetParameterResolved("border");
            // The diagonal flags are only read when border is "diagonal"; for every other border
            // they have no effect.
            var borderDiagonalDrawUp = _engine.BoolFromString(parameters.GetParameterResolved("border_diagonal_draw_up", false, "false"));
            var borderDiagonalDrawDown = _engine.BoolFromString(parameters.GetParameterResolved("border_diagonal_draw_down", false, "false"));
            var horizontalAlignment = parameters.GetParameterResolved("horizontal_alignment");
            var numberFormat = parameters.GetParameterResolved("number_format");
            var sizeWidth = parameters.GetParameterResolved("size_width");
            var sizeHeight = parameters.GetParameterResolved("size_height");
            var wrapText = parameters.GetParameterResolved("wrap_text");

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, true);
            }

            ExcelRange ranges;

            try
            {
                // Addressing parameters are not read here; the document manager takes them from
                // the parameter set.
                ranges = _documentManager.GetAddressedCells(parameters);
            }
            catch (Exception exception)
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, exception.Message, exception);
                return;
            }

            try
            {
                if (!string.IsNullOrEmpty(backgroundColor))
                {
                    // The existing fill colour is parsed as the fallback. Because backgroundColor
                    // is non-empty here, that fallback is never returned, but it is still
                    // evaluated, so an unreadable existing value also reaches the outer catch.
                    var color = backgroundColor.ToSystemDrawingColor(ranges.Style.Fill.BackgroundColor.Rgb.ToSystemDrawingColor(Color.White, _engine.Localization), _engine.Localization);

                    // EPPlus refuses a background colour while the pattern type is None, so the
                    // solid pattern is set first.
                    ranges.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    ranges.Style.Fill.BackgroundColor.SetColor(color);
                }

                if (!string.IsNullOrEmpty(fontColor))
                {
                    // Same pattern as the fill: the current font colour, or black, is the fallback
                    // and is evaluated even though it goes unused.
                    ranges.Style.Font.Color.SetColor(fontColor.ToSystemDrawingColor(ranges.Style.Font.Color.Rgb.ToSystemDrawingColor(Color.Black, _engine.Localization), _engine.Localization));
                }

                // A border is changed when either a style or a colour is given; the one left out
                // defaults to Medium or black.
                bool changeBorder = false;
                ExcelBorderStyle excelBorderStyle = ExcelBorderStyle.Medium;
                
                if (!string.IsNullOrEmpty(borderStyle))
                {
                    changeBorder = true;
                    // This overload is case-sensitive, so "Thin" parses but "thin" does not;
                    // numeric text such as "1" is also accepted as an enum value.
                    if (!Enum.TryParse(borderStyle, out excelBorderStyle))
                    {
                        // Thrown rather than handled here, so the outer catch reports it with this
                        // message.
                        throw new ArgumentException(string.Format(_engine.Localization.GetWithDefault("i18n_office_error_unknown_border_style", "The border style \"{0}\" is not valid"), borderStyle), "border_style");
                    }
                }

                var excelBorderColor = Color.Black;
                if (!string.IsNullOrEmpty(borderColor))
                {
                    changeBorder = true;
                    excelBorderColor = borderColor.ToSystemDrawingColor(Color.Black, _engine.Localization);
                }

                if (changeBorder)
                {
                    // With no side named, the style and colour outline the whole range rather than
                    // each cell.
                    if (string.IsNullOrEmpty(border))
                    {
                        ranges.Style.Border.BorderAround(excelBorderStyle, excelBorderColor);
                    }
                    else
                    {
                        // Side names are compared after lower-casing, so "Top" and "TOP" both
                        // work.
                        switch (border.ToLower())
                        {
                            case "top":
                                ranges.Style.Border.Top.Style = excelBorderStyle;
                                ranges.Style.Border.Top.Color.SetColor(excelBorderColor);
                                break;
                            case "right":
                                ranges.Style.Border.Right.Style = excelBorderStyle;
                                ranges.Style.Border.Right.Color.SetColor(excelBorderColor);
                                break;
                            case "bottom":
                                ranges.Style.Border.Bottom.Style = excelBorderStyle;
                                ranges.Style.Border.Bottom.Color.SetColor(excelBorderColor);
                                break;
                            case "left":
                                ranges.Style.Border.Left.Style = excelBorderStyle;
                                ranges.Style.Border.Left.Color.SetColor(excelBorderColor);
                                break;
                            case "diagonal":
                                ranges.Style.Border.Diagonal.Style = excelBorderStyle;
                                ranges.Style.Border.Diagonal.Color.SetColor(excelBorderColor);
                                ranges.Style.Border.DiagonalUp = borderDiagonalDrawUp;
                                ranges.Style.Border.DiagonalDown = borderDiagonalDrawDown;
                                break;
                            default:
                                // An unknown side stops the action here, so alignment, number
                                // format, sizes and wrapping are skipped, while fill and font
                                // colours already set remain.
                                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault(
                                    "i18n_office_error_unknonw_border",
                                    "No border with the name \"{0}\" is specified",
                                    border
                                ));
                                return;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(horizontalAlignment))
                {
                    // This is the same case-sensitive parse as the border style; a failure returns
                    // before number format, sizes and wrapping are applied.
                    if (Enum.TryParse(horizontalAlignment, out ExcelHorizontalAlignment horizontalAlignmentEnum))
                    {
                        ranges.Style.HorizontalAlignment = horizontalAlignmentEnum;
                    }
                    else
                    {
                        _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault(
                            "i18n_office_error_unknown_horizontal_alignment",
                            "The horizontal alignment \"{0}\" is unknown",
                            horizontalAlignment
                        ));
                        return;
                    }
                }

                if (!string.IsNullOrEmpty(numberFormat))
                {
                    // The format string goes to EPPlus unchecked, for example "0.00" or
                    // "yyyy-mm-dd".
                    ranges.Style.Numberformat.Format = numberFormat;
                }

                if (!string.IsNullOrEmpty(sizeWidth))
                {
                    // double.TryParse uses the current culture, so whether "12,5" or "12.5" is
                    // read depends on the host's settings.
                    if (double.TryParse(sizeWidth, out double width))
                    {
                        // Every column the range spans gets the width, so for B2:D5 columns 2 to 4
                        // are set.
                        for (int i = ranges.Start.Column; i <= ranges.End.Column; i++)
                        {
                            ranges.Worksheet.Column(i).Width = width;
                        }
                    }
                    else
                    {
                        _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, "The width \"" + sizeWidth + "\" can not be parsed to a double precision number");
                        return;
                    }
                }

                if (!string.IsNullOrEmpty(sizeHeight))
                {
                    if (double.TryParse(sizeHeight, out double height))
                    {
                        // Likewise every spanned row gets the height, so B2:D5 sets rows 2 to 5.
                        for (int i = ranges.Start.Row; i <= ranges.End.Row; i++)
                        {
                            ranges.Worksheet.Row(i).Height = height;
                        }
                    }
                    else
                    {
                        _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, "The height \"" + sizeHeight + "\" can not be parsed to a double precision number");
                        return;
                    }
                }

                if (!string.IsNullOrEmpty(wrapText))
                {
                    // Any non-empty text is turned into true or false by the engine's boolean
                    // parsing, so wrapping can be turned off as well as on.
                    ranges.Style.WrapText = _engine.BoolFromString(wrapText);
                }
            }
            catch (Exception exception)
            {
                // Catches errors from colour parsing, the border style and EPPlus itself, and
                // reports only the exception's message.
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, exception.Message, exception);
            }
        }
    }
}
