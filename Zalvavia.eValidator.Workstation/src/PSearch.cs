using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.Profiles;

namespace Zalvavia.eValidator.Workstation
{
    /// <summary>
    /// Presenter of the search dialog: walks a group of the loaded profile depth first and hands
    /// each group or rule whose localized name, short text, help or comment contains the search
    /// text (any case) to the view, one match per item.
    /// </summary>
    public class PSearch(ISearchForm view, IEngineContainer engine)
    {
        public void SearchComposite(IWorkflowCompositeItem composite, string text)
        {
            var activity = composite as IWorkflowActivity;
            // Conditions are no tree nodes: only their children are searched.
            if (composite is not WorkflowCondition)
            {
                var texts = new[] { engine.Localization.GetWithDefault(composite.Name, composite.Name), activity?.ShortText, activity?.Help, composite.Comment };
                var hit = texts.FirstOrDefault(t => t != null && t.Contains(text, StringComparison.CurrentCultureIgnoreCase));
                if (hit != null)
                {
                    view.AddItem(new SearchMatch(composite, hit));
                }
            }

            // A rule's children are its actions, which the tree does not show.
            if (activity != null)
            {
                return;
            }

            foreach (var child in composite.Children.OfType<IWorkflowCompositeItem>())
            {
                SearchComposite(child, text);
            }
        }
    }
}
