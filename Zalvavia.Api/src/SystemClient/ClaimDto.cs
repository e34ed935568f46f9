namespace Zalvavia.CoreServices.API.SystemClient.v1;

public class ClaimDto
{
    public string Type { get; set; }
    public string Value { get; set; }
    public string ValueType { get; set; }
}
