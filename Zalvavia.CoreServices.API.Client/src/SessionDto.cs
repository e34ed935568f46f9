namespace Zalvavia.CoreServices.API.Client.v8
{
    public class SessionDto
    {
    }
}
