/*
 * Implements the PDF extension of a workflow engine. Initialize registers the engine services and
 * this object as the shared IPdfWorkflowContext, and each worker thread later takes a PDFium
 * library from a static pool the first time it needs one. A lock-guarded cache of PdfDocumentInfo
 * per file name keeps open times, corruption and security flags, page counts, fonts, hyperlinks
 * and bookmarks, so repeated queries reuse earlier work until CleanupCache or Cleanup drops it.
 * Links and bookmarks come from two parallel paths: one reads PdfAction wrappers, the other
 * ("Yapp") parses raw action dictionaries into ActionEx. Both classify targets into LinkType
 * flags, can test destinations, and feed per-file totals for each flag. Decisions to ignore a
 * document combine cached corruption, password state and the engine's ignore lists.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// One instance is both the entry point the engine calls and the context that registered actions
/// receive. All per-file caches, counters and ignore lists live here and are shared by every
/// thread, so they are read and written under _lock.
/// </summary>
public sealed class WorkflowExtensionPdf : IPdfWorkflowContext, IWorkflowExtension, IDisposable
{

    #region Private Data Members
    /// <summary>
    /// Built by Initialize and disposed in Dispose(true); it stays null until Initialize has run.
    /// </summary>
    private ServiceProvider? _serviceProvider;
    /// <summary>
    /// Set in Initialize; the null-forgiving placeholder means any member that reaches the engine
    /// before Initialize throws a NullReferenceException.
    /// </summary>
    private IWorkflowEngine _engine = null!;
    /// <summary>
    /// Created in Initialize from the engine and a logger; it answers file existence, path building
    /// and folder membership questions for link classification.
    /// </summary>
    private IBackboneManager _backboneManager = null!;
    /// <summary>
    /// Counts the times a file's state changed to corrupt in AddCorruptFileInfo; it is written
    /// under _lock, read by GetCorruptFileCount and reset to 0 by Cleanup.
    /// </summary>
    private int _corruptCount;
    /// <summary>
    /// Process-wide ignore list stored by SetIgnoreList; IgnoreThisDocumentEx checks it in addition
    /// to the list its caller passes in, and Cleanup resets it to null.
    /// </summary>
    private string? _ignoreList;
    /// <summary>
    /// Null when the config value is empty; otherwise PreferUfFileSpec tests it against the current
    /// p_fullpathname variable.
    /// </summary>
    private Regex? _profilePreferUf;
    /// <summary>
    /// When true, PdfiumFallbackApplicable accepts AES-256 encrypted documents without needing the
    /// r_pdf_use_pdfium_fallback variable.
    /// </summary>
    private bool _enableAes256;
    /// <summary>
    /// Static, so every instance and thread draws on one pool; GetMaxThreads derives the worker
    /// count from its capacity.
    /// </summary>
    private static PdfiumPool _pdfiumPool = new();

    /// <summary>
    /// Cache keyed by the file name string exactly as callers pass it, with the default
    /// case-sensitive comparer, so two spellings of one path get two separate entries.
    /// </summary>
    private Dictionary<string, PdfDocumentInfo> _fileInfos = new();
    /// <summary>
    /// Per file, the number of hyperlinks carrying each LinkType flag, plus the total annotation
    /// count stored under LinkType.notset.
    /// </summary>
    private Dictionary<string, Dictionary<LinkType, long>> _totalFileHyperLinkTypes = new();
    /// <summary>
    /// Same layout as the hyperlink totals, filled from bookmark extraction; the notset key holds
    /// the number of bookmarks seen.
    /// </summary>
    private Dictionary<string, Dictionary<LinkType, long>> _totalFileBookmarkLinkTypes = new();

    /// <summary>
    /// Ignored-file counters keyed by activity Guid; a key named "INIT" also changes what
    /// IgnoreThisDocumentEx reports.
    /// </summary>
    private Dictionary<string, int> _ignoreCounts = new();
    /// <summary>
    /// One monitor guards every mutable collection above; Monitor is reentrant, so helpers that
    /// lock again while it is held (CleanupFile, UpdateTotal…) do not deadlock.
    /// </summary>
    private readonly object _lock = new();
    #endregion

    #region Public Interface

    /// <summary>
    /// Reads the config options, creates the backbone manager, resets the link totals, registers
    /// the engine, backbone manager, lock provider, logger factory and this instance, then builds a
    /// provider and returns the actions it resolves. Actions therefore receive this same instance
    /// as IPdfWorkflowContext and share its caches.
    /// </summary>
    public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
    {
        var serviceCollection = new ServiceCollection();
        _engine = engine;
        // An empty or missing config value turns the UF preference off; any other value is
        // compiled as a regular expression right away, so an invalid pattern throws from
        // Initialize.
        var ufRegexString = _engine.Config.Get("pdf_file_reference_prefer_uf", string.Empty);
        _profilePreferUf = string.IsNullOrEmpty(ufRegexString) ? null : new Regex(ufRegexString);
        _enableAes256 = _engine.Config.Get("pdf_enable_aes256", false);
        _backboneManager = new BackboneManager(_engine, loggerFactory.CreateLogger<BackboneManager>());
        _totalFileHyperLinkTypes = new Dictionary<string, Dictionary<LinkType, long>>();
        _totalFileBookmarkLinkTypes = new Dictionary<string, Dictionary<LinkType, long>>();
        serviceCollection.AddSingleton(_engine);
        serviceCollection.AddSingleton(_backboneManager);
        serviceCollection.AddSingleton(lockProvider);
        serviceCollection.AddSingleton(loggerFactory);
        // Registers the live instance rather than a type, so every resolved action sees the caches
        // and pool lease of this object.
        serviceCollection.AddSingleton<IPdfWorkflowContext>(this);

        serviceCollection.AddLogging();
        // Passes this assembly to AddWorkflowActions; the IWorkflowExtensionAction services
        // returned below come from those registrations.
        serviceCollection.AddWorkflowActions(typeof(WorkflowExtensionPdf).Assembly);

        _serviceProvider = serviceCollection.BuildServiceProvider();
        // Resolves every registered IWorkflowExtensionAction from the freshly built provider and
        // hands them to the engine.
        return _serviceProvider.GetServices<IWorkflowExtensionAction>();
    }

    /// <summary>
    /// Starts a new run: swaps in empty caches, totals and ignore counters and clears the corrupt
    /// count and global ignore list, all under the lock. The engine, backbone manager, service
    /// provider and pooled PDFium libraries are left untouched.
    /// </summary>
    public void Cleanup()
    {
        lock (_lock)
        {
            _fileInfos = new Dictionary<string, PdfDocumentInfo>();
            _totalFileHyperLinkTypes = new Dictionary<string, Dictionary<LinkType, long>>();
            _totalFileBookmarkLinkTypes = new Dictionary<string, Dictionary<LinkType, long>>();
            _corruptCount = 0;
            _ignoreList = null;
            _ignoreCounts = new Dictionary<string, int>();
        }
    }

    /// <summary>
    /// Leaves one pool slot unused by the worker count, and returns 0 when the pool has no
    /// capacity. Example: capacity 8 gives 7, capacity 1 gives 0, capacity 0 gives 0.
    /// </summary>
    public int GetMaxThreads()
    {
        return _pdfiumPool.Capacity == 0 ? 0 : _pdfiumPool.Capacity - 1;
    }

    /// <summary>
    /// ThreadStatic, so each thread sees its own Lazy; it starts null on every thread because an
    /// initializer would only run on one of them.
    /// </summary>
    [ThreadStatic]
    static private Lazy<PdfiumLib>? _localPdfiumLazy;

    /// <summary>
    /// Does nothing on a thread that already has a Lazy. It only records how to get a library, so
    /// Acquire runs on the first GetPdfium call and threads that never open a PDF take nothing from
    /// the pool.
    /// </summary>
    public void InitializeThread(object param)
    {
        if (_localPdfiumLazy != null)
            return;
        _localPdfiumLazy = new Lazy<PdfiumLib>(() => _pdfiumPool.Acquire());
    }

    /// <summary>
    /// Returns the library to the pool only if this thread actually acquired one. The finally
    /// resets the field even when Release throws, so a later InitializeThread on this thread builds
    /// a new Lazy instead of returning early.
    /// </summary>
    public void FinalizeThread(object param)
    {
        try
        {
            if (_localPdfiumLazy?.IsValueCreated == true)
                _pdfiumPool.Release(_localPdfiumLazy.Value);
        }
        finally
        {
            _localPdfiumLazy = null;
        }
    }

    #endregion


    #region EXPOSED FUNCTIONS
    /// <summary>
    /// Marks a file as open and stamps the UTC start time, creating its cache entry if needed.
    /// Returns false without changing anything while an earlier OpenFile for the same name has not
    /// been closed, so one caller at a time owns the timing.
    /// </summary>
    public bool OpenFile(string filename)
    {
        lock (_lock)
        {
            if (!_fileInfos.TryGetValue(filename, out var info))
            {
                _fileInfos.Add(filename, info = new PdfDocumentInfo());
            }
            else
            {
                if (info._openTime != null)
                    return false;
            }
            info._openTime = DateTimeOffset.UtcNow;
            return true;
        }
    }

    /// <summary>
    /// Pairs with OpenFile. It returns false with a zero duration when the file has no entry or is
    /// not open. Otherwise it reports the elapsed time and clears the stamp so the next OpenFile
    /// succeeds.
    /// </summary>
    public bool CloseFile(string filename, out TimeSpan duration)
    {
        lock (_lock)
        {
            duration = TimeSpan.Zero;
            if (!_fileInfos.TryGetValue(filename, out var info) || info._openTime == null)
                return false;
            duration = DateTimeOffset.UtcNow - info._openTime.Value;
            // Same object as info; clearing through the indexer or through info has the same
            // effect.
            _fileInfos[filename]._openTime = null;
            return true;
        }
    }

    /// <summary>
    /// Records the corruption state of a file. A new entry takes the given values and counts toward
    /// _corruptCount when corrupt. On an existing entry a non-null page count always replaces the
    /// old one, but a file already marked corrupt stays corrupt and the call returns false.
    /// Example: (true) then (true) counts 1 and the second call returns false; (false) then (true)
    /// counts 1 and both return true.
    /// </summary>
    public bool AddCorruptFileInfo(string filename, bool isCorrupt, int? pageCount = null)
    {
        lock (_lock)
        {
            if (!_fileInfos.TryGetValue(filename, out var info))
            {
                _fileInfos.Add(filename, info = new PdfDocumentInfo());
                info._pageCount = pageCount;
                info._corrupt = isCorrupt;
                if (isCorrupt)
                    _corruptCount += 1;
                return true;
            }
            if (pageCount is not null)
                info._pageCount = pageCount;
            if (info._corrupt == true)
                return false;
            info._corrupt = isCorrupt;
            if (isCorrupt)
                _corruptCount += 1;
            return true;
        }
    }

    /// <summary>
    /// Same pattern for a failed user password: the flag only ever goes from unset to true, a
    /// repeated call returns false, and a non-null page count is still stored.
    /// </summary>
    bool AddUserPasswordSetFile(string filename, int? pageCount = null)
    {
        lock (_lock)
        {
            if (!_fileInfos.TryGetValue(filename, out var info))
            {
                _fileInfos.Add(filename, info = new PdfDocumentInfo());
                info._pageCount = pageCount;
                info._isUserPasswordSet = true;
                return true;
            }
            if (pageCount is not null)
                info._pageCount = pageCount;
            if (info._isUserPasswordSet == true)
                return false;
            info._isUserPasswordSet = true;
            return true;
        }
    }

    /// <summary>
    /// Same pattern for non-standard security handlers; the flag is never cleared except when the
    /// whole entry goes away in Cleanup.
    /// </summary>
    public bool AddNonStandardSecurityFile(string filename, int? pageCount = null)
    {
        lock (_lock)
        {
            if (!_fileInfos.TryGetValue(filename, out var info))
            {
                _fileInfos.Add(filename, info = new PdfDocumentInfo());
                info._pageCount = pageCount;
                info._isNonStandardSecurity = true;
                return true;
            }
            if (pageCount is not null)
                info._pageCount = pageCount;
            if (info._isNonStandardSecurity == true)
                return false;
            info._isNonStandardSecurity = true;
            return true;
        }
    }

    /// <summary>
    /// False when the file has no entry, because GetDocumentInfo returns default(bool).
    /// </summary>
    bool ContainsUserPasswordSetFile(string filename) => GetDocumentInfo(filename, info => info._isUserPasswordSet == true);

    bool ContainsNonStandardSecurityFile(string filename) => GetDocumentInfo(filename, info => info._isNonStandardSecurity == true);

    /// <summary>
    /// CompareExchange with equal value and comparand swaps nothing and acts as an atomic read of
    /// the counter.
    /// </summary>
    public int GetCorruptFileCount() => Interlocked.CompareExchange(ref _corruptCount, 0, 0);

    /// <summary>
    /// Returns true only when an entry exists and a corruption verdict, true or false, has been
    /// recorded. isCorrupt carries that verdict and is false otherwise. The lambda writes to a
    /// captured local because GetDocumentInfo can return only one value.
    /// </summary>
    public bool ContainsCorruptFileInfo(string filename, out bool isCorrupt)
    {
        var corruptValue = false;
        var result = GetDocumentInfo(filename, info =>
        {
            if (info._corrupt != null)
                corruptValue = (bool)info._corrupt;
            return info._corrupt != null;
        });
        isCorrupt = corruptValue;
        return result;
    }

    /// <summary>
    /// Drops only the per-file link and font caches and their checked flags. Corruption, security
    /// flags, page count, xref validity and named destinations stay, so later link tests and ignore
    /// checks still hit the cache. It is called from CleanupCache with _lock already held.
    /// </summary>
    private void CleanupFile(string filename)
    {
        lock (_lock)
        {
            if (_fileInfos.TryGetValue(filename, out var info))
            {
                info._hyperlinks = null;
                info._hyperlinksDestinationsChecked = false;
                info._bookmarks = null;
                info._bookmarksDestinationsChecked = false;
                info._fonts = null;
                info._fontsFound = false;
            }
        }
    }

    public void SetIgnoreList(string ignoreList)
    {
        lock (_lock)
        {
            _ignoreList = ignoreList;
        }
    }

    /// <summary>
    /// Convenience overload that always treats a corrupt document as one to ignore.
    /// </summary>
    public bool IgnoreThisDocument(IWorkflowAction action, int implementationIndex,
        bool skipWhenUserPasswordSet, string fileName, string ignoreList, bool showIgnored = false, ILogger? logger = null, bool skipWhenFileExtensionNotPdf = true)
        => IgnoreThisDocumentEx(action, implementationIndex, skipWhenUserPasswordSet, fileName, ignoreList, true, showIgnored, logger, skipWhenFileExtensionNotPdf);


    /// <summary>
    /// Decides whether an action skips a file. A name without the .pdf extension is skipped at once
    /// when that option is set, before any reporting. Otherwise the file counts as ignorable when
    /// the cached corruption flag is set, or when the password or security flags are set and the
    /// caller asked for that. It is also ignored when the caller's list or the global list matches.
    /// Non-loop activities log and, for the first implementation, update the report on the way.
    /// </summary>
    public bool IgnoreThisDocumentEx(IWorkflowAction action, int implementationIndex,
        bool skipWhenUserPasswordSet, string fileName, string ignoreList, bool ignoreCorrupted,
        bool showIgnored = false, ILogger? logger = null, bool skipWhenFileExtensionNotPdf = true)
    {
        if (skipWhenFileExtensionNotPdf && !fileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            return true;
        // With the default arguments IsCorruptedPdf only reads the cache, so a file never examined
        // before counts as not corrupt here.
        var shouldBeIgnored = IsCorruptedPdf(fileName);
        if (skipWhenUserPasswordSet)
        {
            if (ContainsUserPasswordSetFile(fileName))
                shouldBeIgnored = true;
            if (ContainsNonStandardSecurityFile(fileName))
                shouldBeIgnored = true;
        }
        // Match against the caller's own ignore list; the global list is checked separately near
        // the end.
        var result = _engine.IgnoreFile(fileName, ignoreList);

        // Loop-init activities produce no log lines or report rows, but the final ignore decision
        // below still applies to them.
        if (!action.Activity.IsLoopInit)
        {
            if (result && logger != null)
                logger.LogInformation("Rule {0} / Impl {1} - Ignored file: {2}", action.Activity.Name, implementationIndex, fileName);

            // Only implementation 0 with showIgnored updates counters and report rows, so a file
            // processed by several implementations of one activity is counted once.
            if (showIgnored
                && implementationIndex == 0)
            {
                if (!string.IsNullOrEmpty(ignoreList))
                {
                    if (result)
                        IncrementIgnoredFileCount(action.Activity.Guid);
                    // When an "INIT" counter exists, the global list is appended to the filter
                    // text shown in the report. The parameter is a local copy, so this only
                    // changes the report text and is overwritten further down.
                    lock (_lock)
                    {
                        if (_ignoreCounts.ContainsKey("INIT"))
                            ignoreList += "," + _ignoreList;
                    }
                    // The reported number adds the files ignored during init to those ignored by
                    // this activity; unknown keys count 0.
                    var count = GetIgnoredFileCount("INIT") + GetIgnoredFileCount(action.Activity.Guid);

                    _engine.Reporting.UpdateInfo(
                        action.Activity.Guid,
                        _engine.Localization.Get("i18n_txt_rpt_pdf_ignore_list"),
                        string.Format(_engine.Localization.Get("i18n_txt_rpt_pdf_ignored_files_filter"), ignoreList),
                        string.Format(_engine.Localization.Get("i18n_txt_rpt_pdf_ignored_files"), count.ToString()),
                        string.Format(_engine.Localization.Get("i18n_txt_rpt_pdf_ignored_files_corrupted"), GetCorruptFileCount().ToString()));
                }
                else if (GetCorruptFileCount() > 0)
                {
                    _engine.Reporting.UpdateInfo(
                        action.Activity.Guid,
                        _engine.Localization.Get("i18n_txt_rpt_pdf_ignore_corrupted_list"),
                        string.Format(_engine.Localization.Get("i18n_txt_rpt_pdf_ignored_files_corrupted"), GetCorruptFileCount().ToString()));
                }
            }
        }
        // Reads the global list under the lock, because SetIgnoreList and Cleanup can replace it
        // from other threads.
        lock (_lock)
        {
            ignoreList = _ignoreList;
        }
        if (_engine.IgnoreFile(fileName, ignoreList))
            result = true;
        // && binds tighter than ||, so this is result || (ignoreCorrupted && shouldBeIgnored).
        // Example: no list match, corrupt file, ignoreCorrupted false → not ignored.
        return result || ignoreCorrupted && shouldBeIgnored;
    }

    /// <summary>
    /// Returns 0 for a Guid that has never been counted.
    /// </summary>
    public int GetIgnoredFileCount(string guid)
    {
        lock (_lock)
        {
            return _ignoreCounts.TryGetValue(guid, out var count) ? count : 0;
        }
    }

    /// <summary>
    /// Creates the counter at 1 on first use and adds one each later call, under the lock.
    /// </summary>
    public void IncrementIgnoredFileCount(string guid)
    {
        lock (_lock)
        {
            if (_ignoreCounts.TryGetValue(guid, out var count))
                _ignoreCounts[guid] = count + 1;
            else
                _ignoreCounts.Add(guid, 1);
        }
    }

    /// <summary>
    /// Cached verdicts win. Otherwise, without openFileIfNecessary, or for a missing file, a file
    /// outside the sequence folder or a non-PDF name, it answers false without caching anything. A
    /// loaded PDF is checked and the verdict cached through AddCorruptFileInfo. Any exception,
    /// including a thread without PDFium, yields false with nothing cached.
    /// </summary>
    public bool IsCorruptedPdf(string filename, string? password = null, bool openFileIfNecessary = false, ILogger? logger = null)
    {
        try
        {
            if (ContainsCorruptFileInfo(filename, out var result))
                return result;
            if (!openFileIfNecessary)
                return false;
            if (!File.Exists(filename))
                return false;
            // The "???" default makes an unset sequence path unlikely to match any folder, so
            // files are only opened when that variable points at their folder.
            if (!_backboneManager.IsFileInContextFolder(filename, _engine.GetVariable("r_sequence_path_backslash", "???")))
                return false;
            if (filename.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase))
            {
                // A failed TryLoad or a null document counts as corrupt; the thread's own PDFium
                // instance is used.
                result = !PdfDocument.TryLoad(GetPdfium(), filename, password, out var doc, out var loadError)
                         || doc == null;
                // Null when nothing loaded; the page count is cached with the verdict either way.
                int? pageCount = doc?.GetPageCount();

                // Encrypted documents, and those already found corrupt, skip the deeper checks, so
                // an encrypted file that loads is recorded as not corrupt.
                if (doc != null && !doc.IsEncrypted() && !result)
                {
                    // Optional content-stream check: the first page that reports an unresolved
                    // XObject resource marks the file corrupt and ends the loop.
                    if (_engine.GetVariable("r_pdf_content_stream_analysis", false))
                    {
                        for (int i = 0; i < pageCount; i++)
                        {
                            using var page = doc?.LoadPage(i);
                            if (page.GetUnresolvedResourceCount("XObject") > 0)
                            {
                                result = true;
                                break;
                            }
                        }
                    }

                    if (!result)
                    {
                        // Marker texts come from a '|'-separated variable with empty parts removed
                        // and the rest trimmed. The file counts as corrupt when
                        // CheckCorruptedPages returns false or its xfa output is not negative.
                        var tags = _engine.GetVariable("r_pdf_xfa_error_tag", "Please wait...|viewer may not be able to display this type of document").Split(['|'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                        result |= !Common.CheckCorruptedPages(doc, tags, out var xfa) || xfa >= 0;
                    }
                }
                try
                {
                    //ZALVAVIA-323188: explicitly call dispose instead of using context resulting in deadlock
                    doc?.Dispose();
                    // Logged only when disposal succeeded; a failed disposal is logged as an error
                    // and does not stop the verdict from being cached below.
                    logger?.LogInformation("Opened:: " + filename);
                }
                catch (Exception e)
                {
                    logger?.LogError(e, "Could not dispose possibly corrupted document: " + filename);
                }
                // Caches the verdict with the page count, so later calls return it from
                // ContainsCorruptFileInfo without opening the file.
                AddCorruptFileInfo(filename, result, pageCount);
                return result;
            }
            return false;
        }
        catch
        {
            return false;
        }

    }
    #endregion

    #region GENERIC FUNCTIONS

    /// <summary>
    /// Counts parents up to the outline root, so a top-level bookmark has level 0 here.
    /// ProcessBookmarkT adds 1: a child of a child of a top-level entry ends up at level 3.
    /// </summary>
    internal int GetBookmarkLevel(PdfBookmark bookmark)
    {
        return bookmark.Parent != null ? 1 + GetBookmarkLevel(bookmark.Parent) : 0;
    }

    /// <summary>
    /// A null destination counts as Unknown and does not override zoom. XYZ overrides only when it
    /// carries a zoom value. Every other view kind (Fit, FitH, FitR and so on) counts as an
    /// override.
    /// </summary>
    internal bool OverridesZoom(PdfDest? dest)
    {
        var result = dest?.GetView(out var param) ?? PdfDestView.Unknown;
        switch (result)
        {
            case PdfDestView.Unknown:
                return false;

            case PdfDestView.XYZ:
#pragma warning disable IL2026 // Disable warning for AOT build
                return dest!.HasLocationZoom(out var zoom);
#pragma warning restore IL2026
            default:
                return true;
        }
    }
    #endregion

    /// <summary>
    /// Value-type result of parsing a raw action dictionary on the Yapp path; Next holds the parsed
    /// /Next chain and stays null when there is none.
    /// </summary>
    internal struct ActionEx
    {
        PdfActionType _actionKind;
        internal PdfActionType ActionKind
        {
            readonly get => _actionKind;
            // The setter keeps ActionKindName in step with the enum: each supported kind gets its
            // PDF action name and Unsupported gets an empty string. Any other value throws before
            // either field changes.
            set
            {
                switch (value)
                {
                    case PdfActionType.Unsupported:
                        ActionKindName = string.Empty;
                        break;

                    case PdfActionType.Goto:
                        ActionKindName = "GoTo";
                        break;

                    case PdfActionType.RemoteGoto:
                        ActionKindName = "GoToR";
                        break;

                    case PdfActionType.Uri:
                        ActionKindName = "URI";
                        break;

                    case PdfActionType.Launch:
                        ActionKindName = "Launch";
                        break;

                    case PdfActionType.EmbeddedGoto:
                        ActionKindName = "GotoE";
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
                _actionKind = value;
            }
        }
        /// <summary>
        /// ParseAction fills this straight from /S before ActionKind is known; setting ActionKind
        /// later replaces it with the mapped name.
        /// </summary>
        internal string? ActionKindName { get; set; }

        internal string? DestFile;
        internal string? URI;

        internal DestEx? Destination;
        internal string? DestName;
        internal int? DestPage;
        internal string? DestRaw;

        internal ActionEx[]? Next;
    }

    /// <summary>
    /// A destination view kind plus the coordinates it uses; coordinates that a kind does not read,
    /// or that are not numbers in the file, stay null.
    /// </summary>
    internal struct DestEx
    {
        internal PdfDestView Kind;
        internal float? Left;
        internal float? Top;
        internal float? Bottom;
        internal float? Right;
        internal float? Zoom;
    }

    /// <summary>
    /// False when no pattern is configured; the result is passed to the Common helpers that pick
    /// the file specification.
    /// </summary>
    internal bool PreferUfFileSpec()
    {
        return _profilePreferUf?.IsMatch(_engine.GetVariable("p_fullpathname", string.Empty)) ?? false;
    }

    /// <summary>
    /// Adds LinkType flags for one action. Launch and GoToR check the target file and place it by
    /// folder; GoTo is tested against this document; URI is external web; other actions are classed
    /// by their /S name. Every branch except a successful GoTo and a GoToR without a destination
    /// name clears noinheritzoom.
    /// </summary>
    internal void ProcessActionType(string filename, PdfDocument doc, PdfAction action, PdfActionType actionType, string fullTargetPath, string destName, LinkInfo info, string? caseSensitive, ILogger? logger)
    {
        if (actionType is PdfActionType.Launch or PdfActionType.RemoteGoto)
        {
            // Keeps the raw file specification text for reports alongside the resolved full path.
            info.DestRaw = Common.GetRawFilePath(action, PreferUfFileSpec());
            info.FullTargetPath = fullTargetPath;
            if (actionType is PdfActionType.Launch)
            {
                info.LinkType &= ~LinkType.noinheritzoom;
            }
            else if (!string.IsNullOrEmpty(destName))
            {
                info.LinkType &= ~LinkType.noinheritzoom;
            }

            // A missing target is broken unless it is a web or e-mail address, which FileExists
            // cannot see.
            if (!_backboneManager!.FileExists(fullTargetPath))
            {
                if (!_engine.IsWebLinkOrEMail(fullTargetPath))
                    info.LinkType |= LinkType.broken;

            }
            else
            {
                // When a caseSensitive value is supplied it goes to ComparePathCaseSensitive with
                // the target; a mismatch marks the link broken even though the file exists.
                if (!string.IsNullOrEmpty(caseSensitive))
                {
                    if (!Workflow.Common.IO.ComparePathCaseSensitive(fullTargetPath, caseSensitive))
                        info.LinkType |= LinkType.broken;
                }
                // Opens the target on demand to check it for corruption; the verdict is cached per
                // target, so each distinct target is loaded at most once while its entry lasts.
                if (IsCorruptedPdf(fullTargetPath, openFileIfNecessary: true, logger: logger))
                    info.LinkType |= LinkType.corrupt;
            }

            // Folder placement is checked in order: sequence folder gives iseq, app folder gives
            // iapp, the app folder's parent gives xapp, then web gives extwww and any other
            // non-empty target gives extother. Only the first match applies.
            if (_backboneManager!.IsFileInContextFolder(fullTargetPath, _engine.GetVariable("r_sequence_path_backslash", "???")))
                info.LinkType |= LinkType.iseq;
            else if (_backboneManager.IsFileInContextFolder(fullTargetPath, _engine.GetVariable("r_app_path", "???")))
                info.LinkType |= LinkType.iapp;
            else
            {
                var appPath = _engine.GetVariable("r_app_path", "???");
                try
                {
                    // The trailing separator is trimmed first so GetParent moves one level up.
                    // Example: "C:\apps\tool\" → "C:\apps\tool" → "C:\apps". If this throws, the
                    // unmodified app path is used.
                    appPath = Directory.GetParent(Path.TrimEndingDirectorySeparator(appPath))?.ToString() ?? string.Empty;
                }
                catch
                {
                    // ignored
                }
                if (_backboneManager.IsFileInContextFolder(fullTargetPath, appPath))
                    info.LinkType |= LinkType.xapp;
                else if (_engine.IsWebLinkOrEMail(fullTargetPath))
                    info.LinkType |= LinkType.extwww;
                else if (!string.IsNullOrEmpty(fullTargetPath))
                    info.LinkType |= LinkType.extother;
            }
            if (action.GetBooleanValue("NewWindow"))
                info.LinkType |= LinkType.newwindow;
        }

        else if (actionType == PdfActionType.Goto)
        {
            // A GoTo is always internal. Its page comes from the destination or is -1, and the
            // test runs against the current document.
            var destination = action.GetDest(null);
            info.LinkType |= LinkType.idoc;
            info.IsInternalLink = true;
            {
                try
                {
                    info.DestPage = destination?.GetPageIndex() ?? -1;
                    info.Target = "(internal)";
                    if (!TestLinkDestination(info, filename, doc, logger: logger, compatMode: CompatMode.Pdfium))
                    {
                        info.Target = "(broken)";
                        info.LinkType |= LinkType.broken;
                    }
                    else
                    {
                        // On success the target shows the 1-based page: DestPage 4 becomes "5".
                        info.Target = (info.DestPage + 1).ToString();
                    }
                }
                catch
                {
                    // Any exception while resolving or testing the destination marks the link
                    // broken and clears the zoom flag.
                    info.Target = "(broken)";
                    info.LinkType |= LinkType.broken;
                    info.LinkType &= ~LinkType.noinheritzoom;
                }
            }
        }
        else if (actionType == PdfActionType.Uri)
        {
            // URI actions are external web links; the URI text serves as target and raw
            // destination.
            info.Target = action.GetUriPath();
            info.LinkType |= LinkType.extwww;
            info.LinkType &= ~LinkType.noinheritzoom;
            info.DestRaw = info.Target;
        }
        else
        {
            // Other actions are classed by their /S name with an ordinal, case-sensitive
            // comparison. JavaScript keeps its code, the five media names get media, and anything
            // else is unknown.
            var actionName = action.GetNameValue("S");
            if (string.Equals("JavaScript", actionName))
            {
                info.Action = "JavaScript";
                info.JSCode = action.GetJavaScript();
                info.LinkType |= LinkType.unknown;
                info.LinkType &= ~LinkType.noinheritzoom;
            }
            else if (string.Equals("Movie", actionName))
            {
                info.LinkType |= LinkType.media;
                info.LinkType &= ~LinkType.noinheritzoom;
            }
            else if (string.Equals("Sound", actionName))
            {
                info.LinkType |= LinkType.media;
                info.LinkType &= ~LinkType.noinheritzoom;
            }
            else if (string.Equals("GoTo3DView", actionName))
            {
                info.LinkType |= LinkType.media;
                info.LinkType &= ~LinkType.noinheritzoom;
            }
            else if (string.Equals("Rendition", actionName))
            {
                info.LinkType |= LinkType.media;
                info.LinkType &= ~LinkType.noinheritzoom;
            }
            else if (string.Equals("RichMediaExecute", actionName))
            {
                info.LinkType |= LinkType.media;
                info.LinkType &= ~LinkType.noinheritzoom;
            }
            else
            {
                info.LinkType |= LinkType.unknown;
                info.LinkType &= ~LinkType.noinheritzoom;
            }
        }
    }

    /// <summary>
    /// Runs f on the file's entry under the lock and returns default(T), for example false, when
    /// the file has no entry.
    /// </summary>
    private T GetDocumentInfo<T>(string filename, Func<PdfDocumentInfo, T> f) where T : struct
    {
        lock (_lock) return _fileInfos.TryGetValue(filename, out var info) ? f(info) : default;
    }

    /// <summary>
    /// Returns true only when the entry exists and f gives a non-null value. An entry that exists
    /// but lacks that value counts as a miss, which is what makes TestLinkDestination reload a
    /// target.
    /// </summary>
    private bool TryGetDocumentInfo<T>(string filename, Func<PdfDocumentInfo, T?> f, out T value) where T : struct
    {
        lock (_lock)
        {
            value = default;
            if (_fileInfos.TryGetValue(filename, out var info) && f(info) is { } infoValue)
            {
                value = infoValue;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reference-type variant: on a miss, value becomes the supplied default (callers pass an empty
    /// collection), so it can be used without a null check.
    /// </summary>
    private bool TryGetDocumentInfo<T>(string filename, Func<PdfDocumentInfo, T?> f, out T value, T defaultValue) where T : class
    {
        lock (_lock)
        {
            value = defaultValue;
            if (_fileInfos.TryGetValue(filename, out var info) && f(info) is { } infoValue)
            {
                value = infoValue;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Creates the entry on first use, applies the change and stores it, all under the lock. The
    /// callback therefore holds _lock while it runs, including the xref checks and totals updates
    /// the link readers put in it.
    /// </summary>
    private void SetDocumentInfo(string filename, Action<PdfDocumentInfo> a)
    {
        lock (_lock)
        {
            if (!_fileInfos.TryGetValue(filename, out var info))
                info = new PdfDocumentInfo();
            a(info);
            _fileInfos[filename] = info;
        }
    }

    /// <summary>
    /// Skipped entirely when r_baseline_optimization_do_not_write_cache is true, and then the
    /// file's caches stay. Otherwise it writes at most one overwrite entry, for the first
    /// hyperlink, or failing that the first bookmark, whose target is not the file itself (compared
    /// case-insensitively), and then drops the link and font caches.
    /// </summary>
    public void CleanupCache(string filename)
    {
        if (_engine.GetVariable("r_baseline_optimization_do_not_write_cache", false))
            return;
        lock (_lock)
        {
            if (!_fileInfos.TryGetValue(filename, out var info))
                return;

            bool hasExternalHyperlinks = false;
            foreach (var hyperlink in info._hyperlinks ?? [])
            {
                if (!string.IsNullOrEmpty(hyperlink.FullTargetPath) && !hyperlink.FullTargetPath.Equals(filename, StringComparison.InvariantCultureIgnoreCase))
                {
                    _engine.Reporting.OutBaselineOptimizationCache("overwrite", $"{filename}/PDF$", "PDF issue: external hyperlinks");
                    hasExternalHyperlinks = true;
                    break;
                }
            }

            if (!hasExternalHyperlinks)
            {
                // AsImmutableArray wraps an empty array so both operands of ?? are
                // ImmutableArray<LinkInfo>.
                foreach (var bookmark in info._bookmarks ?? System.Runtime.InteropServices.ImmutableCollectionsMarshal.AsImmutableArray<LinkInfo>([]))
                {
                    if (!string.IsNullOrEmpty(bookmark.FullTargetPath) && !bookmark.FullTargetPath.Equals(filename, StringComparison.InvariantCultureIgnoreCase))
                    {
                        _engine.Reporting.OutBaselineOptimizationCache("overwrite", $"{filename}/PDF$", "PDF issue: external bookmarks");
                        break;
                    }
                }
            }

            CleanupFile(filename);
        }
    }

    #region FONTS
    /// <summary>
    /// Builds a FontInfo for one font dictionary with the page it was found on, or null for no
    /// dictionary. /BaseFont wins over /Name. A six-character tag and '+' mark a subset and are
    /// stripped: "ABCDEFG+Arial"-style names do not qualify, but "ABCDEF+Arial" (length 12, '+' at
    /// index 6) becomes "Arial" with IsSubset true.
    /// </summary>
    private FontInfo? GetFontInfo(PdfDictionary? font, int page)
    {
        if (font == null)
            return null;

        var fontInfo = new FontInfo { FontType = FontType.Unknown, Page = page};
        var fontName = font.GetNameValue("BaseFont");
        var name = font.GetNameValue("Name");
        if (!string.IsNullOrEmpty(fontName))
        {
            fontInfo.Name = fontName;
            fontInfo.IsSubset = fontInfo.Name.Length > 7 && fontInfo.Name[6] == '+';
            if (fontInfo.IsSubset)
                fontInfo.Name = fontInfo.Name[7..];
        }
        else if (!string.IsNullOrEmpty(name))
        {
            fontInfo.Name = name;
        }

        // Unrecognised or missing /Subtype names map to FontType.Unknown.
        fontInfo.FontType = font.GetNameValue("Subtype") switch
        {
            "Type0" => FontType.Type0,
            "Type1" => FontType.Type1,
            "MMType1" => FontType.MMType1,
            "Type3" => FontType.Type3,
            "TrueType" => FontType.TrueType,
            "CIDFontType0" => FontType.CIDFontType0,
            "CIDFontType2" => FontType.CIDFontType2,
            _ => FontType.Unknown
        };

        // Composite fonts take their first descendant font; other fonts use themselves; that
        // dictionary's /FontDescriptor decides embedding.
        var fonts = font.GetArrayValue("DescendantFonts");
        var descendantFont = fonts?.GetLength() > 0 ? fonts?.GetDictionaryAt(0) : null;
        descendantFont ??= font;
        var fontFile = descendantFont?.GetDictionaryValue("FontDescriptor");
        if (fontFile != null)
        {
            // Embedded means the descriptor holds any of the three font file keys; a font without
            // a descriptor keeps IsEmbedded at its default.
            fontInfo.IsEmbedded = fontFile.GetKeys().Any(key => _embeddedKeys.Contains(key));
            // With Type3 detection on (the default), Type3 fonts always count as not embedded. A
            // font with no name so far takes the descriptor's FontName, but only when it carries a
            // subset tag, which is stripped.
            if (_engine.GetVariable("r_pdf_type_3_font_detection", true))
            {
                if (fontInfo.FontType is FontType.Type3)
                    fontInfo.IsEmbedded = false;


                if (string.IsNullOrEmpty(fontInfo.Name))
                {
                    var descriptorFontName = fontFile.GetNameValue("FontName");
                    if (descriptorFontName.Length > 7 && descriptorFontName[6] == '+')
                    {
                        fontInfo.Name = descriptorFontName[7..];
                        fontInfo.IsSubset = true;
                    }
                }
            }
        }


        return fontInfo;
    }

    /// <summary>
    /// The descriptor keys whose presence marks a font program as embedded in the file.
    /// </summary>
    static readonly string[] _embeddedKeys = ["FontFile", "FontFile2", "FontFile3"];

    /// <summary>
    /// Returns the file's distinct named fonts, sorted by their text form, and whether any font
    /// dictionary was found. A cache hit needs both the font list and the found flag. On a miss it
    /// walks every page's font resources up to the configured depth (default 300) and stores the
    /// results.
    /// </summary>
    public IEnumerable<FontInfo> GetFonts(string filename, PdfDocument? doc, out bool fontsFound)
    {
        fontsFound = false;
        if (doc == null)
            return [];
        bool found = false;
        if (!TryGetDocumentInfo<IEnumerable<FontInfo>>(filename, info => info._fonts, out var cached, []) ||
            !TryGetDocumentInfo(filename, info => info._fontsFound, out found))
        {
            // found is set inside the Where, so it only becomes true while the query is
            // enumerated. Unnamed fonts still set it, so fontsFound can be true with an empty
            // list.
            cached = doc?.EnumeratePageDictionaries().SelectMany((page, pageIndex) =>
                    page.EnumerateResources(PdfResourceType.Font, _engine.GetVariable("r_pdfium_max_resource_depth", 300))
                        .Select(t => GetFontInfo(t.resource.AsDictionary(), pageIndex))
                        .Where(info =>
                        {
                            if (info == null)
                                return false;
                            found = true;
                            return !string.IsNullOrEmpty(info.Name);
                        })
                        .Distinct(FontInfoComparer.Default))
                        .DistinctBy(fontInfo => fontInfo?.ToString()) ??
                    [];
            cached = cached.OrderBy(fontInfo => fontInfo.ToString());
            // ToImmutableArray enumerates the query inside the callback before _fontsFound is
            // written, so the stored flag reflects the full walk. The sequence returned below is
            // still the deferred query, so enumerating it walks the pages again.
            SetDocumentInfo(filename, info =>
            {
                info._fonts = cached.ToImmutableArray();
                info._fontsFound = found;
            });
        }

        fontsFound = found;
        return cached;
    }
    #endregion

    #region BOOKMARKS
    /// <summary>
    /// Reads bookmarks through PdfAction wrappers. A cached list is returned after an optional
    /// one-time destination test. Otherwise every bookmark is read with all actions and no case
    /// check, then the list and its flag totals are cached. The caller's multiActions and
    /// caseSensitive choices are applied on the way out by GetCachedLinkInfos.
    /// </summary>
    public IEnumerable<LinkInfo> GetBookmarks(string filename, PdfDocument? doc, bool multiActions = false, string? caseSensitive = null, bool checkDestinations = false, bool totalCountOnly = false, ILogger? logger = null)
    {
        if (doc == null)
            return [];
        IEnumerable<LinkInfo>? destProblems = null;
        if (TryGetDocumentInfo<IEnumerable<LinkInfo>>(filename, info => info._bookmarks, out var cached, []))
        {
            if (checkDestinations)
            {
                if (!GetDocumentInfo(filename, info => info._bookmarksDestinationsChecked))
                {
                    // Marks destproblem on the cached objects themselves, so the mark persists in
                    // the cache, and the checked flag stops later calls from repeating the test.
                    destProblems = TestLinkDestinations(cached, doc, filename, logger, CompatMode.Pdfium);
                    SetDocumentInfo(filename, info =>
                    {
                        info._pageCount = doc.GetPageCount();
                        info._validXref = Common.HasValidCrossReferenceTableEx(_engine, logger, doc);
                        foreach (var problem in destProblems)
                            problem.LinkType |= LinkType.destproblem;
                        info._bookmarksDestinationsChecked = true;
                    });
                }
            }
            return GetCachedLinkInfos(cached, multiActions, caseSensitive, logger);
        }

        if (doc.IsEncrypted())
        {
            logger?.LogInformation("GetBookmarks(): Document is encrypted:{0}", filename);
        }

        List<LinkInfo> list = [];
        List<string> titles = [];
        var id = 0;

        // The caller's options are saved and extraction always runs with every action and no case
        // check, so the cache holds the complete unfiltered list that any later call can filter.
        var oldValue = (multiActions, caseSensitive);
        multiActions = true;
        caseSensitive = null;
        // Every bookmark is counted even with totalCountOnly; the list then stays empty but is
        // cached like any other, so later calls for this file get that empty list until
        // CleanupCache or Cleanup.
        var totalBookmarkCount = 0L;
        foreach (var bookmark in doc.EnumerateBookmarks(true))
        {
            totalBookmarkCount++;
            if (!totalCountOnly)
                ProcessBookmarkT(bookmark);
        }

        // ReSharper disable once InconsistentNaming
        void ProcessBookmark(PdfBookmark bookmark, PdfAction? action, int level)
        {
            // Each entry records the bookmark's object and generation number, the slash-joined
            // title path (for example "Chapter 1/Section 2"), the running ID, its level and its
            // child count.
            var info = new LinkInfo(0, string.Empty, LinkType.notset, -1, string.Empty, string.Empty, false, string.Empty,
                string.Empty)
            {
                ObjectNumber = bookmark.GetObjNum(),
                GenerationNumber = bookmark.GetGenNum(),
                Name = string.Join('/', titles),
                ID = id,
                BookmarkLevel = level,
                BookmarkChilds = bookmark.GetChildCount()
            };
            // Marks the entry when the action has sub-actions.
            if ((action?.GetActionCount() > 0))
                info.LinkType |= LinkType.multiaction;

            // Without an action, destination, name and array come from the bookmark's own /Dest;
            // with one, from the action's /D.
            var actionDest = action == null ? bookmark.GetDest() : action.GetDest(null);
            var destName = (action == null ? bookmark.GetDestName() : action.GetDestName()) ?? string.Empty;
            var destArray = action == null ? bookmark.GetArrayValue("Dest") : action.GetArrayValue("D");
            // A named or explicit destination becomes the target text; only a bookmark with no
            // action is treated here as an internal GoTo.
            if (!string.IsNullOrEmpty(destName) || destArray != null)
            {
                info.DestName = destName;
                info.Target = destName;
                if (action == null)
                {
                    info.LinkType |= LinkType.idoc;
                    info.Action = "GoTo";
                    info.IsInternalLink = true;

                    if (OverridesZoom(actionDest))
                        info.LinkType |= LinkType.noinheritzoom;
                }
            }
            // At this point only the action-less GoTo entries carry idoc, so TestLinkDestination
            // returns true for every other entry. A failed test records the entry as broken and
            // ends processing for it.
            if (!TestLinkDestination(info, filename, doc, logger: logger, compatMode: CompatMode.Pdfium))
            {
                info.Target = "(broken)";
                info.LinkType |= LinkType.broken;
                list.Add(info);
                return;
            }

            // A bookmark with neither action nor destination is inactive with page 0; one with a
            // destination only gets the zoom flag when its view overrides zoom.
            if (action == null)
            {
                if (actionDest == null)
                {
                    info.DestPage = 0;
                    info.Action = string.Empty;
                    info.LinkType |= LinkType.inactive;
                }
                else if (OverridesZoom(actionDest))
                    info.LinkType |= LinkType.noinheritzoom;
                list.Add(info);
                return;
            }

            // The action name is taken only when /S is a Name object.
            if (action.GetValue("S")?.Resolve()?.GetObjectType() == PdfObjectType.Name)
                info.Action = action.GetNameValue("S");


            var actionType = action.GetActionType();

            if (OverridesZoom(actionDest))
                info.LinkType |= LinkType.noinheritzoom;
            string fullTargetPath;
            try
            {
                // Resolving the destination file can throw on malformed paths; such entries are
                // kept as unknown with rooted and zoom flags cleared and no further processing.
                fullTargetPath = Common.GetDestinationFile(_backboneManager, filename, action, info, PreferUfFileSpec()) ?? string.Empty;
            }
            catch
            { //ZALVAVIA-355370: file <like some file part> in /URI((file<like some file part>)) being run as /Action may throw badpath exception
                info.LinkType |= LinkType.unknown;
                info.LinkType &= ~LinkType.rooted;
                info.LinkType &= ~LinkType.noinheritzoom;
                list.Add(info);
                return;
            }
            // A resolvable destination page replaces the -1 default.
            var destPage = actionDest?.GetPageIndex() ?? -1;
            if (destPage != -1)
            {
                info.DestPage = destPage;
            }
            ProcessActionType(filename, doc, action, actionType, fullTargetPath, destName, info, caseSensitive, logger);
            // Internal bookmarks end up with an empty target path, unlike GetHyperlinks, which
            // stores the file's own name for internal links.
            if(info.IsInternalLink)
                info.FullTargetPath = string.Empty;
            list.Add(info);

            // multiActions is forced true during extraction, so every sub-action becomes an extra
            // entry with the same ID, title and level, and nested chains recurse.
            if (!multiActions || action == null)
                return;

            foreach (var act in action.EnumerateActions())
                ProcessBookmark(bookmark, act, level);
        }
        // Trims the title path to the parent's depth, then appends this title. Example: A (level
        // 1), B (2), C (2) gives "A", "A/B", then titles [A,B] is cut to [A] and "A/C" is
        // produced. The ID grows once per bookmark, not per action.
        void ProcessBookmarkT(PdfBookmark bookmark)
        {
            var level = GetBookmarkLevel(bookmark) + 1;
            while (level - 1 < titles.Count)
                titles.RemoveAt(titles.Count - 1);
            titles.Add(bookmark.GetTitle());
            id++;
            var action = bookmark.GetAction();
            ProcessBookmark(bookmark, action, level);
        }

        // Fresh lists are tested only when no earlier test is recorded for this file.
        if (checkDestinations)
        {
            if (!GetDocumentInfo(filename, info => info._bookmarksDestinationsChecked))
            {
                destProblems = TestLinkDestinations(list, doc, filename, logger, CompatMode.Pdfium);
            }
        }
        // Stores page count, xref validity, destproblem marks, the list and the flag totals in one
        // locked step.
        SetDocumentInfo(filename, info =>
        {
            info._pageCount = doc.GetPageCount();
            info._validXref = Common.HasValidCrossReferenceTableEx(_engine, logger, doc);
            if (destProblems != null)
            {
                foreach (var problem in destProblems)
                    problem.LinkType |= LinkType.destproblem;
                info._bookmarksDestinationsChecked = true;
            }
            info._bookmarks = list.ToImmutableArray();
            // cached is switched to the stored array so the result below filters exactly what the
            // cache holds.
            cached = info._bookmarks;
            UpdateTotalFileBookmarkLinkTypes(filename, info._bookmarks.Value, totalBookmarkCount);
        });

        // Applies the caller's original multiActions and caseSensitive choices to the stored list.
        return GetCachedLinkInfos(cached, oldValue.multiActions, oldValue.caseSensitive, logger);
    }

    /// <summary>
    /// Fills the destination of result from a destination object. A name or string is looked up as
    /// a named destination: its page is taken when found, its view parsed, and true returned even
    /// when the name does not resolve. An array needs a page entry first and a view name second.
    /// The view name decides which numbers are read. Other shapes, unknown view names and a short
    /// FitR give false.
    /// </summary>
    private bool ParseDest(PdfObject? dest, ref ActionEx result, out string? destName)
    {
        destName = null;
        dest = dest?.Resolve();
        if (dest == null)
            return false;

        if (dest.IsName() || dest.IsString())
        {
            destName = dest.GetText();
            var namedDest = dest.Document.GetNamedDest(destName);
            var destPage = namedDest?.GetPageIndex() ?? -1;
            if (destPage != -1)
            {
                result.DestPage = destPage;
            }

            ParseDest(namedDest, ref result, out _);
            return true;
        }

        if (dest.IsArray())
        {
            var destArray = dest.AsArray();

            // A null result for any element that is not a number, so missing or null coordinates
            // stay null in DestEx.
            float? GetFloat(int index)
            {
                if (destArray!.GetElementType(index) != PdfObjectType.Number)
                    return null;
                return destArray.GetFloatAt(index);
            }
            if (destArray == null)
                return false;

            var count = destArray.GetLength();
            // The first array element must be a page number or page reference; anything else ends
            // at the final return false.
            var type = destArray.GetElementType(0);
            switch(type)
            {
                case PdfObjectType.Number:
                case PdfObjectType.Reference:
                {
                    // The view name may be a direct Name or a reference that resolves to one.
                    var viewElementType = destArray.GetElementType(1);
                    switch(viewElementType)
                    {
                        case PdfObjectType.Name:
                        case PdfObjectType.Reference:
                        {
                            // The page is only computed when no page has been found yet, for
                            // example by the named-destination path; negative results are stored
                            // as -1.
                            if (result.DestPage is null or < 0)
                            {
                                result.DestPage = dest.Library.FPDFDest_GetDestPageIndex(dest.Document.Handle, dest.Handle);
                                //workaround because GetDestPageIndex does not parse some valid dest pages (/D [ 222 0 R ] throws Pdfium AccessViolationException )
                                if (result.DestPage < 0)
                                {
                                    result.DestPage = -1;
                                }
                            }

                            // Reads the view name from the resolved reference, or directly when it
                            // is a Name.
                            string text = viewElementType == PdfObjectType.Reference ? destArray.GetElement(1)?.Resolve()?.GetText() ?? string.Empty : destArray.GetStringAt(1);
                            switch (text)
                            {
                                // XYZ reads left, top and zoom from elements 2 to 4. Example:
                                // [page /XYZ 0 792 0] gives Left 0, Top 792, Zoom 0.
                                case "XYZ":
                                    result.Destination = new DestEx
                                    {
                                        Kind = PdfDestView.XYZ,
                                        Left = GetFloat(2),
                                        Top = GetFloat(3),
                                        Zoom = GetFloat(4),
                                    };
                                    return true;
                                case "Fit":
                                    result.Destination = new DestEx
                                    {
                                        Kind = PdfDestView.Fit,
                                    };
                                    return true;
                                case "FitH":
                                    result.Destination = new DestEx
                                    {
                                        Kind = PdfDestView.FitH,
                                        Top = GetFloat(2),
                                    };
                                    return true;
                                case "FitV":
                                    result.Destination = new DestEx
                                    {
                                        Kind = PdfDestView.FitV,
                                        Left = GetFloat(2),
                                    };
                                    return true;
                                // FitR needs left, bottom, right and top in elements 2 to 5, so an
                                // array shorter than 6 is rejected.
                                case "FitR":
                                    if (count < 6)
                                        return false;
                                    result.Destination = new DestEx
                                    {
                                        Kind = PdfDestView.FitR,
                                        Left = GetFloat(2),
                                        Bottom = GetFloat(3),
                                        Right = GetFloat(4),
                                        Top = GetFloat(5),
                                    };
                                    return true;
                                case "FitB":
                                    result.Destination = new DestEx
                                    {
                                        Kind = PdfDestView.FitB,
                                    };
                                    return true;
                                case "FitBH":
                                    result.Destination = new DestEx
                                    {
                                        Kind = PdfDestView.FitBH,
                                        Top = GetFloat(2)
                                    };
                                    return true;
                                case "FitBV":
                                    result.Destination = new DestEx
                                    {
                                        Kind = PdfDestView.FitBV,
                                        Left = GetFloat(2),
                                    };
                                    return true;
                            }
                            break;
                        }
                    }
                    break;
                }

            }
        }

        return false;
    }

    /// <summary>
    /// Extracts a file name from a file specification. A Name or String is used as is. A dictionary
    /// uses /DOS when that is a string, otherwise /F. Any dictionary returns true, even with
    /// neither key, leaving the name empty. Every other type returns false.
    /// </summary>
    private bool GetFileSpecName(PdfObject? file, out string name)
    {
        name = string.Empty;
        file = file?.Resolve();
        if (file == null)
            return false;

        PdfDictionary? dictionary;
        PdfObject? nameObject;

        switch (file.GetObjectType())
        {
            case PdfObjectType.Name:
            case PdfObjectType.String:
                name = file.GetText();
                return true;

            case PdfObjectType.Dictionary:
                dictionary = file.AsDictionary();
                nameObject = dictionary?.GetValue("DOS")?.Resolve();
                if (nameObject?.GetObjectType() != PdfObjectType.String)
                {
                    nameObject = dictionary?.GetValue("F")?.Resolve();
                }
                if (nameObject != null)
                {
                    name = nameObject.GetText();
                }

                return true;
        }

        return false;

    }

    /// <summary>
    /// Succeeds only when /D parses as a destination; setting ActionKind also renames the action
    /// "GoTo".
    /// </summary>
    private bool ParseGoTo(PdfDictionary? action, ref ActionEx result)
    {
        if (ParseDest(action?.GetValue("D"), ref result, out _))
        {
            result.ActionKind = PdfActionType.Goto;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Needs both a file specification and a parseable /D. The file name is converted for the
    /// platform, while the raw name is kept for reports.
    /// </summary>
    private bool ParseGoToR(PdfDictionary? action, ref ActionEx result)
    {
        if (!GetFileSpecName(action?.GetValue("F"), out var name))
            return false;

        if (!ParseDest(action?.GetValue("D"), ref result, out var destName))
            return false;

        result.ActionKind = PdfActionType.RemoteGoto;
        result.DestName = destName;
        result.DestFile = Common.FormatFileSpecForPlatform(name);
        result.DestRaw = name;
        return true;
    }

    private bool ParseLaunch(PdfDictionary? action, ref ActionEx result)
    {
        // /F is preferred; the /Win dictionary is only consulted when /F is absent or null. An /F
        // that is present but unreadable gives false without trying /Win.
        var file = action?.GetValue("F")?.Resolve();
        string? name;

        // only PDFium >= 5790
        if (file != null && !file.IsNull())
        {
            if (GetFileSpecName(file, out name))
            {
                result.ActionKind = PdfActionType.Launch;
                result.DestFile = Common.FormatFileSpecForPlatform(name);
                result.DestRaw = name;
                return true;
            }
        }
        else
        {
            // PDFium < 5879
            var windows = action?.GetDictionaryValue("Win")?.AsDictionary();
            if (windows != null)
            {
                file = windows.GetValue("F");
                if (GetFileSpecName(file, out name))
                {
                    result.ActionKind = PdfActionType.Launch;
                    result.DestFile = Common.FormatFileSpecForPlatform(name);
                    result.DestRaw = name;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Only string /URI values are accepted; the text is stored as the target.
    /// </summary>
    private bool ParseUri(PdfDictionary? action, ref ActionEx result)
    {
        var uri = action?.GetValue("URI");
        if (uri?.IsString() == true)
        {
            result.ActionKind = PdfActionType.Uri;
            result.URI = uri.GetText();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Parses one /Next element into a fresh value; null when the element is not a recognised
    /// action, so the caller can drop it.
    /// </summary>
    internal ActionEx? ParseNextAction(PdfDictionary? action)
    {
        ActionEx subAction = new();
        if (!ParseAction(action, ref subAction))
            return null;
        return subAction;

    }
    /// <summary>
    /// Needs a Name /S, which is stored as the action name before anything else. GoTo, GoToR,
    /// Launch and URI must parse fully or the whole action fails. The other listed names succeed
    /// without ActionKind being set. All of them then read /Next through the shared "Hide" case.
    /// Names not listed return false.
    /// </summary>
    internal bool ParseAction(PdfDictionary? action, ref ActionEx result)
    {
        if (action?.GetValue("S")?.Resolve()?.GetObjectType() != PdfObjectType.Name)
            return false;
        result.ActionKindName = action.GetNameValue("S");
        switch (result.ActionKindName)
        {
            case "GoTo":
                if (!ParseGoTo(action, ref result))
                    return false;
                goto case "Hide";

            case "GoToR":
                if (!ParseGoToR(action, ref result))
                    return false;
                goto case "Hide";


            case "Launch":
                if (!ParseLaunch(action, ref result))
                    return false;
                goto case "Hide";

            case "URI":
                if (!ParseUri(action, ref result))
                    return false;
                goto case "Hide";

            case "GoToE":
            case "Hide":
            case "Named":
            case "Sound":
            case "Movie":
            case "Trans":
            case "Thread":
            case "Rendition":
            case "GoTo3DView":
            case "SubmitForm":
            case "ImportData":
            case "JavaScript":
            case "ResetForm":
            case "SetOCGState":
                // An array /Next keeps the elements that parse, in order, and a single dictionary
                // gives one element when it parses. Any other type leaves Next null.
                var next = action.GetValue("Next")?.Resolve()?.GetObjectType();
                if(next != null)
                {
                    ActionEx nextItem;
                    switch (next)
                    {
                        case PdfObjectType.Array:
                            result.Next = action.GetArrayValue("Next")?.GetDictionaries()
                                .Select(ParseNextAction)
                                .Where(a => a != null)
                                .Select(a => a!.Value)
                                .ToArray() ?? [];
                            break;

                        case PdfObjectType.Dictionary:
                            nextItem = new ActionEx();
                            if (ParseAction(action.GetDictionaryValue("Next"), ref nextItem))
                                result.Next = [nextItem];
                            break;

                    }

                }

                return true;
            default:
                return false;
        }
    }


    /// <summary>
    /// A link's /Dest takes precedence over its /A action and yields a GoTo; null when neither
    /// parses.
    /// </summary>
    private ActionEx? YappGetActionEx(PdfDictionary link)
    {
        ActionEx result = new();

        if (ParseDest(link.GetValue("Dest"), ref result, out var destName))
        {
            result.ActionKind = PdfActionType.Goto;
            return result;
        }

        if (ParseAction(link.GetDictionaryValue("A"), ref result))
            return result;

        return null;
    }

    /// <summary>
    /// Builds one LinkInfo for a bookmark from the parsed action and the raw /A object, appends it
    /// to listBookmarks and, with multiActions, recurses into the /Next chain. Classification
    /// follows the action name when parsing succeeded, and substrings of the raw text otherwise.
    /// </summary>
    private void YappProcessBookmarkAction(string file, ActionEx? objActionEx, PdfObject? objActionRaw, string strTitle,
        ref List<LinkInfo> listBookmarks, int bookmarkLevel, int count, int id, bool multiActions, string? caseSensitive,
        ILogger? logger = null)
    {
        var strTargetFile = "";
        var objLinkInfo = new LinkInfo(0, "", LinkType.notset, -1, "", "", false, "", "")
        {
            BookmarkLevel = bookmarkLevel,
            BookmarkChilds = count,
        };

        // && binds tighter than ||: no zoom flag for an XYZ whose zoom is 0, negative or missing
        // (treated as -1), for a GoToR with a destination name, and for Launch. Example: XYZ with
        // zoom 1.5 sets noinheritzoom; XYZ with zoom 0 does not.
        var add = objActionEx?.Destination?.Kind == PdfDestView.XYZ &&
                  (objActionEx.GetValueOrDefault().Destination?.Zoom ?? -1) <= 0 ||
                  objActionEx?.ActionKind == PdfActionType.RemoteGoto &&
                  !string.IsNullOrEmpty(objActionEx.GetValueOrDefault().DestName) ||
                  objActionEx?.ActionKind == PdfActionType.Launch;

        if (!add)
            objLinkInfo.LinkType |= LinkType.noinheritzoom;

        objLinkInfo.DestRaw = objActionEx?.DestRaw ?? string.Empty;
        // Only actions that parsed with a name take this path; unparsed or "Unsupported" ones fall
        // to the raw-text branch below.
        if (objActionEx?.ActionKindName != null && !objActionEx.GetValueOrDefault().ActionKindName!.Equals("Unsupported"))
        {
            var raw = (objActionRaw == null ? string.Empty : Common.GetRawTextFormatted(objActionRaw)) ?? string.Empty;
            // A /Next key marks multiaction unless its array is empty. Spaces are removed first,
            // so "/Next [ ]" also counts as empty.
            if (raw.Contains("/Next") && !raw.Replace(" ", "").Contains("/Next[]"))
                objLinkInfo.LinkType |= LinkType.multiaction;
            if (raw.Contains("/NewWindow true"))
                objLinkInfo.LinkType |= LinkType.newwindow;
            objLinkInfo.Action = objActionEx?.ActionKindName ?? string.Empty;
            if (!objActionEx.HasValue)
            {
                objLinkInfo.LinkType |= LinkType.inactive;
            }
            else
            {
                if (objActionEx?.DestFile != null)
                {
                    string destFile = objActionEx?.DestFile ?? string.Empty;
                    // Cuts the name at the first NUL character: "a.pdf\0xyz" becomes "a.pdf".
                    if (!string.IsNullOrEmpty(destFile) && destFile.Contains('\0'))
                    {
                        destFile = destFile[..destFile.IndexOf('\0')];
                    }

                    objLinkInfo.Target = destFile;
                    objLinkInfo.TargetFile = objLinkInfo.Target;

                    // A rooted target is used as is and flagged rooted; a relative one is resolved
                    // against the folder of the file holding the link. If this throws, the entry
                    // is stored as unknown and the method returns without handling the /Next
                    // chain.
                    try
                    {
                        //ZALVAVIA-359098: LinkInfo.Target is absolute and is in different os only if it's a web link
                        if (PathsHelper.IsPathRooted(objLinkInfo.Target))
                        {
                            objLinkInfo.LinkType |= LinkType.rooted;
                            strTargetFile = objLinkInfo.Target;
                        }
                        else
                        {
                            strTargetFile =
                                _backboneManager.BuildFullPath(new FileInfo(file).DirectoryName, objLinkInfo.Target);
                        }
                    }
                    catch
                    {
                        // The flag is subtracted only after checking that it is set, which clears
                        // exactly that bit.
                        if ((objLinkInfo.LinkType & LinkType.rooted) == LinkType.rooted)
                        {
                            objLinkInfo.LinkType -= LinkType.rooted;
                        }

                        objLinkInfo.LinkType |= LinkType.unknown;
                        if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                        {
                            objLinkInfo.LinkType -= LinkType.noinheritzoom;
                        }

                        listBookmarks.Add(objLinkInfo);

                        return;
                    }
                }


                // GoTo takes the parsed page. GoToR and Launch check existence, case and
                // corruption, then place the target by folder with the same order as
                // ProcessActionType.
                switch (objActionEx?.ActionKindName)
                {

                    case "GoTo":
                        objLinkInfo.LinkType |= LinkType.idoc;
                        objLinkInfo.DestPage = objActionEx?.DestPage ?? -1;
                        break;
                    case "GoToR":
                    case "Launch":
                        objLinkInfo.DestPage = objActionEx?.DestPage ?? -1;
                        if (!(_backboneManager?.FileExists(strTargetFile) ?? false))
                        {
                            if (!_engine.IsWebLinkOrEMail(strTargetFile))
                                objLinkInfo.LinkType |= LinkType.broken;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(caseSensitive) && !Workflow.Common.IO.ComparePathCaseSensitive(strTargetFile, caseSensitive))
                                objLinkInfo.LinkType |= LinkType.broken;
                            if (IsCorruptedPdf(strTargetFile, openFileIfNecessary: true, logger: logger))
                                objLinkInfo.LinkType |= LinkType.corrupt;
                        }

                        // The "???" default makes an unset variable unlikely to match a real
                        // folder.
                        if (_backboneManager.IsFileInContextFolder(strTargetFile, _engine.GetVariable("r_sequence_path_backslash", "???") ?? string.Empty))
                            objLinkInfo.LinkType |= LinkType.iseq;
                        else if (_backboneManager.IsFileInContextFolder(strTargetFile, _engine.GetVariable("r_app_path", "???") ?? string.Empty))
                            objLinkInfo.LinkType |= LinkType.iapp;
                        else
                        {
                            var appPath = _engine.GetVariable("r_app_path", "???") ?? string.Empty;
                            try
                            {
                                // Only a trailing backslash is removed before GetParent, so
                                // "C:\apps\tool\" yields "C:\apps"; any exception keeps the
                                // previous value.
                                if (appPath.EndsWith("\\"))
                                    appPath = appPath[..^1];
                                appPath = Directory.GetParent(appPath)?.ToString() ?? string.Empty;
                            }
                            catch
                            {
                                // ignored
                            }

                            if (_backboneManager.IsFileInContextFolder(strTargetFile, appPath))
                                objLinkInfo.LinkType |= LinkType.xapp;
                            else if (_engine.IsWebLinkOrEMail(strTargetFile))
                                objLinkInfo.LinkType |= LinkType.extwww;
                            else if (strTargetFile != null)
                                objLinkInfo.LinkType |= LinkType.extother;
                        }

                        break;
                    case "Movie":
                    // URI and Movie both become external web links, flagged rooted when the text
                    // parses as a rooted path. Movie never sets URI, so its target is empty.
                    case "URI":
                        objLinkInfo.Target = objActionEx?.URI ?? string.Empty;
                        try
                        {
                            if (!string.IsNullOrEmpty(objLinkInfo.Target))
                            {
                                try
                                {
                                    if (PathsHelper.IsPathRooted(objLinkInfo.Target))
                                    {
                                        objLinkInfo.LinkType |= LinkType.rooted;
                                    }
                                }
                                catch
                                {
                                }
                            }

                            objLinkInfo.LinkType |= LinkType.extwww;
                            if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                            {
                                objLinkInfo.LinkType -= LinkType.noinheritzoom;
                            }
                        }
                        catch
                        {
                            objLinkInfo.LinkType |= LinkType.unknown;
                            if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                            {
                                objLinkInfo.LinkType -= LinkType.noinheritzoom;
                            }
                        }

                        break;
                    // The stored code is the whole formatted raw action, not only the script text.
                    case "JavaScript":
                        raw = (objActionRaw == null ? string.Empty : Common.GetRawTextFormatted(objActionRaw)) ?? string.Empty;
                        objLinkInfo.Action = "JavaScript";
                        objLinkInfo.JSCode = raw;

                        objLinkInfo.LinkType |= LinkType.unknown;
                        if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                        {
                            objLinkInfo.LinkType -= LinkType.noinheritzoom;
                        }

                        break;
                    // Sound and 3D view actions are media; the formatted raw action goes into both
                    // Action and JSCode.
                    case "Sound":
                    case "GoTo3DView":
                        objLinkInfo.Action = (objActionRaw == null ? string.Empty : Common.GetRawTextFormatted(objActionRaw)) ?? string.Empty;
                        objLinkInfo.JSCode = (objActionRaw == null ? string.Empty : Common.GetRawTextFormatted(objActionRaw)) ?? string.Empty;

                        objLinkInfo.LinkType |= LinkType.media;
                        if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                        {
                            objLinkInfo.LinkType -= LinkType.noinheritzoom;
                        }

                        break;
                    // Every other parsed name, including GoToE, Hide and Named, is unknown, with
                    // the raw action text as Action when there is one.
                    default:
                        if (objActionRaw != null && !objActionRaw.IsNull())
                            objLinkInfo.Action = Common.GetRawTextFormatted(objActionRaw);
                        objLinkInfo.LinkType |= LinkType.unknown;
                        if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                        {
                            objLinkInfo.LinkType -= LinkType.noinheritzoom;
                        }

                        break;
                }
            }

        }
        else
        {
            // Without a parsed name the raw text is searched in order: "JavaScript" wins over
            // "Sound", which wins over "GoTo3DView". Any other non-empty text other than "null" is
            // unknown, and an empty one is inactive.
            var context = false;
            string raw = (objActionRaw == null ? string.Empty : Common.GetRawTextFormatted(objActionRaw)) ?? string.Empty;
            if (raw.Contains("JavaScript"))
            {
                {
                    objLinkInfo.Action = "JavaScript";
                    context = true;
                    objLinkInfo.JSCode = raw;

                    objLinkInfo.LinkType |= LinkType.unknown;
                    if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                    {
                        objLinkInfo.LinkType -= LinkType.noinheritzoom;
                    }
                }
            }
            else if (raw.Contains("Sound"))
            {

                {
                    context = true;
                    objLinkInfo.Action = raw;
                    objLinkInfo.LinkType |= LinkType.media;
                    if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                    {
                        objLinkInfo.LinkType -= LinkType.noinheritzoom;
                    }
                }
            }
            else if (raw.Contains("GoTo3DView"))
            {
                {
                    context = true;
                    objLinkInfo.Action = raw;
                    objLinkInfo.JSCode = raw;

                    objLinkInfo.LinkType |= LinkType.media;
                    if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                    {
                        objLinkInfo.LinkType -= LinkType.noinheritzoom;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(raw) && !raw.Equals("null"))
            {
                {
                    context = true;
                    objLinkInfo.Action = raw;
                    objLinkInfo.LinkType |= LinkType.unknown;
                    if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                    {
                        objLinkInfo.LinkType -= LinkType.noinheritzoom;
                    }
                }
            }

            if (!context)
            {
                objLinkInfo.LinkType |= LinkType.inactive;
                if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                {
                    objLinkInfo.LinkType -= LinkType.noinheritzoom;
                }
            }
        }


        // A GoTo with a page is shown as internal. A GoTo without one, such as a named destination
        // that did not resolve, is broken.
        if (objActionEx?.ActionKind == PdfActionType.Goto)
            if (objActionEx?.DestPage != null)
                objLinkInfo.Target = "(internal)";
            else
            {
                objLinkInfo.Target = "(broken)";
                objLinkInfo.LinkType |= LinkType.broken;
            }

        objLinkInfo.Name = strTitle;
        // The raw destination falls back to the target file, then to the target text, so reports
        // always show something when either exists.
        if (string.IsNullOrEmpty(objLinkInfo.DestRaw))
            objLinkInfo.DestRaw = objLinkInfo.TargetFile;
        if (string.IsNullOrEmpty(objLinkInfo.DestRaw))
            objLinkInfo.DestRaw = objLinkInfo.Target;

        // A missing action counts as GoTo here, so entries with no parsed action are marked
        // internal.
        if ((objActionEx?.ActionKind ?? PdfActionType.Goto) == PdfActionType.Goto)
            objLinkInfo.IsInternalLink = true;


        objLinkInfo.DestName = objActionEx?.DestName ?? string.Empty;
        objLinkInfo.FullTargetPath = strTargetFile;


        objLinkInfo.ID = id;
        // Every negative page is stored as -1.
        if (objLinkInfo.DestPage < 0)
            objLinkInfo.DestPage = -1;

        listBookmarks.Add(objLinkInfo);

        // Each /Next entry is processed with the same title, level, ID and parent raw object, so
        // the raw-text checks for those entries read the parent action.
        if (!multiActions)
            return;

        foreach (var act in objActionEx?.Next ?? [])
        {
            YappProcessBookmarkAction(file, act, objActionRaw, strTitle, ref listBookmarks, bookmarkLevel, count, id,
                true, caseSensitive, logger);
        }
    }

    /// <summary>
    /// Parses the link's action and resolves its raw /A object, then builds the entries.
    /// </summary>
    private void YappProcessBookmark(string file, PdfDictionary link, string strTitle,
        ref List<LinkInfo> listBookmarks, int bookmarkLevel, int count, int id, bool multiActions, string? caseSensitive,
        ILogger? logger = null)
    {
        var objActionEx = YappGetActionEx(link);
        var objActionRaw = link.GetValue("A")?.Resolve();
        YappProcessBookmarkAction(file, objActionEx, objActionRaw, strTitle, ref listBookmarks, bookmarkLevel, count, id, multiActions, caseSensitive, logger);
    }

    /// <summary>
    /// Walks one outline node and its subtree and returns the number of titled nodes. Level 0 is
    /// the outline root, which produces no entry. Each titled node extends the title path, bumps
    /// the shared ID and is processed unless only counting. If reading /Count throws, the node is
    /// processed again with level 0 and child count 0.
    /// </summary>
    private long YappGetBookmarksRecursive(string strFile, PdfDictionary item, string strFullTitle, ref List<LinkInfo> listBookmarks,
        int bookmarkLevel, bool multiActions, ref int id, string? caseSensitive, ILogger? logger = null,
        bool totalCountOnly = false)
    {
        long totalTitles = 0;
        var objTitle = item.GetValue("Title")?.Resolve();
        if (bookmarkLevel != 0 && objTitle != null && objTitle.IsString())
        {
            strFullTitle = strFullTitle + (string.IsNullOrEmpty(strFullTitle) ? "" : "/") + objTitle.GetText();
            totalTitles += 1;
            id += 1;

            if (!totalCountOnly)
            {
                try
                {
                    var count = item.AsDictionary().GetIntegerValue("Count");
                    YappProcessBookmark(strFile, item, strFullTitle, ref listBookmarks, bookmarkLevel,
                        count, id, multiActions, caseSensitive, logger);
                }
                catch (Exception e)
                {
                    logger?.LogError(e, "Error processing boookmark in " + strFile);
                    YappProcessBookmark(strFile, item, strFullTitle, ref listBookmarks, 0,
                        0, id, multiActions, caseSensitive, logger);
                }
            }
        }

        // Children are walked only when both /First and /Last exist; the last child's object and
        // generation numbers mark where the sibling chain ends.
        var objFirstChild = item.GetValue("First");
        var objLastChild = item.GetValue("Last");
        if (objFirstChild == null || objLastChild == null)
            return totalTitles;
        var lastNum = objLastChild.Resolve()!.GetObjNum();
        var lastGenNum = objLastChild.Resolve()!.GetGenNum();
        bookmarkLevel += 1;

        var child = objFirstChild;
        // New for each call, so it only tracks siblings of this node.
        var visited = new HashSet<long>();
        while (child.IsReference())
        {
            var objChild = child.Resolve()?.AsDictionary();
            if (objChild?.AsDictionary() is not { } pdfDicChild)
                break;
            var childNum = pdfDicChild.GetObjNum();
            var childGenNum = pdfDicChild.GetGenNum();
            visited.Add(childNum);
            totalTitles += YappGetBookmarksRecursive(strFile, pdfDicChild, strFullTitle, ref listBookmarks, bookmarkLevel,
                multiActions, ref id, caseSensitive, logger, totalCountOnly);
            // Stamps the most recently added entry with this child's object number; the loop check
            // below compares against these numbers.
            if (listBookmarks.Count > 0)
                listBookmarks.Last().ObjectNumber = childNum;

            // Ends at the declared last child; a /Next that is missing, not a reference or not a
            // dictionary also ends the walk.
            if (childNum == lastNum && childGenNum == lastGenNum)
                break;
            child = pdfDicChild.GetValue("Next");
            if (child == null)
                break;
            if (child.IsReference())
            {
                var nextObjNum = child.Resolve()?.GetObjNum();
                // Stops when the next sibling's object number is already in the list or was
                // already visited in this walk, so a /Next chain that loops back ends instead of
                // running on. Entries get their object numbers through the assignment above.
                if (listBookmarks.Any(i => i.ObjectNumber.Equals(nextObjNum))
                    || (nextObjNum is { } nextNum && visited.Contains(nextNum)))
                {
                    break;
                }
            }
        }

        return totalTitles;
    }

    /// <summary>
    /// Yapp counterpart of GetBookmarks with the same cache and destination-test protocol. An
    /// encrypted document returns an empty list without caching when includeEncrypted is false, as
    /// does a document without /Outlines. Otherwise the outline tree is walked from its root with
    /// all actions and no case check.
    /// </summary>
    public IEnumerable<LinkInfo> YappGetBookmarks(string strFile, PdfDocument? doc, bool multiActions, string? caseSensitive,
        bool checkDestinations=false, bool totalCountOnly = false, bool includeEncrypted = true, ILogger? logger = null)
    {
        if (doc == null)
            return [];
        IEnumerable<LinkInfo>? destProblems = null;
        if (TryGetDocumentInfo<IEnumerable<LinkInfo>>(strFile, info => info._bookmarks, out var cached, []))
        {
            if (checkDestinations)
            {
                if (!GetDocumentInfo(strFile, info => info._bookmarksDestinationsChecked))
                {
                    destProblems = TestLinkDestinations(cached, doc, strFile, logger, CompatMode.Yapp);
                    SetDocumentInfo(strFile, info =>
                    {
                        info._pageCount = doc.GetPageCount();
                        info._validXref = Common.HasValidCrossReferenceTableEx(_engine, logger, doc);
                        foreach (var problem in destProblems)
                            problem.LinkType |= LinkType.destproblem;
                        info._bookmarksDestinationsChecked = true;
                    });
                }
            }

            return GetCachedLinkInfos(cached, multiActions, caseSensitive, logger);
        }

        if (doc.IsEncrypted())
        {
            logger?.LogInformation("YappGetBookmarks(): Document is encrypted:{0}", strFile);
            if (!includeEncrypted)
                return [];
        }

        var root = doc.GetCatalog()?.GetDictionaryValue("Outlines");
        if (root == null)
            return [];

        List<LinkInfo> list = new();
        var strTitle = string.Empty;
        var id = 0;

        var oldValue = (multiActions, caseSensitive);
        multiActions = true;
        caseSensitive = null;
        // Starts at level 0 on the outline root; the returned count covers every titled node even
        // when totalCountOnly skips the entries.
        var totalBookmarkCount = YappGetBookmarksRecursive(strFile, root, strTitle, ref list, 0, multiActions, ref id, caseSensitive, logger, totalCountOnly);

        if (checkDestinations)
        {
            if (!GetDocumentInfo(strFile, info => info._bookmarksDestinationsChecked))
            {
                destProblems = TestLinkDestinations(list, doc, strFile, logger, CompatMode.Yapp);
            }
        }
        SetDocumentInfo(strFile, info =>
        {
            info._pageCount = doc.GetPageCount();
            info._validXref = Common.HasValidCrossReferenceTableEx(_engine, logger, doc);
            if (destProblems != null)
            {
                foreach (var problem in destProblems)
                    problem.LinkType |= LinkType.destproblem;
                info._bookmarksDestinationsChecked = true;
            }
            info._bookmarks = list.ToImmutableArray();
            // for use after SetDocumentInfo
            cached = info._bookmarks;
            UpdateTotalFileBookmarkLinkTypes(strFile, info._bookmarks.Value, totalBookmarkCount);
        });
        return GetCachedLinkInfos(cached, oldValue.multiActions, oldValue.caseSensitive, logger);
    }

    #endregion

    #region HYPER LINKS
    /// <summary>
    /// Targets with an empty path pass through unchanged. Others are copied first, so the cached
    /// entry is not modified, and the copy gets broken for a case mismatch and corrupt for a
    /// corrupt PDF.
    /// </summary>
    private LinkInfo GetLinkInfoCaseSensitive(LinkInfo info, string? caseSensitive, ILogger? logger = null)
    {
        if(string.IsNullOrEmpty(info.FullTargetPath))
            return info;
        info = new(info);
        // extra case sensitive path validation
        if (!Workflow.Common.IO.ComparePathCaseSensitive(info.FullTargetPath, caseSensitive))
            info.LinkType |= LinkType.broken;
        if (IsCorruptedPdf(info.FullTargetPath, openFileIfNecessary: true, logger: logger))
            info.LinkType |= LinkType.corrupt;

        return info;
    }

    /// <summary>
    /// Lazy: case checks run, and may open target files, each time the result is enumerated.
    /// Without multiActions only the first entry per ID is kept, which is the primary action
    /// because sub-actions are added after it. Example: IDs [1,1,2] give two entries.
    /// </summary>
    private IEnumerable<LinkInfo> GetCachedLinkInfos(IEnumerable<LinkInfo> infos, bool multiActions,
        string? caseSensitive, ILogger? logger = null)
    {
        var result = infos.Select(info =>
            string.IsNullOrEmpty(caseSensitive) ? info : GetLinkInfoCaseSensitive(info, caseSensitive, logger));

        return multiActions ? result
            : result.GroupBy(info => info.ID).Select(g => g.First());
    }

    /// <summary>
    /// Answers whether a link's destination exists. Links already broken and links outside the
    /// document, app or sequence folders pass unchecked. Page counts, xref validity and named
    /// destinations of each target file are cached by located name, so each target is loaded at
    /// most once per entry. Any exception counts as a failed test.
    /// </summary>
    private bool TestLinkDestination(LinkInfo info, string filename, PdfDocument doc, bool deep = true,
        IDictionary<string, PdfDocument>? loadedDocuments = null, ILogger? logger = null, CompatMode compatMode = CompatMode.Pdfium)
    {
        try
        {
            if (((info.LinkType).HasFlag(LinkType.broken))) //ZALVAVIA-315468: no check for invalid link, so they don't impact destproblem
                return true;

            // After the flag checks, a non-empty target path without the .pdf extension passes. A
            // link that has a target path or is not internal returns deep when the file does not
            // exist, which is true by default.
            if (!((info.LinkType).HasFlag(LinkType.iapp))
                && !((info.LinkType).HasFlag(LinkType.iseq))
                && !((info.LinkType).HasFlag(LinkType.idoc)))
                return true;

            //only PDF
            if (!string.IsNullOrEmpty(info.FullTargetPath))
                if (!info.FullTargetPath.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase))
                    return true;

            //exist
            if (!string.IsNullOrEmpty(info.FullTargetPath) || !info.IsInternalLink)
                if (!_backboneManager.FileExists(info.FullTargetPath))
                    return deep;

            // An empty target path means the link points into the file being checked.
            var targetFilename = info.FullTargetPath;
            if (string.IsNullOrEmpty(targetFilename))
                targetFilename = filename;

            // The located name is the cache key for the target's page count, xref flag and named
            // destinations.
            targetFilename = _backboneManager.LocateFile(targetFilename); //ZALVAVIA-317592: avoid duplicate open of files
            var targetValid = false;
            var targetPageCount = 0;
            if (string.IsNullOrEmpty(info.DestName))
            {
                // Links into the current document always use the open document, never a second
                // copy from disk.
                if (info.IsInternalLink || string.Equals(filename, targetFilename, StringComparison.InvariantCultureIgnoreCase))
                {
                    //ZALVAVIA-316844: always use current document for internal links
                    targetPageCount = doc.GetPageCount();
                    targetValid = Common.HasValidCrossReferenceTableEx(_engine, logger, doc);
                    // Needs a valid xref, at least one page and a page index below the count.
                    // Example with 10 pages: page 9 passes, page 10 fails, and -1 also passes
                    // because there is no lower bound.
                    return targetValid && info.DestPage < targetPageCount && targetPageCount > 0;
                }
                //ZALVAVIA-317592: use cached target info to avoid opening the file twice
                if (!TryGetDocumentInfo(targetFilename, docInfo => docInfo._pageCount, out targetPageCount) ||
                    !TryGetDocumentInfo(targetFilename, docInfo => docInfo._validXref, out targetValid))
                {
                    // On a cache miss the target is loaded only for this check. A load failure
                    // leaves 0 pages and invalid xref, which are cached and make the test fail.
                    using var pdfTarget = LoadTargetPdfFile(compatMode, targetFilename, logger: logger);
                    if (pdfTarget != null)
                    {
                        targetPageCount = pdfTarget.GetPageCount();
                        targetValid = Common.HasValidCrossReferenceTableEx(_engine, logger, pdfTarget);
                    }

                    SetDocumentInfo(targetFilename, a =>
                    {
                        a._pageCount = targetPageCount;
                        a._validXref = targetValid;
                    });
                }
                return targetValid && info.DestPage < targetPageCount && targetPageCount > 0;
            }

            // With a destination name, the named-destination map, page count and xref flag must
            // all be cached, or the target is read.
            if (!TryGetDocumentInfo(targetFilename, docInfo => docInfo._namedDestinations, out var namedDestinations, new Dictionary<string, int>())
                || !TryGetDocumentInfo(targetFilename, docInfo => docInfo._pageCount, out targetPageCount)||
                !TryGetDocumentInfo(targetFilename, docInfo => docInfo._validXref, out targetValid))
            {
                //ZALVAVIA-316844: always use current document for internal links
                if (info.IsInternalLink || string.Equals(filename, targetFilename, StringComparison.InvariantCultureIgnoreCase))
                {
                    targetValid = Common.HasValidCrossReferenceTableEx(_engine, logger, doc);
                    targetPageCount = doc.GetPageCount();
                    namedDestinations = GetNamedDestinations(doc);
                }
                else
                {
                    // Without a shared dictionary the target is opened and disposed here. Inside
                    // TestLinkDestinations the documents stay open for the whole batch and are
                    // disposed there.
                    if (loadedDocuments == null)
                    {
                        using var pdfTarget = LoadTargetPdfFile(compatMode, targetFilename, logger: logger);
                        if (pdfTarget != null)
                        {
                            targetValid = Common.HasValidCrossReferenceTableEx(_engine, logger, pdfTarget);
                            targetPageCount = pdfTarget.GetPageCount();
                            namedDestinations = GetNamedDestinations(pdfTarget);
                        }
                    }
                    else
                    {
                        if (!loadedDocuments.TryGetValue(targetFilename, out var pdfTarget))
                        {
                            pdfTarget = LoadTargetPdfFile(compatMode, targetFilename, logger: logger);
                            if (pdfTarget != null)
                                loadedDocuments.Add(targetFilename, pdfTarget);
                        }

                        targetValid = Common.HasValidCrossReferenceTableEx(_engine, logger, pdfTarget);
                        targetPageCount = pdfTarget!.GetPageCount();
                        namedDestinations = GetNamedDestinations(pdfTarget);
                    }
                }

                SetDocumentInfo(targetFilename, docInfo =>
                {
                    docInfo._pageCount = targetPageCount;
                    docInfo._validXref = targetValid;
                    docInfo._namedDestinations = namedDestinations!;
                });

                // Keeps the first destination for each name (a null name is grouped as empty) and
                // maps each name to its page index.
                Dictionary<string, int> GetNamedDestinations(PdfDocument doc2) =>
                    doc2.EnumerateNamedDests()
                        .DistinctBy(dest => dest.Name ?? string.Empty)
                        .ToDictionary(dest => dest.Name, dest => dest.GetPageIndex());
            }

            // A named destination must also exist in the map and resolve to a page other than -1.
            return targetValid && info.DestPage < targetPageCount && targetPageCount > 0 &&
                   namedDestinations!.TryGetValue(info.DestName, out var value) && value != -1;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// A PdfLoadException is logged, the file is recorded as corrupt and null returned; other
    /// exceptions propagate to the caller.
    /// </summary>
    PdfDocument? LoadTargetPdfFile(CompatMode compatMode, string targetFilename, string? password = null, ILogger? logger = null)
    {
        try
        {
            return LoadPdfFile(compatMode, targetFilename, password, logger);
        }
        catch (PdfLoadException e)
        {
            logger?.LogError(e, "Could not open target file when testing link destination: " + targetFilename);
            AddCorruptFileInfo(targetFilename, true);
        }

        return null;
    }
    /// <summary>
    /// Returns the links whose destination test fails. By default links are sorted by target path
    /// with ordinal comparison, so links to the same file are tested one after another. ToArray
    /// forces every test before the finally disposes the documents opened along the way.
    /// </summary>
    private IEnumerable<LinkInfo> TestLinkDestinations(IEnumerable<LinkInfo> list, PdfDocument doc, string filename,
        ILogger? logger = null, CompatMode compatMode = CompatMode.Pdfium)
    {
        logger?.LogInformation("destproblem check begin: {0}", filename);
        try
        {
            var innerList = list;
            if (_engine.GetVariable("r_bool_sort_links_before_destination_check", true))
                innerList = list.OrderBy(info => info.FullTargetPath, StringComparer.Ordinal);
            var loadedDocuments = new Dictionary<string, PdfDocument>();
            try
            {
                return innerList.Where(info => !TestLinkDestination(info, filename, doc, logger: logger, loadedDocuments: loadedDocuments, compatMode: compatMode)).ToArray();
            }
            finally
            {
                foreach (var item in loadedDocuments.Values)
                    item.Dispose();
            }
        }
        finally
        {
            logger?.LogInformation("destproblem check end: {0}", filename);
        }
    }


    public IEnumerable<LinkInfo> GetHyperlinks(string filename, PdfDocument? doc, bool multiActions = false, string? caseSensitive = null, bool checkDestinations=false, bool totalCountOnly = false, ILogger? logger = null)
    {
        if (doc == null)
            return [];
        IEnumerable<LinkInfo>? destProblems = null;
        if (TryGetDocumentInfo<IEnumerable<LinkInfo>>(filename, info => info._hyperlinks, out var cached, []))
        {
            if (checkDestinations)
            {
                if (!GetDocumentInfo(filename, info => info._hyperlinksDestinationsChecked))
                {
                    destProblems = TestLinkDestinations(cached, doc, filename, logger, CompatMode.Pdfium);
                    SetDocumentInfo(filename, info =>
                    {
                        info._pageCount = doc.GetPageCount();
                        info._validXref = Common.HasValidCrossReferenceTableEx(_engine, logger, doc);
                        foreach (var problem in destProblems)
                            problem.LinkType |= LinkType.destproblem;
                        info._hyperlinksDestinationsChecked = true;
                    });
                }
            }
            return GetCachedLinkInfos(cached, multiActions, caseSensitive, logger);
        }

        if (doc.IsEncrypted())
        {
            logger?.LogInformation("GetHyperlinks(): Document is encrypted:{0}", filename);
        }

        // Hyperlinks are numbered from 1 here, since the ID is increased before each link is
        // processed.
        var id = 0;
        List<LinkInfo> list = [];
        var pageIndex = 0;

        var oldValue = (multiActions, caseSensitive);
        multiActions = true;
        caseSensitive = null;
        var totalHyperlinkCount = 0L;
        // pageIndex is captured by the local functions, so each entry records the 1-based page of
        // the annotation being processed.
        foreach (var page in doc.EnumeratePageDictionaries())
        {
            // Only annotations whose /Subtype is Link are counted and processed; a page without
            // /Annots contributes nothing.
            foreach (var annot in page.GetArrayValue("Annots")?.GetDictionaries().Where(a => string.Equals("Link", a.GetNameValue("Subtype"))) ?? [])
            {
                totalHyperlinkCount++;
                if (!totalCountOnly)
                    ProcessHyperlink(new PdfLink(page, annot.Handle));
            }
            pageIndex++;
        }

        // ReSharper disable once InconsistentNaming
        void ProcessHyperlink(PdfLink link)
        {
            id++;
            var action = link.GetAction();
            ProcessHyperlinkAction(link, action);
        }
        void ProcessHyperlinkAction(PdfLink link, PdfAction? action)
        {
            // The first constructor argument is the 1-based page of the annotation.
            LinkInfo info = new(pageIndex + 1, string.Empty, LinkType.notset, -1, string.Empty, string.Empty, false, string.Empty, string.Empty)
            {
                ObjectNumber = link.GetObjNum(),
                GenerationNumber = link.GetGenNum(),
                ID = id
            };
            if ((action?.GetActionCount() > 0))
                info.LinkType |= LinkType.multiaction;

            var actionDest = action == null ? link.GetDest() : action.GetDest(null);
            var destName = (action == null ? link.GetDestName() : action.GetDestName()) ?? string.Empty;
            var destArray = action == null ? link.GetArrayValue("Dest") : action.GetArrayValue("D");
            if (!string.IsNullOrEmpty(destName) || destArray != null)
            {
                info.DestName = destName;
                info.Target = destName;
                if (action == null)
                {
                    info.LinkType |= LinkType.idoc;
                    info.Action = "GoTo";
                    info.IsInternalLink = true;

                    if (OverridesZoom(actionDest))
                        info.LinkType |= LinkType.noinheritzoom;
                }
            }

            // As with bookmarks, at this point only action-less GoTo links carry idoc, so only
            // they can fail this test.
            if (!TestLinkDestination(info, filename, doc, logger: logger, compatMode: CompatMode.Pdfium))
            {
                info.Target = "(broken)";
                info.LinkType |= LinkType.broken;
                list.Add(info);
                return;
            }

            if (action == null)
            {
                if (actionDest == null)
                {
                    info.DestPage = 0;
                    info.Action = string.Empty;
                    info.LinkType |= LinkType.inactive;
                }
                else if (OverridesZoom(actionDest))
                    info.LinkType |= LinkType.noinheritzoom;
                list.Add(info);
                return;
            }

            if (action.GetValue("S")?.Resolve()?.GetObjectType() == PdfObjectType.Name)
                info.Action = action.GetNameValue("S");


            var actionType = action!.GetActionType();


            if (OverridesZoom(actionDest))
                info.LinkType |= LinkType.noinheritzoom;
            string fullTargetPath;
            try
            {
                fullTargetPath = Common.GetDestinationFile(_backboneManager!, filename, action, info, PreferUfFileSpec()) ?? string.Empty;
            }
            catch
            { //ZALVAVIA-355370: file <like some file part> in /URI((file<like some file part>)) being run as /Action may throw badpath exception
                info.LinkType |= LinkType.unknown;
                info.LinkType &= ~LinkType.rooted;
                info.LinkType &= ~LinkType.noinheritzoom;
                list.Add(info);
                return;
            }
            var destPage = actionDest?.GetPageIndex() ?? -1;
            if (destPage != -1)
            {
                info.DestPage = destPage;
            }
            ProcessActionType(filename, doc, action, actionType, fullTargetPath, destName, info, caseSensitive, logger);
            if (info.IsInternalLink)
                info.FullTargetPath = filename;
            list.Add(info);
            if (!multiActions || action == null)
                return;

            foreach (var act in action.EnumerateActions())
                ProcessHyperlinkAction(link, act);
        }

        if (checkDestinations)
        {
            if (!GetDocumentInfo(filename, info => info._hyperlinksDestinationsChecked))
            {
                destProblems = TestLinkDestinations(list, doc, filename, logger, CompatMode.Pdfium);
            }
        }
        SetDocumentInfo(filename, info =>
        {
            info._pageCount = doc.GetPageCount();
            info._validXref = Common.HasValidCrossReferenceTableEx(_engine, logger, doc);
            if (destProblems != null)
            {
                foreach (var problem in destProblems)
                    problem.LinkType |= LinkType.destproblem;
                info._hyperlinksDestinationsChecked = true;
            }
            info._hyperlinks = list.ToImmutableArray();
            // for use after SetDocumentInfo
            cached = info._hyperlinks;
            UpdateTotalFileHyperlinkTypes(filename, info._hyperlinks.Value, totalHyperlinkCount);
        });

        return GetCachedLinkInfos(cached, oldValue.multiActions, oldValue.caseSensitive, logger);
    }

    /// <summary>
    /// Hyperlink counterpart of YappProcessBookmarkAction. It builds one entry for the annotation
    /// on page iPage (0-based, stored 1-based), appends it and, with multiActions, recurses into
    /// the /Next chain. It also accepts target names with characters that path APIs reject.
    /// </summary>
    private void YappProcessHyperlinkAction(string file, ActionEx? objActionEx, PdfObject? objActionRaw, int iPage, ref List<LinkInfo> listHyperlinks, int id, bool multiActions, string? caseSensitive, ILogger? logger = null)
    {
        var strTargetFile = "";

        // Same rule as for bookmarks: XYZ with zoom at or below 0 or missing, a GoToR with a
        // destination name, or a Launch leaves noinheritzoom unset.
        var add = objActionEx?.Destination?.Kind == PdfDestView.XYZ && (objActionEx.GetValueOrDefault().Destination?.Zoom ?? -1) <= 0 || objActionEx?.ActionKind == PdfActionType.RemoteGoto && !string.IsNullOrEmpty(objActionEx.GetValueOrDefault().DestName) || objActionEx?.ActionKind == PdfActionType.Launch;

        var objLinkInfo = new LinkInfo(iPage + 1, string.Empty, LinkType.notset, -1, string.Empty, string.Empty, false,
            string.Empty, string.Empty);
        if (!add)
            objLinkInfo.LinkType |= LinkType.noinheritzoom;

        objLinkInfo.DestRaw = objActionEx?.DestRaw ?? string.Empty;
        if (objActionEx?.ActionKindName != null && !objActionEx.GetValueOrDefault().ActionKindName!.Equals("Unsupported"))
        {
            var raw = (objActionRaw == null ? string.Empty : Common.GetRawTextFormatted(objActionRaw)) ?? string.Empty;
            // An empty /Next array does not mark multiaction, even written with spaces as "/Next [
            // ]".
            if (raw.Contains("/Next") && !raw.Replace(" ", "").Contains("/Next[]"))
                objLinkInfo.LinkType |= LinkType.multiaction;
            if (raw.Contains("/NewWindow true"))
                objLinkInfo.LinkType |= LinkType.newwindow;
            objLinkInfo.Action = objActionEx?.ActionKindName ?? string.Empty;
            if (!objActionEx.HasValue)
            {
                objLinkInfo.LinkType |= LinkType.inactive;
            }
            else
            {
                if (objActionEx?.DestFile != null)
                {
                    var destFile = objActionEx?.DestFile ?? string.Empty;
                    // Cuts the name at the first NUL character before it is used as target.
                    if (!string.IsNullOrEmpty(destFile) && destFile.Contains('\0'))
                    {
                        destFile = destFile[..destFile.IndexOf('\0')];
                    }

                    objLinkInfo.Target = destFile;
                    objLinkInfo.TargetFile = objLinkInfo.Target;

                    // A target holding characters invalid in paths is used verbatim and never
                    // resolved or flagged rooted. Otherwise a rooted target is kept and flagged,
                    // and a relative one is resolved against the linking file's folder. Exceptions
                    // store the entry as unknown and stop processing it.
                    try
                    {
                        //ZALVAVIA-355453: special char are not allowed in Path, so we bypass this call and just consider the Target as valid path
                        if (Path.GetInvalidPathChars().Any(c => objLinkInfo.Target.Contains(c)))
                        {
                            strTargetFile = objLinkInfo.Target;
                        }
                        //ZALVAVIA-359098: LinkInfo.Target is absolute and is in different os only if it's a web link
                        else if (PathsHelper.IsPathRooted(objLinkInfo.Target))
                        {
                            objLinkInfo.LinkType |= LinkType.rooted;
                            strTargetFile = objLinkInfo.Target;
                        }
                        else
                        {
                            strTargetFile = _backboneManager!.BuildFullPath(new FileInfo(file).DirectoryName, objLinkInfo.Target);
                        }
                    }
                    catch
                    {
                        if ((objLinkInfo.LinkType & LinkType.rooted) == LinkType.rooted)
                        {
                            objLinkInfo.LinkType -= LinkType.rooted;
                        }

                        objLinkInfo.LinkType |= LinkType.unknown;
                        if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                        {
                            objLinkInfo.LinkType -= LinkType.noinheritzoom;
                        }

                        listHyperlinks.Add(objLinkInfo);

                        return;
                    }
                }

                // GoTo takes the parsed page; GoToR and Launch go through the same existence,
                // case, corruption and folder checks as bookmarks.
                switch (objActionEx?.ActionKindName)
                {

                    case "GoTo":
                        objLinkInfo.LinkType |= LinkType.idoc;
                        objLinkInfo.DestPage = objActionEx?.DestPage ?? -1;
                        break;
                    case "GoToR":
                    case "Launch":
                        objLinkInfo.DestPage = objActionEx?.DestPage ?? -1;
                        if (!(_backboneManager?.FileExists(strTargetFile) ?? false))
                        {
                            if (!_engine.IsWebLinkOrEMail(strTargetFile))
                                objLinkInfo.LinkType |= LinkType.broken;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(caseSensitive) && !Workflow.Common.IO.ComparePathCaseSensitive(strTargetFile, caseSensitive))
                                objLinkInfo.LinkType |= LinkType.broken;
                            if (IsCorruptedPdf(strTargetFile, openFileIfNecessary: true, logger: logger))
                                objLinkInfo.LinkType |= LinkType.corrupt;
                        }

                        if (_backboneManager!.IsFileInContextFolder(strTargetFile, _engine.GetVariable("r_sequence_path_backslash", "???") ?? string.Empty))
                            objLinkInfo.LinkType |= LinkType.iseq;
                        else if (_backboneManager.IsFileInContextFolder(strTargetFile, _engine.GetVariable("r_app_path", "???") ?? string.Empty))
                            objLinkInfo.LinkType |= LinkType.iapp;
                        else
                        {
                            var appPath = _engine.GetVariable("r_app_path", "???") ?? string.Empty;
                            try
                            {
                                // Only a trailing backslash is stripped before moving up to the
                                // parent of the app folder.
                                if (appPath.EndsWith("\\"))
                                    appPath = appPath[..^1];
                                appPath = Directory.GetParent(appPath)?.ToString() ?? string.Empty;
                            }
                            catch
                            {
                                // ignored
                            }

                            if (_backboneManager.IsFileInContextFolder(strTargetFile, appPath))
                                objLinkInfo.LinkType |= LinkType.xapp;
                            else if (_engine.IsWebLinkOrEMail(strTargetFile))
                                objLinkInfo.LinkType |= LinkType.extwww;
                            else if (strTargetFile != null)
                                objLinkInfo.LinkType |= LinkType.extother;
                        }

                        break;
                    case "Movie":
                    // URI and Movie are external web links; the rooted flag is added when the URI
                    // text parses as a rooted path.
                    case "URI":
                        objLinkInfo.Target = objActionEx?.URI ?? string.Empty;
                        try
                        {
                            if (!string.IsNullOrEmpty(objLinkInfo.Target))
                            {
                                try
                                {
                                    if (PathsHelper.IsPathRooted(objLinkInfo.Target))
                                    {
                                        objLinkInfo.LinkType |= LinkType.rooted;
                                    }
                                }
                                catch
                                {
                                }
                            }

                            objLinkInfo.LinkType |= LinkType.extwww;
                            if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                            {
                                objLinkInfo.LinkType -= LinkType.noinheritzoom;
                            }
                        }
                        catch
                        {
                            objLinkInfo.LinkType |= LinkType.unknown;
                            if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                            {
                                objLinkInfo.LinkType -= LinkType.noinheritzoom;
                            }
                        }

                        break;
                    case "JavaScript":
                        raw = (objActionRaw == null ? string.Empty : Common.GetRawTextFormatted(objActionRaw)) ?? string.Empty;
                        objLinkInfo.Action = "JavaScript";
                        objLinkInfo.JSCode = raw;

                        objLinkInfo.LinkType |= LinkType.unknown;
                        if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                        {
                            objLinkInfo.LinkType -= LinkType.noinheritzoom;
                        }

                        break;
                    case "Sound":
                    case "GoTo3DView":
                        objLinkInfo.Action = (objActionRaw == null ? string.Empty : Common.GetRawTextFormatted(objActionRaw)) ?? string.Empty;
                        objLinkInfo.JSCode = (objActionRaw == null ? string.Empty : Common.GetRawTextFormatted(objActionRaw)) ?? string.Empty;
                        objLinkInfo.LinkType |= LinkType.media;
                        if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                        {
                            objLinkInfo.LinkType -= LinkType.noinheritzoom;
                        }

                        break;
                    default:

                        if (objActionRaw != null && !objActionRaw.IsNull())
                            objLinkInfo.Action = Common.GetRawTextFormatted(objActionRaw);

                        objLinkInfo.LinkType |= LinkType.unknown;
                        if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                        {
                            objLinkInfo.LinkType -= LinkType.noinheritzoom;
                        }

                        break;
                }
            }
        }
        else
        {
            // Without a parsed action name the raw text decides: JavaScript first, then Sound,
            // then GoTo3DView, then any other non-empty text other than "null"; nothing gives
            // inactive.
            var context = false;
            string raw = (objActionRaw == null ? string.Empty : Common.GetRawTextFormatted(objActionRaw)) ?? string.Empty;
            if (raw.Contains("JavaScript"))
            {
                {
                    objLinkInfo.Action = "JavaScript";
                    context = true;
                    objLinkInfo.JSCode = raw;

                    objLinkInfo.LinkType |= LinkType.unknown;
                    if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                    {
                        objLinkInfo.LinkType -= LinkType.noinheritzoom;
                    }
                }
            }
            else if (raw.Contains("Sound"))
            {
                {
                    context = true;
                    objLinkInfo.Action = raw;
                    objLinkInfo.LinkType |= LinkType.media;
                    if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                    {
                        objLinkInfo.LinkType -= LinkType.noinheritzoom;
                    }
                }
            }
            else if (raw.Contains("GoTo3DView"))
            {
                {
                    context = true;
                    objLinkInfo.Action = raw;
                    objLinkInfo.JSCode = raw;
                    objLinkInfo.LinkType |= LinkType.media;
                    if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                    {
                        objLinkInfo.LinkType -= LinkType.noinheritzoom;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(raw) && !raw.Equals("null"))
            {
                {
                    context = true;
                    objLinkInfo.Action = raw;
                    objLinkInfo.LinkType |= LinkType.unknown;
                    if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                    {
                        objLinkInfo.LinkType -= LinkType.noinheritzoom;
                    }
                }
            }

            if (!context)
            {
                objLinkInfo.LinkType |= LinkType.inactive;
                if ((objLinkInfo.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                {
                    objLinkInfo.LinkType -= LinkType.noinheritzoom;
                }
            }
        }


        // A GoTo without a resolved page becomes broken; one with a page shows "(internal)".
        if (objActionEx?.ActionKind == PdfActionType.Goto)
            if (objActionEx?.DestPage != null)
                objLinkInfo.Target = "(internal)";
            else
            {
                objLinkInfo.Target = "(broken)";
                objLinkInfo.LinkType |= LinkType.broken;
            }


        if (string.IsNullOrEmpty(objLinkInfo.DestRaw))
            objLinkInfo.DestRaw = objLinkInfo.TargetFile;
        if (string.IsNullOrEmpty(objLinkInfo.DestRaw))
            objLinkInfo.DestRaw = objLinkInfo.Target;

        if ((objActionEx?.ActionKind ?? PdfActionType.Goto) == PdfActionType.Goto)
            objLinkInfo.IsInternalLink = true;


        objLinkInfo.DestName = objActionEx?.DestName ?? string.Empty;
        objLinkInfo.FullTargetPath = strTargetFile;


        objLinkInfo.ID = id;
        if (objLinkInfo.DestPage < 0)
            objLinkInfo.DestPage = -1;

        listHyperlinks.Add(objLinkInfo);

        if (!multiActions)
            return;

        foreach (var act in objActionEx?.Next ?? [])
        {
            YappProcessHyperlinkAction(file, act, objActionRaw, iPage, ref listHyperlinks, id, true, caseSensitive, logger);
        }
    }

    private void YappProcessHyperlink(string file, PdfDictionary link, int iPage, ref List<LinkInfo> listHyperlinks, int id, bool multiActions, string? caseSensitive, ILogger? logger = null)
    {
        var objActionEx = YappGetActionEx(link);
        var objActionRaw = link.GetValue("A")?.Resolve();
        YappProcessHyperlinkAction(file, objActionEx, objActionRaw, iPage, ref listHyperlinks, id, multiActions, caseSensitive, logger);
    }

    /// <summary>
    /// Yapp counterpart of GetHyperlinks with the same cache and destination-test protocol.
    /// Encrypted documents can be skipped, returning an empty list without caching. Every Link
    /// annotation on every page is processed with all actions and no case check, unless only
    /// counting.
    /// </summary>
    public IEnumerable<LinkInfo> YappGetHyperlinks(string filename, PdfDocument? doc, bool multiActions, string? caseSensitive, bool checkDestinations = false, bool totalCountOnly = false, bool includeEncrypted=true, ILogger? logger = null)
    {
        if (doc == null)
            return [];
        IEnumerable<LinkInfo>? destProblems = null;
        if (TryGetDocumentInfo<IEnumerable<LinkInfo>>(filename, info => info._hyperlinks, out var cached, []))
        {
            if (checkDestinations)
            {
                if (!GetDocumentInfo(filename, info => info._hyperlinksDestinationsChecked))
                {
                    destProblems = TestLinkDestinations(cached, doc, filename, logger, CompatMode.Yapp);
                    SetDocumentInfo(filename, info =>
                    {
                        info._pageCount = doc.GetPageCount();
                        info._validXref = Common.HasValidCrossReferenceTableEx(_engine, logger, doc);
                        foreach (var problem in destProblems)
                            problem.LinkType |= LinkType.destproblem;
                        info._hyperlinksDestinationsChecked = true;
                    });
                }
            }

            return GetCachedLinkInfos(cached, multiActions, caseSensitive, logger);
        }

        if (doc.IsEncrypted())
        {
            logger?.LogInformation("YappGetHyperlinks(): Document is encrypted:{0}", filename);
            if (!includeEncrypted)
                return [];
        }

        var iPage = 0;

        List<LinkInfo> list = [];
        var id = 0;

        long totalHyperlinkCount = 0;
        var oldValue = (multiActions, caseSensitive);
        multiActions = true;
        caseSensitive = null;
        foreach (var page in doc.EnumeratePageDictionaries())
        {
            // The page is passed 0-based and stored 1-based. The ID is passed before it is
            // increased, so the first link gets 0, unlike GetHyperlinks, which starts at 1.
            foreach (var annot in page.GetArrayValue("Annots")?.GetDictionaries().Where(a => a.GetNameValue("Subtype") == "Link") ?? [])
            {
                if(!totalCountOnly)
                    YappProcessHyperlink(filename, annot, iPage, ref list, id, multiActions, caseSensitive, logger);
                id++;
                totalHyperlinkCount += 1;
            }
            iPage += 1;
        }

        if (checkDestinations)
        {
            if (!GetDocumentInfo(filename, info => info._hyperlinksDestinationsChecked))
            {
                destProblems = TestLinkDestinations(list, doc, filename, logger, CompatMode.Yapp);
            }
        }
        SetDocumentInfo(filename, info =>
        {
            info._pageCount = doc.GetPageCount();
            info._validXref = Common.HasValidCrossReferenceTableEx(_engine, logger, doc);
            if (destProblems != null)
            {
                foreach (var problem in destProblems)
                    problem.LinkType |= LinkType.destproblem;
                info._hyperlinksDestinationsChecked = true;
            }
            info._hyperlinks = list.ToImmutableArray();
            //for use after SetDocumentInfo
            cached = info._hyperlinks;
            UpdateTotalFileHyperlinkTypes(filename, info._hyperlinks.Value, totalHyperlinkCount);
        });
        return GetCachedLinkInfos(cached, oldValue.multiActions, oldValue.caseSensitive, logger);
    }


    /// <summary>
    /// Replaces the file's totals. Each link adds one to every flag it carries, notset excluded,
    /// and notset then receives the annotation count. Example: links {idoc} and {idoc, broken} with
    /// 3 annotations give idoc 2, broken 1, notset 3.
    /// </summary>
    private void UpdateTotalFileHyperlinkTypes(string filename, ImmutableArray<LinkInfo> hyperlinks, long totalHyperlinkCount)
        {
            lock (_lock)
            {
                _totalFileHyperLinkTypes[filename]=hyperlinks
                    .SelectMany(linkInfo => Enum.GetValues(typeof(LinkType)).OfType<LinkType>().Where(flag => flag != LinkType.notset && linkInfo.LinkType.HasFlag(flag)))
                    .GroupBy(linkType => linkType)
                    .ToDictionary(group => group.Key, group => group.LongCount());
                _totalFileHyperLinkTypes[filename][LinkType.notset] = totalHyperlinkCount;
            }

        }

    /// <summary>
    /// Same counting for bookmarks; a later call for the same file replaces its totals rather than
    /// adding to them.
    /// </summary>
    private void UpdateTotalFileBookmarkLinkTypes(string filename, ImmutableArray<LinkInfo> bookmarks, long totalBookmarkLinkCount)
    {
        lock (_lock)
        {
            _totalFileBookmarkLinkTypes[filename] = bookmarks
                .SelectMany(linkInfo => Enum.GetValues(typeof(LinkType)).OfType<LinkType>().Where(flag => flag != LinkType.notset && linkInfo.LinkType.HasFlag(flag)))
                .GroupBy(linkType => linkType)
                .ToDictionary(group => group.Key, group => group.LongCount());
            _totalFileBookmarkLinkTypes[filename][LinkType.notset] = totalBookmarkLinkCount;
        }
    }

    /// <summary>
    /// With relyOnCleanUp, counts entries in the cached hyperlink lists (sub-action entries
    /// included), so files cleared by CleanupCache no longer count. Otherwise it sums the stored
    /// per-file totals, which survive CleanupCache and are only reset by Cleanup. notset asks for
    /// all entries or the annotation totals, and any other value for links carrying that flag.
    /// </summary>
    public long GetTotalHyperlinksCount(LinkType linkType = LinkType.notset, bool relyOnCleanUp = false)
    {
        lock (_lock)
        {
            if (relyOnCleanUp)
            {
                return _fileInfos.Values.Aggregate(0L, (i, info) =>
                {
                    if (linkType != LinkType.notset)
                    return i + (info._hyperlinks?.LongCount(link => link.LinkType.HasFlag(linkType)) ?? 0);
                    return i + (info._hyperlinks?.Length ?? 0);
                });
            }

            return _totalFileHyperLinkTypes.SelectMany(fileEntry => fileEntry.Value).Where(linkEntry => linkEntry.Key == linkType).Sum(linkEntry => linkEntry.Value);
        }
    }

    /// <summary>
    /// Bookmark version of the same two counting modes.
    /// </summary>
    public long GetTotalBookmarksCount(LinkType linkType = LinkType.notset, bool relyOnCleanUp = false)
    {
        lock (_lock)
        {
            if (relyOnCleanUp)
            {
                return _fileInfos.Values.Aggregate(0L, (i, info) =>
                {
                    if (linkType != LinkType.notset)
                        return i + (info._bookmarks?.LongCount(link => link.LinkType.HasFlag(linkType)) ?? 0);
                    return i + (info._bookmarks?.Length ?? 0);
                });
            }

            return _totalFileBookmarkLinkTypes.SelectMany(fileEntry => fileEntry.Value)
                .Where(linkEntry => linkEntry.Key == linkType).Sum(linkEntry => linkEntry.Value);
        }
    }
    #endregion


    #region IMPLEMENTATION
    /// <summary>
    /// Returns concatenated tags: "[layout]" for an unwanted page layout or open magnification, and
    /// two tags for a bookmark pane that does not match whether bookmarks exist. An empty string
    /// means no issue. Exceptions are logged and the tags collected so far returned.
    /// </summary>
    public string CheckMagnificationAndPageLayout(PdfDocument doc, bool allowSinglePageLayout, bool checkforJavaScript = false, ILogger? logger = null, CompatMode compatMode = CompatMode.Pdfium)
    {
        var result = "";
        try
        {
            var root = doc.GetCatalog();

            var valPageLayoutType = root?.GetValue("PageLayout")?.Resolve()?.GetObjectType() ?? PdfObjectType.Null;
            var valPageLayout = valPageLayoutType == PdfObjectType.Name ? root?.GetNameValue("PageLayout") : null;
            var hasPageLayout = false;
            // An absent layout is always acceptable; SinglePage is also acceptable when
            // allowSinglePageLayout is set.
            if (!allowSinglePageLayout)
                hasPageLayout = valPageLayoutType.IsNullOrUnknown();
            else
                hasPageLayout = valPageLayoutType.IsNullOrUnknown() || string.Equals(valPageLayout, "SinglePage");
            // When the catalog has no /PageLayout, the one under /ViewerPreferences is judged by
            // the same rule.
            if (valPageLayoutType.IsNullOrUnknown())
            {
                var viewerPreferences = root?.GetDictionaryValue("ViewerPreferences");
                valPageLayoutType = viewerPreferences?.GetValue("PageLayout")?.Resolve()?.GetObjectType() ?? PdfObjectType.Null;
                valPageLayout = valPageLayoutType == PdfObjectType.Name
                    ? viewerPreferences?.GetNameValue("PageLayout")
                    : null;
                if (!allowSinglePageLayout)
                    hasPageLayout = valPageLayoutType.IsNullOrUnknown();
                else
                    hasPageLayout = valPageLayoutType.IsNullOrUnknown() || string.Equals(valPageLayout, "SinglePage");
            }


            var hasMagnification100 = true;
            // With no /OpenAction, magnification counts as acceptable.
            var valAction = root?.GetValue("OpenAction")?.Resolve()?.GetObjectType() ?? PdfObjectType.Null;
            var valActionDic = valAction == PdfObjectType.Dictionary ? root?.GetDictionaryValue("OpenAction") : null;
            var valActionArr = valAction == PdfObjectType.Array ? root?.GetArrayValue("OpenAction") : null;
            if (valAction == PdfObjectType.Dictionary)
            {
                var dest = valActionDic?.GetValue("D")?.Resolve()?.GetObjectType() ?? PdfObjectType.Null;
                var arr = dest == PdfObjectType.Array ? valActionDic?.GetArrayValue("D") : null;
                // A /D array must have exactly five elements with zoom 0 at index 4. Example:
                // [page /XYZ null null 0] passes, [page /Fit] fails. A dictionary without /D
                // passes.
                hasMagnification100 = arr?.GetLength() == 5;
                //we need the zoom level (xyz). currently we check for XYZ as the 5th element.
                //XYZ for tabbed double page layouts comes 4th, not 5th. so we do not consider magnification
                if (hasMagnification100)
                {
                    var zoom = arr?.GetFloatAt(4);
                    hasMagnification100 = zoom == 0;
                }
                else if (dest.IsNullOrUnknown())
                {
                    //open fit FitV open page takes entire display space no zoom value is there to set
                    hasMagnification100 = true;
                }
            }
            else if (valAction == PdfObjectType.Array)
            {
                // An /OpenAction array follows the same rule: five elements with a zero zoom,
                // otherwise the layout tag is added.
                if(valActionArr?.GetLength()==5)
                    hasMagnification100 = valActionArr?.GetFloatAt(4)==0;
                else
                    hasMagnification100 = false;
            }
            else if (!valAction.IsNullOrUnknown())
            {
                // Any other non-null /OpenAction type counts as a wrong magnification.
                hasMagnification100 = false;
            }

            // When checkforJavaScript is set, a document-level JavaScript name tree also adds the
            // layout tag.
            var valJs = root?.GetDictionaryValue("Names")?.GetValue("JavaScript")?.Resolve()?.GetObjectType() ?? PdfObjectType.Null;
            if(!valJs.IsNullOrUnknown() && checkforJavaScript)
            {
                hasMagnification100 = false;
            }
            if (!hasPageLayout || !hasMagnification100)
                result += "[layout]";

            // Bookmarks with a page mode other than UseOutlines are reported as a hidden bookmark
            // pane.
            if (doc.EnumerateBookmarks().Any())
            {
                if ((root?.GetNameValue("PageMode") ?? string.Empty) != "UseOutlines")
                    result += "[bookmarks_but_pane_not_visible]";
            }
            else if ((root?.GetNameValue("PageMode") ?? string.Empty) == "UseOutlines")
            {
                // A visible pane without bookmarks is reported in PDFium mode, when the fallback
                // applies, for unencrypted files or when the catalog has no /Outlines. It is not
                // reported for an encrypted file in Yapp mode that has /Outlines and no fallback.
                if (compatMode == CompatMode.Pdfium || PdfiumFallbackApplicable(doc, true) ||
                    !doc.IsEncrypted() || root.GetValueType("Outlines").IsNullOrUnknown())
                    result += "[no_bookmarks_but_pane_visible]";
            }
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, ex.Message + ex.InnerException?.Message);
        }

        return result;
    }

    /// <summary>
    /// Non-standard security handlers never qualify. AES-256 qualifies only when enabled by config
    /// or by r_pdf_use_pdfium_fallback. When onlyWhenYappCouldNotOpenPdf is set, only that AES-256
    /// case qualifies. Otherwise encrypted documents whose password did not fail qualify.
    /// </summary>
    public bool PdfiumFallbackApplicable(PdfDocument doc, bool onlyWhenYappCouldNotOpenPdf=false)
    {
        if (doc.HasNonStandardSecurity())
            return false;

        if (Common.IsAes256Encrypted(doc))
        {
            if (_enableAes256 || _engine.GetVariable("r_pdf_use_pdfium_fallback", false))
                return true;
            return false;
        }

        if (onlyWhenYappCouldNotOpenPdf)
            return false;

        //ZALVAVIA-349954/346747
        if (doc.IsEncrypted() && !doc.PasswordFailed())
            return true;

        return false;
    }

    /// <summary>
    /// Checks the file for corruption first, opening it if needed, and throws a Format load error
    /// for a corrupt file. In PDFium mode it records password and security flags and returns the
    /// document. In Yapp mode documents with non-standard security, and documents not AES-256
    /// encrypted, are returned without recording flags. AES-256 documents are returned only when
    /// the fallback applies, else disposed with a Security error. The caller owns the returned
    /// document.
    /// </summary>
    public PdfDocument? LoadPdfFile(CompatMode compatMode, string filename, string? password = null, ILogger? logger = null)
    {
        if (IsCorruptedPdf(filename, password,true,logger))
            throw new PdfLoadException(PdfLoadError.Format);


        // Uses the calling thread's PDFium instance, so the thread must have run InitializeThread.
        var doc = PdfDocument.Load(GetPdfium(), filename, password);
        var pageCount = doc.GetPageCount();
        switch (compatMode)
        {
            // ZALVAVIA-349954/346747: try PDFium first, then Yapp: handles passwords that aren't wrong and don't open in PDFium
            case CompatMode.Yapp:
                {
                    if (doc.HasNonStandardSecurity())
                    {
                        return doc;
                    }

                    if (!Common.IsAes256Encrypted(doc))
                    {
                        return doc;
                    }

                    if (PdfiumFallbackApplicable(doc))
                    {
                        if (doc.PasswordFailed())
                            AddUserPasswordSetFile(filename, pageCount);
                        if (doc.HasNonStandardSecurity())
                            AddNonStandardSecurityFile(filename, pageCount);
                        return doc;
                    }
                    break;
                }
            default:
                if (doc.PasswordFailed())
                    AddUserPasswordSetFile(filename, pageCount);
                if (doc.HasNonStandardSecurity())
                    AddNonStandardSecurityFile(filename, pageCount);
                return doc;
        }
        doc.Dispose();
        throw new PdfLoadException(PdfLoadError.Security);
    }

    /// <summary>
    /// The first call on an initialized thread acquires a library from the pool; on a thread
    /// without InitializeThread, or after FinalizeThread, it throws InvalidOperationException.
    /// </summary>
    public PdfiumLib GetPdfium()
    {
        return _localPdfiumLazy?.Value ?? throw new InvalidOperationException("Pdfium not initialized");
    }

    /// <summary>
    /// Only the service provider is released, and only on an explicit Dispose; pooled PDFium
    /// instances go back through FinalizeThread.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            _serviceProvider?.Dispose();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The finalizer passes false, so it releases nothing managed.
    /// </summary>
    ~WorkflowExtensionPdf()
    {
        Dispose(false);
    }
    #endregion

}
