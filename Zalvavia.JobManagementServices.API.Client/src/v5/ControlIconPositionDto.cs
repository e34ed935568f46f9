namespace Zalvavia.JobManagementServices.API.Client.v5
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public enum ControlIconPositionDto
	{
		[System.Runtime.Serialization.EnumMember(Value = @"LEFT")]
		Left = 0,

		[System.Runtime.Serialization.EnumMember(Value = @"RIGHT")]
		Right = 1,
	}
}
