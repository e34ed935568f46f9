/*
 * Wraps one link annotation handle of a page and turns the engine's link queries into managed
 * results. Handles become PdfAction or PdfDest wrappers and structs come back as nullable values;
 * in every case a zero handle or a false return becomes null.
 */
using System;

namespace Zalvavia.PDFiumCore
{
    public class PdfLink : PdfDictionary
    {
        // Properties
        public PdfDictionary Page
        {
            get;
        }

        // Constructors
        public PdfLink(PdfDictionary page, IntPtr handle)
            : base(page.Document, handle)
        {
            Page = page;
        }

        // Methods
        public PdfAction GetAction()
        {
            IntPtr action = Library.FPDFLink_GetAction(Handle);
            if (action != IntPtr.Zero)
            {
                return new PdfAction(Document, action);
            }
            return null;
        }
        public PdfiumLib.Native.FS_RECTF? GetAnnotRect()
        {
            PdfiumLib.Native.FS_RECTF rect;
            // The out struct is ignored when the call returns false; only a true return yields a
            // value.
            if (!Library.FPDFLink_GetAnnotRect(Handle, out rect))
            {
                return default(PdfiumLib.Native.FS_RECTF?);
            }
            return rect;
        }
        public PdfDest GetDest()
        {
            // Unlike the other link calls, this one also passes the document handle.
            IntPtr dest = Library.FPDFLink_GetDest(Document.Handle, Handle);
            if (dest != IntPtr.Zero)
            {
                return new PdfDest(Document, dest, null);
            }
            return null;
        }
        public string GetDestName()
        {
            return GetStringValue("Dest");
        }
        public int GetQuadPointsCount()
        {
            return Library.FPDFLink_CountQuadPoints(Handle);
        }
        public PdfiumLib.Native.FS_QUADPOINTSF? GetQuadPoints(int index)
        {
            PdfiumLib.Native.FS_QUADPOINTSF quadPoints;
            if (!Library.FPDFLink_GetQuadPoints(Handle, index, out quadPoints))
            {
                return default(PdfiumLib.Native.FS_QUADPOINTSF?);
            }
            return quadPoints;
        }
    }
}
