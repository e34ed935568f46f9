/*
 * Opens Word files read-only and, when opening fails with an invalid hyperlink, retries from an
 * in-memory copy whose bad URIs have been rewritten. The resulting WordDocument can be cached by
 * path. CloseDocument disposes and evicts one entry, Clear only evicts, and GetAllWordDocuments
 * hands out the live dictionary.
 */
using DocumentFormat.OpenXml.Packaging;
using System;
using System.Collections.Generic;
using System.IO;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public class WordManager : IWordManager
    {
        private readonly Dictionary<string, WordDocument> _openDocuments = new Dictionary<string, WordDocument>();

        public virtual WordDocument OpenDocument(string filePath, bool writeToCache)
        {
            WordDocument document;

            try
            {
                // The first attempt reads straight from the path with no backing stream.
                document = new(WordprocessingDocument.Open(filePath, false), null);
                
                // hacky way to check if the document was opened correctly
                if (document.Document.CoreFilePropertiesPart == null)
                {
                    // This message lacks "Invalid Hyperlink", so the catch below rethrows it.
                    throw new OpenXmlPackageException("The specified package is invalid. The main part is missing.");
                }
            }
            catch (OpenXmlPackageException exception)
            {
                // catch broken hyperlink relationships and fix bad URIs
                if (!exception.ToString().Contains("Invalid Hyperlink"))
                {
                    throw;
                }
                
                // The file is copied into memory so the URI fixer can rewrite the package without
                // changing the file; the stream then belongs to the WordDocument and is disposed
                // with it.
                var stream = new MemoryStream();
                using (FileStream fileStream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    fileStream.CopyTo(stream);
                    // Rewound so the fixer reads the package from its start; it is rewound again
                    // before opening.
                    stream.Position = 0;
                    
                    WordUriFixer.FixInvalidUri(stream, _ => new Uri("error://invalid-uri"), true);
                    stream.Position = 0;

                    document = new(WordprocessingDocument.Open(stream, false), stream);
                }
            }

            if (writeToCache)
            {
                // Indexer assignment replaces any entry already cached under the same path.
                _openDocuments[filePath] = document;
            }
            
            return document;
        }

        public bool CloseDocument(string filePath)
        {
            if (!_openDocuments.TryGetValue(filePath, out var document))
            {
                return false;
            }

            // Disposed before removal so the document and any backing stream are released.
            document.Dispose();
            _openDocuments.Remove(filePath);
            return true;
        }

        public bool TryGetWordDocument(string filePath, out WordDocument wordDocument)
        {
            return _openDocuments.TryGetValue(filePath, out wordDocument);
        }

        public Dictionary<string, WordDocument> GetAllWordDocuments()
        {
            // Returns the cache itself, not a copy, so callers' changes alter it.
            return _openDocuments;
        }

        public void Clear()
        {
            // Only empties the cache; the documents are not disposed here.
            _openDocuments.Clear();
        }
    }
}
