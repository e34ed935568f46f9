namespace Zalvavia.PDFiumCore;

/// <summary>
/// An RGBA colour with channels from 0 to 255, as the engine reads and writes fill and stroke
/// colours.
/// </summary>
public readonly record struct PdfColor(uint R, uint G, uint B, uint A = 255)
{
    /// <summary> Black with no alpha: the colour of an object whose colour cannot be read. </summary>
    public static readonly PdfColor Empty = new(0, 0, 0, 0);

    /// <summary> Gets the Euclidean distance of two colours in RGB space; alpha is not compared. </summary>
    public static double Distance(PdfColor a, PdfColor b)
    {
        double dr = (double)a.R - b.R, dg = (double)a.G - b.G, db = (double)a.B - b.B;
        return Math.Sqrt(dr * dr + dg * dg + db * db);
    }
}
