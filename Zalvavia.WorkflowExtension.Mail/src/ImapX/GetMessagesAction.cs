using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Mail.ImapX;

/// <summary>
/// Workflow action to read messages from an IMAP mail folder.
/// </summary>
public class GetMessagesAction : GetMessages_MailKitAction
{
	/// <inheritdoc/>
	public GetMessagesAction(Zalvavia.Workflow.Engine.ExtensionContracts.v1.IWorkflowEngine engine, ILogger<GetMessagesAction> logger)
		: base(engine, logger)
	{
	}

	/// <inheritdoc/>
	protected override WorkflowExtensionMail.CompatMode _compatMode => WorkflowExtensionMail.CompatMode.ImapX;

	/// <inheritdoc/>
	public override string Id => ActionIds.GetMessages.ToString();

	/// <inheritdoc/>
	public override string Name => "IMAPX: Get Messages (IMAP)";
}
