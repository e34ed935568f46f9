/*
 * Wraps a native action dictionary handle and reads its type, sub-actions, destination, file path,
 * JavaScript and URI through calls on Library. Nothing is cached: each method makes a fresh native
 * call, and lookups that return objects give null when the native handle is 0.
 */
using System.Collections.Generic;

namespace Zalvavia.PDFiumCore;

public class PdfAction : PdfDictionary
{
    public PdfAction(PdfDocument document, nint handle)
        : base(document, handle)
    {
    }

    public IEnumerable<PdfAction> EnumerateActions()
    {
        // GetActionCount is called again on every iteration, so the loop bound follows the current
        // count; an index whose lookup fails is skipped rather than yielded as null.
        for (var i = 0; i < GetActionCount(); i++)
        {
            var action = GetAction(i);
            if (action != null)
            {
                yield return action;
            }
        }
    }

    public int GetActionCount()
    {
        return Library.FPDFAction_GetSubActionCount(Handle);
    }

    public PdfAction GetAction(int index)
    {
        var handle = Library.FPDFAction_GetSubAction(Handle, index);

        if (handle != 0)
        {
            return new PdfAction(Document, handle);
        }

        return null;
    }

    public PdfActionType GetActionType()
    {
        return Library.FPDFAction_GetType(Handle).ToEnum<PdfActionType>();
    }

    public PdfDest GetDest(PdfDocument document = null)
    {
        if (document == null)
        {
            document = Document;
        }

        // A destination array (an OpenAction may be one) is its own destination.
        var handle = GetObjectType() == PdfObjectType.Array ? Handle : Library.FPDFAction_GetDest(document.Handle, Handle);

        if (handle != 0)
        {
            // The name passed to the destination is read from the D entry through GetStringValue.
            return new PdfDest(document, handle, GetDestName());
        }

        return null;
    }

    public string GetDestName()
    {
        return GetStringValue("D");
    }

    public string GetFilePath()
    {
        return Library.FPDFAction_GetFilePath(Handle);
    }

    public string GetJavaScript()
    {
        return Library.FPDFAction_GetJavaScript(Handle);
    }

    public string GetUriPath()
    {
        return Library.FPDFAction_GetURIPath(Document.Handle, Handle);
    }
}
