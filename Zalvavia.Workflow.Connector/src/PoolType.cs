/*
 * Pool categories; members take implicit values 0 to 3 in declaration order.
 */
namespace Zalvavia.Workflow.Connector;

public enum PoolType
{
    Import,
    Publishing,
    TestPublishing,
    Exchange
}
