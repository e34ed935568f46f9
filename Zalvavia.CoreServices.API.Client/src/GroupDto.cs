namespace Zalvavia.CoreServices.API.Client.v8
{
    public class GroupDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Deleted { get; set; }
        public System.Collections.Generic.ICollection<UsmAttributeDto> Attributes { get; set; }
    }
}
