/*
 * Sets four Graphics quality properties so later drawing is antialiased and scaled images use
 * high-quality bicubic interpolation.
 */
using System.Drawing.Drawing2D;

namespace Zalvavia.eValidator.SharedLib.Extensions
{
    public static class DrawingExtensions
    {
        public static void ImproveQuality(this Graphics graphics)
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.CompositingQuality = CompositingQuality.HighQuality;
        }
    }
}
