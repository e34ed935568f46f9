namespace Zalvavia.SubmissionValidationServices.API.Client.v6
{
    /// <summary>
    /// What a new session is created from. No caller reads or sets a member yet; they are added with their first caller.
    /// </summary>
    public class SessionParameters
    {
    }
}
