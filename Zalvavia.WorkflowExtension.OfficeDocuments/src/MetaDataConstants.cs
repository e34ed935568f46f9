/*
 * Holds the category label and one subject label each for Excel and Word documents as plain
 * display strings.
 */
namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public static class MetaDataConstants
    {
        #region Consts

        public const string Category = "Office Documents";

        public const string SubjectExcelSpreadsheetDocuments = "Excel spreadsheet documents";
        public const string SubjectWordDocuments = "Word documents";

        #endregion Consts
    }
}
