namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// Result format of an action: Pdfium for the PDFIUM actions, Yapp for the older PDF actions that
/// the Yapp subclasses keep.
/// </summary>
public enum CompatMode
{
    Pdfium,
    Yapp,
}
