/*
 * Wraps an open WordprocessingDocument with an optional backing MemoryStream and a forward-only
 * enumerator over every paragraph in the body, including those nested in tables.
 * TryGetNextParagraph steps through them once; Dispose releases the document, stream and
 * enumerator and swallows any errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public class WordDocument : IDisposable
    {
        private readonly MemoryStream? _stream;
        public readonly WordprocessingDocument Document;
        private readonly IEnumerator<Paragraph>? _paragraphs;

        public WordDocument(WordprocessingDocument document, MemoryStream? stream)
        {
            _stream = stream;
            Document = document;
            // Created once, so the paragraphs can be walked only once per instance; with no body
            // it stays null and TryGetNextParagraph returns false.
            _paragraphs = document.MainDocumentPart?.Document.Body?.Descendants<Paragraph>().GetEnumerator();
        }

        public void Dispose()
        {
            try
            {
                // The document is closed before the stream it may be reading from.
                Document.Dispose();
                _stream?.Dispose();
                _paragraphs?.Dispose();
            }
            catch
            {
                // ignored
            }
        }

        public bool TryGetNextParagraph(out Paragraph paragraph)
        {
            var toReturn = _paragraphs?.MoveNext() ?? false;
            // When MoveNext returns false, paragraph is not a valid result and callers should use
            // only the return value.
            paragraph = _paragraphs?.Current!;
            return toReturn;
        }
    }
}
