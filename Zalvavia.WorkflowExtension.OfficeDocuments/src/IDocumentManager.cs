/*
 * Declares the Excel contract: EPPlus packages kept per file path, cell ranges resolved from
 * action parameters, and the listing, removal and clearing of held packages during cleanup.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

using OfficeOpenXml;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public interface IDocumentManager
    {
        ExcelRange GetAddressedCells(IParameters parameters);
        ExcelPackage GetPackageFromCache(string filePath);
        void Add(string filePath, ExcelPackage package);
        bool Remove(string filePath, bool dispose = true);
        void Open(FileInfo fileInfo, string? initialWorksheet, bool calculateFormulas);
        IEnumerable<string> GetAllExcelDocumentPaths();
        void Clear();
    }
}
