/*
 * Decodes Base64 input, taken from literal text or read from a file, and saves the result to a
 * variable, a file or both. Execute checks that it has an input and a destination, resets the
 * success and error variables, then either writes the raw bytes to a file or turns them into text
 * with a named encoding. Each failure goes through the engine's HandleError and returns at once,
 * so the action sets the success variable to "true" only at the end of a complete run.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Zalvavia.Workflow.Extension.General
{
	/// <summary>
	/// Decode from Base64
	/// </summary>	
	public class DecodeFromBase64Action : IWorkflowExtensionAction
	{
		#region Init

		private readonly IWorkflowEngine _engine;
		private readonly ILogger<DecodeFromBase64Action> _logger;

		public IEnumerable<string> Parameters
		{ get; } = new HashSet<string> { "text", "path", "encoding", "save_to_file", "save_to_variable", "save_success_to", "report_error", "save_error_to" };

		public DecodeFromBase64Action(IWorkflowEngine engine, ILogger<DecodeFromBase64Action> logger)
		{
			_engine = engine;
			_logger = logger;
		}
		#endregion

		public string Id { get => ActionIds.DecodeFromBase64.ToString(); }
		public string Category { get => "General"; }
		public string Subject { get => "Variable"; }
		public string Name { get => "Decode from Base64"; }
		public string LicenseKey { get => "General"; }

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
			string saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();
			bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));

			string text = parameters.GetParameterResolved("text").Trim();
			string path = parameters.GetParameterResolved("path").Trim();

			string encoding = parameters.GetParameterResolved("encoding").Trim();

			var saveResultToFile = parameters.GetParameterResolved("save_to_file").Trim();
			var saveResultToVariable = parameters.GetParameterResolved("save_to_variable").Trim();

			// These two checks run before the success and error variables are reset, so on these
			// failures the action itself never writes "false" or an empty string to them.
			if (string.IsNullOrEmpty(text) && string.IsNullOrEmpty(path))
			{
				_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_no_text_or_path", "No text or path provided."));
				return;
			}

			if (string.IsNullOrEmpty(saveResultToFile) && string.IsNullOrEmpty(saveResultToVariable))
			{
				_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_missing_file_or_variable",
					"Missing a file or a variable to save the result to."));
				return;
			}

			if (!string.IsNullOrEmpty(saveSuccessTo))
			{
				_engine.SetVariable(saveSuccessTo, "false");
			}
			if (!string.IsNullOrEmpty(saveErrorTo))
			{
				_engine.SetVariable(saveErrorTo, string.Empty);
			}

			var base64Text = string.Empty;
			// Literal text wins when both text and path are given; the path is read only when text
			// is empty.
			if (!string.IsNullOrEmpty(text))
			{
				base64Text = text;
			}
			else
			{
				try
				{
					base64Text = File.ReadAllText(path);
				}
				catch (Exception ex)
				{
					_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty,
						_engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_failed_to_read_input_file", "Failed to read the input file."), ex);
					return;
				}
			}

			// An empty encoding means UTF-8; apart from the special word "bytes", the value is
			// passed as a name to Encoding.GetEncoding.
			if (string.IsNullOrEmpty(encoding))
			{
				encoding = "utf-8";
			}

			// Binary output can't go into a text variable, so "bytes" requires save_to_file and
			// ignores save_to_variable.
			if (encoding == "bytes")
			{
				if (string.IsNullOrEmpty(saveResultToFile))
				{
					_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_decoding_only_to_file",
						"The result of decoding can only be saved to a file."));
					return;
				}

				byte[] fromBase64String;
				try
				{
					// Convert.FromBase64String skips whitespace such as line breaks from a read
					// file, but throws FormatException on other invalid characters or a bad
					// length, which is reported as input that can't be decoded.
					fromBase64String = Convert.FromBase64String(base64Text);
				}
				catch (Exception ex)
				{
					_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_unable_to_decode_input",
						"Unable to decode the input."), ex);
					return;
				}

				try
				{
					File.WriteAllBytes(saveResultToFile, fromBase64String);
				}
				catch (Exception ex)
				{
					_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_unable_to_save_result_to_file",
						"Unable to save the result to a file."), ex);
					return;
				}

				if (!string.IsNullOrEmpty(saveSuccessTo))
				{
					_engine.SetVariable(saveSuccessTo, "true");
				}
			}
			else
			{
				string decoded;
				try
				{
					// An unknown encoding name makes GetEncoding throw, and that ends in the same
					// decode error as malformed Base64.
					decoded = Encoding.GetEncoding(encoding).GetString(Convert.FromBase64String(base64Text));
				}
				catch (Exception ex)
				{
					_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_unable_to_decode_input",
						"Unable to decode the input."), ex);
					return;
				}

				// The variable is written before the file, so if the file write then fails the
				// variable already holds the decoded text while success stays "false".
				if (!string.IsNullOrEmpty(saveResultToVariable))
				{
					_engine.SetVariable(saveResultToVariable, decoded);
				}

				if (!string.IsNullOrEmpty(saveResultToFile))
				{
					try
					{
						File.WriteAllText(saveResultToFile, decoded);
					}
					catch (Exception ex)
					{
						_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_unable_to_save_result_to_file",
							"Unable to save the result to a file."), ex);
						return;
					}
				}
				if (!string.IsNullOrEmpty(saveSuccessTo))
				{
					_engine.SetVariable(saveSuccessTo, "true");
				}
			}
		}
	}

}
