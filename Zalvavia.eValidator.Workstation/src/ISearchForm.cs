/*
 * Lets a search view receive search matches one SearchMatch per AddItem call.
 */
using Zalvavia.eValidator.SharedLib;


namespace Zalvavia.eValidator.Workstation
{
    public interface ISearchForm
    {
        void AddItem(SearchMatch match);
    }
}
