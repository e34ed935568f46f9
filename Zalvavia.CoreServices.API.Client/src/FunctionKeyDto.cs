namespace Zalvavia.CoreServices.API.Client.v8
{
    public class FunctionKeyDto
    {
        public string ModuleCode { get; set; }
        public string FunctionCode { get; set; }
    }
}
