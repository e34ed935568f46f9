/*
 * Writes an NTFS alternate data stream onto a file, using the Trinet NTFS helpers. Execute reads
 * its parameters first. If a stream of the same name already exists, it deletes it when
 * overwriting is allowed and fails otherwise. It then opens the stream for writing and fills it
 * either with the bytes of another file or with a text value in the chosen encoding. Outcomes go
 * to workflow variables, and any exception is passed to HandleError with a message naming the
 * stream and the file.
 */
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Text;
using Trinet.Core.IO.Ntfs;

namespace Zalvavia.Workflow.Extension.Internal
{
    public class AddADSAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<AddADSAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string> {
            "file",
            "stream_name",
            "stream_value",
            "stream_value_file",
            "encoding",
            "save_success_to",
            "save_error_to",
            "report_error",
            "overwrite_existing_stream"
        };

        public AddADSAction(IWorkflowEngine engine, ILogger<AddADSAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.AddADS.ToString();

        public string Category => "Internal";

        public string Subject => "Alternate NTFS Data Streams";

        public string Name => "Add Alternate Data Stream";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string file = parameters.GetParameterResolved("file", false, "");
            string stream_name = parameters.GetParameterResolved("stream_name", false, "");
            string stream_value = parameters.GetParameterResolved("stream_value", false, "");
            string stream_file = parameters.GetParameterResolved("stream_value_file", false, "");
            // encoding is trimmed because the switch below compares it against exact names. The
            // file, stream name and value text are used exactly as given.
            string encoding = parameters.GetParameterResolved("encoding", false, "").Trim();

            // Trimming the variable names keeps stray spaces from producing a different variable
            // name or getting past the empty checks.
            string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, "").Trim();
            string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, "").Trim();

            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            bool overwriteStream = _engine.BoolFromString(parameters.GetParameterResolved("overwrite_existing_stream", false, "false"));

            if (!String.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "true");
            }

            try
            {
                FileInfo f = new(file);

                // When overwrite_existing_stream is true, an existing stream is deleted first so
                // the write below goes to a newly created stream. Otherwise the thrown exception
                // is handled in the catch like any other failure.
                if (FileSystem.AlternateDataStreamExists(f, stream_name))
                {
                    if (overwriteStream)
                    {
                        FileSystem.GetAlternateDataStream(f, stream_name, FileMode.Open).Delete();
                    }
                    else
                    {
                        throw new Exception("Stream already exists");
                    }
                }
                // OpenOrCreate creates the stream when it is absent, which is always the case
                // here: the check above either found no stream or deleted it.
                using (var stream = FileSystem.GetAlternateDataStream(new FileInfo(file), stream_name, FileMode.OpenOrCreate).OpenWrite())
                {
                    // A non-empty stream_value_file takes precedence. stream_value and encoding
                    // are then ignored, and the source file's bytes are copied unchanged.
                    if (string.IsNullOrEmpty(stream_file))
                    {
                        byte[] sbytes;

                        // Names match case-sensitively. UTF16 and Unicode both produce
                        // little-endian UTF-16. An empty or unknown name falls back to ASCII,
                        // which turns every non-ASCII character, such as é, into '?'.
                        switch (encoding)
                        {
                            case "ASCII":
                                sbytes = Encoding.ASCII.GetBytes(stream_value);
                                break;

                            case "UTF7":
                                sbytes = Encoding.UTF7.GetBytes(stream_value);
                                break;

                            case "UTF8":
                                sbytes = Encoding.UTF8.GetBytes(stream_value);
                                break;

                            case "UTF16":
                                sbytes = Encoding.Unicode.GetBytes(stream_value);
                                break;

                            case "UTF32":
                                sbytes = Encoding.UTF32.GetBytes(stream_value);
                                break;

                            case "Unicode":
                                sbytes = Encoding.Unicode.GetBytes(stream_value);
                                break;

                            case "BigEndianUnicode":
                                sbytes = Encoding.BigEndianUnicode.GetBytes(stream_value);
                                break;

                            default:
                                sbytes = Encoding.ASCII.GetBytes(stream_value);
                                break;
                        }
                        using (MemoryStream ms = new(sbytes))
                        {
                            ms.Seek(0, SeekOrigin.Begin);
                            ms.CopyTo(stream);
                            ms.Close();
                        }
                    }
                    else
                    {
                        // FileShare.ReadWrite lets the source be read even while other processes
                        // hold it open for writing.
                        using (FileStream fs = new(stream_file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            fs.Seek(0, SeekOrigin.Begin);
                            fs.CopyTo(stream);
                            fs.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The message is built from the raw parameters, for example "Error adding data
                // stream tag to report.xml".
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, "", "Error adding data stream " + stream_name + " to " + file, e);
            }
        }
    }
}
