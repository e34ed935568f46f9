namespace Zalvavia.SubmissionValidationServices.API.Client.v6
{
    /// <summary>
    /// The new settings of one node of a session. No caller reads or sets a member yet; they are added with their first caller.
    /// </summary>
    public class SetSessionNodeSettingRequest
    {
    }
}
