/*
 * Loads text from a file into a workflow variable, either the whole file or a slice chosen by
 * offset and length. Execute resets the success variable and returns silently when the target
 * variable or file path is empty. A missing file is reported through a finding and the error
 * variable. Otherwise the file is read through a stream opened with FileShare.ReadWrite, so files
 * still open for writing elsewhere can be loaded. Reading exceptions are logged and reported the
 * same way, with the exception message, without calling the engine's HandleError.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;

namespace Zalvavia.Workflow.Extension.General
{
    public class GetFileContentAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<GetFileContentAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "file", "save_to", "save_success_to", "report_error", "save_error_to", "offset", "length" };

        public GetFileContentAction(IWorkflowEngine engine, ILogger<GetFileContentAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.GetFileContent.ToString();

        public string Category => "General";

        public string Subject => "Files and folders";

        public string Name => "Load file content into variable";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string file = parameters.GetParameterResolved("file");
            string saveTo = parameters.GetParameterResolved("save_to").Trim();
            string saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            string saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();
            string offset = parameters.GetParameterResolved("offset").Trim();
            string length = parameters.GetParameterResolved("length").Trim();

            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "false");

            // These early returns leave the success variable at "false" and set no error.
            if (string.IsNullOrEmpty(saveTo)) return;
            if (string.IsNullOrEmpty(file)) return;

            if (!File.Exists(file))
            {
                if (reportError)
                {
                    _engine.Reporting.AddFinding(action, null, parameters.ModParams, "Error loading file", false, false, false, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_file_does_not_exist", "File does not exist") + ": " + file);
                }

                if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, "File does not exist: " + file);

                return;
            }

            var readLength = -1;
            var readOffset = 0;

            // An empty or non-numeric length means read to the end (-1); an empty or non-numeric
            // offset means start at 0.
            if (!int.TryParse(length, out readLength))
            {
                readLength = -1;
            }

            if (!int.TryParse(offset, out readOffset))
            {
                readOffset = 0;
            }

            try
            {
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var sr = new StreamReader(fs))
                    {
                        // The whole file is read directly only when both raw values are empty;
                        // non-numeric values still take the slice branch with the fallbacks above.
                        if (string.IsNullOrEmpty(offset) && string.IsNullOrEmpty(length))
                        {
                            string text = sr.ReadToEnd();

                            _engine.SetVariable(saveTo, text);

                            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "true");
                        }
                        else
                        {
                            String text = "";

                            // should we read from the beginning or from the end?
                            if (readOffset > 0)
                            {
                                // A positive offset is a byte position from the start; an offset
                                // at or past the end seeks to the end, so the read returns an
                                // empty string. It counts bytes, not characters.
                                if (sr.BaseStream.Length > readOffset)
                                {
                                    // Seeking the underlying stream works here because the reader
                                    // has not buffered any data yet.
                                    sr.BaseStream.Seek(readOffset, SeekOrigin.Begin);
                                }
                                else
                                {
                                    sr.BaseStream.Seek(0, SeekOrigin.End);
                                }
                            }
                            else
                            if (readOffset < 0)
                            {
                                // A negative offset counts back from the end, e.g. -100 on a
                                // 1000-byte file starts at byte 900. If the file is not longer
                                // than that, reading starts at the beginning.
                                if (sr.BaseStream.Length > -(long)readOffset)
                                {
                                    sr.BaseStream.Seek(readOffset, SeekOrigin.End);
                                }
                            }

                            // what should we read exactly?
                            if (readLength == -1)
                            {
                                // read the entire file
                                text = sr.ReadToEnd();
                            }
                            else
                            if (readLength > 0)
                            {
                                // read the specified length
                                var textChars = new char[readLength];

                                // Read can return fewer characters than asked near the end, so the
                                // string uses the count actually read; e.g. length 50 with 20
                                // characters left gives 20 characters.
                                text = new String(textChars, 0, sr.Read(textChars, 0, readLength));
                            }

                            // A length of 0, or a negative value other than -1, leaves text empty;
                            // that empty text is still stored and reported as success.
                            _engine.SetVariable(saveTo, text);
                            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "true");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the file name, then reported like the missing-file
                // case but with its own message.
                _logger.LogError(ex, "Error loading file: {0}", file);
                if (reportError)
                {
                    _engine.Reporting.AddFinding(action, null, parameters.ModParams, "Error loading file", false, false, false, ex.Message);
                }

                if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, ex.Message);
            }
        }
    }
}
