/*
 * Reads the appointments in a time window from an Exchange calendar through EWS and writes them as
 * XML to a variable, a file, or both. Execute validates the user and the two bounds, builds an
 * ExchangeService for the requested version, and either uses the given server URL or runs
 * Autodiscover, where RedirectionCallback admits only https redirects. It then binds the user's
 * own calendar or a shared one and asks for up to 50 appointments in the window. Each appointment
 * is loaded fully, and its times, flags, organizer, subject and text body go into one element. Any
 * exception is passed to the engine's HandleError together with the success and error variables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Mail
{
    public class ReadCalendarAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<ReadCalendarAction> _logger;
        /// <summary>
        /// Lists each parameter name that Execute resolves.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "save_to_file",
            "save_to_var",
            "save_success_to",
            "save_error_to",
            "report_error",

            "user_email",
            "user_password",
            "server_url",
            "check_from",
            "check_to",
            "exchange_version",
            "other_user_email"
        };

        public ReadCalendarAction(IWorkflowEngine engine, ILogger<ReadCalendarAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.ReadCalendar.ToString();
        public string Category => "Tools and Utilities";
        public string Subject => "Mail";
        public string Name => "Read Exchange Calendar";
        public string LicenseKey => "General";
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // Each lambda resolves its parameter again on every call; only report_error is
            // resolved once.
            Func<string?> saveFile = () => parameters.GetParameterResolved("save_to_file", false, string.Empty);
            Func<string?> saveVar = () => parameters.GetParameterResolved("save_to_var", false, string.Empty);
            Func<string?> user = () => parameters.GetParameterResolved("user_email", false, string.Empty);
            Func<string?> sharedUser = () => parameters.GetParameterResolved("other_user_email", false, string.Empty);
            Func<string?> pw = () => parameters.GetParameterResolved("user_password", false, string.Empty);
            Func<string?> url = () => parameters.GetParameterResolved("server_url", false, string.Empty);
            Func<string?> from = () => parameters.GetParameterResolved("check_from", false, string.Empty);
            Func<string?> to = () => parameters.GetParameterResolved("check_to", false, string.Empty);
            Func<string?> exVer = () => parameters.GetParameterResolved("exchange_version", false, string.Empty);
            Func<string?> saveSuccessTo = () => parameters.GetParameterResolved("save_success_to", false, string.Empty);
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            Func<string?> saveErrorTo = () => parameters.GetParameterResolved("save_error_to", false, string.Empty);

            try
            {
                // The three required values are checked before any server contact, so a missing
                // one fails quickly with a message that names it.
                if (string.IsNullOrEmpty(user()))
                {
                    throw new Exception("Missing user (user_email)");
                }

                if (string.IsNullOrEmpty(from()))
                {
                    throw new Exception("Missing check_from date");
                }

                if (string.IsNullOrEmpty(to()))
                {
                    throw new Exception("Missing check_to date");
                }

                // Null means no match. An unknown string such as "2019" is ignored without error,
                // and the service then uses its default version.
                ExchangeVersion? exchangeVersion = null;
                if (!string.IsNullOrEmpty(exVer()))
                {
                    switch (exVer()) 
                    {
                        case "2007SP1":
                            exchangeVersion = ExchangeVersion.Exchange2007_SP1;
                            break;
                        case "2010":
                            exchangeVersion = ExchangeVersion.Exchange2010;
                            break;
                        case "2010SP1":
                            exchangeVersion = ExchangeVersion.Exchange2010_SP1;
                            break;
                        case "2010SP2":
                            exchangeVersion = ExchangeVersion.Exchange2010_SP2;
                            break;
                        case "2013":
                            exchangeVersion = ExchangeVersion.Exchange2013;
                            break;
                        case "2013SP1":
                            exchangeVersion = ExchangeVersion.Exchange2013_SP1;
                            break;
                        case "2015":
                            exchangeVersion = ExchangeVersion.Exchange2015;
                            break;
                        case "2016":
                            exchangeVersion = ExchangeVersion.Exchange2016;
                            break;
                        case "V2015_10_05":
                            exchangeVersion = ExchangeVersion.V2015_10_05;
                            break;
                    }
                }

                var service = exchangeVersion.HasValue ? new ExchangeService(exchangeVersion.Value) : new ExchangeService();

                // user_email is also the login name, and the stored password is decrypted by the
                // engine.
                service.Credentials = new NetworkCredential(user(), _engine.Decrypt(pw()));
                // An explicit server_url wins. Only when it is empty does Autodiscover look up the
                // endpoint from the user's address.
                if (!string.IsNullOrEmpty(url()))
                {
                    service.Url = new Uri(url()!);
                }
                else
                {
                    service.AutodiscoverUrl(user(), RedirectionCallback);
                }

                // The same pattern parses the inputs and formats the output times, so output
                // values fit back into check_from and check_to.
                var iso = @"yyyyMMddTHHmmss";

                // ParseExact accepts only this exact shape: eight date digits, a literal T, then
                // six time digits. Anything else throws into the catch below, and the parsed value
                // has no time zone kind.
                var f = DateTime.ParseExact(from()!, iso, CultureInfo.InvariantCulture);
                var t = DateTime.ParseExact(to()!, iso, CultureInfo.InvariantCulture);

                // Built even when other_user_email is empty, but used for the folder only when it
                // is set.
                var mbox = new Mailbox(sharedUser());

                var folderid = string.IsNullOrEmpty(sharedUser())
                    ? new FolderId(WellKnownFolderName.Calendar)
                    : new FolderId(WellKnownFolderName.Calendar, mbox);

                // Binding with an empty PropertySet loads no folder properties; only the bound
                // folder itself is used.
                var calendar = CalendarFolder.Bind(service, folderid, new PropertySet()).GetAwaiter().GetResult();

                // At most 50 appointments come back, and the code makes no further request for the
                // rest of the window.
                var cView = new CalendarView(f, t, 50)
                {
                    PropertySet = new PropertySet(ItemSchema.Subject,
                        AppointmentSchema.Start,
                        AppointmentSchema.End,
                        ItemSchema.Id)
                };

                var appointments = calendar.FindAppointments(cView).GetAwaiter().GetResult();

                var xmlDoc = new XmlDocument();

                xmlDoc.AppendChild(xmlDoc.Child("appointments", ""));

                foreach (var appointment in appointments)
                {
                    // The view carried only subject, times and id, so each appointment is loaded
                    // again with all first-class properties plus the plain-text body. That is one
                    // extra server call per appointment, and it blocks until done.
                    appointment.Load(new PropertySet(BasePropertySet.FirstClassProperties, ItemSchema.TextBody)).GetAwaiter().GetResult();

                    // Each appointment becomes one <appointment> under the root <appointments>
                    // element.
                    var el = xmlDoc.DocumentElement?.AppendChild(xmlDoc.Child("appointment", ""));

                    // Start and end are converted to UTC before formatting, so the output times
                    // are UTC even though the inputs carry no zone.
                    el?.AppendChild(xmlDoc.Child("start", appointment.Start.ToUniversalTime().ToString(iso)));
                    el?.AppendChild(xmlDoc.Child("end", appointment.End.ToUniversalTime().ToString(iso)));
                    // Duration uses TimeSpan's default text, for example 01:30:00 for ninety
                    // minutes.
                    el?.AppendChild(xmlDoc.Child("duration", appointment.Duration.ToString()));
                    el?.AppendChild(xmlDoc.Child("is_allday_event", appointment.IsAllDayEvent.ToString()));
                    el?.AppendChild(xmlDoc.Child("is_cancelled", appointment.IsCancelled.ToString()));
                    el?.AppendChild(xmlDoc.Child("organizer", appointment.Organizer.ToString()));
                    el?.AppendChild(xmlDoc.Child("subject", appointment.Subject));
                    el?.AppendChild(xmlDoc.Child("text_body", appointment.TextBody.Text));
                }

                // Both outputs are optional and independent. With neither set, the calendar is
                // still read but the result is discarded.
                if (!string.IsNullOrEmpty(saveVar()))
                {
                    _engine.SetVariableWithIndirection(saveVar(), xmlDoc.OuterXml);
                }

                if (!string.IsNullOrEmpty(saveFile()))
                {
                    xmlDoc.Save(saveFile()!);
                }

                if (!string.IsNullOrEmpty(saveSuccessTo()))
                {
                    _engine.SetVariable(saveSuccessTo()!, "true");
                }
            }
            catch (Exception e)
            {
                // The success flag is written true only after the results are stored. The error
                // handler sets it to false.
                _engine.HandleError(action, saveSuccessTo(), saveErrorTo(), reportError, string.Empty, string.Empty, e);
            }
        }

        private static bool RedirectionCallback(string url)
        {
            return url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }
    }
}
