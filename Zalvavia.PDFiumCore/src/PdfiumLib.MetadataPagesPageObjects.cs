using System;
using System.Runtime.InteropServices;
using System.Threading;
using static Zalvavia.PDFiumCore.PdfiumLib.Native;

namespace Zalvavia.PDFiumCore {
  /// <summary>
  /// PDFium API class
  /// </summary>
  public partial class PdfiumLib {
    /// <summary>
    /// Get the rectangle of a link annotation.
    /// </summary>
    /// <param name="link_annot">Handle to a link annotation.</param>
    /// <param name="rect">Buffer to receive the bounding box of the annotation.</param>
    /// <returns>Whether the call succeeded.</returns>
    public bool FPDFLink_GetAnnotRect(nint link_annot, out FS_RECTF rect) {
      // The out value is set before the lock and the native call because C# requires every out
      // parameter to be assigned. It is also passed by ref, so the native side writes into it. If
      // the call fails without writing, the caller still sees the empty rectangle.
      rect = FS_RECTF.Empty;

      bool lockTaken = false;
      if (_threadSafe) {
        // Monitor.Enter sets lockTaken to true only once the lock is really held. This lets the
        // finally block release it only when it was acquired, even if Enter itself is interrupted.
        // When _threadSafe is false, no lock is taken, and the native call runs unserialised on
        // the caller's thread.
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFLink_GetAnnotRect(link_annot, ref rect);
      } finally {
        // Exiting only when lockTaken is true keeps the monitor balanced. Calling Monitor.Exit on
        // a lock this thread does not hold would throw SynchronizationLockException and hide the
        // original exception.
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Return the number of quad points present in the provided link annotation.
    /// </summary>
    /// <param name="link_annot">Handle to a link annotation.</param>
    /// <returns>The number of quad points.</returns>
    public int FPDFLink_CountQuadPoints(nint link_annot) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFLink_CountQuadPoints(link_annot);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Return the quad points for the desired link annotation.
    /// </summary>
    /// <param name="link_annot">Handle to a link annotation.</param>
    /// <param name="quad_index">The quad index.</param>
    /// <param name="quad_points">Buffer to receive the quad points.</param>
    /// <returns>Whether the call succeeded.</returns>
    public bool FPDFLink_GetQuadPoints(nint link_annot, int quad_index, out FS_QUADPOINTSF quad_points) {
      // This is preset for the same reason as the rectangle: the out value must be assigned, and
      // it stays empty if the native call does not fill it.
      quad_points = FS_QUADPOINTSF.Empty;

      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFLink_GetQuadPoints(link_annot, quad_index, ref quad_points);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the additional-action at a specified event in the document's page.
    /// </summary>
    /// <param name="page">Handle to the page. Returned by <see cref="FPDF_LoadPage"/>.</param>
    /// <param name="aa_type">
    /// A type of additional aciton defined in :
    ///   <see cref="FPDFPAGE_AACTION.OPEN"/>
    ///   <see cref="FPDFPAGE_AACTION.CLOSE"/>
    /// </param>
    /// <returns>
    /// Handle to the action or <see cref="nint.Zero"/> if there are no such additional-action.
    /// </returns>
    public nint FPDF_GetPageAAction(nint page, int aa_type) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDF_GetPageAAction(page, aa_type);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get ID of the document file.
    /// </summary>
    /// <param name="document">Handle to a document.</param>
    /// <param name="id_type">The ID type, either <see cref="FPDF_FILEIDTYPE.PERMANENT"/> or <see cref="FPDF_FILEIDTYPE.CHANGING"/>.</param>
    /// <returns>A byte string of the file identifier.</returns>
    public byte[] FPDF_GetFileIdentifier(nint document, FPDF_FILEIDTYPE id_type) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // The file identifier is read with nullTerminated true, unlike the image and blob byte reads
        // in this class, which pass false.
        return GetArray<byte>((data, len) => {
          return _FPDF_GetFileIdentifier(document, id_type, data, len);
        }, nullTerminated: true);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the Metadata information for <paramref name="tag"/>.
    /// </summary>
    /// <param name="document">Handle to a document.</param>
    /// <param name="tag">The tag to retrieve (see constants with same name)</param>
    public string? FPDF_GetMetaText(nint document, string tag) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // The delegate receives the buffer and its length and returns the native result to
        // GetString. The whole read, including any repeated sizing call, happens under one lock
        // hold.
        return GetString((data, len) => {
          return _FPDF_GetMetaText(document, tag, data, len);
        });
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Set the metadata text for <paramref name="tag"/>.
    /// </summary>
    public bool FPDF_SetMetaText(nint document, string tag, string? text) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // A null text is sent as a zero pointer instead of being marshalled. The native side
        // therefore receives no string at all, which is not the same as an empty string.
        if (text is null) {
          return _FPDF_SetMetaText(document, tag, nint.Zero);
        } else {
          // StringToHGlobalUni allocates unmanaged memory holding the text as UTF-16 with a
          // terminating null character. The native call therefore gets a stable pointer that the
          // garbage collector will not move.
          var ptr = Marshal.StringToHGlobalUni(text);

          // The inner try/finally frees the unmanaged copy even if the native call throws. Because
          // the copy is freed as soon as the call returns, the native side must not keep the
          // pointer.
          try {
            return _FPDF_SetMetaText(document, tag, ptr);
          } finally {
            Marshal.FreeHGlobal(ptr);
          }
        }
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the page label for a page.
    /// </summary>
    /// <param name="document">Handle to the document.</param>
    /// <param name="page_index">The 0-based index of the page.</param>
    public string? FPDF_GetPageLabel(nint document, int page_index) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // The label is read under a single lock hold, so no other serialised call can change the
        // document between the sizing call and the read.
        return GetString((data, len) => {
          return _FPDF_GetPageLabel(document, page_index, data, len);
        });
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Create a new PDF document.
    /// </summary>
    public nint FPDF_CreateNewDocument() {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDF_CreateNewDocument();
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Create a new page in the provided document's <paramref name="page_index"/>.
    /// </summary>
    public nint FPDFPage_New(nint document, int page_index, double width, double height) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // page_index is passed as given. Width and height are doubles in the native engine's page
        // units.
        return _FPDFPage_New(document, page_index, width, height);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Delete the page at index.
    /// </summary>
    public void FPDFPage_Delete(nint document, int page_index) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // Pages after page_index move down by one, so indices held before this call are off by one
        // past the deleted page.
        _FPDFPage_Delete(document, page_index);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Move the given pages to a new index position.
    /// </summary>
    /// <param name="document">Handle to document.</param>
    /// <param name="page_indices">
    /// The ordered list of pages to move. No duplicates allowed.
    /// </param>
    /// <param name="dest_page_index">
    /// The new position of the pages. Must be strictly less than the number of pages in the document
    /// inclusive of the pages being moved.
    /// </param>
    /// <returns>Whether the operation succeeded or not.</returns>
    public bool FPDF_MovePages(nint document, int[] page_indices, int dest_page_index) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        unsafe {
          // The array is pinned only for the duration of the native call. The pointer must not be
          // kept past this block, because the garbage collector may move the array afterwards.
          fixed (int* ptr = page_indices) {
            int count = page_indices.Length;
            // An empty array is passed as a zero pointer with a count of 0, so the native side
            // never receives a pointer into a zero-length buffer. For example, indices {2, 5} give
            // count 2 and a pointer to the first element.
            return _FPDF_MovePages(document, count == 0 ? nint.Zero : new nint(ptr), count, dest_page_index);
          }
        }
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the rotation of <paramref name="page"/>.
    /// </summary>
    public int FPDFPage_GetRotation(nint page) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPage_GetRotation(page);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Set the rotation of <paramref name="page"/>.
    /// </summary>
    public void FPDFPage_SetRotation(nint page, int rotate) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // rotate is forwarded unchanged. The wrapper does no range check.
        _FPDFPage_SetRotation(page, rotate);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Insert the given <paramref name="page_object"/> into the <paramref name="page"/>.
    /// </summary>
    public void FPDFPage_InsertObject(nint page, nint page_object) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        _FPDFPage_InsertObject(page, page_object);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Insert the given <paramref name="page_object"/> into <paramref name="page"/> at the specified <paramref name="index"/>.
    /// </summary>
    public bool FPDFPage_InsertObjectAtIndex(nint page, nint page_object, int index) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // The native result reports whether the index was accepted. The wrapper does not check
        // index itself.
        return _FPDFPage_InsertObjectAtIndex(page, page_object, index);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Remove the given <paramref name="page_object"/> from the <paramref name="page"/>.
    /// </summary>
    public bool FPDFPage_RemoveObject(nint page, nint page_object) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // The native result reports whether the object was found and removed. The object handle
        // itself is not destroyed here.
        return _FPDFPage_RemoveObject(page, page_object);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get number of page objects inside <paramref name="page"/>.
    /// </summary>
    public int FPDFPage_CountObjects(nint page) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPage_CountObjects(page);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get object in <paramref name="page"/> at <paramref name="index"/>.
    /// </summary>
    public nint FPDFPage_GetObject(nint page, int index) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPage_GetObject(page, index);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Checks if <paramref name="page"/> contains transparency.
    /// </summary>
    public bool FPDFPage_HasTransparency(nint page) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPage_HasTransparency(page);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Generate new content for a <paramref name="page"/>.
    /// </summary>
    public bool FPDFPage_GenerateContent(nint page) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // Generation runs inside the lock, so no other serialised call can edit the page's objects
        // while its content is being rebuilt.
        return _FPDFPage_GenerateContent(page);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Destroy the page object by releasing its resources.
    /// </summary>
    public void FPDFPageObj_Destroy(nint page_object) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // After this call the handle must not be used again, including through the other
        // page-object wrappers in this class.
        _FPDFPageObj_Destroy(page_object);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Check whether the page object is transparent or not.
    /// </summary>
    /// <param name="page_object">Handle to a page object.</param>
    /// <returns>True if some part of the shape is non-opaque, false on all other cases.</returns>
    public bool FPDFPageObj_HasTransparency(nint page_object) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPageObj_HasTransparency(page_object);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get type of <paramref name="page_object"/>.
    /// </summary>
    public int FPDFPageObj_GetType(nint page_object) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPageObj_GetType(page_object);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get resource name of an <paramref name="page_object"/>.
    /// </summary>
    public string FPDFPageObj_GetResourceName(nint page_object) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return GetByteString((data, len) => {
          return _FPDFPageObj_GetResourceName(page_object, data, len);
        }, true)!;
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Returns whether a <paramref name="page_object"/> is said to be "active".
    /// </summary>
    public bool FPDFPageObj_GetIsActive(nint page_object) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // This returns false both when the native call fails and when the object is inactive, so
        // callers cannot tell the two apart. The out flag is read only when the call succeeded,
        // because of short-circuit evaluation.
        return _FPDFPageObj_GetIsActive(page_object, out bool active) && active;
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Sets the "active" state of a particular <paramref name="page_object"/>.
    /// </summary>
    public bool FPDFPageObj_SetIsActive(nint page_object, bool active) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPageObj_SetIsActive(page_object, active);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Transform <paramref name="page_object"/> by given matrix.
    /// </summary>
    public void FPDFPageObj_Transform(nint page_object,
        double a, double b, double c,
        double d, double e, double f
    ) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // The six values are the matrix entries a to f in the order the native call expects. For
        // example, (1, 0, 0, 1, 10, 20) only moves the object by 10 and 20.
        _FPDFPageObj_Transform(page_object, a, b, c, d, e, f);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Transform <paramref name="page_object"/> by given matrix.
    /// </summary>
    public bool FPDFPageObj_TransformF(nint page_object, ref FS_MATRIX matrix) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // The caller's variable is passed straight through by ref, so any write made by the native
        // side is visible to the caller.
        return _FPDFPageObj_TransformF(page_object, ref matrix);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the transform matrix of <paramref name="page_object"/>.
    /// </summary>
    public bool FPDFPageObj_GetMatrix(nint page_object, out FS_MATRIX matrix) {
      // The matrix starts empty so the out parameter is assigned even if the native call leaves it
      // untouched on failure.
      matrix = FS_MATRIX.Empty;

      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPageObj_GetMatrix(page_object, ref matrix);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Set the transform matrix of <paramref name="page_object"/>.
    /// </summary>
    public bool FPDFPageObj_SetMatrix(nint page_object, FS_MATRIX matrix) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // matrix is a by-value parameter here, so passing it by ref hands the native side the
        // method's own copy. The caller's struct is never changed.
        return _FPDFPageObj_SetMatrix(page_object, ref matrix);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Apply transforms to the annotations container of a <paramref name="page"/>.
    /// </summary>
    public void FPDFPage_TransformAnnots(nint page,
        double a, double b, double c,
        double d, double e, double f
    ) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // The argument order matches FPDFPageObj_Transform, so the same six values move
        // annotations and page objects alike.
        _FPDFPage_TransformAnnots(page, a, b, c, d, e, f);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Create a new image object.
    /// </summary>
    public nint FPDFPageObj_NewImageObj(nint document) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPageObj_NewImageObj(document);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get number of content marks in page object.
    /// </summary>
    public int FPDFPageObj_CountMarks(nint page_object) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPageObj_CountMarks(page_object);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get content mark ID of page object.
    /// </summary>
    public int FPDFPageObj_GetMarkedContentID(nint page_object) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPageObj_GetMarkedContentID(page_object);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get content mark in page object at a given index.
    /// </summary>
    public nint FPDFPageObj_GetMark(nint page_object, uint index) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // The uint index is widened through nint. In a 32-bit process, an index above int.MaxValue
        // makes new nint throw OverflowException before the native call is made.
        return _FPDFPageObj_GetMark(page_object, new nint(index));
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Add a new content mark to a page object.
    /// </summary>
    public nint FPDFPageObj_AddMark(nint page_object, string name) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // name is marshalled by the native signature. The returned handle is zero when the mark
        // could not be added.
        return _FPDFPageObj_AddMark(page_object, name);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Remove a content mark from a page object.
    /// </summary>
    public bool FPDFPageObj_RemoveMark(nint page_object, nint mark) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPageObj_RemoveMark(page_object, mark);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the name of a content mark.
    /// </summary>
    public bool FPDFPageObjMark_GetName(nint mark, out string name) {
      // success is captured by the lambda and overwritten on every call of the delegate. The value
      // returned is therefore the result of the last native call that GetString made.
      bool success;
      name = string.Empty;
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        success = false;
        // The null-forgiving operator assumes GetString yields a string here. The out value is set
        // to string.Empty up front so that it is assigned even before the lock is taken.
        name = GetString((data, len) => {
          // buflen starts at the buffer size offered. The native call replaces it with the length
          // it needs, and that value is returned to GetString as the required size.
          nint buflen = len;
          success = _FPDFPageObjMark_GetName(mark, data, len, ref buflen);
          return buflen;
        })!;
        return success;
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the number of key/value pair parameters in a content mark.
    /// </summary>
    public int FPDFPageObjMark_CountParams(nint mark) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPageObjMark_CountParams(mark);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the key of a property in a content mark.
    /// </summary>
    public string FPDFPageObjMark_GetParamKey(nint mark, uint index) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return GetString(new MarkParamKeyReader { owner = this, mark = mark, index = index }.ReadParamKey)!;
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the value type of a property in a content mark by key.
    /// </summary>
    public int FPDFPageObjMark_GetParamValueType(nint mark, string key) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPageObjMark_GetParamValueType(mark, key);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the value of a number property in a content mark by key as int.
    /// </summary>
    public bool FPDFPageObjMark_GetParamIntValue(nint mark, string key, out int out_value) {
      // out_value is 0 unless the native call writes a number, so the return value decides whether
      // 0 is real.
      out_value = 0;

      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPageObjMark_GetParamIntValue(mark, key, ref out_value);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the value of a string property in a content mark by key.
    /// </summary>
    public bool FPDFPageObjMark_GetParamStringValue(nint mark, string key, out string value) {
      bool success;
      value = string.Empty;

      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        success = false;
        // This uses the same pattern as the mark name. success holds the outcome of the last
        // native call, and buflen carries the needed length back to GetString.
        value = GetString((data, len) => {
          nint buflen = len;
          success = _FPDFPageObjMark_GetParamStringValue(mark, key, data, len, ref buflen);
          return buflen;
        })!;
        return success;
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the value of a BLOB property in a content mark by key.
    /// </summary>
    public bool FPDFPageObjMark_GetParamBlobValue(nint mark, string key, out byte[] value) {
      bool success;
      // An empty array is the result seen if GetArray produced nothing before an exception.
      value = Array.Empty<byte>();

      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        success = false;
        // Blob data is read with nullTerminated false, while the file identifier is read with
        // nullTerminated true. Changing this flag changes how GetArray treats the returned bytes.
        value = GetArray<byte>((data, len) => {
          // buflen starts as the offered length and is overwritten by the native call with the
          // size the blob needs. Returning it lets GetArray size the next buffer.
          var buflen = len;
          success = _FPDFPageObjMark_GetParamBlobValue(mark, key, data, len, ref buflen);
          return buflen;
        }, nullTerminated: false);
        return success;
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Set the value of an int property in a content mark by key.
    /// </summary>
    public bool FPDFPageObjMark_SetIntParam(nint document, nint page_object, nint mark, string key, int value) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPageObjMark_SetIntParam(document, page_object, mark, key, value);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Set the value of a string property in a content mark by key.
    /// </summary>
    public bool FPDFPageObjMark_SetStringParam(nint document, nint page_object, nint mark, string key, string value) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPageObjMark_SetStringParam(document, page_object, mark, key, value);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Set the value of a BLOB property in a content mark by key.
    /// </summary>
    public bool FPDFPageObjMark_SetBlobParam(nint document, nint page_object, nint mark, string key, byte[] value) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        unsafe {
          // An empty blob is sent as a zero pointer with a count of 0. A non-empty blob is pinned
          // only while the native call copies or reads it. For example, a 4-byte value gives count
          // 4 and a pointer to its first byte.
          fixed (byte* ptr = value) {
            int count = value.Length;
            // count is the array length in bytes, because the element type is byte.
            return _FPDFPageObjMark_SetBlobParam(document, page_object, mark, key, count == 0 ? nint.Zero : new nint(ptr), count);
          }
        }
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Remove a property from a content mark by key.
    /// </summary>
    public bool FPDFPageObjMark_RemoveParam(nint page_object, nint mark, string key) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPageObjMark_RemoveParam(page_object, mark, key);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Experimental API.
    /// Load a JPEG image and set it to a given page object.
    /// </summary>
    public bool FPDFImageObj_LoadJpegFile(nint[] pages, nint image_object, FPDF_FILEACCESS file_access) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // With no pages, the native side gets a zero pointer and a count of 0 instead of a pinned
        // empty array. The image object and file access are still passed through.
        if (pages.Length == 0) {
          return _FPDFImageObj_LoadJpegFile(nint.Zero, 0, image_object, ref file_access);
        }
        unsafe {
          // The pages array stays pinned only until the native call returns. file_access is passed
          // by ref to a local copy, so changes made by the native side never reach the caller's
          // struct.
          fixed (nint* ptr = pages) {
            return _FPDFImageObj_LoadJpegFile(new nint(ptr), pages.Length, image_object, ref file_access);
          }
        }
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Experimental API.
    /// Load a JPEG image and set it to a given page object. Keeps data in memory.
    /// </summary>
    public bool FPDFImageObj_LoadJpegFileInline(nint[] pages, nint image_object, FPDF_FILEACCESS file_access) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // This mirrors FPDFImageObj_LoadJpegFile: an empty pages array becomes a zero pointer with
        // count 0.
        if (pages.Length == 0) {
          return _FPDFImageObj_LoadJpegFileInline(nint.Zero, 0, image_object, ref file_access);
        }

        unsafe {
          // The pin ends when this block exits, so the native side must not keep the page array
          // pointer.
          fixed (nint* ptr = pages) {
            return _FPDFImageObj_LoadJpegFileInline(new nint(ptr), pages.Length, image_object, ref file_access);
          }
        }
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Set the transform matrix of an image object.
    /// </summary>
    public bool FPDFImageObj_SetMatrix(nint image_object,
        double a, double b, double c,
        double d, double e, double f
    ) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // The arguments follow the same a to f order as FPDFPageObj_Transform.
        return _FPDFImageObj_SetMatrix(image_object, a, b, c, d, e, f);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Set a bitmap to an image object.
    /// </summary>
    public bool FPDFImageObj_SetBitmap(nint[] pages, nint image_object, nint bitmap) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // An empty pages array is passed as a zero pointer with count 0. Otherwise the array is
        // pinned for the call only.
        if (pages.Length == 0) {
          return _FPDFImageObj_SetBitmap(nint.Zero, 0, image_object, bitmap);
        }
        unsafe {
          fixed (nint* ptr = pages) {
            return _FPDFImageObj_SetBitmap(new nint(ptr), pages.Length, image_object, bitmap);
          }
        }
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get a bitmap rasterization of an image object.
    /// </summary>
    public nint FPDFImageObj_GetBitmap(nint image_object) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFImageObj_GetBitmap(image_object);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get a rendered bitmap of an image object.
    /// </summary>
    public nint FPDFImageObj_GetRenderedBitmap(nint document, nint page, nint image_object) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFImageObj_GetRenderedBitmap(document, page, image_object);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the decoded image data of an image object.
    /// </summary>
    public byte[] FPDFImageObj_GetImageDataDecoded(nint image_object) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // Decoded and raw image data are both read without zero padding. The returned array is the
        // bytes the native side reports.
        return GetArray<byte>((data, len) => {
          return _FPDFImageObj_GetImageDataDecoded(image_object, data, len);
        }, nullTerminated: false);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the raw image data of an image object.
    /// </summary>
    public byte[] FPDFImageObj_GetImageDataRaw(nint image_object) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return GetArray<byte>((data, len) => {
          return _FPDFImageObj_GetImageDataRaw(image_object, data, len);
        }, nullTerminated: false);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Experimental API.
    /// Get the number of filters (i.e. decoders) of the image in an image object.
    /// </summary>
    public int FPDFImageObj_GetImageFilterCount(nint image_object) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFImageObj_GetImageFilterCount(image_object);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Experimental API.
    /// Get the filter at the <paramref name="index"/> of <paramref name="image_object"/>'s list of filters.
    /// </summary>
    public string? FPDFImageObj_GetImageFilter(nint image_object, int index) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // This is decoded with GetUtf8String, unlike the metadata and label readers, which use
        // GetString.
        return GetUtf8String((data, len) => {
          return _FPDFImageObj_GetImageFilter(image_object, index, data, len);
        });
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the image metadata of <paramref name="image_object"/>.
    /// </summary>
    public bool FPDFImageObj_GetImageMetadata(nint image_object, nint page, ref FPDF_IMAGEOBJ_METADATA metadata) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFImageObj_GetImageMetadata(image_object, page, ref metadata);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the image size in pixels. Faster method to get only image size.
    /// </summary>
    public bool FPDFImageObj_GetImagePixelSize(nint image_object, ref uint width, ref uint height) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // width and height are passed by ref, so the caller's values stay unchanged if the call
        // does not write them.
        return _FPDFImageObj_GetImagePixelSize(image_object, ref width, ref height);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the decoded ICC profile data of <paramref name="image_object"/>.
    /// </summary>
    public bool FPDFImageObj_GetIccProfileDataDecoded(nint image_object, nint page, out byte[] icc_data) {
      bool success;
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        success = false;
        // icc_data is assigned inside the try block. If GetArray throws, the method exits through
        // the exception, so the out value is never observed unassigned.
        icc_data = GetArray<byte>((data, len) => {
          // As with the blob value, buflen begins as the offered length and comes back as the
          // needed length. success reflects only the final native call.
          var buflen = len;
          success = _FPDFImageObj_GetIccProfileDataDecoded(image_object, page, data, len, ref buflen);
          return buflen;
        }, nullTerminated: false);
        return success;
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Create a new path object at an initial position.
    /// </summary>
    public nint FPDFPageObj_CreateNewPath(float x, float y) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // The coordinates are floats, unlike the double matrix values used by the transform calls.
        return _FPDFPageObj_CreateNewPath(x, y);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Create a closed path consisting of a rectangle.
    /// </summary>
    public nint FPDFPageObj_CreateNewRect(float x, float y, float w, float h) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // x and y give the rectangle's corner, and w and h its size, as floats.
        return _FPDFPageObj_CreateNewRect(x, y, w, h);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the bounding box of a page object.
    /// </summary>
    public bool FPDFPageObj_GetBounds(nint page_object, ref float left, ref float bottom, ref float right, ref float top) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // The four bounds are caller-owned ref values. Only a true return means they were written.
        return _FPDFPageObj_GetBounds(page_object, ref left, ref bottom, ref right, ref top);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the quad points that bounds a page object.
    /// </summary>
    public bool FPDFPageObj_GetRotatedBounds(nint page_object, out FS_QUADPOINTSF quad_points) {
      // The quad points start empty and are passed by ref. If the call fails without writing, the
      // caller gets the empty value.
      quad_points = FS_QUADPOINTSF.Empty;

      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPageObj_GetRotatedBounds(page_object, ref quad_points);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Set the blend mode of page object.
    /// </summary>
    public void FPDFPageObj_SetBlendMode(nint page_object, string blend_mode) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // The blend mode name is passed as a string and has no result to check.
        _FPDFPageObj_SetBlendMode(page_object, blend_mode);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Set the stroke color of a page object in RGBA.
    /// </summary>
    public bool FPDFPageObj_SetStrokeColor(nint page_object, uint R, uint G, uint B, uint A) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // Each channel is a uint forwarded unchanged. The wrapper does not clamp values.
        return _FPDFPageObj_SetStrokeColor(page_object, R, G, B, A);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Get the stroke color of a page object in RGBA.
    /// </summary>
    public bool FPDFPageObj_GetStrokeColor(nint page_object, out uint R, out uint G, out uint B, out uint A) {
      // All four channels start at 0. A failed call that writes nothing leaves the caller with
      // zeros rather than unassigned values.
      R = G = B = A = 0;
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        return _FPDFPageObj_GetStrokeColor(page_object, ref R, ref G, ref B, ref A);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }

    /// <summary>
    /// Set the stroke width of a page object.
    /// </summary>
    public bool FPDFPageObj_SetStrokeWidth(nint page_object, float width) {
      bool lockTaken = false;
      if (_threadSafe) {
        Monitor.Enter(_lock, ref lockTaken);
      }
      try {
        // width is forwarded unchanged. The native result reports whether it was applied.
        return _FPDFPageObj_SetStrokeWidth(page_object, width);
      } finally {
        if (lockTaken) {
          Monitor.Exit(_lock);
        }
      }
    }
  }
}
