/*
 * Wraps native PDF calls for page-object stroke, fill and dash settings, path segments and path
 * building, text objects and fonts, form objects, SDK callbacks and form-fill events. Each public
 * method takes the shared `_lock` monitor only when `_threadSafe` is set, forwards its arguments
 * to the matching underscore-prefixed delegate, and releases the monitor in `finally` only if it
 * was acquired. Out parameters are zeroed before the call, and managed arrays are pinned with
 * `fixed` for exactly the duration of the native call. String and byte results are gathered by the
 * `GetString`, `GetUtf8String` and `GetArray` helpers, which receive a callback that forwards a
 * buffer pointer and length to the native function. Every method holds the lock on its own, so a
 * sequence of calls is not atomic as a whole.
 */
using System.Threading;

namespace Zalvavia.PDFiumCore;

public partial class PdfiumLib
{
    /// <summary>
    /// `width` is passed by `ref` rather than `out`, so the caller's incoming value is handed to
    /// the native call and stays in place unless the native side writes to it. Contrast the getters
    /// below that zero an `out` value first.
    /// </summary>
    public bool FPDFPageObj_GetStrokeWidth(nint page_object, ref float width)
    {
        // The flag must start false because `Monitor.Enter` only sets it, and the `finally` block
        // relies on it to decide whether to release.
        var lockTaken = false;
        // The `ref` overload of `Monitor.Enter` sets `lockTaken` to true only once the monitor is
        // actually held. When `_threadSafe` is false the native call runs with no synchronization
        // at all.
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPageObj_GetStrokeWidth(page_object, ref width);
        }
        finally
        {
            // `Monitor.Exit` on a monitor this thread does not own throws
            // `SynchronizationLockException`. Gating it on `lockTaken` covers both the
            // unsynchronized mode and an `Enter` that never completed.
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    /// <summary>
    /// The native integer is returned as-is; no mapping to named join styles happens in this layer.
    /// </summary>
    public int FPDFPageObj_GetLineJoin(nint page_object)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPageObj_GetLineJoin(page_object);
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
    /// `line_join` is forwarded without any range check here, so an out-of-range value reaches the
    /// native side and only its boolean result reports the outcome.
    /// </summary>
    public bool FPDFPageObj_SetLineJoin(nint page_object, int line_join)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPageObj_SetLineJoin(page_object, line_join);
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
    /// Returns the raw integer cap style exactly as the native getter reports it.
    /// </summary>
    public int FPDFPageObj_GetLineCap(nint page_object)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPageObj_GetLineCap(page_object);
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
    /// Like `SetLineJoin`, the cap value is not validated before forwarding.
    /// </summary>
    public bool FPDFPageObj_SetLineCap(nint page_object, int line_cap)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPageObj_SetLineCap(page_object, line_cap);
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
    /// The four channels are `uint` and are not clamped here. A value such as 300 for `R` is passed
    /// through unchanged, and rejecting it is left to the native call's return value.
    /// </summary>
    public bool FPDFPageObj_SetFillColor(nint page_object, uint R, uint G, uint B, uint A)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPageObj_SetFillColor(page_object, R, G, B, A);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    public bool FPDFPageObj_GetFillColor(nint page_object,
        out uint R, out uint G, out uint B, out uint A)
    {
        // Zeroing all four channels first gives the caller defined values if the native call
        // returns false without writing them. The variables must also be assigned before they can
        // be passed by `ref`.
        R = G = B = A = 0;
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPageObj_GetFillColor(page_object, ref R, ref G, ref B, ref A);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    public bool FPDFPageObj_GetDashPhase(nint page_object, out float phase)
    {
        // The zero is what the caller sees when the native getter fails without writing `phase`.
        phase = 0;
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPageObj_GetDashPhase(page_object, ref phase);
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
    /// Only the phase changes here; the dash lengths are set through `FPDFPageObj_SetDashArray`,
    /// which also takes a phase.
    /// </summary>
    public bool FPDFPageObj_SetDashPhase(nint page_object, float phase)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPageObj_SetDashPhase(page_object, phase);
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
    /// The count here is read under its own lock hold. `FPDFPageObj_GetDashArray` re-reads it
    /// internally rather than trusting a count obtained from this method.
    /// </summary>
    public int FPDFPageObj_GetDashCount(nint page_object)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPageObj_GetDashCount(page_object);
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
    /// Sizes the output array from the object's current dash count and fills it in one lock hold.
    /// Callers therefore never supply a length, and the returned array always matches the count
    /// read at that moment.
    /// </summary>
    public unsafe bool FPDFPageObj_GetDashArray(nint page_object, out float[] dash_array)
    {
        // The empty array is what the caller gets both for a dash-less object and for an exception
        // before the fill.
        dash_array = [];
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            // Calling the delegate directly keeps the count read and the array fill inside the
            // same lock hold. With `_threadSafe` set, no other wrapper call can change the dash
            // pattern between the two steps.
            var count = _FPDFPageObj_GetDashCount.Invoke(page_object);
            // A zero count returns true with the empty array and skips the second native call
            // entirely.
            if (count == 0)
            {
                return true;
            }

            // The buffer is sized exactly to `count`: for a count of 4, a four-element array is
            // allocated and its address is passed along with 4.
            dash_array = new float[count];
            // Pinning stops the garbage collector from moving the array while native code writes
            // through the raw pointer. The pin ends when the block exits, which happens after the
            // native call has returned.
            fixed (float* farr = dash_array)
            {
                return _FPDFPageObj_GetDashArray(page_object, (nint)farr, count);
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
    /// The phase is always sent together with the lengths, so setting an empty array still applies
    /// `phase`.
    /// </summary>
    public unsafe bool FPDFPageObj_SetDashArray(nint page_object, float[] dash_array,
        float phase)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            // An empty array is sent as a zero pointer with length 0. A null array throws here
            // instead, after the lock is taken, and the `finally` block still releases the lock.
            if (dash_array.Length == 0)
            {
                return _FPDFPageObj_SetDashArray(page_object,
                    nint.Zero, 0, phase);
            }

            // The array stays pinned only for the duration of the native call, with its full
            // `Length` passed as the count; for three lengths, the pointer and 3 are sent.
            fixed (float* farr = dash_array)
            {
                return _FPDFPageObj_SetDashArray(page_object,
                    (nint)farr, dash_array.Length, phase);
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
    /// This count and each later `FPDFPath_GetPathSegment` call take the lock separately. Another
    /// thread can therefore change the path between reading the count and fetching segments.
    /// </summary>
    public int FPDFPath_CountSegments(nint path)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPath_CountSegments(path);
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
    /// The returned segment handle comes straight from native code, and the index is not checked
    /// against `FPDFPath_CountSegments` here.
    /// </summary>
    public nint FPDFPath_GetPathSegment(nint path, int index)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPath_GetPathSegment(path, index);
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
    /// Both coordinates are `ref`, so the caller's prior values survive if the native call does not
    /// write them.
    /// </summary>
    public bool FPDFPathSegment_GetPoint(nint segment, ref float x, ref float y)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPathSegment_GetPoint(segment, ref x, ref y);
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
    /// The segment type is returned as a raw integer, with no enum mapping in this layer.
    /// </summary>
    public int FPDFPathSegment_GetType(nint segment)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPathSegment_GetType(segment);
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
    /// Reports only the native close flag for this one segment.
    /// </summary>
    public bool FPDFPathSegment_GetClose(nint segment)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPathSegment_GetClose(segment);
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
    /// Path-building calls such as `MoveTo`, `LineTo`, `BezierTo` and `Close` each lock
    /// independently. A whole figure built from several calls is not protected as a unit.
    /// </summary>
    public bool FPDFPath_MoveTo(nint path, float x, float y)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPath_MoveTo(path, x, y);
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
    /// Coordinates are forwarded unchanged as floats, with no transformation in this layer.
    /// </summary>
    public bool FPDFPath_LineTo(nint path, float x, float y)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPath_LineTo(path, x, y);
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
    /// The three control and end points are forwarded in the same order they are received: `x1`,
    /// `y1`, then `x2`, `y2`, then `x3`, `y3`.
    /// </summary>
    public bool FPDFPath_BezierTo(nint path, float x1, float y1, float x2, float y2,
        float x3, float y3)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPath_BezierTo(path, x1, y1, x2, y2, x3, y3);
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
    /// Takes only the path handle; the native side decides what closing means for the current
    /// figure.
    /// </summary>
    public bool FPDFPath_Close(nint path)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPath_Close(path);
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
    /// `fillmode` is a raw integer passed alongside the separate `stroke` flag, with no validation
    /// here.
    /// </summary>
    public bool FPDFPath_SetDrawMode(nint path, int fillmode, bool stroke)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPath_SetDrawMode(path, fillmode, stroke);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    public bool FPDFPath_GetDrawMode(nint path, out int fillmode, out bool stroke)
    {
        // Both outputs start from known values (0 and false) before being handed to the native
        // getter by `ref`.
        fillmode = 0;
        stroke = false;
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPath_GetDrawMode(path, ref fillmode, ref stroke);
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
    /// Creates a text object from a font name string. `FPDFPageObj_CreateTextObj` does the same
    /// from an already loaded font handle.
    /// </summary>
    public nint FPDFPageObj_NewTextObj(nint document, string font, float font_size)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPageObj_NewTextObj(document, font, font_size);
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
    /// The managed string is passed directly to the delegate; any conversion happens in the
    /// delegate's marshalling.
    /// </summary>
    public bool FPDFText_SetText(nint text_object, string text)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFText_SetText(text_object, text);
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
    /// An empty code array is sent as a zero pointer with count 0. Otherwise, the array is pinned
    /// and its length is passed as the count.
    /// </summary>
    public unsafe bool FPDFText_SetCharcodes(nint text_object, uint[] charcodes)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            if (charcodes.Length == 0)
            {
                return _FPDFText_SetCharcodes(text_object, nint.Zero, 0);
            }

            // The pin is held only while the native call reads the codes, and released when the
            // block exits.
            fixed (uint* codes = charcodes)
            {
                return _FPDFText_SetCharcodes(text_object, (nint)codes, charcodes.Length);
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
    /// The whole font byte array is pinned and its length is cast to `uint` for the size argument.
    /// A null array throws on `data.Length` inside the `try` block, so the lock is still released.
    /// </summary>
    public unsafe nint FPDFText_LoadFont(nint document, byte[] data, int font_type, bool cid)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            fixed (byte* farr = data)
            {
                return _FPDFText_LoadFont(document, (nint)farr, (uint)data.Length, font_type, cid);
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
    /// Only the font name is passed; no font bytes are involved, unlike `FPDFText_LoadFont`.
    /// </summary>
    public nint FPDFText_LoadStandardFont(nint document, string font)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFText_LoadStandardFont(document, font);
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
    /// Unlike `FPDFText_LoadFont`, this takes raw pointers and sizes directly and pins nothing. The
    /// caller must keep both memory blocks valid and unmoved for the duration of the call.
    /// </summary>
    public nint FPDFText_LoadCidType2Font(nint document, nint font_data, uint font_data_size,
        string to_unicode_cmap, nint cid_to_gid_map_data, uint cid_to_gid_map_data_size)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFText_LoadCidType2Font(document, font_data, font_data_size,
                to_unicode_cmap, cid_to_gid_map_data, cid_to_gid_map_data_size);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    public bool FPDFTextObj_GetFontSize(nint text, out float size)
    {
        // The zero is what the caller receives if the native call fails without writing a size.
        size = 0;
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFTextObj_GetFontSize(text, ref size);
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
    /// Releases the native font handle under the same lock as the other calls; the handle is not
    /// nulled or tracked here.
    /// </summary>
    public void FPDFFont_Close(nint font)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FPDFFont_Close(font);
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
    /// Takes a loaded font handle, such as one returned by the font-loading wrappers above, instead
    /// of a font name.
    /// </summary>
    public nint FPDFPageObj_CreateTextObj(nint document, nint font, float font_size)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPageObj_CreateTextObj(document, font, font_size);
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
    /// The native render mode is returned already typed as the `FPDF_TEXT_RENDERMODE` enum.
    /// </summary>
    public Native.FPDF_TEXT_RENDERMODE FPDFTextObj_GetTextRenderMode(nint text)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFTextObj_GetTextRenderMode(text);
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
    /// The enum value is forwarded without checking that it is a defined member.
    /// </summary>
    public bool FPDFTextObj_SetTextRenderMode(nint text,
        Native.FPDF_TEXT_RENDERMODE render_mode)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFTextObj_SetTextRenderMode(text, render_mode);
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
    /// `GetString` receives a callback that forwards its buffer pointer and length to the native
    /// getter along with both handles. Everything the helper does, including repeated callback
    /// calls, runs inside this lock hold.
    /// </summary>
    public string FPDFTextObj_GetText(nint text_object, nint text_page)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetString((data, len) => _FPDFTextObj_GetText(text_object, text_page, data, len));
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
    /// The bitmap handle comes back raw from native code and is not wrapped or tracked here.
    /// </summary>
    public nint FPDFTextObj_GetRenderedBitmap(nint document, nint page, nint text_object, float scale)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFTextObj_GetRenderedBitmap(document, page, text_object, scale);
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
    /// Returns the font handle used by the text object.
    /// </summary>
    public nint FPDFTextObj_GetFont(nint text)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFTextObj_GetFont(text);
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
    /// Returns a raw dictionary handle for the font, with no interpretation in this layer.
    /// </summary>
    public nint FPDFFont_GetDict(nint font)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFFont_GetDict(font);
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
    /// Uses `GetUtf8String` rather than `GetString`, so the helper that decodes the name differs
    /// from the one `FPDFTextObj_GetText` uses.
    /// </summary>
    public string FPDFFont_GetBaseFontName(nint font)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetUtf8String((data, len) => _FPDFFont_GetBaseFontName(font, data, len));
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
    /// Follows the same callback pattern as `FPDFFont_GetBaseFontName`, forwarding to the
    /// family-name getter instead.
    /// </summary>
    public string FPDFFont_GetFamilyName(nint font)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return GetUtf8String((data, len) => _FPDFFont_GetFamilyName(font, data, len));
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    public bool FPDFFont_GetFontData(nint font, out byte[] font_data)
    {
        // Set before the lock so the caller receives an empty array if an exception escapes before
        // `GetArray` returns.
        font_data = [];
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            // Captured by the lambda, so it holds the boolean from the most recent native call the
            // helper made.
            var result = false;
            font_data = GetArray<byte>((data, len) =>
            {
                // `outlen` starts at the buffer length and is passed by `ref`, so it carries back
                // whatever length the native side reports.
                var outlen = len;
                result = _FPDFFont_GetFontData(font, data, len, ref outlen);
                // Returning `outlen` rather than `len` tells `GetArray` the length the native side
                // reported, not the size of the buffer it supplied.
                return outlen;
            }, false);
            // The method's result comes from the captured flag, not from `GetArray`, so success is
            // judged by the last native call alone.
            return result;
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
    /// Returns an `int` rather than `bool`, passing the native value through without
    /// interpretation.
    /// </summary>
    public int FPDFFont_GetIsEmbedded(nint font)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFFont_GetIsEmbedded(font);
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
    /// The native flags integer is returned unchanged, without decoding into individual bits.
    /// </summary>
    public int FPDFFont_GetFlags(nint font)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFFont_GetFlags(font);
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
    /// The weight is returned as the native integer.
    /// </summary>
    public int FPDFFont_GetWeight(nint font)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFFont_GetWeight(font);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    public bool FPDFFont_GetItalicAngle(nint font, out int angle)
    {
        // The angle is an `int`, zeroed so a failed call leaves a defined value.
        angle = 0;
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFFont_GetItalicAngle(font, ref angle);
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
    /// `font_size` is forwarded so the native side can return the ascent for that size, not a fixed
    /// per-font figure.
    /// </summary>
    public bool FPDFFont_GetAscent(nint font, float font_size, out float ascent)
    {
        ascent = 0;
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFFont_GetAscent(font, font_size, ref ascent);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(_lock);
            }
        }
    }

    public bool FPDFFont_GetDescent(nint font, float font_size, out float descent)
    {
        // Same shape as `FPDFFont_GetAscent`: `descent` is zeroed, then filled for the given
        // `font_size`.
        descent = 0;
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFFont_GetDescent(font, font_size, ref descent);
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
    /// Takes a glyph index plus a size, and `width` is zeroed before the native call fills it.
    /// </summary>
    public bool FPDFFont_GetGlyphWidth(nint font, uint glyph, float font_size, out float width)
    {
        width = 0;
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFFont_GetGlyphWidth(font, glyph, font_size, ref width);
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
    /// Returns a glyph-path handle that `FPDFGlyphPath_CountGlyphSegments` and
    /// `FPDFGlyphPath_GetGlyphPathSegment` take as their `glyphpath` argument.
    /// </summary>
    public nint FPDFFont_GetGlyphPath(nint font, uint glyph, float font_size)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFFont_GetGlyphPath(font, glyph, font_size);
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
    /// As with page paths, this count and each segment fetch lock separately.
    /// </summary>
    public int FPDFGlyphPath_CountGlyphSegments(nint glyphpath)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFGlyphPath_CountGlyphSegments(glyphpath);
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
    /// The index is forwarded without a bounds check against `FPDFGlyphPath_CountGlyphSegments`.
    /// </summary>
    public nint FPDFGlyphPath_GetGlyphPathSegment(nint glyphpath, int index)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFGlyphPath_GetGlyphPathSegment(glyphpath, index);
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
    /// Returns the count of objects as the native side reports it.
    /// </summary>
    public int FPDFFormObj_CountObjects(nint form_object)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFFormObj_CountObjects(form_object);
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
    /// Takes an unsigned index, while `FPDFFormObj_CountObjects` returns a signed `int`.
    /// </summary>
    public nint FPDFFormObj_GetObject(nint form_object, uint index)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            // The index is cast to `nint` because the delegate takes a native-width integer.
            return _FPDFFormObj_GetObject(form_object, (nint)index);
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
    /// Both handles are forwarded as given, and the boolean result is the only signal of whether
    /// removal happened.
    /// </summary>
    public bool FPDFFormObj_RemoveObject(nint form_object, nint page_object)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFFormObj_RemoveObject(form_object, page_object);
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
    /// The struct arrives as a by-value copy, so the `ref` hands the native call the address of
    /// this method's local copy, not the caller's variable.
    /// </summary>
    public bool FSDK_SetUnSpObjProcessHandler(Native.UNSUPPORT_INFO unsp_info)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FSDK_SetUnSpObjProcessHandler(ref unsp_info);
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
    /// The delegate is forwarded directly; nothing in this method keeps a reference to it after the
    /// call.
    /// </summary>
    public void FSDK_SetTimeFunction(Native.TimeFunc func)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FSDK_SetTimeFunction(func);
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
    /// Same as `FSDK_SetTimeFunction`: the delegate is passed through under the lock and no
    /// reference is kept.
    /// </summary>
    public void FSDK_SetLocaltimeFunction(Native.LocalTimeFunc func)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FSDK_SetLocaltimeFunction(func);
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
    /// The page mode is returned as a raw integer.
    /// </summary>
    public int FPDFDoc_GetPageMode(nint document)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFDoc_GetPageMode(document);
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
    /// `nFlag` is forwarded unchanged, and the integer result is returned without interpretation.
    /// </summary>
    public int FPDFPage_Flatten(nint page, int nFlag)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFPage_Flatten(page, nFlag);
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
    /// `formInfo` is a raw pointer that is passed straight through. Its memory is not pinned or
    /// kept alive by this method.
    /// </summary>
    public nint FPDFDOC_InitFormFillEnvironment(nint document, nint formInfo)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FPDFDOC_InitFormFillEnvironment(document, formInfo);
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
    /// Takes only the handle; nothing in this class clears or tracks it afterwards.
    /// </summary>
    public void FPDFDOC_ExitFormFillEnvironment(nint hHandle)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FPDFDOC_ExitFormFillEnvironment(hHandle);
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
    /// The argument order is `page` then `hHandle` here and in `FORM_OnBeforeClosePage` and
    /// `FORM_DoPageAAction`. The mouse and key wrappers take `hHandle` first.
    /// </summary>
    public void FORM_OnAfterLoadPage(nint page, nint hHandle)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FORM_OnAfterLoadPage(page, hHandle);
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
    /// Same `page`-then-`hHandle` order as `FORM_OnAfterLoadPage`.
    /// </summary>
    public void FORM_OnBeforeClosePage(nint page, nint hHandle)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FORM_OnBeforeClosePage(page, hHandle);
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
    /// Takes only the form handle, and nothing is returned.
    /// </summary>
    public void FORM_DoDocumentJSAction(nint hHandle)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FORM_DoDocumentJSAction(hHandle);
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
    /// Takes only the form handle, and nothing is returned.
    /// </summary>
    public void FORM_DoDocumentOpenAction(nint hHandle)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FORM_DoDocumentOpenAction(hHandle);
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
    /// `aaType` is forwarded as a raw integer without validation.
    /// </summary>
    public void FORM_DoDocumentAAction(nint hHandle, int aaType)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FORM_DoDocumentAAction(hHandle, aaType);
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
    /// The page is the first argument here, before the form handle and `aaType`.
    /// </summary>
    public void FORM_DoPageAAction(nint page, nint hHandle, int aaType)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            _FORM_DoPageAAction(page, hHandle, aaType);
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
    /// Coordinates are doubles in page space, passed after the modifier flags.
    /// </summary>
    public bool FORM_OnMouseMove(nint hHandle, nint page, int modifier, double page_x,
        double page_y)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_OnMouseMove(hHandle, page, modifier, page_x, page_y);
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
    /// `page_coord` is a by-value copy, so the native call receives a reference to this method's
    /// local struct, and any writes to it do not reach the caller.
    /// </summary>
    public bool FORM_OnMouseWheel(nint hHandle, nint page, int modifier,
        Native.FS_POINTF page_coord, int delta_x, int delta_y)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_OnMouseWheel(hHandle, page, modifier, ref page_coord, delta_x,
                delta_y);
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
    /// Same argument order as the mouse-button wrappers: `hHandle`, `page`, `modifier`, x, y.
    /// </summary>
    public bool FORM_OnFocus(nint hHandle, nint page, int modifier, double page_x, double page_y)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_OnFocus(hHandle, page, modifier, page_x, page_y);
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
    /// Forwards a left-button press with the same argument order as `FORM_OnMouseMove`.
    /// </summary>
    public bool FORM_OnLButtonDown(nint hHandle, nint page, int modifier,
        double page_x, double page_y)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_OnLButtonDown(hHandle, page, modifier, page_x, page_y);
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
    /// Identical in shape to `FORM_OnLButtonDown`, forwarding to the right-button delegate.
    /// </summary>
    public bool FORM_OnRButtonDown(nint hHandle, nint page, int modifier,
        double page_x, double page_y)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_OnRButtonDown(hHandle, page, modifier, page_x, page_y);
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
    /// The release counterpart of `FORM_OnLButtonDown`, with the same arguments in the same order.
    /// </summary>
    public bool FORM_OnLButtonUp(nint hHandle, nint page, int modifier,
        double page_x, double page_y)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_OnLButtonUp(hHandle, page, modifier, page_x, page_y);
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
    /// The release counterpart of `FORM_OnRButtonDown`.
    /// </summary>
    public bool FORM_OnRButtonUp(nint hHandle, nint page, int modifier,
        double page_x, double page_y)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_OnRButtonUp(hHandle, page, modifier, page_x, page_y);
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
    /// Forwarded as a single native call, not as a pair of clicks.
    /// </summary>
    public bool FORM_OnLButtonDoubleClick(nint hHandle, nint page, int modifier,
        double page_x, double page_y)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_OnLButtonDoubleClick(hHandle, page, modifier, page_x, page_y);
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
    /// Here the key code comes before `modifier`, the reverse of the mouse wrappers where
    /// `modifier` precedes the coordinates.
    /// </summary>
    public bool FORM_OnKeyDown(nint hHandle, nint page, int nKeyCode, int modifier)
    {
        var lockTaken = false;
        if (_threadSafe) Monitor.Enter(_lock, ref lockTaken);
        try
        {
            return _FORM_OnKeyDown(hHandle, page, nKeyCode, modifier);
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
