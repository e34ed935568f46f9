/*
 * Runs the Mail actions through the engine harness against a local setup. The shared MailServer
 * fixture starts dovecot with a generated config that serves one maildir over IMAP, and it runs an
 * in-process SMTP listener that writes each received message into that maildir. The first test
 * sends, lists, fetches, deletes and purges in one job, so each rule sees the inbox that earlier
 * rules left. The second builds an iCal file and checks it line by line. The third drives wrong
 * credentials, a malformed date and an unreachable calendar server into their error outputs.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Xunit;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using static Zalvavia.WorkflowExtensions.Tests.GeneralTests;
using static Zalvavia.WorkflowExtensions.Tests.UtilitiesTests;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>
/// The Mail extension through the engine: SMTP into a maildir that Debian's dovecot serves over
/// IMAP on 127.0.0.1 (package dovecot-imapd; started as root, the mail user is nobody), iCal files,
/// and the Exchange calendar's error path.
/// </summary>
public sealed class MailTests : IClassFixture<MailTests.MailServer>, IDisposable
{
    /// <summary>
    /// Action ids passed to Rule. The ImapX-prefixed ones are the second IMAP path, whose results
    /// carry a seen element and whose delete removes the message at once.
    /// </summary>
    private const string SendMail = "10c5ef03-201a-4b36-8e31-9bb0c85065c9", CreateICal = "874f57f0-60c1-4192-be76-3fb96d8c4ffc",
        ReadCalendar = "ab24f61f-1c6a-4eb2-956d-3436aab21a0b", GetMessages = "b2dfdf9a-0b2b-475c-8c13-ed142897779b",
        DeleteMessages = "7dfff28c-6a07-41e2-981e-f7f70b9ade78", ImapXGetMessage = "b8bbacca-ad09-4a0a-9f17-0e1f08507c40",
        ImapXGetMessages = "70a1da80-b37f-40f6-8650-c7122f5a39ed", ImapXDeleteMessages = "a3504756-3073-4972-958b-495632c2b4f0";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();
    private readonly MailServer _server;

    /// <summary>
    /// xUnit hands every test in the class the same MailServer instance, so the maildir and Logins
    /// are shared across these tests.
    /// </summary>
    public MailTests(MailServer server) => _server = server;

    public void Dispose() => _harness.Dispose();

    /// <summary>
    /// The common IMAP connection parameters, spread into a rule with [.. Imap()]. The password
    /// argument lets the error test log in as the fixture's user with a wrong password.
    /// </summary>
    private (string, string)[] Imap(string password = MailServer.Password)
        => [("imap_host", "127.0.0.1"), ("imap_port", _server.ImapPort.ToString()), ("imap_user", MailServer.User), ("imap_pwd", password)];

    [Fact]
    public void Job_sends_a_mail_reads_it_back_by_query_and_deletes_it()
    {
        // The attachment sent by the first rule. The fetch rule later writes it back into the
        // saved folder under its own file name, report.txt.
        var attachment = _harness.WriteFile("app/report.txt", "attached text");
        var saved = Directory.CreateDirectory(Path.Combine(_harness.WorkFolder, "saved")).FullName;

        // The rules run in order against one inbox. The first message sent is uid 1 for every
        // later rule, and the order list, fetch, delete, list, purge, list decides what p_kept_
        // and p_after_ hold.
        var (_, v) = RunJob(_harness, ["p_sent", "p_list_", "p_got", "p_one_", "p_deleted", "p_kept_", "p_after_", "p_html_ok", "p_html_"], [
            Rule("send", SendMail, ("from_address", "robot@example.org"), ("from_name", "Robot"), ("recipients", MailServer.User),
                ("mail_subject_text", "Weekly report"), ("mail_body_text", "All checks passed."), ("mail_attachments", attachment),
                ("smtp_server", "127.0.0.1"), ("smtp_port", _server.SmtpPort.ToString()), ("smtp_user", "sender"), ("smtp_password", "smtp-secret"),
                ("save_result_to", "p_sent")),
            Rule("list", GetMessages, [.. Imap(), ("msg_query", "SUBJECT \"Weekly report\""), ("save_result_to", "p_list"), ("save_success_to", "p_got")]),
            Rule("one", ImapXGetMessage, [.. Imap(), ("message_id", "1"), ("save_result_to", "p_one"), ("save_attachments_to_folder", saved)]),
            Rule("delete", DeleteMessages, [.. Imap(), ("message_ids", "1"), ("save_success_to", "p_deleted")]),
            Rule("kept", GetMessages, [.. Imap(), ("omit_body", "true"), ("save_result_to", "p_kept")]),
            Rule("purge", ImapXDeleteMessages, [.. Imap(), ("message_ids", "1")]),
            Rule("after", ImapXGetMessages, [.. Imap(), ("save_result_to", "p_after")]),
            // A message with an HTML body only has no text body to fetch.
            Rule("html", SendMail, ("from_address", "robot@example.org"), ("recipients", MailServer.User), ("mail_subject_text", "Html note"),
                ("mail_body_text", "<p>Done</p>"), ("mail_as_html", "true"), ("smtp_server", "127.0.0.1"), ("smtp_port", _server.SmtpPort.ToString())),
            Rule("htmlget", GetMessages, [.. Imap(), ("msg_query", "SUBJECT \"Html note\""), ("save_result_to", "p_html"), ("save_success_to", "p_html_ok")])]);

        // The send action stores lowercase "true", while the IMAP actions store "True"; the test
        // pins both spellings.
        Assert.Equal("true", v["p_sent"]);
        // Only the first send rule gives smtp_user and smtp_password, so exactly one AUTH exchange
        // reaches the fixture, which records it as "user:password".
        Assert.Equal("sender:smtp-secret", Assert.Single(_server.Logins));
        Assert.Equal("True|True", v["p_got"] + "|" + v["p_deleted"]);
        // Single fails if the subject query matched anything besides the one sent message.
        var listed = Assert.Single(XElement.Parse(v["p_list_"]!).Elements("message"));
        Assert.Equal(("1", "Weekly report", "Robot", "robot@example.org", "report.txt"), ((string)listed.Element("uid")!, (string)listed.Element("subject")!,
            (string)listed.Element("displayName")!, (string)listed.Element("addressFrom")!, (string)listed.Element("attachments")!.Element("attachment")!));
        // StartsWith lets the fetched body carry text after the sent sentence.
        Assert.StartsWith("All checks passed.", (string)listed.Element("bodyText")!);
        Assert.Null(listed.Element("seen"));
        // The XML results are stored with indirection (p_list names p_list_). The ImapX variant adds the seen flag; the inbox was read without marking the message.
        var one = XElement.Parse(v["p_one_"]!).Element("message")!;
        // The fetch rule runs after the list rule, and its seen value is still False, so listing
        // did not set the flag.
        Assert.Equal(("Weekly report", "False"), ((string)one.Element("subject")!, (string)one.Element("seen")!));
        Assert.Equal("attached text", File.ReadAllText(Path.Combine(saved, "report.txt")));
        // Without purge_deleted the MailKit delete only flags the message; the ImapX delete expunges it.
        Assert.Single(XElement.Parse(v["p_kept_"]!).Elements("message"));
        // After the purge the result root has no child elements at all, not even an empty message.
        Assert.Empty(XElement.Parse(v["p_after_"]!).Elements());
        Assert.Equal("True", v["p_html_ok"]);
        // The HTML-only message is still listed and counted as success, but its entry has no
        // bodyText element.
        Assert.Null(Assert.Single(XElement.Parse(v["p_html_"]!).Elements("message")).Element("bodyText"));
    }

    [Fact]
    public void Job_creates_an_ical_file()
    {
        var file = Path.Combine(_harness.WorkFolder, "meeting.ics");
        var (_, v) = RunJob(_harness, ["p_ok", "p_ics"], [Rule("ical", CreateICal, ("event_start_date", "20261214T093000"), ("event_duration", "90"),
            ("event_summary", "Revue café"), ("event_location", "Room 1"), ("event_categories", "Review"), ("event_attendees", "a@example.org,,b@example.org"), ("event_class", "PUBLIC"),
            ("vcalendar_prodid", "-//Test//EN"), ("save_to_file", file), ("save_to_var", "p_ics"), ("save_success_to", "p_ok"))]);

        // The rule takes a local start time and writes it in UTC with a Z suffix. At UTC+1, for
        // example, 09:30 local becomes DTSTART:20261214T083000Z and DTEND:20261214T100000Z, 90
        // minutes later.
        var start = new DateTime(2026, 12, 14, 9, 30, 0, DateTimeKind.Local).ToUniversalTime();
        // Splitting on CRLF checks that the file uses CRLF line ends. The trailing CRLF leaves an
        // empty last element, which lines[^3..] expects.
        var lines = File.ReadAllText(file).Split("\r\n");
        Assert.Equal("true", v["p_ok"]);
        // p_ics holds the file's UTF-8 bytes as base64, so decoding it must give back the same
        // text, "café" included.
        Assert.Equal(File.ReadAllText(file), Encoding.UTF8.GetString(Convert.FromBase64String(v["p_ics"]!)));
        Assert.Equal(["BEGIN:VCALENDAR", "VERSION:2.0", "PRODID:-//Test//EN", "CALSCALE:GREGORIAN", "METHOD:PUBLISH", "BEGIN:VEVENT"], lines[..6]);
        // The range 7..16 takes nine lines and leaves the line at index 6 unchecked.
        Assert.Equal([$"DTSTART:{start:yyyyMMddTHHmmss}Z", $"DTEND:{start.AddMinutes(90):yyyyMMddTHHmmss}Z", "SUMMARY:Revue café", "LOCATION:Room 1",
            "DESCRIPTION:", "TRANSP:TRANSPARENT", "PRIORITY:3", "CATEGORIES:Review", "CLASS:PUBLIC"], lines[7..16]);
        // The empty entry between the two commas produces no ATTENDEE line.
        Assert.Equal(["ATTENDEE:a@example.org", "ATTENDEE:b@example.org"], lines.Where(line => line.StartsWith("ATTENDEE:")));
        Assert.Equal(["END:VEVENT", "END:VCALENDAR", ""], lines[^3..]);
    }

    [Fact]
    public void Wrong_password_bad_dates_and_an_unreachable_exchange_take_their_error_paths()
    {
        // Each rule saves its failure into variables, and the job still runs all four rules.
        var (_, v) = RunJob(_harness, ["p_ok", "p_error", "p_code", "p_del_ok", "p_ical_ok", "p_ical_error", "p_cal_error"], [
            Rule("list", GetMessages, [.. Imap("wrong"), ("save_result_to", "p_list"), ("save_success_to", "p_ok"), ("save_error_to", "p_error"), ("save_errorcode_to", "p_code")]),
            Rule("delete", DeleteMessages, [.. Imap("wrong"), ("message_ids", "1"), ("save_success_to", "p_del_ok")]),
            Rule("ical", CreateICal, ("event_start_date", "2026-12-14 09:30"), ("event_duration", "60"), ("save_success_to", "p_ical_ok"), ("save_error_to", "p_ical_error")),
            Rule("calendar", ReadCalendar, ("user_email", "user@example.org"), ("user_password", "x"), ("server_url", "https://127.0.0.1:9/EWS/Exchange.asmx"),
                ("check_from", "20261201T000000"), ("check_to", "20261231T000000"), ("save_error_to", "p_cal_error"))]);

        // A failed login sets success to False for both the list and the delete rule and leaves
        // the error-code variable empty.
        Assert.Equal(("False", "False", ""), (v["p_ok"], v["p_del_ok"], v["p_code"]));
        Assert.Contains("Authentication failed", v["p_error"]);
        // ignoreCase accepts any casing of false from the iCal action.
        Assert.Equal("false", v["p_ical_ok"], ignoreCase: true);
        // The date is rejected because it is not in the compact form the first iCal test uses,
        // such as 20261214T093000.
        Assert.Equal("Invalid date format", v["p_ical_error"]!.Trim());
        // The server URL points at a local port where nothing answers, so the calendar request
        // fails before any login.
        Assert.Contains("The request failed. GetFolder could not be sent", v["p_cal_error"]);
    }

    /// <summary>
    /// dovecot serving a maildir over IMAP (user and password in a passwd-file) and a small SMTP
    /// receiver (test scaffolding) that accepts AUTH LOGIN and drops each message into the maildir.
    /// The closed anvil-auth-penalty socket turns off dovecot's growing delay after a failed login.
    /// </summary>
    public sealed class MailServer : IDisposable
    {
        /// <summary>
        /// Written into the passwd-file that dovecot authenticates against, and used by Imap() on
        /// the client side.
        /// </summary>
        public const string User = "tester@localhost", Password = "imap-secret";

        /// <summary>
        /// A unique temporary folder holds the config, passwd-file, runtime state, log and maildir,
        /// so separate runs never share files; Dispose deletes it.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zalvavia-mail-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly TcpListener _smtp = new(IPAddress.Loopback, 0);
        private readonly Process _dovecot;

        public int ImapPort { get; }

        /// <summary>
        /// The listener binds port 0, so the real port is only known after _smtp.Start in the
        /// constructor.
        /// </summary>
        public int SmtpPort => ((IPEndPoint)_smtp.LocalEndpoint).Port;

        /// <summary>
        /// Filled by the background Receive task and read by the tests.
        /// </summary>
        public List<string> Logins { get; } = [];

        private string Maildir => Path.Combine(_folder, "Maildir");

        public MailServer()
        {
            // Sets the mode to rwxr-xr-x, so the folder is readable and traversable by users other
            // than its owner.
            File.SetUnixFileMode(_folder, (UnixFileMode)0b111_101_101);
            // The Maildir and its new, cur and tmp folders get rwx for everyone, because mail
            // access runs under the uid that the userdb config sets, not the test's own user.
            foreach (var sub in new[] { "", "new", "cur", "tmp" })
                File.SetUnixFileMode(Directory.CreateDirectory(Path.Combine(Maildir, sub)).FullName, (UnixFileMode)0b111_111_111);
            File.WriteAllText(Path.Combine(_folder, "passwd"), $"{User}:{Password}\n");
            // Binds port 0 to get a free port and then releases it, so dovecot can listen on that
            // number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            ImapPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Every path points inside _folder. SSL is off, plaintext auth is allowed, and
            // auth_failure_delay is 0, so the wrong-password test gets its answer without waiting.
            File.WriteAllText(Path.Combine(_folder, "dovecot.conf"), $$"""
                protocols = imap
                listen = 127.0.0.1
                base_dir = {{_folder}}/run
                state_dir = {{_folder}}/state
                log_path = {{_folder}}/dovecot.log
                ssl = no
                auth_failure_delay = 0
                disable_plaintext_auth = no
                mail_location = maildir:{{Maildir}}
                passdb {
                  driver = passwd-file
                  args = scheme=PLAIN {{_folder}}/passwd
                }
                userdb {
                  driver = static
                  args = uid=65534 gid=65534 home={{Maildir}}
                }
                service imap-login {
                  chroot =
                  inet_listener imap {
                    port = {{ImapPort}}
                  }
                }
                service anvil {
                  unix_listener anvil-auth-penalty {
                    mode = 0
                  }
                }
                """);
            // -F keeps dovecot in the foreground as a child process, so Kill in Dispose can stop
            // it.
            _dovecot = Process.Start("/usr/sbin/dovecot", ["-F", "-c", Path.Combine(_folder, "dovecot.conf")]);
            // Polls the IMAP port every 100 ms. Once tries reaches 100 the filter no longer
            // catches, and the SocketException ends construction after about ten seconds.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    using var client = new TcpClient("127.0.0.1", ImapPort);
                    break;
                }
                catch (SocketException) when (tries < 100)
                {
                    Thread.Sleep(100);
                }
            }

            // The SMTP listener starts only once IMAP answers. Receive then runs in the background
            // without being awaited.
            _smtp.Start();
            _ = Task.Run(Receive);
        }

        /// <summary>
        /// Serves one connection at a time in an endless loop, answering just enough SMTP for the
        /// send action.
        /// </summary>
        private async Task Receive()
        {
            while (true)
            {
                using var client = await _smtp.AcceptTcpClientAsync();
                using var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                using var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                string Decode(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));
                await writer.WriteLineAsync("220 localhost ESMTP");
                // Reads commands until QUIT or end of stream, then says goodbye and takes the next
                // connection.
                for (var line = await reader.ReadLineAsync(); line != null && !line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase); line = await reader.ReadLineAsync())
                {
                    var command = line.Split(' ');
                    // The verb is matched without regard to case; the arguments are split on
                    // single spaces.
                    switch (command[0].ToUpperInvariant())
                    {
                        case "EHLO":
                            // A multi-line EHLO reply whose last line advertises AUTH LOGIN as the
                            // only mechanism.
                            await writer.WriteLineAsync("250-localhost\r\n250 AUTH LOGIN");
                            break;
                        case "AUTH":
                            // "AUTH LOGIN" alone needs a challenge before the username arrives.
                            // "AUTH LOGIN <base64>" already carries it as the third token.
                            if (command.Length < 3)
                                await writer.WriteLineAsync("334 VXNlcm5hbWU6");
                            var user = Decode(command.Length < 3 ? (await reader.ReadLineAsync())! : command[2]);
                            await writer.WriteLineAsync("334 UGFzc3dvcmQ6");
                            // Both username and password arrive as base64 and are decoded as UTF-8
                            // before they are recorded.
                            Logins.Add(user + ":" + Decode((await reader.ReadLineAsync())!));
                            await writer.WriteLineAsync("235 Authenticated");
                            break;
                        case "DATA":
                            await writer.WriteLineAsync("354 End with <CRLF>.<CRLF>");
                            var message = new StringBuilder();
                            // Collects lines until a lone dot. A leading dot is removed from any
                            // other line, which undoes SMTP dot-stuffing.
                            for (var data = await reader.ReadLineAsync(); data != "."; data = await reader.ReadLineAsync())
                                message.Append(data!.StartsWith('.') ? data[1..] : data).Append("\r\n");
                            var name = Guid.NewGuid().ToString("N");
                            // Writing into tmp and then moving into new lets dovecot pick up only
                            // complete messages.
                            File.WriteAllText(Path.Combine(Maildir, "tmp", name), message.ToString());
                            File.Move(Path.Combine(Maildir, "tmp", name), Path.Combine(Maildir, "new", name));
                            await writer.WriteLineAsync("250 OK");
                            break;
                        default:
                            // MAIL FROM, RCPT TO and every other command are accepted without
                            // checks.
                            await writer.WriteLineAsync("250 OK");
                            break;
                    }
                }

                await writer.WriteLineAsync("221 Bye");
            }
        }

        /// <summary>
        /// Stops accepting SMTP first, then kills the dovecot process tree and waits for it to exit
        /// before deleting the folder it uses.
        /// </summary>
        public void Dispose()
        {
            _smtp.Stop();
            _dovecot.Kill(true);
            _dovecot.WaitForExit();
            Directory.Delete(_folder, true);
        }
    }
}
