/*
 * Renders PDFs from XSL-FO input and generates PDF reports from stylesheets.
 */
namespace Zalvavia.Workflow.Engine;

public interface IPdfRenderer
{
    void CreatePdf(string config, string xslfo, string target);

    void GeneratePdfReport(string mainStyleSheet, string mainReportFileName, bool deleteXslfoTempFiles = true);
}
