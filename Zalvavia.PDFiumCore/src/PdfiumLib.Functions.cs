/*
 * Forwards calls to native entry points held in this class's underscore-prefixed members and
 * guards each call with one shared monitor on `_lock`, taken only when `_threadSafe` is set. The
 * calls cover page-to-device mapping, bitmaps, viewer preferences, named destinations, inspection
 * of PDF objects, XFA packets, a few optional entry points, string handles and annotations. Each
 * public method follows the same pattern: it assigns its out values, takes the lock if needed,
 * calls the delegate inside `try` and releases the lock in `finally`. Text and array results go
 * through the helpers `GetString`, `GetUtf8String`, `GetByteString` and `GetArray`, which receive
 * a callback taking a buffer and a length. Four optional entry points are checked for null first
 * and throw `NotSupportedException` before any lock is taken.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using static Zalvavia.PDFiumCore.PdfiumLib.Native;


namespace Zalvavia.PDFiumCore;

public unsafe partial class PdfiumLib
    {
    /// <summary>
    /// Maps the page point (page_x, page_y) into device pixels for the given start, size and
    /// rotation. The results come back through ref arguments, which the delegate fills while the
    /// lock is held.
    /// </summary>
    public bool FPDF_PageToDevice(nint page, int start_x, int start_y, int size_x, int size_y, int rotate, double page_x, double page_y, out int device_x, out int device_y)
        {
        // An out parameter must be definitely assigned before it can be passed by ref below, so
        // both start at 0. The caller sees 0 for any value the native call leaves unwritten.
        device_x = 0;
        device_y = 0;
        // The flag starts false so that when `_threadSafe` is off, the finally block sees it unset
        // and skips `Monitor.Exit` on a lock that was never taken.
        bool _acquired = false;

        if (_threadSafe)
            {
            // The ref overload sets `_acquired` to true only once the monitor is really held. If
            // `Enter` itself throws, the flag stays false and the finally block does not try to
            // exit an unheld lock.
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            // The return sits inside `try`, so the native result is computed before `finally`
            // runs. The lock therefore covers the whole call, including the writes through
            // `device_x` and `device_y`.
            return _FPDF_PageToDevice(page, start_x, start_y, size_x, size_y, rotate,
                                                                              page_x, page_y, ref device_x, ref device_y);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Returns the handle exactly as the delegate gives it. No zero check is made here, so the
    /// caller must interpret the value itself.
    /// </summary>
    public nint FPDFBitmap_Create(int width, int height, bool alpha)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFBitmap_Create(width, height, alpha);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// The `first_scan` pointer and `stride` are passed as given. This wrapper neither allocates,
    /// pins nor copies anything behind `first_scan`.
    /// </summary>
    public nint FPDFBitmap_CreateEx(int width, int height, int format, nint first_scan, int stride)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return _FPDFBitmap_CreateEx(width, height, format, first_scan, stride);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards the bitmap handle and returns the format code as an int, without mapping it to any
    /// enum.
    /// </summary>
    public int FPDFBitmap_GetFormat(nint bitmap)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return _FPDFBitmap_GetFormat(bitmap);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// `color` travels as an `nint` and is forwarded unchanged, together with the rectangle given
    /// by its left, top, width and height.
    /// </summary>
    public bool FPDFBitmap_FillRect(nint bitmap, int left, int top, int width, int height, nint color)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return _FPDFBitmap_FillRect(bitmap, left, top, width, height, color);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                { 
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Only fetching the pointer is locked. The lock is released on return, so any read or write
    /// through the returned buffer happens outside the monitor.
    /// </summary>
    public nint FPDFBitmap_GetBuffer(nint bitmap)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return _FPDFBitmap_GetBuffer(bitmap);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Plain locked query. It returns whatever width the delegate reports for the handle.
    /// </summary>
    public int FPDFBitmap_GetWidth(nint bitmap)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFBitmap_GetWidth(bitmap);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Plain locked query. It returns whatever height the delegate reports for the handle.
    /// </summary>
    public int FPDFBitmap_GetHeight(nint bitmap)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFBitmap_GetHeight(bitmap);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Plain locked query. It returns whatever stride the delegate reports, which callers pair with
    /// the buffer pointer from `FPDFBitmap_GetBuffer`.
    /// </summary>
    public int FPDFBitmap_GetStride(nint bitmap)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFBitmap_GetStride(bitmap);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Returns nothing, so no outcome of the destroy call reaches the caller through this wrapper.
    /// </summary>
    public void FPDFBitmap_Destroy(nint bitmap)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            this._FPDFBitmap_Destroy(bitmap);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards the document handle and returns the delegate's bool unchanged.
    /// </summary>
    public bool FPDF_VIEWERREF_GetPrintScaling(nint document)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return _FPDF_VIEWERREF_GetPrintScaling(document);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards the document handle and returns the copy count as the delegate reports it.
    /// </summary>
    public int FPDF_VIEWERREF_GetNumCopies(nint document)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_VIEWERREF_GetNumCopies(document);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// The returned `nint` is the page-range handle that `FPDF_VIEWERREF_GetPrintPageRangeCount`
    /// and `FPDF_VIEWERREF_GetPrintPageRangeElement` take as their `pagerange` argument.
    /// </summary>
    public nint FPDF_VIEWERREF_GetPrintPageRange(nint document)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_VIEWERREF_GetPrintPageRange(document);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    public uint FPDF_VIEWERREF_GetPrintPageRangeCount(nint pagerange)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            // The cast to `uint` exposes the count as unsigned. In an unchecked context, a value
            // outside `uint`'s range wraps instead of throwing.
            return (uint)this._FPDF_VIEWERREF_GetPrintPageRangeCount(pagerange);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// `index` is `uint` in the public signature but is converted to `nint` for the delegate, as
    /// the cast below shows.
    /// </summary>
    public int FPDF_VIEWERREF_GetPrintPageRangeElement(nint pagerange, uint index)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_VIEWERREF_GetPrintPageRangeElement(pagerange, (nint)index);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// The delegate already returns `FPDF_DUPLEXTYPE`, so no numeric conversion happens in this
    /// wrapper.
    /// </summary>
    public FPDF_DUPLEXTYPE FPDF_VIEWERREF_GetDuplex(nint document)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_VIEWERREF_GetDuplex(document);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Reads a viewer-preference name for `key` through `GetUtf8String`, which supplies the output
    /// buffer and length to the callback. The key is encoded afresh on every callback invocation.
    /// </summary>
    public string FPDF_VIEWERREF_GetName(nint document, string key)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return GetUtf8String((data, len) =>
                {
                // The key is UTF-8 encoded with an explicit terminator appended. For "ab", this
                // gives three bytes: 0x61, 0x62, 0x00.
                byte[] bytes = Encoding.UTF8.GetBytes(key + '\0');
                // Pinning keeps the GC from moving `bytes` while the native call reads it.
                // `keyPtr` is valid only inside this block.
                fixed (byte* bytesPtr = bytes)
                    {
                    IntPtr keyPtr = new(bytesPtr);
                    return this._FPDF_VIEWERREF_GetName(document, keyPtr, data, len);
                    }
                });
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    public uint FPDF_CountNamedDests(nint document)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            // Same unsigned conversion as the page-range count. A value outside `uint`'s range
            // wraps rather than throwing in an unchecked context.
            return (uint)this._FPDF_CountNamedDests(document);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// `name` is handed to the delegate as a .NET string. How it is marshalled is set by that
    /// delegate's declaration, not by this wrapper.
    /// </summary>
    public nint FPDF_GetNamedDestByName(nint document, string name)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_GetNamedDestByName(document, name);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// This overload wants only the destination handle.
    /// </summary>
    public nint FPDF_GetNamedDest(nint document, int index)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            // `buflen` is a throwaway local. It is passed by ref together with a zero buffer, and
            // whatever the native call writes into it is discarded.
            nint buflen = IntPtr.Zero;
            return this._FPDF_GetNamedDest(document, index, 0, ref buflen);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Returns the destination handle and its name. It makes one native call to get the handle and
    /// the needed size, then fills the name through `GetString`.
    /// </summary>
    public nint FPDF_GetNamedDest(nint document, int index, out string name)
        {
        nint bufLen;
        nint dest;
        // `name` starts empty, so both the early return at 524 and a failed lookup leave the
        // caller with "" rather than null.
        name = string.Empty;

        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            bufLen = 0;
            // The first call passes no buffer. It yields the handle, and `bufLen` receives the
            // size the name needs.
            dest = this._FPDF_GetNamedDest(document, index, 0, ref bufLen);
            // A zero handle means the index gave no destination. The method returns at once, and
            // `name` stays empty.
            if (dest == IntPtr.Zero)
                {
                return dest;
                }

            // The lambda captures `bufLen` and `dest`, so assignments inside it update these same
            // locals. The handle returned at 538 comes from the last native call made through the
            // lambda.
            name = GetString((data, len) =>
                          {
                          // A length request of zero is answered from the size already learned at
                          // 521, with no further native call.
                          if (len == 0)
                              {
                              return bufLen;
                              }

                          // The second call writes into `data`. It passes `bufLen` by ref rather
                          // than `len`, and the value returned to `GetString` is `bufLen` as the
                          // native call leaves it.
                          dest = this._FPDF_GetNamedDest(document, index, data, ref bufLen);
                          return bufLen;
                          });

            return dest;
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards the object handle and returns the object number the delegate reports.
    /// </summary>
    public int FPDF_GetObjNum(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_GetObjNum(obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards the object handle and returns the generation number the delegate reports.
    /// </summary>
    public int FPDF_GetGenNum(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_GetGenNum(obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Returns the object type as a raw int. No enum is applied here.
    /// </summary>
    public int FPDF_GetType(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_GetType(obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Text goes through `GetString`. The callback just forwards the buffer and length, and the
    /// helper decides how the bytes become a string.
    /// </summary>
    public string FPDF_GetText(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return GetString((data, len) => this._FPDF_GetText(obj, data, len));
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Unlike `FPDF_GetText`, this one goes through `GetByteString` with `true` as its second
    /// argument.
    /// </summary>
    public string FPDF_GetRawText(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return GetByteString((data, len) => this._FPDF_GetRawText(obj, data, len), true);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Returns the delegate's `float` unchanged. No conversion happens in this wrapper.
    /// </summary>
    public float FPDF_GetNumber(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_GetNumber(obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Returns the delegate's int unchanged.
    /// </summary>
    public int FPDF_GetInteger(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_GetInteger(obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards `obj` and returns the handle the delegate gives back, with no zero check.
    /// </summary>
    public nint FPDF_GetDirect(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_GetDirect(obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// This is the first of a run of type predicates. Each one only forwards `obj` under the lock
    /// and returns the delegate's bool, so a zero handle is passed straight through.
    /// </summary>
    public bool FPDF_IsArray(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_IsArray(obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Same locked pass-through predicate as `FPDF_IsArray`, for the boolean case.
    /// </summary>
    public bool FPDF_IsBoolean(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_IsBoolean(obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Same locked pass-through predicate, for the dictionary case.
    /// </summary>
    public bool FPDF_IsDictionary(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_IsDictionary(obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Same locked pass-through predicate, for the name case.
    /// </summary>
    public bool FPDF_IsName(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_IsName(obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Same locked pass-through predicate, for the null case.
    /// </summary>
    public bool FPDF_IsNull(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_IsNull(obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Same locked pass-through predicate, for the number case.
    /// </summary>
    public bool FPDF_IsNumber(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_IsNumber(obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Same locked pass-through predicate, for the reference case.
    /// </summary>
    public bool FPDF_IsReference(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_IsReference(obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Same locked pass-through predicate, for the stream case.
    /// </summary>
    public bool FPDF_IsStream(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_IsStream(obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Same locked pass-through predicate, for the string case.
    /// </summary>
    public bool FPDF_IsString(nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDF_IsString(obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards the stream handle and returns the dictionary handle unchanged.
    /// </summary>
    public nint FPDFStream_GetDict(nint stream)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFStream_GetDict(stream);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    public int FPDF_GetXFAPacketCount(nint document)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            // The delegate's result is cast to `int`. In an unchecked context, a value too large
            // for `int` wraps.
            return (int)this._FPDF_GetXFAPacketCount(document);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Reads packet `index`'s name through `GetByteString` with `true`, the same mode
    /// `FPDF_GetRawText` uses.
    /// </summary>
    public string FPDF_GetXFAPacketName(nint document, int index)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return GetByteString((data, len) => this._FPDF_GetXFAPacketName(document, index, data, len), true);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Reads packet `index`'s content as a string and reports the bool from the last native call.
    /// `GetByteString` is used here with `false`, unlike the name lookup above.
    /// </summary>
    public bool FPDF_GetXFAPacketContent(nint document, int index, out string content)
        {
        bool success;

        content = string.Empty;

        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            // `success` starts false, so if `GetByteString` never invokes the callback, the method
            // returns false with whatever string the helper produced.
            success = false;
            content = GetByteString((data, len) =>
                                         {
                                         // The lambda parameter `len` is passed both as the buffer
                                         // length and by ref as the output length. The native call
                                         // can overwrite it, and the callback returns that updated
                                         // value to the helper.
                                         success = this._FPDF_GetXFAPacketContent(document, index, data, len, ref len);
                                         return len;
                                         }, false);
            // The callback captures `success`, so this value is the bool from the final native
            // call made during `GetByteString`.
            return success;
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Optional entry point: the delegate may be null.
    /// </summary>
    public string FPDF_GetRecommendedV8Flags()
        {
        // The null check runs before the lock is taken, so an unsupported entry point throws
        // without touching `_lock`.
        if (_FPDF_GetRecommendedV8Flags is null)
            {
            throw new NotSupportedException();
            }

        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            IntPtr ptr = this._FPDF_GetRecommendedV8Flags();
            // A zero pointer becomes "". Otherwise, `Marshal.PtrToStringAnsi` reads up to the
            // first zero byte, and `?? string.Empty` keeps the result non-null.
            return ptr == IntPtr.Zero ? string.Empty : Marshal.PtrToStringAnsi(ptr) ?? string.Empty;
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    public nint FPDF_GetArrayBufferAllocatorSharedInstance()
        {
        // The same pre-lock availability check as `FPDF_GetRecommendedV8Flags`. An absent entry
        // point throws `NotSupportedException`.
        if (_FPDF_GetArrayBufferAllocatorSharedInstance is null)
            {
            throw new NotSupportedException();
            }

        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            // Returns the raw pointer unchanged. This wrapper does nothing else with it.
            return this._FPDF_GetArrayBufferAllocatorSharedInstance();
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    public int FPDF_BStr_Init(out nint bstr)
        {
        // The availability check comes first here as well, so `bstr` is never assigned when the
        // entry point is missing.
        if (_FPDF_BStr_Init is null)
            {
            throw new NotSupportedException();
            }

        // A local is used because an out parameter cannot be passed by ref before it is assigned.
        // The value is copied to `bstr` only after the native call returns.
        IntPtr bstrPtr = IntPtr.Zero;
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            // If the native call throws, control never reaches 1142, and the exception propagates
            // after `finally` releases the lock.
            int result = this._FPDF_BStr_Init(ref bstrPtr);
            bstr = bstrPtr;
            return result;
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    public int FPDF_BStr_Set(nint bstr, string value)
        {
        // This is the same pre-lock availability check the other optional entry points use.
        if (_FPDF_BStr_Set is null)
            {
            throw new NotSupportedException();
            }

        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            // The terminator is part of bytes, but the length passed below leaves it out; for "ab"
            // the call gets 2 bytes.
            byte[] bytes = Encoding.UTF8.GetBytes(value + '\0');
            // `bytes` stays pinned only for the native call. `strPtr` must not be kept past this
            // block.
            fixed (byte* bytesPtr = bytes)
                {
                IntPtr strPtr = new(bytesPtr);
                return this._FPDF_BStr_Set(ref bstr, strPtr, bytes.Length - 1);
                }
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    public int FPDF_BStr_Clear(nint bstr)
        {
        // This is the same pre-lock availability check the other optional entry points use.
        if (_FPDF_BStr_Clear is null)
            {
            throw new NotSupportedException();
            }

        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            // `bstr` is passed by ref to the delegate, and the int status it returns is handed
            // back unchanged.
            return this._FPDF_BStr_Clear(ref bstr);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards the subtype code as a plain int and returns the delegate's bool. There is no enum
    /// or range check here.
    /// </summary>
    public bool FPDFAnnot_IsSupportedSubtype(int subtype)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFAnnot_IsSupportedSubtype(subtype);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards the page and subtype and returns the new handle unchanged.
    /// </summary>
    public nint FPDFPage_CreateAnnot(nint page, int subtype)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFPage_CreateAnnot(page, subtype);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Returns the delegate's count unchanged. Unlike the attachment-point and ink-list counts, it
    /// is not cast to `uint`.
    /// </summary>
    public int FPDFPage_GetAnnotCount(nint page)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFPage_GetAnnotCount(page);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards `index` without a range check against `FPDFPage_GetAnnotCount`.
    /// </summary>
    public nint FPDFPage_GetAnnot(nint page, int index)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFPage_GetAnnot(page, index);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards both handles and returns the index the delegate reports.
    /// </summary>
    public int FPDFPage_GetAnnotIndex(nint page, nint annot)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFPage_GetAnnotIndex(page, annot);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Returns nothing, so no outcome of the close call reaches the caller.
    /// </summary>
    public void FPDFPage_CloseAnnot(nint annot)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            this._FPDFPage_CloseAnnot(annot);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Removal is by index, not by handle. It forwards `page` and `index` and returns the
    /// delegate's bool.
    /// </summary>
    public bool FPDFPage_RemoveAnnot(nint page, int index)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFPage_RemoveAnnot(page, index);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Returns the subtype as a raw int, the same code space that `FPDFPage_CreateAnnot` and the
    /// subtype checks take.
    /// </summary>
    public int FPDFAnnot_GetSubtype(nint annot)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFAnnot_GetSubtype(annot);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards the subtype code as a plain int and returns the delegate's bool unchanged.
    /// </summary>
    public bool FPDFAnnot_IsObjectSupportedSubtype(int subtype)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFAnnot_IsObjectSupportedSubtype(subtype);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards both handles and returns the delegate's bool unchanged.
    /// </summary>
    public bool FPDFAnnot_UpdateObject(nint annot, nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFAnnot_UpdateObject(annot, obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Pins `points` and passes the pointer with the element count, so the native side sees the
    /// array in place without a copy.
    /// </summary>
    public int FPDFAnnot_AddInkStroke(nint annot, FS_POINTF[] points)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            // Per C# `fixed` rules, an empty array pins to a null pointer. With `points.Length` of
            // 0, the call then gets a null pointer and a count of 0.
            fixed (FS_POINTF* pointsPtr = points)
                {
                return this._FPDFAnnot_AddInkStroke(annot, new IntPtr(pointsPtr), points.Length);
                }
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards the annotation handle and returns the delegate's bool unchanged.
    /// </summary>
    public bool FPDFAnnot_RemoveInkList(nint annot)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFAnnot_RemoveInkList(annot);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards both handles and returns the delegate's bool unchanged.
    /// </summary>
    public bool FPDFAnnot_AppendObject(nint annot, nint obj)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFAnnot_AppendObject(annot, obj);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Returns the delegate's count unchanged, without a cast.
    /// </summary>
    public int FPDFAnnot_GetObjectCount(nint annot)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFAnnot_GetObjectCount(annot);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards `index` unchecked and returns the object handle the delegate gives.
    /// </summary>
    public nint FPDFAnnot_GetObject(nint annot, int index)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFAnnot_GetObject(annot, index);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Removal is by index. It forwards `annot` and `index` and returns the delegate's bool.
    /// </summary>
    public bool FPDFAnnot_RemoveObject(nint annot, int index)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFAnnot_RemoveObject(annot, index);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// All four unsigned values and the color type are forwarded unchanged. No range is enforced in
    /// this wrapper.
    /// </summary>
    public bool FPDFAnnot_SetColor(nint annot, FPDFANNOT_COLORTYPE type, uint R, uint G, uint B, uint A)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFAnnot_SetColor(annot, type, R, G, B, A);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// The four out values start at 0 so they can be passed by ref. Any value the native call
    /// leaves unwritten stays 0 for the caller.
    /// </summary>
    public bool FPDFAnnot_GetColor(nint annot, FPDFANNOT_COLORTYPE type, out uint R, out uint G, out uint B, out uint A)
        {
        R = 0;
        G = 0;
        B = 0;
        A = 0;

        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFAnnot_GetColor(annot, type, ref R, ref G, ref B, ref A);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Forwards the annotation handle and returns the delegate's bool unchanged.
    /// </summary>
    public bool FPDFAnnot_HasAttachmentPoints(nint annot)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFAnnot_HasAttachmentPoints(annot);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// `quad_points` is a by-value copy passed by ref. The native side reads that copy, and any
    /// write to it does not reach the caller.
    /// </summary>
    public bool FPDFAnnot_SetAttachmentPoints(nint annot, int quad_index, FS_QUADPOINTSF quad_points)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFAnnot_SetAttachmentPoints(annot, quad_index, ref quad_points);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Appends a quad given by value. As with the setter, passing it by ref exposes only this
    /// method's copy.
    /// </summary>
    public bool FPDFAnnot_AppendAttachmentPoints(nint annot, FS_QUADPOINTSF quad_points)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFAnnot_AppendAttachmentPoints(annot, ref quad_points);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    public uint FPDFAnnot_CountAttachmentPoints(nint annot)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            // Same unsigned conversion as the other counts. A value outside `uint`'s range wraps
            // rather than throwing in an unchecked context.
            return (uint)this._FPDFAnnot_CountAttachmentPoints(annot);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    public bool FPDFAnnot_GetAttachmentPoints(nint annot, int quad_index, out FS_QUADPOINTSF quad_points)
        {
        // `FS_QUADPOINTSF.Empty` is the starting value, so a failed call leaves the caller holding
        // `Empty`, not stale data.
        quad_points = FS_QUADPOINTSF.Empty;

        bool _acquired = false;

        if (_threadSafe)
        {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
        }

        try
            {
            return this._FPDFAnnot_GetAttachmentPoints(annot, quad_index, ref quad_points);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// The rectangle is copied on entry and passed by ref, so the caller's `rect` is never changed.
    /// </summary>
    public bool FPDFAnnot_SetRect(nint annot, FS_RECTF rect)
        {
        bool _acquired = false;

        if (_threadSafe)
        {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
        }

        try
            {
            return this._FPDFAnnot_SetRect(annot, ref rect);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    public bool FPDFAnnot_GetRect(nint annot, out FS_RECTF rect)
        {
        // `rect` starts as `FS_RECTF.Empty` and is then filled by ref. The caller gets `Empty` for
        // anything the native call does not write.
        rect = FS_RECTF.Empty;

        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return this._FPDFAnnot_GetRect(annot, ref rect);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// Reads the vertices through `GetArray` with `false`. The callback forwards the buffer and
    /// length, and the helper builds the `FS_POINTF` array.
    /// </summary>
    public FS_POINTF[] FPDFAnnot_GetVertices(nint annot)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return GetArray<FS_POINTF>((data, len) => this._FPDFAnnot_GetVertices(annot, data, len), false);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    public uint FPDFAnnot_GetInkListCount(nint annot)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            // Same `uint` cast as the attachment-point count, wrapping outside the range in an
            // unchecked context.
            return (uint)this._FPDFAnnot_GetInkListCount(annot);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }


    /// <summary>
    /// `path_index` is converted from `uint` to `nint` for the delegate. The points come back
    /// through `GetArray` in the same way as `FPDFAnnot_GetVertices`.
    /// </summary>
    public FS_POINTF[] FPDFAnnot_GetInkListPath(nint annot, uint path_index)
        {
        bool _acquired = false;

        if (_threadSafe)
            {
            System.Threading.Monitor.Enter(_lock, ref _acquired);
            }

        try
            {
            return GetArray<FS_POINTF>((data, len) => this._FPDFAnnot_GetInkListPath(annot, (nint)path_index, data, len), false);
            }
        finally
            {
            // Only release the lock if we acquired it
            if (_acquired)
                {
                System.Threading.Monitor.Exit(_lock);
                }
            }
        }
    }
