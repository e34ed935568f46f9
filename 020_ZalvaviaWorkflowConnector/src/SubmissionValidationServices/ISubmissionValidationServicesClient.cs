namespace Zalvavia.SubmissionValidationServices.API.Client.v6
{
    /// <summary>
    /// Client of the SubmissionValidationServices. The connector only registers and hands it out;
    /// the operations are added with their first caller.
    /// </summary>
    public interface ISubmissionValidationServicesClient
    {
    }
}
