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

    protected const string Pdf = ParameterNames.Pdf;
    protected const string IgnoreFileList = ParameterNames.IgnoreFileList;
    protected const string ShowIgnored = ParameterNames.ShowIgnored;
    protected const string ItemName = ParameterNames.ItemName;
    protected const string ItemValue = ParameterNames.ItemValue;
    protected const string SaveSuccessTo = ParameterNames.SaveSuccessTo;
    protected const string SaveErrorTo = ParameterNames.SaveErrorTo;
    protected const string ReportError = ParameterNames.ReportError;

    protected virtual CompatMode _compatMode => CompatMode.Pdfium;

    protected PdfiumLib _pdfium => _context.GetPdfium();
}
