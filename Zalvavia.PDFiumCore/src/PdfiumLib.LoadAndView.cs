using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using Zalvavia.PDFiumCore.Compat;

using static Zalvavia.PDFiumCore.PdfiumLib.Native;

namespace Zalvavia.PDFiumCore;

/// <summary>
/// Provides a high-level interface to the PDFium native library for PDF document manipulation.
/// </summary>
/// <remarks>PdfiumLib wraps the PDFium library with thread safety, additional overloads, and utility functions.
/// Instances can be created by loading the native library with the <see cref="Load(string, bool)"/> methods.  All
/// interactions with PDF documents, pages, and objects should be performed through the provided methods to ensure
/// proper synchronization and resource management.</remarks>
public partial class PdfiumLib
{
    #region Static

    /// <summary>
    /// Loads a native PDF library with the specified file name and optional thread safety setting.
    /// </summary>
    /// <param name="fileName">The path to the native PDF library file to load. Cannot be null or empty.</param>
    /// <param name="threadSafe">Indicates whether the loaded library instance should be thread-safe. Set to <see langword="true"/> to enable
    /// thread safety; otherwise, <see langword="false"/>. The default is <see langword="true"/>.</param>
    /// <returns>An instance of <see cref="PdfiumLib"/> representing the loaded native PDF library.</returns>
    public static PdfiumLib Load(string fileName, bool threadSafe = true) =>
        new(NativeLibrary.Load(fileName), threadSafe);

    /// <summary>
    /// Loads a native PDF library using the specified file name, assembly, and optional search path.
    /// </summary>
    /// <param name="fileName">The name or path of the native PDF library to load. Cannot be null or empty.</param>
    /// <param name="assembly">The assembly from which to resolve the native library dependencies. Cannot be null.</param>
    /// <param name="searchPath">An optional value that specifies how to search for the native library. If null, the default search behavior
    /// is used.</param>
    /// <param name="threadSafe">Indicates whether access to the loaded library should be thread-safe. Defaults to <see langword="true"/>.</param>
    /// <returns>An instance of <see cref="PdfiumLib"/> representing the loaded native PDF library.</returns>
    public static PdfiumLib Load(string fileName, System.Reflection.Assembly assembly, DllImportSearchPath? searchPath = null, bool threadSafe = true) =>
        new(NativeLibrary.Load(fileName, assembly, searchPath), threadSafe);

    /// <summary>
    /// Frees any unmanaged resources associated with this instance.
    /// </summary>
    /// <remarks>Call this method to release unmanaged resources held by the instance before disposing of
    /// it. After calling <see cref="Free"/>, the instance should not be used for any further operations.</remarks>
    public void Free()
    {
        // Native entry points resolved from this handle must not be called after it is freed.
        // Zeroing Instance makes a second Free pass zero rather than a stale handle.
        NativeLibrary.Free(Instance);
        Instance = nint.Zero;
    }

    /// <summary>
    /// Checks whether the specified stream contains a valid PDF header.
    /// </summary>
    /// <remarks>If strict is true, the method requires the header to be exactly '%PDF-d.d', where 'd'
    /// represents a digit. If strict is false, the method accepts any line that starts with '%PDF-' and
    /// is at most 10 characters long.</remarks>
    /// <param name="stream">The input stream to examine for a PDF header. The stream is read from its current position and
    /// is left open.</param>
    /// <param name="strict">Specifies whether to use strict validation. If <see langword="true"/>, the method requires the header to
    /// match the exact PDF format; if <see langword="false"/>, a relaxed check is performed.</param>
    /// <returns><see langword="true"/> if the stream has a valid PDF header according to the specified validation mode;
    /// otherwise, <see langword="false"/>.</returns>
    public static bool CheckPdfHeader(Stream stream, bool strict = false)
    {
        using StreamReader sr = new(stream, leaveOpen: true);
        // Only the first line is read, and Trim drops trailing spaces and any carriage return left
        // by ReadLine. An empty stream gives a null header, so both branches return false.
        string? header = sr.ReadLine()?.Trim();
        // In strict mode the header must be exactly "%PDF-" plus digit, dot and digit, so
        // "%PDF-1.7" passes and "%PDF-1.10" fails on length. The relaxed branch accepts up to five
        // characters after "%PDF-", such as "%PDF-2.0ab".
        return strict
            ? header?.Length is 8 &&
                header.StartsWith("%PDF-") &&
                char.IsDigit(header[5]) &&
                header[6] == '.' &&
                char.IsDigit(header[7])
            : header?.StartsWith("%PDF-") == true && header.Length <= 10;
    }

    /// <summary>
    /// Checks whether the specified file contains a valid PDF header.
    /// </summary>
    /// <remarks>This method reads the first line of the file to determine if it matches the expected PDF
    /// header signature.</remarks>
    /// <param name="fileName">The full path to the file to check for a PDF header. The file must exist and be accessible for reading.</param>
    /// <param name="strict">true to require an exact match of the PDF header signature; false to allow partial matches or compatible
    /// variations.</param>
    /// <returns>true if the file contains a valid PDF header; otherwise, false.</returns>
    public static bool CheckPdfHeader(string fileName, bool strict = false)
    {
        using FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
        return CheckPdfHeader(stream, strict);
    }

    /// <summary>
    /// Checks whether the specified stream contains a valid PDF trailer, indicating the presence of required end-of-file
    /// and cross-reference markers.
    /// </summary>
    /// <remarks>This method inspects only the last 1024 bytes of the stream for the presence of PDF
    /// file structure markers. It does not perform full PDF validation or check the entire document.</remarks>
    /// <param name="stream">The input stream to examine for a PDF trailer. The stream must be seekable if its length exceeds 1024 bytes.
    /// It is left open.</param>
    /// <param name="eofFound">When this method returns, contains <see langword="true"/> if the "%%EOF" marker was found in the stream;
    /// otherwise, <see langword="false"/>.</param>
    /// <param name="trailerFound">When this method returns, contains <see langword="true"/> if the "startxref" marker was found in the
    /// stream; otherwise, <see langword="false"/>.</param>
    /// <returns><see langword="true"/> if both the "%%EOF" and "startxref" markers are found in the stream; otherwise, <see
    /// langword="false"/>.</returns>
    public static bool CheckPdfTrailer(Stream stream, out bool eofFound, out bool trailerFound)
    {
        using StreamReader sr = new(stream, leaveOpen: true);
        // The buffer holds chars, not bytes. The seek is in bytes, so for multi-byte text the 1024
        // chars read may differ from the final 1024 bytes.
        char[] buffer = new char[1024];
        // Short streams are read from their current position, so a stream under 1024 bytes is
        // scanned only from wherever the caller left it.
        if (stream.Length > 1024)
        {
            // The seek goes behind the StreamReader, which has not buffered anything yet, so the
            // first Read starts at the new position.
            stream.Seek(-1024, SeekOrigin.End);
        }
        // A single Read may return fewer chars than requested. Only what it returns is searched,
        // and an empty stream gives an empty string and two false flags.
        string content = new(buffer, 0, sr.Read(buffer, 0, 1024));
        eofFound = content.Contains("%%EOF");
        trailerFound = content.Contains("startxref");
        return eofFound && trailerFound;
    }

    /// <summary>
    /// Determines whether the specified file contains a valid PDF trailer, and indicates the presence of the EOF marker
    /// and trailer dictionary.
    /// </summary>
    /// <remarks>This method reads the end of the specified PDF file to check for the presence of
    /// standard PDF trailer markers. It does not validate the entire file structure, only the presence of these trailer
    /// elements.</remarks>
    /// <param name="fileName">The full path to the PDF file to inspect. The file must exist and be accessible for reading.</param>
    /// <param name="eofFound">When this method returns, contains <c>true</c> if the EOF marker ("%%EOF") was found in the file; otherwise,
    /// <c>false</c>.</param>
    /// <param name="trailerFound">When this method returns, contains <c>true</c> if the trailer dictionary ("startxref") was found in the file;
    /// otherwise, <c>false</c>.</param>
    /// <returns><c>true</c> if both the EOF marker and trailer dictionary are found in the file; otherwise, <c>false</c>.</returns>
    public static bool CheckPdfTrailer(string fileName, out bool eofFound, out bool trailerFound)
    {
        // The out parameters are assigned before File.Open, so they are set even though File.Open
        // may throw. The call below overwrites them.
        eofFound = false;
        trailerFound = false;

        using FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
        return CheckPdfTrailer(stream, out eofFound, out trailerFound);
    }

    /// <summary>
    /// Reads a block of data from a managed stream instance referenced by the specified GC handle and copies it into the
    /// provided buffer.
    /// </summary>
    /// <remarks>This method is intended for interop scenarios where unmanaged code needs to read data from
    /// a managed stream. The caller is responsible for ensuring that the buffer is valid and large enough to hold the
    /// requested number of bytes. The method always attempts to read exactly 'size' bytes; if fewer bytes are available
    /// at the specified position, the method returns false.</remarks>
    /// <param name="param">The GC handle pointer to the managed stream object from which to read data. Must reference a valid stream.</param>
    /// <param name="position">The zero-based byte offset in the stream at which to begin reading.</param>
    /// <param name="pBuf">A pointer to the buffer that receives the data read from the stream. Must not be <see cref="nint.Zero"/>.</param>
    /// <param name="size">The number of bytes to read from the stream.</param>
    /// <returns>true if the specified number of bytes were successfully read from the stream and copied into the buffer;
    /// otherwise, false.</returns>
    public unsafe static bool GetBlockFromStream(nint param, nint position, nint pBuf, nint size)
    {
        // This is the callback that native code invokes through FPDF_FILEACCESS.m_GetBlock, with
        // param being the GCHandle pointer set up in LoadDocument. If the handle target is not a
        // Stream, the method reports failure instead of throwing into native code.
        if (GCHandle.FromIntPtr(param).Target is not Stream stream)
        {
            return false;
        }

        // Every block request seeks to an absolute position, because the engine may request blocks
        // in any order.
        if (stream.Seek(position, SeekOrigin.Begin) != position)
        {
            return false;
        }

        // Size is cast to int, so a single request must fit in an int. A short read, such as past
        // the end of the stream, counts as failure and is not padded.
        return stream.Read(new Span<byte>(pBuf.ToPointer(), (int)size)) == (int)size;
    }

    #endregion
    #region Functions

    /// <summary>
    /// Creates a new PDF page object that represents a path starting at the specified coordinates.
    /// </summary>
    /// <param name="x">The X coordinate of the starting point for the new path.</param>
    /// <param name="y">The Y coordinate of the starting point for the new path.</param>
    /// <returns>A <see cref="PdfPageObject"/> representing the newly created path, or <see langword="null"/> if the path could
    /// not be created.</returns>
    public PdfPageObject? CreateNewPath(float x, float y)
    {
        // A zero handle from the native call is mapped to null, so callers never wrap a zero
        // handle.
        var hObj = FPDFPageObj_CreateNewPath(x, y);
        return hObj != nint.Zero ? new PdfPageObject(this, hObj) : null;
    }

    /// <summary>
    /// Creates a new rectangular page object with the specified position and dimensions.
    /// </summary>
    /// <param name="x">The x-coordinate of the rectangle's lower-left corner.</param>
    /// <param name="y">The y-coordinate of the rectangle's lower-left corner.</param>
    /// <param name="w">The width of the rectangle.</param>
    /// <param name="h">The height of the rectangle.</param>
    /// <returns>A <see cref="PdfPageObject"/> representing the created rectangle, or <see langword="null"/> if the operation
    /// fails.</returns>
    public PdfPageObject? CreateNewRect(float x, float y, float w, float h)
    {
        nint hObj = FPDFPageObj_CreateNewRect(x, y, w, h);
        return hObj != nint.Zero ? new PdfPageObject(this, hObj) : null;
    }

    /// <summary>
    /// Retrieves the value of the specified attribute from the given PDF page dictionary, searching up the page tree if
    /// necessary.
    /// </summary>
    /// <remarks>If the attribute is not found directly on the page dictionary, this method searches up the
    /// page tree (using the "Parent" entry) until the attribute is found or the root is reached. The method prevents
    /// infinite loops by tracking visited dictionaries.</remarks>
    /// <param name="page">The PDF page dictionary to search for the attribute.</param>
    /// <param name="name">The name of the attribute to retrieve.</param>
    /// <returns>The <see cref="PdfObject"/> representing the attribute value if found; otherwise, <see langword="null"/>.</returns>
    public PdfObject? GetPageAttribute(PdfDictionary page, string name)
    {
        // Visited dictionary handles are recorded so that a Parent chain that loops back on itself
        // ends the search instead of looping forever.
        HashSet<nint> hSkipSet = [];
        PdfDictionary? hPage = page;
        while (hPage != null && !hSkipSet.Contains(hPage.Handle))
        {
            // See if PDF object exists.  It may not be direct...
            var hObj = hPage.GetValue(name)?.Resolve();
            if (hObj != null)
            {
                return hObj;
            }
            // The handle is recorded only after a miss, since a hit returns at once.
            hSkipSet.Add(hPage.Handle);
            // If there is no Parent entry, the result is null and the loop ends.
            hPage = hPage.GetDictionaryValue("Parent");
        }

        return null;
    }

    /// <summary>
    /// Attempts to retrieve the specified page box (such as MediaBox or CropBox) from the given PDF page dictionary and
    /// outputs its rectangular area.
    /// </summary>
    /// <remarks>This method searches all relevant page settings, including inherited values, to obtain the
    /// specified page box. If the box is not present in the page dictionary, the method returns false.</remarks>
    /// <param name="page">The PDF page dictionary from which to retrieve the page box.</param>
    /// <param name="name">The name of the page box to retrieve. Typically, this is a value such as "MediaBox" or "CropBox".</param>
    /// <param name="rect">When this method returns, contains the rectangle representing the specified page box if found; otherwise, an
    /// empty rectangle.</param>
    /// <returns>true if the specified page box was found and successfully retrieved; otherwise, false.</returns>
    public bool GetPageBox(PdfDictionary page, string name, out FS_RECTF rect)
    {
        // The rect stays Empty when the attribute is missing, is not an array, or does not have
        // exactly four elements.
        rect = FS_RECTF.Empty;
        var hObj = GetPageAttribute(page, name);
        PdfArray? hArray = hObj?.AsArray();
        // The page box can be inherited from an ancestor in the page tree, because the lookup goes
        // through GetPageAttribute.
        return hArray != null && GetRect(hArray, out rect);
    }

    /// <summary>
    /// Calculates the height of the specified PDF page, accounting for both the MediaBox and CropBox settings.
    /// </summary>
    /// <remarks>If the CropBox is not specified, the entire MediaBox is used for height calculation.</remarks>
    /// <param name="page">The PDF page for which to determine the height.</param>
    /// <returns>The height of the page in points, as defined by the intersection of the MediaBox and CropBox regions.</returns>
    public float GetPageHeight(PdfDictionary page)
    {
        // A missing or malformed MediaBox falls back to 612 by 792 points, which is US Letter at
        // 72 points per inch.
        FS_RECTF hMediaBox = GetPageBox(page, "MediaBox", out var hMBox) ? hMBox : new(0, 0, 612, 792);
        // The CropBox is clipped to the MediaBox, so a CropBox larger than the media cannot
        // enlarge the page. Without a CropBox the MediaBox is used.
        FS_RECTF hCropBox = GetPageBox(page, "CropBox", out var hCBox) ? hCBox.Intersect(hMediaBox) : hMediaBox;
        return hCropBox.height;
    }

    /// <summary>
    /// Retrieves the rotation value for the specified page dictionary, as defined by the PDF specification.
    /// </summary>
    /// <remarks>The rotation value is inherited from the parent page tree if not explicitly specified on the
    /// current page. If the rotation value is not present, the default value of 0 is assumed, as per the PDF
    /// specification.</remarks>
    /// <param name="page">The PDF page dictionary from which to retrieve the rotation attribute.</param>
    /// <returns>A value representing the page's rotation, such as 0 (None), 90 (Right), 180 (Inverted), or 270 (Left).</returns>
    public PdfRotation GetPageRotation(PdfDictionary page)
    {
        // Rotate may be inherited from a parent node in the page tree. If it is absent, the
        // integer default of 0 is used.
        var hObj = GetPageAttribute(page, "Rotate");

        // https://github.com/pdf-association/pdf-issues/issues/40
        // "the (effective) value of Rotate is MOD 360"; the enum counts quarter turns.
        return (((hObj?.GetInteger() ?? default) % 360 + 360) % 360 / 90).ToEnum<PdfRotation>();
    }

    /// <summary>
    /// Retrieves the height of the specified page, taking into account the page's rotation.
    /// </summary>
    /// <remarks>If the page is rotated by 90 or 270 degrees, the returned height corresponds to the page's
    /// width. This method is useful for layout calculations that require the effective height of a rotated
    /// page.</remarks>
    /// <param name="page">The page dictionary representing the PDF page whose height is to be determined.</param>
    /// <returns>The height of the page after applying its rotation, in points. If the page is rotated 90 or 270 degrees, the
    /// width is returned instead.</returns>
    public float GetPageScaledHeight(PdfDictionary page)
    {
        // A quarter turn (Right or Left) swaps width and height. For example, a 612 by 792 page
        // rotated 90 reports a width of 792 and a height of 612.
        var hRotation = GetPageRotation(page);
        return hRotation is PdfRotation.Right or PdfRotation.Left ? GetPageWidth(page) : GetPageHeight(page);
    }

    /// <summary>
    /// Retrieves the width of the specified page, taking into account any rotation applied to the page.
    /// </summary>
    /// <remarks>If the page is rotated by 90 or 270 degrees, the returned width corresponds to the page's
    /// height. This method is useful for correctly displaying or manipulating pages that may have
    /// non-standard orientations.</remarks>
    /// <param name="page">The page dictionary representing the PDF page whose width is to be determined.</param>
    /// <returns>The width of the page in points. If the page is rotated 90 or 270 degrees, the height is returned instead.</returns>
    public float GetPageScaledWidth(PdfDictionary page)
    {
        var hRotation = GetPageRotation(page);
        return hRotation is PdfRotation.Right or PdfRotation.Left ? GetPageHeight(page) : GetPageWidth(page);
    }

    /// <summary>
    /// Calculates the width of the specified page, using the intersection of the MediaBox and CropBox if both are
    /// defined.
    /// </summary>
    /// <remarks>If the CropBox is not present, the entire MediaBox is used for width calculation.</remarks>
    /// <param name="page">The PDF page for which to retrieve the width.</param>
    /// <returns>The width of the page, in points, based on the intersection of the MediaBox and CropBox rectangles.</returns>
    public float GetPageWidth(PdfDictionary page)
    {
        // These steps match GetPageHeight: the same default box and the same CropBox intersection,
        // so width and height always describe the same rectangle.
        FS_RECTF hMediaBox = GetPageBox(page, "MediaBox", out var hMBox) ? hMBox : new(0, 0, 612, 792);
        FS_RECTF hCropBox = GetPageBox(page, "CropBox", out var hCBox) ? hCBox.Intersect(hMediaBox) : hMediaBox;
        return hCropBox.width;
    }

    /// <summary>
    /// Attempts to retrieve a rectangle from the specified array structure.
    /// </summary>
    /// <remarks>This method expects the input array to contain exactly four elements, which are interpreted
    /// as the left, bottom, right, and top coordinates, respectively. If the array does not contain exactly four
    /// elements, the method returns false and the rect parameter is set to an empty rectangle.</remarks>
    /// <param name="array">The array containing the four rectangle coordinates in the order: left, bottom, right, and top.</param>
    /// <param name="rect">When this method returns, contains the rectangle constructed from the array if successful; otherwise, an empty
    /// rectangle. This parameter is passed uninitialized.</param>
    /// <returns>true if the rectangle was successfully retrieved from the array; otherwise, false.</returns>
    public bool GetRect(PdfArray array, out FS_RECTF rect)
    {
        rect = FS_RECTF.Empty;
        // A box array must have exactly four numbers. Arrays that are shorter or longer are
        // rejected rather than read in part.
        if (array.GetLength() != 4)
        {
            return false;
        }

        // Elements are passed in array order, which is left, bottom, right, top. No normalising is
        // done here, so reversed corners reach FS_RECTF as they are.
        rect = new FS_RECTF(
            array.GetFloatAt(0),
            array.GetFloatAt(1),
            array.GetFloatAt(2),
            array.GetFloatAt(3));
        return true;
    }

    /// <summary>
    /// Determines whether annotation creation is supported for the specified PDF annotation subtype.
    /// </summary>
    /// <param name="subtype">The PDF annotation subtype to check for creation support. Must be a valid member of the <see
    /// cref="PdfAnnotationSubtype"/> enumeration.</param>
    /// <returns><see langword="true"/> if annotation creation is supported for the specified subtype; otherwise, <see
    /// langword="false"/>.</returns>
    public bool IsAnnotationCreationSupported(PdfAnnotationSubtype subtype) => FPDFAnnot_IsSupportedSubtype((int)subtype);

    /// <summary>
    /// Determines whether object extraction is supported for the specified PDF annotation subtype.
    /// </summary>
    /// <remarks>Use this method to check if object extraction can be performed on a particular annotation
    /// subtype before attempting extraction operations. This helps prevent errors when working with unsupported
    /// annotation types.</remarks>
    /// <param name="subtype">The PDF annotation subtype to evaluate for object extraction support.</param>
    /// <returns><see langword="true"/> if object extraction is supported for the specified subtype; otherwise, <see
    /// langword="false"/>.</returns>
    public bool IsObjectExtractionSupported(PdfAnnotationSubtype subtype) => FPDFAnnot_IsObjectSupportedSubtype((int)subtype);

    /// <summary>
    /// Determines whether the specified PDF stream is linearized for web optimization and fast first-page display.
    /// </summary>
    /// <remarks>A linearized PDF allows the first page to be displayed before the entire file is
    /// downloaded, improving performance for web and streaming scenarios.</remarks>
    /// <param name="stream">The input stream containing the PDF document to check for linearization. The stream must be readable and
    /// seekable.</param>
    /// <returns>true if the PDF stream is linearized; otherwise, false.</returns>
    public bool IsLinearized(Stream stream)
    {
        using PdfDataAvail<Stream> hDataAvail = new(this, (uint)stream.Length, stream,
            (c, offset, size) =>
            {
                // This is the block reader for the availability checker. A failed seek returns an
                // empty array rather than throwing.
                if (c.Seek(offset, SeekOrigin.Begin) != offset)
                {
                    return [];
                }

                byte[] buffer = new byte[size];
                // The whole block must be read in one call; a short read returns an empty array,
                // the same as a failed seek.
                return c.Read(buffer, 0, (int)size) != size ? ([]) : buffer;
            },
            (e, offset, size) => offset + size <= e.Length,
            null);
        // The stream length is cast to uint above, so this check assumes the stream is smaller
        // than 4 GiB.
        return hDataAvail.IsLinearized();
    }

    /// <summary>
    /// Determines whether the specified PDF file is linearized for web optimization and fast first-page display.
    /// </summary>
    /// <remarks>A linearized PDF allows the first page to be displayed before the entire file is
    /// downloaded.</remarks>
    /// <param name="fileName">The full path to the PDF file to check for linearization. The file must exist and be accessible for reading.</param>
    /// <returns>true if the file is linearized; otherwise, false.</returns>
    public bool IsLinearized(string fileName)
    {
        using FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
        return IsLinearized(stream);
    }

    /// <summary>
    /// Determines whether the specified document handle refers to a valid PDF document.
    /// </summary>
    /// <remarks>A document is considered valid if it has a non-zero page count or if it is encrypted.
    /// Documents that are encrypted do not report a page count until they are decrypted, so their validity cannot be
    /// determined based on the page count alone.</remarks>
    /// <param name="handle">A handle to the document to validate. This should be a handle returned by a previous call to a document
    /// loading method.</param>
    /// <returns>true if the handle refers to a valid PDF document that contains one or more page(s) or is encrypted; otherwise,
    /// false.</returns>
    public bool IsValidDocument(nint handle)
    {
        // Note: encrypted documents do not report a page count until
        // they are decrypted
        return handle != nint.Zero && (FPDF_GetPageCount(handle) > 0 || FPDF_GetEncryptDict(handle) != nint.Zero);
    }

    /// <summary>
    /// Loads a PDF document from the specified stream using the provided password for decryption.
    /// </summary>
    /// <remarks>If the document cannot be loaded, the method returns a zero handle, sets an error code and
    /// frees the GCHandle. On success the returned GCHandle must be freed by the caller when it is no longer needed
    /// to avoid memory leaks.</remarks>
    /// <param name="stream">The stream containing the PDF document data to load. The stream must not be null and must be readable.</param>
    /// <param name="password">The password to use for decrypting the document, or null if the document is not encrypted.</param>
    /// <param name="error">When this method returns, contains an error code indicating the result of the load operation. A value of 0
    /// indicates success; other values indicate specific error conditions such as incorrect password or unsupported
    /// features.</param>
    /// <param name="hStream">When this method returns, contains the GCHandle that keeps the stream alive for the native document.
    /// The caller is responsible for releasing this handle using GCHandle.Free() once the document is closed.</param>
    /// <returns>A handle to the loaded PDF document, or zero if the document could not be loaded.</returns>
    public nint LoadDocument(Stream stream, string? password, out int error, out GCHandle? hStream)
    {
        // Error starts as non-zero so that, if anything before the native call throws, the finally
        // block still frees the handle.
        error = FPDF_ERR_UNKNOWN;
        // The GCHandle keeps the stream reachable while native code holds m_Param. On success it
        // has to outlive the document, so freeing it is left to the caller.
        hStream = GCHandle.Alloc(stream);
        try
        {
            // The delegate assigned to m_GetBlock is created here and not stored anywhere else.
            // Native code can only reach it through this struct.
            FPDF_FILEACCESS pFileAccess = new()
            {
                m_FileLen = (nint)stream.Length,
                m_GetBlock = GetBlockFromStream,
                m_Param = (nint)hStream.Value
            };
            // The load call takes the instance lock itself, so this method does not take it again.
            return FPDF_LoadCustomDocument(pFileAccess, password, out error);
        }
        finally
        {
            // The handle is freed only on failure. On success the caller still owns it through
            // hStream.
            if (error != FPDF_ERR_SUCCESS && hStream != null)
            {
                hStream.Value.Free();
            }
        }
    }

    /// <summary>
    /// Reads the PDF file version from the header of the specified stream.
    /// </summary>
    /// <remarks>This method assumes the stream contains a valid PDF document and that the header is in the
    /// expected format. If the header is missing, the method returns an empty string. The stream is left
    /// open, but not reset to its original position after the operation.</remarks>
    /// <param name="stream">The input stream from which to read the PDF file header. The stream must contain a valid PDF document.</param>
    /// <returns>A string representing the PDF file version in the format "X.Y" (e.g., "1.7"). Returns an empty string if the
    /// version cannot be determined.</returns>
    public static string ReadFileVersion(Stream stream)
    {
        using StreamReader sr = new(stream, leaveOpen: true);
        // Substring(5) skips "%PDF-". A first line shorter than five characters throws, and an
        // empty stream gives null, which leads to an empty string below.
        string? header = sr.ReadLine()?.Substring(5);
        // The result keeps the first character, adds a dot, and then keeps everything from the
        // third character on. For "%PDF-1.7" the remainder is "1.7" and the result is again "1.7".
        return string.IsNullOrEmpty(header)
            ? string.Empty
            : header[..1] + "." + header[2..];
    }

    /// <summary>
    /// Reads the PDF version from the specified file and returns it as a string.
    /// </summary>
    /// <remarks>The method assumes the file is a valid PDF document and reads the version information from
    /// its header. If the version information is missing, an empty string is returned.</remarks>
    /// <param name="fileName">The full path to the PDF file whose version should be read. The file must exist and be accessible for reading.</param>
    /// <returns>A string representing the PDF version of the file (for example, "1.4"). Returns an empty string if the
    /// version cannot be determined.</returns>
    public static string ReadFileVersion(string fileName)
    {
        using FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
        return ReadFileVersion(stream);
    }

    #endregion
    #region Library

    /// <summary>Initializes the PDFium library with the specified configuration and optional user font paths.</summary>
    /// <remarks>Call this method before using any other PDFium library functions to ensure proper
    /// initialization. The method is thread-safe if thread safety is enabled. Any additional fonts can be provided by
    /// specifying their file paths in the userFontPaths parameter.</remarks>
    /// <param name="version">The version number of the configuration structure. This allows support for multiple versions of config.</param>
    /// <param name="userFontPaths">An optional collection of file system paths to user-provided font directories. If null, no additional font
    /// directories are specified.</param>
    /// <param name="v8Isolate">An optional pointer to the V8 Isolate instance to be used for JavaScript execution. If null, a default
    /// isolate is used.</param>
    /// <param name="v8EmmbedderSlot">The index of the embedder data slot in the V8 Isolate. This value is required if v8Isolate is provided.</param>
    /// <param name="v8Platform">An optional pointer to the V8 platform instance for managing V8 resources. If null, a default platform is
    /// used.</param>
    /// <param name="rendererType">The type of renderer to use for page rendering. Determines the rendering backend and quality characteristics.</param>
    public unsafe void FPDF_InitLibraryWithConfig(
        int version = 2,
        IEnumerable<string>? userFontPaths = null,
        nint? v8Isolate = null,
        uint v8EmmbedderSlot = 0,
        nint? v8Platform = null,
        FPDF_RENDERER_TYPE rendererType = FPDF_RENDERER_TYPE.FPDF_RENDERERTYPE_AGG)
    {
        // The paths are materialised once so that the count and the allocations below agree.
        string[] userFonts = userFontPaths?.ToArray() ?? [];
        bool hasAny = userFonts.Length > 0;
        // The native list must end with a zero pointer, so one extra slot is added. For two fonts
        // the array has three entries, and the last stays zero. With no fonts the array is empty
        // and no list is passed.
        nint[] fontPtrArray = !hasAny ? [] : [.. userFonts.Select(_ => nint.Zero), nint.Zero];
        try
        {
            // Transcode the user fonts to UTF-8
            if (hasAny)
            {
                for (int i = 0; i < userFonts.Length; i++)
                {
                    // Each path is encoded as UTF-8 with a terminating NUL so native code can read
                    // it as a C string.
                    byte[] user_font_path = Encoding.UTF8.GetBytes(userFonts[i] + '\0');
                    // If an allocation fails partway through, the slots not yet filled are still
                    // zero, so the finally block frees only what was allocated.
                    fontPtrArray[i] = Marshal.AllocHGlobal(user_font_path.Length);
                    Marshal.Copy(
                        user_font_path,
                        0,
                        fontPtrArray[i],
                        user_font_path.Length);
                }
            }

            // The pointer array is pinned only while the native call runs. The font strings are
            // freed straight after init, so native code must not keep these pointers.
            fixed (void* pFonts = fontPtrArray)
            {
                // Transcode the v8 parameters to native
                FPDF_LIBRARY_CONFIG config = new()
                {
                    version = version,
                    m_pUserFontPaths = !hasAny ? nint.Zero : (nint)pFonts,
                    m_pIsolate = v8Isolate ?? nint.Zero,
                    m_v8EmbedderSlot = v8EmmbedderSlot,
                    m_pPlatform = v8Platform ?? nint.Zero,
                    m_RendererType = rendererType
                };

                bool lockTaken = false;
                if (_threadSafe)
                {
                    // Passing lockTaken by ref means the lock is released only if it was actually
                    // acquired, even when Enter is interrupted.
                    Monitor.Enter(_lock, ref lockTaken);
                }

                try
                {
                    _FPDF_InitLibraryWithConfig(ref config);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(_lock);
                    }
                }
            }
        }
        finally
        {
            // The zero terminator and any slots left unfilled are skipped, so FreeHGlobal receives
            // only real allocations.
            foreach (var directory in fontPtrArray)
            {
                if (directory != nint.Zero)
                {
                    Marshal.FreeHGlobal(directory);
                }
            }
        }
    }

    /// <summary>
    /// Initializes the PDF library for use. Must be called before any other PDF library functions.
    /// </summary>
    public void FPDF_InitLibrary()
    {
        // This is the same pattern every wrapper uses: the lock is taken only when the instance
        // was created as thread-safe, and released in finally only if it was acquired.
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            _FPDF_InitLibrary();
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Releases unmanaged resources used by the PDF library.
    /// </summary>
    public void FPDF_DestroyLibrary()
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            _FPDF_DestroyLibrary();
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Sets or clears a sandbox policy in the PDF library.
    /// </summary>
    /// <param name="policy">The policy to set or clear.</param>
    /// <param name="enable">Indicates whether to enable or disable the specified policy.</param>
    public void FPDF_SetSandBoxPolicy(nint policy, bool enable)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            _FPDF_SetSandBoxPolicy(policy, enable);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Sets the print mode for the PDF library.
    /// </summary>
    /// <param name="mode">The print mode to set.</param>
    /// <returns>true if the print mode was successfully set; otherwise, false.</returns>
    public bool FPDF_SetPrintMode(int mode)
    {
        // This entry point may be unavailable in the loaded library. The check runs before the
        // lock, so an unsupported call throws without blocking.
        if (_FPDF_SetPrintMode == null)
        {
            throw new NotSupportedException();
        }

        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_SetPrintMode(mode);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    #endregion
    #region Document

    /// <summary>
    /// Opens a PDF document from the specified file.
    /// </summary>
    /// <param name="fileName">The path of the PDF file to open.</param>
    /// <param name="password">The password to use for decrypting the document, or null if the document is not encrypted.</param>
    /// <param name="error">When this method returns, contains 0 on success; otherwise, the last native error code.</param>
    /// <returns>A handle to the loaded document, or zero if the document could not be loaded.</returns>
    public unsafe nint FPDF_LoadDocument(string fileName, string? password, out int error)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            error = 0;
            // The path is passed as NUL-terminated UTF-8 bytes, converted by ToLongWindowsPath
            // first, rather than marshalled as a managed string.
            byte[] path = Encoding.UTF8.GetBytes(fileName.ToLongWindowsPath() + "\0");
            fixed (byte* pPath = path)
            {
                // The byte array is pinned only during this call. The engine opens the file
                // itself, so the bytes are not needed afterwards.
                nint document = _FPDF_LoadDocument((nint)pPath, password);
                if (document == nint.Zero)
                {
                    // The error is read straight after the failed call, while the lock is still
                    // held, so another wrapped call cannot overwrite it.
                    error = Marshal.GetLastWin32Error();
                }
                return document;
            }
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Opens a PDF document from a memory buffer.
    /// </summary>
    /// <param name="data">The buffer holding the PDF document. It must stay unchanged while the document is open, and stays
    /// pinned until <see cref="FPDF_CloseDocument"/> closes the document.</param>
    /// <param name="password">The password to use for decrypting the document, or null if the document is not encrypted.</param>
    /// <param name="error">When this method returns, contains 0 on success; otherwise, the last native error code.</param>
    /// <returns>A handle to the loaded document, or zero if the document could not be loaded.</returns>
    public nint FPDF_LoadMemDocument(byte[] data, string? password, out int error)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            error = 0;
            // The engine reads the buffer lazily while the document is open, so the array stays
            // pinned until FPDF_CloseDocument frees the pin; KeepPinned frees it on a failed load.
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            nint document = _FPDF_LoadMemDocument(pin.AddrOfPinnedObject(), data.Length, password);
            if (document == nint.Zero)
            {
                error = Marshal.GetLastWin32Error();
            }
            return KeepPinned(document, pin);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Opens a PDF document from a memory buffer using the 64-bit size entry point.
    /// </summary>
    /// <param name="data">The buffer holding the PDF document. It must stay unchanged while the document is open, and stays
    /// pinned until <see cref="FPDF_CloseDocument"/> closes the document.</param>
    /// <param name="password">The password to use for decrypting the document, or null if the document is not encrypted.</param>
    /// <param name="error">When this method returns, contains 0 on success; otherwise, the last native error code.</param>
    /// <returns>A handle to the loaded document, or zero if the document could not be loaded.</returns>
    public nint FPDF_LoadMemDocument64(byte[] data, string? password, out int error)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            error = 0;
            // This uses the same pinning and error capture as FPDF_LoadMemDocument; only the
            // native entry point differs.
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            nint document = _FPDF_LoadMemDocument64(pin.AddrOfPinnedObject(), data.Length, password);
            if (document == nint.Zero)
            {
                error = Marshal.GetLastWin32Error();
            }
            return KeepPinned(document, pin);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Keeps the pin of the buffer that a document loaded from memory reads, for
    /// <see cref="FPDF_CloseDocument"/> to free; when the load failed, frees it at once.
    /// </summary>
    private nint KeepPinned(nint document, GCHandle pin)
    {
        if (document == nint.Zero)
        {
            pin.Free();
        }
        else
        {
            _pinnedBuffers[document] = pin;
        }
        return document;
    }

    /// <summary>
    /// Opens a PDF document through a custom file access structure.
    /// </summary>
    /// <param name="pFileAccess">The file access structure that supplies the document data.</param>
    /// <param name="password">The password to use for decrypting the document, or null if the document is not encrypted.</param>
    /// <param name="error">When this method returns, contains 0 on success; otherwise, the last native error code.</param>
    /// <returns>A handle to the loaded document, or zero if the document could not be loaded.</returns>
    public nint FPDF_LoadCustomDocument(FPDF_FILEACCESS pFileAccess, string? password, out int error)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            error = 0;
            // The struct is passed by ref. It holds the GetBlock delegate and the GCHandle pointer
            // that native code calls back through.
            nint document = _FPDF_LoadCustomDocument(ref pFileAccess, password);
            if (document == nint.Zero)
            {
                error = Marshal.GetLastWin32Error();
            }
            return document;
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Returns the PDF version number of the specified document.
    /// </summary>
    /// <remarks>This method is thread-safe if thread safety is enabled for the instance. The returned
    /// version number corresponds to the file version as specified in the PDF document.</remarks>
    /// <param name="doc">A handle to the PDF document whose version information is to be retrieved. Must not be an invalid handle.</param>
    /// <returns>The PDF file version as an integer, such as 14 for version 1.4. Returns -1 if the document handle is invalid or
    /// the version information cannot be retrieved.</returns>
    public int FPDF_GetFileVersion(nint doc)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            // When the native call fails, -1 is returned. A valid version such as 17 for 1.7 is
            // never negative.
            return _FPDF_GetFileVersion(doc, out var version) ? version : -1;
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Retrieves the catalog dictionary object from the specified PDF document.
    /// </summary>
    /// <param name="document">The handle to the PDF document from which to retrieve the catalog. Must be a valid document handle.</param>
    /// <returns>A handle to the catalog dictionary object. Returns a zero handle if the document does not contain a catalog
    /// or is invalid.</returns>
    public nint FPDF_GetCatalog(nint document)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_GetCatalog(document);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Retrieves the information dictionary associated with the specified PDF document.
    /// </summary>
    /// <param name="document">The handle to the PDF document from which to retrieve the information dictionary. Must be a valid document
    /// handle.</param>
    /// <returns>A handle to the information dictionary of the PDF document, or zero if the document does not
    /// contain an information dictionary or the handle is invalid.</returns>
    public nint FPDF_GetInfo(nint document)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_GetInfo(document);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Returns the numeric error code from the most recently called PDFium function.
    /// </summary>
    /// <remarks>This method is obsolete and not reliable for error handling in .NET applications. Use
    /// Marshal.GetLastPInvokeError instead.</remarks>
    /// <returns>The error code of the last operation. Returns 0 if the last operation was successful; otherwise, returns a
    /// non-zero error code indicating the nature of the failure.</returns>
    [Obsolete("Not reliable on .NET; use Marshal.GetLastPInvokeError instead", true)]
    public uint FPDF_GetLastError()
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            // This is marked obsolete with error=true, so no code compiles against it.
            return (uint)_FPDF_GetLastError();
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Gets the last error code returned by the security handler for the specified document.
    /// </summary>
    /// <param name="document">A handle to the document for which to retrieve the security handler error code. This handle must be valid and
    /// associated with an open document.</param>
    /// <returns>The error code indicating the last security handler error for the specified document. Returns 0 if no error
    /// has occurred.</returns>
    public uint FPDF_GetSecurityHandlerError(nint document)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_GetSecurityHandlerError(document);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Determines whether the document owner's permissions are unlocked for the specified document.
    /// </summary>
    /// <remarks>This method is thread-safe if thread safety is enabled for the instance.</remarks>
    /// <param name="document">A handle to the document for which to check owner unlock status. Must be a valid document handle.</param>
    /// <returns>true if the document owner's permissions are unlocked; otherwise, false.</returns>
    public bool FPDF_IsOwnerUnlocked(nint document)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_IsOwnerUnlocked(document);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Determines whether the specified document has a valid cross-reference table.
    /// </summary>
    /// <remarks>A valid cross-reference table is important for correctly accessing document objects. If the
    /// method returns false, the document may not open properly or may require repair before it can be
    /// used.</remarks>
    /// <param name="document">The handle to the document to check. This must be a valid document handle returned by a previous call to a
    /// document loading method.</param>
    /// <returns>true if the document contains a valid cross-reference table; otherwise, false.</returns>
    public bool FPDF_DocumentHasValidCrossReferenceTable(nint document)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_DocumentHasValidCrossReferenceTable(document);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Retrieves the byte offsets that mark the end of each trailer in the specified PDF document.
    /// </summary>
    /// <remarks>This method is thread-safe if thread safety is enabled for the instance. The returned
    /// offsets can be used to parse or analyze the structure of the PDF document, particularly for repair or
    /// incremental update scenarios.</remarks>
    /// <param name="document">The handle to the PDF document from which to retrieve trailer end offsets. Must not be an invalid handle.</param>
    /// <returns>An array of unsigned integers representing the byte positions immediately following the end of each trailer in
    /// the document. Returns an empty array if the document has no trailers or if the document handle is invalid.</returns>
    public unsafe uint[] FPDF_GetTrailerEnds(nint document)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            // The first call, with a null buffer, only asks for the count. A count of 0 gives an
            // empty array without a second call.
            nint bufSize = _FPDF_GetTrailerEnds(document, nint.Zero, 0);
            if (bufSize == 0)
            {
                return [];
            }

            // The count is a number of uint entries, not bytes. For three trailers the buffer
            // holds three offsets.
            var buffer = new uint[bufSize];
            fixed (void* pBuf = buffer)
            {
                // The second call fills the pinned buffer. It runs under the same lock as the
                // count query, so the count cannot change between the two calls.
                _FPDF_GetTrailerEnds(document, (nint)pBuf, bufSize);
                return buffer;
            }
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Returns the object number of the last object in the specified PDF document.
    /// </summary>
    /// <remarks>This method is thread-safe if thread safety is enabled for the instance. The
    /// returned object number can be used to iterate over all objects in the document.</remarks>
    /// <param name="document">A handle to the PDF document for which to retrieve the last object number. This handle must be obtained from
    /// the same PDFium instance.</param>
    /// <returns>The number of the last object in the document.</returns>
    public int FPDF_GetLastObjNum(nint document)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_GetLastObjNum(document);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Retrieves the indirect object with the specified object number from the given PDF document.
    /// </summary>
    /// <param name="document">The handle to the PDF document from which to retrieve the indirect object.</param>
    /// <param name="objNum">The object number of the indirect object to retrieve. Must be a valid object number within the document.</param>
    /// <returns>A handle to the requested PDF object, or zero if the object does not exist or cannot be
    /// retrieved.</returns>
    public nint FPDF_GetIndirectObject(nint document, int objNum)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_GetIndirectObject(document, objNum);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Releases all indirect objects associated with the specified PDF document.
    /// </summary>
    /// <remarks>Call this method to free resources allocated for indirect objects in the document when they
    /// are no longer needed. This can help optimize memory usage, especially in scenarios where numerous objects are
    /// loaded from the document.</remarks>
    /// <param name="document">A handle to the PDF document whose indirect objects are to be released.</param>
    public void FPDF_ReleaseObjects(nint document)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            _FPDF_ReleaseObjects(document);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Retrieves the document permissions associated with the specified PDF document handle.
    /// </summary>
    /// <param name="document">A handle to the PDF document for which to retrieve permissions. Must not be an invalid handle.</param>
    /// <returns>A 32-bit unsigned integer representing the document's permissions as defined by the PDF specification. Each
    /// bit in the value corresponds to a specific permission flag.</returns>
    public uint FPDF_GetDocPermissions(nint document)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return (uint)_FPDF_GetDocPermissions(document);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Retrieves the user permissions associated with the specified document handle.
    /// </summary>
    /// <remarks>This method requires a valid document handle returned by a previous call to
    /// FPDF_LoadDocument or similar PDFium API. Passing an invalid handle results in undefined
    /// behavior.</remarks>
    /// <param name="document">A handle to the PDF document for which to retrieve user permissions. Must not be an invalid handle.</param>
    /// <returns>A 32-bit unsigned integer representing the document's user permissions. Each bit in the value corresponds to a
    /// specific permission flag as defined by the PDF specification.</returns>
    public uint FPDF_GetDocUserPermissions(nint document)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return (uint)_FPDF_GetDocUserPermissions(document);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Retrieves the security handler revision number for the specified document.
    /// </summary>
    /// <param name="document">A handle to the document for which to retrieve the security handler revision number. Must be a valid document
    /// handle.</param>
    /// <returns>The security handler revision number of the document.</returns>
    public int FPDF_GetSecurityHandlerRevision(nint document)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_GetSecurityHandlerRevision(document);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Retrieves the encryption dictionary associated with the specified document.
    /// </summary>
    /// <param name="document">A handle to the document from which to retrieve the encryption dictionary. This handle must be valid and
    /// associated with an open document.</param>
    /// <returns>A handle to the encryption dictionary, or zero if the document is not encrypted or the
    /// handle is invalid.</returns>
    public nint FPDF_GetEncryptDict(nint document)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_GetEncryptDict(document);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Returns the number of pages in the specified document.
    /// </summary>
    /// <param name="document">A handle to the document whose page count is to be retrieved. Must be a valid document handle.</param>
    /// <returns>The number of pages contained in the document. Returns 0 if the document handle is invalid.</returns>
    public int FPDF_GetPageCount(nint document)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_GetPageCount(document);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Loads the page at the specified index of a document.
    /// </summary>
    /// <param name="document">A handle to the document containing the page.</param>
    /// <param name="page_index">The zero-based index of the page to load.</param>
    /// <returns>A handle to the loaded page, or zero if the page could not be loaded.</returns>
    public nint FPDF_LoadPage(nint document, int page_index)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_LoadPage(document, page_index);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    #endregion
    #region Page

    /// <summary>
    /// Retrieves the dictionary object of the specified page.
    /// </summary>
    /// <param name="page">A handle to the page whose dictionary is to be retrieved.</param>
    /// <returns>A handle to the page dictionary, or zero if it is not available.</returns>
    public nint FPDFPage_GetDict(nint page)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDFPage_GetDict(page);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Retrieves the unresolved resource count for the specified PDF page and object type.
    /// </summary>
    /// <param name="page">A handle to the PDF page for which to retrieve the unresolved resource count. Must be a valid page handle.</param>
    /// <param name="obj_type">The type of PDF object for which to count unresolved resources. Must not be <see langword="null"/>.</param>
    /// <returns>The number of unresolved resources of the specified type associated with the page.</returns>
    public int FPDFPage_GetUnresolvedResourceCount(nint page, string obj_type)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDFPage_GetUnresolvedResourceCount(page, obj_type);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Retrieves a string representation of an unresolved resource object from a PDF page.
    /// </summary>
    /// <remarks>Use this method to obtain the string value of unresolved resource objects such as
    /// annotations from a PDF page.</remarks>
    /// <param name="page">A handle to the PDF page containing the resource object.</param>
    /// <param name="obj_type">The type of the resource object to retrieve, such as "Annot". Identifies the category of the resource.</param>
    /// <param name="index">The zero-based index of the resource object to retrieve within the specified type.</param>
    /// <returns>A string containing the value of the unresolved resource object.</returns>
    public string FPDFPage_GetUnresolvedResource(nint page, string obj_type, int index)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            // GetByteString calls this delegate to fill the destination. The whole call runs under
            // the lock, so every delegate invocation happens while the lock is held.
            return GetByteString(
                (dest, len) =>
                {
                    return _FPDFPage_GetUnresolvedResource(page, obj_type, index, dest, len);
                },
                true);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Retrieves the dictionary object associated with the specified annotation.
    /// </summary>
    /// <param name="annot">A handle to the annotation from which to retrieve the dictionary. Must be a valid annotation handle.</param>
    /// <returns>A handle to the dictionary object associated with the annotation, or zero if no dictionary
    /// is available or the annotation handle is invalid.</returns>
    public nint FPDFAnnot_GetDict(nint annot)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDFAnnot_GetDict(annot);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Returns the width of the specified PDF page as a single-precision floating-point value.
    /// </summary>
    /// <param name="page">The handle to the PDF page for which to retrieve the width. Must be a valid page handle.</param>
    /// <returns>The width of the page, in points, as a single-precision floating-point number. Returns 0 if the handle is
    /// invalid.</returns>
    public float FPDF_GetPageWidthF(nint page)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_GetPageWidthF(page);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Returns the width of the specified PDF page in points as a double-precision floating-point value.
    /// </summary>
    /// <param name="page">The handle to the PDF page for which to retrieve the width. Must be a valid page handle.</param>
    /// <returns>The width of the page, in points, as a double-precision floating-point number.</returns>
    public double FPDF_GetPageWidth(nint page)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_GetPageWidth(page);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Returns the current height of the specified PDF page as a single-precision floating-point value.
    /// </summary>
    /// <param name="page">The handle to the PDF page for which to retrieve the height. Must reference a loaded page.</param>
    /// <returns>The height of the specified PDF page, in points, as a single-precision floating-point number.</returns>
    public float FPDF_GetPageHeightF(nint page)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_GetPageHeightF(page);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Returns the height of the specified page in points.
    /// </summary>
    /// <param name="page">A handle to the PDF page for which to retrieve the height. Must be a valid page handle.</param>
    /// <returns>The height of the page, in points, as a floating-point value. Returns 0 if the handle is invalid.</returns>
    public double FPDF_GetPageHeight(nint page)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_GetPageHeight(page);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Retrieves the bounding box that encloses all objects within the specified PDF page.
    /// </summary>
    /// <param name="page">The handle to the PDF page for which to retrieve the bounding box. Must be a valid page handle.</param>
    /// <returns>An <see cref="FS_RECTF"/> structure representing the page's bounding box, or <see langword="null"/> if the
    /// bounding box could not be determined.</returns>
    public FS_RECTF? FPDF_GetPageBoundingBox(nint page)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            // The rect is filled in place, and null is returned if the native call reports
            // failure, so an Empty rect is never returned as a result.
            FS_RECTF rect = FS_RECTF.Empty;
            return _FPDF_GetPageBoundingBox(page, ref rect) ? rect : null;
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Returns the size of the specified page in points.
    /// </summary>
    /// <param name="document">A handle to the document containing the page. Must be a valid document handle.</param>
    /// <param name="page_index">The zero-based index of the page whose size is to be retrieved. Must be within the valid range for the
    /// document.</param>
    /// <returns>An <see cref="FS_SIZEF"/> structure representing the width and height of the page in points, or null if the
    /// page size could not be retrieved.</returns>
    public FS_SIZEF? FPDF_GetPageSizeByIndexF(nint document, int page_index)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            FS_SIZEF rect = FS_SIZEF.Empty;
            // A size that could not be obtained becomes null rather than a zero size.
            return _FPDF_GetPageSizeByIndexF(document, page_index, ref rect) ? rect : null;
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Retrieves the width and height of the specified page by index from the given PDF document.
    /// </summary>
    /// <param name="document">A handle to the PDF document from which to retrieve the page size. The handle must be valid and represent an
    /// open document.</param>
    /// <param name="page_index">The zero-based index of the page whose size is to be retrieved.</param>
    /// <param name="width">When this method returns, contains the width of the specified page in points. If the page size cannot be
    /// determined, this value is set to zero.</param>
    /// <param name="height">When this method returns, contains the height of the specified page in points. If the page size cannot be
    /// determined, this value is set to zero.</param>
    /// <returns>true if the page size was successfully retrieved; otherwise, false.</returns>
    public bool FPDF_GetPageSizeByIndex(nint document, int page_index, out double width, out double height)
    {
        // The outputs start at zero, so a failed call leaves zeros. Any non-zero native result
        // counts as success.
        width = height = 0;
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_GetPageSizeByIndex(document, page_index, ref width, ref height) != 0;
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    #endregion
    #region Rendering

    /// <summary>
    /// Renders the specified PDF page onto the given device context using the provided rendering parameters.
    /// </summary>
    /// <remarks>This method is thread-safe if thread safety is enabled for the PdfiumLib instance. The
    /// rendering operation may be affected by the flags parameter, which can specify options such as anti-aliasing or
    /// text rendering. Proper handles must be used for both the device context and the PDF page; otherwise, the method
    /// may fail or produce undefined results.</remarks>
    /// <param name="dc">The handle to the device context on which the page will be rendered. Must not be an invalid handle.</param>
    /// <param name="page">The handle to the PDF page to be rendered. Must not be an invalid handle.</param>
    /// <param name="start_x">The x-coordinate, in device units, of the top-left corner of the rendering area.</param>
    /// <param name="start_y">The y-coordinate, in device units, of the top-left corner of the rendering area.</param>
    /// <param name="size_x">The width, in device units, of the rendering area.</param>
    /// <param name="size_y">The height, in device units, of the rendering area.</param>
    /// <param name="rotate">An integer value indicating the rotation to apply to the page.</param>
    /// <param name="flags">Rendering flags that specify additional options for how the page is drawn, such as anti-aliasing or text
    /// rendering.</param>
    /// <returns>true if the page was rendered successfully; otherwise, false.</returns>
    public bool FPDF_RenderPage(IntPtr dc, IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags)
    {
        // Device-context rendering may be unavailable in the loaded library. Callers get
        // NotSupportedException in that case.
        if (_FPDF_RenderPage == null)
        {
            throw new NotSupportedException();
        }

        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_RenderPage(dc, page, start_x, start_y, size_x, size_y, rotate, flags);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Renders a PDF page onto a bitmap using the specified position, size, rotation, and rendering options.
    /// </summary>
    /// <remarks>If thread safety is enabled for this instance, the method locks access to shared resources
    /// during rendering. Ensure that the bitmap and page handles are valid and that the rendering area does not exceed
    /// the bitmap dimensions to avoid undefined behavior.</remarks>
    /// <param name="bitmap">A handle to the target bitmap where the page will be rendered. Must not be an invalid handle.</param>
    /// <param name="page">A handle to the PDF page to render. Must be a valid PDF page handle.</param>
    /// <param name="start_x">The x-coordinate, in pixels, of the left edge of the rendering area on the bitmap.</param>
    /// <param name="start_y">The y-coordinate, in pixels, of the top edge of the rendering area on the bitmap.</param>
    /// <param name="size_x">The width, in pixels, of the rendering area on the bitmap.</param>
    /// <param name="size_y">The height, in pixels, of the rendering area on the bitmap.</param>
    /// <param name="rotate">An integer value specifying the rotation to apply to the page.</param>
    /// <param name="flags">A combination of flags that control rendering options, such as anti-aliasing and text rendering modes.</param>
    public void FPDF_RenderPageBitmap(nint bitmap, nint page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            _FPDF_RenderPageBitmap(bitmap, page, start_x, start_y, size_x, size_y, rotate, flags);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Renders the specified PDF page onto a bitmap using the provided transformation matrix and clipping rectangle.
    /// </summary>
    /// <remarks>If thread safety is enabled for this instance, the method ensures exclusive access during
    /// rendering. The output bitmap must be large enough to contain the rendered area as defined by the clipping
    /// rectangle.</remarks>
    /// <param name="bitmap">A handle to the target bitmap where the page will be rendered. Must not be an invalid handle.</param>
    /// <param name="page">A handle to the PDF page to be rendered. Must not be an invalid handle.</param>
    /// <param name="matrix">The transformation matrix to apply to the page during rendering, such as for scaling, rotation, or translation
    /// operations.</param>
    /// <param name="clipping">The rectangle, in device coordinates, that defines the clipping region for the rendered output. Content
    /// outside this rectangle will not be rendered.</param>
    /// <param name="flags">A combination of rendering flags that control anti-aliasing, text rendering, and other rendering options.</param>
    public void FPDF_RenderPageBitmapWithMatrix(nint bitmap, nint page, FS_MATRIX matrix, FS_RECTF clipping, int flags)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            // The matrix and clipping are copies passed by ref, so any changes native code makes
            // do not reach the caller's values.
            _FPDF_RenderPageBitmapWithMatrix(bitmap, page, ref matrix, ref clipping, flags);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Renders the specified PDF page onto a canvas using the Skia graphics library.
    /// </summary>
    /// <remarks>This method is available only when the required Skia-based rendering support is present.
    /// If thread safety is enabled, rendering is synchronized to prevent concurrent access. Ensure that the canvas and
    /// page handles are valid and initialized before calling this method.</remarks>
    /// <param name="canvas">A handle to the target Skia canvas where the page will be rendered. Must not be an invalid handle.</param>
    /// <param name="page">A handle to the PDF page to be rendered. Must reference a loaded and valid PDF page.</param>
    /// <param name="size_x">The width, in device units, to which the page should be scaled when rendered onto the canvas.</param>
    /// <param name="size_y">The height, in device units, to which the page should be scaled when rendered onto the canvas.</param>
    public void FPDF_RenderPageSkia(nint canvas, nint page, int size_x, int size_y)
    {
        // Skia rendering exists only in builds that export this entry point. Callers get
        // NotSupportedException otherwise.
        if (_FPDF_RenderPageSkia == null)
        {
            throw new NotSupportedException();
        }

        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            _FPDF_RenderPageSkia(canvas, page, size_x, size_y);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Closes the specified page and releases any associated resources.
    /// </summary>
    /// <remarks>Call this method to release system resources associated with the specified page. If the
    /// instance is configured for thread safety, access to the operation is synchronized. Failing to release pages may
    /// cause resource leaks.</remarks>
    /// <param name="page">A handle to the page to be closed. Must not be <c>IntPtr.Zero</c>.</param>
    public void FPDF_ClosePage(nint page)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            _FPDF_ClosePage(page);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Closes the specified PDF document and releases any associated resources.
    /// </summary>
    /// <param name="document">A handle to the PDF document to close. This handle must have been obtained from a previous document creation
    /// or opening operation.</param>
    public void FPDF_CloseDocument(nint document)
    {
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            _FPDF_CloseDocument(document);
            // A buffer pinned by a memory loader is let go only once the engine has closed the
            // document that reads it.
            if (_pinnedBuffers.Remove(document, out GCHandle pin))
            {
                pin.Free();
            }
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// Converts device coordinates to PDF page coordinates for the specified page and rendering parameters.
    /// </summary>
    /// <param name="page">A handle to the PDF page for which to convert coordinates. Must be a valid page handle.</param>
    /// <param name="start_x">The X coordinate of the top-left corner of the rendering area, in device units.</param>
    /// <param name="start_y">The Y coordinate of the top-left corner of the rendering area, in device units.</param>
    /// <param name="size_x">The width of the rendering area, in device units.</param>
    /// <param name="size_y">The height of the rendering area, in device units.</param>
    /// <param name="rotate">An integer value indicating the rotation to apply to the page.</param>
    /// <param name="device_x">The X coordinate on the device to convert to page coordinates.</param>
    /// <param name="device_y">The Y coordinate on the device to convert to page coordinates.</param>
    /// <param name="page_x">When this method returns, contains the X coordinate on the page corresponding to the specified device
    /// coordinates.</param>
    /// <param name="page_y">When this method returns, contains the Y coordinate on the page corresponding to the specified device
    /// coordinates.</param>
    /// <returns>true if the conversion succeeds; otherwise, false.</returns>
    public bool FPDF_DeviceToPage(
        nint page,
        int start_x,
        int start_y,
        int size_x,
        int size_y,
        int rotate,
        int device_x,
        int device_y,
        out double page_x,
        out double page_y)
    {
        // The outputs start at zero, so a failed conversion still leaves them assigned.
        page_x = page_y = 0;
        bool lockTaken = false;
        if (_threadSafe)
        {
            Monitor.Enter(_lock, ref lockTaken);
        }

        try
        {
            return _FPDF_DeviceToPage(page, start_x, start_y, size_x, size_y, rotate, device_x, device_y, ref page_x, ref page_y);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    #endregion
}
