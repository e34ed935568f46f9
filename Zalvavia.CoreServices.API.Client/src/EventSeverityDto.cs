namespace Zalvavia.CoreServices.API.Client.v8
{
    public enum EventSeverityDto
    {
        Info,
        Warning,
        Error,
    }
}
