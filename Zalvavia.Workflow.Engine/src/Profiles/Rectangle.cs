/*
 * An immutable integer rectangle whose ToString writes "X, Y, Width, Height" and whose FromString
 * parses that form back.
 */
namespace Zalvavia.Workflow.Engine.Profiles;

public class Rectangle
{
    public int X { get; }
    public int Y { get; }
    public int Width { get; }
    public int Height { get; }

    public Rectangle(int x, int y, int width, int height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public override string ToString()
    {
        return $"{X}, {Y}, {Width}, {Height}";
    }

    public static Rectangle FromString(string source)
    {
        // int.Parse accepts the spaces after the commas, so "1, 2, 3, 4" round-trips; fewer than
        // four parts throws, and extra parts are ignored.
        var values = source.Split(',');
        return new Rectangle(int.Parse(values[0]), int.Parse(values[1]), int.Parse(values[2]), int.Parse(values[3]));
    }
}
