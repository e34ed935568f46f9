namespace Zalvavia.eValidator.Workstation
{
    /// <summary>
    /// The presenter's result of one tree item: its highest severity (-1 not run, -2 pending),
    /// its findings count and whether the tree shows it.
    /// </summary>
    public class Result(int severity, int findingsCount, bool isComposite, bool isSkipped, bool isVisible)
    {
        public int Severity = severity;
        public int FindingsCount = findingsCount;
        public bool IsComposite = isComposite;
        public bool IsSkipped = isSkipped;
        public bool IsVisible = isVisible;
        public bool IsHiddenFromResults;
    }
}
