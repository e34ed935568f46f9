/*
 * Wraps native PDFium entry points for structure-element attributes, font mapping, text-page
 * character queries, text search, web links, thumbnails and page boxes. Every public method
 * follows one pattern: take the shared _lock only when _threadSafe is set, call the matching
 * underscore-prefixed native member, and release the lock in a finally block. Calls that return
 * text or bytes go through GetString, GetByteString or GetArray. Each of those helpers receives a
 * delegate that is given a buffer pointer and length and returns the length reported by the native
 * side. Handles flow between the methods: a text page from FPDFText_LoadPage feeds the character,
 * search and link-loading calls, and the link handle feeds the link queries. Out parameters get
 * default values before the lock is taken.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using System.Threading;

namespace Zalvavia.PDFiumCore
{
    public partial class PdfiumLib
    {

        /// <summary>
        /// Returns the native attribute handle at index for a structure element exactly as the
        /// native call produces it, with no range check or wrapping. The handle is the nint that
        /// the FPDF_StructElement_Attr_* methods below accept as struct_attribute.
        /// </summary>
        public nint FPDF_StructElement_GetAttributeAtIndex(nint struct_element, int index)
        {
            // lockTaken starts false, and this Monitor.Enter overload sets it to true only once
            // the lock is actually held, so the finally block knows whether to release it. When
            // _threadSafe is false no lock is taken and the native call runs unsynchronized. Every
            // method below repeats this pattern.
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDF_StructElement_GetAttributeAtIndex(struct_element, index);
            }
            finally
            {
                // Exit runs only when Enter succeeded, because calling Monitor.Exit on a lock this
                // thread does not own throws SynchronizationLockException. That exception would
                // replace any exception raised by the native call.
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public int FPDF_StructElement_Attr_GetCount(nint struct_attribute)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDF_StructElement_Attr_GetCount(struct_attribute);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// Reads the attribute name at index into a managed string through GetByteString. The bool
        /// returned is the native success flag, and name is whatever GetByteString builds from the
        /// buffer contents and reported length.
        /// </summary>
        public bool FPDF_StructElement_Attr_GetName(nint struct_attribute, int index, out string name)
        {
            bool result;
            // Assigning name up front satisfies C#'s rule that an out parameter is assigned on
            // every path. On the normal path it is overwritten by GetByteString's result.
            name = string.Empty;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                // result must be definitely assigned before the method returns it, because the
                // compiler cannot know whether the lambda ran. If the delegate is never invoked,
                // the method returns false.
                result = false;
                name = GetByteString((data, len) =>
                {
                    // result_len starts at the buffer size and is passed by ref, so the native
                    // call can replace it with the length it needs or wrote. That value, not len,
                    // is handed back to GetByteString. If the delegate runs more than once, result
                    // keeps the flag from the last call.
                    nint result_len = len;
                    result = _FPDF_StructElement_Attr_GetName(struct_attribute, index, data, len, ref result_len);
                    return result_len;
                }, true);
                return result;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// The attribute key is given as a managed string and marshaled by the native member's
        /// declaration. The returned nint is the same kind of value the GetType and Get*Value
        /// methods below take.
        /// </summary>
        public nint FPDF_StructElement_Attr_GetValue(nint struct_attribute, string name)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDF_StructElement_Attr_GetValue(struct_attribute, name);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// The native type code is returned as a plain int; nothing here maps it to an enum or
        /// validates it.
        /// </summary>
        public int FPDF_StructElement_Attr_GetType(nint value)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDF_StructElement_Attr_GetType(value);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public bool FPDF_StructElement_Attr_GetBooleanValue(nint value, out bool out_value)
        {
            // out_value must hold a value before it can be passed by ref, so it starts as false.
            // If the native call fails without writing, the caller still sees false.
            out_value = false;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDF_StructElement_Attr_GetBooleanValue(value, ref out_value);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }
        public bool FPDF_StructElement_Attr_GetNumberValue(nint value, out float out_value)
        {
            // default gives 0f here, serving the same fallback purpose as in the boolean reader
            // above.
            out_value = default;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDF_StructElement_Attr_GetNumberValue(value, ref out_value);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public bool FPDF_StructElement_Attr_GetStringValue(nint value, out string out_value)
        {
            // Same shape as the attribute name reader, but the buffer goes through GetString
            // instead of GetByteString. The length still travels back through the ref result_len
            // argument.
            bool result;
            out_value = string.Empty;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                result = false;
                out_value = GetString((data, len) =>
                {
                    // The buffer size is copied into result_len so the native call can overwrite
                    // it with its own length. The delegate then returns that length, and result
                    // keeps the success flag from the last invocation.
                    nint result_len = len;
                    result = _FPDF_StructElement_Attr_GetStringValue(value, data, len, ref result_len);
                    return result_len;
                });
                return result;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// The blob is read through GetByteString with the same arguments as the attribute name
        /// reader, so the caller receives the bytes as a string rather than a byte array. IntPtr
        /// and nint are the same type, so the mixed parameter spelling here changes nothing.
        /// </summary>
        public bool FPDF_StructElement_Attr_GetBlobValue(IntPtr value, out string out_value)
        {
            bool result;
            out_value = string.Empty;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                result = false;
                out_value = GetByteString((data, len) =>
                {
                    nint result_len = len;
                    // result is captured and overwritten on every invocation. The length the
                    // native call writes into result_len is what GetByteString receives.
                    result = _FPDF_StructElement_Attr_GetBlobValue(value, data, len, ref result_len);
                    return result_len;
                }, true);
                return result;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public int FPDF_StructElement_GetMarkedContentIdCount(IntPtr struct_element)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDF_StructElement_GetMarkedContentIdCount(struct_element);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// index goes to the native call unchecked; the wrapper does no range handling.
        /// </summary>
        public int FPDF_StructElement_GetMarkedContentIdAtIndex(IntPtr struct_element, int index)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDF_StructElement_GetMarkedContentIdAtIndex(struct_element, index);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }
        /// <summary>
        /// Copies a native table of charset-to-font-name entries into a dictionary keyed by
        /// charset. It walks the table entry by entry until a terminator is reached.
        /// </summary>
        public Dictionary<int, string> FPDF_GetDefaultTTFMap()
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                var values = new List<(int charset, string fontname)>();
                // The returned pointer addresses the first entry of a contiguous native array.
                // This code only reads it and never frees it.
                var structPtr = _FPDF_GetDefaultTTFMap();
                while(true)
                {
                    var structValue = Marshal.PtrToStructure<Native.FPDF_CharsetFontMap>(structPtr);
                    // The walk stops at the first entry whose charset is negative or whose
                    // fontname pointer is null. If the first entry is already the terminator, the
                    // result is an empty dictionary.
                    if (structValue.charset < 0 || structValue.fontname == IntPtr.Zero)
                        break;

                    var fontname = Marshal.PtrToStringAnsi(structValue.fontname);
                    // An entry whose name decodes to null or empty is skipped, but the walk
                    // continues to the next entry.
                    if (!string.IsNullOrEmpty(fontname))
                        values.Add((structValue.charset, fontname));

                    // The pointer advances by the marshaled size of one entry, so the field layout
                    // of Native.FPDF_CharsetFontMap sets the stride through the native array.
                    structPtr += Marshal.SizeOf<Native.FPDF_CharsetFontMap>();
                }

                // ToDictionary throws ArgumentException if two kept entries share a charset. For
                // example, entries (0, "A"), (2, "B"), (-1, null) give a dictionary with keys 0
                // and 2.
                return values.ToDictionary(t => t.charset, t => t.fontname);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public void FPDF_AddInstalledFont(IntPtr mapper, [MarshalAs(UnmanagedType.LPStr)] string face, int charset)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                // mapper, face and charset are forwarded to the native call unchanged, and no
                // result is returned to check.
                _FPDF_AddInstalledFont(mapper, face, charset);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public void FPDF_SetSystemFontInfo(Native.FPDF_SYSFONTINFO? pFontInfo)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                // A null argument is sent as IntPtr.Zero, and the method returns early without
                // allocating any unmanaged memory.
                if (pFontInfo == null)
                {
                    _FPDF_SetSystemFontInfo(IntPtr.Zero);
                    return;
                }

                // The unmanaged block is sized to the marshaled structure. fDeleteOld is false
                // because the block is fresh and holds no earlier structure whose fields would
                // need releasing.
                var ptr = Marshal.AllocHGlobal(Marshal.SizeOf<Native.FPDF_SYSFONTINFO>());
                try
                {
                    Marshal.StructureToPtr(pFontInfo.Value, ptr, false);
                    _FPDF_SetSystemFontInfo(ptr);
                }
                finally
                {
                    // Runs whether or not the native call throws. It releases any unmanaged data
                    // that StructureToPtr allocated for the structure's fields.
                    Marshal.DestroyStructure<Native.FPDF_SYSFONTINFO>(ptr);
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public IntPtr FPDF_GetDefaultSystemFontInfo()
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                // The pointer is returned raw; it is not marshaled into Native.FPDF_SYSFONTINFO
                // here.
                return _FPDF_GetDefaultSystemFontInfo();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public void FPDF_FreeDefaultSystemFontInfo(IntPtr pFontInfo)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                _FPDF_FreeDefaultSystemFontInfo(pFontInfo);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// The returned text-page handle is the IntPtr that the character, search and web-link
        /// methods in this class take as text_page.
        /// </summary>
        public IntPtr FPDFText_LoadPage(IntPtr page)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_LoadPage(page);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public void FPDFText_ClosePage(IntPtr text_page)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                _FPDFText_ClosePage(text_page);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }
        public int FPDFText_CountChars(IntPtr text_page)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_CountChars(text_page);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// The code point comes back as a uint without conversion to char or string, so values
        /// above 0xFFFF survive intact.
        /// </summary>
        public uint FPDFText_GetUnicode(IntPtr text_page, int index)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_GetUnicode(text_page, index);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// nint and IntPtr are the same type, so mixing them in this signature makes no difference
        /// to callers.
        /// </summary>
        public IntPtr FPDFText_GetTextObject(nint text_page, int index)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_GetTextObect(text_page, index);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// The native int result is returned as is rather than converted to bool, leaving callers
        /// to interpret its value. The hyphen and map-error queries below follow the same
        /// convention.
        /// </summary>
        public int FPDFText_IsGenerated(IntPtr text_page, int index)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_IsGenerated(text_page, index);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public int FPDFText_IsHyphen(IntPtr text_page, int index)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_IsHyphen(text_page, index);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public int FPDFText_HasUnicodeMapError(IntPtr text_page, int index)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_HasUnicodeMapError(text_page, index);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }
        public double FPDFText_GetFontSize(IntPtr text_page, int index)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_GetFontSize(text_page, index);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public void FPDFText_GetFontInfo(IntPtr text_page, int index, out string font_name, out int flags)
        {
            // A lambda cannot capture an out parameter, so _flags is a local copy. The delegate
            // writes into it, and the value is copied to flags after GetByteString returns.
            int _flags;
            font_name = string.Empty;
            flags = 0;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                _flags = flags;
                font_name = GetByteString((data, len) =>
                {
                    // Unlike the attribute readers, this uses the native return value itself as
                    // the length handed back to GetByteString. _flags is filled through the ref
                    // argument on each invocation.
                    return _FPDFText_GetFontInfo(text_page, index, data, len, ref _flags);
                }, true);
                // flags receives whatever the last delegate invocation wrote. If the delegate
                // never ran, it stays 0.
                flags = _flags;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public int FPDFText_GetFontWeight(IntPtr text_page, int index)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_GetFontWeight(text_page, index);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public bool FPDFText_GetFillColor(IntPtr text_page, int index, out uint R, out uint G, out uint B, out uint A)
        {
            // All four channels are zeroed first and then passed by ref. A call that fails without
            // writing therefore leaves 0, 0, 0, 0.
            R = 0;
            G = 0;
            B = 0;
            A = 0;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_GetFillColor(text_page, index, ref R, ref G, ref B, ref A);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public bool FPDFText_GetStrokeColor(IntPtr text_page, int index, out uint R, out uint G, out uint B, out uint A)
        {
            R = 0;
            G = 0;
            B = 0;
            A = 0;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_GetStrokeColor(text_page, index, ref R, ref G, ref B, ref A);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }
        public float FPDFText_GetCharAngle(IntPtr text_page, int index)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_GetCharAngle(text_page, index);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }
        /// <summary>
        /// Unlike the other getters here, this one takes ref rather than out parameters, so callers
        /// must initialize all four values before calling. The order is left, right, bottom, top,
        /// which differs from FPDFText_GetRect's left, top, right, bottom.
        /// </summary>
        public bool FPDFText_GetCharBox(IntPtr text_page, int index, ref double left, ref double right, ref double bottom, ref double top)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_GetCharBox(text_page, index, ref left, ref right, ref bottom, ref top);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public bool FPDFText_GetLooseCharBox(IntPtr text_page, int index, out Native.FS_RECTF rect)
        {
            // rect starts as Native.FS_RECTF.Empty and is passed by ref, so the native call fills
            // it in place. On failure the caller still receives the Empty value.
            rect = Native.FS_RECTF.Empty;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_GetLooseCharBox(text_page, index, ref rect);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public bool FPDFText_GetMatrix(IntPtr text_page, int index, out Native.FS_MATRIX matrix)
        {
            // The matrix is preset to Native.FS_MATRIX.Empty for the same reason as the loose box
            // rectangle above.
            matrix = Native.FS_MATRIX.Empty;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_GetMatrix(text_page, index, ref matrix);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }
        public bool FPDFText_GetCharOrigin(IntPtr text_page, int index, out double x, out double y)
        {
            // x and y start at 0 so they are assigned before being passed by ref.
            x = 0;
            y = 0;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_GetCharOrigin(text_page, index, ref x, ref y);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public int FPDFText_GetCharIndexAtPos(IntPtr text_page, double x, double y, double xTolerance, double yTolerance)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                // The coordinates and both tolerances are forwarded without checks, and the native
                // index result is returned as is.
                return _FPDFText_GetCharIndexAtPos(text_page, x, y, xTolerance, yTolerance);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// Copies count characters starting at start_index into a managed string through a pinned
        /// char buffer that the native call writes directly.
        /// </summary>
        public unsafe string FPDFText_GetText(IntPtr text_page, int start_index, int count)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                // The buffer has one extra slot for the terminating character the native call
                // writes; for example, a count of 5 allocates 6 chars. A count below -1 makes the
                // array size negative and throws OverflowException.
                var buffer = new char[count + 1];
                // fixed pins the array so the garbage collector cannot move it while native code
                // writes through the pointer.
                fixed (char* bufferPtr = buffer)
                {
                    var num = _FPDFText_GetText(text_page, start_index, count, (IntPtr)bufferPtr);
                    // num includes the terminator, so one is subtracted. A num of 6 yields a
                    // 5-character string, and a num of 0 or 1 yields an empty string through
                    // Math.Max.
                    return new string(buffer, 0, Math.Max(num - 1, 0));
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }
        public int FPDFText_CountRects(IntPtr text_page, int start_index, int count)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_CountRects(text_page, start_index, count);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// The order here is left, top, right, bottom, matching FPDFLink_GetRect but not the page
        /// box getters, which use left, bottom, right, top. All four start at 0 so a failed call
        /// leaves zeros.
        /// </summary>
        public bool FPDFText_GetRect(IntPtr text_page, int rect_index, out double left, out double top, out double right, out double bottom)
        {
            left = 0;
            top = 0;
            right = 0;
            bottom = 0;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_GetRect(text_page, rect_index, ref left, ref top, ref right, ref bottom);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public string FPDFText_GetBoundedText(IntPtr text_page, double left, double top, double right, double bottom)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return GetString((data, len) =>
                {
                    // The native count is doubled before GetString sees it; a native result of 6
                    // makes the delegate return 12. The len received is narrowed to int for the
                    // native call.
                    return (_FPDFText_GetBoundedText(text_page, left, top, right, bottom, data, (int)len) * 2);
                });
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public IntPtr FPDFText_FindStart(IntPtr text_page, string findwhat, uint flags, int start_index)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                // flags is converted from uint to nint for the native call; other arguments pass
                // unchanged, and the search handle is returned raw.
                return _FPDFText_FindStart(text_page, findwhat, (nint)flags, start_index);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public bool FPDFText_FindNext(IntPtr handle)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                // The bool result is returned directly; the wrapper keeps no search state between
                // calls.
                return _FPDFText_FindNext(handle);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public bool FPDFText_FindPrev(IntPtr handle)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_FindPrev(handle);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public int FPDFText_GetSchResultIndex(IntPtr handle)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_GetSchResultIndex(handle);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public int FPDFText_GetSchCount(IntPtr handle)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFText_GetSchCount(handle);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public void FPDFText_FindClose(IntPtr handle)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                _FPDFText_FindClose(handle);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// The returned link-page handle is the IntPtr that the FPDFLink_* methods below take as
        /// link_page.
        /// </summary>
        public IntPtr FPDFLink_LoadWebLinks(IntPtr text_page)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFLink_LoadWebLinks(text_page);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }
        public int FPDFLink_CountWebLinks(IntPtr link_page)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFLink_CountWebLinks(link_page);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public string FPDFLink_GetURL(IntPtr link_page, int link_index)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return GetString((data, len) =>
                {
                    // As with the bounded text reader, the native count is doubled before being
                    // returned to GetString. A native result of 10 is reported as 20.
                    return (_FPDFLink_GetURL(link_page, link_index, data, (int)len) * 2);
                });
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public int FPDFLink_CountRects(IntPtr link_page, int link_index)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFLink_CountRects(link_page, link_index);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public bool FPDFLink_GetRect(IntPtr link_page, int link_index, int rect_index, out double left, out double top, out double right, out double bottom)
        {
            // The four coordinates are zeroed before being passed by ref, so they are assigned
            // even when the native call writes nothing.
            left = 0;
            top = 0;
            right = 0;
            bottom = 0;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFLink_GetRect(link_page, link_index, rect_index, ref left, ref top, ref right, ref bottom);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public bool FPDFLink_GetTextRange(IntPtr link_page, int link_index, out int start_char_index, out int char_count)
        {
            // Both outputs start at 0, so a failed lookup reports an empty range starting at index
            // 0.
            start_char_index = 0;
            char_count = 0;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFLink_GetTextRange(link_page, link_index, ref start_char_index, ref char_count);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public void FPDFLink_CloseWebLinks(IntPtr link_page)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                _FPDFLink_CloseWebLinks(link_page);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// Both thumbnail readers use GetArray&lt;byte&gt; with the same delegate shape. The native
        /// call receives the buffer pointer and length, and its return value goes back to GetArray
        /// as the size.
        /// </summary>
        public byte[] FPDFPage_GetDecodedThumbnailData(IntPtr page)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return GetArray<byte>((data, len) =>
                {
                    return _FPDFPage_GetDecodedThumbnailData(page, data, len);
                }, false);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public byte[] FPDFPage_GetRawThumbnailData(IntPtr page)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return GetArray<byte>((data, len) =>
                {
                    return _FPDFPage_GetRawThumbnailData(page, data, len);
                }, false);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public IntPtr FPDFPage_GetThumbnailAsBitmap(IntPtr page)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                // The bitmap handle is returned raw; the wrapper neither wraps nor releases it.
                return _FPDFPage_GetThumbnailAsBitmap(page);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }
        /// <summary>
        /// The box setters take left, bottom, right, top and return nothing, so there is no success
        /// flag to check after any of them.
        /// </summary>
        public void FPDFPage_SetMediaBox(IntPtr page, float left, float bottom, float right, float top)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                _FPDFPage_SetMediaBox(page, left, bottom, right, top);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public void FPDFPage_SetCropBox(IntPtr page, float left, float bottom, float right, float top)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                _FPDFPage_SetCropBox(page, left, bottom, right, top);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public void FPDFPage_SetBleedBox(IntPtr page, float left, float bottom, float right, float top)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                _FPDFPage_SetBleedBox(page, left, bottom, right, top);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public void FPDFPage_SetTrimBox(IntPtr page, float left, float bottom, float right, float top)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                _FPDFPage_SetTrimBox(page, left, bottom, right, top);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public void FPDFPage_SetArtBox(IntPtr page, float left, float bottom, float right, float top)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                _FPDFPage_SetArtBox(page, left, bottom, right, top);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }
        public bool FPDFPage_GetMediaBox(IntPtr page, out float left, out float bottom, out float right, out float top)
        {
            // The four coordinates are zeroed first and passed by ref. The same preset applies to
            // every box getter below, so a failed read reports an all-zero box.
            left = 0;
            bottom = 0;
            right = 0;
            top = 0;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFPage_GetMediaBox(page, ref left, ref bottom, ref right, ref top);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }
        public bool FPDFPage_GetCropBox(IntPtr page, out float left, out float bottom, out float right, out float top)
        {
            left = 0;
            bottom = 0;
            right = 0;
            top = 0;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFPage_GetCropBox(page, ref left, ref bottom, ref right, ref top);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }
        public bool FPDFPage_GetBleedBox(IntPtr page, out float left, out float bottom, out float right, out float top)
        {
            left = 0;
            bottom = 0;
            right = 0;
            top = 0;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFPage_GetBleedBox(page, ref left, ref bottom, ref right, ref top);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public bool FPDFPage_GetTrimBox(IntPtr page, out float left, out float bottom, out float right, out float top)
        {
            left = 0;
            bottom = 0;
            right = 0;
            top = 0;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFPage_GetTrimBox(page, ref left, ref bottom, ref right, ref top);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }
        /// <summary>
        /// Same protocol as the other box getters: the bool is the native success flag, and the
        /// coordinates come back in left, bottom, right, top order.
        /// </summary>
        public bool FPDFPage_GetArtBox(IntPtr page, out float left, out float bottom, out float right, out float top)
        {
            left = 0;
            bottom = 0;
            right = 0;
            top = 0;
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFPage_GetArtBox(page, ref left, ref bottom, ref right, ref top);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }
    }


}
