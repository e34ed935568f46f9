/*
 * Declares the delegate types that managed code uses to call exported PDFium functions through
 * native function pointers, all with the Cdecl calling convention. Each signature decides how
 * arguments cross into native code. Handles, raw buffers and most sizes travel as pointer-sized
 * IntPtr values. Strings are copied to UTF-16 or ANSI/UTF-8 according to their MarshalAs
 * attribute, and ref parameters become pointers through which native code writes results back. The
 * declarations keep no state of their own; a delegate of one of these types can only be invoked
 * after it wraps a native function pointer with a matching signature.
 */
using System;
using System.Runtime.InteropServices;
using static Zalvavia.PDFiumCore.PdfiumLib.Native;
namespace Zalvavia.PDFiumCore;

public partial class PdfiumLib {
	public static partial class Native {
		/// <summary>
		/// The bool return has no MarshalAs, so default delegate marshalling reads a 4-byte BOOL
		/// where any nonzero value becomes true. The index is an IntPtr, so a caller passes a
		/// pointer-sized integer such as new IntPtr(3), not an int.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFArray_SetIndirectAt(IntPtr arry, IntPtr index, IntPtr document, IntPtr value);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFArray_SetIntegerAt(IntPtr arry, IntPtr index, int value);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFArray_SetNullAt(IntPtr arry, IntPtr index);
		/// <summary>
		/// LPWStr copies the managed string into a temporary null-terminated UTF-16 buffer. That
		/// buffer is valid only while the call runs, and a null string is passed as a null pointer.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFArray_SetStringAt(IntPtr arry, IntPtr index, [MarshalAs(UnmanagedType.LPWStr)] string value);
		/// <summary>
		/// The buffer is a raw pointer that the marshaller neither allocates nor sizes, so the
		/// caller supplies memory of at least buflen bytes. Because out_buflen is passed by ref,
		/// the value native code writes into it is copied back into the caller's variable.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFAttachment_GetFile(IntPtr attachment, IntPtr buffer, IntPtr buflen, ref IntPtr out_buflen);
		/// <summary>
		/// The pointer-sized return value holds a count. Reading it with ToInt64 is safer than
		/// ToInt32, which throws OverflowException on a 64-bit process if the value does not fit in
		/// an int.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFAttachment_GetName(IntPtr attachment, IntPtr buffer, IntPtr buflen);
		/// <summary>
		/// Here the key is an IntPtr rather than a string, so the caller converts the key to
		/// unmanaged memory itself, for example with Marshal.StringToHGlobalAnsi, and frees it
		/// after the call. The FPDFDict delegates instead take a marshalled string.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFAttachment_GetStringValue(IntPtr attachment, IntPtr key, IntPtr buffer, IntPtr buflen);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFAttachment_GetSubtype(IntPtr attachment, IntPtr buffer, IntPtr buflen);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFAttachment_GetValueType(IntPtr attachment, IntPtr key);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFAttachment_HasKey(IntPtr attachment, IntPtr key);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFAttachment_SetFile(IntPtr attachment, IntPtr document, IntPtr contents, IntPtr len);
		/// <summary>
		/// The key is a caller-marshalled pointer, while the value is a string copied as UTF-16, so
		/// the two arguments are prepared in different ways.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFAttachment_SetStringValue(IntPtr attachment, IntPtr key, [MarshalAs(UnmanagedType.LPWStr)] string value);
		/// <summary>
		/// Both arguments are raw pointers to caller-built structures. Allocating, pinning and
		/// freeing that memory, and keeping any delegates stored in it reachable, is left entirely
		/// to the caller.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFAvail_Create(IntPtr file_avail, IntPtr file);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFAvail_Destroy(IntPtr avail);
		/// <summary>
		/// LPStr encodes the password as ANSI on Windows and as UTF-8 on other platforms under .NET
		/// Core. Passing null sends a null pointer.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFAvail_GetDocument(IntPtr avail, [MarshalAs(UnmanagedType.LPStr)] string password);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFAvail_GetFirstPageNum(IntPtr doc);
		/// <summary>
		/// The hints argument is an unmarshalled pointer, and the int result is returned unchanged
		/// for the caller to interpret.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFAvail_IsDocAvail(IntPtr avail, IntPtr hints);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFAvail_IsFormAvail(IntPtr avail, IntPtr hints);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFAvail_IsLinearized(IntPtr avail);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFAvail_IsPageAvail(IntPtr avail, int page_index, IntPtr hints);
		/// <summary>
		/// The explicit Bool attribute sends alpha as a 4-byte value, the same as the default for
		/// delegate parameters.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFBitmap_Create(int width, int height, [MarshalAs(UnmanagedType.Bool)] bool alpha);
		/// <summary>
		/// The stride is the byte length of one row. For a 4-byte-per-pixel layout 200 pixels wide,
		/// it is 800, so a buffer passed as first_scan for 100 rows needs 800 × 100 = 80,000 bytes.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr first_scan, int stride);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFBitmap_Destroy(IntPtr bitmap);
		/// <summary>
		/// The colour is passed as a pointer-sized integer, so the caller wraps the colour value in
		/// an IntPtr.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, IntPtr color);
		/// <summary>
		/// Only a raw address comes back. To reach pixel (x, y) in a 4-byte format with stride 800,
		/// add y × 800 + x × 4; for x = 5 and y = 3 that is 2,400 + 20 = 2,420 bytes.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFBitmap_GetBuffer(IntPtr bitmap);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFBitmap_GetFormat(IntPtr bitmap);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFBitmap_GetHeight(IntPtr bitmap);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFBitmap_GetStride(IntPtr bitmap);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFBitmap_GetWidth(IntPtr bitmap);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFBookmark_Find(IntPtr document, [MarshalAs(UnmanagedType.LPWStr)] string title);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFBookmark_GetAction(IntPtr bookmark);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFBookmark_GetCount(IntPtr bookmark);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFBookmark_GetDest(IntPtr document, IntPtr bookmark);
		/// <summary>
		/// The buffer and length follow the same raw-pointer pattern, with the length as a
		/// pointer-sized integer and the result returned as an IntPtr count.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFBookmark_GetDestName(IntPtr document, IntPtr bookmark, IntPtr buffer, IntPtr length);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFBookmark_GetFirstChild(IntPtr document, IntPtr bookmark);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFBookmark_GetNextSibling(IntPtr document, IntPtr bookmark);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFBookmark_GetTitle(IntPtr bookmark, IntPtr buffer, IntPtr buflen);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFCatalog_IsTagged(IntPtr document);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFCatalog_SetLanguage(IntPtr document, [MarshalAs(UnmanagedType.LPStr)] string language);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFClipPath_CountPathSegments(IntPtr clip_path, int path_index);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFClipPath_CountPaths(IntPtr clip_path);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFClipPath_GetPathSegment(IntPtr clip_path, int path_index, int segment_index);
		/// <summary>
		/// The argument is the handle returned by FPDFDOC_InitFormFillEnvironment below, so the two
		/// calls are used as a pair.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFDOC_ExitFormFillEnvironment(IntPtr hHandle);
		/// <summary>
		/// formInfo is a raw pointer, so the structure it points to is laid out, filled and kept
		/// alive by the caller. The marshaller does none of that work.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFDOC_InitFormFillEnvironment(IntPtr document, IntPtr formInfo);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFDest_GetDestPageIndex(IntPtr document, IntPtr dest);
		/// <summary>
		/// Each ref bool is marshalled as a 4-byte BOOL that is copied in before the call and back
		/// out after it. The three ref floats are likewise written back into the caller's
		/// variables.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFDest_GetLocationInPage(IntPtr dest, ref bool hasXVal, ref bool hasYVal, ref bool hasZoomVal, ref float x, ref float y, ref float zoom);
		/// <summary>
		/// pNumParams is written back by ref, but pParams is an unmarshalled pointer, so the caller
		/// allocates the memory it refers to and reads the values out of it.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFDest_GetView(IntPtr dest, ref IntPtr pNumParams, IntPtr pParams);
		/// <summary>
		/// The key is copied as a null-terminated ANSI/UTF-8 string that lives only for the call,
		/// like the other LPStr keys in the FPDFDict delegates.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFDict_DeleteValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFDict_GetArrayValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFDict_GetBooleanValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFDict_GetByteStringValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key, IntPtr buffer, IntPtr length);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFDict_GetDictValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate float FPDFDict_GetFloatValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFDict_GetIntegerValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFDict_GetKeyAt(IntPtr dict, IntPtr index, IntPtr buffer, IntPtr length);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFDict_GetNameValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key, IntPtr buffer, IntPtr length);
		/// <summary>
		/// The size comes back pointer-sized, which matches the IntPtr index that FPDFDict_GetKeyAt
		/// takes. A loop can therefore count from IntPtr.Zero up to this value without converting
		/// to int.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFDict_GetSize(IntPtr dict);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFDict_GetStreamValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFDict_GetStringValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key, IntPtr buffer, IntPtr buflen);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFDict_GetValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFDict_GetValueType(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFDict_SetArrayValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFDict_SetBooleanValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.Bool)] bool value);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFDict_SetDictValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFDict_SetFloatValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key, float value);
		/// <summary>
		/// Unlike its neighbours, the key here has no MarshalAs, so it uses the default string
		/// marshalling for delegate parameters rather than an explicit LPStr.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFDict_SetIndirectValue(IntPtr dict, string key, IntPtr doc, IntPtr obj);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFDict_SetIntegerValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key, int value);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFDict_SetNameValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.LPStr)] string value);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFDict_SetNullValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key);
		/// <summary>
		/// One call mixes two encodings: the key is sent as ANSI/UTF-8 through LPStr and the value
		/// as UTF-16 through LPWStr.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFDict_SetStringValue(IntPtr dict, [MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.LPWStr)] string value);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFDoc_AddAttachment(IntPtr document, [MarshalAs(UnmanagedType.LPWStr)] string name);
		/// <summary>
		/// This takes the handle returned by FPDFDoc_GetJavaScriptAction.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFDoc_CloseJavaScriptAction(IntPtr javascript);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFDoc_DeleteAttachment(IntPtr document, int index);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFDoc_GetAttachment(IntPtr document, int index);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFDoc_GetAttachmentCount(IntPtr document);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFDoc_GetJavaScriptAction(IntPtr document, int index);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFDoc_GetJavaScriptActionCount(IntPtr document);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFDoc_GetPageMode(IntPtr document);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFFont_Close(IntPtr font);
		/// <summary>
		/// Because ascent is passed by ref, its current value goes in and the native result is
		/// copied back when the call returns, with the bool return alongside it.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFFont_GetAscent(IntPtr font, float font_size, ref float ascent);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFFont_GetBaseFontName(IntPtr font, IntPtr buffer, IntPtr length);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFFont_GetDescent(IntPtr font, float font_size, ref float descent);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFFont_GetDict(IntPtr font);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFFont_GetFamilyName(IntPtr font, IntPtr buffer, IntPtr length);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFFont_GetFlags(IntPtr font);
		/// <summary>
		/// This has the same buffer, buflen and ref out_buflen shape as FPDFAttachment_GetFile, so
		/// the same calling code applies.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFFont_GetFontData(IntPtr font, IntPtr buffer, IntPtr buflen, ref IntPtr out_buflen);
		/// <summary>
		/// The glyph is an unsigned 32-bit value, so callers holding a signed int must convert it
		/// explicitly.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFFont_GetGlyphPath(IntPtr font, uint glyph, float font_size);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFFont_GetGlyphWidth(IntPtr font, uint glyph, float font_size, ref float width);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFFont_GetIsEmbedded(IntPtr font);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFFont_GetItalicAngle(IntPtr font, ref int angle);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFFont_GetWeight(IntPtr font);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFFormObj_CountObjects(IntPtr form_object);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFFormObj_GetObject(IntPtr form_object, IntPtr index);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFFormObj_RemoveObject(IntPtr form_object, IntPtr page_object);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFGlyphPath_CountGlyphSegments(IntPtr glyphpath);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFGlyphPath_GetGlyphPathSegment(IntPtr glyphpath, int index);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFImageObj_GetBitmap(IntPtr image_object);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFImageObj_GetIccProfileDataDecoded(IntPtr image_object, IntPtr page, IntPtr buffer, IntPtr buflen, ref IntPtr out_buflen);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFImageObj_GetImageDataDecoded(IntPtr image_object, IntPtr buffer, IntPtr buflen);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFImageObj_GetImageDataRaw(IntPtr image_object, IntPtr buffer, IntPtr buflen);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFImageObj_GetImageFilter(IntPtr image_object, int index, IntPtr buffer, IntPtr buflen);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFImageObj_GetImageFilterCount(IntPtr image_object);
		/// <summary>
		/// The metadata struct is passed by reference. Its fields are written through the pointer,
		/// and if the struct is not blittable they are copied back after the call.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFImageObj_GetImageMetadata(IntPtr image_object, IntPtr page, ref PdfiumLib.Native.FPDF_IMAGEOBJ_METADATA metadata);
		/// <summary>
		/// Both dimensions come back through ref uint variables, so neither can be negative.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFImageObj_GetImagePixelSize(IntPtr image_object, ref uint width, ref uint height);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFImageObj_GetRenderedBitmap(IntPtr document, IntPtr page, IntPtr image_object);
		/// <summary>
		/// pages is a raw pointer paired with count, so the caller builds an unmanaged array of
		/// count page handles itself. The FPDF_FILEACCESS passed by ref is pinned or copied only
		/// for the duration of this call.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFImageObj_LoadJpegFile(IntPtr pages, int count, IntPtr image_object, ref PdfiumLib.Native.FPDF_FILEACCESS file_access);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFImageObj_LoadJpegFileInline(IntPtr pages, int count, IntPtr image_object, ref PdfiumLib.Native.FPDF_FILEACCESS file_access);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFImageObj_SetBitmap(IntPtr pages, int count, IntPtr image_object, IntPtr bitmap);
		/// <summary>
		/// The six values form a standard PDF affine matrix. With a = 100, b = 0, c = 0, d = 50, e
		/// = 10 and f = 20, the unit square maps to a 100 × 50 area whose corner sits at (10, 20).
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFImageObj_SetMatrix(IntPtr image_object, double a, double b, double c, double d, double e, double f);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFJavaScriptAction_GetName(IntPtr javascript, IntPtr buffer, IntPtr buflen);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFJavaScriptAction_GetScript(IntPtr javascript, IntPtr buffer, IntPtr buflen);
		/// <summary>
		/// This takes the handle returned by FPDFLink_LoadWebLinks.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFLink_CloseWebLinks(IntPtr link_page);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFLink_CountQuadPoints(IntPtr link_annot);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFLink_CountRects(IntPtr link_page, int link_index);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFLink_CountWebLinks(IntPtr link_page);
		/// <summary>
		/// Because start_pos and link_annot are both ref, the values written back stay in the
		/// caller's variables. A loop can pass the same start_pos back on each call until the bool
		/// result is false.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFLink_Enumerate(IntPtr page, ref int start_pos, ref IntPtr link_annot);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFLink_GetAction(IntPtr link);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFLink_GetAnnot(IntPtr page, IntPtr link_annot);
		/// <summary>
		/// The FS_RECTF is passed by reference, and its fields hold the result written during the
		/// call.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFLink_GetAnnotRect(IntPtr link_annot, ref PdfiumLib.Native.FS_RECTF rect);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFLink_GetDest(IntPtr document, IntPtr link);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFLink_GetLinkAtPoint(IntPtr page, double x, double y);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFLink_GetLinkZOrderAtPoint(IntPtr page, double x, double y);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFLink_GetQuadPoints(IntPtr link_annot, int quad_index, ref PdfiumLib.Native.FS_QUADPOINTSF quad_points);
		/// <summary>
		/// The four ref doubles receive the rectangle edges, which are written back into the
		/// caller's variables.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFLink_GetRect(IntPtr link_page, int link_index, int rect_index, ref double left, ref double top, ref double right, ref double bottom);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFLink_GetTextRange(IntPtr link_page, int link_index, ref int start_char_index, ref int char_count);
		/// <summary>
		/// Unlike most buffer-taking delegates here, this one uses an int for both buflen and the
		/// return value, not IntPtr.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFLink_GetURL(IntPtr link_page, int link_index, IntPtr buffer, int buflen);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFLink_LoadWebLinks(IntPtr text_page);
	}
}
