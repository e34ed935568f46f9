#pragma warning disable 1591

namespace Zalvavia.CoreServices.API.Client.v8
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.4.0.0 (NJsonSchema v11.3.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum SessionRejectionReasonDto
    {
        [System.Runtime.Serialization.EnumMember(Value = @"invalidCredentials")]
        InvalidCredentials = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"wrongPassword")]
        WrongPassword = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"noLicenseAvailable")]
        NoLicenseAvailable = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"maxSessionsReached")]
        MaxSessionsReached = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"userLocked")]
        UserLocked = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"passwordChangeRequired")]
        PasswordChangeRequired = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"disabledLoginMethod")]
        DisabledLoginMethod = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"wrongLoginMethod")]
        WrongLoginMethod = 7,
        [System.Runtime.Serialization.EnumMember(Value = @"unexpectedError")]
        UnexpectedError = 8,
    }
}

#pragma warning restore 1591
