namespace Zalvavia.PDFiumCore;
/// <summary>
/// Provides functionalities for manipulating and interacting with PDF form fields and annotations.<br/>
/// Forms are PDF's way to create interactive documents, such as filling out forms or interacting with them.
/// </summary>
public class PdfFormModule
{
    /// <summary>
    /// Document that this handle belongs to.
    /// </summary>
    public PdfDocument Document { get; }

    /// <summary>
    /// The library instance of the document.
    /// </summary>
    public PdfiumLib Library
    {
        // This is read through Document on every access, so the module always uses the same
        // library instance as its document.
        get
        {
            return Document.Library;
        }
    }
    

    /// <summary>
    /// Create a new <see cref="PdfFormModule"/> instance for the specified document.
    /// </summary>
    /// <param name="document">Document that this handle belongs to.</param>
    public PdfFormModule(PdfDocument document)
    {
        // The document is stored as given. Every method reads Document.FormHandle at call time, so
        // it uses whatever form handle the document holds at that moment.
        Document = document;
    }

#region *Action* Methods

    /// <summary>Perform a document-level action in the specified forms module.</summary>
    /// <param name="aaType">Additional-action type.</param>
    /// <remarks>Call even if there is no document-level additional action for the event type.</remarks>
    public void DoDocumentAAction(PdfDocAActionType aaType)
    {
        // The enum is cast to its underlying int because the native entry point takes a plain
        // integer action type.
        Library.FORM_DoDocumentAAction(Document.FormHandle, (int)aaType);
    }

    /// <summary>Perform the JavaScript action of the specified forms module.</summary>
    public void DoDocumentJsAction()
    {
        Library.FORM_DoDocumentJSAction(Document.FormHandle);
    }

    /// <summary>Performs the 'open action' of the specified forms module.</summary>
    public void DoDocumentOpenAction()
    {
        Library.FORM_DoDocumentOpenAction(Document.FormHandle);
    }

    /// <summary>
    /// Perform a page acion in the specified forms module.
    /// </summary>
    /// <param name="page">Page handle (retrieved from FPDF_LoadPage).</param>
    /// <param name="aaType">Additional-action type (defined above).</param>
    public void DoPageAAction(PdfPage page, PdfPageAActionType aaType)
    {
        // In this call the page handle comes before the form handle, the reverse of most other
        // calls here. The order must match the native signature, because swapping two IntPtr
        // arguments still compiles.
        Library.FORM_DoPageAAction(page.Handle, Document.FormHandle, (int)aaType);
    }

    #endregion

#region *Can* Methods

    /// <summary>
    /// Check if the form content on the page can be redone.
    /// </summary>
    /// <param name="page">Page handle (retrieved from FPDF_LoadPage).</param>
    /// <returns><see langword="true"/> if a redo operation is available for the form field, <see langword="false"/> otherwise.</returns>
    public bool CanRedo(PdfPage page)
    {
        // Checking this before Redo avoids relying on Redo's false result.
        return Library.FORM_CanRedo(Document.FormHandle, page.Handle);
    }
    
    /// <summary>
    /// Check if the form content on the page can be undone.
    /// </summary>
    /// <param name="page">Page handle (retrieved from FPDF_LoadPage).</param>
    /// <returns><see langword="true"/> if an undo operation is available for the current state, <see langword="false"/> otherwise.</returns>
    public bool CanUndo(PdfPage page)
    {
        return Library.FORM_CanUndo(Document.FormHandle, page.Handle);
    }

#endregion

#region *Force* Methods

    /// <summary>
    /// Forces the form to drop the focus of the currently focused annotation.
    /// </summary>
    /// <returns><see langword="true"/> if succeed, <see langword="false"/> otherwise.</returns>
    public bool ForceToKillFocus()
    {
        // Returns the native success flag and has no page argument because focus is held per form.
        return Library.FORM_ForceToKillFocus(Document.FormHandle);
    }

#endregion

#region *Get* Methods

    /// <summary>
    /// Gets the focused annotation.
    /// </summary>
    /// <param name="pageIndex">Pointer to the annotation's page index.</param>
    /// <param name="annotation">Annotation in focus (or <see langword="null"/> if no annotation is in focus).</param>
    /// <returns><see langword="true"/> if succeed, <see langword="false"/> if any of the parameters are <see langword="null"/>,
    /// or if current focused object is not an annotation.</returns>
    public bool GetFocusedAnnotation(out int pageIndex, out PdfAnnotation? annotation)
    {
        // The native call fills pageIndex and the annotation handle together, and its bool result
        // is passed back unchanged.
        var result = Library.FORM_GetFocusedAnnot(Document.FormHandle, out pageIndex, out var annotationHandle);
        // This page is loaded from the index the native call returned, before the annotation
        // handle is checked.
        var page = Document.LoadPage(pageIndex);

        // A zero handle or a page that fails to load gives a null annotation even when the result
        // is true, so callers must check both.
        annotation = (annotationHandle == IntPtr.Zero || page == null) 
            ? null 
            : new(page, annotationHandle);

        // The result reflects only the native lookup, not whether an annotation object was built
        // here.
        return result;
    }
    
    /// <summary>
    /// Gets the text of focused annotation.
    /// </summary>
    /// <param name="page">Page handle (retrieved from FPDF_LoadPage).</param>
    /// <returns>The text of focused annotation, if applicable.</returns>
    public string? GetFocusedText(PdfPage page)
    {
        // The result is whatever the library wrapper returns for the focused annotation on this
        // page, and may be null.
        return Library.FORM_GetFocusedText(Document.FormHandle, page.Handle);
    }

    /// <summary>
    /// Gets the selected text within the given form.
    /// </summary>
    /// <param name="page">Page handle (retrieved from FPDF_LoadPage).</param>
    /// <returns>The selected text within the specified form, or <see langword="null"/> if no text is selected.</returns>
    public string? GetSelectedText(PdfPage page)
    {
        return Library.FORM_GetSelectedText(Document.FormHandle, page.Handle);
    }

#endregion

#region *OnHandle* Methods

    /// <summary>
    /// Call this member function after the user loads the document or navigates to a different page.
    /// </summary>
    /// <param name="page">Handle to the current page. Can't be <see langword="null"/>, otherwise no action is taken.</param>
    public void OnAfterLoadPage(PdfPage page)
    {
        // Here too the page handle comes first and the form handle second. This call belongs after
        // a page is loaded and before any input is sent to it.
        Library.FORM_OnAfterLoadPage(page.Handle, Document.FormHandle);
    }
    
    /// <summary>
    /// Call this member function before the page is closed.
    /// </summary>
    /// <param name="page">Handle to the current page. Can't be <see langword="null"/>, otherwise no action is taken.</param>
    /// <remarks>For example, as a side effect, this function invokes some JavaScript code blocks in the given document.</remarks>
    public void OnBeforeClosePage(PdfPage page)
    {
        // The page handle comes first in this call as well. It must run while the page handle is
        // still valid, before the page is closed.
        Library.FORM_OnBeforeClosePage(page.Handle, Document.FormHandle);
    }


    /// <summary>
    /// Performs actions when receiving character input.
    /// </summary>
    /// <param name="page">Handle to the page. Can't be <see langword="null"/>, otherwise no action is taken.</param>
    /// <param name="c">The character input.</param>
    /// <param name="modifier">Key modifier flags at the time. Can be <see cref="KeyboardModifier.None"/>.</param>
    /// <returns><see langword="true"/> if succeed, <see langword="false"/> otherwise.</returns>
    public bool OnChar(PdfPage page, char c, int modifier)
    {
        // The char is passed straight through as the character input. The modifier is a raw int of
        // KeyboardModifier flags, so several flags can be combined.
        return Library.FORM_OnChar(Document.FormHandle, page.Handle, c, modifier);
    }

    /// <summary>
    /// Performs actions when a page receives focus.
    /// </summary>
    /// <param name="page">Handle to the page. Can't be <see langword="null"/>, otherwise no action is taken.</param>
    /// <param name="modifier">Key modifier flags at the time. Can be <see cref="KeyboardModifier.None"/></param>
    /// <param name="pageX">X position in PDF "user space".</param>
    /// <param name="pageY">Y position in PDF "user space".</param>
    /// <returns><see langword="true"/> if succeed, <see langword="false"/> otherwise.</returns>
    public bool OnFocus(PdfPage page, int modifier, double pageX, double pageY)
    {
        // The coordinates are page user-space values and are not converted from device coordinates
        // here.
        return Library.FORM_OnFocus(Document.FormHandle, page.Handle, modifier, pageX, pageY);
    }

    /// <summary>
    /// Performs actions when a non-system key key is pressed.
    /// </summary>
    /// <param name="page">Handle to the page. Can't be <see langword="null"/>, otherwise no action is taken.</param>
    /// <param name="keyCode">Virtual keycode corresponding to the key. Can be found at fpdf_fwlevent.h. (Ex: KEY_HOME = 36, )</param>
    /// <param name="modifier">Key modifier flags at the time. Can be <see cref="KeyboardModifier.None"/>.</param>
    /// <returns><see langword="true"/> if succeed, <see langword="false"/> otherwise.</returns>
    public bool OnKeyDown(PdfPage page, int keyCode, int modifier)
    {
        // The key code is a raw virtual key code with no range check. Unknown codes are left to
        // the native layer.
        return Library.FORM_OnKeyDown(Document.FormHandle, page.Handle, keyCode, modifier);
    }

    /// <summary>
    /// Performs actions when a non-system key key is released.
    /// </summary>
    /// <param name="page">Handle to the page. Can't be <see langword="null"/>, otherwise no action is taken.</param>
    /// <param name="keyCode">Virtual keycode corresponding to the key. Can be found at fpdf_fwlevent.h. (Ex: KEY_HOME = 36, )</param>
    /// <param name="modifier">Key modifier flags at the time. Can be <see cref="KeyboardModifier.None"/>.</param>
    /// <returns><see langword="true"/> if succeed, <see langword="false"/> otherwise.</returns>
    public bool OnKeyUp(PdfPage page, int keyCode, int modifier)
    {
        // Each key-up should match a earlier key-down for the same key code.
        return Library.FORM_OnKeyUp(Document.FormHandle, page.Handle, keyCode, modifier);
    }

    /// <summary>
    /// Performs actions when double-clicking left mouse button.
    /// </summary>
    /// <remarks>Currently this member function doesn't perform anything.</remarks>
    /// <param name="page">Handle to the page. Can't be <see langword="null"/>, otherwise no action is taken.</param>
    /// <param name="modifier">Key modifier flags at the time. Can be <see cref="KeyboardModifier.None"/>.</param>
    /// <param name="pageX">X position in PDF "user space".</param>
    /// <param name="pageY">Y position in PDF "user space".</param>
    /// <returns><see langword="true"/> if succeed, <see langword="false"/> otherwise.</returns>
    public bool OnLButtonDoubleClick(PdfPage page, int modifier, double pageX, double pageY)
    {
        // The result is returned unchanged from the native call.
        return Library.FORM_OnLButtonDoubleClick(Document.FormHandle, page.Handle, modifier, pageX, pageY);
    }

    /// <summary>
    /// Performs actions when pressing the left mouse button.
    /// </summary>
    /// <param name="page">Handle to the page. Can't be <see langword="null"/>, otherwise no action is taken.</param>
    /// <param name="modifier">Key modifier flags at the time. Can be <see cref="KeyboardModifier.None"/>.</param>
    /// <param name="pageX">X position in PDF "user space".</param>
    /// <param name="pageY">Y position in PDF "user space".</param>
    /// <returns><see langword="true"/> if succeed, <see langword="false"/> otherwise.</returns>
    public bool OnLButtonDown(PdfPage page, int modifier, double pageX, double pageY)
    {
        // A full click needs a matching OnLButtonUp at the release point.
        return Library.FORM_OnLButtonDown(Document.FormHandle, page.Handle, modifier, pageX, pageY);
    }

    /// <summary>
    /// Performs actions when releasing the left mouse button.
    /// </summary>
    /// <param name="page">Handle to the page. Can't be <see langword="null"/>, otherwise no action is taken.</param>
    /// <param name="modifier">Key modifier flags at the time. Can be <see cref="KeyboardModifier.None"/>.</param>
    /// <param name="pageX">X position in PDF "user space".</param>
    /// <param name="pageY">Y position in PDF "user space".</param>
    /// <returns><see langword="true"/> if succeed, <see langword="false"/> otherwise.</returns>
    public bool OnLButtonUp(PdfPage page, int modifier, double pageX, double pageY)
    {
        // The release coordinates may differ from the press coordinates, and both are passed
        // through as given.
        return Library.FORM_OnLButtonUp(Document.FormHandle, page.Handle, modifier, pageX, pageY);
    }

    /// <summary>
    /// Performs actions when pressing the right mouse button. DOES NOT take ownership of <paramref name="page"/>.
    /// </summary>
    /// <remarks>Currently this member function doesn't perform anything.</remarks>
    /// <param name="page">Handle to the page. Can't be <see langword="null"/>, otherwise no action is taken.</param>
    /// <param name="modifier">Keyboard modifier. (<see cref="KeyboardModifier"/>)</param>
    /// <param name="pageX">X position in PDF "user space".</param>
    /// <param name="pageY">Y position in PDF "user space".</param>
    /// <returns><see langword="true"/> if succeed, <see langword="false"/> otherwise.</returns>
    public bool OnRButtonDown(PdfPage page, int modifier, double pageX, double pageY)
    {
        // The page is only borrowed for this call and its handle is not released.
        return Library.FORM_OnRButtonDown(Document.FormHandle, page.Handle, modifier, pageX, pageY);
    }

    /// <summary>
    /// Performs actions when releasing the right mouse button.
    /// </summary>
    /// <remarks>Currently this member function doesn't perform anything.</remarks>
    /// <param name="page">Handle to the page. Can't be <see langword="null"/>, otherwise no action is taken.</param>
    /// <param name="modifier">Keyboard modifier. (<see cref="KeyboardModifier"/>)</param>
    /// <param name="pageX">X position in PDF "user space".</param>
    /// <param name="pageY">Y position in PDF "user space".</param>
    /// <returns><see langword="true"/> if succeed, <see langword="false"/> otherwise.</returns>
    public bool OnRButtonUp(PdfPage page, int modifier, double pageX, double pageY)
    {
        return Library.FORM_OnRButtonUp(Document.FormHandle, page.Handle, modifier, pageX, pageY);
    }

    /// <summary>
    /// Performs actions when the mouse is hovering without pressing any button.
    /// </summary>
    /// <param name="page">Handle to the page. Can't be <see langword="null"/>, otherwise no action is taken.</param>
    /// <param name="modifier">Key modifier flags at the time. Can be <see cref="KeyboardModifier.None"/></param>
    /// <param name="pageX">X position in PDF "user space".</param>
    /// <param name="pageY">Y position in PDF "user space".</param>
    /// <returns><see langword="true"/> if succeed, <see langword="false"/> otherwise.</returns>
    public bool OnMouseMove(PdfPage page, int modifier, double pageX, double pageY)
    {
        // Hover movement is routed with the same form and page handles as the clicks, so the focus
        // state stays consistent.
        return Library.FORM_OnMouseMove(Document.FormHandle, page.Handle, modifier, pageX, pageY);
    }

    /// <summary>
    /// Performs actions when using the wheel button on the mouse.
    /// </summary>
    /// <remarks>Currently this member function doesn't perform anything.</remarks>
    /// <param name="page">Handle to the page. Can't be <see langword="null"/>, otherwise no action is taken.</param>
    /// <param name="modifier">Key modifier flags at the time. Can be <see cref="KeyboardModifier.None"/>.</param>
    /// <param name="pageCoord">Specifies the coordinates of the mouse pointer in PDF "user space".</param>
    /// <param name="deltaX">X delta of the mouse wheel. Specifies the distance the mouse wheel is rotated along the X axis</param>
    /// <param name="deltaY">Y delta of the mouse wheel. Specifies the distance the mouse wheel is rotated along the Y axis</param>
    /// <returns><see langword="true"/> if succeed, <see langword="false"/> otherwise.</returns>
    public bool OnMouseWheel(PdfPage page, int modifier, PdfiumLib.Native.FS_POINTF pageCoord, int deltaX, int deltaY)
    {
        // The wheel position is passed as a native point struct, unlike the other mouse calls,
        // which take separate doubles.
        return Library.FORM_OnMouseWheel(Document.FormHandle, page.Handle, modifier, pageCoord, deltaX, deltaY);
    }

    #endregion

#region *Redo* Methods

    /// <summary>
    /// Redo the latest operations on the given page.
    /// </summary>
    /// <param name="page">Page handle (retrieved from FPDF_LoadPage).</param>
    /// <returns><see langword="true"/> if a redo operation is available for the annotation, <see langword="false"/> otherwise.</returns>
    public bool Redo(PdfPage page)
    {
        // Redo and Undo act on the form's edit history for the given page. CanRedo can be checked
        // first to avoid a false result.
        return Library.FORM_Redo(Document.FormHandle, page.Handle);
    }

#endregion

#region *Replace* Methods

    /// <summary>
    /// Replaces the selected text given the form <paramref name="page"/> handle. The selection text is to be displayed
    /// with highlight and the caret will be placed at the end of the selected text.
    /// </summary>
    /// <param name="page">Page handle (retrieved from FPDF_LoadPage).</param>
    /// <param name="text">New text</param>
    public void ReplaceAndKeepSelection(PdfPage page, string text)
    {
        // The text is passed as a managed string and its marshalling is left to the library
        // wrapper. An empty string replaces the selection with nothing.
        Library.FORM_ReplaceAndKeepSelection(Document.FormHandle, page.Handle, text);
    }
    
    /// <summary>
    /// Replaces the selected text given the form <paramref name="page"/> handle. 
    /// </summary>
    /// <param name="page">Page handle (retrieved from FPDF_LoadPage).</param>
    /// <param name="text">New text.</param>
    /// <remarks>
    /// <para>The selection text is to be replaced with <paramref name="text"/>.</para>
    /// <para>The caret will be placed at the end of the selected text with no highlight.</para>
    /// </remarks>
    public void ReplaceSelection(PdfPage page, string text)
    {
        // This differs from ReplaceAndKeepSelection only in leaving no highlight after the
        // replacement.
        Library.FORM_ReplaceSelection(Document.FormHandle, page.Handle, text);
    }

#endregion

#region *Select* Methods
    /// <summary>
    /// Selects all of the text given the form <paramref name="page"/> handle.
    /// </summary>
    /// <param name="page">Page handle (retrieved from FPDF_LoadPage).</param>
    /// <returns><see langword="true"/> if select all succeeded, <see langword="false"/> otherwise.</returns>
    public bool SelectAllText(PdfPage page)
    {
        // A select-all is usually followed by GetSelectedText or ReplaceSelection on the same
        // page.
        return Library.FORM_SelectAllText(Document.FormHandle, page.Handle);
    }
#endregion

#region *Undo* Methods

    /// <summary>
    /// Undo the latest operations on the given page.
    /// </summary>
    /// <param name="page">Page handle (retrieved from FPDF_LoadPage).</param>
    /// <returns><see langword="true"/> if an undo operation is available for the page, <see langword="false"/> otherwise.</returns>
    public bool Undo(PdfPage page)
    {
        // A false result means there was nothing to undo or the undo could not be done.
        return Library.FORM_Undo(Document.FormHandle, page.Handle);
    }

#endregion

}
