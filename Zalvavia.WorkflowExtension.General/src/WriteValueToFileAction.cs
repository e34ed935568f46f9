/*
 * Writes a text value to a file, either replacing or appending, and records the outcome in
 * optional success and error variables. The success variable is set to "false" before anything
 * else and switched to "true" only after the write. An empty path or a failed write therefore
 * leaves it "false", and exceptions go to the engine's error handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.General
{
	public class WriteValueToFileAction : IWorkflowExtensionAction
	{
		private readonly IWorkflowEngine _engine;
		private readonly ILogger<WriteValueToFileAction> _logger;
		public IEnumerable<string> Parameters { get; } = new HashSet<string>
			{"value", "save_to_file", "is_append", "save_success_to", "report_error", "save_error_to", "encoding"};

		public WriteValueToFileAction(IWorkflowEngine engine, ILogger<WriteValueToFileAction> logger)
		{
			_engine = engine;
			_logger = logger;
		}

		public string Id
			=> ActionIds.WriteValueToFile.ToString();

		public string Category
			=> "General";

		public string Subject
			=> "Files and folders";

		public string Name
			=> "Write value to file";

		public string LicenseKey
			=> "General";

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string value = parameters.GetParameterResolved("value", false, string.Empty);
			string save_to_file = parameters.GetParameterResolved("save_to_file", false, string.Empty).Trim();
			bool is_append = _engine.BoolFromString(parameters.GetParameterResolved("is_append", false, "false"));
			string encoding = parameters.GetParameterResolved("encoding", false, string.Empty).Trim();
			string save_success_to = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
			bool report_error = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
			string save_error_to = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
			
			if (!string.IsNullOrEmpty(save_success_to))
				_engine.SetVariable(save_success_to, "false");
			
			// A blank target path ends the action silently, with no file written and no error
			// reported.
			if (string.IsNullOrEmpty(save_to_file))
				return;
			
			try
			{
				// find the encoding
				Encoding enc = Encoding.ASCII;
				// The encoding name is matched case-insensitively against the names the platform
				// lists, such as utf-8. An empty or unknown name keeps ASCII, which turns
				// characters outside ASCII into question marks.
				foreach (var ei in Encoding.GetEncodings())
				{
					if (ei.Name.Equals(encoding, StringComparison.InvariantCultureIgnoreCase))
					{
						enc = ei.GetEncoding();
						break;
					}
				}
				if (is_append)
				{
					// Appending creates the file if it is missing, but neither call creates
					// missing folders.
					File.AppendAllText(save_to_file, value, enc);
				}
				else
				{
					File.WriteAllText(save_to_file, value, enc);
				}
				if (!string.IsNullOrEmpty(save_success_to))
					_engine.SetVariable(save_success_to, "true");
			}
			catch (Exception e)
			{
				_engine.HandleError(action,
					save_success_to, save_error_to, report_error, string.Empty, string.Empty, e);
			}
		}
	}
}
