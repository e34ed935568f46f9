namespace Zalvavia.CoreServices.API.AuthClient.v1
{
    /// <summary>
    /// The reason CoreServices gives for refusing a request, e.g. a wrong password at login.
    /// </summary>
    public class PreconditionFaultDto
    {
        public string Message { get; set; }
    }
}
