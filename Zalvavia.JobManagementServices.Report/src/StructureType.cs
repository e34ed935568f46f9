/*
 * Enumerates two structure kinds, Check as 0 and Group as 1.
 */
namespace Zalvavia.JobManagementServices.Report.Contracts{
    public enum StructureType
    {
        Check = 0,
        Group = 1
    }
}
