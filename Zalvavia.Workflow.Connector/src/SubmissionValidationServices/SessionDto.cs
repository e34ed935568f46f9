namespace Zalvavia.SubmissionValidationServices.API.Client.v6
{
    /// <summary>
    /// A validation session as the service lists it. No caller reads or sets a member yet; they are added with their first caller.
    /// </summary>
    public class SessionDto
    {
    }
}
