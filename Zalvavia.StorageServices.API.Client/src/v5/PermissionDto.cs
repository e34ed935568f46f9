namespace Zalvavia.StorageServices.API.Client.v5;

#pragma warning disable

#nullable enable

#nullable disable

[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.3.0.0 (NJsonSchema v11.2.0.0 (Newtonsoft.Json v13.0.0.0))")]
[System.Flags]
public enum PermissionDto
{
    [System.Runtime.Serialization.EnumMember(Value = @"none")]
    None = 1,
    [System.Runtime.Serialization.EnumMember(Value = @"list")]
    List = 2,
    [System.Runtime.Serialization.EnumMember(Value = @"read")]
    Read = 4,
    [System.Runtime.Serialization.EnumMember(Value = @"write")]
    Write = 8,
    [System.Runtime.Serialization.EnumMember(Value = @"delete")]
    Delete = 16,
    [System.Runtime.Serialization.EnumMember(Value = @"execute")]
    Execute = 32,
}


#pragma warning restore 

#nullable restore
