/*
 * Wraps native calls that report their output size. Each delegate is first called with a null
 * pointer and zero size to get the needed length, then again with a pinned managed buffer of that
 * length, and the result is trimmed of its terminator and decoded. Native exports are looked up by
 * the delegate type's own name.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Zalvavia.PDFiumCore;

public partial class PdfiumLib
{
    public nint Instance { get; private set; }

    protected static unsafe T[] GetArray<T>(Func<nint, nint, nint> f, bool nullTerminated = false)
        where T : unmanaged
    {
        var length = f(0, 0);
        // A length of 1 in null-terminated mode covers only the terminator, so it yields an empty
        // array.
        if (length <= (nullTerminated ? 1 : 0))
            return [];

        var result = new T[length];
        fixed (void* r = result)
        {
            f((nint)r, length);

            if (nullTerminated)
            {
                result = [.. result.Take((int)length - 1)];
            }

            return result;
        }
    }

    protected static unsafe string GetByteString(Func<nint, nint, nint> f, bool nullTerminated = true)
    {
        var length = f(0, 0);
        if (length <= (nullTerminated ? 1 : 0))
            return string.Empty;

        byte[] resultBytes = new byte[length];
        fixed (void* result = resultBytes)
        {
            length = f((nint)result, length);
            return Encoding.ASCII.GetString(resultBytes, 0, (int)(nullTerminated ? length - 1 : length));
        }
    }

    protected static unsafe string GetString(Func<nint, nint, nint> f)
    {
        var length = f(0, 0);
        // Length is in bytes of UTF-16. For example, 6 bytes gives 3 chars, and (6 - 1) / 2 = 2
        // chars are read, which drops the terminator.
        if (length / 2 <= 1)
            return string.Empty;

        var result = new char[length / 2];
        fixed (char* r = result)
        {
            length = f((nint)r, length);
            return Marshal.PtrToStringUni((nint)r, (int)((length - 1) / 2));
        }
    }

    protected static unsafe string GetUtf8String(Func<nint, nint, nint> f)
    {
        var length = f(0, 0);
        if (length <= 1)
            return string.Empty;

        byte[] result = new byte[length];
        fixed (byte* r = result)
        {
            length = f((nint)r, length);
            return Encoding.UTF8.GetString(r, (int)length - 1);
        }
    }

    private static T GetExport<T>(nint instance) where T : Delegate
    {
        // NativeLibrary.GetExport throws if no export has that name. TryGetExport returns false
        // instead.
        return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(instance, typeof(T).Name));
    }

    private static bool TryGetExport<T>(nint instance, out T export)
        where T : Delegate
    {
        export = default!;
        if (!NativeLibrary.TryGetExport(instance, typeof(T).Name, out var ptr))
            return false;

        export = Marshal.GetDelegateForFunctionPointer<T>(ptr);
        return true;
    }
}
