using Microsoft.Extensions.Logging;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// Base of the PDF actions: the engine, backbone manager, shared PDF context and logger, the
/// PDFium instance of the running thread, and the result format (Yapp subclasses override it).
/// </summary>
public abstract class PdfiumAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger logger)
{
    protected readonly IWorkflowEngine _engine = engine;
    protected readonly IBackboneManager _backboneManager = backboneManager;
    protected readonly IPdfWorkflowContext _context = context;
    protected readonly ILogger _logger = logger;

    protected virtual CompatMode _compatMode => CompatMode.Pdfium;

    protected PdfiumLib _pdfium => _context.GetPdfium();
}
