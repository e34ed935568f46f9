using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Mail.ImapX;

/// <summary>
/// Workflow action to delete messages from an IMAP mail folder.
/// </summary>
public class DeleteMessagesAction : DeleteMessages_MailKitAction
{
	/// <inheritdoc/>
	public DeleteMessagesAction(Zalvavia.Workflow.Engine.ExtensionContracts.v1.IWorkflowEngine engine, ILogger<DeleteMessagesAction> logger)
		: base(engine, logger)
	{
	}

	/// <inheritdoc/>
	protected override WorkflowExtensionMail.CompatMode _compatMode => WorkflowExtensionMail.CompatMode.ImapX;

	/// <inheritdoc/>
	public override string Id => ActionIds.DeleteMessages.ToString();

	/// <inheritdoc/>
	public override string Name => "IMAPX: Delete Messages by Id (IMAP)";
}
