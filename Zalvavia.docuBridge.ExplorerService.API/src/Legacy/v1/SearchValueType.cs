/*
 * Kinds of search value: literal types plus user input, current user, user groups, today and time
 * periods.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public enum SearchValueType
    {
        String,
        Date,
        Number,
        Boolean,
        UserInput,
        CurrentUser,
        CurrentUserGroups,
        Today,
        TimePeriod,
    }
}
