using System.IO;

using static Zalvavia.PDFiumCore.PdfiumLib.Native;

namespace Zalvavia.PDFiumCore;

/// <summary>
/// Represents an open PDF document. Object handles obtained through it (dictionaries, actions,
/// bookmarks, ...) belong to it and must not be used once it is disposed.
/// </summary>
public class PdfDocument : IDisposable
{
    /// <summary> Gets the library instance the document was loaded with. </summary>
    public PdfiumLib Library { get; }

    /// <summary> Gets the native document handle; zero once disposed. </summary>
    public nint Handle { get; private set; }

    /// <summary>
    /// Gets or sets the form-fill environment handle used by <see cref="PdfFormModule"/>; a handle
    /// set here is exited when the document is disposed.
    /// </summary>
    public nint FormHandle { get; set; }

    public PdfDocument(PdfiumLib library, nint handle)
    {
        Library = library;
        Handle = handle;
    }

    /// <summary>
    /// Wraps a handle returned by a loader, or throws <see cref="PdfLoadException"/> with the
    /// loader's error when the handle is zero.
    /// </summary>
    public static PdfDocument? CheckLoadDocument(PdfiumLib library, nint handle, int error)
    {
        if (handle == nint.Zero)
            throw new PdfLoadException((uint)error);

        return new PdfDocument(library, handle);
    }

    /// <summary> Loads a document from a file; throws <see cref="PdfLoadException"/> on failure. </summary>
    public static PdfDocument Load(PdfiumLib library, string fileName, string? password = null)
    {
        var handle = library.FPDF_LoadDocument(fileName, password, out var error);
        return CheckLoadDocument(library, handle, error)!;
    }

    /// <summary>
    /// Loads a document through an availability provider. <paramref name="isLinearized"/> tells
    /// whether the file is laid out for fast web view.
    /// </summary>
    public static PdfDocument Load<T>(PdfDataAvail<T> dataAvail, out bool isLinearized, string? password)
        where T : class
    {
        isLinearized = dataAvail.IsLinearized();
        return dataAvail.GetDocument(password)!;
    }

    /// <summary> Loads a document from a file; gives the error instead of throwing. </summary>
    public static bool TryLoad(PdfiumLib library, string fileName, string? password, out PdfDocument? document, out PdfLoadError error)
    {
        try
        {
            document = Load(library, fileName, password);
            error = PdfLoadError.Success;
            return true;
        }
        catch (PdfLoadException ex)
        {
            document = null;
            error = ex.Error;
            return false;
        }
    }

    public int GetPageCount() => Library.FPDF_GetPageCount(Handle);

    /// <summary> Loads the page at <paramref name="index"/>; <see langword="null"/> when it cannot be loaded. </summary>
    public PdfPage? LoadPage(int index)
    {
        var page = Library.FPDF_LoadPage(Handle, index);
        return page != nint.Zero ? new PdfPage(this, page, index) : null;
    }

    public PdfDictionary? GetCatalog()
    {
        var catalog = Library.FPDF_GetCatalog(Handle);
        return catalog != nint.Zero ? new PdfDictionary(this, catalog) : null;
    }

    /// <summary> Gets the document information dictionary of the trailer. </summary>
    public PdfDictionary? GetInfo()
    {
        var info = Library.FPDF_GetInfo(Handle);
        return info != nint.Zero ? new PdfDictionary(this, info) : null;
    }

    public PdfDictionary? GetEncryptDictionary()
    {
        var encrypt = Library.FPDF_GetEncryptDict(Handle);
        return encrypt != nint.Zero ? new PdfDictionary(this, encrypt) : null;
    }

    /// <summary> Enumerates the page dictionaries of the page tree in document order. </summary>
    public IEnumerable<PdfDictionary> EnumeratePageDictionaries()
        => GetCatalog()?.GetDictionaryValue("Pages")?.EnumeratePages() ?? [];

    /// <summary> Enumerates every indirect object, from object number 1 to the last. </summary>
    public IEnumerable<PdfObject> EnumerateIndirectObjects()
    {
        var last = Library.FPDF_GetLastObjNum(Handle);
        for (var objNum = 1; objNum <= last; objNum++)
        {
            var obj = Library.FPDF_GetIndirectObject(Handle, objNum);
            if (obj != nint.Zero)
                yield return new PdfObject(this, obj);
        }
    }

    /// <summary> Enumerates the top-level outline entries, and with <paramref name="recurse"/> their descendants too. </summary>
    public IEnumerable<PdfBookmark> EnumerateBookmarks(bool recurse = false)
    {
        var seen = new List<nint>();
        for (var handle = Library.FPDFBookmark_GetFirstChild(Handle, nint.Zero);
             handle != nint.Zero && !seen.Contains(handle);
             handle = Library.FPDFBookmark_GetNextSibling(Handle, handle))
        {
            seen.Add(handle);
            var bookmark = new PdfBookmark(this, handle);
            yield return bookmark;
            if (recurse)
            {
                foreach (var child in bookmark.EnumerateChildren(true, seen))
                    yield return child;
            }
        }
    }

    public int GetAttachmentCount() => Library.FPDFDoc_GetAttachmentCount(Handle);

    public IEnumerable<PdfAttachment> EnumerateAttachments()
    {
        for (var i = 0; i < GetAttachmentCount(); i++)
        {
            var attachment = Library.FPDFDoc_GetAttachment(Handle, i);
            if (attachment != nint.Zero)
                yield return new PdfAttachment(this, attachment);
        }
    }

    public bool DeleteAttachment(int index) => Library.FPDFDoc_DeleteAttachment(Handle, index);

    public IEnumerable<PdfSignature> EnumerateSignatures()
    {
        for (var i = 0; i < Library.FPDF_GetSignatureCount(Handle); i++)
        {
            var signature = Library.FPDF_GetSignatureObject(Handle, i);
            if (signature != nint.Zero)
                yield return new PdfSignature(this, signature);
        }
    }

    /// <summary> Enumerates the document-level JavaScript actions; each must be disposed. </summary>
    public IEnumerable<PdfJavaScriptAction> EnumerateJavascriptActions()
    {
        for (var i = 0; i < Library.FPDFDoc_GetJavaScriptActionCount(Handle); i++)
        {
            var javascript = Library.FPDFDoc_GetJavaScriptAction(Handle, i);
            if (javascript != nint.Zero)
                yield return new PdfJavaScriptAction(this, javascript);
        }
    }

    /// <summary> Gets the document additional action for <paramref name="type"/> from the catalog's AA dictionary. </summary>
    public PdfAction? GetAAction(PdfDocAActionType type)
    {
        var action = GetCatalog()?.GetDictionaryValue("AA")?.GetDictionaryValue(type.GetName());
        return action != null ? new PdfAction(this, action.Handle) : null;
    }

    /// <summary>
    /// Gets the catalog's OpenAction: an action dictionary, or a destination array, which
    /// <see cref="PdfAction.GetDest"/> gives back as its own destination.
    /// </summary>
    public PdfAction? GetOpenAction()
    {
        var action = GetCatalog()?.GetValue("OpenAction")?.Resolve();
        return action?.GetObjectType() is PdfObjectType.Dictionary or PdfObjectType.Array ? new PdfAction(this, action.Handle) : null;
    }

    /// <summary> Enumerates the named destinations of the document (Dests dictionary and name tree). </summary>
    public IEnumerable<PdfDest> EnumerateNamedDests()
    {
        for (var i = 0; i < Library.FPDF_CountNamedDests(Handle); i++)
        {
            var dest = Library.FPDF_GetNamedDest(Handle, i, out var name);
            if (dest != nint.Zero)
                yield return new PdfDest(this, dest, name);
        }
    }

    public PdfDest? GetNamedDest(string name)
    {
        var dest = Library.FPDF_GetNamedDestByName(Handle, name);
        return dest != nint.Zero ? new PdfDest(this, dest, name) : null;
    }

    /// <summary> Sets an entry of the document information dictionary; <see langword="null"/> removes it. </summary>
    public bool SetMetaText(string tag, string? text) => Library.FPDF_SetMetaText(Handle, tag, text);

    /// <summary> Gets the header version as "major.minor", or an empty string when it is unknown. </summary>
    public string GetFileVersionString()
    {
        var version = Library.FPDF_GetFileVersion(Handle);
        return version > 0 ? $"{version / 10}.{version % 10}" : string.Empty;
    }

    /// <summary> Gets the catalog's Version entry, or an empty string when there is none. </summary>
    public string GetCatalogVersionString() => GetCatalog()?.GetNameValue("Version") ?? string.Empty;

    public bool IsEncrypted() => Library.FPDF_GetEncryptDict(Handle) != nint.Zero;

    /// <summary> Whether the document is encrypted by a security handler other than the standard one. </summary>
    public bool HasNonStandardSecurity()
        => GetEncryptDictionary() is { } encrypt && !string.Equals(encrypt.GetNameValue("Filter"), "Standard", StringComparison.Ordinal);

    /// <summary> Whether the security handler refused the password the document was opened with. </summary>
    public bool PasswordFailed() => Library.FPDF_GetSecurityHandlerError(Handle) == FPDF_ERR_PASSWORD;

    /// <summary> Whether the document is encrypted and was not opened with owner rights. </summary>
    public bool HasOwnerPasswordSet() => IsEncrypted() && !Library.FPDF_IsOwnerUnlocked(Handle);

    /// <summary> Gets the security handler revision, or -1 when the document has none. </summary>
    public int GetSecurityHandlerRevision() => Library.FPDF_GetSecurityHandlerRevision(Handle);

    /// <summary> Gets the user permissions, limited to the bits the security handler revision knows. </summary>
    public PdfPermissions GetPermissions()
        => Library.FPDF_GetDocPermissions(Handle).ToEnum<PdfPermissions>().Constrain(GetSecurityHandlerRevision());

    public bool HasXFA() => Library.FPDF_GetXFAPacketCount(Handle) > 0;

    /// <summary> Gets the content of the XFA "datasets" packet, or <see langword="null"/> when there is none. </summary>
    public string? GetXfaDataSet()
    {
        for (var i = 0; i < Library.FPDF_GetXFAPacketCount(Handle); i++)
        {
            if (string.Equals(Library.FPDF_GetXFAPacketName(Handle, i), "datasets", StringComparison.Ordinal)
                && Library.FPDF_GetXFAPacketContent(Handle, i, out var content))
                return content;
        }

        return null;
    }

    /// <summary> Saves a copy of the document to <paramref name="fileName"/>; returns whether the engine wrote it. </summary>
    public bool Save(string fileName, PdfSaveFlags flags)
    {
        using var stream = File.Create(fileName);
        return Save(stream, flags);
    }

    /// <summary> Saves a copy of the document to <paramref name="stream"/>; returns whether the engine wrote it. </summary>
    public unsafe bool Save(Stream stream, PdfSaveFlags flags)
    {
        FPDF_FILEWRITE.WriteBlock writeBlock = (ref FPDF_FILEWRITE pThis, nint pData, nint size) =>
        {
            stream.Write(new ReadOnlySpan<byte>((void*)pData, (int)size));
            return true;
        };
        var saved = Library.FPDF_SaveAsCopy(Handle, new FPDF_FILEWRITE { version = 1, m_WriteBlock = writeBlock }, (nint)flags);
        // The engine calls back through the delegate during the save, so it must outlive the call.
        GC.KeepAlive(writeBlock);
        return saved;
    }

    public void Dispose()
    {
        if (FormHandle != nint.Zero)
        {
            Library.FPDFDOC_ExitFormFillEnvironment(FormHandle);
            FormHandle = nint.Zero;
        }

        if (Handle != nint.Zero)
        {
            Library.FPDF_CloseDocument(Handle);
            Handle = nint.Zero;
        }
    }
}
