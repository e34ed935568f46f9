/*
 * Extension methods for Open XML Word paragraphs: plain text from runs, run text with bold, italic
 * and underline written as a "splText" XML fragment, numbering properties taken from the paragraph
 * or else from its paragraph style and that style's BasedOn chain, and the zero-based column and
 * row of a paragraph in a table. The text helpers append to a caller-supplied StringBuilder. Style
 * lookup climbs from the paragraph to the Document element to reach the main part's style
 * definitions, so a paragraph outside a document yields no style-based numbering.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Linq;
using System.Xml.Linq;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public static class ParagraphExtensions
    {
        /// <summary>
        /// Reads only Text elements directly inside Runs that are direct children of the paragraph;
        /// runs nested in other elements such as hyperlinks, and tabs or breaks, add nothing.
        /// </summary>
        public static void AppendParagraphText(this Paragraph paragraph, StringBuilder resultBuilder)
        {
            foreach (var run in paragraph.ChildElements.OfType<Run>())
            {
                foreach (var child in run.ChildElements.OfType<Text>())
                {
                    resultBuilder.Append(child.InnerText);
                }
            }
        }

        public static void AppendParagraphTextSplFormat(this Paragraph paragraph, StringBuilder resultBuilder)
        {
            // Each run's text goes either straight into splText or into a new content child, e.g.
            // a bold and underlined run "Hi" becomes <content styleCode="bold
            // underline">Hi</content>.
            var splTextElement = new XElement("splText");

            foreach (var run in paragraph.ChildElements.OfType<Run>())
            {
                var currentElement = splTextElement;
                
                if (run.RunProperties is {} runProperties)
                {
                    var styleCodes = new List<string>();
                    
                    if (runProperties.Bold is not null)
                    {
                        // A Bold element without Val counts as bold; an explicit Val of false
                        // turns it off.
                        if (runProperties.Bold.Val is null || runProperties.Bold.Val)
                        {
                            styleCodes.Add("bold");
                        }
                    }

                    if (runProperties.Italic is not null)
                    {
                        styleCodes.Add("italics");
                    }
                    
                    if (runProperties.Underline is not null)
                    {
                        styleCodes.Add("underline");
                    }

                    // Runs with no style codes keep currentElement as splText, so their text is
                    // added directly to the root.
                    if (styleCodes.Any())
                    {
                        currentElement = new XElement("content",
                            new XAttribute("styleCode", string.Join(" ", styleCodes)));
                        
                        splTextElement.Add(currentElement);
                    }
                }
                
                foreach (var child in run.ChildElements.OfType<Text>())
                {
                    // XElement escapes the text, so characters such as & and < in a run come out
                    // as entities.
                    currentElement.Add(child.InnerText);
                }
            }

            // A lone space between two tags becomes &#160;, so it is not dropped as
            // whitespace-only text between elements.
            resultBuilder.Append(splTextElement.ToString().Replace("> <", ">&#160;<"));
        }

        /// <summary>
        /// Numbering set directly on the paragraph is returned as is, even if partial; only
        /// otherwise is the style chain searched, and null comes back when nothing is found.
        /// </summary>
        public static NumberingProperties GetNumberingProperties(this Paragraph paragraph)
        {
            if (paragraph.ParagraphProperties?.NumberingProperties is not null)
            {
                return paragraph.ParagraphProperties.NumberingProperties;
            }

            return GetNumberingProperties(GetStyleFromParagraph(paragraph), null);
        }

        /// <summary>
        /// Walks the style and its BasedOn ancestors, filling only gaps with ??=, so nearer styles
        /// win. Example: style ListA has numId 5 and no level and is based on ListBase with level
        /// 1; the result is a copy of ListA's properties with numId 5 and level 1.
        /// </summary>
        private static NumberingProperties GetNumberingProperties(Style? style, NumberingProperties? knownProperties)
        {
            if (style is null)
            {
                return knownProperties;
            }

            if (style.StyleParagraphProperties?.NumberingProperties is not null)
            {
                // so, here's a bit tricky: in the style properties, there could be in some cases multiple numbering properties,
                // and not all of them will be set (like numbering ID and index). We can basically search for ID and index here.
                if (knownProperties is not null)
                {
                    knownProperties.NumberingId ??= (NumberingId?)style.StyleParagraphProperties.NumberingProperties.NumberingId?.CloneNode(true);
                    knownProperties.NumberingLevelReference ??= (NumberingLevelReference?)style.StyleParagraphProperties.NumberingProperties.NumberingLevelReference?.CloneNode(true);
                }
                else
                {
                    // The first style's element is copied, so later ??= assignments fill in
                    // ancestor values without changing the document's styles.
                    knownProperties = (NumberingProperties)style.StyleParagraphProperties.NumberingProperties.CloneNode(true);
                }

                // Stops climbing once both the numbering ID and the level reference are known.
                if (knownProperties.NumberingId is not null && knownProperties.NumberingLevelReference is not null)
                {
                    return knownProperties;
                }
            }

            // if not, maybe the style itself is based on another style - so let's search for that style!
            if (style.BasedOn?.Val?.ToString() is not { } styleBaseOn)
            {
                return knownProperties;
            }

            // The base style is searched among the current style's siblings and must be a
            // paragraph style; if none matches, the null style ends the recursion with what was
            // collected.
            return GetNumberingProperties(
                style.Parent?.Elements<Style>().FirstOrDefault(st => st.Type?.Value == StyleValues.Paragraph && styleBaseOn.Equals(st.StyleId?.ToString())),
                knownProperties);
        }

        /// <summary>
        /// Returns null when the paragraph has no style ID, is not inside a Document, or the main
        /// part has no style definitions.
        /// </summary>
        private static Style? GetStyleFromParagraph(Paragraph paragraph)
        {
            if (paragraph.ParagraphProperties?.ParagraphStyleId?.Val?.ToString() is not {} styleId)
            {
                return null;
            }
                
            OpenXmlElement? element = paragraph;
            // Climbs parents until the Document root, whose main part holds the style definitions.
            while (element is not null and not Document)
            {
                element = element.Parent;
            }

            if (element is not Document { MainDocumentPart.StyleDefinitionsPart.Styles: {} styles})
            {
                return null;
            }

            return styles.Elements<Style>()
                .FirstOrDefault(st => styleId.Equals(st.StyleId?.ToString()) && st.Type?.Value == StyleValues.Paragraph);
        }

        /// <summary>
        /// Returns (column, row) as zero-based positions among TableCell siblings and TableRow
        /// siblings; a paragraph in the third cell of the second row gives (2, 1). A cell spanning
        /// several grid columns still counts as one.
        /// </summary>
        public static Tuple<int, int>? GetTableInformation(this Paragraph paragraph)
        {
            int? column = null;
            int? row = null;

            {
                OpenXmlElement? currentElement = paragraph.Parent;

                // Stops at the Body or once both values are set, so in nested tables the innermost
                // cell and row are used.
                while (currentElement is not null and not Body && (!column.HasValue || !row.HasValue))
                {
                    if (currentElement is TableCell)
                    {
                        var counter = 0;

                        foreach (var tableCell in currentElement.Parent?.ChildElements.OfType<TableCell>() ?? new List<TableCell>())
                        {
                            if (currentElement == tableCell)
                            {
                                column = counter;
                                break;
                            }

                            counter++;
                        }
                    }

                    if (currentElement is TableRow)
                    {
                        var counter = 0;

                        foreach (var tableRow in currentElement.Parent?.ChildElements.OfType<TableRow>() ?? new List<TableRow>())
                        {
                            if (currentElement == tableRow)
                            {
                                row = counter;
                                break;
                            }

                            counter++;
                        }
                    }

                    currentElement = currentElement.Parent;
                }
            }

            if (column.HasValue && row.HasValue)
            {
                return Tuple.Create(column.Value, row.Value);
            }

            // Null when the paragraph is not inside both a table cell and a table row.
            return null;
        }
    }
}
