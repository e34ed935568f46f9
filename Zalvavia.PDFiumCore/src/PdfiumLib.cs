using System.Runtime.InteropServices;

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
    /// The pins of the buffers that documents opened from memory read, by document handle; used
    /// under _lock, and freed by FPDF_CloseDocument.
    /// </summary>
    private readonly Dictionary<nint, GCHandle> _pinnedBuffers = [];

}
