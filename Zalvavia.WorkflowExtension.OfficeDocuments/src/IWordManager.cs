/*
 * Declares the Word contract: documents opened and kept per file path, which extension cleanup
 * lists, disposes and then clears.
 */
namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public interface IWordManager
    {
        WordDocument OpenDocument(string filePath, bool writeToCache);
        bool CloseDocument(string filePath);
        bool TryGetWordDocument(string filePath, out WordDocument wordDocument);
        Dictionary<string, WordDocument> GetAllWordDocuments();
        void Clear();
    }
}
