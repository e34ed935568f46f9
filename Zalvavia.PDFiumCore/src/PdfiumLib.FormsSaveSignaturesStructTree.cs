/*
 * Thin wrappers expose PDFium calls for interactive forms, document JavaScript actions, page
 * import and XObjects, progressive rendering, saving, text index mapping, signatures and the
 * structure tree. Every public method forwards to a native delegate field whose name carries a
 * leading underscore, under an optional lock on the shared _lock object that is taken only when
 * _threadSafe is set, so all calls through one instance are serialized when that flag is on. Text
 * and array results are filled by the GetString, GetByteString and GetArray helpers, which receive
 * a lambda taking a buffer and a length. Handles returned here for JavaScript actions, XObjects
 * and structure trees have matching close wrappers that the caller must call once done.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Zalvavia.PDFiumCore;

public partial class PdfiumLib
{
    /// <summary>
    /// Passes a key release to the form handle and returns the native boolean unchanged; the key
    /// code and modifier are not checked here.
    /// </summary>
    public bool FORM_OnKeyUp(IntPtr hHandle, IntPtr page, int nKeyCode, int modifier)
    {
        // Monitor.Enter sets lockTaken to true only once the lock is actually held, so the finally
        // block releases only a lock this call acquired; when _threadSafe is false nothing is
        // entered and the native call runs without synchronization. Every method below repeats
        // this pattern.
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            // Returning from inside try still runs finally after the native call completes or
            // throws, so the lock is released on both paths.
            return _FORM_OnKeyUp(hHandle, page, nKeyCode, modifier);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Character-input counterpart of FORM_OnKeyUp, forwarding nChar and the modifier as given.
    /// </summary>
    public bool FORM_OnChar(IntPtr hHandle, IntPtr page, int nChar, int modifier)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_OnChar(hHandle, page, nChar, modifier);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// The text comes from GetString, which gets a lambda taking a buffer and a length, so the
    /// helper chooses the buffer while the lambda supplies the form handle and page it captured.
    /// </summary>
    public string FORM_GetFocusedText(IntPtr hHandle, IntPtr page)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            // GetString runs entirely inside the try, so every call it makes to the native
            // function through the lambda happens while the lock is still held.
            return GetString((data, len) => _FORM_GetFocusedText(hHandle, page, data, len));
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Same buffer-callback path as FORM_GetFocusedText, only bound to the selected-text entry
    /// point.
    /// </summary>
    public string FORM_GetSelectedText(IntPtr hHandle, IntPtr page)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetString((data, len) => _FORM_GetSelectedText(hHandle, page, data, len));
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Returns nothing, so a caller cannot tell from this method whether the native side accepted
    /// the text.
    /// </summary>
    public void FORM_ReplaceAndKeepSelection(IntPtr hHandle, IntPtr page, string wsText)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            // wsText goes straight to the delegate; any conversion to the native string form is
            // left to that delegate's declaration.
            _FORM_ReplaceAndKeepSelection(hHandle, page, wsText);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Differs from FORM_ReplaceAndKeepSelection only in which native entry point receives the
    /// text.
    /// </summary>
    public void FORM_ReplaceSelection(IntPtr hHandle, IntPtr page, string wsText)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FORM_ReplaceSelection(hHandle, page, wsText);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// The native boolean result is passed back unchanged.
    /// </summary>
    public bool FORM_SelectAllText(IntPtr hHandle, IntPtr page)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_SelectAllText(hHandle, page);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// FORM_CanUndo and FORM_CanRedo only query state, while FORM_Undo and FORM_Redo below change
    /// the form, each through its own locked native call.
    /// </summary>
    public bool FORM_CanUndo(IntPtr hHandle, IntPtr page)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_CanUndo(hHandle, page);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Query counterpart of FORM_Redo, taking the same handle and page.
    /// </summary>
    public bool FORM_CanRedo(IntPtr hHandle, IntPtr page)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_CanRedo(hHandle, page);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Returns the native boolean result, so the caller can see whether an undo step was applied.
    /// </summary>
    public bool FORM_Undo(IntPtr hHandle, IntPtr page)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_Undo(hHandle, page);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Mirror of FORM_Undo for the redo direction.
    /// </summary>
    public bool FORM_Redo(IntPtr hHandle, IntPtr page)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_Redo(hHandle, page);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Acts on the whole form handle, so unlike the text calls above it takes no page.
    /// </summary>
    public bool FORM_ForceToKillFocus(IntPtr hHandle)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_ForceToKillFocus(hHandle);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Both outputs start as -1 and IntPtr.Zero, so if the native call leaves them untouched the
    /// caller receives those values rather than leftover data.
    /// </summary>
    public bool FORM_GetFocusedAnnot(IntPtr handle, out int page_index, out IntPtr annot)
    {
        // C# requires out parameters to be assigned before they can be passed on by ref, which is
        // why the defaults are set before the lock is taken.
        page_index = -1;
        annot = IntPtr.Zero;
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            // Passing the out parameters by ref lets the native function write the page index and
            // annotation handle directly into the caller's variables.
            return _FORM_GetFocusedAnnot(handle, ref page_index, ref annot);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Takes an annotation handle such as one returned by FORM_GetFocusedAnnot; the result is the
    /// native boolean.
    /// </summary>
    public bool FORM_SetFocusedAnnot(IntPtr handle, IntPtr annot)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_SetFocusedAnnot(handle, annot);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Returns an int code rather than a bool, so the native value for the point in page
    /// coordinates is passed through without interpretation.
    /// </summary>
    public int FPDFPage_HasFormFieldAtPoint(IntPtr hHandle, IntPtr page, double page_x, double page_y)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPage_HasFormFieldAtPoint(hHandle, page, page_x, page_y);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Same coordinate arguments as FPDFPage_HasFormFieldAtPoint, returning the native z-order
    /// value directly.
    /// </summary>
    public int FPDFPage_FormFieldZOrderAtPoint(IntPtr hHandle, IntPtr page, double page_x, double page_y)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPage_FormFieldZOrderAtPoint(hHandle, page, page_x, page_y);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// The colour arrives as a uint and is widened before the native call.
    /// </summary>
    public void FPDF_SetFormFieldHighlightColor(IntPtr hHandle, int fieldType, uint color)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            // Casting to nint matches the width of the native parameter; in a 64-bit process
            // 0xFFFF0000 becomes 4294901760 with no change of sign.
            _FPDF_SetFormFieldHighlightColor(hHandle, fieldType, (nint)color);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// alpha is a byte, so its range of 0 to 255 is enforced by the type before the call.
    /// </summary>
    public void FPDF_SetFormFieldHighlightAlpha(IntPtr hHandle, byte alpha)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FPDF_SetFormFieldHighlightAlpha(hHandle, alpha);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Takes only the form handle and returns nothing.
    /// </summary>
    public void FPDF_RemoveFormFieldHighlight(IntPtr hHandle)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FPDF_RemoveFormFieldHighlight(hHandle);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// All position, size, rotation and flag arguments go to the native draw call unchanged; no
    /// range checks are made here.
    /// </summary>
    public void FPDF_FFLDraw(IntPtr hHandle, IntPtr bitmap, IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FPDF_FFLDraw(hHandle, bitmap, page, start_x, start_y, size_x, size_y, rotate, flags);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// The Skia variant takes a canvas pointer in place of a bitmap; otherwise its arguments match
    /// FPDF_FFLDraw.
    /// </summary>
    public void FPDF_FFLDrawSkia(IntPtr hHandle, IntPtr canvas, IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags)
    {
        // The Skia entry point is optional: when its delegate field is null the method throws
        // NotSupportedException before any lock is taken, so there is nothing to release.
        if (_FPDF_FFLDrawSkia == null)
            throw new NotSupportedException();

        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FPDF_FFLDrawSkia(hHandle, canvas, page, start_x, start_y, size_x, size_y, rotate, flags);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Works on a document handle rather than a form handle and returns the native int as is.
    /// </summary>
    public int FPDF_GetFormType(IntPtr document)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_GetFormType(document);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// index and selected go to the native call unchanged; the result reports whether the native
    /// side applied the change.
    /// </summary>
    public bool FORM_SetIndexSelected(IntPtr hHandle, IntPtr page, int index, bool selected)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_SetIndexSelected(hHandle, page, index, selected);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Read-only counterpart of FORM_SetIndexSelected for the same index.
    /// </summary>
    public bool FORM_IsIndexSelected(IntPtr hHandle, IntPtr page, int index)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_IsIndexSelected(hHandle, page, index);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Returns the native boolean; no state is recorded on the managed side.
    /// </summary>
    public bool FPDF_LoadXFA(IntPtr document)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_LoadXFA(document);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// The count sets the index range 0 to count minus 1 for FPDFDoc_GetJavaScriptAction.
    /// </summary>
    public int FPDFDoc_GetJavaScriptActionCount(IntPtr document)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFDoc_GetJavaScriptActionCount(document);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// The returned handle is used by the two getters below and must be released with
    /// FPDFDoc_CloseJavaScriptAction.
    /// </summary>
    public IntPtr FPDFDoc_GetJavaScriptAction(IntPtr document, int index)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFDoc_GetJavaScriptAction(document, index);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Releases a handle from FPDFDoc_GetJavaScriptAction; the handle should not be used
    /// afterwards.
    /// </summary>
    public void FPDFDoc_CloseJavaScriptAction(IntPtr javascript)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FPDFDoc_CloseJavaScriptAction(javascript);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Reads through GetString with the action handle captured in the lambda, so the handle must
    /// still be open.
    /// </summary>
    public string FPDFJavaScriptAction_GetName(IntPtr javascript)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetString((data, len) => _FPDFJavaScriptAction_GetName(javascript, data, len));
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Same buffer-callback path as FPDFJavaScriptAction_GetName, bound to the script entry point.
    /// </summary>
    public string FPDFJavaScriptAction_GetScript(IntPtr javascript)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetString((data, len) => _FPDFJavaScriptAction_GetScript(javascript, data, len));
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Marked unsafe because the index array is pinned with fixed to obtain a raw pointer.
    /// </summary>
    public unsafe bool FPDF_ImportPagesByIndex(IntPtr dest_doc, IntPtr src_doc, int[] page_indices, int index)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            // An empty array is sent as a null pointer with count 0, which PDFium reads as a
            // request to import every page of the source; a null array throws on Length inside the
            // try, so the lock is still released.
            if (page_indices.Length == 0)
            {
                return _FPDF_ImportPagesByIndex(dest_doc, src_doc, IntPtr.Zero, 0, index);
            }

            // fixed pins page_indices so the garbage collector cannot move it, and the pointer is
            // valid only within this block, so the native call has to happen inside it.
            fixed (int* p = page_indices)
            {
                return _FPDF_ImportPagesByIndex(dest_doc, src_doc, new IntPtr(p), page_indices.Length, index);
            }
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// pagerange may be null, and is passed to the native call unchanged.
    /// </summary>
    public bool FPDF_ImportPages(IntPtr dest_doc, IntPtr src_doc, string? pagerange, int index)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_ImportPages(dest_doc, src_doc, pagerange, index);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Both grid counts are widened from uint to nint for the native call; with 2 and 2 the source
    /// pages are laid out two across and two down on each output page.
    /// </summary>
    public IntPtr FPDF_ImportNPagesToOne(IntPtr src_doc, float output_width, float output_height, uint num_pages_on_x_axis, uint num_pages_on_y_axis)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_ImportNPagesToOne(src_doc, output_width, output_height, (nint)num_pages_on_x_axis, (nint)num_pages_on_y_axis);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// The returned XObject handle must be released with FPDF_CloseXObject, and may first be turned
    /// into a page object with FPDF_NewFormObjectFromXObject.
    /// </summary>
    public IntPtr FPDF_NewXObjectFromPage(IntPtr dest_doc, IntPtr src_doc, int src_page_index)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_NewXObjectFromPage(dest_doc, src_doc, src_page_index);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Releases a handle from FPDF_NewXObjectFromPage.
    /// </summary>
    public void FPDF_CloseXObject(IntPtr xobject)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FPDF_CloseXObject(xobject);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Needs an XObject handle that is still open, so call it before FPDF_CloseXObject.
    /// </summary>
    public IntPtr FPDF_NewFormObjectFromXObject(IntPtr xobject)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_NewFormObjectFromXObject(xobject);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Returns the native boolean; both document handles are passed through.
    /// </summary>
    public bool FPDF_CopyViewerPreferences(IntPtr dest_doc, IntPtr src_doc)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_CopyViewerPreferences(dest_doc, src_doc);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Begins a progressive render with an optional colour scheme; continue with
    /// FPDF_RenderPage_Continue and end with FPDF_RenderPage_Close.
    /// </summary>
    public int FPDF_RenderPageBitmapWithColorScheme_Start(IntPtr bitmap, IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags, Native.FPDF_COLORSCHEME? color_scheme, Native.IFSDK_PAUSE pause)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            // With no colour scheme a null pointer is passed instead, and no pinned handle is
            // created.
            if (color_scheme == null)
                return _FPDF_RenderPageBitmapWithColorScheme_Start(bitmap, page, start_x, start_y, size_x, size_y, rotate, flags, IntPtr.Zero, ref pause);

            // Allocating a pinned GCHandle for the struct value gives a fixed address that the
            // native call can read.
            var gch = GCHandle.Alloc(color_scheme.Value, GCHandleType.Pinned);
            try
            {
                return _FPDF_RenderPageBitmapWithColorScheme_Start(bitmap, page, start_x, start_y, size_x, size_y, rotate, flags, gch.AddrOfPinnedObject(), ref pause);
            }
            finally
            {
                // The handle is freed in this inner finally, even if the native call throws, and
                // before the outer finally releases the lock.
                gch.Free();
            }
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Same progressive start without a colour scheme; pause goes to the native call by ref.
    /// </summary>
    public int FPDF_RenderPageBitmap_Start(IntPtr bitmap, IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags, Native.IFSDK_PAUSE pause)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_RenderPageBitmap_Start(bitmap, page, start_x, start_y, size_x, size_y, rotate, flags, ref pause);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// The lock is taken again on each call, so in thread-safe mode other calls on this instance
    /// can run between render steps.
    /// </summary>
    public int FPDF_RenderPage_Continue(IntPtr page, Native.IFSDK_PAUSE pause)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_RenderPage_Continue(page, ref pause);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Ends progressive rendering for the page; call it after the last FPDF_RenderPage_Continue
    /// step.
    /// </summary>
    public void FPDF_RenderPage_Close(IntPtr page)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FPDF_RenderPage_Close(page);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// The file-write struct goes to the native call by ref, and flags is passed as a raw IntPtr.
    /// </summary>
    public bool FPDF_SaveAsCopy(IntPtr document, Native.FPDF_FILEWRITE pFileWrite, IntPtr flags)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_SaveAsCopy(document, ref pFileWrite, flags);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Same as FPDF_SaveAsCopy, with an extra fileVersion int forwarded to the native call
    /// unchanged.
    /// </summary>
    public bool FPDF_SaveWithVersion(IntPtr document, Native.FPDF_FILEWRITE pFileWrite, IntPtr flags, int fileVersion)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_SaveWithVersion(document, ref pFileWrite, flags, fileVersion);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Converts an index in the extracted text to a character index on the text page;
    /// FPDFText_GetTextIndexFromCharIndex converts the other way.
    /// </summary>
    public int FPDFText_GetCharIndexFromTextIndex(IntPtr text_page, int nTextIndex)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFText_GetCharIndexFromTextIndex(text_page, nTextIndex);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Inverse mapping of FPDFText_GetCharIndexFromTextIndex on the same text page handle.
    /// </summary>
    public int FPDFText_GetTextIndexFromCharIndex(IntPtr text_page, int nCharIndex)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFText_GetTextIndexFromCharIndex(text_page, nCharIndex);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// The count sets the index range 0 to count minus 1 for FPDF_GetSignatureObject.
    /// </summary>
    public int FPDF_GetSignatureCount(IntPtr document)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_GetSignatureCount(document);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// The signature handle it returns feeds every FPDFSignatureObj getter below; no close wrapper
    /// for it appears here.
    /// </summary>
    public IntPtr FPDF_GetSignatureObject(IntPtr document, int index)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_GetSignatureObject(document, index);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Raw bytes are gathered through GetArray with the element type byte and the signature
    /// captured in the lambda.
    /// </summary>
    public byte[] FPDFSignatureObj_GetContents(IntPtr signature)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetArray<byte>((data, len) => _FPDFSignatureObj_GetContents(signature, data, len), false);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Same GetArray path with uint elements, so the result is an array of byte-range values rather
    /// than bytes.
    /// </summary>
    public uint[] FPDFSignatureObj_GetByteRange(IntPtr signature)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetArray<uint>((data, len) => _FPDFSignatureObj_GetByteRange(signature, data, len), false);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Same byte-array path as FPDFSignatureObj_GetContents, bound to the certificate entry point.
    /// </summary>
    public byte[] FPDFSignatureObj_GetCert(IntPtr signature)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetArray<byte>((data, len) => _FPDFSignatureObj_GetCert(signature, data, len), false);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Uses GetByteString rather than GetString, as FPDFSignatureObj_GetTime also does, while
    /// FPDFSignatureObj_GetReason uses GetString.
    /// </summary>
    public string FPDFSignatureObj_GetSubFilter(IntPtr signature)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetByteString((data, len) => _FPDFSignatureObj_GetSubFilter(signature, data, len), true);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Read through GetString, unlike the sub-filter and time values, which go through
    /// GetByteString.
    /// </summary>
    public string FPDFSignatureObj_GetReason(IntPtr signature)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetString((data, len) => _FPDFSignatureObj_GetReason(signature, data, len));
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Read through GetByteString with the same flag as FPDFSignatureObj_GetSubFilter; the string
    /// is returned as produced, with no date parsing.
    /// </summary>
    public string FPDFSignatureObj_GetTime(IntPtr signature)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetByteString((data, len) => _FPDFSignatureObj_GetTime(signature, data, len), true);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Returns the native uint unchanged.
    /// </summary>
    public uint FPDFSignatureObj_GetDocMDPPermission(IntPtr signature)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFSignatureObj_GetDocMDPPermission(signature);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// The returned tree handle must be released with FPDF_StructTree_Close, and element handles
    /// obtained from it are used by the FPDF_StructElement calls below.
    /// </summary>
    public IntPtr FPDF_StructTree_GetForPage(IntPtr page)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_StructTree_GetForPage(page);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Releases a tree from FPDF_StructTree_GetForPage; only that tree's handle is passed.
    /// </summary>
    public void FPDF_StructTree_Close(IntPtr struct_tree)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FPDF_StructTree_Close(struct_tree);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// The count sets the index range 0 to count minus 1 for FPDF_StructTree_GetChildAtIndex.
    /// </summary>
    public int FPDF_StructTree_CountChildren(IntPtr struct_tree)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_StructTree_CountChildren(struct_tree);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Returns a top-level element handle that feeds the FPDF_StructElement getters.
    /// </summary>
    public IntPtr FPDF_StructTree_GetChildAtIndex(IntPtr struct_tree, int index)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_StructTree_GetChildAtIndex(struct_tree, index);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// The element's alternate text is read through GetString with the element captured in the
    /// lambda.
    /// </summary>
    public string FPDF_StructElement_GetAltText(IntPtr struct_element)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetString((data, len) => _FPDF_StructElement_GetAltText(struct_element, data, len));
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Same GetString path as the alt-text getter, bound to the actual-text entry point.
    /// </summary>
    public string FPDF_StructElement_GetActualText(IntPtr struct_element)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetString((data, len) => _FPDF_StructElement_GetActualText(struct_element, data, len));
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Same GetString path, bound to the element ID entry point.
    /// </summary>
    public string FPDF_StructElement_GetID(IntPtr struct_element)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetString((data, len) => _FPDF_StructElement_GetID(struct_element, data, len));
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Same GetString path, bound to the language entry point.
    /// </summary>
    public string FPDF_StructElement_GetLang(IntPtr struct_element)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetString((data, len) => _FPDF_StructElement_GetLang(struct_element, data, len));
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// attr_name is captured by the lambda along with the element, so the helper passes both on
    /// each native call.
    /// </summary>
    public string FPDF_StructElement_GetStringAttribute(IntPtr struct_element, string attr_name)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetString((data, len) => _FPDF_StructElement_GetStringAttribute(struct_element, attr_name, data, len));
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Returns the native int directly, without going through a string or array helper.
    /// </summary>
    public int FPDF_StructElement_GetMarkedContentID(IntPtr struct_element)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_StructElement_GetMarkedContentID(struct_element);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Same GetString path, bound to the element type entry point.
    /// </summary>
    public string FPDF_StructElement_GetType(IntPtr struct_element)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetString((data, len) => _FPDF_StructElement_GetType(struct_element, data, len));
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Same GetString path as FPDF_StructElement_GetType, bound to the object type entry point.
    /// </summary>
    public string FPDF_StructElement_GetObjType(IntPtr struct_element)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetString((data, len) => _FPDF_StructElement_GetObjType(struct_element, data, len));
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Same GetString path, bound to the title entry point.
    /// </summary>
    public string FPDF_StructElement_GetTitle(IntPtr struct_element)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetString((data, len) => _FPDF_StructElement_GetTitle(struct_element, data, len));
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// The count sets the index range 0 to count minus 1 for FPDF_StructElement_GetChildAtIndex and
    /// FPDF_StructElement_GetChildMarkedContentID.
    /// </summary>
    public int FPDF_StructElement_CountChildren(IntPtr struct_element)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_StructElement_CountChildren(struct_element);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Returns a child element handle that can be passed back into these same getters to walk down
    /// the tree.
    /// </summary>
    public IntPtr FPDF_StructElement_GetChildAtIndex(IntPtr struct_element, int index)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_StructElement_GetChildAtIndex(struct_element, index);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Takes the same child index as FPDF_StructElement_GetChildAtIndex but returns the native int.
    /// </summary>
    public int FPDF_StructElement_GetChildMarkedContentID(IntPtr struct_element, int index)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_StructElement_GetChildMarkedContentID(struct_element, index);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Lets a caller walk upward from an element; the handle is returned as the native call gives
    /// it.
    /// </summary>
    public IntPtr FPDF_StructElement_GetParent(IntPtr struct_element)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_StructElement_GetParent(struct_element);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }

    /// <summary>
    /// Returns the native attribute count unchanged.
    /// </summary>
    public int FPDF_StructElement_GetAttributeCount(IntPtr struct_element)
    {
        bool lockTaken = false;
        if (_threadSafe)
            Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDF_StructElement_GetAttributeCount(struct_element);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_lock);
        }
    }
}
