using static Zalvavia.PDFiumCore.PdfiumLib;
using static Zalvavia.PDFiumCore.PdfiumLib.Native;

namespace Zalvavia.PDFiumCore;

public partial class PdfiumLib
{
    /// <summary>
    /// Set once per instance, so whether calls are serialized cannot change while the instance is
    /// alive.
    /// </summary>
    private readonly bool _threadSafe;
    /// <summary>
    /// A private, readonly object, so code outside this class cannot take or replace this lock and
    /// the same monitor is used for every call on the instance.
    /// </summary>
    private readonly object _lock;
    /// <summary>
    /// Each native entry point is kept as a readonly delegate field, so a handle is fixed for the
    /// lifetime of the instance. In PDFium, the library must be initialized through one of these
    /// two entry points before any other function is called.
    /// </summary>
    private readonly FPDF_InitLibraryWithConfig _FPDF_InitLibraryWithConfig;
    private readonly FPDF_InitLibrary _FPDF_InitLibrary;
    /// <summary>
    /// In PDFium, this call must come after every document, page, bitmap and other handle has been
    /// closed. Calling other functions after it is outside the engine's contract.
    /// </summary>
    private readonly FPDF_DestroyLibrary _FPDF_DestroyLibrary;
    private readonly FPDF_SetSandBoxPolicy _FPDF_SetSandBoxPolicy;
    private readonly FPDF_SetPrintMode _FPDF_SetPrintMode;
    /// <summary>
    /// In PDFium, every document handle returned by these loaders, and by the create, availability
    /// and custom loaders below, must be released with FPDF_CloseDocument exactly once. On failure
    /// a loader returns a null handle, and FPDF_GetLastError then gives the reason.
    /// </summary>
    private readonly FPDF_LoadDocument _FPDF_LoadDocument;
    private readonly FPDF_LoadMemDocument _FPDF_LoadMemDocument;
    /// <summary>
    /// Unlike the loader above, this variant takes a 64-bit size, so buffers larger than an int can
    /// describe can be passed.
    /// </summary>
    private readonly FPDF_LoadMemDocument64 _FPDF_LoadMemDocument64;
    private readonly FPDF_LoadCustomDocument _FPDF_LoadCustomDocument;
    private readonly FPDF_GetFileVersion _FPDF_GetFileVersion;
    private readonly FPDF_GetCatalog _FPDF_GetCatalog;
    private readonly FPDF_GetInfo _FPDF_GetInfo;
    /// <summary>
    /// In PDFium, the value is only meaningful straight after a failed call. Another engine call
    /// made in between can change it, so it must be read before anything else when calls are
    /// serialized.
    /// </summary>
    private readonly FPDF_GetLastError _FPDF_GetLastError;
    private readonly FPDF_GetSecurityHandlerError _FPDF_GetSecurityHandlerError;
    private readonly FPDF_IsOwnerUnlocked _FPDF_IsOwnerUnlocked;
    private readonly FPDF_DocumentHasValidCrossReferenceTable _FPDF_DocumentHasValidCrossReferenceTable;
    private readonly FPDF_GetTrailerEnds _FPDF_GetTrailerEnds;
    private readonly FPDF_GetLastObjNum _FPDF_GetLastObjNum;
    private readonly FPDF_GetIndirectObject _FPDF_GetIndirectObject;
    /// <summary>
    /// In PDFium, objects obtained through FPDF_GetIndirectObject are released through this call
    /// and not closed one by one.
    /// </summary>
    private readonly FPDF_ReleaseObjects _FPDF_ReleaseObjects;
    private readonly FPDF_GetDocPermissions _FPDF_GetDocPermissions;
    private readonly FPDF_GetDocUserPermissions _FPDF_GetDocUserPermissions;
    private readonly FPDF_GetSecurityHandlerRevision _FPDF_GetSecurityHandlerRevision;
    private readonly FPDF_GetEncryptDict _FPDF_GetEncryptDict;
    private readonly FPDF_GetPageCount _FPDF_GetPageCount;
    /// <summary>
    /// In PDFium, a page handle belongs to its document and must be closed with FPDF_ClosePage
    /// before that document is closed.
    /// </summary>
    private readonly FPDF_LoadPage _FPDF_LoadPage;
    private readonly FPDFPage_GetDict _FPDFPage_GetDict;
    private readonly FPDFPage_GetUnresolvedResourceCount _FPDFPage_GetUnresolvedResourceCount;
    private readonly FPDFPage_GetUnresolvedResource _FPDFPage_GetUnresolvedResource;
    private readonly FPDFAnnot_GetDict _FPDFAnnot_GetDict;
    /// <summary>
    /// In PDFium, each float getter and its non-F partner report the same size. The F forms avoid
    /// the rounding of the older double-based calls.
    /// </summary>
    private readonly FPDF_GetPageWidthF _FPDF_GetPageWidthF;
    private readonly FPDF_GetPageWidth _FPDF_GetPageWidth;
    private readonly FPDF_GetPageHeightF _FPDF_GetPageHeightF;
    private readonly FPDF_GetPageHeight _FPDF_GetPageHeight;
    private readonly FPDF_GetPageBoundingBox _FPDF_GetPageBoundingBox;
    private readonly FPDF_GetPageSizeByIndexF _FPDF_GetPageSizeByIndexF;
    private readonly FPDF_GetPageSizeByIndex _FPDF_GetPageSizeByIndex;
    /// <summary>
    /// In PDFium, the bitmap passed to these render calls must stay alive, and must not be
    /// destroyed, until the call returns.
    /// </summary>
    private readonly FPDF_RenderPage _FPDF_RenderPage;
    private readonly FPDF_RenderPageBitmap _FPDF_RenderPageBitmap;
    private readonly FPDF_RenderPageBitmapWithMatrix _FPDF_RenderPageBitmapWithMatrix;
    private readonly FPDF_RenderPageSkia _FPDF_RenderPageSkia;
    /// <summary>
    /// Must run before FPDF_CloseDocument on the owning document, as the page handle belongs to
    /// that document.
    /// </summary>
    private readonly FPDF_ClosePage _FPDF_ClosePage;
    private readonly FPDF_CloseDocument _FPDF_CloseDocument;
    private readonly FPDF_DeviceToPage _FPDF_DeviceToPage;
    private readonly FPDF_PageToDevice _FPDF_PageToDevice;
    /// <summary>
    /// In PDFium, each bitmap created here, and each returned by the image, text and thumbnail
    /// getters below, is owned by the caller and freed with FPDFBitmap_Destroy.
    /// </summary>
    private readonly FPDFBitmap_Create _FPDFBitmap_Create;
    private readonly FPDFBitmap_CreateEx _FPDFBitmap_CreateEx;
    private readonly FPDFBitmap_GetFormat _FPDFBitmap_GetFormat;
    private readonly FPDFBitmap_FillRect _FPDFBitmap_FillRect;
    /// <summary>
    /// In PDFium, the returned pointer lives only as long as the bitmap. Rows are
    /// FPDFBitmap_GetStride bytes apart, which can be more than the width times the bytes per
    /// pixel. For example, a 100-pixel row of 4-byte pixels covers at least 400 bytes.
    /// </summary>
    private readonly FPDFBitmap_GetBuffer _FPDFBitmap_GetBuffer;
    private readonly FPDFBitmap_GetWidth _FPDFBitmap_GetWidth;
    private readonly FPDFBitmap_GetHeight _FPDFBitmap_GetHeight;
    private readonly FPDFBitmap_GetStride _FPDFBitmap_GetStride;
    private readonly FPDFBitmap_Destroy _FPDFBitmap_Destroy;
    private readonly FPDF_VIEWERREF_GetPrintScaling _FPDF_VIEWERREF_GetPrintScaling;
    private readonly FPDF_VIEWERREF_GetNumCopies _FPDF_VIEWERREF_GetNumCopies;
    private readonly FPDF_VIEWERREF_GetPrintPageRange _FPDF_VIEWERREF_GetPrintPageRange;
    private readonly FPDF_VIEWERREF_GetPrintPageRangeCount _FPDF_VIEWERREF_GetPrintPageRangeCount;
    private readonly FPDF_VIEWERREF_GetPrintPageRangeElement _FPDF_VIEWERREF_GetPrintPageRangeElement;
    private readonly FPDF_VIEWERREF_GetDuplex _FPDF_VIEWERREF_GetDuplex;
    private readonly FPDF_VIEWERREF_GetName _FPDF_VIEWERREF_GetName;
    private readonly FPDF_CountNamedDests _FPDF_CountNamedDests;
    private readonly FPDF_GetNamedDestByName _FPDF_GetNamedDestByName;
    private readonly FPDF_GetNamedDest _FPDF_GetNamedDest;
    private readonly FPDF_GetObjNum _FPDF_GetObjNum;
    private readonly FPDF_GetGenNum _FPDF_GetGenNum;
    private readonly FPDF_GetType _FPDF_GetType;
    private readonly FPDF_GetText _FPDF_GetText;
    private readonly FPDF_GetRawText _FPDF_GetRawText;
    private readonly FPDF_GetNumber _FPDF_GetNumber;
    private readonly FPDF_GetInteger _FPDF_GetInteger;
    private readonly FPDF_GetDirect _FPDF_GetDirect;
    private readonly FPDF_IsArray _FPDF_IsArray;
    private readonly FPDF_IsBoolean _FPDF_IsBoolean;
    private readonly FPDF_IsDictionary _FPDF_IsDictionary;
    private readonly FPDF_IsName _FPDF_IsName;
    private readonly FPDF_IsNull _FPDF_IsNull;
    private readonly FPDF_IsNumber _FPDF_IsNumber;
    private readonly FPDF_IsReference _FPDF_IsReference;
    private readonly FPDF_IsStream _FPDF_IsStream;
    private readonly FPDF_IsString _FPDF_IsString;
    private readonly FPDFStream_GetDict _FPDFStream_GetDict;
    private readonly FPDF_GetXFAPacketCount _FPDF_GetXFAPacketCount;
    private readonly FPDF_GetXFAPacketName _FPDF_GetXFAPacketName;
    private readonly FPDF_GetXFAPacketContent _FPDF_GetXFAPacketContent;
    private readonly FPDF_GetRecommendedV8Flags _FPDF_GetRecommendedV8Flags;
    private readonly FPDF_GetArrayBufferAllocatorSharedInstance _FPDF_GetArrayBufferAllocatorSharedInstance;
    /// <summary>
    /// In PDFium, a byte string set up with Init must be released with Clear once it is no longer
    /// needed.
    /// </summary>
    private readonly FPDF_BStr_Init _FPDF_BStr_Init;
    private readonly FPDF_BStr_Set _FPDF_BStr_Set;
    private readonly FPDF_BStr_Clear _FPDF_BStr_Clear;
    private readonly FPDFAnnot_IsSupportedSubtype _FPDFAnnot_IsSupportedSubtype;
    /// <summary>
    /// In PDFium, annotation handles from these create and get calls must be closed with
    /// FPDFPage_CloseAnnot. Removing an annotation by index does not close a handle the caller
    /// already holds.
    /// </summary>
    private readonly FPDFPage_CreateAnnot _FPDFPage_CreateAnnot;
    private readonly FPDFPage_GetAnnotCount _FPDFPage_GetAnnotCount;
    private readonly FPDFPage_GetAnnot _FPDFPage_GetAnnot;
    private readonly FPDFPage_GetAnnotIndex _FPDFPage_GetAnnotIndex;
    private readonly FPDFPage_CloseAnnot _FPDFPage_CloseAnnot;
    private readonly FPDFPage_RemoveAnnot _FPDFPage_RemoveAnnot;
    private readonly FPDFAnnot_GetSubtype _FPDFAnnot_GetSubtype;
    private readonly FPDFAnnot_IsObjectSupportedSubtype _FPDFAnnot_IsObjectSupportedSubtype;
    private readonly FPDFAnnot_UpdateObject _FPDFAnnot_UpdateObject;
    private readonly FPDFAnnot_AddInkStroke _FPDFAnnot_AddInkStroke;
    private readonly FPDFAnnot_RemoveInkList _FPDFAnnot_RemoveInkList;
    private readonly FPDFAnnot_AppendObject _FPDFAnnot_AppendObject;
    private readonly FPDFAnnot_GetObjectCount _FPDFAnnot_GetObjectCount;
    private readonly FPDFAnnot_GetObject _FPDFAnnot_GetObject;
    private readonly FPDFAnnot_RemoveObject _FPDFAnnot_RemoveObject;
    private readonly FPDFAnnot_SetColor _FPDFAnnot_SetColor;
    private readonly FPDFAnnot_GetColor _FPDFAnnot_GetColor;
    private readonly FPDFAnnot_HasAttachmentPoints _FPDFAnnot_HasAttachmentPoints;
    private readonly FPDFAnnot_SetAttachmentPoints _FPDFAnnot_SetAttachmentPoints;
    private readonly FPDFAnnot_AppendAttachmentPoints _FPDFAnnot_AppendAttachmentPoints;
    private readonly FPDFAnnot_CountAttachmentPoints _FPDFAnnot_CountAttachmentPoints;
    private readonly FPDFAnnot_GetAttachmentPoints _FPDFAnnot_GetAttachmentPoints;
    private readonly FPDFAnnot_SetRect _FPDFAnnot_SetRect;
    private readonly FPDFAnnot_GetRect _FPDFAnnot_GetRect;
    private readonly FPDFAnnot_GetVertices _FPDFAnnot_GetVertices;
    private readonly FPDFAnnot_GetInkListCount _FPDFAnnot_GetInkListCount;
    private readonly FPDFAnnot_GetInkListPath _FPDFAnnot_GetInkListPath;
    private readonly FPDFAnnot_GetLine _FPDFAnnot_GetLine;
    private readonly FPDFAnnot_SetBorder _FPDFAnnot_SetBorder;
    private readonly FPDFAnnot_GetBorder _FPDFAnnot_GetBorder;
    private readonly FPDFAnnot_GetFormAdditionalActionJavaScript _FPDFAnnot_GetFormAdditionalActionJavaScript;
    private readonly FPDFAnnot_HasKey _FPDFAnnot_HasKey;
    private readonly FPDFAnnot_GetValueType _FPDFAnnot_GetValueType;
    private readonly FPDFAnnot_SetStringValue _FPDFAnnot_SetStringValue;
    private readonly FPDFAnnot_GetStringValue _FPDFAnnot_GetStringValue;
    private readonly FPDFAnnot_GetNumberValue _FPDFAnnot_GetNumberValue;
    private readonly FPDFAnnot_SetAP _FPDFAnnot_SetAP;
    private readonly FPDFAnnot_GetAP _FPDFAnnot_GetAP;
    private readonly FPDFAnnot_GetLinkedAnnot _FPDFAnnot_GetLinkedAnnot;
    private readonly FPDFAnnot_GetFlags _FPDFAnnot_GetFlags;
    private readonly FPDFAnnot_SetFlags _FPDFAnnot_SetFlags;
    private readonly FPDFAnnot_GetFormFieldFlags _FPDFAnnot_GetFormFieldFlags;
    private readonly FPDFAnnot_SetFormFieldFlags _FPDFAnnot_SetFormFieldFlags;
    private readonly FPDFAnnot_GetFormFieldAtPoint _FPDFAnnot_GetFormFieldAtPoint;
    private readonly FPDFAnnot_GetFormFieldName _FPDFAnnot_GetFormFieldName;
    private readonly FPDFAnnot_GetFormFieldAlternateName _FPDFAnnot_GetFormFieldAlternateName;
    private readonly FPDFAnnot_GetFormFieldType _FPDFAnnot_GetFormFieldType;
    private readonly FPDFAnnot_GetFormFieldValue _FPDFAnnot_GetFormFieldValue;
    private readonly FPDFAnnot_GetOptionCount _FPDFAnnot_GetOptionCount;
    private readonly FPDFAnnot_GetOptionLabel _FPDFAnnot_GetOptionLabel;
    private readonly FPDFAnnot_IsOptionSelected _FPDFAnnot_IsOptionSelected;
    private readonly FPDFAnnot_GetFontSize _FPDFAnnot_GetFontSize;
    private readonly FPDFAnnot_SetFontColor _FPDFAnnot_SetFontColor;
    private readonly FPDFAnnot_GetFontColor _FPDFAnnot_GetFontColor;
    private readonly FPDFAnnot_IsChecked _FPDFAnnot_IsChecked;
    private readonly FPDFAnnot_SetFocusableSubtypes _FPDFAnnot_SetFocusableSubtypes;
    private readonly FPDFAnnot_GetFocusableSubtypesCount _FPDFAnnot_GetFocusableSubtypesCount;
    private readonly FPDFAnnot_GetFocusableSubtypes _FPDFAnnot_GetFocusableSubtypes;
    private readonly FPDFAnnot_GetLink _FPDFAnnot_GetLink;
    private readonly FPDFAnnot_GetFormControlCount _FPDFAnnot_GetFormControlCount;
    private readonly FPDFAnnot_GetFormControlIndex _FPDFAnnot_GetFormControlIndex;
    private readonly FPDFAnnot_GetFormFieldExportValue _FPDFAnnot_GetFormFieldExportValue;
    private readonly FPDFAnnot_SetURI _FPDFAnnot_SetURI;
    private readonly FPDFAnnot_GetFileAttachment _FPDFAnnot_GetFileAttachment;
    private readonly FPDFAnnot_AddFileAttachment _FPDFAnnot_AddFileAttachment;
    /// <summary>
    /// In PDFium, attachment indexes shift down by one after a delete, so deleting while walking
    /// forward skips the entry that moves into the deleted slot.
    /// </summary>
    private readonly FPDFDoc_GetAttachmentCount _FPDFDoc_GetAttachmentCount;
    private readonly FPDFDoc_AddAttachment _FPDFDoc_AddAttachment;
    private readonly FPDFDoc_GetAttachment _FPDFDoc_GetAttachment;
    private readonly FPDFDoc_DeleteAttachment _FPDFDoc_DeleteAttachment;
    private readonly FPDFAttachment_GetName _FPDFAttachment_GetName;
    private readonly FPDFAttachment_HasKey _FPDFAttachment_HasKey;
    private readonly FPDFAttachment_GetValueType _FPDFAttachment_GetValueType;
    private readonly FPDFAttachment_SetStringValue _FPDFAttachment_SetStringValue;
    private readonly FPDFAttachment_GetStringValue _FPDFAttachment_GetStringValue;
    private readonly FPDFAttachment_SetFile _FPDFAttachment_SetFile;
    private readonly FPDFAttachment_GetFile _FPDFAttachment_GetFile;
    private readonly FPDFAttachment_GetSubtype _FPDFAttachment_GetSubtype;
    private readonly FPDFCatalog_IsTagged _FPDFCatalog_IsTagged;
    private readonly FPDFCatalog_SetLanguage _FPDFCatalog_SetLanguage;
    /// <summary>
    /// In PDFium, an availability provider created here is freed with FPDFAvail_Destroy. A document
    /// obtained from it is still closed separately with FPDF_CloseDocument.
    /// </summary>
    private readonly FPDFAvail_Create _FPDFAvail_Create;
    private readonly FPDFAvail_Destroy _FPDFAvail_Destroy;
    private readonly FPDFAvail_IsDocAvail _FPDFAvail_IsDocAvail;
    private readonly FPDFAvail_GetDocument _FPDFAvail_GetDocument;
    private readonly FPDFAvail_GetFirstPageNum _FPDFAvail_GetFirstPageNum;
    private readonly FPDFAvail_IsPageAvail _FPDFAvail_IsPageAvail;
    private readonly FPDFAvail_IsFormAvail _FPDFAvail_IsFormAvail;
    private readonly FPDFAvail_IsLinearized _FPDFAvail_IsLinearized;
    private readonly FPDFBookmark_GetFirstChild _FPDFBookmark_GetFirstChild;
    private readonly FPDFBookmark_GetNextSibling _FPDFBookmark_GetNextSibling;
    private readonly FPDFBookmark_GetTitle _FPDFBookmark_GetTitle;
    private readonly FPDFBookmark_GetCount _FPDFBookmark_GetCount;
    private readonly FPDFBookmark_Find _FPDFBookmark_Find;
    private readonly FPDFBookmark_GetDest _FPDFBookmark_GetDest;
    private readonly FPDFBookmark_GetDestName _FPDFBookmark_GetDestName;
    private readonly FPDFBookmark_GetAction _FPDFBookmark_GetAction;
    private readonly FPDFAction_GetType _FPDFAction_GetType;
    private readonly FPDFAction_GetDest _FPDFAction_GetDest;
    private readonly FPDFAction_GetFilePath _FPDFAction_GetFilePath;
    private readonly FPDFAction_GetURIPath _FPDFAction_GetURIPath;
    private readonly FPDFAction_GetJavaScript _FPDFAction_GetJavaScript;
    private readonly FPDFAction_GetSubActionCount _FPDFAction_GetSubActionCount;
    private readonly FPDFAction_GetSubAction _FPDFAction_GetSubAction;
    private readonly FPDFDest_GetDestPageIndex _FPDFDest_GetDestPageIndex;
    /// <summary>
    /// In PDFium, these create objects with their own object number inside the document. They are
    /// released with FPDF_ReleaseObjects and not through a document close.
    /// </summary>
    private readonly FPDF_NewIndirectNull _FPDF_NewIndirectNull;
    private readonly FPDF_NewIndirectBoolean _FPDF_NewIndirectBoolean;
    private readonly FPDF_NewIndirectInteger _FPDF_NewIndirectInteger;
    private readonly FPDF_NewIndirectFloat _FPDF_NewIndirectFloat;
    private readonly FPDF_NewIndirectName _FPDF_NewIndirectName;
    private readonly FPDF_NewIndirectString _FPDF_NewIndirectString;
    private readonly FPDF_NewIndirectArray _FPDF_NewIndirectArray;
    private readonly FPDF_NewIndirectDictionary _FPDF_NewIndirectDictionary;
    private readonly FPDF_NewIndirectStream _FPDF_NewIndirectStream;
    private readonly FPDFArray_GetSize _FPDFArray_GetSize;
    private readonly FPDFArray_GetValueTypeAt _FPDFArray_GetValueTypeAt;
    private readonly FPDFArray_GetValueAt _FPDFArray_GetValueAt;
    private readonly FPDFArray_GetStringAt _FPDFArray_GetStringAt;
    private readonly FPDFArray_GetByteStringAt _FPDFArray_GetByteStringAt;
    private readonly FPDFArray_GetBooleanAt _FPDFArray_GetBooleanAt;
    private readonly FPDFArray_GetIntegerAt _FPDFArray_GetIntegerAt;
    private readonly FPDFArray_GetFloatAt _FPDFArray_GetFloatAt;
    private readonly FPDFArray_GetDictAt _FPDFArray_GetDictAt;
    private readonly FPDFArray_GetArrayAt _FPDFArray_GetArrayAt;
    private readonly FPDFArray_GetStreamAt _FPDFArray_GetStreamAt;
    private readonly FPDFArray_InsertArrayAt _FPDFArray_InsertArrayAt;
    private readonly FPDFArray_InsertBooleanAt _FPDFArray_InsertBooleanAt;
    private readonly FPDFArray_InsertByteStringAt _FPDFArray_InsertByteStringAt;
    private readonly FPDFArray_InsertDictAt _FPDFArray_InsertDictAt;
    private readonly FPDFArray_InsertFloatAt _FPDFArray_InsertFloatAt;
    private readonly FPDFArray_InsertIntegerAt _FPDFArray_InsertIntegerAt;
    private readonly FPDFArray_InsertNullAt _FPDFArray_InsertNullAt;
    private readonly FPDFArray_InsertStringAt _FPDFArray_InsertStringAt;
    private readonly FPDFArray_InsertIndirectAt _FPDFArray_InsertIndirectAt;
    private readonly FPDFArray_SetArrayAt _FPDFArray_SetArrayAt;
    private readonly FPDFArray_SetBooleanAt _FPDFArray_SetBooleanAt;
    private readonly FPDFArray_SetByteStringAt _FPDFArray_SetByteStringAt;
    private readonly FPDFArray_SetDictAt _FPDFArray_SetDictAt;
    private readonly FPDFArray_SetFloatAt _FPDFArray_SetFloatAt;
    private readonly FPDFArray_SetIntegerAt _FPDFArray_SetIntegerAt;
    private readonly FPDFArray_SetNullAt _FPDFArray_SetNullAt;
    private readonly FPDFArray_SetStringAt _FPDFArray_SetStringAt;
    private readonly FPDFArray_SetIndirectAt _FPDFArray_SetIndirectAt;
    /// <summary>
    /// Deleting shifts every later element down by one, so indexes kept from before the delete then
    /// point one element past the intended one.
    /// </summary>
    private readonly FPDFArray_DeleteAt _FPDFArray_DeleteAt;
    private readonly FPDFArray_Clear _FPDFArray_Clear;
    private readonly FPDFDict_GetSize _FPDFDict_GetSize;
    private readonly FPDFDict_GetKeyAt _FPDFDict_GetKeyAt;
    private readonly FPDFDict_GetValueType _FPDFDict_GetValueType;
    private readonly FPDFDict_GetValue _FPDFDict_GetValue;
    private readonly FPDFDict_GetStringValue _FPDFDict_GetStringValue;
    private readonly FPDFDict_GetByteStringValue _FPDFDict_GetByteStringValue;
    private readonly FPDFDict_GetNameValue _FPDFDict_GetNameValue;
    private readonly FPDFDict_GetBooleanValue _FPDFDict_GetBooleanValue;
    private readonly FPDFDict_GetIntegerValue _FPDFDict_GetIntegerValue;
    private readonly FPDFDict_GetFloatValue _FPDFDict_GetFloatValue;
    private readonly FPDFDict_GetDictValue _FPDFDict_GetDictValue;
    private readonly FPDFDict_GetArrayValue _FPDFDict_GetArrayValue;
    private readonly FPDFDict_GetStreamValue _FPDFDict_GetStreamValue;
    private readonly FPDFDict_SetBooleanValue _FPDFDict_SetBooleanValue;
    private readonly FPDFDict_SetIntegerValue _FPDFDict_SetIntegerValue;
    private readonly FPDFDict_SetFloatValue _FPDFDict_SetFloatValue;
    private readonly FPDFDict_SetDictValue _FPDFDict_SetDictValue;
    private readonly FPDFDict_SetArrayValue _FPDFDict_SetArrayValue;
    private readonly FPDFDict_SetStringValue _FPDFDict_SetStringValue;
    private readonly FPDFDict_SetNameValue _FPDFDict_SetNameValue;
    private readonly FPDFDict_SetNullValue _FPDFDict_SetNullValue;
    private readonly FPDFDict_SetIndirectValue _FPDFDict_SetIndirectValue;
    private readonly FPDFDict_DeleteValue _FPDFDict_DeleteValue;
    private readonly FPDFDest_GetView _FPDFDest_GetView;
    private readonly FPDFDest_GetLocationInPage _FPDFDest_GetLocationInPage;
    private readonly FPDFLink_GetLinkAtPoint _FPDFLink_GetLinkAtPoint;
    private readonly FPDFLink_GetLinkZOrderAtPoint _FPDFLink_GetLinkZOrderAtPoint;
    private readonly FPDFLink_GetDest _FPDFLink_GetDest;
    private readonly FPDFLink_GetAction _FPDFLink_GetAction;
    private readonly FPDFLink_Enumerate _FPDFLink_Enumerate;
    private readonly FPDFLink_GetAnnot _FPDFLink_GetAnnot;
    private readonly FPDFLink_GetAnnotRect _FPDFLink_GetAnnotRect;
    private readonly FPDFLink_CountQuadPoints _FPDFLink_CountQuadPoints;
    private readonly FPDFLink_GetQuadPoints _FPDFLink_GetQuadPoints;
    private readonly FPDF_GetPageAAction _FPDF_GetPageAAction;
    private readonly FPDF_GetFileIdentifier _FPDF_GetFileIdentifier;
    private readonly FPDF_GetMetaText _FPDF_GetMetaText;
    private readonly FPDF_SetMetaText _FPDF_SetMetaText;
    private readonly FPDF_GetPageLabel _FPDF_GetPageLabel;
    /// <summary>
    /// In PDFium, a new document is released like a loaded one, with FPDF_CloseDocument.
    /// </summary>
    private readonly FPDF_CreateNewDocument _FPDF_CreateNewDocument;
    private readonly FPDFPage_New _FPDFPage_New;
    private readonly FPDFPage_Delete _FPDFPage_Delete;
    private readonly FPDF_MovePages _FPDF_MovePages;
    private readonly FPDFPage_GetRotation _FPDFPage_GetRotation;
    private readonly FPDFPage_SetRotation _FPDFPage_SetRotation;
    /// <summary>
    /// In PDFium, inserting hands the page object to the page. An object that was never inserted is
    /// freed with FPDFPageObj_Destroy instead, and an inserted object must not be destroyed by the
    /// caller.
    /// </summary>
    private readonly FPDFPage_InsertObject _FPDFPage_InsertObject;
    private readonly FPDFPage_InsertObjectAtIndex _FPDFPage_InsertObjectAtIndex;
    private readonly FPDFPage_RemoveObject _FPDFPage_RemoveObject;
    private readonly FPDFPage_CountObjects _FPDFPage_CountObjects;
    private readonly FPDFPage_GetObject _FPDFPage_GetObject;
    private readonly FPDFPage_HasTransparency _FPDFPage_HasTransparency;
    /// <summary>
    /// In PDFium, edits to page objects are only written to the page content once this is called.
    /// Saving without it keeps the old content.
    /// </summary>
    private readonly FPDFPage_GenerateContent _FPDFPage_GenerateContent;
    /// <summary>
    /// Only for objects the caller still owns. Calling it on an object that is still held by a page
    /// frees memory the page will go on using.
    /// </summary>
    private readonly FPDFPageObj_Destroy _FPDFPageObj_Destroy;
    private readonly FPDFPageObj_HasTransparency _FPDFPageObj_HasTransparency;
    private readonly FPDFPageObj_GetType _FPDFPageObj_GetType;
    private readonly FPDFPageObj_GetResourceName _FPDFPageObj_GetResourceName;
    private readonly FPDFPageObj_GetIsActive _FPDFPageObj_GetIsActive;
    private readonly FPDFPageObj_SetIsActive _FPDFPageObj_SetIsActive;
    private readonly FPDFPageObj_Transform _FPDFPageObj_Transform;
    private readonly FPDFPageObj_TransformF _FPDFPageObj_TransformF;
    private readonly FPDFPageObj_GetMatrix _FPDFPageObj_GetMatrix;
    private readonly FPDFPageObj_SetMatrix _FPDFPageObj_SetMatrix;
    private readonly FPDFPage_TransformAnnots _FPDFPage_TransformAnnots;
    private readonly FPDFPageObj_NewImageObj _FPDFPageObj_NewImageObj;
    private readonly FPDFPageObj_GetMarkedContentID _FPDFPageObj_GetMarkedContentID;
    private readonly FPDFPageObj_CountMarks _FPDFPageObj_CountMarks;
    private readonly FPDFPageObj_GetMark _FPDFPageObj_GetMark;
    private readonly FPDFPageObj_AddMark _FPDFPageObj_AddMark;
    private readonly FPDFPageObj_RemoveMark _FPDFPageObj_RemoveMark;
    private readonly FPDFPageObjMark_GetName _FPDFPageObjMark_GetName;
    private readonly FPDFPageObjMark_CountParams _FPDFPageObjMark_CountParams;
    private readonly FPDFPageObjMark_GetParamKey _FPDFPageObjMark_GetParamKey;
    private readonly FPDFPageObjMark_GetParamValueType _FPDFPageObjMark_GetParamValueType;
    private readonly FPDFPageObjMark_GetParamIntValue _FPDFPageObjMark_GetParamIntValue;
    private readonly FPDFPageObjMark_GetParamStringValue _FPDFPageObjMark_GetParamStringValue;
    private readonly FPDFPageObjMark_GetParamBlobValue _FPDFPageObjMark_GetParamBlobValue;
    private readonly FPDFPageObjMark_SetIntParam _FPDFPageObjMark_SetIntParam;
    private readonly FPDFPageObjMark_SetStringParam _FPDFPageObjMark_SetStringParam;
    private readonly FPDFPageObjMark_SetBlobParam _FPDFPageObjMark_SetBlobParam;
    private readonly FPDFPageObjMark_RemoveParam _FPDFPageObjMark_RemoveParam;
    private readonly FPDFImageObj_LoadJpegFile _FPDFImageObj_LoadJpegFile;
    private readonly FPDFImageObj_LoadJpegFileInline _FPDFImageObj_LoadJpegFileInline;
    private readonly FPDFImageObj_SetMatrix _FPDFImageObj_SetMatrix;
    private readonly FPDFImageObj_SetBitmap _FPDFImageObj_SetBitmap;
    private readonly FPDFImageObj_GetBitmap _FPDFImageObj_GetBitmap;
    private readonly FPDFImageObj_GetRenderedBitmap _FPDFImageObj_GetRenderedBitmap;
    private readonly FPDFImageObj_GetImageDataDecoded _FPDFImageObj_GetImageDataDecoded;
    private readonly FPDFImageObj_GetImageDataRaw _FPDFImageObj_GetImageDataRaw;
    private readonly FPDFImageObj_GetImageFilterCount _FPDFImageObj_GetImageFilterCount;
    private readonly FPDFImageObj_GetImageFilter _FPDFImageObj_GetImageFilter;
    private readonly FPDFImageObj_GetImageMetadata _FPDFImageObj_GetImageMetadata;
    private readonly FPDFImageObj_GetImagePixelSize _FPDFImageObj_GetImagePixelSize;
    private readonly FPDFImageObj_GetIccProfileDataDecoded _FPDFImageObj_GetIccProfileDataDecoded;
    private readonly FPDFPageObj_CreateNewPath _FPDFPageObj_CreateNewPath;
    private readonly FPDFPageObj_CreateNewRect _FPDFPageObj_CreateNewRect;
    private readonly FPDFPageObj_GetBounds _FPDFPageObj_GetBounds;
    private readonly FPDFPageObj_GetRotatedBounds _FPDFPageObj_GetRotatedBounds;
    private readonly FPDFPageObj_SetBlendMode _FPDFPageObj_SetBlendMode;
    private readonly FPDFPageObj_SetStrokeColor _FPDFPageObj_SetStrokeColor;
    private readonly FPDFPageObj_GetStrokeColor _FPDFPageObj_GetStrokeColor;
    private readonly FPDFPageObj_SetStrokeWidth _FPDFPageObj_SetStrokeWidth;
    private readonly FPDFPageObj_GetStrokeWidth _FPDFPageObj_GetStrokeWidth;
    private readonly FPDFPageObj_GetLineJoin _FPDFPageObj_GetLineJoin;
    private readonly FPDFPageObj_SetLineJoin _FPDFPageObj_SetLineJoin;
    private readonly FPDFPageObj_GetLineCap _FPDFPageObj_GetLineCap;
    private readonly FPDFPageObj_SetLineCap _FPDFPageObj_SetLineCap;
    private readonly FPDFPageObj_SetFillColor _FPDFPageObj_SetFillColor;
    private readonly FPDFPageObj_GetFillColor _FPDFPageObj_GetFillColor;
    private readonly FPDFPageObj_GetDashPhase _FPDFPageObj_GetDashPhase;
    private readonly FPDFPageObj_SetDashPhase _FPDFPageObj_SetDashPhase;
    private readonly FPDFPageObj_GetDashCount _FPDFPageObj_GetDashCount;
    private readonly FPDFPageObj_GetDashArray _FPDFPageObj_GetDashArray;
    private readonly FPDFPageObj_SetDashArray _FPDFPageObj_SetDashArray;
    private readonly FPDFPath_CountSegments _FPDFPath_CountSegments;
    private readonly FPDFPath_GetPathSegment _FPDFPath_GetPathSegment;
    private readonly FPDFPathSegment_GetPoint _FPDFPathSegment_GetPoint;
    private readonly FPDFPathSegment_GetType _FPDFPathSegment_GetType;
    private readonly FPDFPathSegment_GetClose _FPDFPathSegment_GetClose;
    private readonly FPDFPath_MoveTo _FPDFPath_MoveTo;
    private readonly FPDFPath_LineTo _FPDFPath_LineTo;
    private readonly FPDFPath_BezierTo _FPDFPath_BezierTo;
    private readonly FPDFPath_Close _FPDFPath_Close;
    private readonly FPDFPath_SetDrawMode _FPDFPath_SetDrawMode;
    private readonly FPDFPath_GetDrawMode _FPDFPath_GetDrawMode;
    private readonly FPDFPageObj_NewTextObj _FPDFPageObj_NewTextObj;
    private readonly FPDFText_SetText _FPDFText_SetText;
    private readonly FPDFText_SetCharcodes _FPDFText_SetCharcodes;
    /// <summary>
    /// In PDFium, fonts loaded through these calls are released with FPDFFont_Close after the text
    /// objects that use them no longer need the handle.
    /// </summary>
    private readonly FPDFText_LoadFont _FPDFText_LoadFont;
    private readonly FPDFText_LoadStandardFont _FPDFText_LoadStandardFont;
    private readonly FPDFText_LoadCidType2Font _FPDFText_LoadCidType2Font;
    private readonly FPDFTextObj_GetFontSize _FPDFTextObj_GetFontSize;
    private readonly FPDFFont_Close _FPDFFont_Close;
    private readonly FPDFPageObj_CreateTextObj _FPDFPageObj_CreateTextObj;
    private readonly FPDFTextObj_GetTextRenderMode _FPDFTextObj_GetTextRenderMode;
    private readonly FPDFTextObj_SetTextRenderMode _FPDFTextObj_SetTextRenderMode;
    private readonly FPDFTextObj_GetText _FPDFTextObj_GetText;
    private readonly FPDFTextObj_GetRenderedBitmap _FPDFTextObj_GetRenderedBitmap;
    private readonly FPDFTextObj_GetFont _FPDFTextObj_GetFont;
    private readonly FPDFFont_GetDict _FPDFFont_GetDict;
    private readonly FPDFFont_GetBaseFontName _FPDFFont_GetBaseFontName;
    private readonly FPDFFont_GetFamilyName _FPDFFont_GetFamilyName;
    private readonly FPDFFont_GetFontData _FPDFFont_GetFontData;
    private readonly FPDFFont_GetIsEmbedded _FPDFFont_GetIsEmbedded;
    private readonly FPDFFont_GetFlags _FPDFFont_GetFlags;
    private readonly FPDFFont_GetWeight _FPDFFont_GetWeight;
    private readonly FPDFFont_GetItalicAngle _FPDFFont_GetItalicAngle;
    private readonly FPDFFont_GetAscent _FPDFFont_GetAscent;
    private readonly FPDFFont_GetDescent _FPDFFont_GetDescent;
    private readonly FPDFFont_GetGlyphWidth _FPDFFont_GetGlyphWidth;
    private readonly FPDFFont_GetGlyphPath _FPDFFont_GetGlyphPath;
    private readonly FPDFGlyphPath_CountGlyphSegments _FPDFGlyphPath_CountGlyphSegments;
    private readonly FPDFGlyphPath_GetGlyphPathSegment _FPDFGlyphPath_GetGlyphPathSegment;
    private readonly FPDFFormObj_CountObjects _FPDFFormObj_CountObjects;
    private readonly FPDFFormObj_GetObject _FPDFFormObj_GetObject;
    private readonly FPDFFormObj_RemoveObject _FPDFFormObj_RemoveObject;
    private readonly FSDK_SetUnSpObjProcessHandler _FSDK_SetUnSpObjProcessHandler;
    private readonly FSDK_SetTimeFunction _FSDK_SetTimeFunction;
    private readonly FSDK_SetLocaltimeFunction _FSDK_SetLocaltimeFunction;
    private readonly FPDFDoc_GetPageMode _FPDFDoc_GetPageMode;
    private readonly FPDFPage_Flatten _FPDFPage_Flatten;
    /// <summary>
    /// In PDFium, a form environment is released with FPDFDOC_ExitFormFillEnvironment, and this
    /// must happen before the document is closed. FORM_OnAfterLoadPage and FORM_OnBeforeClosePage
    /// bracket the use of each page with that environment.
    /// </summary>
    private readonly FPDFDOC_InitFormFillEnvironment _FPDFDOC_InitFormFillEnvironment;
    private readonly FPDFDOC_ExitFormFillEnvironment _FPDFDOC_ExitFormFillEnvironment;
    private readonly FORM_OnAfterLoadPage _FORM_OnAfterLoadPage;
    private readonly FORM_OnBeforeClosePage _FORM_OnBeforeClosePage;
    private readonly FORM_DoDocumentJSAction _FORM_DoDocumentJSAction;
    private readonly FORM_DoDocumentOpenAction _FORM_DoDocumentOpenAction;
    private readonly FORM_DoDocumentAAction _FORM_DoDocumentAAction;
    private readonly FORM_DoPageAAction _FORM_DoPageAAction;
    private readonly FORM_OnMouseMove _FORM_OnMouseMove;
    private readonly FORM_OnMouseWheel _FORM_OnMouseWheel;
    private readonly FORM_OnFocus _FORM_OnFocus;
    private readonly FORM_OnLButtonDown _FORM_OnLButtonDown;
    private readonly FORM_OnRButtonDown _FORM_OnRButtonDown;
    private readonly FORM_OnLButtonUp _FORM_OnLButtonUp;
    private readonly FORM_OnRButtonUp _FORM_OnRButtonUp;
    private readonly FORM_OnLButtonDoubleClick _FORM_OnLButtonDoubleClick;
    private readonly FORM_OnKeyDown _FORM_OnKeyDown;
    private readonly FORM_OnKeyUp _FORM_OnKeyUp;
    private readonly FORM_OnChar _FORM_OnChar;
    private readonly FORM_GetFocusedText _FORM_GetFocusedText;
    private readonly FORM_GetSelectedText _FORM_GetSelectedText;
    private readonly FORM_ReplaceAndKeepSelection _FORM_ReplaceAndKeepSelection;
    private readonly FORM_ReplaceSelection _FORM_ReplaceSelection;
    private readonly FORM_SelectAllText _FORM_SelectAllText;
    private readonly FORM_CanUndo _FORM_CanUndo;
    private readonly FORM_CanRedo _FORM_CanRedo;
    private readonly FORM_Undo _FORM_Undo;
    private readonly FORM_Redo _FORM_Redo;
    private readonly FORM_ForceToKillFocus _FORM_ForceToKillFocus;
    private readonly FORM_GetFocusedAnnot _FORM_GetFocusedAnnot;
    private readonly FORM_SetFocusedAnnot _FORM_SetFocusedAnnot;
    private readonly FPDFPage_HasFormFieldAtPoint _FPDFPage_HasFormFieldAtPoint;
    private readonly FPDFPage_FormFieldZOrderAtPoint _FPDFPage_FormFieldZOrderAtPoint;
    private readonly FPDF_SetFormFieldHighlightColor _FPDF_SetFormFieldHighlightColor;
    private readonly FPDF_SetFormFieldHighlightAlpha _FPDF_SetFormFieldHighlightAlpha;
    private readonly FPDF_RemoveFormFieldHighlight _FPDF_RemoveFormFieldHighlight;
    private readonly FPDF_FFLDraw _FPDF_FFLDraw;
    private readonly FPDF_FFLDrawSkia _FPDF_FFLDrawSkia;
    private readonly FPDF_GetFormType _FPDF_GetFormType;
    private readonly FORM_SetIndexSelected _FORM_SetIndexSelected;
    private readonly FORM_IsIndexSelected _FORM_IsIndexSelected;
    private readonly FPDF_LoadXFA _FPDF_LoadXFA;
    private readonly FPDFDoc_GetJavaScriptActionCount _FPDFDoc_GetJavaScriptActionCount;
    private readonly FPDFDoc_GetJavaScriptAction _FPDFDoc_GetJavaScriptAction;
    /// <summary>
    /// In PDFium, each action returned by FPDFDoc_GetJavaScriptAction is released through this
    /// call.
    /// </summary>
    private readonly FPDFDoc_CloseJavaScriptAction _FPDFDoc_CloseJavaScriptAction;
    private readonly FPDFJavaScriptAction_GetName _FPDFJavaScriptAction_GetName;
    private readonly FPDFJavaScriptAction_GetScript _FPDFJavaScriptAction_GetScript;
    private readonly FPDF_ImportPagesByIndex _FPDF_ImportPagesByIndex;
    private readonly FPDF_ImportPages _FPDF_ImportPages;
    private readonly FPDF_ImportNPagesToOne _FPDF_ImportNPagesToOne;
    private readonly FPDF_NewXObjectFromPage _FPDF_NewXObjectFromPage;
    /// <summary>
    /// In PDFium, an XObject made from a page is freed here. Form objects created from it through
    /// FPDF_NewFormObjectFromXObject are then handled like any other page object.
    /// </summary>
    private readonly FPDF_CloseXObject _FPDF_CloseXObject;
    private readonly FPDF_NewFormObjectFromXObject _FPDF_NewFormObjectFromXObject;
    private readonly FPDF_CopyViewerPreferences _FPDF_CopyViewerPreferences;
    /// <summary>
    /// In PDFium, a progressive render begun through either Start call is resumed with
    /// FPDF_RenderPage_Continue until it completes, and is always ended with FPDF_RenderPage_Close.
    /// </summary>
    private readonly FPDF_RenderPageBitmapWithColorScheme_Start _FPDF_RenderPageBitmapWithColorScheme_Start;
    private readonly FPDF_RenderPageBitmap_Start _FPDF_RenderPageBitmap_Start;
    private readonly FPDF_RenderPage_Continue _FPDF_RenderPage_Continue;
    private readonly FPDF_RenderPage_Close _FPDF_RenderPage_Close;
    /// <summary>
    /// In PDFium, these calls write through a caller-supplied writer callback. The delegate behind
    /// that callback must not be collected by the runtime while the save is running.
    /// </summary>
    private readonly FPDF_SaveAsCopy _FPDF_SaveAsCopy;
    private readonly FPDF_SaveWithVersion _FPDF_SaveWithVersion;
    private readonly FPDFText_GetCharIndexFromTextIndex _FPDFText_GetCharIndexFromTextIndex;
    private readonly FPDFText_GetTextIndexFromCharIndex _FPDFText_GetTextIndexFromCharIndex;
    private readonly FPDF_GetSignatureCount _FPDF_GetSignatureCount;
    private readonly FPDF_GetSignatureObject _FPDF_GetSignatureObject;
    private readonly FPDFSignatureObj_GetContents _FPDFSignatureObj_GetContents;
    private readonly FPDFSignatureObj_GetByteRange _FPDFSignatureObj_GetByteRange;
    private readonly FPDFSignatureObj_GetCert _FPDFSignatureObj_GetCert;
    private readonly FPDFSignatureObj_GetSubFilter _FPDFSignatureObj_GetSubFilter;
    private readonly FPDFSignatureObj_GetReason _FPDFSignatureObj_GetReason;
    private readonly FPDFSignatureObj_GetTime _FPDFSignatureObj_GetTime;
    private readonly FPDFSignatureObj_GetDocMDPPermission _FPDFSignatureObj_GetDocMDPPermission;
    /// <summary>
    /// In PDFium, a structure tree is released with FPDF_StructTree_Close. Element handles taken
    /// from it are only valid until then.
    /// </summary>
    private readonly FPDF_StructTree_GetForPage _FPDF_StructTree_GetForPage;
    private readonly FPDF_StructTree_Close _FPDF_StructTree_Close;
    private readonly FPDF_StructTree_CountChildren _FPDF_StructTree_CountChildren;
    private readonly FPDF_StructTree_GetChildAtIndex _FPDF_StructTree_GetChildAtIndex;
    private readonly FPDF_StructElement_GetAltText _FPDF_StructElement_GetAltText;
    private readonly FPDF_StructElement_GetActualText _FPDF_StructElement_GetActualText;
    private readonly FPDF_StructElement_GetID _FPDF_StructElement_GetID;
    private readonly FPDF_StructElement_GetLang _FPDF_StructElement_GetLang;
    private readonly FPDF_StructElement_GetStringAttribute _FPDF_StructElement_GetStringAttribute;
    private readonly FPDF_StructElement_GetMarkedContentID _FPDF_StructElement_GetMarkedContentID;
    private readonly FPDF_StructElement_GetType _FPDF_StructElement_GetType;
    private readonly FPDF_StructElement_GetObjType _FPDF_StructElement_GetObjType;
    private readonly FPDF_StructElement_GetTitle _FPDF_StructElement_GetTitle;
    private readonly FPDF_StructElement_CountChildren _FPDF_StructElement_CountChildren;
    private readonly FPDF_StructElement_GetChildAtIndex _FPDF_StructElement_GetChildAtIndex;
    private readonly FPDF_StructElement_GetChildMarkedContentID _FPDF_StructElement_GetChildMarkedContentID;
    private readonly FPDF_StructElement_GetParent _FPDF_StructElement_GetParent;
    private readonly FPDF_StructElement_GetAttributeCount _FPDF_StructElement_GetAttributeCount;
    private readonly FPDF_StructElement_GetAttributeAtIndex _FPDF_StructElement_GetAttributeAtIndex;
    private readonly FPDF_StructElement_Attr_GetCount _FPDF_StructElement_Attr_GetCount;
    private readonly FPDF_StructElement_Attr_GetName _FPDF_StructElement_Attr_GetName;
    private readonly FPDF_StructElement_Attr_GetValue _FPDF_StructElement_Attr_GetValue;
    private readonly FPDF_StructElement_Attr_GetType _FPDF_StructElement_Attr_GetType;
    private readonly FPDF_StructElement_Attr_GetBooleanValue _FPDF_StructElement_Attr_GetBooleanValue;
    private readonly FPDF_StructElement_Attr_GetNumberValue _FPDF_StructElement_Attr_GetNumberValue;
    private readonly FPDF_StructElement_Attr_GetStringValue _FPDF_StructElement_Attr_GetStringValue;
    private readonly FPDF_StructElement_Attr_GetBlobValue _FPDF_StructElement_Attr_GetBlobValue;
    private readonly FPDF_StructElement_GetMarkedContentIdCount _FPDF_StructElement_GetMarkedContentIdCount;
    private readonly FPDF_StructElement_GetMarkedContentIdAtIndex _FPDF_StructElement_GetMarkedContentIdAtIndex;
    private readonly FPDF_GetDefaultTTFMap _FPDF_GetDefaultTTFMap;
    private readonly FPDF_GetDefaultTTFMapCount _FPDF_GetDefaultTTFMapCount;
    private readonly FPDF_GetDefaultTTFMapEntry _FPDF_GetDefaultTTFMapEntry;
    private readonly FPDF_AddInstalledFont _FPDF_AddInstalledFont;
    private readonly FPDF_SetSystemFontInfo _FPDF_SetSystemFontInfo;
    /// <summary>
    /// In PDFium, the object returned here is freed with FPDF_FreeDefaultSystemFontInfo.
    /// </summary>
    private readonly FPDF_GetDefaultSystemFontInfo _FPDF_GetDefaultSystemFontInfo;
    private readonly FPDF_FreeDefaultSystemFontInfo _FPDF_FreeDefaultSystemFontInfo;
    /// <summary>
    /// In PDFium, a text page is released with FPDFText_ClosePage before its page is closed. Search
    /// handles from FPDFText_FindStart are closed with FPDFText_FindClose, and web link handles
    /// with FPDFLink_CloseWebLinks, before the text page is closed.
    /// </summary>
    private readonly FPDFText_LoadPage _FPDFText_LoadPage;
    private readonly FPDFText_ClosePage _FPDFText_ClosePage;
    private readonly FPDFText_CountChars _FPDFText_CountChars;
    /// <summary>
    /// In PDFium, character indexes run from 0 to FPDFText_CountChars minus 1. Indexes outside that
    /// range produce a failure value and not an exception.
    /// </summary>
    private readonly FPDFText_GetUnicode _FPDFText_GetUnicode;
    private readonly FPDFText_GetTextObject _FPDFText_GetTextObect;
    private readonly FPDFText_IsGenerated _FPDFText_IsGenerated;
    private readonly FPDFText_IsHyphen _FPDFText_IsHyphen;
    private readonly FPDFText_HasUnicodeMapError _FPDFText_HasUnicodeMapError;
    private readonly FPDFText_GetFontSize _FPDFText_GetFontSize;
    private readonly FPDFText_GetFontInfo _FPDFText_GetFontInfo;
    private readonly FPDFText_GetFontWeight _FPDFText_GetFontWeight;
    private readonly FPDFText_GetFillColor _FPDFText_GetFillColor;
    private readonly FPDFText_GetStrokeColor _FPDFText_GetStrokeColor;
    private readonly FPDFText_GetCharAngle _FPDFText_GetCharAngle;
    private readonly FPDFText_GetCharBox _FPDFText_GetCharBox;
    private readonly FPDFText_GetLooseCharBox _FPDFText_GetLooseCharBox;
    private readonly FPDFText_GetMatrix _FPDFText_GetMatrix;
    private readonly FPDFText_GetCharOrigin _FPDFText_GetCharOrigin;
    private readonly FPDFText_GetCharIndexAtPos _FPDFText_GetCharIndexAtPos;
    /// <summary>
    /// In PDFium, text lengths here count UTF-16 code units, and the buffer needs room for a
    /// terminating zero. For example, 10 characters need 11 code units, or 22 bytes.
    /// </summary>
    private readonly FPDFText_GetText _FPDFText_GetText;
    private readonly FPDFText_CountRects _FPDFText_CountRects;
    private readonly FPDFText_GetRect _FPDFText_GetRect;
    private readonly FPDFText_GetBoundedText _FPDFText_GetBoundedText;
    private readonly FPDFText_FindStart _FPDFText_FindStart;
    private readonly FPDFText_FindNext _FPDFText_FindNext;
    private readonly FPDFText_FindPrev _FPDFText_FindPrev;
    private readonly FPDFText_GetSchResultIndex _FPDFText_GetSchResultIndex;
    private readonly FPDFText_GetSchCount _FPDFText_GetSchCount;
    private readonly FPDFText_FindClose _FPDFText_FindClose;
    private readonly FPDFLink_LoadWebLinks _FPDFLink_LoadWebLinks;
    private readonly FPDFLink_CountWebLinks _FPDFLink_CountWebLinks;
    private readonly FPDFLink_GetURL _FPDFLink_GetURL;
    private readonly FPDFLink_CountRects _FPDFLink_CountRects;
    private readonly FPDFLink_GetRect _FPDFLink_GetRect;
    private readonly FPDFLink_GetTextRange _FPDFLink_GetTextRange;
    private readonly FPDFLink_CloseWebLinks _FPDFLink_CloseWebLinks;
    private readonly FPDFPage_GetDecodedThumbnailData _FPDFPage_GetDecodedThumbnailData;
    private readonly FPDFPage_GetRawThumbnailData _FPDFPage_GetRawThumbnailData;
    private readonly FPDFPage_GetThumbnailAsBitmap _FPDFPage_GetThumbnailAsBitmap;
    private readonly FPDFPage_SetMediaBox _FPDFPage_SetMediaBox;
    private readonly FPDFPage_SetCropBox _FPDFPage_SetCropBox;
    private readonly FPDFPage_SetBleedBox _FPDFPage_SetBleedBox;
    private readonly FPDFPage_SetTrimBox _FPDFPage_SetTrimBox;
    private readonly FPDFPage_SetArtBox _FPDFPage_SetArtBox;
    private readonly FPDFPage_GetMediaBox _FPDFPage_GetMediaBox;
    private readonly FPDFPage_GetCropBox _FPDFPage_GetCropBox;
    private readonly FPDFPage_GetBleedBox _FPDFPage_GetBleedBox;
    private readonly FPDFPage_GetTrimBox _FPDFPage_GetTrimBox;
    private readonly FPDFPage_GetArtBox _FPDFPage_GetArtBox;
    private readonly FPDFPage_TransFormWithClip _FPDFPage_TransFormWithClip;
    private readonly FPDFPageObj_TransformClipPath _FPDFPageObj_TransformClipPath;
    private readonly FPDFPageObj_GetClipPath _FPDFPageObj_GetClipPath;
    private readonly FPDFClipPath_CountPaths _FPDFClipPath_CountPaths;
    private readonly FPDFClipPath_CountPathSegments _FPDFClipPath_CountPathSegments;
    private readonly FPDFClipPath_GetPathSegment _FPDFClipPath_GetPathSegment;
    /// <summary>
    /// In PDFium, a clip path made here is freed with FPDF_DestroyClipPath after
    /// FPDFPage_InsertClipPath has applied it to the page.
    /// </summary>
    private readonly FPDF_CreateClipPath _FPDF_CreateClipPath;
    private readonly FPDF_DestroyClipPath _FPDF_DestroyClipPath;
    private readonly FPDFPage_InsertClipPath _FPDFPage_InsertClipPath;

}
