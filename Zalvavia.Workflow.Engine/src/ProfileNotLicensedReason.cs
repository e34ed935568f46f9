/*
 * Seven reasons a profile can fail licensing; Unsigned is zero.
 */
namespace Zalvavia.Workflow.Engine;

public enum ProfileNotLicensedReason
{
    Unsigned,
    Region,
    Extension,
    ProfileId,
    CustomerSigned,
    EncryptionKey,
    SerialNumber
}
