/*
 * Sends one mail through `System.Net.Mail.SmtpClient`, built from resolved workflow parameters.
 * Each setup step that can throw on bad input (server, port, sender, timeout) reports through
 * `WorkflowExtensionMail.HandleMailError` and returns early. Any other exception falls to an outer
 * catch that logs it, disposes the message and client, and reports a finding or sets the result
 * variable to "false". Before sending, a copy of the message can be written as an .eml file
 * through a temporary pickup directory. Sending is either blocking or asynchronous; in the async
 * case `SendCompletedCallback` reports the outcome later, using the action and result variable
 * carried in a `UserStateForAsyncMail`.
 */
using Microsoft.Extensions.Logging;
using MimeKit;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Mail;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Mail;

public class SendMailAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<SendMailAction> _logger;
    /// <summary>
    /// These are the parameter names the action lists for the engine. A `HashSet` keeps them free
    /// of duplicates.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>()
    {
        ParameterNames.FromAddress,
        ParameterNames.FromName,
        ParameterNames.MailAttachments,
        ParameterNames.MailAttachmentsSeparator,
        ParameterNames.MailBodyText,
        ParameterNames.MailAsHtml,
        ParameterNames.MailSubjectText,
        ParameterNames.Recipients,
        ParameterNames.RecipientsCc,
        ParameterNames.RecipientsBcc,
        ParameterNames.SmtpServer,
        ParameterNames.SmtpPort,
        ParameterNames.SmtpTimeout,
        ParameterNames.SmtpUser,
        ParameterNames.SmtpPassword,
        ParameterNames.SaveResultTo,
        ParameterNames.MailWithHighPriority,
        ParameterNames.SmtpUseSsl,
        ParameterNames.SmtpAsync,
        ParameterNames.SmtpDomain,
        ParameterNames.SaveMailTo
    };

    public SendMailAction(IWorkflowEngine engine, ILogger<SendMailAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }
    public string Id => ActionIds.SendMail.ToString();
    public string Category => MetaDataConstants.CategoryToolsAndUtilities;
    public string Subject => MetaDataConstants.SubjectMail;
    public string Name => "Send Mail";
    public string LicenseKey => "General";
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var from = parameters.GetParameterResolved(ParameterNames.FromAddress);
        var fromName = parameters.GetParameterResolved(ParameterNames.FromName);
        var attachments = parameters.GetParameterResolved(ParameterNames.MailAttachments);
        var attachmentSeparator = parameters.GetParameterResolved(ParameterNames.MailAttachmentsSeparator);
        var bodyText = parameters.GetParameterResolved(ParameterNames.MailBodyText);
        // Boolean flags are resolved with a "false" default and converted by the engine's
        // `BoolFromString`.
        var useSsl = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.SmtpUseSsl, false, "false"));
        var asHtml = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.MailAsHtml, false, "false"));
        var withHighPriority = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.MailWithHighPriority, false, "false"));
        var subjectText = parameters.GetParameterResolved(ParameterNames.MailSubjectText);
        var recipients = parameters.GetParameterResolved(ParameterNames.Recipients);
        var cc = parameters.GetParameterResolved(ParameterNames.RecipientsCc);
        var bcc = parameters.GetParameterResolved(ParameterNames.RecipientsBcc);
        var server = parameters.GetParameterResolved(ParameterNames.SmtpServer);
        var port = parameters.GetParameterResolved(ParameterNames.SmtpPort);
        var timeout = parameters.GetParameterResolved(ParameterNames.SmtpTimeout, false, "10000");
        var user = parameters.GetParameterResolved(ParameterNames.SmtpUser);
        var password = parameters.GetParameterResolved(ParameterNames.SmtpPassword);
        var domain = parameters.GetParameterResolved(ParameterNames.SmtpDomain);
        var saveResultTo = parameters.GetParameterResolved(ParameterNames.SaveResultTo).Trim();
        var saveMailSaveTo = parameters.GetParameterResolved(ParameterNames.SaveMailTo);
        var async = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.SmtpAsync, false, "false"));
        var showDecryptedPasswordInLog = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.ShowDecryptedPasswordInLog, false, "false"));


        // This catches a parameter that resolves to an empty string, which would otherwise fail
        // `Convert.ToInt32` below.
        if (string.IsNullOrEmpty(timeout))
            timeout = "10000";

        if (string.IsNullOrEmpty(port))
            port = "25";

        var mail = new System.Net.Mail.MailMessage();
        System.Net.Mail.SmtpClient smtp = null;


        try
        {
            try
            {
                // A constructor failure, for example an invalid host string, ends the action here,
                // reported with the "(smtp_server)" context.
                smtp = new SmtpClient(server);
            }
            catch (Exception ex)
            {
                WorkflowExtensionMail.HandleMailError(_engine, _logger, action, "Could not send mail", "(smtp_server) " + server,
                    saveResultTo, ex.Message);
                return;
            }
            try
            {
                smtp.Port = Convert.ToInt32(port);
            }
            catch (Exception ex)
            {
                WorkflowExtensionMail.HandleMailError(_engine, _logger, action, "Could not send mail", "(smtp_port) " + port,
                    saveResultTo, ex.Message);
                return;
            }

            try
            {
                mail.From = new MailAddress(from, fromName);
            }
            catch (Exception ex)
            {
                WorkflowExtensionMail.HandleMailError(_engine, _logger, action, "Could not send mail", "(from_address) " + from,
                    saveResultTo, ex.Message); ;
                return;
            }
            foreach (var recipient in recipients.Split(';'))
            {
                if (!string.IsNullOrEmpty(recipient))
                    mail.To.Add(recipient);
            }
            foreach (var recipient in cc.Split(';'))
            {
                if (!string.IsNullOrEmpty(recipient))
                    mail.CC.Add(recipient);
            }
            foreach (var recipient in bcc.Split(';'))
            {
                if (!string.IsNullOrEmpty(recipient))
                    mail.Bcc.Add(recipient);
            }
            mail.Subject = subjectText;
            mail.Body = bodyText;
            mail.IsBodyHtml = asHtml;

            if (withHighPriority)
                mail.Priority = MailPriority.High;

            if (useSsl)
                smtp.EnableSsl = true;

            if (string.IsNullOrEmpty(attachmentSeparator))
                attachmentSeparator = ";";
            // Only the first separator character is used, so a separator of "|," splits
            // "a.pdf|b.pdf" on '|' alone.
            foreach (var attachmentFile in attachments.Split(attachmentSeparator[0]))
            {
                if (!string.IsNullOrEmpty(attachmentFile) && File.Exists(attachmentFile))
                    mail.Attachments.Add(new Attachment(attachmentFile));
            }
            try
            {
                smtp.Timeout = Convert.ToInt32(timeout);
            }
            catch (Exception ex)
            {
                WorkflowExtensionMail.HandleMailError(_engine, _logger, action, "Could not send mail", "(smtp_timeout) " + timeout,
                    saveResultTo, ex.Message);
                return;
            }

            // The stored password goes through the engine's `Decrypt` before it becomes part of
            // the credentials.
            var networkCredentials = new NetworkCredential
            {
                Domain = domain,
                UserName = user,
                Password = _engine.Decrypt(password),
            };

            if (showDecryptedPasswordInLog)
            {
                _logger.LogInformation("Decrypted:{0}", networkCredentials.Password);
            }
            smtp.Credentials = networkCredentials;
            // The .eml copy is made before the real send. Any failure while saving is only logged
            // and does not stop the mail from being sent.
            if (!string.IsNullOrEmpty(saveMailSaveTo))
            {
                try  //saving of the mail to a file. 
                {
                    // A missing extension is appended without regard to case, so "out" becomes
                    // "out.eml" and "OUT.EML" stays as it is.
                    if (!saveMailSaveTo.EndsWith(".eml", StringComparison.CurrentCultureIgnoreCase))
                        saveMailSaveTo = saveMailSaveTo + ".eml";

                    // With `SpecifiedPickupDirectory`, `SmtpClient` writes the message as an .eml
                    // file instead of contacting the host. Using a fresh GUID-named temp folder
                    // means the first .eml found there is this message.
                    var smtpToFile = new SmtpClient("mysmtphost") { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory };
                    var tempFolderName = Guid.NewGuid().ToString();
                    var directoryInfo = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), tempFolderName));
                    smtpToFile.PickupDirectoryLocation = directoryInfo.FullName;
                    smtpToFile.Send(mail);
                    var tempDirFiles = Directory.GetFiles(directoryInfo.FullName, "*.eml");
                    if (tempDirFiles != null && tempDirFiles.Length > 0)
                    {
                        try
                        {
                            // The `true` argument overwrites an existing file at the destination.
                            File.Move(tempDirFiles[0], saveMailSaveTo, true);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Error moving mail file to destination folder. ");
                        }
                    }
                    // `Directory.Delete` without the recursive flag only succeeds on an empty
                    // folder, that is, once the file has been moved out.
                    Directory.Delete(directoryInfo.FullName);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error saving mail message");
                }
            }

            if (async)
            {
                // Multicast handlers run in the order they were added. The reporting callback
                // therefore runs before the handler that disposes the client.
                smtp.SendCompleted += SendCompletedCallback;
                try
                {
                    smtp.SendCompleted += delegate (object s, AsyncCompletedEventArgs e)
                    {
                        smtp.Dispose();
                    };
                }
                catch
                {
                }
                // The callback runs later with no access to this call's locals, so the action and
                // result variable travel as the `SendAsync` user state.
                var state = new UserStateForAsyncMail
                {
                    Action = action,
                    SaveResultTo = saveResultTo
                };
                smtp.SendAsync(mail, state);
            }
            else
            {
                // A failure of the blocking send skips the success reporting and goes to the outer
                // catch.
                smtp.Send(mail);
                try
                {
                    mail.Dispose();
                    smtp.Dispose();
                }
                catch
                {
                }

                if (string.IsNullOrEmpty(saveResultTo))
                    _engine.Reporting.AddInfo(action, null, null, "Information", false, false, false, "Mail successfully sent.");
                else
                    _engine.SetVariable(saveResultTo, "true");
            }
        }
        catch (Exception ex)
        {
            // Exceptions from recipient parsing, attachments, credentials or the send itself all
            // end here.
            _logger.LogError(ex, "Could not send mail");

            try
            {
                mail.Dispose();
                // The null-conditional operator covers a client that was never assigned.
                smtp?.Dispose();
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(saveResultTo))
                _engine.Reporting.AddFinding(action, null, null, "Could not send mail", false, false, false, ex.Message);
            else
                _engine.SetVariable(saveResultTo, "false");
        }
    }

    /// <summary>
    /// The state is cast with `as` and read with `?.`, so a missing state still reaches reporting
    /// with a null action. `e.Error.ToString()` includes the stack trace in the report.
    /// </summary>
    private void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
    {
        var state = e.UserState as UserStateForAsyncMail;
        if (e.Error != null)
        {
            WorkflowExtensionMail.HandleMailError(_engine, _logger, state?.Action, "Could not send mail", "Error was", state?.SaveResultTo,
                e.Error.ToString());
        }
        else
        {
            if (string.IsNullOrEmpty(state?.SaveResultTo))
            {
                _engine.Reporting.AddInfo(state?.Action, null, null, "Information", false, false, false, "Mail successfully sent");
            }
            else
                _engine.SetVariable(state!.SaveResultTo, "true");
        }
    }
}


/// <summary>
/// Per-send state passed through `SendAsync` and read back in `SendCompletedCallback`.
/// </summary>
internal class UserStateForAsyncMail
{
    internal IWorkflowAction Action;
    internal string SaveResultTo;
}
