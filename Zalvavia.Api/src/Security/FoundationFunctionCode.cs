/*
 * Holds fixed function-code strings; some carry a leading underscore while the last two use plain
 * longer names.
 */
namespace Zalvavia.Api.Security;

public static class FoundationFunctionCode
{
    public const string UserManagement = "_USM";
    public const string ConfigureSystem = "_CFG";
    public const string MonitorSystem = "_MON";
    public const string JobControl = "_JOB";
    public const string GatewayAdmin = "GATEWAY_ADMIN";
    public const string StorageAdmin = "ST_ADMIN";
}
