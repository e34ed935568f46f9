/*
 * Converts between System.Drawing colours and text. One method formats a colour's alpha, red,
 * green and blue channels through a format string. The other reads a colour name or hex code,
 * returns a given default for empty text, and throws a localized ArgumentException when the text
 * cannot be read.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public static class ColorExtensions
    {
        public static string ToString(this System.Drawing.Color color, string format)
        {
            // With the default format all four channels become two-digit hex in A, R, G, B order,
            // so FromArgb(255, 0, 128, 255) gives "#FF0080FF".
            format ??= "#{0:X2}{1:X2}{2:X2}{3:X2}";
            return string.Format(format, color.A, color.R, color.G, color.B);
        }

        public static System.Drawing.Color ToSystemDrawingColor(this string colorString, System.Drawing.Color defaultColor, IWorkflowEngineLocalization localization)
        {
            if (string.IsNullOrEmpty(colorString))
            {
                return defaultColor;
            }

            var result = System.Drawing.Color.FromName(colorString);

            if (!result.IsKnownColor)
            {
                try
                {
                    // Names are tried first; anything else is read as HTML hex, with a '#' added
                    // when it is missing, so "FF0000" is parsed as "#FF0000".
                    result = System.Drawing.ColorTranslator.FromHtml(colorString.StartsWith('#') ? colorString : $"#{colorString}");
                }
                catch(Exception exception)
                {
                    throw new ArgumentException(string.Format(localization.GetWithDefault("i18n_office_error_unknown_color_name", "There is no color named \"{0}\""), colorString), exception);
                }
            }

            return result;
        }
    }
}
