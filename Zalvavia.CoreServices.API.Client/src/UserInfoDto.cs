namespace Zalvavia.CoreServices.API.Client.v8
{
    public class UserInfoDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Deleted { get; set; }
        public string Department { get; set; }
        public string Email { get; set; }
        public System.Collections.Generic.ICollection<UsmSubjectIdDto> Groups { get; set; }
        public System.Collections.Generic.ICollection<UsmSubjectIdDto> Roles { get; set; }
        public System.Collections.Generic.ICollection<FunctionKeyDto> FunctionKeys { get; set; }
        public System.Collections.Generic.ICollection<UsmAttributeDto> Attributes { get; set; }
    }
}
