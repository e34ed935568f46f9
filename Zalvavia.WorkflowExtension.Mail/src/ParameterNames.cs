/*
 * Holds the string keys that actions pass to `GetParameterResolved` to read their workflow
 * parameters. `SendMailAction` also lists a subset of them in its `Parameters` set. The values are
 * `const`, so the compiler copies them into every assembly that uses them, and changing a value
 * means rebuilding those assemblies too.
 */
namespace Zalvavia.Workflow.Extension.Mail;

/// <summary>
/// Contains the parameter names for the actions of this extension.
/// </summary>
public static class ParameterNames
{
	public const string CheckFrom = "check_from";
	public const string CheckTo = "check_to";
	public const string EventAttendees = "event_attendees";
	public const string EventCategories = "event_categories";
	public const string EventClass = "event_class";
	public const string EventDescription = "event_description";
	public const string EventDuration = "event_duration";
	public const string EventLocation = "event_location";
	public const string EventOrganizer = "event_organizer";
	public const string EventPriority = "event_priority";
	public const string EventRrule = "event_rrule";
	public const string EventStartDate = "event_start_date";
	public const string EventSummary = "event_summary";
	public const string EventVisibility = "event_visibility";
    public const string ExchangeVersion = "exchange_version";
    /// <summary>
    /// `SendMailAction` passes this together with `from_name` to the `MailAddress` constructor. If
    /// that throws, it reports the value with the "(from_address)" prefix and stops without
    /// sending.
    /// </summary>
    public const string FromAddress = "from_address";
    public const string FromName = "from_name";
	public const string HandleEmbeddedResAsAttachments =
		"handle_embedded_res_as_attachments";
    public const string ImapHost = "imap_host";
    public const string ImapMsgCount = "imap_msg_count";
    public const string ImapPort = "imap_port";
    public const string ImapPwd = "imap_pwd";
    public const string ImapUser = "imap_user";
    public const string MailAsHtml = "mail_as_html";
    /// <summary>
    /// `SendMailAction` splits the attachment paths on the first character of
    /// `mail_attachments_separator`, falling back to ';' when that is empty. Paths that do not
    /// exist on disk are skipped silently.
    /// </summary>
    public const string MailAttachments = "mail_attachments";
    public const string MailAttachmentsSeparator = "mail_attachments_separator";
    public const string MailBodyText = "mail_body_text";
    public const string MailSubjectText = "mail_subject_text";
    public const string MailWithHighPriority = "mail_with_high_priority";
	public const string MessageId = "message_id";
	public const string MessageIds = "message_ids";
	public const string MsgQuery = "msg_query";
    public const string OmitBody = "omit_body";
    public const string OtherUserEmail = "other_user_email";
	public const string PurgeDeleted = "purge_deleted";
    public const string Recipients = "recipients";
    public const string RecipientsBcc = "recipients_bcc";
    public const string RecipientsCc = "recipients_cc";
    public const string ReportError = "report_error";
	public const string SaveAttachmentsToFolder = "save_attachments_to_folder";
	public const string SaveEmlToFolder = "save_eml_to_folder";
    public const string SaveErrorTo = "save_error_to";
    public const string SaveErrorcodeTo = "save_errorcode_to";
    public const string SaveHtmlBodyTo = "save_html_body_to";
    public const string SaveMailTo = "save_mail_to";
    /// <summary>
    /// When this names a variable, `SendMailAction` stores the outcome there as "true" or "false"
    /// instead of adding a report entry. A value made only of whitespace is trimmed to empty and so
    /// selects the report path.
    /// </summary>
    public const string SaveResultTo = "save_result_to";
    public const string SaveSuccessTo = "save_success_to";
    public const string SaveToFile = "save_to_file";
    public const string SaveToVar = "save_to_var";
    public const string ServerUrl = "server_url";
    /// <summary>
    /// In `SendMailAction`, an empty `smtp_port` becomes 25 and an empty `smtp_timeout` becomes
    /// 10000. Both are then parsed with `Convert.ToInt32`, and a parse failure stops the send.
    /// </summary>
    public const string SmtpAsync = "smtp_async";
    public const string SmtpDomain = "smtp_domain";
    public const string SmtpPassword = "smtp_password";
    public const string SmtpPort = "smtp_port";
    public const string SmtpServer = "smtp_server";
    public const string SmtpTimeout = "smtp_timeout";
    public const string SmtpUseSsl = "smtp_use_ssl";
	public const string SmtpUser = "smtp_user";
	public const string UseSsl = "use_ssl";
	public const string UserEmail = "user_email";
    public const string UserPassword = "user_password";
    public const string VcalendarMethod = "vcalendar_method";
    public const string VcalendarProdid = "vcalendar_prodid";
	/// <summary>
	/// `SendMailAction` reads this with a default of "false", but it is not listed in that action's
	/// `Parameters` set.
	/// </summary>
	public const string ShowDecryptedPasswordInLog = "show_decrypted_password_in_log";
}
