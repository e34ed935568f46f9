/*
 * Declares cdecl delegate types for calling PDFium document, page, rendering, object, font and
 * structure-tree functions, along with the plain structs and the enum those signatures pass. None
 * of these types holds state or runs logic. Each one fixes a call shape that the .NET interop
 * marshaller uses when a native function pointer is wrapped as a delegate, for example through
 * Marshal.GetDelegateForFunctionPointer. Documents, pages, objects, bitmaps and handles all travel
 * as nint, so their validity and lifetime stay the caller's job. Structs keep the default
 * sequential layout and are passed by ref, so their field order is their native contract.
 */
using System.Runtime.InteropServices;

namespace Zalvavia.PDFiumCore
{
    public partial class PdfiumLib
    {
        public static partial class Native
        {
            #region [Native Callbacks]
            /// <summary>
            /// Cdecl makes the caller clean up the stack after each call. On 32-bit x86 this has to
            /// agree with the exported function, or the stack is left unbalanced after the call
            /// returns.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_GetInfo(
                nint document);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_GetInteger(
                nint obj);

            /// <summary>
            /// Takes no arguments and reads PDFium's own error code for the last failure. That code
            /// is separate from the OS error that SetLastError captures on the load delegates
            /// further down.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_GetLastError();

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_GetLastObjNum(
                nint document);

            /// <summary>
            /// tag is marshalled as a null-terminated ANSI copy of the .NET string. buffer and
            /// buflen are a caller-owned native pointer and its size, and the nint result is a
            /// length. PDFium getters of this shape report the size they need, so a first call with
            /// buffer 0 and buflen 0 can size the allocation before a second call fills it.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_GetMetaText(
                nint document,
                [MarshalAs(UnmanagedType.LPStr)] string tag,
                nint buffer,
                nint buflen);

            /// <summary>
            /// buflen is ref, so native code receives its address and can write a new value back
            /// into the caller's variable. nint keeps it pointer-sized, which is 8 bytes in a
            /// 64-bit process.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_GetNamedDest(
                nint document,
                int index,
                nint buffer,
                ref nint buflen);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_GetNamedDestByName(
                nint document,
                [MarshalAs(UnmanagedType.LPStr)] string name);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate float FPDF_GetNumber(
                nint obj);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_GetObjNum(
                nint obj);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_GetPageAAction(
                nint page,
                int aa_type);

            /// <summary>
            /// rect is passed by reference, so the values native code writes land in the caller's
            /// FS_RECTF. The bool result uses default delegate marshalling: a 4-byte value in which
            /// any nonzero reads as true.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_GetPageBoundingBox(
                nint page,
                ref FS_RECTF rect);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_GetPageCount(
                nint document);

            /// <summary>
            /// Returns double, while FPDF_GetPageHeightF returns float. The two signatures differ
            /// only in return type, so each must wrap the native function of its own name, or the
            /// result is read from the wrong register format.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate double FPDF_GetPageHeight(nint page);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate float FPDF_GetPageHeightF(
                nint page);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_GetPageLabel(
                nint document,
                int page_index,
                nint buffer,
                nint buflen);

            /// <summary>
            /// Width and height come back through the two ref doubles, and the int result is a
            /// success flag. FPDF_GetPageSizeByIndexF instead returns bool and fills a single
            /// FS_SIZEF.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_GetPageSizeByIndex(
                nint document,
                int page_index,
                ref double width,
                ref double height);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_GetPageSizeByIndexF(
                nint document,
                int page_index,
                ref FS_SIZEF size);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate double FPDF_GetPageWidth(nint page);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate float FPDF_GetPageWidthF(nint page);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_GetRawText(
                nint obj,
                nint buffer,
                nint length);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_GetRecommendedV8Flags();

            /// <summary>
            /// The error is unsigned here, unlike the int revision returned by
            /// FPDF_GetSecurityHandlerRevision below.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate uint FPDF_GetSecurityHandlerError(
                nint document);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_GetSecurityHandlerRevision(
                nint document);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_GetSignatureCount(
                nint document);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_GetSignatureObject(
                nint document,
                int index);

            /// <summary>
            /// PDFium writes this text as UTF-16LE, so buflen counts bytes: two per code unit plus
            /// a two-byte terminator. For example, "Hi" needs 2 * 2 + 2 = 6 bytes.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_GetText(
                nint obj,
                nint buffer,
                nint buflen);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_GetTrailerEnds(
                nint document,
                nint buffer,
                nint length);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_GetType(nint obj);

            /// <summary>
            /// buflen is the size of the buffer supplied, and out_buflen receives the size the
            /// packet needs. A call with too small a buffer still reports that needed size, so the
            /// caller can retry with enough space.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_GetXFAPacketContent(
                nint document,
                int index,
                nint buffer,
                nint buflen,
                ref nint out_buflen);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_GetXFAPacketCount(nint document);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_GetXFAPacketName(
                nint document,
                int index,
                nint buffer,
                nint buflen);

            /// <summary>
            /// Seven 4-byte fields make 28 bytes with no padding under sequential layout.
            /// Reordering or resizing any field shifts every later one for the native reader.
            /// </summary>
            public struct FPDF_IMAGEOBJ_METADATA
            {
                public uint width;
                public uint height;
                public float horizontal_dpi;
                public float vertical_dpi;
                public uint bits_per_pixel;
                public int colorspace;
                public int marked_content_id;
            }

            /// <summary>
            /// The two axis counts multiply to the number of source pages per output sheet. With 2
            /// and 2, four source pages are tiled onto each output_width by output_height page of
            /// the returned document handle.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_ImportNPagesToOne(
                nint src_doc,
                float output_width,
                float output_height,
                nint num_pages_on_x_axis,
                nint num_pages_on_y_axis);

            /// <summary>
            /// pagerange is marshalled as an ANSI string, and index is the position in dest_doc
            /// where the imported pages are inserted.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_ImportPages(
                nint dest_doc,
                nint src_doc,
                [MarshalAs(UnmanagedType.LPStr)] string pagerange,
                int index);

            /// <summary>
            /// page_indices must point to native memory holding length int entries. The caller
            /// allocates that array and must keep it valid for the whole call.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_ImportPagesByIndex(
                nint dest_doc,
                nint src_doc,
                nint page_indices,
                nint length,
                int index);

            /// <summary>
            /// PDFium needs either this call or FPDF_InitLibraryWithConfig before the other
            /// functions declared here are used.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void FPDF_InitLibrary();

            /// <summary>
            /// config is passed by reference, so native code reads the caller's FPDF_LIBRARY_CONFIG
            /// in place, in the field order declared below.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void FPDF_InitLibraryWithConfig(
                ref FPDF_LIBRARY_CONFIG config);

            /// <summary>
            /// Each Is* delegate takes one object handle and returns a bool under the default
            /// 4-byte marshalling, where nonzero reads as true.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_IsArray(nint obj);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_IsBoolean(nint obj);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_IsDictionary(nint obj);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_IsName(nint obj);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_IsNull(nint obj);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_IsNumber(nint obj);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_IsOwnerUnlocked(nint document);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_IsReference(nint obj);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_IsStream(nint obj);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_IsString(nint obj);

            /// <summary>
            /// version comes first and is an int, followed by nint fields. On 64-bit the marshaller
            /// therefore adds 4 bytes of padding after it, as a C compiler would. m_RendererType
            /// stays 4 bytes because FPDF_RENDERER_TYPE is backed by int.
            /// </summary>
            public struct FPDF_LIBRARY_CONFIG
            {
                public int version;
                public nint m_pUserFontPaths;
                public nint m_pIsolate;
                public uint m_v8EmbedderSlot;
                public nint m_pPlatform;
                public FPDF_RENDERER_TYPE m_RendererType;
            }

            /// <summary>
            /// SetLastError makes the marshaller save the OS error code right after the call, where
            /// Marshal.GetLastWin32Error can read it. pFileAccess is passed by reference to the
            /// caller's struct.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl,
                SetLastError = true)]
            public delegate nint FPDF_LoadCustomDocument(
                ref FPDF_FILEACCESS pFileAccess,
                [MarshalAs(UnmanagedType.LPStr)] string password);

            /// <summary>
            /// file_path is a raw pointer, so the caller builds, passes and frees the native path
            /// string itself. Only password is converted, and it is converted as ANSI.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, SetLastError = true)]
            public delegate nint FPDF_LoadDocument(
                nint file_path,
                [MarshalAs(UnmanagedType.LPStr)] string password);

            /// <summary>
            /// size is an int, which caps the buffer at int.MaxValue bytes (just under 2 GiB).
            /// FPDF_LoadMemDocument64 takes a pointer-sized size for larger buffers.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl,
                SetLastError = true)]
            public delegate nint FPDF_LoadMemDocument(
                nint data_buf,
                int size,
                [MarshalAs(UnmanagedType.LPStr)] string password);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl,
                SetLastError = true)]
            public delegate nint FPDF_LoadMemDocument64(
                nint data_buf,
                nint size,
                [MarshalAs(UnmanagedType.LPStr)] string password);

            /// <summary>
            /// page_index is zero-based. A document with 10 pages accepts 0 through 9.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_LoadPage(
                nint document,
                int page_index);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_LoadXFA(nint document);

            /// <summary>
            /// page_indices points to page_indices_len native ints naming the pages to move.
            /// dest_page_index says where they end up in the same document.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_MovePages(
                nint document,
                nint page_indices,
                nint page_indices_len,
                int dest_page_index);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_NewFormObjectFromXObject(
                nint xobject);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_NewIndirectArray(nint document);

            /// <summary>
            /// value crosses as a 4-byte integer under default bool marshalling: true becomes 1 and
            /// false becomes 0.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_NewIndirectBoolean(
                nint document,
                bool value);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_NewIndirectDictionary(
                nint document);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_NewIndirectFloat(
                nint document,
                float value);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_NewIndirectInteger(
                nint document,
                int value);

            /// <summary>
            /// The marshaller passes the address of the array's first byte and appends nothing. Any
            /// terminating zero byte the native side expects therefore has to be inside the array
            /// already.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_NewIndirectName(
                nint document,
                [MarshalAs(UnmanagedType.LPArray)] byte[] value);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_NewIndirectNull(
                nint document);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_NewIndirectStream(
                nint document);

            /// <summary>
            /// LPWStr hands native code a null-terminated UTF-16 copy of the .NET string for the
            /// duration of the call.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_NewIndirectString(
                nint document,
                [MarshalAs(UnmanagedType.LPWStr)] string value);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_NewXObjectFromPage(
                nint dest_doc,
                nint src_doc,
                int src_page_index);

            /// <summary>
            /// start_x, start_y, size_x, size_y and rotate describe the device rectangle the page
            /// was drawn into, so the mapped point lines up with that drawing. rotate counts
            /// quarter turns clockwise, 0 to 3. The resulting device coordinates are written into
            /// the two ref ints.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_PageToDevice(
                nint page,
                int start_x,
                int start_y,
                int size_x,
                int size_y,
                int rotate,
                double page_x,
                double page_y,
                ref int device_x,
                ref int device_y);

            /// <summary>
            /// The numeric values must match the native renderer constants, because this enum is
            /// stored as an int inside FPDF_LIBRARY_CONFIG.
            /// </summary>
            public enum FPDF_RENDERER_TYPE : int
            {
                FPDF_RENDERERTYPE_AGG = 0,
                FPDF_RENDERERTYPE_SKIA = 1,
            }

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void FPDF_ReleaseObjects(
                nint document);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void FPDF_RemoveFormFieldHighlight(
                nint hHandle);

            /// <summary>
            /// dc is a device context handle, not a bitmap. The bool result reports whether drawing
            /// succeeded.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_RenderPage(
                nint dc,
                nint page,
                int start_x,
                int start_y,
                int size_x,
                int size_y,
                int rotate,
                int flags);

            /// <summary>
            /// start_x and start_y place the page inside the bitmap, and size_x and size_y scale
            /// it. Returning void, it reports no failure to the caller.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void FPDF_RenderPageBitmap(
                nint bitmap,
                nint page,
                int start_x,
                int start_y,
                int size_x,
                int size_y,
                int rotate,
                int flags);

            /// <summary>
            /// The progressive form of bitmap rendering with a color scheme. It follows the same
            /// Start, Continue and Close sequence described for FPDF_RenderPageBitmap_Start.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_RenderPageBitmapWithColorScheme_Start(
                nint bitmap,
                nint page,
                int start_x,
                int start_y,
                int size_x,
                int size_y,
                int rotate,
                int flags,
                nint color_scheme,
                ref IFSDK_PAUSE pause);

            /// <summary>
            /// matrix maps page space to bitmap space, and clipping limits the area drawn. Both are
            /// passed by reference to the caller's structs.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void FPDF_RenderPageBitmapWithMatrix(
                nint bitmap,
                nint page,
                ref FS_MATRIX matrix,
                ref FS_RECTF clipping,
                int flags);

            /// <summary>
            /// Starts progressive rendering and returns a status. While that status says the render
            /// is unfinished, call FPDF_RenderPage_Continue with the same page and pause, then call
            /// FPDF_RenderPage_Close to release the progressive state.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_RenderPageBitmap_Start(
                nint bitmap,
                nint page,
                int start_x,
                int start_y,
                int size_x,
                int size_y,
                int rotate,
                int flags,
                ref IFSDK_PAUSE pause);

            /// <summary>
            /// canvas is a raw Skia canvas handle, and the page is drawn at size_x by size_y.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void FPDF_RenderPageSkia(
                nint canvas,
                nint page,
                int size_x,
                int size_y);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void FPDF_RenderPage_Close(
                nint page);

            /// <summary>
            /// pause is passed by reference again so native code can poll it between steps of the
            /// render begun by a *_Start call.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_RenderPage_Continue(
                nint page,
                ref IFSDK_PAUSE pause);

            /// <summary>
            /// The delegate fields are marshalled as native function pointers in the order declared
            /// here; the nested delegate types after them add nothing to the layout. The caller
            /// must keep each delegate instance referenced for as long as native code holds the
            /// struct, or the garbage collector can reclaim it while native code still calls it.
            /// </summary>
            public struct FPDF_SYSFONTINFO
            {
                public int version;
                public Release m_Release;
                public EnumFonts m_EnumFonts;
                public MapFont m_MapFont;
                public GetFont m_GetFont;
                public GetFontData m_GetFontData;
                public GetFaceName m_GetFaceName;
                public GetFontCharset m_GetFontCharset;
                public DeleteFont m_DeleteFont;

                /// <summary>
                /// Every callback receives pThis by reference, which points back at the struct
                /// native code is holding.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate void DeleteFont(
                    ref FPDF_SYSFONTINFO pThis,
                    nint hFont);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate void EnumFonts(
                    ref FPDF_SYSFONTINFO pThis,
                    nint pMapper);

                /// <summary>
                /// Fills buffer with the face name of hFont, up to buf_size bytes, and returns a
                /// length as nint.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate nint GetFaceName(
                    ref FPDF_SYSFONTINFO pThis,
                    nint hFont,
                    nint buffer,
                    nint buf_size);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate nint GetFont(
                    ref FPDF_SYSFONTINFO pThis,
                    [MarshalAs(UnmanagedType.LPStr)] string face);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate int GetFontCharset(
                    ref FPDF_SYSFONTINFO pThis,
                    nint hFont);

                /// <summary>
                /// table is a four-character TrueType table tag packed into a uint. buffer and
                /// buf_size receive that table's bytes, and the return value is a length.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate nint GetFontData(
                    ref FPDF_SYSFONTINFO pThis,
                    nint hFont,
                    uint table,
                    nint buffer,
                    nint buf_size);

                /// <summary>
                /// face arrives as an ANSI string, and bExact is a raw pointer through which the
                /// callback can report whether the match was exact.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate nint MapFont(
                    ref FPDF_SYSFONTINFO pThis,
                    int weight,
                    bool bItalic,
                    int charset,
                    int pitch_family,
                    [MarshalAs(UnmanagedType.LPStr)] string face,
                    nint bExact);

                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate void Release(
                    ref FPDF_SYSFONTINFO pThis);
            }

            /// <summary>
            /// Eight ushort fields make 16 bytes, in the same order as the Windows SYSTEMTIME, with
            /// wDayOfWeek placed before wDay.
            /// </summary>
            public struct FPDF_SYSTEMTIME
            {
                public ushort wYear;
                public ushort wMonth;
                public ushort wDayOfWeek;
                public ushort wDay;
                public ushort wHour;
                public ushort wMinute;
                public ushort wSecond;
                public ushort wMilliseconds;
            }

            /// <summary>
            /// pFileWrite is passed by reference, so native code writes the saved bytes through the
            /// caller's FPDF_FILEWRITE during the call.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_SaveAsCopy(
                nint document,
                ref FPDF_FILEWRITE pFileWrite,
                nint flags);

            /// <summary>
            /// fileVersion is the PDF version times ten. For example, 17 requests version 1.7.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_SaveWithVersion(
                nint document,
                ref FPDF_FILEWRITE pFileWrite,
                nint flags,
                int fileVersion);

            /// <summary>
            /// alpha runs from 0 (transparent) to 255 (opaque) because it is a byte.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void FPDF_SetFormFieldHighlightAlpha(
                nint hHandle,
                byte alpha);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void FPDF_SetFormFieldHighlightColor(
                nint hHandle,
                int fieldType,
                nint color);

            /// <summary>
            /// tag is converted to ANSI, but text is a raw pointer. The caller prepares that native
            /// text buffer and keeps it valid until the call returns.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_SetMetaText(
                nint document,
                [MarshalAs(UnmanagedType.LPStr)] string tag,
                nint text);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_SetPrintMode(int mode);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void FPDF_SetSandBoxPolicy(
                nint policy,
                bool enable);

            /// <summary>
            /// pFontInfo is a raw pointer, so the caller must place a native copy of
            /// FPDF_SYSFONTINFO in memory and keep it alive while PDFium may still use it.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void FPDF_SetSystemFontInfo(
                nint pFontInfo);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_StructElement_Attr_CountChildren(
                nint value);

            /// <summary>
            /// Works like the other buffer getters: buflen is the space supplied, and out_buflen
            /// receives the size the value needs.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_StructElement_Attr_GetBlobValue(
                nint value,
                nint buffer,
                nint buflen,
                ref nint out_buflen);

            /// <summary>
            /// ref bool crosses as a pointer to a 4-byte value. The caller's variable becomes true
            /// when the callee writes any nonzero value.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_StructElement_Attr_GetBooleanValue(
                nint value,
                ref bool out_value);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_StructElement_Attr_GetChildAtIndex(
                nint value,
                int index);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_StructElement_Attr_GetCount(
                nint struct_attribute);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_StructElement_Attr_GetName(
                nint struct_attribute,
                int index,
                nint buffer,
                nint buflen,
                ref nint out_buflen);

            /// <summary>
            /// out_value receives the number through a pointer to the caller's float. The bool
            /// result says whether the value could be read as a number.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_StructElement_Attr_GetNumberValue(
                nint value,
                ref float out_value);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_StructElement_Attr_GetStringValue(
                nint value,
                nint buffer,
                nint buflen,
                ref nint out_buflen);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_StructElement_Attr_GetType(
                nint value);

            /// <summary>
            /// name is converted to an ANSI string, and the result is a value handle for the
            /// Attr_Get* delegates above.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_StructElement_Attr_GetValue(
                nint struct_attribute,
                [MarshalAs(UnmanagedType.LPStr)] string name);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_StructElement_CountChildren(
                nint struct_element);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_StructElement_GetActualText(
                nint struct_element,
                nint buffer,
                nint buflen);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_StructElement_GetAltText(
                nint struct_element,
                nint buffer,
                nint buflen);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_StructElement_GetAttributeAtIndex(
                nint struct_element,
                int index);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_StructElement_GetAttributeCount(
                nint struct_element);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_StructElement_GetChildAtIndex(
                nint struct_element,
                int index);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_StructElement_GetChildMarkedContentID(
                nint struct_element,
                int index);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_StructElement_GetID(
                nint struct_element,
                nint buffer,
                nint buflen);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_StructElement_GetLang(
                nint struct_element,
                nint buffer,
                nint buflen);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_StructElement_GetMarkedContentID(
                nint struct_element);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_StructElement_GetMarkedContentIdAtIndex(
                nint struct_element,
                int index);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_StructElement_GetMarkedContentIdCount(
                nint struct_element);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_StructElement_GetObjType(
                nint struct_element,
                nint buffer,
                nint buflen);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_StructElement_GetParent(
                nint struct_element);

            /// <summary>
            /// attr_name is converted to ANSI, and the attribute's text is written into buffer
            /// using the same buffer and length pattern as the other string getters.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_StructElement_GetStringAttribute(
                nint struct_element,
                [MarshalAs(UnmanagedType.LPStr)] string attr_name,
                nint buffer,
                nint buflen);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_StructElement_GetTitle(
                nint struct_element,
                nint buffer,
                nint buflen);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_StructElement_GetType(
                nint struct_element,
                nint buffer,
                nint buflen);

            /// <summary>
            /// Releases a tree obtained from FPDF_StructTree_GetForPage. Element handles taken from
            /// that tree should not be used once it is closed.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void FPDF_StructTree_Close(
                nint struct_tree);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_StructTree_CountChildren(
                nint struct_tree);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_StructTree_GetChildAtIndex(
                nint struct_tree,
                int index);

            /// <summary>
            /// Returns a structure-tree handle for the page. Walk it with
            /// FPDF_StructTree_CountChildren and FPDF_StructTree_GetChildAtIndex, then free it with
            /// FPDF_StructTree_Close.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate nint FPDF_StructTree_GetForPage(nint page);
            #endregion
        }
    }
}
