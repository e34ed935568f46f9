/*
 * Closes a PDF that the shared context holds open and, unless keep_cache is true, clears the
 * context's cache for that file.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using static Zalvavia.Workflow.Extension.Pdf.Common;

namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// Cleanup of caches for pdfium functions.
/// </summary>
public class CleanupAction : PdfiumAction, IWorkflowExtensionAction
{
    /// <inheritdoc/>
    public CleanupAction(
        IWorkflowEngine engine,
        IBackboneManager backboneManager,
        IPdfWorkflowContext context,
        ILogger<CleanupAction> logger)
        : base(engine, backboneManager, context, logger)
    {
    }

    /// <summary>
    /// Initialize <see cref="IEnumerable{T}"/> of parameter names.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "pdf" };

    /// <inheritdoc />
    public virtual string Id => ActionIds.Cleanup.ToString();

    /// <inheritdoc />
    public virtual string Category => "PDFIUM";

    /// <inheritdoc />
    public string Subject => "Hyperlinks/Bookmarks caches";

    /// <inheritdoc />
    public string Name => "Cleanup";

    /// <inheritdoc />
    public string LicenseKey => "PDF";

    /// <inheritdoc />
    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // keep_cache is read although Parameters lists only pdf; it defaults to "false", so the
        // cache is cleared unless the parameter says otherwise.
        var file = parameters.GetParameterResolvedEx("pdf");

        var keepCache = _engine.BoolFromString(
            parameters.GetParameterResolved(
                "keep_cache",
                false,
                "false"));

        // CloseFile reports whether it closed the file, and only then is the close logged with the
        // measured duration; the cache cleanup below runs either way.
        if(_context.CloseFile(file, out TimeSpan duration))
        {
            _logger.LogInformation("Closed: {0};Duration;{1}", file, duration);
        }

        if (!keepCache)
        {
            _context.CleanupCache(file);
        }
    }
}
