/*
 * Wraps a native PDF object handle together with its owning document and asks the engine about its
 * type, identity and scalar value. Every query goes through Library, which is taken from Document,
 * so a wrapper needs a document to do anything. The As* methods and Resolve never copy data: they
 * return this object or a new wrapper over a handle, so several wrappers may share one native
 * object.
 */
using System;

namespace Zalvavia.PDFiumCore
{
    public class PdfObject
    {
        // Properties
        public PdfDocument Document
        {
            get;
        }
        public IntPtr Handle
        {
            get;
            protected set;
        }
        public PdfiumLib Library => Document.Library;

        // Constructors
        public PdfObject(PdfDocument document, IntPtr handle)
        {
            Document = document;
            Handle = handle;
        }

        // Methods
        public PdfArray AsArray()
        {
            // A wrapper that is already a PdfArray is returned as is. Otherwise the engine is
            // asked, and a match yields a fresh PdfArray over the same Handle, not a copy; a
            // non-array gives null. AsDictionary and AsStream follow the same steps.
            PdfArray array = this as PdfArray;
            if (array == null)
            {
                if (!IsArray())
                {
                    return null;
                }
                return new PdfArray(Document, Handle);
            }
            return array;
        }
        public PdfDictionary AsDictionary()
        {
            PdfDictionary dictionary = this as PdfDictionary;
            if (dictionary == null)
            {
                if (!IsDictionary())
                {
                    return null;
                }
                return new PdfDictionary(Document, Handle);
            }
            return dictionary;
        }
        public PdfStream AsStream()
        {
            PdfStream stream = this as PdfStream;
            if (stream == null)
            {
                if (!IsStream())
                {
                    return null;
                }
                return new PdfStream(Document, Handle);
            }
            return stream;
        }
        public PdfObject Resolve()
        {
            IntPtr direct = Library.FPDF_GetDirect(Handle);
            // There are three outcomes. If the engine gives back the same handle, this wrapper is
            // reused. A zero handle returns null. Any other handle gets a new plain PdfObject
            // rather than a typed subclass, so callers use the As* methods on it.
            if (direct != Handle)
            {
                if (!(direct != IntPtr.Zero))
                {
                    return null;
                }
                return new PdfObject(Document, direct);
            }
            return this;
        }
        public int GetGenNum()
        {
            return Library.FPDF_GetGenNum(Handle);
        }
        public int GetInteger()
        {
            return Library.FPDF_GetInteger(Handle);
        }
        public float GetNumber()
        {
            return Library.FPDF_GetNumber(Handle);
        }
        public string GetRawText()
        {
            return Library.FPDF_GetRawText(Handle);
        }
        public string GetText()
        {
            return Library.FPDF_GetText(Handle);
        }
        public PdfObjectType GetObjectType()
        {
            return Library.FPDF_GetType(Handle).ToEnum<PdfObjectType>();
        }
        public int GetObjNum()
        {
            return Library.FPDF_GetObjNum(Handle);
        }
        public bool IsArray()
        {
            return Library.FPDF_IsArray(Handle);
        }
        public bool IsBoolean()
        {
            return Library.FPDF_IsBoolean(Handle);
        }
        public bool IsDictionary()
        {
            return Library.FPDF_IsDictionary(Handle);
        }
        public bool IsName()
        {
            return Library.FPDF_IsName(Handle);
        }
        public bool IsNull()
        {
            return Library.FPDF_IsNull(Handle);
        }
        public bool IsNullOrUnknown()
        {
            // One type lookup answers both cases instead of two separate engine checks.
            PdfObjectType type = GetObjectType();
            return type == PdfObjectType.Unknown || type == PdfObjectType.Null;
        }
        public bool IsNumber()
        {
            return Library.FPDF_IsNumber(Handle);
        }
        public bool IsReference()
        {
            return Library.FPDF_IsReference(Handle);
        }
        public bool IsStream()
        {
            return Library.FPDF_IsStream(Handle);
        }
        public bool IsString()
        {
            return Library.FPDF_IsString(Handle);
        }
    }
}
