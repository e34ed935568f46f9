namespace Zalvavia.eValidator.BatchProcessing;

/// <summary>
/// The test's stand-in for Batch Processing's presenter (MainForm.Model.cs needs a window): records what the job
/// controller hands to it.
/// </summary>
public sealed class PMainForm
{
    public List<(string Key, string Setting, string Value)> Rows { get; } = new();
    public Dictionary<string, string> Colors { get; } = new();
    public Dictionary<string, string> Reports { get; } = new();
    public ManualResetEventSlim Completed { get; } = new();

    internal void UpdateJobRow(string key, string setting, string value, bool isProgressUpdate = false)
    {
        lock (Rows) Rows.Add((key, setting, value));
    }

    internal void SetResultColor(string jobId, string color) => Colors[jobId] = color;

    internal void SetReport(string jobId, string report) => Reports[jobId] = report;

    internal void JobCompleted(string key) => Completed.Set();
}
