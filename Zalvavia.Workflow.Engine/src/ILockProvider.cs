namespace Zalvavia.Workflow.Engine;

/// <summary>
/// The engine's named-lock service; it is the lock provider that extensions receive.
/// </summary>
public interface ILockProvider : ExtensionContracts.v1.ILockProvider
{
}
