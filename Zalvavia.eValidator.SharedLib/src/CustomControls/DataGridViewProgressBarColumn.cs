/*
 * Image column whose cell template is the progress cell, so new rows receive that cell.
 */
namespace Zalvavia.eValidator.SharedLib.CustomControls
{
    public sealed class DataGridViewProgressBarColumn : DataGridViewImageColumn
    {
        public DataGridViewProgressBarColumn()
        {
            CellTemplate = new DataGridViewProgressBarCell();
        }
    }
}
