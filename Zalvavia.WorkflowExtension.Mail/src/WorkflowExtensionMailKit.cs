/*
 * Workflow actions for mail and calendar work: one builds an iCalendar appointment text from
 * parameters, one flags and can expunge IMAP Inbox messages by unique id, and one fetches a single
 * IMAP message and saves it, its attachments and an XML summary. Each action reads its inputs
 * through IActionParameters and does its main work in a try block. On success it sets an optional
 * success variable. Failures go to the engine's error handling, and for the IMAP actions also to
 * an optional error-code variable. The IMAP actions open the Inbox on an ImapClient held in a
 * using block and decrypt the stored password through the engine. A protected compat-mode property
 * lets subclasses change expunge timing and the XML fields.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml;
using System.Collections.Generic;
using System;
using System.IO;

namespace Zalvavia.Workflow.Extension.Mail;

/// <summary>
/// Fixed GUIDs that identify the actions; each action's Id property returns the matching value as a
/// string, so changing one changes the id the engine sees.
/// </summary>
public static class ActionIds
{
    public static readonly Guid CreateICal = new Guid("{874F57F0-60C1-4192-BE76-3FB96D8C4FFC}");
    public static readonly Guid DeleteMessages_MailKit = new Guid("{7DFFF28C-6A07-41E2-981E-F7F70B9ADE78}");
    public static readonly Guid GetMessage_MailKit = new Guid("{0325CE02-040B-4759-9C82-B9CEEF511BF2}");
    public static readonly Guid GetMessages_MailKit = new Guid("{B2DFDF9A-0B2B-475C-8C13-ED142897779B}");
    public static readonly Guid ReadCalendar= new Guid("{ab24f61f-1c6a-4eb2-956d-3436aab21a0b}");
    public static readonly Guid SendMail = new Guid("{10C5EF03-201A-4B36-8E31-9BB0C85065C9}");
	}

/// <summary>
/// Assembles an iCalendar (VCALENDAR/VEVENT) text line by line and writes it to a file, a Base64
/// variable, or both.
/// </summary>
public class CreateICalAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<CreateICalAction> _logger;

    /// <summary>
    /// Names of the parameters this action declares. Extra parameters whose names start with
    /// *VCALENDAR are not listed here but are still found through parameters.Names in Execute.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "save_to_file", "save_to_var", "save_success_to", "save_error_to", "report_error", "vcalendar_method", "event_start_date", "event_summary", "event_description", "event_location", "event_organizer", "event_attendees", "event_categories", "event_priority", "event_visibility", "vcalendar_prodid", "event_duration", "event_class", "event_rrule" };

    public CreateICalAction(IWorkflowEngine engine, ILogger<CreateICalAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.CreateICal.ToString();
    public string Category => "Tools and Utilities";
    public string Subject => "Mail";
    public string Name => "Create Appointment (iCal)";
    public string LicenseKey => "General";

    /// <summary>
    /// Reads every input first, then builds the text. Any exception, including a bad date or
    /// duration, ends in HandleError, so the success flag is only set to "true" after all outputs
    /// are written.
    /// </summary>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var saveFile = parameters.GetParameterResolved<string>("save_to_file");
        var saveVariable = parameters.GetParameterResolved<string>("save_to_var");
        var flagVariable = parameters.GetParameterResolved<string>("save_success_to");
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved<string>("report_error", defValue: "false"));
        var errorVariable = parameters.GetParameterResolved<string>("save_error_to");

        var eventStartDate = parameters.GetParameterResolved<string>("event_start_date");
        var eventSummary = parameters.GetParameterResolved<string>("event_summary");
        var eventLocation = parameters.GetParameterResolved<string>("event_location");
        var eventDuration = parameters.GetParameterResolved<string>("event_duration");
        var eventDescription = parameters.GetParameterResolved<string>("event_description");
        var eventCategories = parameters.GetParameterResolved<string>("event_categories");
        var eventVisibility = parameters.GetParameterResolved<string>("event_visibility");
        var vcalendarProdid = parameters.GetParameterResolved<string>("vcalendar_prodid");
        var eventPriority = parameters.GetParameterResolved<string>("event_priority");
        var eventOrganizer = parameters.GetParameterResolved<string>("event_organizer");
        var eventAttendees = parameters.GetParameterResolved<string>("event_attendees");
        var eventClass = parameters.GetParameterResolved<string>("event_class");
        var eventRRule = parameters.GetParameterResolved<string>("event_rrule");
        var vcalendarMethod = parameters.GetParameterResolved<string>("vcalendar_method");

        try
        {
            // One pattern serves for parsing the start and for formatting every timestamp, so the
            // input must be exactly this shape and the output uses it too.
            var allowedDateFormat = "yyyyMMddTHHmmss";
            DateTime start;
            try
            {
                start = DateTime.ParseExact(eventStartDate, allowedDateFormat, System.Globalization.CultureInfo.InvariantCulture);
                // ParseExact yields a time without a zone, and ToUniversalTime treats it as local
                // time. The value given is therefore local wall-clock time, and DTSTART carries
                // its UTC equivalent with a Z suffix.
                start = start.ToUniversalTime();
            }
            catch
            {
                // Any parse failure, including a null start date, is reported under this one
                // message.
                throw new Exception("Invalid date format");
            }
            // Parsed with the current culture. A duration of "90" puts the end 90 minutes after
            // the already-converted UTC start, so DTEND is also UTC.
            if (!double.TryParse(eventDuration, out var dblDur)) { throw new Exception("Duration must be numeric (number of minutes)."); }
            var end = start.AddMinutes(dblDur);
            var endDateText = string.Format("{0:" + allowedDateFormat + "}", end);
            var iCal = new System.Text.StringBuilder();
            AppendNewLine(iCal, "BEGIN:VCALENDAR");
            AppendNewLine(iCal, "VERSION:2.0");
            AppendNewLine(iCal, $"PRODID:{vcalendarProdid}");
            AppendNewLine(iCal, "CALSCALE:GREGORIAN");
            // An empty method falls back to PUBLISH.
            AppendNewLine(iCal, "METHOD:" + (string.IsNullOrEmpty(vcalendarMethod) ? "PUBLISH" : vcalendarMethod));
            // Every parameter whose name starts with *VCALENDAR, in any case, is split on CRLF or
            // LF and its non-empty lines are copied verbatim at calendar level, before
            // BEGIN:VEVENT.
            foreach (var param in parameters.Names)
            {
                if (param.StartsWith("*VCALENDAR", StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (var customvcal in parameters.GetParameterResolved<string>(param).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        AppendNewLine(iCal, customvcal);
                    }
                }
            }
            AppendNewLine(iCal, "BEGIN:VEVENT");
            // A fresh GUID on each run, so two runs with the same inputs give events with
            // different UIDs.
            AppendNewLine(iCal, "UID:" + Guid.NewGuid().ToString());
            AppendNewLine(iCal, "DTSTART:" + string.Format("{0:" + allowedDateFormat + "}", start) + "Z"); // this string MUST be a text, or it will get misrecognized as a number!
            AppendNewLine(iCal, "DTEND:" + endDateText + "Z");
            // RRULE, CATEGORIES and CLASS lines are written only when a value is given. SUMMARY,
            // LOCATION and DESCRIPTION are always written, even when empty.
            if (!string.IsNullOrEmpty(eventRRule))
            {
                AppendNewLine(iCal, "RRULE:" + eventRRule);
            }
            AppendNewLine(iCal, "SUMMARY:" + eventSummary);
            AppendNewLine(iCal, "LOCATION:" + eventLocation);
            AppendNewLine(iCal, "DESCRIPTION:" + eventDescription);
            // Defaults: TRANSP is TRANSPARENT and PRIORITY is 3 when no value is given.
            AppendNewLine(iCal, "TRANSP:" + (string.IsNullOrEmpty(eventVisibility) ? "TRANSPARENT" : eventVisibility));
            AppendNewLine(iCal, "PRIORITY:" + (string.IsNullOrEmpty(eventPriority) ? "3" : eventPriority));
            if (!string.IsNullOrEmpty(eventCategories))
            {
                AppendNewLine(iCal, "CATEGORIES:" + eventCategories);
            }
            if (!string.IsNullOrEmpty(eventClass))
            {
                AppendNewLine(iCal, "CLASS:" + eventClass);
            }
            // CREATED, DTSTAMP and LAST-MODIFIED each read the clock separately and are written as
            // UTC with a Z suffix.
            AppendNewLine(iCal, "CREATED:" + DateTime.Now.ToUniversalTime().ToString(allowedDateFormat) + "Z");
            AppendNewLine(iCal, "DTSTAMP:" + DateTime.Now.ToUniversalTime().ToString(allowedDateFormat) + "Z");
            AppendNewLine(iCal, "LAST-MODIFIED:" + DateTime.Now.ToUniversalTime().ToString(allowedDateFormat) + "Z");
            AppendNewLine(iCal, "ORGANIZER:" + eventOrganizer);
            // A comma-separated list becomes one ATTENDEE line per entry. "a,,b" gives two lines
            // because empty entries are dropped. Entries are not trimmed.
            foreach (string attendee in eventAttendees.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                AppendNewLine(iCal, "ATTENDEE:" + attendee);
            }
            // The same *VCALENDAR parameters are written out here as well, this time inside the
            // VEVENT, just before END:VEVENT.
            foreach (var param in parameters.Names)
            {
                if (param.StartsWith("*VCALENDAR", StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (var customvcal in parameters.GetParameterResolved<string>(param).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        AppendNewLine(iCal, customvcal);
                    }
                }
            }
            AppendNewLine(iCal, "END:VEVENT");
            AppendNewLine(iCal, "END:VCALENDAR");
            var vcalText = iCal.ToString();
            // The file and the variable are independent, so either, both or neither can be
            // written.
            if (!string.IsNullOrEmpty(saveFile))
            {
                System.IO.File.WriteAllText(saveFile, vcalText);
            }
            if (!string.IsNullOrEmpty(saveVariable))
            {
                // The text is encoded as UTF-8 before Base64, so non-ASCII characters in the
                // summary, description or other fields are kept in the variable. The file
                // written above also uses File.WriteAllText's UTF-8 default.
                _engine.SetVariable(saveVariable, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(vcalText)));
            }

            if (!string.IsNullOrEmpty(flagVariable))
            {
                _engine.SetVariable(flagVariable, "true");
            }
        }
        catch (Exception e)
        {
            // The flag and error variables and the report setting are passed on, and the engine
            // decides how the failure is recorded.
            _engine.HandleError(action, flagVariable, errorVariable, reportError, string.Empty, string.Empty, e);
        }
    }
    /// <summary>
    /// Ends every line with CRLF, the line ending iCalendar text uses.
    /// </summary>
    private void AppendNewLine(System.Text.StringBuilder sb, string text)
    { sb.Append(text).Append("\r\n"); }
}

/// <summary>
/// Marks the given IMAP Inbox messages as deleted by unique id and, depending on compat mode and
/// the purge setting, expunges them.
/// </summary>
public class DeleteMessages_MailKitAction : IWorkflowExtensionAction
{

    private readonly IWorkflowEngine _engine;
    private readonly ILogger<DeleteMessages_MailKitAction> _logger;

    /// <summary>
    /// Defaults to MailKit behaviour. A subclass returning ImapX makes every store be followed by
    /// an expunge, whatever purge_deleted says.
    /// </summary>
    protected virtual WorkflowExtensionMail.CompatMode _compatMode => WorkflowExtensionMail.CompatMode.MailKit;

    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "imap_host", "imap_port", "imap_user", "imap_pwd", "use_ssl", "purge_deleted", "message_ids" };

    public DeleteMessages_MailKitAction(IWorkflowEngine engine, ILogger<DeleteMessages_MailKitAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public virtual string Id => ActionIds.DeleteMessages_MailKit.ToString();
    public string Category => "Tools and Utilities";
    public string Subject => "Mail";
    public virtual string Name => "MailKit: Delete Messages by Id (IMAP)";
    public string LicenseKey => "General";

    /// <summary>
    /// The success variable is set to False before any work and to True only after all flags are
    /// stored. A failure at any point leaves it False.
    /// </summary>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved<string>("report_error", defValue: "false"));
        var errorVariable = parameters.GetParameterResolved<string>("save_error_to").Trim();
        var variableCode = parameters.GetParameterResolved<string>("save_errorcode_to").Trim();
        var successVariable = parameters.GetParameterResolved<string>("save_success_to").Trim();
        var host = parameters.GetParameterResolved<string>("imap_host");
        var port = parameters.GetParameterResolved<string>("imap_port");
        var username = parameters.GetParameterResolved<string>("imap_user");
        var password = parameters.GetParameterResolved<string>("imap_pwd");
        var useSSL = _engine.BoolFromString(parameters.GetParameterResolved<string>("use_ssl", defValue: "false"));
        var messageIds = parameters.GetParameterResolved<string>("message_ids");
        var purge = _engine.BoolFromString(parameters.GetParameterResolved<string>("purge_deleted", defValue: "false"));

        if (!string.IsNullOrEmpty(successVariable))
        {
            _engine.SetVariable(successVariable, bool.FalseString);
        }

        try
        {
            // An empty id list fails before any connection is made.
            if (string.IsNullOrEmpty(messageIds)) { throw new Exception("Missing message Ids!"); }
            var iMessageIds = new List<MailKit.UniqueId>();
            // Ids that do not parse as unsigned integers are skipped silently. "12, x,15" yields
            // 12 and 15, since surrounding spaces are allowed. The action only fails here when no
            // id at all survives.
            foreach (var Id in messageIds.Split(','))
            {
                if (uint.TryParse(Id, out var iMessageId))
                {
                    var iMessageUniqueId = new MailKit.UniqueId(iMessageId);
                    iMessageIds.Add(iMessageUniqueId);
                }
            }
            if (iMessageIds.Count == 0) { throw new Exception("Message Ids are invalid or missing!"); }
            using (var client = new MailKit.Net.Imap.ImapClient())
            {
                // The port text goes through Convert.ToInt32, so a non-numeric port raises an
                // exception that the catch below handles.
                client.Connect(host, Convert.ToInt32(port), useSSL);
                if (!client.IsConnected) { throw new Exception("Connection error!"); }
                // The stored password is decrypted by the engine just before it is used.
                client.Authenticate(username, _engine.Decrypt(password));
                if (!client.IsAuthenticated) { throw new Exception("Authentication error!"); }
                // Read-write access is needed to set flags and to expunge.
                client.Inbox.Open(MailKit.FolderAccess.ReadWrite);
                foreach (var iMessageUniqueId in iMessageIds)
                {
                    // Silent asks the server not to send back the updated flags. Nothing is
                    // removed yet; the message only carries the Deleted flag.
                    client.Inbox.Store(iMessageUniqueId, new MailKit.StoreFlagsRequest(MailKit.StoreAction.Add, MailKit.MessageFlags.Deleted) { Silent = true });
                    // In ImapX mode the folder is expunged after each message. In MailKit mode it
                    // is expunged after each message only when purge is true. Otherwise the
                    // messages stay flagged but present.
                    if (_compatMode == WorkflowExtensionMail.CompatMode.ImapX)
                    {
                        client.Inbox.Expunge();
                    }
                    else if (_compatMode == WorkflowExtensionMail.CompatMode.MailKit & purge)
                    {
                        client.Inbox.Expunge();
                    }
                }
                if (!string.IsNullOrEmpty(successVariable))
                {
                    _engine.SetVariable(successVariable, bool.TrueString);
                }
                client.Disconnect(true);
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Could not delete IMAP message");
            _engine.SetError(_logger, action, e, "Error deleting IMAP message", reportError, errorVariable);
            if (!string.IsNullOrEmpty(variableCode))
            {
                // Only messages that start with "i18n" are passed through as an error code; any
                // other error writes an empty string.
                _engine.SetVariable(variableCode, e.Message.StartsWith("i18n") ? e.Message : string.Empty);
            }
        }
    }

}

/// <summary>
/// Fetches one Inbox message by IMAP unique id. It can write the raw .eml, save attachments to a
/// folder, and store an XML summary and the HTML body in variables.
/// </summary>
public class GetMessage_MailKitAction : IWorkflowExtensionAction
{

    private readonly IWorkflowEngine _engine;
    private readonly ILogger<GetMessage_MailKitAction> _logger;

    /// <summary>
    /// Defaults to MailKit. In ImapX mode the XML also gets seen and sensitivity elements.
    /// </summary>
    protected virtual WorkflowExtensionMail.CompatMode _compatMode => WorkflowExtensionMail.CompatMode.MailKit;

    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "imap_host", "imap_port", "imap_user", "imap_pwd", "use_ssl", "save_result_to", "save_html_body_to", "save_eml_to_folder", "save_attachments_to_folder", "message_id", "omit_body", "handle_embedded_res_as_attachments" };

    public GetMessage_MailKitAction(IWorkflowEngine engine, ILogger<GetMessage_MailKitAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public virtual string Id => ActionIds.GetMessage_MailKit.ToString();
    public string Category => "Tools and Utilities";
    public string Subject => "Mail";
    public virtual string Name => "MailKit: Get Single Message by Id (IMAP)";
    public string LicenseKey => "General";

    /// <summary>
    /// Outputs are produced in order: the .eml file, then attachments, then XML elements. Variables
    /// are set only after the client disconnects, so a failure part-way can leave files on disk
    /// without the variables set.
    /// </summary>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved<string>("report_error", defValue: "false"));
        var errorVariable = parameters.GetParameterResolved<string>("save_error_to").Trim();
        var variableCode = parameters.GetParameterResolved<string>("save_errorcode_to").Trim();
        var successVariable = parameters.GetParameterResolved<string>("save_success_to").Trim();
        var host = parameters.GetParameterResolved<string>("imap_host");
        var port = parameters.GetParameterResolved<string>("imap_port");
        var username = parameters.GetParameterResolved<string>("imap_user");
        var password = parameters.GetParameterResolved<string>("imap_pwd");
        var useSSL = _engine.BoolFromString(parameters.GetParameterResolved<string>("use_ssl", defValue: "false"));
        var outputVariable = parameters.GetParameterResolved<string>("save_result_to").Trim();
        var htmlBodyOutputVariable = parameters.GetParameterResolved<string>("save_html_body_to");
        var emlPath = parameters.GetParameterResolved<string>("save_eml_to_folder");
        var messageId = parameters.GetParameterResolved<string>("message_id");
        var omitBody = _engine.BoolFromString(parameters.GetParameterResolved<string>("omit_body"));
        var attachmentsOutputFolder = parameters.GetParameterResolved<string>("save_attachments_to_folder");
        var handleEmbeddedAsAttachments = _engine.BoolFromString(parameters.GetParameterResolved<string>("handle_embedded_res_as_attachments"));

        // A non-numeric id is reported through HandleMailError and returns at once, before the
        // success variable is touched and before any connection.
        if (!uint.TryParse(messageId, out var uintMessageId))
        {
            WorkflowExtensionMail.HandleMailError(_engine, _logger, action, "Could not get message", "Error", outputVariable, "Invalid message Id");
            return;
        }
        if (!string.IsNullOrEmpty(successVariable))
        {
            _engine.SetVariable(successVariable, bool.FalseString);
        }

        XmlDocument doc = new XmlDocument();
        // The root element is always "messages". With no output variable the document stays empty
        // and is never stored.
        doc.AppendChild(XmlHelper.Child(doc, "messages"));

        try
        {
            using (var client = new MailKit.Net.Imap.ImapClient())
            {
                client.Connect(host, Convert.ToInt32(port), useSSL);
                if (!client.IsConnected) { throw new Exception("Connection error!"); }
                client.Authenticate(username, _engine.Decrypt(password));
                if (!client.IsAuthenticated) { throw new Exception("Authentication error!"); }
                // Read-only access is enough here, since nothing is changed on the server.
                client.Inbox.Open(MailKit.FolderAccess.ReadOnly);
                var iMessageIds = new List<MailKit.UniqueId>();
                var iMessageUniqueId = new MailKit.UniqueId(uintMessageId);
                iMessageIds.Add(iMessageUniqueId);
                var msg = client.Inbox.GetMessage(iMessageUniqueId);
                if (!string.IsNullOrEmpty(emlPath.Trim()))
                {
                    // The file is named after the id as given, for example 4711.eml in the trimmed
                    // folder.
                    msg.WriteTo(Path.Combine(emlPath.Trim(), $"{messageId}.eml"));
                }
                // The full message was already downloaded above. This fetch of one uid gets the
                // body structure and flags needed to list attachments and to read the Seen flag.
                foreach (var summary in client.Inbox.Fetch(iMessageIds, new MailKit.FetchRequest(MailKit.MessageSummaryItems.BodyStructure |
                                     MailKit.MessageSummaryItems.UniqueId |
                                     MailKit.MessageSummaryItems.Flags)))
                {
                    if (!string.IsNullOrEmpty(attachmentsOutputFolder.Trim()))
                    {
                        foreach (var attachment in summary.Attachments)
                        {
                            var part = client.Inbox.GetBodyPart(summary.UniqueId, attachment);
                            // An attached whole message is written only when
                            // handle_embedded_res_as_attachments is true, using its disposition
                            // file name or attached-message.eml. When the flag is false it is not
                            // saved.
                            if (part is MimeKit.MessagePart rfc822)
                            {
                                if (handleEmbeddedAsAttachments)
                                {
                                    var fileName = attachment.ContentDisposition?.FileName;

                                    if (string.IsNullOrEmpty(fileName))
                                    {
                                        fileName = "attached-message.eml";
                                    }

                                    using (var stream = File.Create(GetAttachmentPath(attachmentsOutputFolder, fileName)))
                                    {
                                        rfc822.Message.WriteTo(stream);
                                    }
                                }
                            }
                            else
                            {
                                // Any other attachment part is treated as a MimePart and its
                                // decoded content is written. A part without a file name is saved
                                // as "attachment".
                                var mimepart = (MimeKit.MimePart)part;
                                string filename = string.IsNullOrEmpty(mimepart.FileName) ? "attachment" : mimepart.FileName;
                                using (var stream = System.IO.File.Create(GetAttachmentPath(attachmentsOutputFolder, filename)))
                                {
                                    mimepart.Content.DecodeTo(stream);
                                }
                            }
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(outputVariable))
                    {
                        var message = XmlHelper.Child(doc, "message");
                        message.AppendChild(XmlHelper.Child(doc, "uid", messageId));
                        // Each optional field sits in its own try block, so a field that cannot be
                        // read just leaves its element out instead of failing the action.
                        try { message.AppendChild(XmlHelper.Child(doc, "subject", WorkflowExtensionMail.GetItemValue(msg.Subject))); } catch { }
                        try { message.AppendChild(XmlHelper.Child(doc, "displayName", WorkflowExtensionMail.GetItemValue(msg.From[0].Name))); } catch { }
                        var sender = "";
                        if (msg.From[0] is MimeKit.MailboxAddress)
                        {
                            try { sender = WorkflowExtensionMail.GetItemValue((msg.From[0] as MimeKit.MailboxAddress)?.Address); } catch { }
                        }
                        // addressFrom is always written; it is an empty string unless the first
                        // sender is a MailboxAddress with a readable address.
                        message.AppendChild(XmlHelper.Child(doc, "addressFrom", XmlHelper.MakeStringXmlCompliant(sender)));
                        try { message.AppendChild(XmlHelper.Child(doc, "importance", WorkflowExtensionMail.GetItemValue(msg.Importance.ToString()))); } catch { }
                        try { message.AppendChild(XmlHelper.Child(doc, "priority", WorkflowExtensionMail.GetItemValue(msg.Priority.ToString()))); } catch { }
                        try { message.AppendChild(XmlHelper.Child(doc, "date", WorkflowExtensionMail.GetItemValue(msg.Date.ToString()))); } catch { }
                        if (_compatMode == WorkflowExtensionMail.CompatMode.ImapX)
                        {
                            try { message.AppendChild(XmlHelper.Child(doc, "seen", WorkflowExtensionMail.GetItemValue(((summary.Flags & MailKit.MessageFlags.Seen) != 0).ToString()))); } catch { }
                            try { message.AppendChild(XmlHelper.Child(doc, "sensitivity", WorkflowExtensionMail.GetItemValue(msg.Headers["Sensitivity"]))); } catch { }
                        }
                        if (!omitBody)
                        {
                            // The HTML body goes to its own variable only when that variable is
                            // named and the message has HTML. In every other case the plain text
                            // body goes into the XML as bodyText. omit_body suppresses both.
                            if (!string.IsNullOrWhiteSpace(htmlBodyOutputVariable) && !string.IsNullOrWhiteSpace(msg.HtmlBody))
                            {
                                _engine.SetVariableWithIndirection(htmlBodyOutputVariable, msg.HtmlBody);
                            }
                            else
                            {
                                message.AppendChild(XmlHelper.Child(doc, "bodyText", WorkflowExtensionMail.GetItemValue(msg.TextBody)));
                            }
                        }
                        doc.DocumentElement?.AppendChild(message);
                    }
                }
                client.Disconnect(true);
            };
            if (!string.IsNullOrEmpty(outputVariable))
            {
                // Written with indirection after disconnecting, so the XML reaches the variable
                // only once the whole fetch has finished.
                _engine.SetVariableWithIndirection(outputVariable, doc.OuterXml);
            }
            if (!string.IsNullOrEmpty(successVariable))
            {
                _engine.SetVariable(successVariable, bool.TrueString);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Could not get IMAP message");
            _engine.SetError(_logger, action, e, "Error in IMAP message fetching", reportError, errorVariable);
            if (!string.IsNullOrEmpty(variableCode))
            {
                _engine.SetVariable(variableCode, e.Message.StartsWith("i18n") ? e.Message : string.Empty);
            }
        }
    }

    /// <summary>
    /// Builds the file path for an attachment. Path.GetFileName drops any directory part of the
    /// name, so "../x.txt" becomes x.txt in the folder. The full path must then still start with
    /// the folder plus a separator, or an exception is thrown. The added separator stops a sibling
    /// such as "out2" from matching a folder "out".
    /// </summary>
    private static string GetAttachmentPath(string folder, string fileName)
    {
        var basePath = Path.GetFullPath(folder);
        var fullPath = Path.GetFullPath(Path.Combine(basePath, Path.GetFileName(fileName)));
        var prefix = Path.TrimEndingDirectorySeparator(basePath) + Path.DirectorySeparatorChar;
        if (!fullPath.StartsWith(prefix, StringComparison.Ordinal))
        {
            throw new Exception("Invalid attachment file name");
        }
        return fullPath;
    }

}
