using Zalvavia.Workflow.Engine.Profiles;

namespace Zalvavia.eValidator.Workstation
{
    /// <summary>
    /// One hit of the text search: the profile item and the text in which the search term was
    /// found. The search list shows it by ToString.
    /// </summary>
    public class SearchMatch(IWorkflowItem item, string text)
    {
        public IWorkflowItem Item { get; } = item;
        public string Text { get; } = text;

        public override string ToString() => Item.Name == Text ? Text : Item.Name + ": " + Text;
    }
}
