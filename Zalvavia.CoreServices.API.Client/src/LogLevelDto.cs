#pragma warning disable 1591

namespace Zalvavia.CoreServices.API.Client.v8
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.4.0.0 (NJsonSchema v11.3.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum LogLevelDto
    {
        [System.Runtime.Serialization.EnumMember(Value = @"trace")]
        Trace = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"debug")]
        Debug = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"information")]
        Information = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"warning")]
        Warning = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"error")]
        Error = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"critical")]
        Critical = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"none")]
        None = 6,
    }
}

#pragma warning restore 1591
