/*
 * Converts either literal text or a file's contents to a Base64 string and stores it in a workflow
 * variable, a file, or both. Execute first checks that a source and at least one target are given,
 * before touching any variable. It then resets the success and error variables, reads the input,
 * encodes it and writes the outputs. Every failure path reports through the engine's HandleError
 * and returns at once. As a result, the success variable becomes "true" only when all requested
 * writes succeed.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zalvavia.Workflow.Extension.General
{
    public class EncodeToBase64Action : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<EncodeToBase64Action> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "text", "path", "encoding", "save_to_file", "save_to_variable", "save_success_to", "report_error", "save_error_to" };

        public EncodeToBase64Action(IWorkflowEngine engine, ILogger<EncodeToBase64Action> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.EncodeToBase64.ToString();

        public string Category => "General";

        public string Subject => "Variable";

        public string Name => "Encode to Base64";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();

            string saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();

            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));

            string input = parameters.GetParameterResolved("text").Trim();
            string path = parameters.GetParameterResolved("path").Trim();
            string encoding = parameters.GetParameterResolved("encoding").Trim();

            string saveToFile = parameters.GetParameterResolved("save_to_file").Trim();

            string saveToVariable = parameters.GetParameterResolved("save_to_variable").Trim();

            // Rejects only the case where neither source is set; when both are set, text is used
            // for the string path.
            if (string.IsNullOrEmpty(input) && string.IsNullOrEmpty(path))
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_no_text_or_path", "No text or path provided."));
                return;
            }

            // Both validation failures happen before the success and error variables are reset
            // below, so HandleError is the only thing that touches them on these paths.
            if (string.IsNullOrEmpty(saveToFile) && string.IsNullOrEmpty(saveToVariable))
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_missing_file_or_variable", "Missing a file or a variable to save the result to."));
                return;
            }

            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "false");

            if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, string.Empty);

            string readInput;
            string outputEncoded;

            // Read the input (either from the input parameter or from the file)
            // and if the encoding is not "bytes" then we'll convert it to a string using
            // the specified encoding (we assume the input is a text in this case)

            if (!string.IsNullOrEmpty(input))
            {
                // Literal text is passed through the engine's Decrypt before it is encoded.
                readInput = _engine.Decrypt(input);
            }
            else
            {
                try
                {
                    // File.ReadAllText applies its own encoding detection, so the encoding
                    // parameter later only decides how this string is turned back into bytes.
                    readInput = File.ReadAllText(path);
                }
                catch (Exception ex)
                {
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_failed_to_read_input_file", "Failed to read the input file."), ex);
                    return;
                }
            }

            // An empty encoding defaults to UTF-8, so "héllo" becomes 6 bytes, since é takes two,
            // before Base64.
            if (string.IsNullOrEmpty(encoding))
            {
                encoding = "utf-8";
            }

            // Only the exact, case-sensitive string "bytes" selects raw file bytes; readInput is
            // then ignored, so binary files keep their exact content.
            if (encoding == "bytes")
            {
                // if the encoding is bytes then we should only process a path
                if (string.IsNullOrEmpty(path))
                {
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_provide_path_to_file", "Only file contents can be encoded, please provide a path to a file."));
                    return;
                }

                // if the encoding is bytes then let's load the file and convert it to a byte array
                try
                {
                    // Reads the file again as bytes, independent of the text already loaded into
                    // readInput.
                    var data = File.ReadAllBytes(path);
                    outputEncoded = Convert.ToBase64String(data);
                }
                catch (Exception ex)
                {
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_unable_to_encode_input", "Unable to encode the input."), ex);
                    return;
                }
            }
            else
            {
                // else we'll just get all bytes for the specified encoding and convert it to base64
                try
                {
                    // Encoding.GetEncoding throws for an unknown name, which ends in the catch
                    // below. Example: "abc" in UTF-8 is bytes 61 62 63, encoded as "YWJj".
                    Encoding enc = Encoding.GetEncoding(encoding);
                    var data = enc.GetBytes(readInput);
                    outputEncoded = Convert.ToBase64String(data);
                }
                catch (Exception ex)
                {
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_unable_to_encode_input", "Unable to encode the input."), ex);
                    return;
                }
            }

            // if we should save the result to a variable, then let's do this
            if (!string.IsNullOrEmpty(saveToVariable)) _engine.SetVariable(saveToVariable, outputEncoded);

            // if we should save the result to a file, then let's do this
            if (!string.IsNullOrEmpty(saveToFile))
            {
                try
                {
                    // Overwrites any existing file. If this write fails, the variable set just
                    // above already holds the result while success stays "false".
                    File.WriteAllText(saveToFile, outputEncoded);
                }
                catch (Exception ex)
                {
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_unable_to_save_result_to_file", "Unable to save the result to a file."), ex);
                    return;
                }
            }

            // Reached only after encoding and every requested write have succeeded.
            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "true");

            return;
        }
    }
}
