/*
 * Request body carrying logging settings; the nullable flags let a caller leave IsEnabled or
 * IsDebug unset rather than false.
 */
namespace Zalvavia.Workflow.Engine.API.v1.Models
{
    public class ConfigureLoggingRequest
    {
        public string LogFile { get; set; }
        public bool? IsEnabled { get; set; }
        public bool? IsDebug { get; set; }
        public string LogLevel { get; set; }
    }
}
