namespace Zalvavia.CoreServices.API.Client.v8
{
    public class UsmAttributeDto
    {
        public string ModuleCode { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
