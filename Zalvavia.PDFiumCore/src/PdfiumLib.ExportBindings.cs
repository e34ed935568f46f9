/*
 * Binds the entry points of a native PDFium library, identified by one module handle, to typed
 * delegates when a PdfiumLib is constructed. For each export the constructor calls GetExport or
 * TryGetExport with a Native delegate type and writes the result into the readonly field declared
 * for it, so the set of callable functions is fixed once construction ends. Exports taken through
 * TryGetExport can be absent from the loaded build and then leave their field null; these include
 * the print-mode, Skia and V8 calls and the three BStr calls. The handle, the thread-safety flag
 * and a new lock object are stored only after all bindings.
 */
namespace Zalvavia.PDFiumCore;

public partial class PdfiumLib
{
    /// <summary>
    /// Every export gets one readonly nullable field here and one binding line in the constructor
    /// below. A readonly field can be assigned only in a constructor, so a field with no binding
    /// line stays null for the life of the object.
    /// Each native entry point is kept as a readonly delegate field, so a handle is fixed for the
    /// lifetime of the instance. In PDFium, the library must be initialized through one of these
    /// two entry points before any other function is called.
    /// </summary>
    readonly Native.FPDF_InitLibraryWithConfig? _FPDF_InitLibraryWithConfig;
    /// <summary>
    /// The plain init call takes no arguments, while the config variant above it takes a config
    /// structure. In PDFium that structure is where user font paths and a V8 isolate are supplied,
    /// so a caller that needs either must use the config variant. Both are bound with GetExport
    /// here, and this constructor calls neither of them.
    /// </summary>
    readonly Native.FPDF_InitLibrary? _FPDF_InitLibrary;
    /// <summary>
    /// In PDFium this tears down what the init call set up. It belongs after every document, page,
    /// bitmap, text page and other handle obtained through these delegates has been closed. After
    /// it, no other export may be called until the library is initialized again.
    /// </summary>
    readonly Native.FPDF_DestroyLibrary? _FPDF_DestroyLibrary;
    readonly Native.FPDF_SetSandBoxPolicy? _FPDF_SetSandBoxPolicy;
    /// <summary>
    /// Bound with TryGetExport, so this can be null. In PDFium the print-mode call exists only in
    /// Windows builds, so callers must test the field before invoking it.
    /// </summary>
    readonly Native.FPDF_SetPrintMode? _FPDF_SetPrintMode;
    /// <summary>
    /// In PDFium a null document means the load failed, and the reason is read next through
    /// _FPDF_GetLastError, before another call can replace it. A non-null document must eventually
    /// be passed to _FPDF_CloseDocument.
    /// </summary>
    readonly Native.FPDF_LoadDocument? _FPDF_LoadDocument;
    /// <summary>
    /// In PDFium the buffer handed to this call must stay valid and unmoved until the document is
    /// closed, because pages read from it lazily. A managed byte array therefore has to stay pinned
    /// for the life of the document, not just for the call.
    /// </summary>
    readonly Native.FPDF_LoadMemDocument? _FPDF_LoadMemDocument;
    /// <summary>
    /// Same contract as _FPDF_LoadMemDocument, but the length is a size_t rather than an int. A
    /// buffer over int.MaxValue bytes, for example 3,000,000,000 bytes in a 64-bit process, can
    /// only be passed through this variant.
    /// </summary>
    readonly Native.FPDF_LoadMemDocument64? _FPDF_LoadMemDocument64;
    /// <summary>
    /// In PDFium the file access structure supplies a block-read callback, and that callback is
    /// called again long after loading, whenever more of the file is needed. The structure and the
    /// delegate behind its function pointer must both stay reachable until the document is closed.
    /// Otherwise the collector may free them while native code still calls in.
    /// </summary>
    readonly Native.FPDF_LoadCustomDocument? _FPDF_LoadCustomDocument;
    /// <summary>
    /// In PDFium the version comes back through an out integer as ten times the PDF version, so a
    /// 1.7 file yields 17 and a 1.4 file yields 14. The call fails for a document made with
    /// _FPDF_CreateNewDocument, which was never read from a file.
    /// </summary>
    readonly Native.FPDF_GetFileVersion? _FPDF_GetFileVersion;
    readonly Native.FPDF_GetCatalog? _FPDF_GetCatalog;
    readonly Native.FPDF_GetInfo? _FPDF_GetInfo;
    /// <summary>
    /// The value describes the most recent failure, so it must be read right after the failing load
    /// call. A code of zero means success.
    /// </summary>
    readonly Native.FPDF_GetLastError? _FPDF_GetLastError;
    readonly Native.FPDF_GetSecurityHandlerError? _FPDF_GetSecurityHandlerError;
    readonly Native.FPDF_IsOwnerUnlocked? _FPDF_IsOwnerUnlocked;
    readonly Native.FPDF_DocumentHasValidCrossReferenceTable? _FPDF_DocumentHasValidCrossReferenceTable;
    readonly Native.FPDF_GetTrailerEnds? _FPDF_GetTrailerEnds;
    readonly Native.FPDF_GetLastObjNum? _FPDF_GetLastObjNum;
    readonly Native.FPDF_GetIndirectObject? _FPDF_GetIndirectObject;
    readonly Native.FPDF_ReleaseObjects? _FPDF_ReleaseObjects;
    /// <summary>
    /// In PDFium the result is the 32-bit permission mask from the encryption dictionary. A
    /// document with no protection, or one opened with the owner password, reports all bits set,
    /// 0xFFFFFFFF, so a test of any single bit on such a file succeeds.
    /// </summary>
    readonly Native.FPDF_GetDocPermissions? _FPDF_GetDocPermissions;
    readonly Native.FPDF_GetDocUserPermissions? _FPDF_GetDocUserPermissions;
    /// <summary>
    /// In PDFium this returns -1 when the document has no security handler, which tells an
    /// unencrypted file apart from one with a real revision number.
    /// </summary>
    readonly Native.FPDF_GetSecurityHandlerRevision? _FPDF_GetSecurityHandlerRevision;
    readonly Native.FPDF_GetEncryptDict? _FPDF_GetEncryptDict;
    /// <summary>
    /// Its result bounds every page index passed to _FPDF_LoadPage and to the by-index size calls.
    /// Indices run from 0 to count minus 1, so an index equal to the count is already out of range.
    /// </summary>
    readonly Native.FPDF_GetPageCount? _FPDF_GetPageCount;
    /// <summary>
    /// In PDFium the page index is zero-based, so the last page of a 10-page document is index 9. A
    /// null page means the index was out of range or the page failed to parse. Each non-null page
    /// must be passed to _FPDF_ClosePage before its document is closed.
    /// </summary>
    readonly Native.FPDF_LoadPage? _FPDF_LoadPage;
    readonly Native.FPDFPage_GetDict? _FPDFPage_GetDict;
    readonly Native.FPDFPage_GetUnresolvedResourceCount? _FPDFPage_GetUnresolvedResourceCount;
    readonly Native.FPDFPage_GetUnresolvedResource? _FPDFPage_GetUnresolvedResource;
    readonly Native.FPDFAnnot_GetDict? _FPDFAnnot_GetDict;
    /// <summary>
    /// In PDFium sizes are in points, 72 per inch, so a US Letter page reports 612 by 792.
    /// Rendering that width at 150 dpi needs 612 * 150 / 72 = 1275 pixels. This variant returns
    /// float, while _FPDF_GetPageWidth returns double.
    /// </summary>
    readonly Native.FPDF_GetPageWidthF? _FPDF_GetPageWidthF;
    readonly Native.FPDF_GetPageWidth? _FPDF_GetPageWidth;
    readonly Native.FPDF_GetPageHeightF? _FPDF_GetPageHeightF;
    readonly Native.FPDF_GetPageHeight? _FPDF_GetPageHeight;
    /// <summary>
    /// In PDFium the rectangle written here is the intersection of the page's media box and crop
    /// box. It can therefore be smaller than the media box read through _FPDFPage_GetMediaBox.
    /// </summary>
    readonly Native.FPDF_GetPageBoundingBox? _FPDF_GetPageBoundingBox;
    /// <summary>
    /// Takes the document and an index rather than a loaded page, so sizes for a page list can be
    /// gathered without a load and close per page. It returns false for an invalid index.
    /// </summary>
    readonly Native.FPDF_GetPageSizeByIndexF? _FPDF_GetPageSizeByIndexF;
    readonly Native.FPDF_GetPageSizeByIndex? _FPDF_GetPageSizeByIndex;
    /// <summary>
    /// Optional: bound with TryGetExport, so this may be null. Bitmap rendering goes through the
    /// required _FPDF_RenderPageBitmap instead.
    /// In PDFium, the bitmap passed to these render calls must stay alive, and must not be
    /// destroyed, until the call returns.
    /// </summary>
    readonly Native.FPDF_RenderPage? _FPDF_RenderPage;
    /// <summary>
    /// Required binding, and the main rendering path. In PDFium the start and size arguments place
    /// the page inside the bitmap in device pixels. Rotate takes 0 to 3 in quarter turns clockwise,
    /// so 1 means 90 degrees. The same values must be reused for coordinate conversion and form
    /// drawing of that render.
    /// </summary>
    readonly Native.FPDF_RenderPageBitmap? _FPDF_RenderPageBitmap;
    /// <summary>
    /// Replaces start, size and rotate with a page-to-device matrix plus a clipping rectangle.
    /// Setting a and d to 2 and the rest to 0 draws the page at twice the size of a
    /// one-point-per-pixel render, so a 612-point-wide page spans 1224 pixels.
    /// </summary>
    readonly Native.FPDF_RenderPageBitmapWithMatrix? _FPDF_RenderPageBitmapWithMatrix;
    /// <summary>
    /// Bound with TryGetExport, so this is null unless the loaded build exports a Skia renderer. A
    /// caller that finds it null has to render through _FPDF_RenderPageBitmap instead.
    /// </summary>
    readonly Native.FPDF_RenderPageSkia? _FPDF_RenderPageSkia;
    readonly Native.FPDF_ClosePage? _FPDF_ClosePage;
    /// <summary>
    /// In PDFium every page, text page and form environment tied to a document should be closed
    /// before the document handle is passed here. After this call, every handle derived from the
    /// document is invalid.
    /// </summary>
    readonly Native.FPDF_CloseDocument? _FPDF_CloseDocument;
    /// <summary>
    /// Converts a device pixel back to page points and needs the exact start, size and rotate of
    /// the render it refers to. For example, a hit test after rendering at start 0,0, size 1275 by
    /// 1650 and rotate 0 must pass those same values, or the point lands in the wrong place.
    /// </summary>
    readonly Native.FPDF_DeviceToPage? _FPDF_DeviceToPage;
    readonly Native.FPDF_PageToDevice? _FPDF_PageToDevice;
    /// <summary>
    /// In PDFium a nonzero alpha flag gives a BGRA bitmap and zero gives BGRx, both four bytes per
    /// pixel. The bitmap owns its pixel memory until _FPDFBitmap_Destroy. Rendering typically
    /// follows a _FPDFBitmap_FillRect with the background color.
    /// </summary>
    readonly Native.FPDFBitmap_Create? _FPDFBitmap_Create;
    /// <summary>
    /// Lets the caller choose the pixel format and optionally supply its own first-scan buffer and
    /// stride. In PDFium a supplied buffer stays owned by the caller and must outlive the bitmap.
    /// For a 100-pixel-wide BGRA bitmap the stride must be at least 100 * 4 = 400 bytes.
    /// </summary>
    readonly Native.FPDFBitmap_CreateEx? _FPDFBitmap_CreateEx;
    readonly Native.FPDFBitmap_GetFormat? _FPDFBitmap_GetFormat;
    readonly Native.FPDFBitmap_FillRect? _FPDFBitmap_FillRect;
    /// <summary>
    /// Row y of the image begins at the returned pointer plus y times the value from
    /// _FPDFBitmap_GetStride, not y times width times bytes per pixel, because rows may be padded.
    /// With a stride of 416, pixel (0, 2) starts at byte 832.
    /// </summary>
    readonly Native.FPDFBitmap_GetBuffer? _FPDFBitmap_GetBuffer;
    readonly Native.FPDFBitmap_GetWidth? _FPDFBitmap_GetWidth;
    readonly Native.FPDFBitmap_GetHeight? _FPDFBitmap_GetHeight;
    readonly Native.FPDFBitmap_GetStride? _FPDFBitmap_GetStride;
    /// <summary>
    /// Frees the bitmap, and its pixel memory when the bitmap allocated it. After this call the
    /// pointer obtained from _FPDFBitmap_GetBuffer must not be used.
    /// </summary>
    readonly Native.FPDFBitmap_Destroy? _FPDFBitmap_Destroy;
    readonly Native.FPDF_VIEWERREF_GetPrintScaling? _FPDF_VIEWERREF_GetPrintScaling;
    readonly Native.FPDF_VIEWERREF_GetNumCopies? _FPDF_VIEWERREF_GetNumCopies;
    readonly Native.FPDF_VIEWERREF_GetPrintPageRange? _FPDF_VIEWERREF_GetPrintPageRange;
    /// <summary>
    /// Print page ranges are read element by element. The index runs from 0 up to the count this
    /// call returns, and that index is then passed to _FPDF_VIEWERREF_GetPrintPageRangeElement.
    /// </summary>
    readonly Native.FPDF_VIEWERREF_GetPrintPageRangeCount? _FPDF_VIEWERREF_GetPrintPageRangeCount;
    readonly Native.FPDF_VIEWERREF_GetPrintPageRangeElement? _FPDF_VIEWERREF_GetPrintPageRangeElement;
    readonly Native.FPDF_VIEWERREF_GetDuplex? _FPDF_VIEWERREF_GetDuplex;
    readonly Native.FPDF_VIEWERREF_GetName? _FPDF_VIEWERREF_GetName;
    readonly Native.FPDF_CountNamedDests? _FPDF_CountNamedDests;
    readonly Native.FPDF_GetNamedDestByName? _FPDF_GetNamedDestByName;
    /// <summary>
    /// In PDFium the length argument is both in and out. A call with a null buffer stores the
    /// needed size in bytes, and a second call with a buffer of that size fills in the UTF-16LE
    /// name. The index runs from 0 to one less than the count from _FPDF_CountNamedDests.
    /// </summary>
    readonly Native.FPDF_GetNamedDest? _FPDF_GetNamedDest;
    readonly Native.FPDF_GetObjNum? _FPDF_GetObjNum;
    readonly Native.FPDF_GetGenNum? _FPDF_GetGenNum;
    readonly Native.FPDF_GetType? _FPDF_GetType;
    readonly Native.FPDF_GetText? _FPDF_GetText;
    readonly Native.FPDF_GetRawText? _FPDF_GetRawText;
    readonly Native.FPDF_GetNumber? _FPDF_GetNumber;
    readonly Native.FPDF_GetInteger? _FPDF_GetInteger;
    readonly Native.FPDF_GetDirect? _FPDF_GetDirect;
    readonly Native.FPDF_IsArray? _FPDF_IsArray;
    readonly Native.FPDF_IsBoolean? _FPDF_IsBoolean;
    readonly Native.FPDF_IsDictionary? _FPDF_IsDictionary;
    readonly Native.FPDF_IsName? _FPDF_IsName;
    readonly Native.FPDF_IsNull? _FPDF_IsNull;
    readonly Native.FPDF_IsNumber? _FPDF_IsNumber;
    readonly Native.FPDF_IsReference? _FPDF_IsReference;
    readonly Native.FPDF_IsStream? _FPDF_IsStream;
    readonly Native.FPDF_IsString? _FPDF_IsString;
    readonly Native.FPDFStream_GetDict? _FPDFStream_GetDict;
    /// <summary>
    /// XFA packets are read by index from 0 up to this count. The content call reports the full
    /// size through its extra out parameter, so a buffer that was too small can be resized and the
    /// call retried.
    /// </summary>
    readonly Native.FPDF_GetXFAPacketCount? _FPDF_GetXFAPacketCount;
    readonly Native.FPDF_GetXFAPacketName? _FPDF_GetXFAPacketName;
    readonly Native.FPDF_GetXFAPacketContent? _FPDF_GetXFAPacketContent;
    /// <summary>
    /// Bound with TryGetExport because in PDFium this call exists only in builds with V8 enabled. A
    /// null field here means the loaded build does not export it.
    /// </summary>
    readonly Native.FPDF_GetRecommendedV8Flags? _FPDF_GetRecommendedV8Flags;
    readonly Native.FPDF_GetArrayBufferAllocatorSharedInstance? _FPDF_GetArrayBufferAllocatorSharedInstance;
    /// <summary>
    /// The three BStr exports are optional and bound with TryGetExport. Any of them may be null
    /// independently of the others.
    /// In PDFium, a byte string set up with Init must be released with Clear once it is no longer
    /// needed.
    /// </summary>
    readonly Native.FPDF_BStr_Init? _FPDF_BStr_Init;
    readonly Native.FPDF_BStr_Set? _FPDF_BStr_Set;
    readonly Native.FPDF_BStr_Clear? _FPDF_BStr_Clear;
    readonly Native.FPDFAnnot_IsSupportedSubtype? _FPDFAnnot_IsSupportedSubtype;
    /// <summary>
    /// In PDFium the handle returned here, like the ones from _FPDFPage_GetAnnot, must be released
    /// with _FPDFPage_CloseAnnot. Closing only frees the handle and leaves the annotation on the
    /// page; removing it is done through _FPDFPage_RemoveAnnot.
    /// </summary>
    readonly Native.FPDFPage_CreateAnnot? _FPDFPage_CreateAnnot;
    readonly Native.FPDFPage_GetAnnotCount? _FPDFPage_GetAnnotCount;
    readonly Native.FPDFPage_GetAnnot? _FPDFPage_GetAnnot;
    readonly Native.FPDFPage_GetAnnotIndex? _FPDFPage_GetAnnotIndex;
    readonly Native.FPDFPage_CloseAnnot? _FPDFPage_CloseAnnot;
    /// <summary>
    /// Removal is by index, so once index 2 is removed, the annotation that was index 3 becomes
    /// index 2. A loop removing several must run from the highest index down, or it skips every
    /// other one.
    /// </summary>
    readonly Native.FPDFPage_RemoveAnnot? _FPDFPage_RemoveAnnot;
    readonly Native.FPDFAnnot_GetSubtype? _FPDFAnnot_GetSubtype;
    readonly Native.FPDFAnnot_IsObjectSupportedSubtype? _FPDFAnnot_IsObjectSupportedSubtype;
    /// <summary>
    /// In PDFium the object passed here must already belong to the annotation and come from
    /// _FPDFAnnot_GetObject. This call pushes changes made to that object back into the annotation.
    /// </summary>
    readonly Native.FPDFAnnot_UpdateObject? _FPDFAnnot_UpdateObject;
    readonly Native.FPDFAnnot_AddInkStroke? _FPDFAnnot_AddInkStroke;
    readonly Native.FPDFAnnot_RemoveInkList? _FPDFAnnot_RemoveInkList;
    readonly Native.FPDFAnnot_AppendObject? _FPDFAnnot_AppendObject;
    readonly Native.FPDFAnnot_GetObjectCount? _FPDFAnnot_GetObjectCount;
    readonly Native.FPDFAnnot_GetObject? _FPDFAnnot_GetObject;
    readonly Native.FPDFAnnot_RemoveObject? _FPDFAnnot_RemoveObject;
    readonly Native.FPDFAnnot_SetColor? _FPDFAnnot_SetColor;
    readonly Native.FPDFAnnot_GetColor? _FPDFAnnot_GetColor;
    readonly Native.FPDFAnnot_HasAttachmentPoints? _FPDFAnnot_HasAttachmentPoints;
    /// <summary>
    /// Attachment points are quadrilaterals given by four corners, eight coordinates each. The set
    /// call replaces the quad at a given index and the append call adds one at the end. The count
    /// from _FPDFAnnot_CountAttachmentPoints bounds the index for reads.
    /// </summary>
    readonly Native.FPDFAnnot_SetAttachmentPoints? _FPDFAnnot_SetAttachmentPoints;
    readonly Native.FPDFAnnot_AppendAttachmentPoints? _FPDFAnnot_AppendAttachmentPoints;
    readonly Native.FPDFAnnot_CountAttachmentPoints? _FPDFAnnot_CountAttachmentPoints;
    readonly Native.FPDFAnnot_GetAttachmentPoints? _FPDFAnnot_GetAttachmentPoints;
    readonly Native.FPDFAnnot_SetRect? _FPDFAnnot_SetRect;
    readonly Native.FPDFAnnot_GetRect? _FPDFAnnot_GetRect;
    /// <summary>
    /// In PDFium this returns the number of points the annotation has and copies them only when the
    /// given length is large enough. A first call with a zero length therefore tells how large the
    /// buffer must be.
    /// </summary>
    readonly Native.FPDFAnnot_GetVertices? _FPDFAnnot_GetVertices;
    readonly Native.FPDFAnnot_GetInkListCount? _FPDFAnnot_GetInkListCount;
    readonly Native.FPDFAnnot_GetInkListPath? _FPDFAnnot_GetInkListPath;
    readonly Native.FPDFAnnot_GetLine? _FPDFAnnot_GetLine;
    readonly Native.FPDFAnnot_SetBorder? _FPDFAnnot_SetBorder;
    readonly Native.FPDFAnnot_GetBorder? _FPDFAnnot_GetBorder;
    /// <summary>
    /// The form-field getters in this group take the form handle from
    /// _FPDFDOC_InitFormFillEnvironment as well as the annotation. They can be used only while a
    /// form-fill environment is open on the document.
    /// </summary>
    readonly Native.FPDFAnnot_GetFormAdditionalActionJavaScript? _FPDFAnnot_GetFormAdditionalActionJavaScript;
    readonly Native.FPDFAnnot_HasKey? _FPDFAnnot_HasKey;
    readonly Native.FPDFAnnot_GetValueType? _FPDFAnnot_GetValueType;
    readonly Native.FPDFAnnot_SetStringValue? _FPDFAnnot_SetStringValue;
    /// <summary>
    /// In PDFium string values come back as UTF-16LE with a two-byte terminator, and the return
    /// value is the byte length including that terminator. For example, "AB" needs 6 bytes. A call
    /// with a zero length returns that size, so callers allocate a buffer and call again.
    /// </summary>
    readonly Native.FPDFAnnot_GetStringValue? _FPDFAnnot_GetStringValue;
    readonly Native.FPDFAnnot_GetNumberValue? _FPDFAnnot_GetNumberValue;
    readonly Native.FPDFAnnot_SetAP? _FPDFAnnot_SetAP;
    readonly Native.FPDFAnnot_GetAP? _FPDFAnnot_GetAP;
    readonly Native.FPDFAnnot_GetLinkedAnnot? _FPDFAnnot_GetLinkedAnnot;
    /// <summary>
    /// The flags are a bit mask kept in the annotation's dictionary. The set call replaces all bits
    /// at once, so changing one flag means reading the mask, changing that bit and writing the
    /// whole mask back.
    /// </summary>
    readonly Native.FPDFAnnot_GetFlags? _FPDFAnnot_GetFlags;
    readonly Native.FPDFAnnot_SetFlags? _FPDFAnnot_SetFlags;
    readonly Native.FPDFAnnot_GetFormFieldFlags? _FPDFAnnot_GetFormFieldFlags;
    readonly Native.FPDFAnnot_SetFormFieldFlags? _FPDFAnnot_SetFormFieldFlags;
    readonly Native.FPDFAnnot_GetFormFieldAtPoint? _FPDFAnnot_GetFormFieldAtPoint;
    readonly Native.FPDFAnnot_GetFormFieldName? _FPDFAnnot_GetFormFieldName;
    readonly Native.FPDFAnnot_GetFormFieldAlternateName? _FPDFAnnot_GetFormFieldAlternateName;
    readonly Native.FPDFAnnot_GetFormFieldType? _FPDFAnnot_GetFormFieldType;
    readonly Native.FPDFAnnot_GetFormFieldValue? _FPDFAnnot_GetFormFieldValue;
    readonly Native.FPDFAnnot_GetOptionCount? _FPDFAnnot_GetOptionCount;
    readonly Native.FPDFAnnot_GetOptionLabel? _FPDFAnnot_GetOptionLabel;
    readonly Native.FPDFAnnot_IsOptionSelected? _FPDFAnnot_IsOptionSelected;
    readonly Native.FPDFAnnot_GetFontSize? _FPDFAnnot_GetFontSize;
    readonly Native.FPDFAnnot_SetFontColor? _FPDFAnnot_SetFontColor;
    readonly Native.FPDFAnnot_GetFontColor? _FPDFAnnot_GetFontColor;
    readonly Native.FPDFAnnot_IsChecked? _FPDFAnnot_IsChecked;
    /// <summary>
    /// Focusable subtypes belong to the form handle, not to one annotation. The set call replaces
    /// the whole list with the given array and count. The get call expects a buffer sized from
    /// _FPDFAnnot_GetFocusableSubtypesCount.
    /// </summary>
    readonly Native.FPDFAnnot_SetFocusableSubtypes? _FPDFAnnot_SetFocusableSubtypes;
    readonly Native.FPDFAnnot_GetFocusableSubtypesCount? _FPDFAnnot_GetFocusableSubtypesCount;
    readonly Native.FPDFAnnot_GetFocusableSubtypes? _FPDFAnnot_GetFocusableSubtypes;
    readonly Native.FPDFAnnot_GetLink? _FPDFAnnot_GetLink;
    readonly Native.FPDFAnnot_GetFormControlCount? _FPDFAnnot_GetFormControlCount;
    readonly Native.FPDFAnnot_GetFormControlIndex? _FPDFAnnot_GetFormControlIndex;
    readonly Native.FPDFAnnot_GetFormFieldExportValue? _FPDFAnnot_GetFormFieldExportValue;
    readonly Native.FPDFAnnot_SetURI? _FPDFAnnot_SetURI;
    readonly Native.FPDFAnnot_GetFileAttachment? _FPDFAnnot_GetFileAttachment;
    readonly Native.FPDFAnnot_AddFileAttachment? _FPDFAnnot_AddFileAttachment;
    readonly Native.FPDFDoc_GetAttachmentCount? _FPDFDoc_GetAttachmentCount;
    /// <summary>
    /// The returned attachment is a handle into the document's embedded files, and its content is
    /// set afterwards through _FPDFAttachment_SetFile. Deleting by index through
    /// _FPDFDoc_DeleteAttachment moves each later attachment down by one index.
    /// </summary>
    readonly Native.FPDFDoc_AddAttachment? _FPDFDoc_AddAttachment;
    readonly Native.FPDFDoc_GetAttachment? _FPDFDoc_GetAttachment;
    readonly Native.FPDFDoc_DeleteAttachment? _FPDFDoc_DeleteAttachment;
    readonly Native.FPDFAttachment_GetName? _FPDFAttachment_GetName;
    readonly Native.FPDFAttachment_HasKey? _FPDFAttachment_HasKey;
    readonly Native.FPDFAttachment_GetValueType? _FPDFAttachment_GetValueType;
    readonly Native.FPDFAttachment_SetStringValue? _FPDFAttachment_SetStringValue;
    readonly Native.FPDFAttachment_GetStringValue? _FPDFAttachment_GetStringValue;
    readonly Native.FPDFAttachment_SetFile? _FPDFAttachment_SetFile;
    readonly Native.FPDFAttachment_GetFile? _FPDFAttachment_GetFile;
    readonly Native.FPDFAttachment_GetSubtype? _FPDFAttachment_GetSubtype;
    readonly Native.FPDFCatalog_IsTagged? _FPDFCatalog_IsTagged;
    readonly Native.FPDFCatalog_SetLanguage? _FPDFCatalog_SetLanguage;
    /// <summary>
    /// In PDFium availability checking takes a file-availability structure and a file-access
    /// structure. Their callbacks are called again on later checks, so both must stay alive until
    /// _FPDFAvail_Destroy.
    /// </summary>
    readonly Native.FPDFAvail_Create? _FPDFAvail_Create;
    readonly Native.FPDFAvail_Destroy? _FPDFAvail_Destroy;
    /// <summary>
    /// In PDFium the result is -1 for a data error, 0 when data is not yet available and 1 when the
    /// document can be opened. On 0, the download-hints callback has been told which ranges to
    /// fetch, and the check is repeated once they arrive. Only after 1 should
    /// _FPDFAvail_GetDocument be called.
    /// </summary>
    readonly Native.FPDFAvail_IsDocAvail? _FPDFAvail_IsDocAvail;
    /// <summary>
    /// The document returned here is closed with _FPDF_CloseDocument, like any loaded document.
    /// </summary>
    readonly Native.FPDFAvail_GetDocument? _FPDFAvail_GetDocument;
    readonly Native.FPDFAvail_GetFirstPageNum? _FPDFAvail_GetFirstPageNum;
    readonly Native.FPDFAvail_IsPageAvail? _FPDFAvail_IsPageAvail;
    readonly Native.FPDFAvail_IsFormAvail? _FPDFAvail_IsFormAvail;
    readonly Native.FPDFAvail_IsLinearized? _FPDFAvail_IsLinearized;
    /// <summary>
    /// Passing a null bookmark returns the first top-level item, so a walk of the outline starts
    /// with that call. It then uses _FPDFBookmark_GetFirstChild for children and
    /// _FPDFBookmark_GetNextSibling along each level until a null comes back.
    /// </summary>
    readonly Native.FPDFBookmark_GetFirstChild? _FPDFBookmark_GetFirstChild;
    readonly Native.FPDFBookmark_GetNextSibling? _FPDFBookmark_GetNextSibling;
    readonly Native.FPDFBookmark_GetTitle? _FPDFBookmark_GetTitle;
    /// <summary>
    /// In PDFium the count is signed. A positive value is the number of children of an open
    /// bookmark, a negative value means the item is closed, and 0 means it has no children or is
    /// invalid.
    /// </summary>
    readonly Native.FPDFBookmark_GetCount? _FPDFBookmark_GetCount;
    readonly Native.FPDFBookmark_Find? _FPDFBookmark_Find;
    readonly Native.FPDFBookmark_GetDest? _FPDFBookmark_GetDest;
    readonly Native.FPDFBookmark_GetDestName? _FPDFBookmark_GetDestName;
    readonly Native.FPDFBookmark_GetAction? _FPDFBookmark_GetAction;
    readonly Native.FPDFAction_GetType? _FPDFAction_GetType;
    readonly Native.FPDFAction_GetDest? _FPDFAction_GetDest;
    readonly Native.FPDFAction_GetFilePath? _FPDFAction_GetFilePath;
    /// <summary>
    /// Unlike most string getters here, this one also takes the document and returns bytes rather
    /// than UTF-16LE. The length still includes the terminating null, so a URI of 20 characters
    /// needs 21 bytes.
    /// </summary>
    readonly Native.FPDFAction_GetURIPath? _FPDFAction_GetURIPath;
    readonly Native.FPDFAction_GetJavaScript? _FPDFAction_GetJavaScript;
    readonly Native.FPDFAction_GetSubActionCount? _FPDFAction_GetSubActionCount;
    readonly Native.FPDFAction_GetSubAction? _FPDFAction_GetSubAction;
    /// <summary>
    /// In PDFium this returns the zero-based page index of a destination, or -1 when the
    /// destination cannot be resolved. The result must be checked before it is used with
    /// _FPDF_LoadPage.
    /// </summary>
    readonly Native.FPDFDest_GetDestPageIndex? _FPDFDest_GetDestPageIndex;
    readonly Native.FPDFArray_GetSize? _FPDFArray_GetSize;
    readonly Native.FPDF_NewIndirectNull? _FPDF_NewIndirectNull;
    readonly Native.FPDF_NewIndirectBoolean? _FPDF_NewIndirectBoolean;
    readonly Native.FPDF_NewIndirectInteger? _FPDF_NewIndirectInteger;
    readonly Native.FPDF_NewIndirectFloat? _FPDF_NewIndirectFloat;
    readonly Native.FPDF_NewIndirectName? _FPDF_NewIndirectName;
    readonly Native.FPDF_NewIndirectString? _FPDF_NewIndirectString;
    readonly Native.FPDF_NewIndirectArray? _FPDF_NewIndirectArray;
    readonly Native.FPDF_NewIndirectDictionary? _FPDF_NewIndirectDictionary;
    readonly Native.FPDF_NewIndirectStream? _FPDF_NewIndirectStream;
    readonly Native.FPDFArray_GetValueTypeAt? _FPDFArray_GetValueTypeAt;
    readonly Native.FPDFArray_GetValueAt? _FPDFArray_GetValueAt;
    readonly Native.FPDFArray_GetStringAt? _FPDFArray_GetStringAt;
    readonly Native.FPDFArray_GetByteStringAt? _FPDFArray_GetByteStringAt;
    readonly Native.FPDFArray_GetBooleanAt? _FPDFArray_GetBooleanAt;
    readonly Native.FPDFArray_GetIntegerAt? _FPDFArray_GetIntegerAt;
    readonly Native.FPDFArray_GetFloatAt? _FPDFArray_GetFloatAt;
    readonly Native.FPDFArray_GetDictAt? _FPDFArray_GetDictAt;
    readonly Native.FPDFArray_GetArrayAt? _FPDFArray_GetArrayAt;
    readonly Native.FPDFArray_GetStreamAt? _FPDFArray_GetStreamAt;
    readonly Native.FPDFArray_InsertArrayAt? _FPDFArray_InsertArrayAt;
    readonly Native.FPDFArray_InsertBooleanAt? _FPDFArray_InsertBooleanAt;
    readonly Native.FPDFArray_InsertByteStringAt? _FPDFArray_InsertByteStringAt;
    readonly Native.FPDFArray_InsertDictAt? _FPDFArray_InsertDictAt;
    readonly Native.FPDFArray_InsertFloatAt? _FPDFArray_InsertFloatAt;
    readonly Native.FPDFArray_InsertIntegerAt? _FPDFArray_InsertIntegerAt;
    readonly Native.FPDFArray_InsertNullAt? _FPDFArray_InsertNullAt;
    readonly Native.FPDFArray_InsertStringAt? _FPDFArray_InsertStringAt;
    readonly Native.FPDFArray_InsertIndirectAt? _FPDFArray_InsertIndirectAt;
    readonly Native.FPDFArray_SetArrayAt? _FPDFArray_SetArrayAt;
    readonly Native.FPDFArray_SetBooleanAt? _FPDFArray_SetBooleanAt;
    readonly Native.FPDFArray_SetByteStringAt? _FPDFArray_SetByteStringAt;
    readonly Native.FPDFArray_SetDictAt? _FPDFArray_SetDictAt;
    readonly Native.FPDFArray_SetFloatAt? _FPDFArray_SetFloatAt;
    readonly Native.FPDFArray_SetIntegerAt? _FPDFArray_SetIntegerAt;
    readonly Native.FPDFArray_SetNullAt? _FPDFArray_SetNullAt;
    readonly Native.FPDFArray_SetStringAt? _FPDFArray_SetStringAt;
    readonly Native.FPDFArray_SetIndirectAt? _FPDFArray_SetIndirectAt;
    readonly Native.FPDFArray_DeleteAt? _FPDFArray_DeleteAt;
    readonly Native.FPDFArray_Clear? _FPDFArray_Clear;
    readonly Native.FPDFDict_GetSize? _FPDFDict_GetSize;
    readonly Native.FPDFDict_GetKeyAt? _FPDFDict_GetKeyAt;
    readonly Native.FPDFDict_GetValueType? _FPDFDict_GetValueType;
    readonly Native.FPDFDict_GetValue? _FPDFDict_GetValue;
    readonly Native.FPDFDict_GetStringValue? _FPDFDict_GetStringValue;
    readonly Native.FPDFDict_GetByteStringValue? _FPDFDict_GetByteStringValue;
    readonly Native.FPDFDict_GetNameValue? _FPDFDict_GetNameValue;
    readonly Native.FPDFDict_GetBooleanValue? _FPDFDict_GetBooleanValue;
    readonly Native.FPDFDict_GetIntegerValue? _FPDFDict_GetIntegerValue;
    readonly Native.FPDFDict_GetFloatValue? _FPDFDict_GetFloatValue;
    readonly Native.FPDFDict_GetDictValue? _FPDFDict_GetDictValue;
    readonly Native.FPDFDict_GetArrayValue? _FPDFDict_GetArrayValue;
    readonly Native.FPDFDict_GetStreamValue? _FPDFDict_GetStreamValue;
    readonly Native.FPDFDict_SetBooleanValue? _FPDFDict_SetBooleanValue;
    readonly Native.FPDFDict_SetIntegerValue? _FPDFDict_SetIntegerValue;
    readonly Native.FPDFDict_SetFloatValue? _FPDFDict_SetFloatValue;
    readonly Native.FPDFDict_SetDictValue? _FPDFDict_SetDictValue;
    readonly Native.FPDFDict_SetArrayValue? _FPDFDict_SetArrayValue;
    readonly Native.FPDFDict_SetStringValue? _FPDFDict_SetStringValue;
    readonly Native.FPDFDict_SetNameValue? _FPDFDict_SetNameValue;
    readonly Native.FPDFDict_SetNullValue? _FPDFDict_SetNullValue;
    readonly Native.FPDFDict_SetIndirectValue? _FPDFDict_SetIndirectValue;
    readonly Native.FPDFDict_DeleteValue? _FPDFDict_DeleteValue;
    /// <summary>
    /// In PDFium the return value is the view kind, and the out parameters receive the count and up
    /// to four float parameters. For an XYZ view those are x, y and zoom, in that order.
    /// </summary>
    readonly Native.FPDFDest_GetView? _FPDFDest_GetView;
    /// <summary>
    /// Each of x, y and zoom comes with its own has-flag. A false flag means the destination leaves
    /// that value unchanged, so the matching out value must be ignored even if it holds a number.
    /// </summary>
    readonly Native.FPDFDest_GetLocationInPage? _FPDFDest_GetLocationInPage;
    readonly Native.FPDFLink_GetLinkAtPoint? _FPDFLink_GetLinkAtPoint;
    /// <summary>
    /// Returns -1 when no link lies under the point. Otherwise a larger number is closer to the
    /// front, which decides between overlapping links.
    /// </summary>
    readonly Native.FPDFLink_GetLinkZOrderAtPoint? _FPDFLink_GetLinkZOrderAtPoint;
    readonly Native.FPDFLink_GetDest? _FPDFLink_GetDest;
    readonly Native.FPDFLink_GetAction? _FPDFLink_GetAction;
    /// <summary>
    /// The start position is both in and out. Begin with 0, pass the updated value back on each
    /// call, and stop when the call returns false. Each true result hands back one link annotation.
    /// </summary>
    readonly Native.FPDFLink_Enumerate? _FPDFLink_Enumerate;
    readonly Native.FPDFLink_GetAnnot? _FPDFLink_GetAnnot;
    readonly Native.FPDFLink_GetAnnotRect? _FPDFLink_GetAnnotRect;
    readonly Native.FPDFLink_CountQuadPoints? _FPDFLink_CountQuadPoints;
    readonly Native.FPDFLink_GetQuadPoints? _FPDFLink_GetQuadPoints;
    readonly Native.FPDF_GetPageAAction? _FPDF_GetPageAAction;
    /// <summary>
    /// In PDFium the id type selects the permanent or the changing file identifier. The result is
    /// raw bytes, and the returned length includes a terminating null byte.
    /// </summary>
    readonly Native.FPDF_GetFileIdentifier? _FPDF_GetFileIdentifier;
    /// <summary>
    /// The tag names an entry of the document information dictionary, such as Title or Author. The
    /// value comes back as UTF-16LE and the length includes the two-byte terminator, so even an
    /// empty value reports 2.
    /// </summary>
    readonly Native.FPDF_GetMetaText? _FPDF_GetMetaText;
    readonly Native.FPDF_SetMetaText? _FPDF_SetMetaText;
    readonly Native.FPDF_GetPageLabel? _FPDF_GetPageLabel;
    /// <summary>
    /// The new document has no pages; pages come from _FPDFPage_New or the import calls. Like a
    /// loaded document, it is closed with _FPDF_CloseDocument and written out with _FPDF_SaveAsCopy
    /// or _FPDF_SaveWithVersion.
    /// </summary>
    readonly Native.FPDF_CreateNewDocument? _FPDF_CreateNewDocument;
    /// <summary>
    /// Width and height are in points. An index past the last page appends, so index 99 in a 3-page
    /// document creates page index 3. The returned page still has to be closed with
    /// _FPDF_ClosePage.
    /// </summary>
    readonly Native.FPDFPage_New? _FPDFPage_New;
    readonly Native.FPDFPage_Delete? _FPDFPage_Delete;
    /// <summary>
    /// In PDFium the index list must not contain duplicates or out-of-range values. The first
    /// listed page ends up at the destination index, and the rest follow it in the order given.
    /// </summary>
    readonly Native.FPDF_MovePages? _FPDF_MovePages;
    /// <summary>
    /// The rotation is an integer from 0 to 3 for 0, 90, 180 and 270 degrees clockwise. The set
    /// call changes only the page's rotate entry, not its content.
    /// </summary>
    readonly Native.FPDFPage_GetRotation? _FPDFPage_GetRotation;
    readonly Native.FPDFPage_SetRotation? _FPDFPage_SetRotation;
    /// <summary>
    /// Inserting hands ownership of the object to the page, so it must never be passed to
    /// _FPDFPageObj_Destroy afterwards. _FPDFPage_RemoveObject gives ownership back, and the caller
    /// then destroys the object or inserts it again.
    /// </summary>
    readonly Native.FPDFPage_InsertObject? _FPDFPage_InsertObject;
    readonly Native.FPDFPage_InsertObjectAtIndex? _FPDFPage_InsertObjectAtIndex;
    readonly Native.FPDFPage_RemoveObject? _FPDFPage_RemoveObject;
    readonly Native.FPDFPage_CountObjects? _FPDFPage_CountObjects;
    readonly Native.FPDFPage_GetObject? _FPDFPage_GetObject;
    readonly Native.FPDFPage_HasTransparency? _FPDFPage_HasTransparency;
    /// <summary>
    /// Page-object edits change in-memory state only. This call rewrites the page content stream
    /// from them, and it must run before saving, or the saved file keeps the old content.
    /// </summary>
    readonly Native.FPDFPage_GenerateContent? _FPDFPage_GenerateContent;
    readonly Native.FPDFPageObj_Destroy? _FPDFPageObj_Destroy;
    readonly Native.FPDFPageObj_HasTransparency? _FPDFPageObj_HasTransparency;
    readonly Native.FPDFPageObj_GetType? _FPDFPageObj_GetType;
    readonly Native.FPDFPageObj_GetResourceName? _FPDFPageObj_GetResourceName;
    readonly Native.FPDFPageObj_GetIsActive? _FPDFPageObj_GetIsActive;
    readonly Native.FPDFPageObj_SetIsActive? _FPDFPageObj_SetIsActive;
    /// <summary>
    /// The six numbers a, b, c, d, e, f map a point (x, y) to (a*x + c*y + e, b*x + d*y + f). With
    /// a = d = 2 and the rest 0, a point at (10, 20) moves to (20, 40), so the object doubles in
    /// size about the page origin.
    /// </summary>
    readonly Native.FPDFPageObj_Transform? _FPDFPageObj_Transform;
    readonly Native.FPDFPageObj_TransformF? _FPDFPageObj_TransformF;
    readonly Native.FPDFPageObj_GetMatrix? _FPDFPageObj_GetMatrix;
    readonly Native.FPDFPageObj_SetMatrix? _FPDFPageObj_SetMatrix;
    readonly Native.FPDFPage_TransformAnnots? _FPDFPage_TransformAnnots;
    readonly Native.FPDFPageObj_NewImageObj? _FPDFPageObj_NewImageObj;
    readonly Native.FPDFPageObj_GetMarkedContentID? _FPDFPageObj_GetMarkedContentID;
    /// <summary>
    /// Content marks on an object are read by index from 0 up to this count. A mark's parameters
    /// are keyed by name and typed, so the value-type call decides whether the int, string or blob
    /// getter applies.
    /// </summary>
    readonly Native.FPDFPageObj_CountMarks? _FPDFPageObj_CountMarks;
    readonly Native.FPDFPageObj_GetMark? _FPDFPageObj_GetMark;
    readonly Native.FPDFPageObj_AddMark? _FPDFPageObj_AddMark;
    readonly Native.FPDFPageObj_RemoveMark? _FPDFPageObj_RemoveMark;
    readonly Native.FPDFPageObjMark_GetName? _FPDFPageObjMark_GetName;
    readonly Native.FPDFPageObjMark_CountParams? _FPDFPageObjMark_CountParams;
    readonly Native.FPDFPageObjMark_GetParamKey? _FPDFPageObjMark_GetParamKey;
    readonly Native.FPDFPageObjMark_GetParamValueType? _FPDFPageObjMark_GetParamValueType;
    readonly Native.FPDFPageObjMark_GetParamIntValue? _FPDFPageObjMark_GetParamIntValue;
    readonly Native.FPDFPageObjMark_GetParamStringValue? _FPDFPageObjMark_GetParamStringValue;
    readonly Native.FPDFPageObjMark_GetParamBlobValue? _FPDFPageObjMark_GetParamBlobValue;
    readonly Native.FPDFPageObjMark_SetIntParam? _FPDFPageObjMark_SetIntParam;
    readonly Native.FPDFPageObjMark_SetStringParam? _FPDFPageObjMark_SetStringParam;
    readonly Native.FPDFPageObjMark_SetBlobParam? _FPDFPageObjMark_SetBlobParam;
    readonly Native.FPDFPageObjMark_RemoveParam? _FPDFPageObjMark_RemoveParam;
    /// <summary>
    /// In PDFium the non-inline load may read the image data later, so its file access must stay
    /// valid. The inline variant copies the image into the document, so its file access can be
    /// released once the call returns. The page array passed to both is used to clear cached copies
    /// of the image on loaded pages.
    /// </summary>
    readonly Native.FPDFImageObj_LoadJpegFile? _FPDFImageObj_LoadJpegFile;
    readonly Native.FPDFImageObj_LoadJpegFileInline? _FPDFImageObj_LoadJpegFileInline;
    readonly Native.FPDFImageObj_SetMatrix? _FPDFImageObj_SetMatrix;
    readonly Native.FPDFImageObj_SetBitmap? _FPDFImageObj_SetBitmap;
    readonly Native.FPDFImageObj_GetBitmap? _FPDFImageObj_GetBitmap;
    readonly Native.FPDFImageObj_GetRenderedBitmap? _FPDFImageObj_GetRenderedBitmap;
    /// <summary>
    /// Both getters follow the size-query pattern: the return value is the byte length of the data,
    /// and bytes are copied only when the given buffer is at least that long. The raw variant
    /// returns the data still encoded by its filters.
    /// </summary>
    readonly Native.FPDFImageObj_GetImageDataDecoded? _FPDFImageObj_GetImageDataDecoded;
    readonly Native.FPDFImageObj_GetImageDataRaw? _FPDFImageObj_GetImageDataRaw;
    readonly Native.FPDFImageObj_GetImageFilterCount? _FPDFImageObj_GetImageFilterCount;
    readonly Native.FPDFImageObj_GetImageFilter? _FPDFImageObj_GetImageFilter;
    readonly Native.FPDFImageObj_GetImageMetadata? _FPDFImageObj_GetImageMetadata;
    readonly Native.FPDFImageObj_GetImagePixelSize? _FPDFImageObj_GetImagePixelSize;
    readonly Native.FPDFImageObj_GetIccProfileDataDecoded? _FPDFImageObj_GetIccProfileDataDecoded;
    /// <summary>
    /// A path starts at the given point and grows through _FPDFPath_MoveTo, _FPDFPath_LineTo and
    /// _FPDFPath_BezierTo. Its fill rule and stroke setting come from _FPDFPath_SetDrawMode.
    /// </summary>
    readonly Native.FPDFPageObj_CreateNewPath? _FPDFPageObj_CreateNewPath;
    readonly Native.FPDFPageObj_CreateNewRect? _FPDFPageObj_CreateNewRect;
    readonly Native.FPDFPageObj_GetBounds? _FPDFPageObj_GetBounds;
    readonly Native.FPDFPageObj_GetRotatedBounds? _FPDFPageObj_GetRotatedBounds;
    readonly Native.FPDFPageObj_SetBlendMode? _FPDFPageObj_SetBlendMode;
    /// <summary>
    /// Color components are unsigned values from 0 to 255 for red, green, blue and alpha, so opaque
    /// red is 255, 0, 0, 255.
    /// </summary>
    readonly Native.FPDFPageObj_SetStrokeColor? _FPDFPageObj_SetStrokeColor;
    readonly Native.FPDFPageObj_GetStrokeColor? _FPDFPageObj_GetStrokeColor;
    readonly Native.FPDFPageObj_SetStrokeWidth? _FPDFPageObj_SetStrokeWidth;
    readonly Native.FPDFPageObj_GetStrokeWidth? _FPDFPageObj_GetStrokeWidth;
    readonly Native.FPDFPageObj_GetLineJoin? _FPDFPageObj_GetLineJoin;
    readonly Native.FPDFPageObj_SetLineJoin? _FPDFPageObj_SetLineJoin;
    readonly Native.FPDFPageObj_GetLineCap? _FPDFPageObj_GetLineCap;
    readonly Native.FPDFPageObj_SetLineCap? _FPDFPageObj_SetLineCap;
    readonly Native.FPDFPageObj_SetFillColor? _FPDFPageObj_SetFillColor;
    readonly Native.FPDFPageObj_GetFillColor? _FPDFPageObj_GetFillColor;
    readonly Native.FPDFPageObj_GetDashPhase? _FPDFPageObj_GetDashPhase;
    readonly Native.FPDFPageObj_SetDashPhase? _FPDFPageObj_SetDashPhase;
    readonly Native.FPDFPageObj_GetDashCount? _FPDFPageObj_GetDashCount;
    /// <summary>
    /// The array call expects a buffer whose length comes from _FPDFPageObj_GetDashCount.
    /// </summary>
    readonly Native.FPDFPageObj_GetDashArray? _FPDFPageObj_GetDashArray;
    readonly Native.FPDFPageObj_SetDashArray? _FPDFPageObj_SetDashArray;
    readonly Native.FPDFPath_CountSegments? _FPDFPath_CountSegments;
    readonly Native.FPDFPath_GetPathSegment? _FPDFPath_GetPathSegment;
    readonly Native.FPDFPathSegment_GetPoint? _FPDFPathSegment_GetPoint;
    readonly Native.FPDFPathSegment_GetType? _FPDFPathSegment_GetType;
    readonly Native.FPDFPathSegment_GetClose? _FPDFPathSegment_GetClose;
    readonly Native.FPDFPath_MoveTo? _FPDFPath_MoveTo;
    readonly Native.FPDFPath_LineTo? _FPDFPath_LineTo;
    /// <summary>
    /// Takes two control points followed by the end point, six coordinates in all, and draws a
    /// cubic curve from the path's current point.
    /// </summary>
    readonly Native.FPDFPath_BezierTo? _FPDFPath_BezierTo;
    readonly Native.FPDFPath_Close? _FPDFPath_Close;
    readonly Native.FPDFPath_SetDrawMode? _FPDFPath_SetDrawMode;
    readonly Native.FPDFPath_GetDrawMode? _FPDFPath_GetDrawMode;
    /// <summary>
    /// This variant names one of the standard fonts by a name written without spaces, plus a size.
    /// The text itself is then set through _FPDFText_SetText as UTF-16LE.
    /// </summary>
    readonly Native.FPDFPageObj_NewTextObj? _FPDFPageObj_NewTextObj;
    readonly Native.FPDFText_SetText? _FPDFText_SetText;
    readonly Native.FPDFText_SetCharcodes? _FPDFText_SetCharcodes;
    /// <summary>
    /// In PDFium the font data is copied by the font, so the caller's buffer can be released after
    /// the call. The font handle itself must be closed with _FPDFFont_Close.
    /// </summary>
    readonly Native.FPDFText_LoadFont? _FPDFText_LoadFont;
    readonly Native.FPDFText_LoadStandardFont? _FPDFText_LoadStandardFont;
    readonly Native.FPDFText_LoadCidType2Font? _FPDFText_LoadCidType2Font;
    readonly Native.FPDFTextObj_GetFontSize? _FPDFTextObj_GetFontSize;
    readonly Native.FPDFFont_Close? _FPDFFont_Close;
    /// <summary>
    /// Unlike _FPDFPageObj_NewTextObj, this takes a font handle, from _FPDFText_LoadFont or
    /// _FPDFText_LoadStandardFont, rather than a font name.
    /// </summary>
    readonly Native.FPDFPageObj_CreateTextObj? _FPDFPageObj_CreateTextObj;
    readonly Native.FPDFTextObj_GetTextRenderMode? _FPDFTextObj_GetTextRenderMode;
    readonly Native.FPDFTextObj_SetTextRenderMode? _FPDFTextObj_SetTextRenderMode;
    readonly Native.FPDFTextObj_GetText? _FPDFTextObj_GetText;
    readonly Native.FPDFTextObj_GetRenderedBitmap? _FPDFTextObj_GetRenderedBitmap;
    readonly Native.FPDFTextObj_GetFont? _FPDFTextObj_GetFont;
    readonly Native.FPDFFont_GetDict? _FPDFFont_GetDict;
    readonly Native.FPDFFont_GetBaseFontName? _FPDFFont_GetBaseFontName;
    readonly Native.FPDFFont_GetFamilyName? _FPDFFont_GetFamilyName;
    readonly Native.FPDFFont_GetFontData? _FPDFFont_GetFontData;
    readonly Native.FPDFFont_GetIsEmbedded? _FPDFFont_GetIsEmbedded;
    readonly Native.FPDFFont_GetFlags? _FPDFFont_GetFlags;
    readonly Native.FPDFFont_GetWeight? _FPDFFont_GetWeight;
    readonly Native.FPDFFont_GetItalicAngle? _FPDFFont_GetItalicAngle;
    readonly Native.FPDFFont_GetAscent? _FPDFFont_GetAscent;
    readonly Native.FPDFFont_GetDescent? _FPDFFont_GetDescent;
    readonly Native.FPDFFont_GetGlyphWidth? _FPDFFont_GetGlyphWidth;
    readonly Native.FPDFFont_GetGlyphPath? _FPDFFont_GetGlyphPath;
    readonly Native.FPDFGlyphPath_CountGlyphSegments? _FPDFGlyphPath_CountGlyphSegments;
    readonly Native.FPDFGlyphPath_GetGlyphPathSegment? _FPDFGlyphPath_GetGlyphPathSegment;
    /// <summary>
    /// Objects inside a form object are read by index from 0 up to this count. After a removal
    /// through _FPDFFormObj_RemoveObject, later indices refer to different objects.
    /// </summary>
    readonly Native.FPDFFormObj_CountObjects? _FPDFFormObj_CountObjects;
    readonly Native.FPDFFormObj_GetObject? _FPDFFormObj_GetObject;
    readonly Native.FPDFFormObj_RemoveObject? _FPDFFormObj_RemoveObject;
    readonly Native.FSDK_SetUnSpObjProcessHandler? _FSDK_SetUnSpObjProcessHandler;
    /// <summary>
    /// The time function replaces the library's clock, for example to make saved timestamps
    /// reproducible. Passing null restores the default, and a delegate passed here must stay
    /// reachable for as long as it is installed.
    /// </summary>
    readonly Native.FSDK_SetTimeFunction? _FSDK_SetTimeFunction;
    readonly Native.FSDK_SetLocaltimeFunction? _FSDK_SetLocaltimeFunction;
    readonly Native.FPDFDoc_GetPageMode? _FPDFDoc_GetPageMode;
    /// <summary>
    /// In PDFium the flag is 0 for normal display or 1 for print. The result is 0 for failure, 1
    /// for success and 2 when there was nothing to flatten.
    /// </summary>
    readonly Native.FPDFPage_Flatten? _FPDFPage_Flatten;
    /// <summary>
    /// In PDFium the form-fill info structure, and every callback it points to, must stay alive
    /// until _FPDFDOC_ExitFormFillEnvironment. The environment must be exited before the document
    /// is closed.
    /// </summary>
    readonly Native.FPDFDOC_InitFormFillEnvironment? _FPDFDOC_InitFormFillEnvironment;
    readonly Native.FPDFDOC_ExitFormFillEnvironment? _FPDFDOC_ExitFormFillEnvironment;
    /// <summary>
    /// With a form environment open, each loaded page is passed to this call after _FPDF_LoadPage,
    /// and to _FORM_OnBeforeClosePage before _FPDF_ClosePage. This keeps the form widgets on the
    /// page tracked for the page's whole life.
    /// </summary>
    readonly Native.FORM_OnAfterLoadPage? _FORM_OnAfterLoadPage;
    readonly Native.FORM_OnBeforeClosePage? _FORM_OnBeforeClosePage;
    /// <summary>
    /// Both calls take only the form handle and run the document-level scripts and the open action.
    /// They are commonly called once, right after the environment is created.
    /// </summary>
    readonly Native.FORM_DoDocumentJSAction? _FORM_DoDocumentJSAction;
    readonly Native.FORM_DoDocumentOpenAction? _FORM_DoDocumentOpenAction;
    readonly Native.FORM_DoDocumentAAction? _FORM_DoDocumentAAction;
    readonly Native.FORM_DoPageAAction? _FORM_DoPageAAction;
    /// <summary>
    /// Mouse and key calls take the form handle and the page, with coordinates in page points and
    /// modifier key flags. Device positions must first be converted through _FPDF_DeviceToPage.
    /// </summary>
    readonly Native.FORM_OnMouseMove? _FORM_OnMouseMove;
    readonly Native.FORM_OnMouseWheel? _FORM_OnMouseWheel;
    readonly Native.FORM_OnFocus? _FORM_OnFocus;
    readonly Native.FORM_OnLButtonDown? _FORM_OnLButtonDown;
    readonly Native.FORM_OnRButtonDown? _FORM_OnRButtonDown;
    readonly Native.FORM_OnLButtonUp? _FORM_OnLButtonUp;
    readonly Native.FORM_OnRButtonUp? _FORM_OnRButtonUp;
    readonly Native.FORM_OnLButtonDoubleClick? _FORM_OnLButtonDoubleClick;
    readonly Native.FORM_OnKeyDown? _FORM_OnKeyDown;
    readonly Native.FORM_OnKeyUp? _FORM_OnKeyUp;
    readonly Native.FORM_OnChar? _FORM_OnChar;
    /// <summary>
    /// Text getters for the focused field follow the size-query pattern with UTF-16LE bytes. A call
    /// with a zero length returns the size, and a second call with a buffer of that size fills it.
    /// </summary>
    readonly Native.FORM_GetFocusedText? _FORM_GetFocusedText;
    readonly Native.FORM_GetSelectedText? _FORM_GetSelectedText;
    readonly Native.FORM_ReplaceAndKeepSelection? _FORM_ReplaceAndKeepSelection;
    readonly Native.FORM_ReplaceSelection? _FORM_ReplaceSelection;
    readonly Native.FORM_SelectAllText? _FORM_SelectAllText;
    /// <summary>
    /// Undo and redo act on the focused form field. Checking _FORM_CanUndo or _FORM_CanRedo first
    /// avoids calling them when there is nothing to undo or redo.
    /// </summary>
    readonly Native.FORM_CanUndo? _FORM_CanUndo;
    readonly Native.FORM_CanRedo? _FORM_CanRedo;
    readonly Native.FORM_Undo? _FORM_Undo;
    readonly Native.FORM_Redo? _FORM_Redo;
    readonly Native.FORM_ForceToKillFocus? _FORM_ForceToKillFocus;
    readonly Native.FORM_GetFocusedAnnot? _FORM_GetFocusedAnnot;
    readonly Native.FORM_SetFocusedAnnot? _FORM_SetFocusedAnnot;
    /// <summary>
    /// Returns the form field type under a page point, or -1 when there is none. The z-order
    /// variant also returns -1 in that case; otherwise a larger value means nearer the front.
    /// </summary>
    readonly Native.FPDFPage_HasFormFieldAtPoint? _FPDFPage_HasFormFieldAtPoint;
    readonly Native.FPDFPage_FormFieldZOrderAtPoint? _FPDFPage_FormFieldZOrderAtPoint;
    /// <summary>
    /// In PDFium a field type of 0 applies the color to every field type. The color is packed as
    /// 0xRRGGBB, so pure yellow is 0xFFFF00. The alpha is set separately through
    /// _FPDF_SetFormFieldHighlightAlpha.
    /// </summary>
    readonly Native.FPDF_SetFormFieldHighlightColor? _FPDF_SetFormFieldHighlightColor;
    readonly Native.FPDF_SetFormFieldHighlightAlpha? _FPDF_SetFormFieldHighlightAlpha;
    readonly Native.FPDF_RemoveFormFieldHighlight? _FPDF_RemoveFormFieldHighlight;
    /// <summary>
    /// Draws the form fields of a page into a bitmap. It is called after the page itself is
    /// rendered, with the same start, size, rotate and flags, so the fields line up with the
    /// content underneath.
    /// </summary>
    readonly Native.FPDF_FFLDraw? _FPDF_FFLDraw;
    readonly Native.FPDF_FFLDrawSkia? _FPDF_FFLDrawSkia;
    readonly Native.FPDF_GetFormType? _FPDF_GetFormType;
    readonly Native.FORM_SetIndexSelected? _FORM_SetIndexSelected;
    readonly Native.FORM_IsIndexSelected? _FORM_IsIndexSelected;
    readonly Native.FPDF_LoadXFA? _FPDF_LoadXFA;
    /// <summary>
    /// JavaScript actions are fetched by index up to this count. Each handle from
    /// _FPDFDoc_GetJavaScriptAction must be released with _FPDFDoc_CloseJavaScriptAction after its
    /// name and script are read.
    /// </summary>
    readonly Native.FPDFDoc_GetJavaScriptActionCount? _FPDFDoc_GetJavaScriptActionCount;
    readonly Native.FPDFDoc_GetJavaScriptAction? _FPDFDoc_GetJavaScriptAction;
    readonly Native.FPDFDoc_CloseJavaScriptAction? _FPDFDoc_CloseJavaScriptAction;
    readonly Native.FPDFJavaScriptAction_GetName? _FPDFJavaScriptAction_GetName;
    readonly Native.FPDFJavaScriptAction_GetScript? _FPDFJavaScriptAction_GetScript;
    /// <summary>
    /// The by-index variant takes zero-based indices, and a null list imports all pages.
    /// _FPDF_ImportPages instead takes a one-based range string; "1,3,5-7" imports source pages 0,
    /// 2, 4, 5 and 6. Both insert at the given index in the destination.
    /// </summary>
    readonly Native.FPDF_ImportPagesByIndex? _FPDF_ImportPagesByIndex;
    readonly Native.FPDF_ImportPages? _FPDF_ImportPages;
    /// <summary>
    /// Returns a new document whose pages are laid out in a grid on sheets of the given size. With
    /// 2 across and 2 down, four source pages share each output page, so a 9-page source yields 3
    /// output pages.
    /// </summary>
    readonly Native.FPDF_ImportNPagesToOne? _FPDF_ImportNPagesToOne;
    /// <summary>
    /// The XObject made here must be released with _FPDF_CloseXObject. Form objects created from it
    /// through _FPDF_NewFormObjectFromXObject stay usable after that.
    /// </summary>
    readonly Native.FPDF_NewXObjectFromPage? _FPDF_NewXObjectFromPage;
    readonly Native.FPDF_CloseXObject? _FPDF_CloseXObject;
    readonly Native.FPDF_NewFormObjectFromXObject? _FPDF_NewFormObjectFromXObject;
    readonly Native.FPDF_CopyViewerPreferences? _FPDF_CopyViewerPreferences;
    /// <summary>
    /// Progressive rendering runs as a sequence. A Start call takes a pause structure,
    /// _FPDF_RenderPage_Continue is repeated while the status says to continue, and
    /// _FPDF_RenderPage_Close is called in every case, including after an error, to free the render
    /// context.
    /// </summary>
    readonly Native.FPDF_RenderPageBitmapWithColorScheme_Start? _FPDF_RenderPageBitmapWithColorScheme_Start;
    readonly Native.FPDF_RenderPageBitmap_Start? _FPDF_RenderPageBitmap_Start;
    readonly Native.FPDF_RenderPage_Continue? _FPDF_RenderPage_Continue;
    readonly Native.FPDF_RenderPage_Close? _FPDF_RenderPage_Close;
    /// <summary>
    /// In PDFium the file-write structure's WriteBlock callback receives the output in pieces, so
    /// it must append them in order. The flags choose incremental (1), non-incremental (2) or
    /// security-removing (3) saving. The version variant takes ten times the PDF version, so 17
    /// means 1.7.
    /// </summary>
    readonly Native.FPDF_SaveAsCopy? _FPDF_SaveAsCopy;
    readonly Native.FPDF_SaveWithVersion? _FPDF_SaveWithVersion;
    readonly Native.FPDFText_GetCharIndexFromTextIndex? _FPDFText_GetCharIndexFromTextIndex;
    readonly Native.FPDFText_GetTextIndexFromCharIndex? _FPDFText_GetTextIndexFromCharIndex;
    readonly Native.FPDF_GetSignatureCount? _FPDF_GetSignatureCount;
    readonly Native.FPDF_GetSignatureObject? _FPDF_GetSignatureObject;
    /// <summary>
    /// Follows the size-query pattern with raw bytes: the result is the length of the signature
    /// contents, and they are copied only when the buffer is large enough.
    /// </summary>
    readonly Native.FPDFSignatureObj_GetContents? _FPDFSignatureObj_GetContents;
    /// <summary>
    /// The byte range is a list of integers in offset and length pairs, so the count is even. A
    /// range of 0, 840, 960, 1200 covers bytes 0 to 839 and 960 to 2159, leaving the signature gap
    /// between them.
    /// </summary>
    readonly Native.FPDFSignatureObj_GetByteRange? _FPDFSignatureObj_GetByteRange;
    readonly Native.FPDFSignatureObj_GetCert? _FPDFSignatureObj_GetCert;
    readonly Native.FPDFSignatureObj_GetSubFilter? _FPDFSignatureObj_GetSubFilter;
    readonly Native.FPDFSignatureObj_GetReason? _FPDFSignatureObj_GetReason;
    readonly Native.FPDFSignatureObj_GetTime? _FPDFSignatureObj_GetTime;
    readonly Native.FPDFSignatureObj_GetDocMDPPermission? _FPDFSignatureObj_GetDocMDPPermission;
    /// <summary>
    /// The structure tree is loaded per page and released with _FPDF_StructTree_Close. Its elements
    /// are read by index up to the child count and walked downward through the element child calls.
    /// </summary>
    readonly Native.FPDF_StructTree_GetForPage? _FPDF_StructTree_GetForPage;
    readonly Native.FPDF_StructTree_Close? _FPDF_StructTree_Close;
    readonly Native.FPDF_StructTree_CountChildren? _FPDF_StructTree_CountChildren;
    readonly Native.FPDF_StructTree_GetChildAtIndex? _FPDF_StructTree_GetChildAtIndex;
    readonly Native.FPDF_StructElement_GetAltText? _FPDF_StructElement_GetAltText;
    readonly Native.FPDF_StructElement_GetActualText? _FPDF_StructElement_GetActualText;
    readonly Native.FPDF_StructElement_GetID? _FPDF_StructElement_GetID;
    readonly Native.FPDF_StructElement_GetLang? _FPDF_StructElement_GetLang;
    readonly Native.FPDF_StructElement_GetStringAttribute? _FPDF_StructElement_GetStringAttribute;
    readonly Native.FPDF_StructElement_GetMarkedContentID? _FPDF_StructElement_GetMarkedContentID;
    readonly Native.FPDF_StructElement_GetType? _FPDF_StructElement_GetType;
    readonly Native.FPDF_StructElement_GetObjType? _FPDF_StructElement_GetObjType;
    readonly Native.FPDF_StructElement_GetTitle? _FPDF_StructElement_GetTitle;
    readonly Native.FPDF_StructElement_CountChildren? _FPDF_StructElement_CountChildren;
    readonly Native.FPDF_StructElement_GetChildAtIndex? _FPDF_StructElement_GetChildAtIndex;
    readonly Native.FPDF_StructElement_GetChildMarkedContentID? _FPDF_StructElement_GetChildMarkedContentID;
    readonly Native.FPDF_StructElement_GetParent? _FPDF_StructElement_GetParent;
    readonly Native.FPDF_StructElement_GetAttributeCount? _FPDF_StructElement_GetAttributeCount;
    readonly Native.FPDF_StructElement_GetAttributeAtIndex? _FPDF_StructElement_GetAttributeAtIndex;
    readonly Native.FPDF_StructElement_Attr_GetCount? _FPDF_StructElement_Attr_GetCount;
    readonly Native.FPDF_StructElement_Attr_GetName? _FPDF_StructElement_Attr_GetName;
    readonly Native.FPDF_StructElement_Attr_GetValue? _FPDF_StructElement_Attr_GetValue;
    readonly Native.FPDF_StructElement_Attr_GetType? _FPDF_StructElement_Attr_GetType;
    readonly Native.FPDF_StructElement_Attr_GetBooleanValue? _FPDF_StructElement_Attr_GetBooleanValue;
    readonly Native.FPDF_StructElement_Attr_GetNumberValue? _FPDF_StructElement_Attr_GetNumberValue;
    readonly Native.FPDF_StructElement_Attr_GetStringValue? _FPDF_StructElement_Attr_GetStringValue;
    readonly Native.FPDF_StructElement_Attr_GetBlobValue? _FPDF_StructElement_Attr_GetBlobValue;
    /// <summary>
    /// The marked content IDs of an element are read by index from 0 up to this count.
    /// </summary>
    readonly Native.FPDF_StructElement_GetMarkedContentIdCount? _FPDF_StructElement_GetMarkedContentIdCount;
    readonly Native.FPDF_StructElement_GetMarkedContentIdAtIndex? _FPDF_StructElement_GetMarkedContentIdAtIndex;
    /// <summary>
    /// The default TrueType map lists fallback fonts per charset. Its entries are read by index up
    /// to the count from _FPDF_GetDefaultTTFMapCount.
    /// </summary>
    readonly Native.FPDF_GetDefaultTTFMap? _FPDF_GetDefaultTTFMap;
    readonly Native.FPDF_GetDefaultTTFMapCount? _FPDF_GetDefaultTTFMapCount;
    readonly Native.FPDF_GetDefaultTTFMapEntry? _FPDF_GetDefaultTTFMapEntry;
    readonly Native.FPDF_AddInstalledFont? _FPDF_AddInstalledFont;
    /// <summary>
    /// In PDFium the system font structure is installed during library setup and must stay valid
    /// while the library uses it. A structure obtained through _FPDF_GetDefaultSystemFontInfo is
    /// released with _FPDF_FreeDefaultSystemFontInfo.
    /// </summary>
    readonly Native.FPDF_SetSystemFontInfo? _FPDF_SetSystemFontInfo;
    readonly Native.FPDF_GetDefaultSystemFontInfo? _FPDF_GetDefaultSystemFontInfo;
    readonly Native.FPDF_FreeDefaultSystemFontInfo? _FPDF_FreeDefaultSystemFontInfo;
    /// <summary>
    /// A text page is built from a loaded page and must be released with _FPDFText_ClosePage. The
    /// character, search and web-link calls that follow all take this handle.
    /// </summary>
    readonly Native.FPDFText_LoadPage? _FPDFText_LoadPage;
    readonly Native.FPDFText_ClosePage? _FPDFText_ClosePage;
    readonly Native.FPDFText_CountChars? _FPDFText_CountChars;
    readonly Native.FPDFText_GetUnicode? _FPDFText_GetUnicode;
    /// <summary>
    /// The delegate type is Native.FPDFText_GetTextObject, while the field is spelled
    /// _FPDFText_GetTextObect. Code that reaches this entry point must use the field name exactly
    /// as written here.
    /// </summary>
    readonly Native.FPDFText_GetTextObject? _FPDFText_GetTextObect;
    readonly Native.FPDFText_IsGenerated? _FPDFText_IsGenerated;
    readonly Native.FPDFText_IsHyphen? _FPDFText_IsHyphen;
    readonly Native.FPDFText_HasUnicodeMapError? _FPDFText_HasUnicodeMapError;
    readonly Native.FPDFText_GetFontSize? _FPDFText_GetFontSize;
    readonly Native.FPDFText_GetFontInfo? _FPDFText_GetFontInfo;
    readonly Native.FPDFText_GetFontWeight? _FPDFText_GetFontWeight;
    readonly Native.FPDFText_GetFillColor? _FPDFText_GetFillColor;
    readonly Native.FPDFText_GetStrokeColor? _FPDFText_GetStrokeColor;
    readonly Native.FPDFText_GetCharAngle? _FPDFText_GetCharAngle;
    /// <summary>
    /// In PDFium the box comes back in the order left, right, bottom, top, not left, top, right,
    /// bottom, so the out arguments must be matched to that order. The loose variant fills a
    /// rectangle struct instead.
    /// </summary>
    readonly Native.FPDFText_GetCharBox? _FPDFText_GetCharBox;
    readonly Native.FPDFText_GetLooseCharBox? _FPDFText_GetLooseCharBox;
    readonly Native.FPDFText_GetMatrix? _FPDFText_GetMatrix;
    readonly Native.FPDFText_GetCharOrigin? _FPDFText_GetCharOrigin;
    /// <summary>
    /// Returns the index of the character nearest the point within the given x and y tolerances. It
    /// returns -1 when no character is near and -3 on error.
    /// </summary>
    readonly Native.FPDFText_GetCharIndexAtPos? _FPDFText_GetCharIndexAtPos;
    /// <summary>
    /// The result buffer must hold count + 1 UTF-16 units for the terminator, so reading 10
    /// characters needs 11 units, or 22 bytes. The return value is the number of units written,
    /// including the terminator.
    /// </summary>
    readonly Native.FPDFText_GetText? _FPDFText_GetText;
    /// <summary>
    /// _FPDFText_GetRect reads from results that _FPDFText_CountRects computes. CountRects for the
    /// wanted range must therefore come first, and its result bounds the rectangle index.
    /// </summary>
    readonly Native.FPDFText_CountRects? _FPDFText_CountRects;
    readonly Native.FPDFText_GetRect? _FPDFText_GetRect;
    readonly Native.FPDFText_GetBoundedText? _FPDFText_GetBoundedText;
    /// <summary>
    /// In PDFium the flags combine match case (1), whole word (2) and consecutive (4), so 3
    /// requests a case-sensitive whole-word search. A start index of -1 starts from the end of the
    /// page. The search handle is released with _FPDFText_FindClose.
    /// </summary>
    readonly Native.FPDFText_FindStart? _FPDFText_FindStart;
    readonly Native.FPDFText_FindNext? _FPDFText_FindNext;
    readonly Native.FPDFText_FindPrev? _FPDFText_FindPrev;
    readonly Native.FPDFText_GetSchResultIndex? _FPDFText_GetSchResultIndex;
    readonly Native.FPDFText_GetSchCount? _FPDFText_GetSchCount;
    readonly Native.FPDFText_FindClose? _FPDFText_FindClose;
    /// <summary>
    /// Web links are detected from the text of a text page and released with
    /// _FPDFLink_CloseWebLinks. Each link's rectangles are read through _FPDFLink_CountRects and
    /// _FPDFLink_GetRect.
    /// </summary>
    readonly Native.FPDFLink_LoadWebLinks? _FPDFLink_LoadWebLinks;
    readonly Native.FPDFLink_CountWebLinks? _FPDFLink_CountWebLinks;
    readonly Native.FPDFLink_GetURL? _FPDFLink_GetURL;
    readonly Native.FPDFLink_CountRects? _FPDFLink_CountRects;
    readonly Native.FPDFLink_GetRect? _FPDFLink_GetRect;
    readonly Native.FPDFLink_GetTextRange? _FPDFLink_GetTextRange;
    readonly Native.FPDFLink_CloseWebLinks? _FPDFLink_CloseWebLinks;
    /// <summary>
    /// Thumbnail data uses the size-query pattern, so a first call with no buffer returns the byte
    /// length to allocate.
    /// </summary>
    readonly Native.FPDFPage_GetDecodedThumbnailData? _FPDFPage_GetDecodedThumbnailData;
    readonly Native.FPDFPage_GetRawThumbnailData? _FPDFPage_GetRawThumbnailData;
    readonly Native.FPDFPage_GetThumbnailAsBitmap? _FPDFPage_GetThumbnailAsBitmap;
    /// <summary>
    /// Boxes are set and read in points, in the order left, bottom, right, top. A Letter media box
    /// is 0, 0, 612, 792.
    /// </summary>
    readonly Native.FPDFPage_SetMediaBox? _FPDFPage_SetMediaBox;
    readonly Native.FPDFPage_SetCropBox? _FPDFPage_SetCropBox;
    readonly Native.FPDFPage_SetBleedBox? _FPDFPage_SetBleedBox;
    readonly Native.FPDFPage_SetTrimBox? _FPDFPage_SetTrimBox;
    readonly Native.FPDFPage_SetArtBox? _FPDFPage_SetArtBox;
    readonly Native.FPDFPage_GetMediaBox? _FPDFPage_GetMediaBox;
    readonly Native.FPDFPage_GetCropBox? _FPDFPage_GetCropBox;
    readonly Native.FPDFPage_GetBleedBox? _FPDFPage_GetBleedBox;
    readonly Native.FPDFPage_GetTrimBox? _FPDFPage_GetTrimBox;
    readonly Native.FPDFPage_GetArtBox? _FPDFPage_GetArtBox;
    readonly Native.FPDFPage_TransFormWithClip? _FPDFPage_TransFormWithClip;
    readonly Native.FPDFPageObj_TransformClipPath? _FPDFPageObj_TransformClipPath;
    readonly Native.FPDFPageObj_GetClipPath? _FPDFPageObj_GetClipPath;
    readonly Native.FPDFClipPath_CountPaths? _FPDFClipPath_CountPaths;
    readonly Native.FPDFClipPath_CountPathSegments? _FPDFClipPath_CountPathSegments;
    readonly Native.FPDFClipPath_GetPathSegment? _FPDFClipPath_GetPathSegment;
    /// <summary>
    /// In PDFium, inserting a clip path into a page does not take ownership of it. A path made here
    /// is therefore still destroyed with _FPDF_DestroyClipPath after _FPDFPage_InsertClipPath.
    /// </summary>
    readonly Native.FPDF_CreateClipPath? _FPDF_CreateClipPath;
    readonly Native.FPDF_DestroyClipPath? _FPDF_DestroyClipPath;
    readonly Native.FPDFPage_InsertClipPath? _FPDFPage_InsertClipPath;

    /// <summary>
    /// Builds every binding from one native module handle. The handle is used here only for export
    /// lookups and no PDFium function is called, so _FPDF_InitLibrary or
    /// _FPDF_InitLibraryWithConfig still has to be invoked before documents are opened. When the
    /// caller omits threadSafe, it is true.
    /// </summary>
    public PdfiumLib(nint instance, bool threadSafe = true)
    {
        // Every call passes the same instance and only the delegate type argument differs, so the
        // type alone selects which export a line binds.
        _FPDF_InitLibraryWithConfig = GetExport<Native.FPDF_InitLibraryWithConfig>(instance);
        _FPDF_InitLibrary = GetExport<Native.FPDF_InitLibrary>(instance);
        _FPDF_DestroyLibrary = GetExport<Native.FPDF_DestroyLibrary>(instance);
        _FPDF_SetSandBoxPolicy = GetExport<Native.FPDF_SetSandBoxPolicy>(instance);
        // Passing a readonly field as an out argument is allowed only inside a constructor. That
        // is what lets TryGetExport write straight into the field; moved into a method, this line
        // would not compile.
        TryGetExport<Native.FPDF_SetPrintMode>(instance, out _FPDF_SetPrintMode);
        _FPDF_LoadDocument = GetExport<Native.FPDF_LoadDocument>(instance);
        _FPDF_LoadMemDocument = GetExport<Native.FPDF_LoadMemDocument>(instance);
        _FPDF_LoadMemDocument64 = GetExport<Native.FPDF_LoadMemDocument64>(instance);
        _FPDF_LoadCustomDocument = GetExport<Native.FPDF_LoadCustomDocument>(instance);
        _FPDF_GetFileVersion = GetExport<Native.FPDF_GetFileVersion>(instance);
        _FPDF_GetCatalog = GetExport<Native.FPDF_GetCatalog>(instance);
        _FPDF_GetInfo = GetExport<Native.FPDF_GetInfo>(instance);
        _FPDF_GetLastError = GetExport<Native.FPDF_GetLastError>(instance);
        _FPDF_GetSecurityHandlerError = GetExport<Native.FPDF_GetSecurityHandlerError>(instance);
        _FPDF_IsOwnerUnlocked = GetExport<Native.FPDF_IsOwnerUnlocked>(instance);
        _FPDF_DocumentHasValidCrossReferenceTable =
            GetExport<Native.FPDF_DocumentHasValidCrossReferenceTable>(instance);
        _FPDF_GetTrailerEnds = GetExport<Native.FPDF_GetTrailerEnds>(instance);
        _FPDF_GetLastObjNum = GetExport<Native.FPDF_GetLastObjNum>(instance);
        _FPDF_GetIndirectObject = GetExport<Native.FPDF_GetIndirectObject>(instance);
        _FPDF_ReleaseObjects = GetExport<Native.FPDF_ReleaseObjects>(instance);
        _FPDF_GetDocPermissions = GetExport<Native.FPDF_GetDocPermissions>(instance);
        _FPDF_GetDocUserPermissions = GetExport<Native.FPDF_GetDocUserPermissions>(instance);
        _FPDF_GetSecurityHandlerRevision = GetExport<Native.FPDF_GetSecurityHandlerRevision>(instance);
        _FPDF_GetEncryptDict = GetExport<Native.FPDF_GetEncryptDict>(instance);
        _FPDF_GetPageCount = GetExport<Native.FPDF_GetPageCount>(instance);
        _FPDF_LoadPage = GetExport<Native.FPDF_LoadPage>(instance);
        _FPDFPage_GetDict = GetExport<Native.FPDFPage_GetDict>(instance);
        _FPDFPage_GetUnresolvedResourceCount = GetExport<Native.FPDFPage_GetUnresolvedResourceCount>(instance);
        _FPDFPage_GetUnresolvedResource = GetExport<Native.FPDFPage_GetUnresolvedResource>(instance);
        _FPDFAnnot_GetDict = GetExport<Native.FPDFAnnot_GetDict>(instance);
        _FPDF_GetPageWidthF = GetExport<Native.FPDF_GetPageWidthF>(instance);
        _FPDF_GetPageWidth = GetExport<Native.FPDF_GetPageWidth>(instance);
        _FPDF_GetPageHeightF = GetExport<Native.FPDF_GetPageHeightF>(instance);
        _FPDF_GetPageHeight = GetExport<Native.FPDF_GetPageHeight>(instance);
        _FPDF_GetPageBoundingBox = GetExport<Native.FPDF_GetPageBoundingBox>(instance);
        _FPDF_GetPageSizeByIndexF = GetExport<Native.FPDF_GetPageSizeByIndexF>(instance);
        _FPDF_GetPageSizeByIndex = GetExport<Native.FPDF_GetPageSizeByIndex>(instance);
        // In PDFium this call draws to a Windows device context and exists only in Windows builds,
        // which is why its binding allows it to be absent.
        TryGetExport<Native.FPDF_RenderPage>(instance, out _FPDF_RenderPage);
        _FPDF_RenderPageBitmap = GetExport<Native.FPDF_RenderPageBitmap>(instance);
        _FPDF_RenderPageBitmapWithMatrix = GetExport<Native.FPDF_RenderPageBitmapWithMatrix>(instance);
        // Skia page rendering and Skia form drawing are both optional and bound separately. A
        // caller has to test each field on its own.
        TryGetExport<Native.FPDF_RenderPageSkia>(instance, out _FPDF_RenderPageSkia);
        _FPDF_ClosePage = GetExport<Native.FPDF_ClosePage>(instance);
        _FPDF_CloseDocument = GetExport<Native.FPDF_CloseDocument>(instance);
        _FPDF_DeviceToPage = GetExport<Native.FPDF_DeviceToPage>(instance);
        _FPDF_PageToDevice = GetExport<Native.FPDF_PageToDevice>(instance);
        _FPDFBitmap_Create = GetExport<Native.FPDFBitmap_Create>(instance);
        _FPDFBitmap_CreateEx = GetExport<Native.FPDFBitmap_CreateEx>(instance);
        _FPDFBitmap_GetFormat = GetExport<Native.FPDFBitmap_GetFormat>(instance);
        _FPDFBitmap_FillRect = GetExport<Native.FPDFBitmap_FillRect>(instance);
        _FPDFBitmap_GetBuffer = GetExport<Native.FPDFBitmap_GetBuffer>(instance);
        _FPDFBitmap_GetWidth = GetExport<Native.FPDFBitmap_GetWidth>(instance);
        _FPDFBitmap_GetHeight = GetExport<Native.FPDFBitmap_GetHeight>(instance);
        _FPDFBitmap_GetStride = GetExport<Native.FPDFBitmap_GetStride>(instance);
        _FPDFBitmap_Destroy = GetExport<Native.FPDFBitmap_Destroy>(instance);
        _FPDF_VIEWERREF_GetPrintScaling = GetExport<Native.FPDF_VIEWERREF_GetPrintScaling>(instance);
        _FPDF_VIEWERREF_GetNumCopies = GetExport<Native.FPDF_VIEWERREF_GetNumCopies>(instance);
        _FPDF_VIEWERREF_GetPrintPageRange = GetExport<Native.FPDF_VIEWERREF_GetPrintPageRange>(instance);
        _FPDF_VIEWERREF_GetPrintPageRangeCount =
            GetExport<Native.FPDF_VIEWERREF_GetPrintPageRangeCount>(instance);
        _FPDF_VIEWERREF_GetPrintPageRangeElement =
            GetExport<Native.FPDF_VIEWERREF_GetPrintPageRangeElement>(instance);
        _FPDF_VIEWERREF_GetDuplex = GetExport<Native.FPDF_VIEWERREF_GetDuplex>(instance);
        _FPDF_VIEWERREF_GetName = GetExport<Native.FPDF_VIEWERREF_GetName>(instance);
        _FPDF_CountNamedDests = GetExport<Native.FPDF_CountNamedDests>(instance);
        _FPDF_GetNamedDestByName = GetExport<Native.FPDF_GetNamedDestByName>(instance);
        _FPDF_GetNamedDest = GetExport<Native.FPDF_GetNamedDest>(instance);
        _FPDF_GetObjNum = GetExport<Native.FPDF_GetObjNum>(instance);
        _FPDF_GetGenNum = GetExport<Native.FPDF_GetGenNum>(instance);
        _FPDF_GetType = GetExport<Native.FPDF_GetType>(instance);
        _FPDF_GetText = GetExport<Native.FPDF_GetText>(instance);
        _FPDF_GetRawText = GetExport<Native.FPDF_GetRawText>(instance);
        _FPDF_GetNumber = GetExport<Native.FPDF_GetNumber>(instance);
        _FPDF_GetInteger = GetExport<Native.FPDF_GetInteger>(instance);
        _FPDF_GetDirect = GetExport<Native.FPDF_GetDirect>(instance);
        _FPDF_IsArray = GetExport<Native.FPDF_IsArray>(instance);
        _FPDF_IsBoolean = GetExport<Native.FPDF_IsBoolean>(instance);
        _FPDF_IsDictionary = GetExport<Native.FPDF_IsDictionary>(instance);
        _FPDF_IsName = GetExport<Native.FPDF_IsName>(instance);
        _FPDF_IsNull = GetExport<Native.FPDF_IsNull>(instance);
        _FPDF_IsNumber = GetExport<Native.FPDF_IsNumber>(instance);
        _FPDF_IsReference = GetExport<Native.FPDF_IsReference>(instance);
        _FPDF_IsStream = GetExport<Native.FPDF_IsStream>(instance);
        _FPDF_IsString = GetExport<Native.FPDF_IsString>(instance);
        _FPDFStream_GetDict = GetExport<Native.FPDFStream_GetDict>(instance);
        _FPDF_GetXFAPacketCount = GetExport<Native.FPDF_GetXFAPacketCount>(instance);
        _FPDF_GetXFAPacketName = GetExport<Native.FPDF_GetXFAPacketName>(instance);
        _FPDF_GetXFAPacketContent = GetExport<Native.FPDF_GetXFAPacketContent>(instance);
        TryGetExport<Native.FPDF_GetRecommendedV8Flags>(instance, out _FPDF_GetRecommendedV8Flags);
        // The two V8 helpers are optional, like the BStr calls that follow. When an export is
        // absent, its field ends up null and construction carries on with the next binding.
        TryGetExport<Native.FPDF_GetArrayBufferAllocatorSharedInstance>(instance,
            out _FPDF_GetArrayBufferAllocatorSharedInstance);
        TryGetExport<Native.FPDF_BStr_Init>(instance, out _FPDF_BStr_Init);
        TryGetExport<Native.FPDF_BStr_Set>(instance, out _FPDF_BStr_Set);
        TryGetExport<Native.FPDF_BStr_Clear>(instance, out _FPDF_BStr_Clear);
        _FPDFAnnot_IsSupportedSubtype = GetExport<Native.FPDFAnnot_IsSupportedSubtype>(instance);
        _FPDFPage_CreateAnnot = GetExport<Native.FPDFPage_CreateAnnot>(instance);
        _FPDFPage_GetAnnotCount = GetExport<Native.FPDFPage_GetAnnotCount>(instance);
        _FPDFPage_GetAnnot = GetExport<Native.FPDFPage_GetAnnot>(instance);
        _FPDFPage_GetAnnotIndex = GetExport<Native.FPDFPage_GetAnnotIndex>(instance);
        _FPDFPage_CloseAnnot = GetExport<Native.FPDFPage_CloseAnnot>(instance);
        _FPDFPage_RemoveAnnot = GetExport<Native.FPDFPage_RemoveAnnot>(instance);
        _FPDFAnnot_GetSubtype = GetExport<Native.FPDFAnnot_GetSubtype>(instance);
        _FPDFAnnot_IsObjectSupportedSubtype = GetExport<Native.FPDFAnnot_IsObjectSupportedSubtype>(instance);
        _FPDFAnnot_UpdateObject = GetExport<Native.FPDFAnnot_UpdateObject>(instance);
        _FPDFAnnot_AddInkStroke = GetExport<Native.FPDFAnnot_AddInkStroke>(instance);
        _FPDFAnnot_RemoveInkList = GetExport<Native.FPDFAnnot_RemoveInkList>(instance);
        _FPDFAnnot_AppendObject = GetExport<Native.FPDFAnnot_AppendObject>(instance);
        _FPDFAnnot_GetObjectCount = GetExport<Native.FPDFAnnot_GetObjectCount>(instance);
        _FPDFAnnot_GetObject = GetExport<Native.FPDFAnnot_GetObject>(instance);
        _FPDFAnnot_RemoveObject = GetExport<Native.FPDFAnnot_RemoveObject>(instance);
        _FPDFAnnot_SetColor = GetExport<Native.FPDFAnnot_SetColor>(instance);
        _FPDFAnnot_GetColor = GetExport<Native.FPDFAnnot_GetColor>(instance);
        _FPDFAnnot_HasAttachmentPoints = GetExport<Native.FPDFAnnot_HasAttachmentPoints>(instance);
        _FPDFAnnot_SetAttachmentPoints = GetExport<Native.FPDFAnnot_SetAttachmentPoints>(instance);
        _FPDFAnnot_AppendAttachmentPoints = GetExport<Native.FPDFAnnot_AppendAttachmentPoints>(instance);
        _FPDFAnnot_CountAttachmentPoints = GetExport<Native.FPDFAnnot_CountAttachmentPoints>(instance);
        _FPDFAnnot_GetAttachmentPoints = GetExport<Native.FPDFAnnot_GetAttachmentPoints>(instance);
        _FPDFAnnot_SetRect = GetExport<Native.FPDFAnnot_SetRect>(instance);
        _FPDFAnnot_GetRect = GetExport<Native.FPDFAnnot_GetRect>(instance);
        _FPDFAnnot_GetVertices = GetExport<Native.FPDFAnnot_GetVertices>(instance);
        _FPDFAnnot_GetInkListCount = GetExport<Native.FPDFAnnot_GetInkListCount>(instance);
        _FPDFAnnot_GetInkListPath = GetExport<Native.FPDFAnnot_GetInkListPath>(instance);
        _FPDFAnnot_GetLine = GetExport<Native.FPDFAnnot_GetLine>(instance);
        _FPDFAnnot_SetBorder = GetExport<Native.FPDFAnnot_SetBorder>(instance);
        _FPDFAnnot_GetBorder = GetExport<Native.FPDFAnnot_GetBorder>(instance);
        _FPDFAnnot_GetFormAdditionalActionJavaScript =
            GetExport<Native.FPDFAnnot_GetFormAdditionalActionJavaScript>(instance);
        _FPDFAnnot_HasKey = GetExport<Native.FPDFAnnot_HasKey>(instance);
        _FPDFAnnot_GetValueType = GetExport<Native.FPDFAnnot_GetValueType>(instance);
        _FPDFAnnot_SetStringValue = GetExport<Native.FPDFAnnot_SetStringValue>(instance);
        _FPDFAnnot_GetStringValue = GetExport<Native.FPDFAnnot_GetStringValue>(instance);
        _FPDFAnnot_GetNumberValue = GetExport<Native.FPDFAnnot_GetNumberValue>(instance);
        _FPDFAnnot_SetAP = GetExport<Native.FPDFAnnot_SetAP>(instance);
        _FPDFAnnot_GetAP = GetExport<Native.FPDFAnnot_GetAP>(instance);
        _FPDFAnnot_GetLinkedAnnot = GetExport<Native.FPDFAnnot_GetLinkedAnnot>(instance);
        _FPDFAnnot_GetFlags = GetExport<Native.FPDFAnnot_GetFlags>(instance);
        _FPDFAnnot_SetFlags = GetExport<Native.FPDFAnnot_SetFlags>(instance);
        _FPDFAnnot_GetFormFieldFlags = GetExport<Native.FPDFAnnot_GetFormFieldFlags>(instance);
        _FPDFAnnot_SetFormFieldFlags = GetExport<Native.FPDFAnnot_SetFormFieldFlags>(instance);
        _FPDFAnnot_GetFormFieldAtPoint = GetExport<Native.FPDFAnnot_GetFormFieldAtPoint>(instance);
        _FPDFAnnot_GetFormFieldName = GetExport<Native.FPDFAnnot_GetFormFieldName>(instance);
        _FPDFAnnot_GetFormFieldAlternateName = GetExport<Native.FPDFAnnot_GetFormFieldAlternateName>(instance);
        _FPDFAnnot_GetFormFieldType = GetExport<Native.FPDFAnnot_GetFormFieldType>(instance);
        _FPDFAnnot_GetFormFieldValue = GetExport<Native.FPDFAnnot_GetFormFieldValue>(instance);
        _FPDFAnnot_GetOptionCount = GetExport<Native.FPDFAnnot_GetOptionCount>(instance);
        _FPDFAnnot_GetOptionLabel = GetExport<Native.FPDFAnnot_GetOptionLabel>(instance);
        _FPDFAnnot_IsOptionSelected = GetExport<Native.FPDFAnnot_IsOptionSelected>(instance);
        _FPDFAnnot_GetFontSize = GetExport<Native.FPDFAnnot_GetFontSize>(instance);
        _FPDFAnnot_SetFontColor = GetExport<Native.FPDFAnnot_SetFontColor>(instance);
        _FPDFAnnot_GetFontColor = GetExport<Native.FPDFAnnot_GetFontColor>(instance);
        _FPDFAnnot_IsChecked = GetExport<Native.FPDFAnnot_IsChecked>(instance);
        _FPDFAnnot_SetFocusableSubtypes = GetExport<Native.FPDFAnnot_SetFocusableSubtypes>(instance);
        _FPDFAnnot_GetFocusableSubtypesCount = GetExport<Native.FPDFAnnot_GetFocusableSubtypesCount>(instance);
        _FPDFAnnot_GetFocusableSubtypes = GetExport<Native.FPDFAnnot_GetFocusableSubtypes>(instance);
        _FPDFAnnot_GetLink = GetExport<Native.FPDFAnnot_GetLink>(instance);
        _FPDFAnnot_GetFormControlCount = GetExport<Native.FPDFAnnot_GetFormControlCount>(instance);
        _FPDFAnnot_GetFormControlIndex = GetExport<Native.FPDFAnnot_GetFormControlIndex>(instance);
        _FPDFAnnot_GetFormFieldExportValue = GetExport<Native.FPDFAnnot_GetFormFieldExportValue>(instance);
        _FPDFAnnot_SetURI = GetExport<Native.FPDFAnnot_SetURI>(instance);
        _FPDFAnnot_GetFileAttachment = GetExport<Native.FPDFAnnot_GetFileAttachment>(instance);
        _FPDFAnnot_AddFileAttachment = GetExport<Native.FPDFAnnot_AddFileAttachment>(instance);
        _FPDFDoc_GetAttachmentCount = GetExport<Native.FPDFDoc_GetAttachmentCount>(instance);
        _FPDFDoc_AddAttachment = GetExport<Native.FPDFDoc_AddAttachment>(instance);
        _FPDFDoc_GetAttachment = GetExport<Native.FPDFDoc_GetAttachment>(instance);
        _FPDFDoc_DeleteAttachment = GetExport<Native.FPDFDoc_DeleteAttachment>(instance);
        _FPDFAttachment_GetName = GetExport<Native.FPDFAttachment_GetName>(instance);
        _FPDFAttachment_HasKey = GetExport<Native.FPDFAttachment_HasKey>(instance);
        _FPDFAttachment_GetValueType = GetExport<Native.FPDFAttachment_GetValueType>(instance);
        _FPDFAttachment_SetStringValue = GetExport<Native.FPDFAttachment_SetStringValue>(instance);
        _FPDFAttachment_GetStringValue = GetExport<Native.FPDFAttachment_GetStringValue>(instance);
        _FPDFAttachment_SetFile = GetExport<Native.FPDFAttachment_SetFile>(instance);
        _FPDFAttachment_GetFile = GetExport<Native.FPDFAttachment_GetFile>(instance);
        _FPDFAttachment_GetSubtype = GetExport<Native.FPDFAttachment_GetSubtype>(instance);
        _FPDFCatalog_IsTagged = GetExport<Native.FPDFCatalog_IsTagged>(instance);
        _FPDFCatalog_SetLanguage = GetExport<Native.FPDFCatalog_SetLanguage>(instance);
        _FPDFAvail_Create = GetExport<Native.FPDFAvail_Create>(instance);
        _FPDFAvail_Destroy = GetExport<Native.FPDFAvail_Destroy>(instance);
        _FPDFAvail_IsDocAvail = GetExport<Native.FPDFAvail_IsDocAvail>(instance);
        _FPDFAvail_GetDocument = GetExport<Native.FPDFAvail_GetDocument>(instance);
        _FPDFAvail_GetFirstPageNum = GetExport<Native.FPDFAvail_GetFirstPageNum>(instance);
        _FPDFAvail_IsPageAvail = GetExport<Native.FPDFAvail_IsPageAvail>(instance);
        _FPDFAvail_IsFormAvail = GetExport<Native.FPDFAvail_IsFormAvail>(instance);
        _FPDFAvail_IsLinearized = GetExport<Native.FPDFAvail_IsLinearized>(instance);

        // In PDFium, bookmark handles belong to the document and have no close call, unlike
        // annotation or text-page handles.
        _FPDFBookmark_GetFirstChild = GetExport<Native.FPDFBookmark_GetFirstChild>(instance);
        _FPDFBookmark_GetNextSibling = GetExport<Native.FPDFBookmark_GetNextSibling>(instance);
        _FPDFBookmark_GetTitle = GetExport<Native.FPDFBookmark_GetTitle>(instance);
        _FPDFBookmark_GetCount = GetExport<Native.FPDFBookmark_GetCount>(instance);
        _FPDFBookmark_Find = GetExport<Native.FPDFBookmark_Find>(instance);
        _FPDFBookmark_GetDest = GetExport<Native.FPDFBookmark_GetDest>(instance);
        _FPDFBookmark_GetDestName = GetExport<Native.FPDFBookmark_GetDestName>(instance);
        _FPDFBookmark_GetAction = GetExport<Native.FPDFBookmark_GetAction>(instance);

        // Action handles from bookmarks and links are likewise owned by the document.
        // _FPDFAction_GetType decides which of the following getters applies to a given action.
        _FPDFAction_GetType = GetExport<Native.FPDFAction_GetType>(instance);
        _FPDFAction_GetDest = GetExport<Native.FPDFAction_GetDest>(instance);
        _FPDFAction_GetFilePath = GetExport<Native.FPDFAction_GetFilePath>(instance);
        _FPDFAction_GetURIPath = GetExport<Native.FPDFAction_GetURIPath>(instance);
        _FPDFAction_GetJavaScript = GetExport<Native.FPDFAction_GetJavaScript>(instance);
        _FPDFAction_GetSubActionCount = GetExport<Native.FPDFAction_GetSubActionCount>(instance);
        _FPDFAction_GetSubAction = GetExport<Native.FPDFAction_GetSubAction>(instance);

        _FPDFDest_GetDestPageIndex = GetExport<Native.FPDFDest_GetDestPageIndex>(instance);

        _FPDFArray_GetSize = GetExport<Native.FPDFArray_GetSize>(instance);
        _FPDF_NewIndirectNull = GetExport<Native.FPDF_NewIndirectNull>(instance);
        _FPDF_NewIndirectBoolean = GetExport<Native.FPDF_NewIndirectBoolean>(instance);
        _FPDF_NewIndirectInteger = GetExport<Native.FPDF_NewIndirectInteger>(instance);
        _FPDF_NewIndirectFloat = GetExport<Native.FPDF_NewIndirectFloat>(instance);
        _FPDF_NewIndirectName = GetExport<Native.FPDF_NewIndirectName>(instance);
        _FPDF_NewIndirectString = GetExport<Native.FPDF_NewIndirectString>(instance);
        _FPDF_NewIndirectArray = GetExport<Native.FPDF_NewIndirectArray>(instance);
        _FPDF_NewIndirectDictionary = GetExport<Native.FPDF_NewIndirectDictionary>(instance);
        _FPDF_NewIndirectStream = GetExport<Native.FPDF_NewIndirectStream>(instance);
        _FPDFArray_GetValueTypeAt = GetExport<Native.FPDFArray_GetValueTypeAt>(instance);
        _FPDFArray_GetValueAt = GetExport<Native.FPDFArray_GetValueAt>(instance);
        _FPDFArray_GetStringAt = GetExport<Native.FPDFArray_GetStringAt>(instance);
        _FPDFArray_GetByteStringAt = GetExport<Native.FPDFArray_GetByteStringAt>(instance);
        _FPDFArray_GetBooleanAt = GetExport<Native.FPDFArray_GetBooleanAt>(instance);
        _FPDFArray_GetIntegerAt = GetExport<Native.FPDFArray_GetIntegerAt>(instance);
        _FPDFArray_GetFloatAt = GetExport<Native.FPDFArray_GetFloatAt>(instance);
        _FPDFArray_GetDictAt = GetExport<Native.FPDFArray_GetDictAt>(instance);
        _FPDFArray_GetArrayAt = GetExport<Native.FPDFArray_GetArrayAt>(instance);
        _FPDFArray_GetStreamAt = GetExport<Native.FPDFArray_GetStreamAt>(instance);
        _FPDFArray_InsertArrayAt = GetExport<Native.FPDFArray_InsertArrayAt>(instance);
        _FPDFArray_InsertBooleanAt = GetExport<Native.FPDFArray_InsertBooleanAt>(instance);
        _FPDFArray_InsertByteStringAt = GetExport<Native.FPDFArray_InsertByteStringAt>(instance);
        _FPDFArray_InsertDictAt = GetExport<Native.FPDFArray_InsertDictAt>(instance);
        _FPDFArray_InsertFloatAt = GetExport<Native.FPDFArray_InsertFloatAt>(instance);
        _FPDFArray_InsertIntegerAt = GetExport<Native.FPDFArray_InsertIntegerAt>(instance);
        _FPDFArray_InsertNullAt = GetExport<Native.FPDFArray_InsertNullAt>(instance);
        _FPDFArray_InsertStringAt = GetExport<Native.FPDFArray_InsertStringAt>(instance);
        _FPDFArray_InsertIndirectAt = GetExport<Native.FPDFArray_InsertIndirectAt>(instance);
        _FPDFArray_SetArrayAt = GetExport<Native.FPDFArray_SetArrayAt>(instance);
        _FPDFArray_SetBooleanAt = GetExport<Native.FPDFArray_SetBooleanAt>(instance);
        _FPDFArray_SetByteStringAt = GetExport<Native.FPDFArray_SetByteStringAt>(instance);
        _FPDFArray_SetDictAt = GetExport<Native.FPDFArray_SetDictAt>(instance);
        _FPDFArray_SetFloatAt = GetExport<Native.FPDFArray_SetFloatAt>(instance);
        _FPDFArray_SetIntegerAt = GetExport<Native.FPDFArray_SetIntegerAt>(instance);
        _FPDFArray_SetNullAt = GetExport<Native.FPDFArray_SetNullAt>(instance);
        _FPDFArray_SetStringAt = GetExport<Native.FPDFArray_SetStringAt>(instance);
        _FPDFArray_SetIndirectAt = GetExport<Native.FPDFArray_SetIndirectAt>(instance);
        _FPDFArray_DeleteAt = GetExport<Native.FPDFArray_DeleteAt>(instance);
        _FPDFArray_Clear = GetExport<Native.FPDFArray_Clear>(instance);

        _FPDFDict_GetSize = GetExport<Native.FPDFDict_GetSize>(instance);
        _FPDFDict_GetKeyAt = GetExport<Native.FPDFDict_GetKeyAt>(instance);
        _FPDFDict_GetValueType = GetExport<Native.FPDFDict_GetValueType>(instance);
        _FPDFDict_GetValue = GetExport<Native.FPDFDict_GetValue>(instance);
        _FPDFDict_GetStringValue = GetExport<Native.FPDFDict_GetStringValue>(instance);
        _FPDFDict_GetByteStringValue = GetExport<Native.FPDFDict_GetByteStringValue>(instance);
        _FPDFDict_GetNameValue = GetExport<Native.FPDFDict_GetNameValue>(instance);
        _FPDFDict_GetBooleanValue = GetExport<Native.FPDFDict_GetBooleanValue>(instance);
        _FPDFDict_GetIntegerValue = GetExport<Native.FPDFDict_GetIntegerValue>(instance);
        _FPDFDict_GetFloatValue = GetExport<Native.FPDFDict_GetFloatValue>(instance);
        _FPDFDict_GetDictValue = GetExport<Native.FPDFDict_GetDictValue>(instance);
        _FPDFDict_GetArrayValue = GetExport<Native.FPDFDict_GetArrayValue>(instance);
        _FPDFDict_GetStreamValue = GetExport<Native.FPDFDict_GetStreamValue>(instance);
        _FPDFDict_SetBooleanValue = GetExport<Native.FPDFDict_SetBooleanValue>(instance);
        _FPDFDict_SetIntegerValue = GetExport<Native.FPDFDict_SetIntegerValue>(instance);
        _FPDFDict_SetFloatValue = GetExport<Native.FPDFDict_SetFloatValue>(instance);
        _FPDFDict_SetDictValue = GetExport<Native.FPDFDict_SetDictValue>(instance);
        _FPDFDict_SetArrayValue = GetExport<Native.FPDFDict_SetArrayValue>(instance);
        _FPDFDict_SetStringValue = GetExport<Native.FPDFDict_SetStringValue>(instance);
        _FPDFDict_SetNameValue = GetExport<Native.FPDFDict_SetNameValue>(instance);
        _FPDFDict_SetNullValue = GetExport<Native.FPDFDict_SetNullValue>(instance);
        _FPDFDict_SetIndirectValue = GetExport<Native.FPDFDict_SetIndirectValue>(instance);
        _FPDFDict_DeleteValue = GetExport<Native.FPDFDict_DeleteValue>(instance);

        _FPDFDest_GetView = GetExport<Native.FPDFDest_GetView>(instance);
        _FPDFDest_GetLocationInPage = GetExport<Native.FPDFDest_GetLocationInPage>(instance);

        // Link lookups take page coordinates in points, so a mouse position in pixels is first
        // converted through _FPDF_DeviceToPage.
        _FPDFLink_GetLinkAtPoint = GetExport<Native.FPDFLink_GetLinkAtPoint>(instance);
        _FPDFLink_GetLinkZOrderAtPoint = GetExport<Native.FPDFLink_GetLinkZOrderAtPoint>(instance);
        _FPDFLink_GetDest = GetExport<Native.FPDFLink_GetDest>(instance);
        _FPDFLink_GetAction = GetExport<Native.FPDFLink_GetAction>(instance);
        _FPDFLink_Enumerate = GetExport<Native.FPDFLink_Enumerate>(instance);
        _FPDFLink_GetAnnot = GetExport<Native.FPDFLink_GetAnnot>(instance);
        _FPDFLink_GetAnnotRect = GetExport<Native.FPDFLink_GetAnnotRect>(instance);
        _FPDFLink_CountQuadPoints = GetExport<Native.FPDFLink_CountQuadPoints>(instance);
        _FPDFLink_GetQuadPoints = GetExport<Native.FPDFLink_GetQuadPoints>(instance);

        _FPDF_GetPageAAction = GetExport<Native.FPDF_GetPageAAction>(instance);

        _FPDF_GetFileIdentifier = GetExport<Native.FPDF_GetFileIdentifier>(instance);
        _FPDF_GetMetaText = GetExport<Native.FPDF_GetMetaText>(instance);
        _FPDF_SetMetaText = GetExport<Native.FPDF_SetMetaText>(instance);
        _FPDF_GetPageLabel = GetExport<Native.FPDF_GetPageLabel>(instance);

        _FPDF_CreateNewDocument = GetExport<Native.FPDF_CreateNewDocument>(instance);
        _FPDFPage_New = GetExport<Native.FPDFPage_New>(instance);
        _FPDFPage_Delete = GetExport<Native.FPDFPage_Delete>(instance);
        _FPDF_MovePages = GetExport<Native.FPDF_MovePages>(instance);
        _FPDFPage_GetRotation = GetExport<Native.FPDFPage_GetRotation>(instance);
        _FPDFPage_SetRotation = GetExport<Native.FPDFPage_SetRotation>(instance);

        _FPDFPage_InsertObject = GetExport<Native.FPDFPage_InsertObject>(instance);
        _FPDFPage_InsertObjectAtIndex = GetExport<Native.FPDFPage_InsertObjectAtIndex>(instance);
        _FPDFPage_RemoveObject = GetExport<Native.FPDFPage_RemoveObject>(instance);
        _FPDFPage_CountObjects = GetExport<Native.FPDFPage_CountObjects>(instance);
        _FPDFPage_GetObject = GetExport<Native.FPDFPage_GetObject>(instance);
        _FPDFPage_HasTransparency = GetExport<Native.FPDFPage_HasTransparency>(instance);
        _FPDFPage_GenerateContent = GetExport<Native.FPDFPage_GenerateContent>(instance);

        _FPDFPageObj_Destroy = GetExport<Native.FPDFPageObj_Destroy>(instance);
        _FPDFPageObj_HasTransparency = GetExport<Native.FPDFPageObj_HasTransparency>(instance);
        _FPDFPageObj_GetType = GetExport<Native.FPDFPageObj_GetType>(instance);
        _FPDFPageObj_GetResourceName = GetExport<Native.FPDFPageObj_GetResourceName>(instance);
        _FPDFPageObj_GetIsActive = GetExport<Native.FPDFPageObj_GetIsActive>(instance);
        _FPDFPageObj_SetIsActive = GetExport<Native.FPDFPageObj_SetIsActive>(instance);
        _FPDFPageObj_Transform = GetExport<Native.FPDFPageObj_Transform>(instance);
        _FPDFPageObj_TransformF = GetExport<Native.FPDFPageObj_TransformF>(instance);
        _FPDFPageObj_GetMatrix = GetExport<Native.FPDFPageObj_GetMatrix>(instance);
        _FPDFPageObj_SetMatrix = GetExport<Native.FPDFPageObj_SetMatrix>(instance);
        _FPDFPage_TransformAnnots = GetExport<Native.FPDFPage_TransformAnnots>(instance);

        _FPDFPageObj_NewImageObj = GetExport<Native.FPDFPageObj_NewImageObj>(instance);
        _FPDFPageObj_GetMarkedContentID = GetExport<Native.FPDFPageObj_GetMarkedContentID>(instance);
        _FPDFPageObj_CountMarks = GetExport<Native.FPDFPageObj_CountMarks>(instance);
        _FPDFPageObj_GetMark = GetExport<Native.FPDFPageObj_GetMark>(instance);
        _FPDFPageObj_AddMark = GetExport<Native.FPDFPageObj_AddMark>(instance);
        _FPDFPageObj_RemoveMark = GetExport<Native.FPDFPageObj_RemoveMark>(instance);
        _FPDFPageObjMark_GetName = GetExport<Native.FPDFPageObjMark_GetName>(instance);
        _FPDFPageObjMark_CountParams = GetExport<Native.FPDFPageObjMark_CountParams>(instance);
        _FPDFPageObjMark_GetParamKey = GetExport<Native.FPDFPageObjMark_GetParamKey>(instance);
        _FPDFPageObjMark_GetParamValueType = GetExport<Native.FPDFPageObjMark_GetParamValueType>(instance);
        _FPDFPageObjMark_GetParamIntValue = GetExport<Native.FPDFPageObjMark_GetParamIntValue>(instance);
        _FPDFPageObjMark_GetParamStringValue = GetExport<Native.FPDFPageObjMark_GetParamStringValue>(instance);
        _FPDFPageObjMark_GetParamBlobValue = GetExport<Native.FPDFPageObjMark_GetParamBlobValue>(instance);
        _FPDFPageObjMark_SetIntParam = GetExport<Native.FPDFPageObjMark_SetIntParam>(instance);
        _FPDFPageObjMark_SetStringParam = GetExport<Native.FPDFPageObjMark_SetStringParam>(instance);
        _FPDFPageObjMark_SetBlobParam = GetExport<Native.FPDFPageObjMark_SetBlobParam>(instance);
        _FPDFPageObjMark_RemoveParam = GetExport<Native.FPDFPageObjMark_RemoveParam>(instance);
        _FPDFImageObj_LoadJpegFile = GetExport<Native.FPDFImageObj_LoadJpegFile>(instance);
        _FPDFImageObj_LoadJpegFileInline = GetExport<Native.FPDFImageObj_LoadJpegFileInline>(instance);
        _FPDFImageObj_SetMatrix = GetExport<Native.FPDFImageObj_SetMatrix>(instance);
        _FPDFImageObj_SetBitmap = GetExport<Native.FPDFImageObj_SetBitmap>(instance);
        // In PDFium the bitmap returned by _FPDFImageObj_GetBitmap belongs to the caller and must
        // be released with _FPDFBitmap_Destroy.
        _FPDFImageObj_GetBitmap = GetExport<Native.FPDFImageObj_GetBitmap>(instance);
        _FPDFImageObj_GetRenderedBitmap = GetExport<Native.FPDFImageObj_GetRenderedBitmap>(instance);
        _FPDFImageObj_GetImageDataDecoded = GetExport<Native.FPDFImageObj_GetImageDataDecoded>(instance);
        _FPDFImageObj_GetImageDataRaw = GetExport<Native.FPDFImageObj_GetImageDataRaw>(instance);
        _FPDFImageObj_GetImageFilterCount = GetExport<Native.FPDFImageObj_GetImageFilterCount>(instance);
        _FPDFImageObj_GetImageFilter = GetExport<Native.FPDFImageObj_GetImageFilter>(instance);
        _FPDFImageObj_GetImageMetadata = GetExport<Native.FPDFImageObj_GetImageMetadata>(instance);
        _FPDFImageObj_GetImagePixelSize = GetExport<Native.FPDFImageObj_GetImagePixelSize>(instance);
        _FPDFImageObj_GetIccProfileDataDecoded = GetExport<Native.FPDFImageObj_GetIccProfileDataDecoded>(instance);

        _FPDFPageObj_CreateNewPath = GetExport<Native.FPDFPageObj_CreateNewPath>(instance);
        _FPDFPageObj_CreateNewRect = GetExport<Native.FPDFPageObj_CreateNewRect>(instance);
        _FPDFPageObj_GetBounds = GetExport<Native.FPDFPageObj_GetBounds>(instance);
        _FPDFPageObj_GetRotatedBounds = GetExport<Native.FPDFPageObj_GetRotatedBounds>(instance);
        _FPDFPageObj_SetBlendMode = GetExport<Native.FPDFPageObj_SetBlendMode>(instance);
        _FPDFPageObj_SetStrokeColor = GetExport<Native.FPDFPageObj_SetStrokeColor>(instance);
        _FPDFPageObj_GetStrokeColor = GetExport<Native.FPDFPageObj_GetStrokeColor>(instance);
        _FPDFPageObj_SetStrokeWidth = GetExport<Native.FPDFPageObj_SetStrokeWidth>(instance);
        _FPDFPageObj_GetStrokeWidth = GetExport<Native.FPDFPageObj_GetStrokeWidth>(instance);
        _FPDFPageObj_GetLineJoin = GetExport<Native.FPDFPageObj_GetLineJoin>(instance);
        _FPDFPageObj_SetLineJoin = GetExport<Native.FPDFPageObj_SetLineJoin>(instance);
        _FPDFPageObj_GetLineCap = GetExport<Native.FPDFPageObj_GetLineCap>(instance);
        _FPDFPageObj_SetLineCap = GetExport<Native.FPDFPageObj_SetLineCap>(instance);
        _FPDFPageObj_SetFillColor = GetExport<Native.FPDFPageObj_SetFillColor>(instance);
        _FPDFPageObj_GetFillColor = GetExport<Native.FPDFPageObj_GetFillColor>(instance);
        _FPDFPageObj_GetDashPhase = GetExport<Native.FPDFPageObj_GetDashPhase>(instance);
        _FPDFPageObj_SetDashPhase = GetExport<Native.FPDFPageObj_SetDashPhase>(instance);
        _FPDFPageObj_GetDashCount = GetExport<Native.FPDFPageObj_GetDashCount>(instance);
        _FPDFPageObj_GetDashArray = GetExport<Native.FPDFPageObj_GetDashArray>(instance);
        _FPDFPageObj_SetDashArray = GetExport<Native.FPDFPageObj_SetDashArray>(instance);
        _FPDFPath_CountSegments = GetExport<Native.FPDFPath_CountSegments>(instance);
        _FPDFPath_GetPathSegment = GetExport<Native.FPDFPath_GetPathSegment>(instance);
        _FPDFPathSegment_GetPoint = GetExport<Native.FPDFPathSegment_GetPoint>(instance);
        _FPDFPathSegment_GetType = GetExport<Native.FPDFPathSegment_GetType>(instance);
        _FPDFPathSegment_GetClose = GetExport<Native.FPDFPathSegment_GetClose>(instance);
        _FPDFPath_MoveTo = GetExport<Native.FPDFPath_MoveTo>(instance);
        _FPDFPath_LineTo = GetExport<Native.FPDFPath_LineTo>(instance);
        _FPDFPath_BezierTo = GetExport<Native.FPDFPath_BezierTo>(instance);
        _FPDFPath_Close = GetExport<Native.FPDFPath_Close>(instance);
        _FPDFPath_SetDrawMode = GetExport<Native.FPDFPath_SetDrawMode>(instance);
        _FPDFPath_GetDrawMode = GetExport<Native.FPDFPath_GetDrawMode>(instance);

        _FPDFPageObj_NewTextObj = GetExport<Native.FPDFPageObj_NewTextObj>(instance);
        _FPDFText_SetText = GetExport<Native.FPDFText_SetText>(instance);
        _FPDFText_SetCharcodes = GetExport<Native.FPDFText_SetCharcodes>(instance);
        _FPDFText_LoadFont = GetExport<Native.FPDFText_LoadFont>(instance);
        // Returns a font handle for one of the standard fonts chosen by name. Like a handle from
        // _FPDFText_LoadFont, it is closed with _FPDFFont_Close.
        _FPDFText_LoadStandardFont = GetExport<Native.FPDFText_LoadStandardFont>(instance);
        _FPDFText_LoadCidType2Font = GetExport<Native.FPDFText_LoadCidType2Font>(instance);
        _FPDFTextObj_GetFontSize = GetExport<Native.FPDFTextObj_GetFontSize>(instance);
        _FPDFFont_Close = GetExport<Native.FPDFFont_Close>(instance);

        _FPDFPageObj_CreateTextObj = GetExport<Native.FPDFPageObj_CreateTextObj>(instance);
        _FPDFTextObj_GetTextRenderMode = GetExport<Native.FPDFTextObj_GetTextRenderMode>(instance);
        _FPDFTextObj_SetTextRenderMode = GetExport<Native.FPDFTextObj_SetTextRenderMode>(instance);
        _FPDFTextObj_GetText = GetExport<Native.FPDFTextObj_GetText>(instance);
        _FPDFTextObj_GetRenderedBitmap = GetExport<Native.FPDFTextObj_GetRenderedBitmap>(instance);
        _FPDFTextObj_GetFont = GetExport<Native.FPDFTextObj_GetFont>(instance);

        _FPDFFont_GetDict = GetExport<Native.FPDFFont_GetDict>(instance);
        _FPDFFont_GetBaseFontName = GetExport<Native.FPDFFont_GetBaseFontName>(instance);
        _FPDFFont_GetFamilyName = GetExport<Native.FPDFFont_GetFamilyName>(instance);
        _FPDFFont_GetFontData = GetExport<Native.FPDFFont_GetFontData>(instance);
        _FPDFFont_GetIsEmbedded = GetExport<Native.FPDFFont_GetIsEmbedded>(instance);
        _FPDFFont_GetFlags = GetExport<Native.FPDFFont_GetFlags>(instance);
        _FPDFFont_GetWeight = GetExport<Native.FPDFFont_GetWeight>(instance);
        _FPDFFont_GetItalicAngle = GetExport<Native.FPDFFont_GetItalicAngle>(instance);
        _FPDFFont_GetAscent = GetExport<Native.FPDFFont_GetAscent>(instance);
        _FPDFFont_GetDescent = GetExport<Native.FPDFFont_GetDescent>(instance);
        _FPDFFont_GetGlyphWidth = GetExport<Native.FPDFFont_GetGlyphWidth>(instance);
        _FPDFFont_GetGlyphPath = GetExport<Native.FPDFFont_GetGlyphPath>(instance);

        _FPDFGlyphPath_CountGlyphSegments = GetExport<Native.FPDFGlyphPath_CountGlyphSegments>(instance);
        _FPDFGlyphPath_GetGlyphPathSegment = GetExport<Native.FPDFGlyphPath_GetGlyphPathSegment>(instance);

        _FPDFFormObj_CountObjects = GetExport<Native.FPDFFormObj_CountObjects>(instance);
        _FPDFFormObj_GetObject = GetExport<Native.FPDFFormObj_GetObject>(instance);
        _FPDFFormObj_RemoveObject = GetExport<Native.FPDFFormObj_RemoveObject>(instance);

        // In PDFium the unsupported-object handler is a structure holding a callback pointer, and
        // it stays installed once set. The delegate behind it must remain reachable for as long as
        // the library may call it.
        _FSDK_SetUnSpObjProcessHandler = GetExport<Native.FSDK_SetUnSpObjProcessHandler>(instance);

        _FSDK_SetTimeFunction = GetExport<Native.FSDK_SetTimeFunction>(instance);
        _FSDK_SetLocaltimeFunction = GetExport<Native.FSDK_SetLocaltimeFunction>(instance);

        _FPDFDoc_GetPageMode = GetExport<Native.FPDFDoc_GetPageMode>(instance);

        _FPDFPage_Flatten = GetExport<Native.FPDFPage_Flatten>(instance);

        // Form-fill setup and teardown are bound before the per-page and event calls. That matches
        // the order of use: create the environment, notify pages, handle events, then exit.
        _FPDFDOC_InitFormFillEnvironment = GetExport<Native.FPDFDOC_InitFormFillEnvironment>(instance);
        _FPDFDOC_ExitFormFillEnvironment = GetExport<Native.FPDFDOC_ExitFormFillEnvironment>(instance);
        _FORM_OnAfterLoadPage = GetExport<Native.FORM_OnAfterLoadPage>(instance);
        _FORM_OnBeforeClosePage = GetExport<Native.FORM_OnBeforeClosePage>(instance);
        _FORM_DoDocumentJSAction = GetExport<Native.FORM_DoDocumentJSAction>(instance);
        _FORM_DoDocumentOpenAction = GetExport<Native.FORM_DoDocumentOpenAction>(instance);

        _FORM_DoDocumentAAction = GetExport<Native.FORM_DoDocumentAAction>(instance);
        _FORM_DoPageAAction = GetExport<Native.FORM_DoPageAAction>(instance);

        _FORM_OnMouseMove = GetExport<Native.FORM_OnMouseMove>(instance);
        _FORM_OnMouseWheel = GetExport<Native.FORM_OnMouseWheel>(instance);
        _FORM_OnFocus = GetExport<Native.FORM_OnFocus>(instance);
        _FORM_OnLButtonDown = GetExport<Native.FORM_OnLButtonDown>(instance);
        _FORM_OnRButtonDown = GetExport<Native.FORM_OnRButtonDown>(instance);
        _FORM_OnLButtonUp = GetExport<Native.FORM_OnLButtonUp>(instance);
        _FORM_OnRButtonUp = GetExport<Native.FORM_OnRButtonUp>(instance);
        _FORM_OnLButtonDoubleClick = GetExport<Native.FORM_OnLButtonDoubleClick>(instance);
        _FORM_OnKeyDown = GetExport<Native.FORM_OnKeyDown>(instance);
        _FORM_OnKeyUp = GetExport<Native.FORM_OnKeyUp>(instance);
        _FORM_OnChar = GetExport<Native.FORM_OnChar>(instance);

        _FORM_GetFocusedText = GetExport<Native.FORM_GetFocusedText>(instance);
        _FORM_GetSelectedText = GetExport<Native.FORM_GetSelectedText>(instance);
        _FORM_ReplaceAndKeepSelection = GetExport<Native.FORM_ReplaceAndKeepSelection>(instance);
        _FORM_ReplaceSelection = GetExport<Native.FORM_ReplaceSelection>(instance);
        _FORM_SelectAllText = GetExport<Native.FORM_SelectAllText>(instance);

        _FORM_CanUndo = GetExport<Native.FORM_CanUndo>(instance);
        _FORM_CanRedo = GetExport<Native.FORM_CanRedo>(instance);
        _FORM_Undo = GetExport<Native.FORM_Undo>(instance);
        _FORM_Redo = GetExport<Native.FORM_Redo>(instance);

        _FORM_ForceToKillFocus = GetExport<Native.FORM_ForceToKillFocus>(instance);
        _FORM_GetFocusedAnnot = GetExport<Native.FORM_GetFocusedAnnot>(instance);
        _FORM_SetFocusedAnnot = GetExport<Native.FORM_SetFocusedAnnot>(instance);

        _FPDFPage_HasFormFieldAtPoint = GetExport<Native.FPDFPage_HasFormFieldAtPoint>(instance);
        _FPDFPage_FormFieldZOrderAtPoint = GetExport<Native.FPDFPage_FormFieldZOrderAtPoint>(instance);

        _FPDF_SetFormFieldHighlightColor = GetExport<Native.FPDF_SetFormFieldHighlightColor>(instance);
        _FPDF_SetFormFieldHighlightAlpha = GetExport<Native.FPDF_SetFormFieldHighlightAlpha>(instance);
        _FPDF_RemoveFormFieldHighlight = GetExport<Native.FPDF_RemoveFormFieldHighlight>(instance);

        // The non-Skia form draw is required, while its Skia counterpart is optional. Form drawing
        // into a bitmap is therefore always reachable through _FPDF_FFLDraw.
        _FPDF_FFLDraw = GetExport<Native.FPDF_FFLDraw>(instance);
        TryGetExport<Native.FPDF_FFLDrawSkia>(instance, out _FPDF_FFLDrawSkia);

        _FPDF_GetFormType = GetExport<Native.FPDF_GetFormType>(instance);

        _FORM_SetIndexSelected = GetExport<Native.FORM_SetIndexSelected>(instance);
        _FORM_IsIndexSelected = GetExport<Native.FORM_IsIndexSelected>(instance);

        _FPDF_LoadXFA = GetExport<Native.FPDF_LoadXFA>(instance);

        _FPDFDoc_GetJavaScriptActionCount = GetExport<Native.FPDFDoc_GetJavaScriptActionCount>(instance);
        _FPDFDoc_GetJavaScriptAction = GetExport<Native.FPDFDoc_GetJavaScriptAction>(instance);
        _FPDFDoc_CloseJavaScriptAction = GetExport<Native.FPDFDoc_CloseJavaScriptAction>(instance);
        _FPDFJavaScriptAction_GetName = GetExport<Native.FPDFJavaScriptAction_GetName>(instance);
        _FPDFJavaScriptAction_GetScript = GetExport<Native.FPDFJavaScriptAction_GetScript>(instance);

        _FPDF_ImportPagesByIndex = GetExport<Native.FPDF_ImportPagesByIndex>(instance);
        _FPDF_ImportPages = GetExport<Native.FPDF_ImportPages>(instance);
        _FPDF_ImportNPagesToOne = GetExport<Native.FPDF_ImportNPagesToOne>(instance);
        _FPDF_NewXObjectFromPage = GetExport<Native.FPDF_NewXObjectFromPage>(instance);
        _FPDF_CloseXObject = GetExport<Native.FPDF_CloseXObject>(instance);
        _FPDF_NewFormObjectFromXObject = GetExport<Native.FPDF_NewFormObjectFromXObject>(instance);

        _FPDF_CopyViewerPreferences = GetExport<Native.FPDF_CopyViewerPreferences>(instance);

        // The color-scheme start variant takes a color scheme structure in addition to the bitmap,
        // page and pause arguments. Both start calls are finished by the same Continue and Close
        // calls.
        _FPDF_RenderPageBitmapWithColorScheme_Start =
            GetExport<Native.FPDF_RenderPageBitmapWithColorScheme_Start>(instance);
        _FPDF_RenderPageBitmap_Start = GetExport<Native.FPDF_RenderPageBitmap_Start>(instance);
        _FPDF_RenderPage_Continue = GetExport<Native.FPDF_RenderPage_Continue>(instance);
        _FPDF_RenderPage_Close = GetExport<Native.FPDF_RenderPage_Close>(instance);

        _FPDF_SaveAsCopy = GetExport<Native.FPDF_SaveAsCopy>(instance);
        _FPDF_SaveWithVersion = GetExport<Native.FPDF_SaveWithVersion>(instance);

        _FPDFText_GetCharIndexFromTextIndex = GetExport<Native.FPDFText_GetCharIndexFromTextIndex>(instance);
        _FPDFText_GetTextIndexFromCharIndex = GetExport<Native.FPDFText_GetTextIndexFromCharIndex>(instance);

        // Signatures are read by index from 0 up to _FPDF_GetSignatureCount. Signature object
        // handles belong to the document and have no close call.
        _FPDF_GetSignatureCount = GetExport<Native.FPDF_GetSignatureCount>(instance);
        _FPDF_GetSignatureObject = GetExport<Native.FPDF_GetSignatureObject>(instance);
        _FPDFSignatureObj_GetContents = GetExport<Native.FPDFSignatureObj_GetContents>(instance);
        _FPDFSignatureObj_GetByteRange = GetExport<Native.FPDFSignatureObj_GetByteRange>(instance);
        _FPDFSignatureObj_GetCert = GetExport<Native.FPDFSignatureObj_GetCert>(instance);
        _FPDFSignatureObj_GetSubFilter = GetExport<Native.FPDFSignatureObj_GetSubFilter>(instance);
        _FPDFSignatureObj_GetReason = GetExport<Native.FPDFSignatureObj_GetReason>(instance);
        _FPDFSignatureObj_GetTime = GetExport<Native.FPDFSignatureObj_GetTime>(instance);
        _FPDFSignatureObj_GetDocMDPPermission = GetExport<Native.FPDFSignatureObj_GetDocMDPPermission>(instance);

        _FPDF_StructTree_GetForPage = GetExport<Native.FPDF_StructTree_GetForPage>(instance);
        _FPDF_StructTree_Close = GetExport<Native.FPDF_StructTree_Close>(instance);
        _FPDF_StructTree_CountChildren = GetExport<Native.FPDF_StructTree_CountChildren>(instance);
        _FPDF_StructTree_GetChildAtIndex = GetExport<Native.FPDF_StructTree_GetChildAtIndex>(instance);

        _FPDF_StructElement_GetAltText = GetExport<Native.FPDF_StructElement_GetAltText>(instance);
        _FPDF_StructElement_GetActualText = GetExport<Native.FPDF_StructElement_GetActualText>(instance);
        _FPDF_StructElement_GetID = GetExport<Native.FPDF_StructElement_GetID>(instance);
        _FPDF_StructElement_GetLang = GetExport<Native.FPDF_StructElement_GetLang>(instance);
        _FPDF_StructElement_GetStringAttribute = GetExport<Native.FPDF_StructElement_GetStringAttribute>(instance);
        _FPDF_StructElement_GetMarkedContentID = GetExport<Native.FPDF_StructElement_GetMarkedContentID>(instance);
        _FPDF_StructElement_GetType = GetExport<Native.FPDF_StructElement_GetType>(instance);
        _FPDF_StructElement_GetObjType = GetExport<Native.FPDF_StructElement_GetObjType>(instance);
        _FPDF_StructElement_GetTitle = GetExport<Native.FPDF_StructElement_GetTitle>(instance);
        _FPDF_StructElement_CountChildren = GetExport<Native.FPDF_StructElement_CountChildren>(instance);
        _FPDF_StructElement_GetChildAtIndex = GetExport<Native.FPDF_StructElement_GetChildAtIndex>(instance);
        _FPDF_StructElement_GetChildMarkedContentID =
            GetExport<Native.FPDF_StructElement_GetChildMarkedContentID>(instance);
        _FPDF_StructElement_GetParent = GetExport<Native.FPDF_StructElement_GetParent>(instance);
        _FPDF_StructElement_GetAttributeCount = GetExport<Native.FPDF_StructElement_GetAttributeCount>(instance);
        _FPDF_StructElement_GetAttributeAtIndex =
            GetExport<Native.FPDF_StructElement_GetAttributeAtIndex>(instance);
        _FPDF_StructElement_Attr_GetCount = GetExport<Native.FPDF_StructElement_Attr_GetCount>(instance);
        _FPDF_StructElement_Attr_GetName = GetExport<Native.FPDF_StructElement_Attr_GetName>(instance);
        _FPDF_StructElement_Attr_GetValue = GetExport<Native.FPDF_StructElement_Attr_GetValue>(instance);
        _FPDF_StructElement_Attr_GetType = GetExport<Native.FPDF_StructElement_Attr_GetType>(instance);
        _FPDF_StructElement_Attr_GetBooleanValue =
            GetExport<Native.FPDF_StructElement_Attr_GetBooleanValue>(instance);
        _FPDF_StructElement_Attr_GetNumberValue =
            GetExport<Native.FPDF_StructElement_Attr_GetNumberValue>(instance);
        _FPDF_StructElement_Attr_GetStringValue =
            GetExport<Native.FPDF_StructElement_Attr_GetStringValue>(instance);
        _FPDF_StructElement_Attr_GetBlobValue = GetExport<Native.FPDF_StructElement_Attr_GetBlobValue>(instance);
        _FPDF_StructElement_GetMarkedContentIdCount =
            GetExport<Native.FPDF_StructElement_GetMarkedContentIdCount>(instance);
        _FPDF_StructElement_GetMarkedContentIdAtIndex =
            GetExport<Native.FPDF_StructElement_GetMarkedContentIdAtIndex>(instance);

        _FPDF_GetDefaultTTFMap = GetExport<Native.FPDF_GetDefaultTTFMap>(instance);
        _FPDF_GetDefaultTTFMapCount = GetExport<Native.FPDF_GetDefaultTTFMapCount>(instance);
        _FPDF_GetDefaultTTFMapEntry = GetExport<Native.FPDF_GetDefaultTTFMapEntry>(instance);
        _FPDF_AddInstalledFont = GetExport<Native.FPDF_AddInstalledFont>(instance);
        _FPDF_SetSystemFontInfo = GetExport<Native.FPDF_SetSystemFontInfo>(instance);
        _FPDF_GetDefaultSystemFontInfo = GetExport<Native.FPDF_GetDefaultSystemFontInfo>(instance);
        _FPDF_FreeDefaultSystemFontInfo = GetExport<Native.FPDF_FreeDefaultSystemFontInfo>(instance);

        _FPDFText_LoadPage = GetExport<Native.FPDFText_LoadPage>(instance);
        _FPDFText_ClosePage = GetExport<Native.FPDFText_ClosePage>(instance);
        _FPDFText_CountChars = GetExport<Native.FPDFText_CountChars>(instance);
        _FPDFText_GetUnicode = GetExport<Native.FPDFText_GetUnicode>(instance);
        // The field name and the delegate type name differ here. Because the binding is chosen by
        // the type argument, the export looked up is the one named by
        // Native.FPDFText_GetTextObject.
        _FPDFText_GetTextObect = GetExport<Native.FPDFText_GetTextObject>(instance);
        _FPDFText_IsGenerated = GetExport<Native.FPDFText_IsGenerated>(instance);
        _FPDFText_IsHyphen = GetExport<Native.FPDFText_IsHyphen>(instance);
        _FPDFText_HasUnicodeMapError = GetExport<Native.FPDFText_HasUnicodeMapError>(instance);
        _FPDFText_GetFontSize = GetExport<Native.FPDFText_GetFontSize>(instance);
        _FPDFText_GetFontInfo = GetExport<Native.FPDFText_GetFontInfo>(instance);
        _FPDFText_GetFontWeight = GetExport<Native.FPDFText_GetFontWeight>(instance);
        _FPDFText_GetFillColor = GetExport<Native.FPDFText_GetFillColor>(instance);
        _FPDFText_GetStrokeColor = GetExport<Native.FPDFText_GetStrokeColor>(instance);
        _FPDFText_GetCharAngle = GetExport<Native.FPDFText_GetCharAngle>(instance);
        _FPDFText_GetCharBox = GetExport<Native.FPDFText_GetCharBox>(instance);
        _FPDFText_GetLooseCharBox = GetExport<Native.FPDFText_GetLooseCharBox>(instance);
        _FPDFText_GetMatrix = GetExport<Native.FPDFText_GetMatrix>(instance);
        _FPDFText_GetCharOrigin = GetExport<Native.FPDFText_GetCharOrigin>(instance);
        _FPDFText_GetCharIndexAtPos = GetExport<Native.FPDFText_GetCharIndexAtPos>(instance);
        _FPDFText_GetText = GetExport<Native.FPDFText_GetText>(instance);
        _FPDFText_CountRects = GetExport<Native.FPDFText_CountRects>(instance);
        _FPDFText_GetRect = GetExport<Native.FPDFText_GetRect>(instance);
        _FPDFText_GetBoundedText = GetExport<Native.FPDFText_GetBoundedText>(instance);
        _FPDFText_FindStart = GetExport<Native.FPDFText_FindStart>(instance);
        _FPDFText_FindNext = GetExport<Native.FPDFText_FindNext>(instance);
        _FPDFText_FindPrev = GetExport<Native.FPDFText_FindPrev>(instance);
        _FPDFText_GetSchResultIndex = GetExport<Native.FPDFText_GetSchResultIndex>(instance);
        _FPDFText_GetSchCount = GetExport<Native.FPDFText_GetSchCount>(instance);
        _FPDFText_FindClose = GetExport<Native.FPDFText_FindClose>(instance);

        _FPDFLink_LoadWebLinks = GetExport<Native.FPDFLink_LoadWebLinks>(instance);
        _FPDFLink_CountWebLinks = GetExport<Native.FPDFLink_CountWebLinks>(instance);
        _FPDFLink_GetURL = GetExport<Native.FPDFLink_GetURL>(instance);
        _FPDFLink_CountRects = GetExport<Native.FPDFLink_CountRects>(instance);
        _FPDFLink_GetRect = GetExport<Native.FPDFLink_GetRect>(instance);
        _FPDFLink_GetTextRange = GetExport<Native.FPDFLink_GetTextRange>(instance);
        _FPDFLink_CloseWebLinks = GetExport<Native.FPDFLink_CloseWebLinks>(instance);

        _FPDFPage_GetDecodedThumbnailData = GetExport<Native.FPDFPage_GetDecodedThumbnailData>(instance);
        _FPDFPage_GetRawThumbnailData = GetExport<Native.FPDFPage_GetRawThumbnailData>(instance);
        _FPDFPage_GetThumbnailAsBitmap = GetExport<Native.FPDFPage_GetThumbnailAsBitmap>(instance);

        _FPDFPage_SetMediaBox = GetExport<Native.FPDFPage_SetMediaBox>(instance);
        _FPDFPage_SetCropBox = GetExport<Native.FPDFPage_SetCropBox>(instance);
        _FPDFPage_SetBleedBox = GetExport<Native.FPDFPage_SetBleedBox>(instance);
        _FPDFPage_SetTrimBox = GetExport<Native.FPDFPage_SetTrimBox>(instance);
        _FPDFPage_SetArtBox = GetExport<Native.FPDFPage_SetArtBox>(instance);
        _FPDFPage_GetMediaBox = GetExport<Native.FPDFPage_GetMediaBox>(instance);
        _FPDFPage_GetCropBox = GetExport<Native.FPDFPage_GetCropBox>(instance);
        _FPDFPage_GetBleedBox = GetExport<Native.FPDFPage_GetBleedBox>(instance);
        _FPDFPage_GetTrimBox = GetExport<Native.FPDFPage_GetTrimBox>(instance);
        _FPDFPage_GetArtBox = GetExport<Native.FPDFPage_GetArtBox>(instance);
        _FPDFPage_TransFormWithClip = GetExport<Native.FPDFPage_TransFormWithClip>(instance);
        _FPDFPageObj_TransformClipPath = GetExport<Native.FPDFPageObj_TransformClipPath>(instance);
        _FPDFPageObj_GetClipPath = GetExport<Native.FPDFPageObj_GetClipPath>(instance);
        _FPDFClipPath_CountPaths = GetExport<Native.FPDFClipPath_CountPaths>(instance);
        _FPDFClipPath_CountPathSegments = GetExport<Native.FPDFClipPath_CountPathSegments>(instance);
        _FPDFClipPath_GetPathSegment = GetExport<Native.FPDFClipPath_GetPathSegment>(instance);
        _FPDF_CreateClipPath = GetExport<Native.FPDF_CreateClipPath>(instance);
        _FPDF_DestroyClipPath = GetExport<Native.FPDF_DestroyClipPath>(instance);
        _FPDFPage_InsertClipPath = GetExport<Native.FPDFPage_InsertClipPath>(instance);
        // Instance is set from the same handle used for every lookup above. It, _threadSafe and
        // _lock are written last, after every binding line has run.
        Instance = instance;
        _threadSafe = threadSafe;
        // Each constructed PdfiumLib creates its own lock object here rather than receiving one
        // from the caller.
        _lock = new();
    }
}
