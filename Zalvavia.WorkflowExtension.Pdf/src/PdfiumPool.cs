/*
 * Hands out loaded PDFium native libraries, one per copy of the library file on disk, so that each
 * path is in use by one instance at a time. The constructor finds the copies by trying pdfiumex,
 * pdfiumex01, pdfiumex02 and so on, and queues each path that exists; the count becomes Capacity.
 * Acquire takes a path from the queue, loads and initialises it, and records where the instance
 * came from. Release tears the instance down and queues that path again, so every Acquire needs
 * one Release.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using Zalvavia.PDFiumCore;

namespace Zalvavia.Workflow.Extension.Pdf;

public class PdfiumPool
{
    /// <summary>
    /// Maps each acquired instance to the path it was loaded from, so Release can queue exactly
    /// that path again.
    /// </summary>
    private readonly ConcurrentDictionary<PdfiumLib, string> _activeInstances = new ConcurrentDictionary<PdfiumLib, string>();
    /// <summary>
    /// Free paths; Take blocks while this is empty, which is how callers wait when every copy is in
    /// use.
    /// </summary>
    private readonly BlockingCollection<string> _availableInstances = new BlockingCollection<string>();
    public int Capacity { get; private set; }
    /// <summary>
    /// Builds the runtime identifier for the runtimes/&lt;rid&gt;/native folder from process
    /// architecture and operating system; for example x64 on Linux gives linux-x64. Any other pair,
    /// such as x86 on macOS, throws PlatformNotSupportedException.
    /// </summary>
    static string GetRuntimeIdentifier()
    {
        switch (RuntimeInformation.ProcessArchitecture)
        {
            case Architecture.X86:
                if (OperatingSystem.IsWindows())
                {
                    return "win-x86";
                }
                if (OperatingSystem.IsLinux())
                    return "linux-x86";

                throw new PlatformNotSupportedException();

            case Architecture.X64:
                if (OperatingSystem.IsWindows())
                {
                    return "win-x64";
                }
                else if (OperatingSystem.IsLinux())
                {
                    return "linux-x64";
                }
                else if (OperatingSystem.IsMacOS())
                {
                    return "osx-x64";
                }
                throw new PlatformNotSupportedException();

            case Architecture.Arm64:
                if (OperatingSystem.IsWindows())
                {
                    return "win-arm64";

                }
                else if (OperatingSystem.IsLinux())
                {
                    return "linux-arm64";
                }
                else if (OperatingSystem.IsMacOS())
                {
                    return "osx-arm64";
                }
                throw new PlatformNotSupportedException();

            default:
                throw new PlatformNotSupportedException();
        }
    }
    /// <summary>
    /// On an operating system other than Windows, Linux or macOS, the name comes back unchanged.
    /// </summary>
    private static string IncludeSharedLibraryExtension(string filename)
    {
        // append default extension
        if (String.IsNullOrEmpty(Path.GetExtension(filename)))
        {
            if (OperatingSystem.IsWindows())
            {
                return Path.ChangeExtension(filename, ".dll");
            }
            else if (OperatingSystem.IsLinux())
            {
                return Path.ChangeExtension(filename, ".so");
            }
            else if (OperatingSystem.IsMacOS())
            {
                return Path.ChangeExtension(filename, ".dylib");
            }
        }
        return filename;
    }

    private static string IncludeSharedLibraryPrefix(string filename)
    {
        // prepend "lib" prefix
        if (OperatingSystem.IsLinux() || OperatingSystem.IsMacOS())
        {
            if (!filename.StartsWith("lib"))
            {
                return "lib" + filename;
            }
        }
        return filename;
    }

    /// <summary>
    /// Asks this assembly's dependency resolver first and builds the path by hand only when it
    /// finds nothing. For example on Linux x64, pdfiumex01 becomes libpdfiumex01.so under
    /// runtimes/linux-x64/native beside the assembly. The path is not checked for existence here.
    /// </summary>
    public static string GetPdfiumPath(string pdfiumName = "pdfiumex")
    {
        string libPath = typeof(PdfiumPool).Assembly.Location;
        var resolver = new AssemblyDependencyResolver(libPath);

        string pdfiumPath = resolver.ResolveUnmanagedDllToPath(pdfiumName);

        if (string.IsNullOrEmpty(pdfiumPath))
        {
            pdfiumName = IncludeSharedLibraryExtension(IncludeSharedLibraryPrefix(pdfiumName));

            pdfiumPath = Path.Combine(Path.GetDirectoryName(libPath), "runtimes", GetRuntimeIdentifier(), "native", pdfiumName);
        }
        return pdfiumPath;
    }

    public PdfiumPool()
    {
        int count = 0;

        while (true)
        {
            // The suffix has two digits, so count 1 gives pdfiumex01 and count 12 gives
            // pdfiumex12.
            var path = GetPdfiumPath(count == 0
                ? "pdfiumex"
                : $"pdfiumex{count:00}"); // pdfiumex, pdfiumex01, pdfiumex02, etc.

            // Probing stops at the first missing name, so a gap ends the search: with pdfiumex02
            // missing, pdfiumex03 is never found.
            if (!File.Exists(path))
                break;

            _availableInstances.Add(path);
            count++;
        }

        Capacity = _availableInstances.Count;
    }

    /// <summary>
    /// Blocks until a library path is free; when Capacity is 0 (no native copy found) it throws
    /// instead of waiting for good. Each acquired instance must be passed to Release, or its path
    /// is lost from the pool.
    /// </summary>
    public PdfiumLib Acquire()
    {
        if (Capacity == 0)
            throw new DllNotFoundException("Could not load pdfium native library");
        var path = _availableInstances.Take();

        var hwnd = NativeLibrary.Load(path);

        if (hwnd == IntPtr.Zero)
            throw new DllNotFoundException("Could not load pdfium native library");

        var lib = new PdfiumLib(hwnd, threadSafe: false);
        lib.FPDF_InitLibrary();

        // Recorded before the instance is returned, so Release can recognise it and queue its path
        // again.
        _activeInstances[lib] = path;
        return lib;
    }

    /// <summary>
    /// Returns the path to the pool after the native library is torn down, so no other thread
    /// loads the same file while destruction is still running. Unknown instances are still
    /// destroyed, but no path is added back.
    /// </summary>
    public void Release(PdfiumLib lib)
    {
        if (lib is null) return;

        // TryRemove succeeds only once per acquired instance, so a path is queued again at most
        // once.
        var known = _activeInstances.TryRemove(lib, out var path);

        lib.FPDF_DestroyLibrary();
        lib.Free();

        if (known)
            _availableInstances.Add(path);
    }
}
