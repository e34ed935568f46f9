using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Mail.ImapX;

/// <summary>
/// Workflow action to read messages from an IMAP mail folder.
/// </summary>
public class GetMessageAction : GetMessage_MailKitAction
{
	/// <inheritdoc/>
	public GetMessageAction(Zalvavia.Workflow.Engine.ExtensionContracts.v1.IWorkflowEngine engine, ILogger<GetMessageAction> logger)
		: base(engine, logger)
	{
	}

	/// <inheritdoc/>
	protected override WorkflowExtensionMail.CompatMode _compatMode => WorkflowExtensionMail.CompatMode.ImapX;

	/// <inheritdoc/>
	public override string Id => ActionIds.GetMessage.ToString();

	/// <inheritdoc/>
	public override string Name => "IMAPX: Get Single Message by Id (IMAP)";
}
