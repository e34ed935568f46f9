/*
 * Declares Cdecl delegate types for native PDFium functions, plus the interop structs and enums
 * those calls exchange. The types only describe signatures. PdfPage, PdfTextPage, PdfTextSearch
 * and the other wrappers call PdfiumLib members named after these functions. Parameter order and
 * types must match the native declarations exactly, or values are read from the wrong places. Many
 * text and byte getters use a two-pass buffer pattern: they return the length needed and fill the
 * buffer only when it is large enough, so a first call with a zero buffer yields the size to
 * allocate.
 */
using System;
using System.Runtime.InteropServices;
using static Zalvavia.PDFiumCore.PdfiumLib.Native;
namespace Zalvavia.PDFiumCore;

public partial class PdfiumLib {
	public static partial class Native {
		/// <summary>
		/// Pages, page objects, paths, signatures, text and the document-level calls up to
		/// FPDF_GetIndirectObject, in the same order as the other pieces. Each delegate follows the
		/// native header: unsigned long and size_t are pointer-sized, FPDF_BYTESTRING is marshalled
		/// as an ANSI string and FPDF_WIDESTRING as UTF-16.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPageObjMark_CountParams(IntPtr mark);
		/// <summary>
		/// A bool return or parameter without MarshalAs marshals as a 4-byte Win32 BOOL, which
		/// matches FPDF_BOOL being an int. The name is written as UTF-16LE with a terminating NUL,
		/// and out_buflen receives the byte count needed even when buffer is zero.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObjMark_GetName(IntPtr mark, IntPtr buffer, IntPtr buflen, ref IntPtr out_buflen);
		/// <summary>
		/// Same two-pass pattern as GetName, but the value comes back as raw bytes rather than
		/// text.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObjMark_GetParamBlobValue(IntPtr mark, [MarshalAs(UnmanagedType.LPStr)] string key, IntPtr buffer, IntPtr buflen, ref IntPtr out_buflen);
		/// <summary>
		/// Fails when the key is missing or its value is not a number. Use GetParamValueType to
		/// tell those two cases apart.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObjMark_GetParamIntValue(IntPtr mark, [MarshalAs(UnmanagedType.LPStr)] string key, ref int out_value);
		/// <summary>
		/// index runs from 0 to CountParams minus 1. The key returns as UTF-16LE through the
		/// buffer/out_buflen pattern.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObjMark_GetParamKey(IntPtr mark, IntPtr index, IntPtr buffer, IntPtr buflen, ref IntPtr out_buflen);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObjMark_GetParamStringValue(IntPtr mark, [MarshalAs(UnmanagedType.LPStr)] string key, IntPtr buffer, IntPtr buflen, ref IntPtr out_buflen);
		/// <summary>
		/// The result is an FPDF_OBJECT_* code, the values that PdfObjectType names, so 2 means
		/// Number and 3 means String.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPageObjMark_GetParamValueType(IntPtr mark, [MarshalAs(UnmanagedType.LPStr)] string key);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObjMark_RemoveParam(IntPtr page_object, IntPtr mark, [MarshalAs(UnmanagedType.LPStr)] string key);
		/// <summary>
		/// The Set*Param calls take the document, the page object and the mark together, and the
		/// mark must belong to that page object. value_len is the blob length in bytes.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObjMark_SetBlobParam(IntPtr document, IntPtr page_object, IntPtr mark, [MarshalAs(UnmanagedType.LPStr)] string key, IntPtr value, IntPtr value_len);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObjMark_SetIntParam(IntPtr document, IntPtr page_object, IntPtr mark, [MarshalAs(UnmanagedType.LPStr)] string key, int value);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObjMark_SetStringParam(IntPtr document, IntPtr page_object, IntPtr mark, [MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.LPStr)] string value);
		/// <summary>
		/// Returns the new mark, or zero on failure. The mark lives inside the page object and is
		/// not freed on its own.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPageObj_AddMark(IntPtr page_object, [MarshalAs(UnmanagedType.LPStr)] string name);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPageObj_CountMarks(IntPtr page_object);
		/// <summary>
		/// Starts a path at (x, y). Segments are then added with FPDFPath_LineTo, FPDFPath_BezierTo
		/// and FPDFPath_MoveTo. Until the object is inserted into a page, a PdfPageObject wrapped
		/// without a page destroys it on Dispose.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPageObj_CreateNewPath(float x, float y);
		/// <summary>
		/// (x, y) is the lower-left corner and w, h the size, so (10, 20, 100, 50) spans x 10 to
		/// 110 and y 20 to 70.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPageObj_CreateNewRect(float x, float y, float w, float h);
		/// <summary>
		/// font is a handle from FPDFText_LoadFont or FPDFText_LoadStandardFont, and font_size is
		/// in points.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPageObj_CreateTextObj(IntPtr document, IntPtr font, float font_size);
		/// <summary>
		/// Frees an object that is on no page. Once FPDFPage_InsertObject succeeds the page owns
		/// the object, which is why PdfPageObject.Dispose skips objects that have a Page.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFPageObj_Destroy(IntPtr page_object);
		/// <summary>
		/// Outputs arrive as left, bottom, right, top, the same order FS_RECTF's constructor takes
		/// in PdfPageObject.GetBounds. The box is axis-aligned, so a rotated object yields a larger
		/// box than FPDFPageObj_GetRotatedBounds.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_GetBounds(IntPtr page_object, ref float left, ref float bottom, ref float right, ref float top);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPageObj_GetClipPath(IntPtr page_object);
		/// <summary>
		/// dash_array must point to room for FPDFPageObj_GetDashCount floats, and dash_count passes
		/// that number.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_GetDashArray(IntPtr page_object, IntPtr dash_array, IntPtr dash_count);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPageObj_GetDashCount(IntPtr page_object);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_GetDashPhase(IntPtr page_object, ref float phase);
		/// <summary>
		/// Each component ranges from 0 to 255. The refs hold meaningful values only when the call
		/// returns true.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_GetFillColor(IntPtr page_object, ref uint R, ref uint G, ref uint B, ref uint A);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_GetIsActive(IntPtr page_object, out bool active);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPageObj_GetLineCap(IntPtr page_object);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPageObj_GetLineJoin(IntPtr page_object);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPageObj_GetMark(IntPtr page_object, IntPtr index);
		/// <summary>
		/// Returns -1 when the object has no marked-content ID.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPageObj_GetMarkedContentID(IntPtr page_object);
		/// <summary>
		/// Fills the six values a, b, c, d, e, f in place through the ref struct.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_GetMatrix(IntPtr page_object, ref FS_MATRIX matrix);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPageObj_GetResourceName(IntPtr page_object, IntPtr buffer, IntPtr buflen);
		/// <summary>
		/// Writes four corner points that follow the object's rotation, unlike the axis-aligned
		/// FPDFPageObj_GetBounds.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_GetRotatedBounds(IntPtr page_object, ref FS_QUADPOINTSF quad_points);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_GetStrokeColor(IntPtr page_object, ref uint R, ref uint G, ref uint B, ref uint A);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_GetStrokeWidth(IntPtr page_object, ref float width);
		/// <summary>
		/// Returns an FPDF_PAGEOBJ_* code, which PdfPageObject.GetPageObjectType maps onto
		/// PdfPageObjectType, so 1 is Text and 2 is Path.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPageObj_GetType(IntPtr page_object);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_HasTransparency(IntPtr page_object);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPageObj_NewImageObj(IntPtr document);
		/// <summary>
		/// font is the name of one of the standard fonts, passed as an ANSI string.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPageObj_NewTextObj(IntPtr document, [MarshalAs(UnmanagedType.LPStr)] string font, float font_size);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_RemoveMark(IntPtr page_object, IntPtr mark);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFPageObj_SetBlendMode(IntPtr page_object, [MarshalAs(UnmanagedType.LPStr)] string blend_mode);
		/// <summary>
		/// dash_count is the number of floats that dash_array points to.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_SetDashArray(IntPtr page_object, IntPtr dash_array, IntPtr dash_count, float phase);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_SetDashPhase(IntPtr page_object, float phase);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_SetFillColor(IntPtr page_object, uint R, uint G, uint B, uint A);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_SetIsActive(IntPtr page_object, bool active);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_SetLineCap(IntPtr page_object, int line_cap);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_SetLineJoin(IntPtr page_object, int line_join);
		/// <summary>
		/// Replaces the object's matrix rather than combining it with the existing one.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_SetMatrix(IntPtr page_object, ref FS_MATRIX matrix);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_SetStrokeColor(IntPtr page_object, uint R, uint G, uint B, uint A);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_SetStrokeWidth(IntPtr page_object, float width);
		/// <summary>
		/// Applies the matrix on top of the existing transform. A point maps to (a*x + c*y + e, b*x
		/// + d*y + f), so a = d = 1, b = c = 0, e = 10, f = 20 moves the object 10 right and 20 up.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFPageObj_Transform(IntPtr page_object, double a, double b, double c, double d, double e, double f);
		/// <summary>
		/// Uses the same six-value layout as FPDFPageObj_Transform, but applies it to the object's
		/// clip path only.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFPageObj_TransformClipPath(IntPtr page_object, double a, double b, double c, double d, double e, double f);
		/// <summary>
		/// Float variant of FPDFPageObj_Transform. It reads the six values from an FS_MATRIX and
		/// reports success.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPageObj_TransformF(IntPtr page_object, ref FS_MATRIX matrix);
		/// <summary>
		/// Releases a handle from FPDFPage_GetAnnot or FPDFPage_CreateAnnot. The annotation itself
		/// stays on the page.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFPage_CloseAnnot(IntPtr annot);
		/// <summary>
		/// PdfPage.EnumerateObjects reads this count again on every loop step, so objects removed
		/// during the walk shorten it.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPage_CountObjects(IntPtr page);
		/// <summary>
		/// subtype is an FPDF_ANNOT_* code. A zero handle means the annotation could not be
		/// created.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPage_CreateAnnot(IntPtr page, int subtype);
		/// <summary>
		/// Later pages move down one index, and the Index of a PdfPage created earlier keeps its
		/// old value.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFPage_Delete(IntPtr document, int page_index);
		/// <summary>
		/// nFlag 0 flattens for normal display and 1 for print. The result is 0 on failure, 1 on
		/// success and 2 when there was nothing to flatten.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPage_Flatten(IntPtr page, int nFlag);
		/// <summary>
		/// hHandle is the form-fill environment. Returns the z-order of the topmost field at the
		/// point, or -1 when there is none.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPage_FormFieldZOrderAtPoint(IntPtr hHandle, IntPtr page, double page_x, double page_y);
		/// <summary>
		/// Without this call, edits to page objects stay in memory and are not written into the
		/// page content, so a save would leave them out.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPage_GenerateContent(IntPtr page);
		/// <summary>
		/// index is zero-based, below FPDFPage_GetAnnotCount. PdfPage.EnumerateAnnotations skips a
		/// zero return.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPage_GetAnnot(IntPtr page, int index);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPage_GetAnnotCount(IntPtr page);
		/// <summary>
		/// Returns -1 when annot is not on this page.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPage_GetAnnotIndex(IntPtr page, IntPtr annot);
		/// <summary>
		/// The box getters return false when the page dictionary has no such box.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPage_GetArtBox(IntPtr page, ref float left, ref float bottom, ref float right, ref float top);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPage_GetBleedBox(IntPtr page, ref float left, ref float bottom, ref float right, ref float top);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPage_GetCropBox(IntPtr page, ref float left, ref float bottom, ref float right, ref float top);
		/// <summary>
		/// Both thumbnail calls return the data length and write only into a buffer that large, so
		/// ask with a zero buffer first. The raw variant returns the stream bytes still encoded.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPage_GetDecodedThumbnailData(IntPtr page, IntPtr buffer, IntPtr buflen);
		/// <summary>
		/// PdfPage's constructor passes this dictionary to PdfDictionary, so a page is also
		/// reachable as its dictionary.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPage_GetDict(IntPtr page);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPage_GetMediaBox(IntPtr page, ref float left, ref float bottom, ref float right, ref float top);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPage_GetObject(IntPtr page, int index);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPage_GetRawThumbnailData(IntPtr page, IntPtr buffer, IntPtr buflen);
		/// <summary>
		/// Returns 0 to 3 quarter turns clockwise, mapped onto PdfRotation, where 2 means upside
		/// down.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPage_GetRotation(IntPtr page);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPage_GetThumbnailAsBitmap(IntPtr page);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPage_GetTrimBox(IntPtr page, ref float left, ref float bottom, ref float right, ref float top);
		/// <summary>
		/// obj_type is a resource category key such as "XObject", as PdfResourceType names them. It
		/// is the same value passed to FPDFPage_GetUnresolvedResourceCount.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPage_GetUnresolvedResource(IntPtr page, [MarshalAs(UnmanagedType.LPStr)] string obj_type, int index, IntPtr buffer, IntPtr buflen);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPage_GetUnresolvedResourceCount(IntPtr page, [MarshalAs(UnmanagedType.LPStr)] string obj_type);
		/// <summary>
		/// Returns the type of the form field at the point, or -1 when no field is there.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPage_HasFormFieldAtPoint(IntPtr hHandle, IntPtr page, double page_x, double page_y);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPage_HasTransparency(IntPtr page);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFPage_InsertClipPath(IntPtr page, IntPtr clipPath);
		/// <summary>
		/// On success the page owns page_object, which then must not reach FPDFPageObj_Destroy.
		/// FPDFPage_GenerateContent is still needed before the change appears in the content.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPage_InsertObject(IntPtr page, IntPtr page_object);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPage_InsertObjectAtIndex(IntPtr page, IntPtr page_object, IntPtr index);
		/// <summary>
		/// Inserts a page at page_index, with width and height in points of 1/72 inch, so 612 by
		/// 792 is US Letter. The handle is closed with FPDF_ClosePage.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPage_New(IntPtr document, int page_index, double width, double height);
		/// <summary>
		/// After a removal, later annotations shift down one index, so removing while walking
		/// upward by index skips the next annotation.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPage_RemoveAnnot(IntPtr page, int index);
		/// <summary>
		/// On success ownership returns to the caller, which must destroy the object or insert it
		/// again.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPage_RemoveObject(IntPtr page, IntPtr page_object);
		/// <summary>
		/// The box setters write the entry into the page dictionary, with coordinates in the order
		/// left, bottom, right, top.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFPage_SetArtBox(IntPtr page, float left, float bottom, float right, float top);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFPage_SetBleedBox(IntPtr page, float left, float bottom, float right, float top);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFPage_SetCropBox(IntPtr page, float left, float bottom, float right, float top);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFPage_SetMediaBox(IntPtr page, float left, float bottom, float right, float top);
		/// <summary>
		/// rotate takes 0 to 3 quarter turns clockwise, the values PdfRotation names.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFPage_SetRotation(IntPtr page, int rotate);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFPage_SetTrimBox(IntPtr page, float left, float bottom, float right, float top);
		/// <summary>
		/// matrix and clipRect are raw pointers to FS_MATRIX and FS_RECTF memory, which the caller
		/// must keep fixed for the duration of the call.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPage_TransFormWithClip(IntPtr page, IntPtr matrix, IntPtr clipRect);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFPage_TransformAnnots(IntPtr page, double a, double b, double c, double d, double e, double f);
		/// <summary>
		/// True when this segment closes the subpath back to its starting point.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPathSegment_GetClose(IntPtr segment);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPathSegment_GetPoint(IntPtr segment, ref float x, ref float y);
		/// <summary>
		/// Returns an FPDF_SEGMENT_* code, which PdfPathSegmentType mirrors, with -1 meaning
		/// unknown.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPathSegment_GetType(IntPtr segment);
		/// <summary>
		/// Adds a cubic Bézier curve ending at (x3, y3), with (x1, y1) and (x2, y2) as control
		/// points.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPath_BezierTo(IntPtr path, float x1, float y1, float x2, float y2, float x3, float y3);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPath_Close(IntPtr path);
		/// <summary>
		/// Returns -1 on failure.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFPath_CountSegments(IntPtr path);
		/// <summary>
		/// fillmode is 0 for no fill, 1 for even-odd (alternate) and 2 for nonzero winding. stroke
		/// tells whether the outline is drawn.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPath_GetDrawMode(IntPtr path, ref int fillmode, ref bool stroke);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFPath_GetPathSegment(IntPtr path, int index);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPath_LineTo(IntPtr path, float x, float y);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPath_MoveTo(IntPtr path, float x, float y);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFPath_SetDrawMode(IntPtr path, int fillmode, bool stroke);
		/// <summary>
		/// buffer takes up to length ints. The return is the number of ints in the byte range.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFSignatureObj_GetByteRange(IntPtr signature, IntPtr buffer, IntPtr length);
		/// <summary>
		/// Cert and Contents return raw bytes. The return is the length needed, so a zero buffer
		/// asks for it first.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFSignatureObj_GetCert(IntPtr signature, IntPtr buffer, IntPtr length);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFSignatureObj_GetContents(IntPtr signature, IntPtr buffer, IntPtr length);
		/// <summary>
		/// Returns 0 when no DocMDP permission is set, otherwise 1 to 3, where a higher value
		/// allows more changes.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate uint FPDFSignatureObj_GetDocMDPPermission(IntPtr signature);
		/// <summary>
		/// Reason comes back as UTF-16LE. The return counts bytes, including the terminator.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFSignatureObj_GetReason(IntPtr signature, IntPtr buffer, IntPtr length);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFSignatureObj_GetSubFilter(IntPtr signature, IntPtr buffer, IntPtr length);
		/// <summary>
		/// The time comes back as an ASCII string in the PDF date format.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFSignatureObj_GetTime(IntPtr signature, IntPtr buffer, IntPtr length);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFStream_GetDict(IntPtr stream);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFTextObj_GetFont(IntPtr text);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFTextObj_GetFontSize(IntPtr text, ref float size);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFTextObj_GetRenderedBitmap(IntPtr document, IntPtr page, IntPtr text_object, float scale);
		/// <summary>
		/// Returns the byte count of the UTF-16LE text plus its terminator. text_page must come
		/// from the page holding text_object, which PdfTextPage.GetObjectText satisfies by passing
		/// its own handle.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFTextObj_GetText(IntPtr text_object, IntPtr text_page, IntPtr buffer, IntPtr length);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate FPDF_TEXT_RENDERMODE FPDFTextObj_GetTextRenderMode(IntPtr text);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFTextObj_SetTextRenderMode(IntPtr text, FPDF_TEXT_RENDERMODE render_mode);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFText_ClosePage(IntPtr text_page);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFText_CountChars(IntPtr text_page);
		/// <summary>
		/// Computes the rectangles for count characters starting at start_index and keeps them in
		/// the text page for FPDFText_GetRect. A count of -1 runs to the last character.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFText_CountRects(IntPtr text_page, int start_index, int count);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDFText_FindClose(IntPtr handle);
		/// <summary>
		/// The result index and count become valid only after this returns true.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFText_FindNext(IntPtr handle);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFText_FindPrev(IntPtr handle);
		/// <summary>
		/// flags 0 selects case-insensitive matching without whole-word limits. start_index 0
		/// begins at the first character.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFText_FindStart(IntPtr text_page, [MarshalAs(UnmanagedType.LPWStr)] string findwhat, IntPtr flags, int start_index);
		/// <summary>
		/// Coordinates are in page space with y growing upward, so top lies above bottom. In
		/// GetVisibleText, left 10, top 700, width 100, height 50 becomes right 110, bottom 650.
		/// The return counts UTF-16 units.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFText_GetBoundedText(IntPtr text_page, double left, double top, double right, double bottom, IntPtr buffer, int buflen);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate float FPDFText_GetCharAngle(IntPtr text_page, int index);
		/// <summary>
		/// Outputs arrive as left, right, bottom, top, unlike FPDFText_GetRect's left, top, right,
		/// bottom. Swapping the two orders silently transposes coordinates.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFText_GetCharBox(IntPtr text_page, int index, ref double left, ref double right, ref double bottom, ref double top);
		/// <summary>
		/// Returns -1 when no character lies within the tolerances around (x, y), and -3 on error.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFText_GetCharIndexAtPos(IntPtr text_page, double x, double y, double xTolerance, double yTolerance);
		/// <summary>
		/// Text indices count positions in the extracted text, and char indices count characters of
		/// the text page. This call and FPDFText_GetTextIndexFromCharIndex convert between the two.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFText_GetCharIndexFromTextIndex(IntPtr text_page, int nTextIndex);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFText_GetCharOrigin(IntPtr text_page, int index, ref double x, ref double y);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFText_GetFillColor(IntPtr text_page, int index, ref uint R, ref uint G, ref uint B, ref uint A);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFText_GetFontInfo(IntPtr text_page, int index, IntPtr buffer, IntPtr buflen, ref int flags);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate double FPDFText_GetFontSize(IntPtr text_page, int index);
		/// <summary>
		/// Returns -1 on failure.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFText_GetFontWeight(IntPtr text_page, int index);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFText_GetLooseCharBox(IntPtr text_page, int index, ref FS_RECTF rect);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFText_GetMatrix(IntPtr text_page, int index, ref FS_MATRIX matrix);
		/// <summary>
		/// rect_index refers to the rectangles from the most recent FPDFText_CountRects call, which
		/// is why PdfTextPage.GetRects counts first and reads afterwards.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFText_GetRect(IntPtr text_page, int rect_index, ref double left, ref double top, ref double right, ref double bottom);
		/// <summary>
		/// Meaningful only after FPDFText_FindNext or FPDFText_FindPrev has returned true.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFText_GetSchCount(IntPtr handle);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFText_GetSchResultIndex(IntPtr handle);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFText_GetStrokeColor(IntPtr text_page, int index, ref uint R, ref uint G, ref uint B, ref uint A);
		/// <summary>
		/// result must hold count + 1 UTF-16 units, because a terminating NUL is written. The
		/// return counts that NUL too, so 5 characters give 6.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFText_GetText(IntPtr text_page, int start_index, int count, IntPtr result);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFText_GetTextIndexFromCharIndex(IntPtr text_page, int nCharIndex);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFText_GetTextObject(IntPtr text_page, int index);
		/// <summary>
		/// Returns the UTF-16 code unit of the character at index.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate uint FPDFText_GetUnicode(IntPtr text_page, int index);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFText_HasUnicodeMapError(IntPtr text_page, int index);
		/// <summary>
		/// These character tests return 1 for yes, 0 for no and -1 on error.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFText_IsGenerated(IntPtr text_page, int index);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDFText_IsHyphen(IntPtr text_page, int index);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFText_LoadCidType2Font(IntPtr document, IntPtr font_data, uint font_data_size, [MarshalAs(UnmanagedType.LPStr)] string to_unicode_cmap, IntPtr cid_to_gid_map_data, uint cid_to_gid_map_data_size);
		/// <summary>
		/// font_type is 1 for Type1 and 2 for TrueType, and data holds size bytes of the font file.
		/// cid asks for a CID font.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFText_LoadFont(IntPtr document, IntPtr data, uint size, int font_type, bool cid);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFText_LoadPage(IntPtr page);
		/// <summary>
		/// font is one of the standard font names, passed as an ANSI string.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDFText_LoadStandardFont(IntPtr document, [MarshalAs(UnmanagedType.LPStr)] string font);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFText_SetCharcodes(IntPtr text_object, IntPtr charcodes, IntPtr count);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDFText_SetText(IntPtr text_object, [MarshalAs(UnmanagedType.LPWStr)] string text);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDF_AddInstalledFont(IntPtr mapper, [MarshalAs(UnmanagedType.LPStr)] string face, int charset);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDF_BStr_Clear(ref IntPtr bstr);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDF_BStr_Init(ref IntPtr bstr);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDF_BStr_Set(ref IntPtr bstr, IntPtr cstr, int length);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDF_CloseDocument(IntPtr document);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDF_ClosePage(IntPtr page);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDF_CloseXObject(IntPtr xobject);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDF_CopyViewerPreferences(IntPtr dest_doc, IntPtr src_doc);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDF_CountNamedDests(IntPtr document);
		/// <summary>
		/// Creates a rectangular clip path, which is released with FPDF_DestroyClipPath.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDF_CreateClipPath(float left, float bottom, float right, float top);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDF_CreateNewDocument();
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDF_DestroyClipPath(IntPtr clipPath);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDF_DestroyLibrary();
		/// <summary>
		/// Converts a device pixel to page coordinates for a page drawn at (start_x, start_y) with
		/// size size_x by size_y. rotate uses the 0 to 3 values of PdfRotation.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDF_DeviceToPage(IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int device_x, int device_y, ref double page_x, ref double page_y);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDF_DocumentHasValidCrossReferenceTable(IntPtr document);
		/// <summary>
		/// Draws form fields onto a bitmap that already holds the rendered page, using the same
		/// position, size and rotation as that rendering.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDF_FFLDraw(IntPtr hHandle, IntPtr bitmap, IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDF_FFLDrawSkia(IntPtr hHandle, IntPtr canvas, IntPtr page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags);
		/// <summary>
		/// Frees a structure that FPDF_GetDefaultSystemFontInfo returned.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void FPDF_FreeDefaultSystemFontInfo(IntPtr font_info);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDF_GetArrayBufferAllocatorSharedInstance();
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDF_GetCatalog(IntPtr document);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDF_GetDefaultSystemFontInfo();
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDF_GetDefaultTTFMap();
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDF_GetDefaultTTFMapCount();
		/// <summary>
		/// Valid indices run from 0 to FPDF_GetDefaultTTFMapCount minus 1. Each entry read is an
		/// FPDF_CharsetFontMap.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDF_GetDefaultTTFMapEntry(IntPtr index);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDF_GetDirect(IntPtr obj);
		/// <summary>
		/// The low 32 bits hold the P value whose bits PdfPermissions names, so 20 means Print (4)
		/// plus Extract (16). An unencrypted document reports all bits set.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDF_GetDocPermissions(IntPtr document);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDF_GetDocUserPermissions(IntPtr document);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDF_GetEncryptDict(IntPtr document);
		/// <summary>
		/// id_type picks the permanent or the changing element of the trailer's ID array. The
		/// return is the byte length needed.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDF_GetFileIdentifier(IntPtr document, FPDF_FILEIDTYPE id_type, IntPtr buffer, IntPtr buflen);
		/// <summary>
		/// Writes the header version times ten, so version 1.7 gives 17.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate bool FPDF_GetFileVersion(IntPtr doc, out int fileVersion);
		/// <summary>
		/// Returns 0 for no form, 1 for AcroForm, 2 for full XFA and 3 for XFA foreground.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDF_GetFormType(IntPtr document);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FPDF_GetGenNum(IntPtr obj);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate IntPtr FPDF_GetIndirectObject(IntPtr document, int objNum);

		/// <summary>
		/// Colours used by FPDF_RenderPageBitmapWithColorScheme_Start; each native field is an
		/// FPDF_DWORD (unsigned long), so each is pointer-sized here.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct FPDF_COLORSCHEME {
			public nint path_fill_color;
			public nint path_stroke_color;
			public nint text_fill_color;
			public nint text_stroke_color;
		}

		/// <summary>
		/// One entry of the engine's charset-to-font table; the table ends at an entry whose
		/// charset is negative or whose fontname is null.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct FPDF_CharsetFontMap {
			public int charset;
			public IntPtr fontname;
		}

		/// <summary>
		/// Values count up from 0, so Simplex is 1 and DuplexFlipLongEdge is 3.
		/// </summary>
		public enum FPDF_DUPLEXTYPE : int {
			DuplexUndefined = 0,
			Simplex,
			DuplexFlipShortEdge,
			DuplexFlipLongEdge
		}

		/// <summary>
		/// Custom file access for the loaders: the engine calls m_GetBlock with m_Param to read
		/// size bytes at position into pBuf. The delegate must stay alive while the document is open.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct FPDF_FILEACCESS {
			/// <summary>
			/// Total length of the source in bytes. The engine's reads stay within it.
			/// </summary>
			public nint m_FileLen;
			/// <summary>
			/// Marshalled as a native function pointer. Keeping the delegate referenced stops the
			/// garbage collector from freeing it while the engine still calls it.
			/// </summary>
			public GetBlock m_GetBlock;
			/// <summary>
			/// Passed back unchanged as the first argument of every m_GetBlock call, so the
			/// delegate can tell which source to read.
			/// </summary>
			public nint m_Param;

			/// <summary>
			/// Returns true once size bytes from position have been copied into pBuf. Returning
			/// false makes the load fail.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate bool GetBlock(nint param, nint position, nint pBuf, nint size);
		}

		/// <summary>
		/// PERMANENT is the first string of the trailer's ID array, and CHANGING is the second.
		/// </summary>
		public enum FPDF_FILEIDTYPE : int {
			PERMANENT = 0,
			CHANGING = 1
		}

		/// <summary>
		/// Custom output for the save calls: the engine calls m_WriteBlock once per block, with a
		/// pointer to this struct; version must be 1.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct FPDF_FILEWRITE {
			public int version;
			/// <summary>
			/// Called once for each chunk of output. Returning false reports a write error, and the
			/// save then fails.
			/// </summary>
			public WriteBlock m_WriteBlock;

			/// <summary>
			/// pData points to size bytes that stay valid only during the call, so they must be
			/// copied before returning.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			public delegate bool WriteBlock(ref FPDF_FILEWRITE pThis, IntPtr pData, IntPtr size);
		}
	}
}
