namespace Zalvavia.CoreServices.API.Client.v8
{
    public class ModuleDto
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
