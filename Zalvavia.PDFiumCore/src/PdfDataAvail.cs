/*
 * Lets PDFium open a PDF whose bytes arrive gradually, with the caller's delegates supplying data
 * and reporting what is present. The constructors pin the caller's state object in a GCHandle and
 * copy three callback tables into unmanaged memory; only then is the native availability handle
 * created from them. Native code calls back into GetBlock, IsDataAvail and AddSegment, and each
 * one unwraps the pinned object for the user delegates. The polling methods then query that
 * handle, and Dispose or the finalizer frees the handle, the tables and the GCHandle.
 */
using System;
using System.Runtime.InteropServices;
using static Zalvavia.PDFiumCore.PdfiumLib.Native;

namespace Zalvavia.PDFiumCore;

public class PdfDataAvail<T> : IDisposable where T : class
{
    public delegate bool CopyDataBlock(T param, uint offset, uint size, IntPtr pBuf);

    public delegate void DownloadHint(T param, uint offset, uint size);

    public delegate byte[] GetDataBlock(T param, uint offset, uint size);

    public delegate bool IsDataAvailable(T param, uint offset, uint size);

    private nint _downloadHintsNative = IntPtr.Zero;
    private nint _fileAvailNative = IntPtr.Zero;

    private nint _fileAccessNative = IntPtr.Zero;

    private FX_DOWNLOADHINTS _downloadHints;

    private FX_FILEAVAIL _fileAvail;

    private FPDF_FILEACCESS _fileAccess;

    /// <summary>
    /// Holds the caller's state object for the life of the native handle; its IntPtr is passed to
    /// native code as the file-access parameter.
    /// </summary>
    private GCHandle? _param;

    private readonly CopyDataBlock? _copyDataBlock;

    private readonly DownloadHint? _downloadHint;

    private readonly GetDataBlock? _getDataBlock;

    private readonly IsDataAvailable _isDataAvailable;

    public IntPtr Handle { get; private set; }

    public PdfiumLib Library { get; }

    /// <summary>
    /// Forwards a native download hint to the user delegate, unwrapping the state from the stored
    /// handle rather than from pThis.
    /// </summary>
    private void AddSegment(ref FX_DOWNLOADHINTS pThis, nint offset, nint size)
    {
        if (_downloadHint == null)
        {
            return;
        }

        if (_param?.Target is T param)
        {
            _downloadHint(param, (uint)offset, (uint)size);
        }
    }

    /// <summary>
    /// The native parameter is the GCHandle pointer from m_Param. A copy delegate, when set, writes
    /// directly into pBuf and wins over the array delegate.
    /// </summary>
    private bool GetBlock(nint param, nint offset, nint pBuf, nint size)
    {
        if (GCHandle.FromIntPtr(param).Target is not T obj)
        {
            return false;
        }

        if (_copyDataBlock != null)
        {
            return _copyDataBlock(obj, (uint)offset, (uint)size, pBuf);
        }

        if (_getDataBlock != null)
        {
            var array = _getDataBlock(obj, (uint)offset, (uint)size);
            // The returned array must match the request exactly: asked for 4096 bytes and given
            // 4000, the read fails instead of copying a short block.
            if (array.Length != size)
            {
                return false;
            }

            Marshal.Copy(array, 0, pBuf, array.Length);
            return true;
        }

        return false;
    }

    private bool IsDataAvail(ref FX_FILEAVAIL pThis, nint offset, nint size)
    {
        return _param?.Target is T param && _isDataAvailable(param, (uint)offset, (uint)size);
    }

    /// <summary>
    /// The structs stay in fields so the delegates they hold remain referenced while native code
    /// keeps pointers to the copies.
    /// </summary>
    private void Initialize(uint fileLength)
    {
        _fileAvail = new FX_FILEAVAIL
        {
            version = 1,
            m_IsDataAvail = IsDataAvail
        };
        _fileAvailNative = Marshal.AllocHGlobal(Marshal.SizeOf<FX_FILEAVAIL>());
        Marshal.StructureToPtr(_fileAvail, _fileAvailNative, false);
        _fileAccess = new FPDF_FILEACCESS
        {
            m_FileLen = (nint)fileLength,
            m_GetBlock = GetBlock,
            m_Param = _param.HasValue ? (nint)_param.Value : IntPtr.Zero
        };
        _fileAccessNative = Marshal.AllocHGlobal(Marshal.SizeOf<FPDF_FILEACCESS>());
        Marshal.StructureToPtr(_fileAccess, _fileAccessNative, false);
        // Without a hint delegate no hints table is allocated, so the polling methods pass a zero
        // pointer.
        if (_downloadHint != null)
        {
            _downloadHints = new FX_DOWNLOADHINTS
            {
                version = 1,
                m_AddSegment = AddSegment
            };
            _downloadHintsNative = Marshal.AllocHGlobal(Marshal.SizeOf<FX_DOWNLOADHINTS>());
            Marshal.StructureToPtr(_downloadHints, _downloadHintsNative, false);
        }
    }

    /// <summary>
    /// Takes the array-returning delegate; Initialize must run before FPDFAvail_Create because it
    /// needs both native table pointers.
    /// </summary>
    public PdfDataAvail(PdfiumLib library, uint fileLength, object param, GetDataBlock getDataBlock, IsDataAvailable isDataAvailable, DownloadHint? downloadHint = null)
    {
        Library = library;
        _param = GCHandle.Alloc(param);
        _getDataBlock = getDataBlock;
        _isDataAvailable = isDataAvailable;
        _downloadHint = downloadHint;
        Initialize(fileLength);
        Handle = Library.FPDFAvail_Create(_fileAvailNative, _fileAccessNative);
    }

    /// <summary>
    /// Same setup with a delegate that copies straight into native memory.
    /// </summary>
    public PdfDataAvail(PdfiumLib library, uint fileLength, object param, CopyDataBlock copyDataBlock, IsDataAvailable isDataAvailable, DownloadHint? downloadHint = null)
    {
        Library = library;
        _param = GCHandle.Alloc(param);
        _copyDataBlock = copyDataBlock;
        _isDataAvailable = isDataAvailable;
        _downloadHint = downloadHint;
        Initialize(fileLength);
        Handle = Library.FPDFAvail_Create(_fileAvailNative, _fileAccessNative);
    }

    /// <summary>
    /// Each buffer pointer is zeroed after freeing, so a second call skips those frees.
    /// </summary>
    private void ReleaseUnmanagedResources()
    {
        if (_downloadHintsNative != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(_downloadHintsNative);
            _downloadHintsNative = IntPtr.Zero;
        }
        if (_fileAccessNative != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(_fileAccessNative);
            _fileAccessNative = IntPtr.Zero;
        }
        if (_fileAvailNative != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(_fileAvailNative);
            _fileAvailNative = IntPtr.Zero;
        }
        _param?.Free();
        _param = null;
        Library.FPDFAvail_Destroy(Handle);
        Handle = IntPtr.Zero;
    }

    public void Dispose()
    {
        ReleaseUnmanagedResources();
        GC.SuppressFinalize(this);
    }

    ~PdfDataAvail()
    {
        ReleaseUnmanagedResources();
    }

    public bool IsLinearized()
    {
        return Library.FPDFAvail_IsLinearized(Handle) == PDF_LINEARIZED;
    }

    /// <summary>
    /// Polls until PDFium reports the document available or an error; any other status repeats the
    /// call, so it does not return while data stays missing.
    /// </summary>
    public bool IsDocumentAvailable()
    {
        while (true)
        {
            switch (Library.FPDFAvail_IsDocAvail(Handle, _downloadHintsNative))
            {
                case PDF_DATA_ERROR:
                    return false;
                case PDF_DATA_AVAIL:
                    return true;
            }
        }
    }

    public PdfDocument? GetDocument(string password)
    {
        var handle = Library.FPDFAvail_GetDocument(Handle, password, out var error);
        return PdfDocument.CheckLoadDocument(Library, handle, error);
    }

    /// <summary>
    /// Works on the loaded document's handle, not on the availability handle.
    /// </summary>
    public int GetFirstPageNum(PdfDocument document)
    {
        return Library.FPDFAvail_GetFirstPageNum(document.Handle);
    }

    /// <summary>
    /// Same polling as IsDocumentAvailable, for the page at the given index.
    /// </summary>
    public bool IsPageAvailable(int index)
    {
        while (true)
        {
            switch (Library.FPDFAvail_IsPageAvail(Handle, index, _downloadHintsNative))
            {
                case PDF_DATA_ERROR:
                    return false;
                case PDF_DATA_AVAIL:
                    return true;
            }
        }
    }

    /// <summary>
    /// Uses the form status codes rather than the data codes.
    /// </summary>
    public bool IsFormAvailable()
    {
        while (true)
        {
            switch (Library.FPDFAvail_IsFormAvail(Handle, _downloadHintsNative))
            {
                case PDF_FORM_ERROR:
                    return false;
                case PDF_FORM_AVAIL:
                    return true;
            }
        }
    }
}
