namespace Zalvavia.JobManagementServices.API.Client.v5
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public enum ActivityLogLevelDto
	{
		[System.Runtime.Serialization.EnumMember(Value = @"error")]
		Error = 0,

		[System.Runtime.Serialization.EnumMember(Value = @"warning")]
		Warning = 1,

		[System.Runtime.Serialization.EnumMember(Value = @"info")]
		Info = 2,

		[System.Runtime.Serialization.EnumMember(Value = @"trace")]
		Trace = 3,
	}
}
