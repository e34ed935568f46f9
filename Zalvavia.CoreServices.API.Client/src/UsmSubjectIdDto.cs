namespace Zalvavia.CoreServices.API.Client.v8
{
    public class UsmSubjectIdDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
