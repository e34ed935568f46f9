/*
 * Exposes the PDFium calls for annotations, embedded file attachments, the document catalog,
 * availability-based loading and bookmarks as instance methods of PdfiumLib, each forwarding to
 * the matching underscore-prefixed native delegate. Every method uses the same guard: when
 * _threadSafe is set it acquires the shared _lock with Monitor.Enter, makes the native call inside
 * try, and releases the lock in finally only if it was taken. Input strings are either turned into
 * NUL-terminated byte arrays pinned with fixed or handed to the delegate as managed strings.
 * Output strings come through the GetString or GetByteString helpers, which call a lambda with a
 * buffer and a length. Out parameters get a default value first because they are then passed by
 * ref.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using static Zalvavia.PDFiumCore.PdfiumLib.Native;

namespace Zalvavia.PDFiumCore
{
    public partial class PdfiumLib
    {
        /// <summary>
        /// Reads both endpoints of a line annotation with a single native call made under the
        /// shared lock, and returns that call's bool unchanged.
        /// </summary>
        public bool FPDFAnnot_GetLine(
                IntPtr annot,
                out FS_POINTF start,
                out FS_POINTF end)
        {
            // Both points must be assigned before C# allows passing them by ref, so they start as
            // FS_POINTF.Empty and keep that value if the native side writes nothing.
            start = FS_POINTF.Empty;
            end = FS_POINTF.Empty;
            // Monitor.Enter sets lockTaken itself, so the finally block knows whether this thread
            // owns the lock; with _threadSafe false the flag stays false and nothing is released.
            bool lockTaken = false;
            if (_threadSafe)
            {
                // The ref overload sets lockTaken together with acquiring the lock, so an
                // exception during acquisition can't leave the flag claiming a lock that was never
                // taken.
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // The return sits inside try, so the finally block releases the lock whether the
                // native call returns or throws, before control leaves the method.
                return _FPDFAnnot_GetLine(annot, ref start, ref end);
            }
            finally
            {
                // Exit on a monitor this thread doesn't hold throws SynchronizationLockException,
                // which is why release depends on lockTaken rather than on _threadSafe.
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Sets an annotation border from a horizontal corner radius, a vertical corner radius and
        /// a width; all three floats pass through with no range check in this method.
        /// </summary>
        public bool FPDFAnnot_SetBorder(
                IntPtr annot,
                float horizontal_radius,
                float vertical_radius,
                float border_width)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // The native bool is the only result; the border values themselves aren't read
                // back here, that is what FPDFAnnot_GetBorder does.
                return _FPDFAnnot_SetBorder(annot, horizontal_radius, vertical_radius, border_width);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Reads back the same three floats that FPDFAnnot_SetBorder writes, each through a ref
        /// argument filled by one native call.
        /// </summary>
        public bool FPDFAnnot_GetBorder(
                IntPtr annot,
                out float horizontal_radius,
                out float vertical_radius,
                out float border_width)
        {
            // The three outs start at 0 so they can be passed by ref; a caller that ignores the
            // return value sees zeros when the native call leaves them untouched.
            horizontal_radius = 0;
            vertical_radius = 0;
            border_width = 0;
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_GetBorder(annot, ref horizontal_radius, ref vertical_radius, ref border_width);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Fetches the JavaScript of one form additional action of an annotation; _event picks the
        /// action and goes to the native call unchecked, alongside the form handle hHandle.
        /// </summary>
        public string FPDFAnnot_GetFormAdditionalActionJavaScript(IntPtr hHandle, IntPtr annot, int _event)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // GetString hands the lambda a buffer and its length; the lambda adds the captured
                // handles and event code and forwards everything to the native call, still inside
                // the lock.
                return GetString((data, len) => _FPDFAnnot_GetFormAdditionalActionJavaScript(hHandle, annot, _event, data, len));
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Asks whether the annotation dictionary holds key, passing the key as a NUL-terminated
        /// UTF-8 byte string.
        /// </summary>
        public unsafe bool FPDFAnnot_HasKey(IntPtr annot, string key)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // The appended "\x00" becomes the C string terminator: the key "Contents" turns
                // into 8 UTF-8 bytes plus one zero byte, 9 in all, while a non-ASCII character
                // takes two to four bytes.
                byte[] utf8Bytes = Encoding.UTF8.GetBytes(key + "\x00");
                // fixed pins the array so the garbage collector can't move it while native code
                // reads it; the pointer is valid only inside this block, so the native side may
                // not keep it after returning.
                fixed (byte* keyPtr = utf8Bytes)
                {
                    return _FPDFAnnot_HasKey(annot, (IntPtr)keyPtr);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Encodes the key the same way as FPDFAnnot_HasKey and returns the native value-type code
        /// for that key as a plain int, with no mapping here.
        /// </summary>
        public unsafe int FPDFAnnot_GetValueType(IntPtr annot, string key)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // The terminator is appended before encoding, so the zero byte is always the last
                // element of the array whatever the key's length.
                byte[] utf8Bytes = Encoding.UTF8.GetBytes(key + "\x00");
                fixed (byte* keyPtr = utf8Bytes)
                {
                    return _FPDFAnnot_GetValueType(annot, (IntPtr)keyPtr);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Only the key becomes a pinned UTF-8 byte string here; value is handed over as a managed
        /// string, so its encoding follows the native delegate's declaration.
        /// </summary>
        public unsafe bool FPDFAnnot_SetStringValue(IntPtr annot, string key, string value)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                byte[] utf8Bytes = Encoding.UTF8.GetBytes(key + "\x00");
                fixed (byte* keyPtr = utf8Bytes)
                {
                    // The pinned key and the managed value go out in the same call, so the key
                    // bytes stay fixed until the native side has finished with both.
                    return _FPDFAnnot_SetStringValue(annot, (IntPtr)keyPtr, value);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Unlike the neighbouring key methods, key goes to the native delegate as a managed
        /// string, so no UTF-8 array is built here and its conversion depends on that delegate.
        /// </summary>
        public string FPDFAnnot_GetStringValue(IntPtr annot, string key)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // The lambda captures annot and key; GetString supplies only the buffer and length
                // on each invocation.
                return GetString((data, len) => _FPDFAnnot_GetStringValue(annot, key, data, len));
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Reads a numeric entry under key into value, using the same NUL-terminated UTF-8 key as
        /// FPDFAnnot_HasKey.
        /// </summary>
        public unsafe bool FPDFAnnot_GetNumberValue(IntPtr annot, string key, out float value)
        {
            // value starts at 0 so it can be passed by ref, and stays 0 whenever the native call
            // doesn't write it.
            value = 0;
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                byte[] utf8Bytes = Encoding.UTF8.GetBytes(key + "\x00");
                fixed (byte* keyPtr = utf8Bytes)
                {
                    return _FPDFAnnot_GetNumberValue(annot, (IntPtr)keyPtr, ref value);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Sets the appearance stream for one appearance mode; a null value goes to the native call
        /// as a zero pointer instead of being converted.
        /// </summary>
        public bool FPDFAnnot_SetAP(IntPtr annot, int appearanceMode, string value)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // The null branch allocates nothing, so this path has nothing to free and no inner
                // try.
                if (value == null)
                {
                    return _FPDFAnnot_SetAP(annot, appearanceMode, IntPtr.Zero);
                }
                else
                {
                    // StringToHGlobalUni copies value into unmanaged memory as UTF-16 with a
                    // terminating zero character, so a 3-character string takes 8 bytes.
                    IntPtr valuePtr = Marshal.StringToHGlobalUni(value);
                    // The inner try frees the copy even if the native call throws, and it
                    // completes before the outer finally, so the memory is released while the lock
                    // is still held.
                    try
                    {
                        return _FPDFAnnot_SetAP(annot, appearanceMode, valuePtr);
                    }
                    finally
                    {
                        // The unmanaged copy isn't tracked by the garbage collector, so without
                        // this call every SetAP with a non-null value would leave its buffer
                        // allocated.
                        Marshal.FreeHGlobal(valuePtr);
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Reads the appearance stream for one mode back as a string through GetString, the
        /// read-side counterpart of FPDFAnnot_SetAP.
        /// </summary>
        public string FPDFAnnot_GetAP(IntPtr annot, int appearanceMode)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return GetString((data, len) => _FPDFAnnot_GetAP(annot, appearanceMode, data, len));
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Looks up another annotation referenced from this one under key; the key is encoded as in
        /// FPDFAnnot_HasKey, and the returned handle comes back without a zero check.
        /// </summary>
        public unsafe IntPtr FPDFAnnot_GetLinkedAnnot(IntPtr annot, string key)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                byte[] utf8Bytes = Encoding.UTF8.GetBytes(key + "\x00");
                fixed (byte* linkPtr = utf8Bytes)
                {
                    return _FPDFAnnot_GetLinkedAnnot(annot, (IntPtr)linkPtr);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Returns the annotation flags as a raw int bit set; no bit is interpreted in this method.
        /// </summary>
        public int FPDFAnnot_GetFlags(IntPtr annot)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_GetFlags(annot);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// flags goes through as one int; nothing here merges it with the current value, so any
        /// combining with FPDFAnnot_GetFlags is up to the caller.
        /// </summary>
        public bool FPDFAnnot_SetFlags(IntPtr annot, int flags)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_SetFlags(annot, flags);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Form-field flags need the form handle as well as the annotation, unlike
        /// FPDFAnnot_GetFlags, which takes only the annotation.
        /// </summary>
        public int FPDFAnnot_GetFormFieldFlags(IntPtr handle, IntPtr annot)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_GetFormFieldFlags(handle, annot);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Writes form-field flags through the form handle; like FPDFAnnot_SetFlags it passes the
        /// int unchanged.
        /// </summary>
        public bool FPDFAnnot_SetFormFieldFlags(IntPtr handle, IntPtr annot, int flags)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_SetFormFieldFlags(handle, annot, flags);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// point arrives as a by-value copy of the caller's struct, so passing it by ref to the
        /// native call can't alter the caller's FS_POINTF.
        /// </summary>
        public IntPtr FPDFAnnot_GetFormFieldAtPoint(IntPtr hHandle, IntPtr page, FS_POINTF point)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // The returned annotation handle is forwarded without a zero check; callers test
                // it themselves before using it.
                return _FPDFAnnot_GetFormFieldAtPoint(hHandle, page, ref point);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Field name read through GetString with the form handle and annotation captured by the
        /// lambda.
        /// </summary>
        public string FPDFAnnot_GetFormFieldName(IntPtr hHandle, IntPtr annot)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return GetString((data, len) => _FPDFAnnot_GetFormFieldName(hHandle, annot, data, len));
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Same GetString path as FPDFAnnot_GetFormFieldName, asking the native side for the
        /// alternate name instead.
        /// </summary>
        public string FPDFAnnot_GetFormFieldAlternateName(IntPtr hHandle, IntPtr annot)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return GetString((data, len) => _FPDFAnnot_GetFormFieldAlternateName(hHandle, annot, data, len));
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Returns the native field-type code as an int; no translation to an enum happens here.
        /// </summary>
        public int FPDFAnnot_GetFormFieldType(IntPtr hHandle, IntPtr annot)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_GetFormFieldType(hHandle, annot);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Reads the field's current value as a string through the same GetString lambda pattern.
        /// </summary>
        public string FPDFAnnot_GetFormFieldValue(IntPtr hHandle, IntPtr annot)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return GetString((data, len) => _FPDFAnnot_GetFormFieldValue(hHandle, annot, data, len));
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Option count for a field; FPDFAnnot_GetOptionLabel and FPDFAnnot_IsOptionSelected
        /// address options by an index into this set.
        /// </summary>
        public int FPDFAnnot_GetOptionCount(IntPtr hHandle, IntPtr annot)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_GetOptionCount(hHandle, annot);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// index is forwarded without any bounds check against FPDFAnnot_GetOptionCount; whatever
        /// the native call reports for it reaches GetString.
        /// </summary>
        public string FPDFAnnot_GetOptionLabel(IntPtr hHandle, IntPtr annot, int index)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return GetString((data, len) => _FPDFAnnot_GetOptionLabel(hHandle, annot, index, data, len));
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Takes the same option index as FPDFAnnot_GetOptionLabel and returns the native bool
        /// unchanged.
        /// </summary>
        public bool FPDFAnnot_IsOptionSelected(IntPtr handle, IntPtr annot, int index)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_IsOptionSelected(handle, annot, index);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Reads the font size into value; it starts at 0 so it can be passed by ref and stays 0 if
        /// the call leaves it alone.
        /// </summary>
        public bool FPDFAnnot_GetFontSize(IntPtr hHandle, IntPtr annot, out float value)
        {
            value = 0;
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_GetFontSize(hHandle, annot, ref value);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Each channel travels as its own uint with no clamping here, so a value above 255 reaches
        /// the native call unchanged.
        /// </summary>
        public bool FPDFAnnot_SetFontColor(IntPtr handle, IntPtr annot, uint R, uint G, uint B)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_SetFontColor(handle, annot, R, G, B);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Reads the font color channels, one ref argument each.
        /// </summary>
        public bool FPDFAnnot_GetFontColor(IntPtr hHandle, IntPtr annot, out uint R, out uint G, out uint B)
        {
            // All three channels are zeroed on one line so they can be passed by ref; they stay 0
            // if the native call writes nothing.
            R = 0; G = 0; B = 0;
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_GetFontColor(hHandle, annot, ref R, ref G, ref B);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Check state of a checkbox or radio-style field, read through the form handle and
        /// returned as the native bool.
        /// </summary>
        public bool FPDFAnnot_IsChecked(IntPtr hHandle, IntPtr annot)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_IsChecked(hHandle, annot);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Registers which annotation subtypes can receive focus in the form handle, sending the
        /// pinned array and its element count together.
        /// </summary>
        public unsafe bool FPDFAnnot_SetFocusableSubtypes(IntPtr hHandle, int[] subtypes)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // For an empty array fixed gives a null pointer, so the native side sees a zero
                // pointer with count 0; a null array makes subtypes.Length throw
                // NullReferenceException, and the finally block still releases the lock.
                fixed (int* ptr = subtypes)
                {
                    return _FPDFAnnot_SetFocusableSubtypes(hHandle, (IntPtr)ptr, subtypes.Length);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Count of registered focusable subtypes; FPDFAnnot_GetFocusableSubtypes uses it to size
        /// its buffer and reads -1 as failure.
        /// </summary>
        public int FPDFAnnot_GetFocusableSubtypesCount(IntPtr hHandle)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_GetFocusableSubtypesCount(hHandle);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Reads in two steps: the count comes first from FPDFAnnot_GetFocusableSubtypesCount,
        /// which takes and releases the lock on its own, and only then does this method lock for
        /// the fetch.
        /// </summary>
        public unsafe bool FPDFAnnot_GetFocusableSubtypes(IntPtr hHandle, out int[] subtypes)
        {
            // Assigned up front so every early return hands the caller an empty array instead of
            // null.
            subtypes = Array.Empty<int>();

            int count = FPDFAnnot_GetFocusableSubtypesCount(hHandle);
            // -1 means failure and 0 an empty set; both return before any allocation, so the
            // native fetch never runs with a zero-length buffer.
            if (count == -1) { return false; }
            if (count == 0) { return true; }

            // The buffer is sized exactly to the count: a count of 3 gives a 3-element array, and
            // that length is what the native call receives.
            int[] sub = new int[count];
            var result = false;
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // Pinning lasts only for the native call; result is copied out of the fixed block
                // so the check below doesn't need the pointer.
                fixed (int* ptr = sub)
                {
                    result = _FPDFAnnot_GetFocusableSubtypes(hHandle, (IntPtr)ptr, sub.Length);
                }

                // subtypes receives the filled array only on success; on failure it keeps the
                // empty array assigned at the start.
                if (result)
                {
                    subtypes = sub;
                }
                return result;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Returns the link object handle of a link annotation unchanged, without a zero check.
        /// </summary>
        public IntPtr FPDFAnnot_GetLink(IntPtr annot)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_GetLink(annot);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Number of controls in the field that the annotation belongs to, as reported through the
        /// form handle.
        /// </summary>
        public int FPDFAnnot_GetFormControlCount(IntPtr hHandle, IntPtr annot)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_GetFormControlCount(hHandle, annot);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Position of this annotation among the controls counted by FPDFAnnot_GetFormControlCount,
        /// returned as the native int.
        /// </summary>
        public int FPDFAnnot_GetFormControlIndex(IntPtr hHandle, IntPtr annot)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_GetFormControlIndex(hHandle, annot);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Export value read through GetString, with the form handle and annotation captured by the
        /// lambda.
        /// </summary>
        public string FPDFAnnot_GetFormFieldExportValue(IntPtr hHandle, IntPtr annot)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return GetString((data, len) => _FPDFAnnot_GetFormFieldExportValue(hHandle, annot, data, len));
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Stores a URI on the annotation, passed as a NUL-terminated byte string pinned for the
        /// call.
        /// </summary>
        public unsafe bool FPDFAnnot_SetURI(IntPtr annot, string uri)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // The encoding is ASCII whatever the variable name says: .NET's ASCII encoder
                // replaces each character above U+007F with '?', so "café" becomes the bytes of
                // "caf?" followed by the zero terminator.
                byte[] utf8Bytes = System.Text.Encoding.ASCII.GetBytes(uri + "\x00");
                fixed (byte* uriPtr = utf8Bytes)
                {
                    return _FPDFAnnot_SetURI(annot, (IntPtr)uriPtr);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        #region Annotations - attachment annotations
        /// <summary>
        /// Returns the file-attachment object of an annotation as a raw handle, without a zero
        /// check.
        /// </summary>
        public IntPtr FPDFAnnot_GetFileAttachment(IntPtr annot)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_GetFileAttachment(annot);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// name goes to the delegate as a managed string, so its conversion to native text follows
        /// the delegate's declaration.
        /// </summary>
        public IntPtr FPDFAnnot_AddFileAttachment(IntPtr annot, string name)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAnnot_AddFileAttachment(annot, name);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }
        #endregion

        /// <summary>
        /// Number of document-level attachments; FPDFDoc_GetAttachment and FPDFDoc_DeleteAttachment
        /// take indexes into this set.
        /// </summary>
        public int FPDFDoc_GetAttachmentCount(IntPtr document)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFDoc_GetAttachmentCount(document);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Adds an attachment named name and returns its handle, with name passed as a managed
        /// string.
        /// </summary>
        public IntPtr FPDFDoc_AddAttachment(IntPtr document, string name)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFDoc_AddAttachment(document, name);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// index goes through without a bounds check against FPDFDoc_GetAttachmentCount.
        /// </summary>
        public IntPtr FPDFDoc_GetAttachment(IntPtr document, int index)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFDoc_GetAttachment(document, index);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Deletes by index; after a successful delete the count from FPDFDoc_GetAttachmentCount is
        /// what callers re-read before using further indexes.
        /// </summary>
        public bool FPDFDoc_DeleteAttachment(IntPtr document, int index)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFDoc_DeleteAttachment(document, index);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Attachment name read through GetString.
        /// </summary>
        public string FPDFAttachment_GetName(IntPtr attachment)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return GetString((data, len) => _FPDFAttachment_GetName(attachment, data, len));
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Same NUL-terminated UTF-8 key encoding as FPDFAnnot_HasKey, applied to an attachment.
        /// </summary>
        public unsafe bool FPDFAttachment_HasKey(IntPtr attachment, string key)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                byte[] utf8Bytes = Encoding.UTF8.GetBytes(key + "\x00");
                fixed (byte* keyPtr = utf8Bytes)
                {
                    return _FPDFAttachment_HasKey(attachment, (IntPtr)keyPtr);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Returns the native value-type code for key, encoded as in FPDFAttachment_HasKey.
        /// </summary>
        public unsafe int FPDFAttachment_GetValueType(IntPtr attachment, string key)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                byte[] utf8Bytes = Encoding.UTF8.GetBytes(key + "\x00");
                fixed (byte* keyPtr = utf8Bytes)
                {
                    return _FPDFAttachment_GetValueType(attachment, (IntPtr)keyPtr);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// The key is pinned UTF-8 while value goes as a managed string, mirroring
        /// FPDFAnnot_SetStringValue.
        /// </summary>
        public unsafe bool FPDFAttachment_SetStringValue(IntPtr attachment, string key, string value)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                byte[] utf8Bytes = Encoding.UTF8.GetBytes(key + "\x00");
                fixed (byte* keyPtr = utf8Bytes)
                {
                    return _FPDFAttachment_SetStringValue(attachment, (IntPtr)keyPtr, value);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Reads a string entry under key, combining the manual key encoding with the GetString
        /// buffer pattern.
        /// </summary>
        public unsafe string FPDFAttachment_GetStringValue(IntPtr attachment, string key)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // The key is encoded once, outside the lambda, so the same byte array serves every
                // time GetString invokes the lambda.
                byte[] utf8Key = Encoding.UTF8.GetBytes(key + "\x00");
                return GetString((data, len) =>
                {
                    // A fixed local can't be used inside a lambda, so the pinning has to happen in
                    // here, separately for each invocation; the pointer is valid only until the
                    // lambda returns.
                    fixed (byte* keyPtr = utf8Key)
                    {
                        return _FPDFAttachment_GetStringValue(attachment, (IntPtr)keyPtr, data, len);
                    }
                });
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Replaces an attachment's file contents with the pinned bytes of contents, passing their
        /// length alongside.
        /// </summary>
        public unsafe bool FPDFAttachment_SetFile(IntPtr attachment, IntPtr document, byte[] contents)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // An empty array pins to a null pointer and sends length 0; a null array throws
                // NullReferenceException on contents.Length, and the lock is still released.
                fixed (byte* contentsPtr = contents)
                {
                    return _FPDFAttachment_SetFile(attachment, document, (IntPtr)contentsPtr, contents.Length);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Copies an attachment's file into a new managed array using a size query followed by a
        /// fill call, both under one lock.
        /// </summary>
        public unsafe bool FPDFAttachment_GetFile(IntPtr attachment, out byte[] contents)
        {
            // Starts as an empty array so every failure path returns false with a non-null, empty
            // result.
            contents = Array.Empty<byte>();
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // outLen is nint so it can carry the native-sized length both into and out of the
                // calls.
                nint outLen = 0;
                // The first call passes no buffer and a capacity of 0 only to learn the required
                // size, which the native side writes back into outLen.
                if (!_FPDFAttachment_GetFile(attachment, IntPtr.Zero, outLen, ref outLen))
                {
                    return false;
                }

                // An empty attachment counts as success with the empty array, skipping both the
                // allocation and the second call.
                if (outLen == 0)
                {
                    return true;
                }

                // The buffer matches the reported size: a first call reporting 1024 gives a
                // 1024-byte array, and 1024 is the capacity passed to the second call.
                byte[] buf = new byte[outLen];
                fixed (byte* ptr = buf)
                {
                    // outLen is both the capacity and the ref target; the value written back here
                    // isn't read afterwards, and contents always gets the whole buffer.
                    if (!_FPDFAttachment_GetFile(attachment, (IntPtr)ptr, outLen, ref outLen))
                    {
                        return false;
                    }
                }

                // contents is replaced only after the second call succeeds, so a failed fill
                // leaves the caller with the empty array.
                contents = buf;
                return true;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Subtype string of the attachment, read through GetString.
        /// </summary>
        public string FPDFAttachment_GetSubtype(IntPtr attachment)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return GetString((data, len) => _FPDFAttachment_GetSubtype(attachment, data, len));
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        #region Catalog
        /// <summary>
        /// Returns the native bool for whether the document catalog marks the document as tagged.
        /// </summary>
        public bool FPDFCatalog_IsTagged(IntPtr document)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFCatalog_IsTagged(document);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// language goes to the delegate as a managed string, so its conversion follows the
        /// delegate's declaration.
        /// </summary>
        public bool FPDFCatalog_SetLanguage(IntPtr document, string language)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFCatalog_SetLanguage(document, language);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }
        #endregion

        #region Document loading APIs with availability testing
        /// <summary>
        /// Creates the availability object that FPDFAvail_IsDocAvail, IsPageAvail, IsFormAvail,
        /// IsLinearized, GetDocument and Destroy all take as avail.
        /// </summary>
        public IntPtr FPDFAvail_Create(IntPtr file_avail, IntPtr file)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAvail_Create(file_avail, file);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Returns nothing; when _threadSafe is set, holding the lock keeps destruction from
        /// overlapping any other wrapped call on this instance.
        /// </summary>
        public void FPDFAvail_Destroy(IntPtr avail)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                _FPDFAvail_Destroy(avail);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Returns the native status code as an int; hints is forwarded as a raw pointer.
        /// </summary>
        public int FPDFAvail_IsDocAvail(IntPtr avail, IntPtr hints)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAvail_IsDocAvail(avail, hints);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Opens the document through the availability object and reports a failure code in error
        /// when no handle comes back.
        /// </summary>
        public IntPtr FPDFAvail_GetDocument(IntPtr avail, string password, out int error)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // error is an out parameter, so it is set to 0 first and stays 0 on success.
                error = 0;
                var document = _FPDFAvail_GetDocument(avail, password);
                // Only a zero handle leads to reading the error code; a valid handle never touches
                // it.
                if (document == IntPtr.Zero)
                {
                    // GetLastWin32Error returns the code saved by the most recent platform-invoke
                    // call on this thread that records one, so it is read right after the failing
                    // call, before another interop call can replace it.
                    error = Marshal.GetLastWin32Error();
                }
                return document;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Returns the first page number as the native int; doc is a document handle, not the
        /// availability object.
        /// </summary>
        public int FPDFAvail_GetFirstPageNum(IntPtr doc)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAvail_GetFirstPageNum(doc);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// page_index and hints pass through unchecked, and the native status code is returned as
        /// is.
        /// </summary>
        public int FPDFAvail_IsPageAvail(IntPtr avail, int page_index, IntPtr hints)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAvail_IsPageAvail(avail, page_index, hints);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Form availability status as a native int, with hints forwarded.
        /// </summary>
        public int FPDFAvail_IsFormAvail(IntPtr avail, IntPtr hints)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAvail_IsFormAvail(avail, hints);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Returns the native linearization status code as an int, with no mapping.
        /// </summary>
        public int FPDFAvail_IsLinearized(IntPtr avail)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                return _FPDFAvail_IsLinearized(avail);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }
        #endregion

        #region Bookmarks

        /// <summary>Returns the first child of a bookmark item.</summary>
        /// <param name="document">Handle to document. Returned by FPDF_LoadDocument.</param>
        /// <param name="bookmark">Handle to the bookmark.</param>
        public IntPtr FPDFBookmark_GetFirstChild(IntPtr document, IntPtr bookmark)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // The child handle comes back without a zero check; walking a level means calling
                // FPDFBookmark_GetNextSibling on it until the caller's own end test stops the
                // walk.
                return _FPDFBookmark_GetFirstChild(document, bookmark);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>Returns the sibling bookmark item of a bookmark item.</summary>
        /// <param name="document">Handle to document. Returned by FPDF_LoadDocument.</param>
        /// <param name="bookmark">
        /// Handle to the bookmark. Returned by <c>FPDFBookmark_GetFirstChild()</c>
        /// or this function.
        /// </param>
        public IntPtr FPDFBookmark_GetNextSibling(IntPtr document, IntPtr bookmark)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // The sibling handle is returned unchanged; this method keeps no position, so each
                // step of a walk is a separate call holding the lock.
                return _FPDFBookmark_GetNextSibling(document, bookmark);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>Returns the title of a bookmark.</summary>
        /// <param name="bookmark">
        /// Handle to the bookmark. Returned by <c>FPDFBookmark_GetFirstChild()</c> or
        /// <c>FPDFBookmark_GetNextSibling()</c>.
        /// </param>
        public string FPDFBookmark_GetTitle(IntPtr bookmark)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // Title read through GetString, with the bookmark captured by the lambda.
                return GetString((data, len) => _FPDFBookmark_GetTitle(bookmark, data, len));
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Returns the number of children of a bookmark.
        /// </summary>
        /// <param name="bookmark">
        /// Handle to the bookmark. Returned by <c>FPDFBookmark_GetFirstChild()</c> or
        /// <c>FPDFBookmark_GetNextSibling()</c>.
        /// </param>
        /// <remarks>
        /// <para>Positive values indicate that this bookmark is open and has <c>count</c> children.</para>
        /// <para>Negative values indicate this bookmark is closed and has <c>-count</c> children.</para>
        /// <para>Zero values indicate this bookmark has no children.</para>
        /// </remarks>
        public int FPDFBookmark_GetCount(IntPtr bookmark)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // The signed count is returned untouched; the sign carries the open or closed
                // state and isn't split off here.
                return _FPDFBookmark_GetCount(bookmark);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Find the bookmark with the specified title, using depth-first search.
        /// </summary>
        /// <param name="document">Handle to document. Returned by FPDF_LoadDocument.</param>
        /// <param name="title">The UTF-16LE encoded Unicode title for which to search.</param>
        public IntPtr FPDFBookmark_Find(IntPtr document, string title)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // title goes to the delegate as a managed string, so its conversion to native text
                // follows that delegate's declaration.
                return _FPDFBookmark_Find(document, title);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Get the destination associated with the bookmark.
        /// </summary>
        /// <param name="document">Handle to document. Returned by FPDF_LoadDocument.</param>
        /// <param name="bookmark">
        /// Handle to the bookmark. Returned by <c>FPDFBookmark_GetFirstChild()</c> or
        /// <c>FPDFBookmark_GetNextSibling()</c>.
        /// </param>
        public IntPtr FPDFBookmark_GetDest(IntPtr document, IntPtr bookmark)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // The destination handle is returned without a zero check.
                return _FPDFBookmark_GetDest(document, bookmark);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Get the name of the destination associated with the bookmark.
        /// </summary>
        /// <param name="document">Handle to document. Returned by FPDF_LoadDocument.</param>
        /// <param name="bookmark">
        /// Handle to the bookmark. Returned by <c>FPDFBookmark_GetFirstChild()</c> or
        /// <c>FPDFBookmark_GetNextSibling()</c>.
        /// </param>
        public string? FPDFBookmark_GetDestName(IntPtr document, IntPtr bookmark)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // Uses GetByteString instead of GetString and passes true as its second argument;
                // the result may be null, as the string? return type allows.
                return GetByteString((data, len) => _FPDFBookmark_GetDestName(document, bookmark, data, len), true);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>Get the action associated with a bookmark.</summary>
        /// <param name="bookmark">
        /// Handle to the bookmark. Returned by <c>FPDFBookmark_GetFirstChild()</c> or
        /// <c>FPDFBookmark_GetNextSibling()</c>.
        /// </param>
        public IntPtr FPDFBookmark_GetAction(IntPtr bookmark)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // The action handle is forwarded unchanged and is what FPDFAction_GetType takes.
                return _FPDFBookmark_GetAction(bookmark);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Get the type of the action.
        /// </summary>
        /// <param name="action">
        /// Handle to the action. Returned by <c>FPDFBookmark_GetAction()</c>.
        /// </param>
        public uint FPDFAction_GetType(IntPtr action)
        {
            bool lockTaken = false;
            if (_threadSafe)
            {
                System.Threading.Monitor.Enter(_lock, ref lockTaken);
            }

            try
            {
                // The native result is cast to uint so the public method returns an unsigned type
                // code whatever type the delegate declares.
                return (uint)_FPDFAction_GetType(action);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lock);
                }
            }
        }
        #endregion
    }
}
