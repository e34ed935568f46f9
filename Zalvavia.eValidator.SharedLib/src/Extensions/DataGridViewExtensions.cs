/*
 * Helpers for grid appearance: shared light-blue colors for tracking and selection plus white, a
 * way to switch on double buffering, and recoloring all cells of a row.
 */
namespace Zalvavia.eValidator.SharedLib.Extensions
{
    public static class DataGridViewExtensions
    {
        public static readonly Color TrackingColor = Color.FromArgb(229, 243, 255);
        public static readonly Color SelectionColor = Color.FromArgb(204, 232, 255);
        public static readonly Color WhiteColor = Color.White;

        public static void DoubleBuffered(this DataGridView dataGridView, bool enabled)
        {
            // DoubleBuffered is a protected Control property, so it is reached through reflection
            // with NonPublic and Instance; if it is not found, nothing is set.
            var property = dataGridView.GetType().GetProperty("DoubleBuffered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            property?.SetValue(dataGridView, enabled, null);
        }

        public static void ChangeRowBackgroundColor(this DataGridView dataGridView, int rowIndex, Color color)
        {
            // A negative index, such as the -1 of a header row, is ignored; an index past the last
            // row still throws.
            if (rowIndex < 0) return;

            foreach (DataGridViewCell cell in dataGridView.Rows[rowIndex].Cells)
            {
                cell.Style.BackColor = color;
            }
        }
    }
}
