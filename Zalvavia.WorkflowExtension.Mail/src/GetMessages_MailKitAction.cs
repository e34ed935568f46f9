/*
 * Fetches messages from an IMAP inbox with MailKit and stores a summary of each one as XML in a
 * workflow variable, optionally saving .eml copies as well. Execute resolves its parameters,
 * connects and logs in, then selects messages either with an IMAP search query or with an explicit
 * list of UIDs. It downloads each selected message and reads its headers, attachment names and
 * plain-text body. Each header field is read in its own try block, so a field that cannot be read
 * drops only that element. The success variable is set to False before any work and to True only
 * after the XML is stored and the client has disconnected; any exception goes to the engine's
 * error handling instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MimeKit;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Mail
{
	/// <summary>
	/// _compatMode, Id and Name are virtual, so a derived action can reuse this fetch under another
	/// id with ImapX-style output.
	/// </summary>
	public class GetMessages_MailKitAction : IWorkflowExtensionAction
	{
    	private readonly IWorkflowEngine _engine;
    	private readonly ILogger<GetMessages_MailKitAction> _logger;
        /// <summary>
        /// Selects the output variant. ImapX mode caps the searched messages at imap_msg_count and
        /// adds seen and sensitivity elements; the default MailKit mode does neither.
        /// </summary>
        protected virtual WorkflowExtensionMail.CompatMode _compatMode => WorkflowExtensionMail.CompatMode.MailKit;

        public GetMessages_MailKitAction(IWorkflowEngine engine, ILogger<GetMessages_MailKitAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public virtual string Id => ActionIds.GetMessages_MailKit.ToString();
        public string Category => "Tools and Utilities";
        public string Subject => "Mail";
        public virtual string Name => "MailKit: Get Messages (IMAP)";
        public string LicenseKey => "General";

		/// <summary>
		/// Lists each parameter name that Execute resolves.
		/// </summary>
		public IEnumerable<string> Parameters { get; } = new HashSet<string>
		{
			"report_error",
			"save_error_to",
			"save_errorcode_to",
			"save_success_to",

			"imap_host",
			"imap_port",
			"imap_user",
			"imap_pwd",
			"imap_msg_count",
			"use_ssl",

			"save_result_to",
			"save_eml_to_folder",

			// New parameters to improve compatibility:
			"omit_body",
			"msg_query",
			"message_ids",
			// Prevent issues with 'email in email' messages (Delivery notifications or Mailing list Postings):
			"handle_embedded_res_as_attachments"
		};

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            // Most parameters are wrapped in lambdas, so each call resolves the parameter again;
            // the four flags are resolved only once.
            Func<string> saveErrorTo = () => parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
            Func<string> saveErrorCodeTo = () => parameters.GetParameterResolved("save_errorcode_to", false, string.Empty).Trim();
            Func<string?> saveSuccessTo = () => parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();

			Func<string> imapHost = () => parameters.GetParameterResolved("imap_host", false, string.Empty);
			Func<string> imapPort = () => parameters.GetParameterResolved("imap_port", false, string.Empty);
			Func<string> imapUser = () => parameters.GetParameterResolved("imap_user", false, string.Empty);
			Func<string> imapPwd = () => parameters.GetParameterResolved("imap_pwd", false, string.Empty);
            Func<string> imapMsgCount = () => parameters.GetParameterResolved("imap_msg_count", false, "10");
			var useSsl = _engine.BoolFromString(parameters.GetParameterResolved("use_ssl", false, "false"));

			Func<string> saveResultTo = () => parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
			Func<string> saveEmlToFolder = () => parameters.GetParameterResolved("save_eml_to_folder", false, string.Empty);

			Func<string> messageIds = () => parameters.GetParameterResolved("message_ids", false, string.Empty);
			Func<string> messagesQuery = () => parameters.GetParameterResolved("msg_query", false, string.Empty);

			// Default => False
			var omitBody = _engine.BoolFromString(parameters.GetParameterResolved("omit_body", false, string.Empty));

			// Default => False
			var treatAsAttachment = _engine.BoolFromString(parameters.GetParameterResolved("handle_embedded_res_as_attachments", false, string.Empty));

			// A blank query falls back to the IMAP search key ALL, which matches every message in
			// the inbox. The lambda itself is replaced, so later calls return ALL.
			if (string.IsNullOrWhiteSpace(messagesQuery()))
			{
				messagesQuery = () => "ALL";
			}

			// A non-numeric count, such as "ten", falls back to 10. The count is only applied in
			// ImapX mode.
			if (!int.TryParse(imapMsgCount(), out var messagesCount))
			{
				messagesCount = 10;
			}

			// Resolved once, so the False written here and the True written after success go to
			// the same variable.
			var successVariable = saveSuccessTo();

			if (!string.IsNullOrEmpty(successVariable))
			{
				// Written False before any work, so a run that throws partway through never leaves
				// it True from this step.
				_engine.SetVariable(successVariable, bool.FalseString);
			}

			try
			{
				// Checked before connecting, so a missing target fails without any network
				// traffic.
				if (string.IsNullOrEmpty(saveResultTo()))
				{
					throw new Exception("Missing variable to save results!");
				}

				// Root <messages> element; one <message> child is appended for each fetched
				// message.
				var xmlResult = new XmlDocument();
				xmlResult.AppendChild(xmlResult.Child("messages"));

				using (var client = new ImapClient())
			    {
			        // Convert.ToInt32 throws on an empty or non-numeric port, which lands in the
			        // catch below like any connection failure.
			        client.Connect(imapHost(), Convert.ToInt32(imapPort()), useSsl);

			        if (!client.IsConnected)
			        {
			            throw new Exception("Connection error!");
			        }

			        // The stored password is decrypted by the engine just before login.
			        client.Authenticate(imapUser(), _engine.Decrypt(imapPwd()));

			        if (!client.IsAuthenticated)
			        {
			            throw new Exception("Authentication error!");
			        }

			        // Only the inbox is read, and read-only access is enough because nothing is
			        // written back.
			        client.Inbox.Open(FolderAccess.ReadOnly);

			        IList<IMessageSummary> imap_messages;
			        // An empty message_ids uses the search query. Otherwise only the listed UIDs
			        // are fetched, and the query and the count are ignored.
			        if (string.IsNullOrEmpty(messageIds()))
			        {
			            // The query string is sent as raw IMAP search criteria, so it must follow
			            // IMAP search syntax.
			            var query = ((ImapFolder)client.Inbox).Search(messagesQuery());
			            var allMessages = query.UniqueIds;

			            if (_compatMode == WorkflowExtensionMail.CompatMode.ImapX)
			            {
			                // Take keeps the first messagesCount UIDs in the order the server
			                // returned them; for example, 25 matches with a count of 10 leave 10.
			                allMessages = allMessages.Take(messagesCount).ToList();
			            }

			            // Only UID, body structure and flags are fetched. The body structure
			            // supplies the Attachments and TextBody parts used below.
			            imap_messages = client.Inbox.Fetch(allMessages, new FetchRequest(MessageSummaryItems.UniqueId | MessageSummaryItems.BodyStructure | MessageSummaryItems.Flags));
			        }
			        else
			        {
			            var selectedIDs = new List<MailKit.UniqueId>();
			            foreach (var stringId in messageIds().Split(','))
			            {
			                // Entries that are not unsigned integers are skipped without an error,
			                // and surrounding spaces are allowed, so "12, x,30" selects UIDs 12
			                // and 30.
			                if (uint.TryParse(stringId, out var id))
			                {
			                    var uniqueID = new MailKit.UniqueId(id);
			                    selectedIDs.Add(uniqueID);
			                }
			            }

			            imap_messages = client.Inbox.Fetch(selectedIDs, new FetchRequest(MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope | MessageSummaryItems.BodyStructure | MessageSummaryItems.Flags));
			        }

			        foreach (var summary in imap_messages)
			        {
			            // Downloads the whole message for the header fields and the optional .eml
			            // copy. Attachments and body are fetched again below as separate body
			            // parts.
			            var s_msg = client.Inbox.GetMessage(summary.UniqueId);

						// Files are named by UID, for example 4711.eml, so runs into the same
						// folder target the same file names.
						var emlFolder = saveEmlToFolder().Trim();
						if (!string.IsNullOrEmpty(emlFolder))
						{
							s_msg.WriteTo(Path.Combine(emlFolder, $"{summary.UniqueId.Id}.eml"));
						}

						var xmlMessage = xmlResult.Child("message");
			            // uid is always the first child, and it is the value to pass in
			            // message_ids on a later run.
			            xmlMessage.AppendChild(xmlResult.Child("uid", summary.UniqueId.Id.ToString()));

			            // Each optional field sits in its own try block; if reading it throws,
			            // that element is left out of the message.
			            try
			            {
			                xmlMessage.AppendChild(xmlResult.Child("subject", WorkflowExtensionMail.GetItemValue(s_msg.Subject)));
			            } 
			            #pragma warning disable CS0168
			            catch (Exception e)
			            #pragma warning restore CS0168
			            {
		                    // Skip Field
			            }

			            // DisplayName might be null sometimes! (If the sender isn't specified?)
			            try
			            {
			                // From[0] throws when the message has no From entry, so displayName is
			                // omitted in that case.
			                xmlMessage.AppendChild(xmlResult.Child("displayName", WorkflowExtensionMail.GetItemValue(s_msg.From[0].Name)));
			            }
			            #pragma warning disable CS0168
			            catch (Exception e)
			            #pragma warning restore CS0168
			            {
		                    // Skip Field
			            }

			            // Unlike the fields around it, addressFrom is always written. It is empty
			            // when the first sender is not a mailbox address or its address cannot be
			            // read.
			            var addressFrom = "";
			            if (s_msg.From.Count > 0 && s_msg.From[0] is MailboxAddress mailboxAddress)
			            {
			                // Address might be null sometimes!
			                try
			                {
			                    addressFrom = WorkflowExtensionMail.GetItemValue(mailboxAddress.Address);
			                }
			                #pragma warning disable CS0168
			                catch (Exception e)
			                #pragma warning restore CS0168
			                {
		                        // Skip Field
			                }
			            }

			            xmlMessage.AppendChild(xmlResult.Child("addressFrom", addressFrom.MakeStringXmlCompliant()));

			            // If Importance is "High" the email will have a red exclamation mark next to it in your mailbox.
			            try
			            {
			                xmlMessage.AppendChild(xmlResult.Child("importance", WorkflowExtensionMail.GetItemValue(s_msg.Importance.ToString())));
			            }
			            #pragma warning disable CS0168
			            catch (Exception e)
			            #pragma warning restore CS0168
			            {
		                    // Skip Field
			            }

			            try
			            {
			                xmlMessage.AppendChild(xmlResult.Child("priority", WorkflowExtensionMail.GetItemValue(s_msg.Priority.ToString())));
			            }
			            #pragma warning disable CS0168
			            catch (Exception e)
			            #pragma warning restore CS0168
			            {
		                    // Skip Field
			            }
			            try
			            {
			                xmlMessage.AppendChild(xmlResult.Child("date", WorkflowExtensionMail.GetItemValue(s_msg.Date.ToString())));
			            }
			            #pragma warning disable CS0168
			            catch (Exception e)
			            #pragma warning restore CS0168
			            {
		                    // Skip Field
			            }

			            // ImapX mode adds seen, taken from the flags fetched with the summary, and
			            // the raw Sensitivity header.
			            if (_compatMode == WorkflowExtensionMail.CompatMode.ImapX)
			            {
			                // Both elements share one try block, so if the sensitivity lookup
			                // throws, seen has already been appended and stays.
			                try
			                {
			                    xmlMessage.AppendChild(xmlResult.Child("seen", WorkflowExtensionMail.GetItemValue(((summary.Flags & MessageFlags.Seen) != MessageFlags.None).ToString())));

			                    // "Normal", "Personal", "Private" or "Confidential" (if set)
			                    xmlMessage.AppendChild(xmlResult.Child("sensitivity", WorkflowExtensionMail.GetItemValue(s_msg.Headers["Sensitivity"])));
			                }
			                #pragma warning disable CS0168
			                catch (Exception e)
			                #pragma warning restore CS0168
			                {
		                        // Skip Field
			                }
			            }

			            // Process attachments (files)
			            if (summary.Attachments != null && summary.Attachments.Any())
			            {
			                // Attachment names come from the body structure. Each part is fetched
			                // only to tell embedded messages apart from ordinary MIME parts.
			                var attachments_el = xmlMessage.AppendChild(xmlResult.Child("attachments"));

			                foreach (var o_attachment in summary.Attachments)
			                {
			                    var s_att = client.Inbox.GetBodyPart(summary.UniqueId, o_attachment);
			                    string? filename = null;

			                    // An embedded message, such as a bounced original, is left out
			                    // unless handle_embedded_res_as_attachments is set.
			                    if (s_att is MessagePart)
			                    {
			                        if (!treatAsAttachment)
			                            continue;        // Skip / do not handle as attachment!
			                        else
			                        {
			                            // Embedded messages may come without a filename.
			                            // In that case a default filename is used:
			                            filename = o_attachment.ContentDisposition?.FileName;
			                            // Embedded messages without a Content-Disposition file
			                            // name are listed as "unknown".
			                            if (string.IsNullOrEmpty(filename))
			                            {
			                                // Set file as 'unknown'
			                                filename = "unknown";
			                            }
			                        }
			                    }
			                    else
			                    {
			                        // Ok - this was a normal attachment
			                        var s_mimePart = (MimePart)s_att;
			                        filename = s_mimePart.FileName;
			                    }

			                    attachments_el?.AppendChild(xmlResult.Child("attachment", WorkflowExtensionMail.GetItemValue(filename)));
			                }

			                if (attachments_el != null)
			                {
			                    xmlMessage.AppendChild(attachments_el);
			                }
			            }

			            // The plain-text body is fetched as a separate part, so a message with
			            // only an HTML body gets no bodyText element.
			            if (!omitBody && summary.TextBody != null)
			            {
			                var s_textBody = (TextPart)client.Inbox.GetBodyPart(summary.UniqueId, summary.TextBody);
			                xmlMessage.AppendChild(xmlResult.Child("bodyText", WorkflowExtensionMail.GetItemValue(s_textBody.Text)));
			            }

			            // The message element is attached to the root only after all its children
			            // are built.
			            xmlResult.DocumentElement?.AppendChild(xmlMessage);
			        }

			        if (!string.IsNullOrEmpty(saveResultTo()))
			        {
			            // The whole XML document is stored as one string.
			            _engine.SetVariableWithIndirection(saveResultTo(), xmlResult.OuterXml);
			        }

			        // Disconnect(true) logs out before success is reported. If it throws, the
			        // results are already stored but the success flag stays False.
			        client.Disconnect(true);

			        if (!string.IsNullOrEmpty(successVariable))
			        {
			            _engine.SetVariable(successVariable, bool.TrueString);
			        }
			    }
			}
			catch (Exception e)
			{
                // Every failure lands here, including a missing result variable and connection or
                // login errors. It is logged and then handed to the engine's error handling.
                _logger.LogError(e, "Could not get IMAP messages");
                _engine.SetError(_logger, action, e, "Error in IMAP message fetching", reportError, saveErrorTo());

                if (!string.IsNullOrEmpty(saveErrorCodeTo()))
                {
                    // The error code variable gets the exception message only when it starts with
                    // i18n; any other message yields an empty code.
                    _engine.SetVariable(saveErrorCodeTo(), e.Message.StartsWith(@"i18n") ? e.Message : string.Empty);
                }
			}
		}
    }
}
