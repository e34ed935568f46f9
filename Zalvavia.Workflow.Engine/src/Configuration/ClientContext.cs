/*
 * Enumerates two client contexts; Workstation, the first member, is zero.
 */
namespace Zalvavia.Workflow.Engine.Configuration;

public enum ClientContext
{
    Workstation,

    BatchProcessing
}
