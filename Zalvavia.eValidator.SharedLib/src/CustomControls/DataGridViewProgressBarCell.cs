/*
 * Paints an image cell in the column named "Progress/Result" in one of two ways. When Status holds
 * text without a ';', it draws the cell's image at the left edge and the status text beside it.
 * Otherwise it reads a percentage from the string in Tag and draws a progress bar, using
 * visual-style rendering when it is available. Cells in other columns get only the base painting
 * minus the content foreground, and any painting error is ignored.
 */
using System.Globalization;

namespace Zalvavia.eValidator.SharedLib.CustomControls
{
    public class DataGridViewProgressBarCell : DataGridViewImageCell
    {
        public string Status { get; set; }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            try
            {
                // ContentForeground is masked out so the base class paints background and borders
                // but not the image; this method draws the content itself.
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);

                if (OwningColumn.Name.Equals("Progress/Result"))
                {
                    if (!String.IsNullOrEmpty(Status) && !Status.Contains(';'))
                    {
                        if (Value != null)
                        {
                            var img = Value as Image;
                            var x = cellBounds.X + 2;
                            // Centers the image vertically: with cellBounds.Y 100, Height 22 and a
                            // 16-pixel image, y = 100 + 11 - 8 = 103.
                            var y = cellBounds.Y + cellBounds.Height / 2 - img.Height / 2;

                            graphics.DrawImage(img, new Rectangle(x, y, img.Width, img.Height));
                        }

                        var posx = cellBounds.X + 12;
                        var width = cellBounds.Width;
                        var rect = new Rectangle(posx, cellBounds.Y + 2, width, cellBounds.Height - 4);
                        // The text rectangle starts 12 pixels in from the left edge of the cell.
                        TextRenderer.DrawText(graphics, Status, cellStyle.Font, rect, Color.Black);
                    }
                    else
                    {
                        // No Tag means nothing is drawn beyond the background.
                        if (Tag == null) return;

                        var status = (string)Tag;

                        // Finished states such as "Completed" or "Aborted" show no bar, even when
                        // a percentage is present.
                        if (status.Contains("Completed") || status.Contains("Aborted")) return;

                        if (String.IsNullOrEmpty(status) || !status.Contains("%")) return;

                        var separator = new[] { '%' };
                        // Everything before the first '%' is the number: "45.5% done" splits into
                        // "45.5" and " done".
                        var vars = status.Split(separator);

                        if (vars.Any() && !String.IsNullOrEmpty(vars[0]))
                            vars[0] = vars[0].Trim();

                        float val;
                        // Invariant culture makes '.' the decimal separator; text that does not
                        // parse gives 0, an empty bar.
                        val = (float.TryParse(
                            vars[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture,
                            out val) ? val : 0);

                        //positioning and sizing of the progress bar
                        var bounds = cellBounds;
                        var height = Math.Min(16, bounds.Height);
                        // The bar is at most 16 pixels high and vertically centered: with a
                        // 22-pixel cell, height is 16 and the top offset is (22 - 16) >> 1 = 3.
                        var rect = new Rectangle(bounds.Left, bounds.Top + ((bounds.Height - height) >> 1), bounds.Width - 2, height);

                        // The cast truncates the fraction, so 45.9 becomes 45.
                        var progress = (short)val;
                        if (ProgressBarRenderer.IsSupported)
                        {
                            // Integer arithmetic scales the fill to the inner width: with
                            // rect.Width 101 and progress 45, the width is 45 * 100 / 100 = 45.
                            var chunksRect = new Rectangle(rect.Left + 1, rect.Top + 1, ((progress * (rect.Width - 1)) / 100), rect.Height - 2);
                            ProgressBarRenderer.DrawHorizontalBar(graphics, rect);
                            ProgressBarRenderer.DrawHorizontalChunks(graphics, chunksRect);
                        }
                        else
                        {
                            // Fallback without visual styles: a window-colored bar, a
                            // highlight-colored fill and a control-colored border.
                            var chunksRect = new Rectangle(rect.Left + 1, rect.Top + 1, ((progress * (rect.Width - 1)) / 100), rect.Height - 1);
                            graphics.FillRectangle(SystemBrushes.Window, rect);
                            graphics.FillRectangle(SystemBrushes.Highlight, chunksRect);
                            graphics.DrawRectangle(SystemPens.Control, rect);
                        }

                    }
                }
            }
            catch { /* ignore error */ }
        }
    }
}
