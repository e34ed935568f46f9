/*
 * Deletes one file, one folder with all its contents, or the files inside a folder that match a
 * pattern or regex. Execute parses the retry count and wait time, marks the success variable
 * "false", then takes the single-path branch when both filters are empty and the filtered branch
 * otherwise. Each delete runs in a loop that allows retries_max plus one attempts with a sleep
 * between them. Only the last failure goes to the engine's HandleError, which receives the
 * findings flag in place of the error flag.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Zalvavia.Workflow.Extension.General
{
	/// <summary>
	/// Delete file or folder
	/// </summary>
	public class DeleteFileOrFolderAction : IWorkflowExtensionAction
	{
		#region Init

		private readonly IWorkflowEngine _engine;
		private readonly ILogger<DeleteFileOrFolderAction> _logger;

		public IEnumerable<string> Parameters
		{ get; } = new HashSet<string> { "path", "file_pattern", "file_regex", "delete_recursively", "report_findings",
		"report_error", "save_success_to", "save_error_to", "retries_max", "retries_wait" };

		public DeleteFileOrFolderAction(IWorkflowEngine engine, ILogger<DeleteFileOrFolderAction> logger)
		{
			_engine = engine;
			_logger = logger;
		}
		#endregion

		public string Id { get => ActionIds.DeleteFileOrFolder.ToString(); }
		public string Category { get => "General"; }
		public string Subject { get => "Files and folders"; }
		public string Name { get => "Delete file or folder"; }
		public string LicenseKey { get => "General"; }

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string path = parameters.GetParameterResolved("path");
			string filePattern = parameters.GetParameterResolved("file_pattern", false, string.Empty);
			string fileRegex = parameters.GetParameterResolved("file_regex", false, string.Empty);
			bool deleteRecursively = _engine.BoolFromString(parameters.GetParameterResolved("delete_recursively", false, "false"));
			bool reportFindings = _engine.BoolFromString(parameters.GetParameterResolved("report_findings", false, "false"));
			bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
			string saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();
			string saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();

			string maxRetriesStr = parameters.GetParameterResolved("retries_max", false, "0").Trim();
			string waitTimeStr = parameters.GetParameterResolved("retries_wait", false, "1000").Trim();

			reportFindings = reportFindings || reportError; // report findings in case report error is configured.

			// Values that are not integers fall back to no retries and a 1000 ms wait; a negative
			// retries_max such as -1 fails the loop test at once, so no delete is tried.
			if (!int.TryParse(maxRetriesStr, out int maxRetries)) { maxRetries = 0; }
			if (!int.TryParse(waitTimeStr, out int waitTime)) { waitTime = 1000; }  // ms
																					// setting variables to false in the begining
			if (!string.IsNullOrEmpty(saveSuccessTo))
			{
				_engine.SetVariable(saveSuccessTo, "false");
			}

			if (string.IsNullOrEmpty(filePattern) && string.IsNullOrEmpty(fileRegex))
			{
				if (File.Exists(path))
				{
					while (maxRetries-- >= 0)
					{
						try
						{
							// On success the variable becomes "true" and the break below ends the
							// loop; the continue in the catch skips that break so another attempt
							// can follow.
							File.Delete(path);
							if (!string.IsNullOrEmpty(saveSuccessTo))
							{
								_engine.SetVariable(saveSuccessTo, "true");
							}
						}
						catch (Exception ex)
						{
							_logger.LogError(ex, "Error deleting file {0}", path);
							// The counter was already decremented, so it is below zero only after
							// the last attempt. Example: retries_max 1 gives two attempts, and the
							// first failure sees 0 here, waits and tries again.
							if (maxRetries < 0)
							{
								_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportFindings, string.Empty, path, ex);
							}
							else
							{
								Thread.Sleep(waitTime);
							}
							continue;
						}

						break;
					}
				}
				else if (Directory.Exists(path))
				{
					while (maxRetries-- >= 0)
					{
						try
						{
							// The folder is removed with everything in it whatever
							// delete_recursively says; that flag only matters in the filtered
							// branch.
							Directory.Delete(path, true);
							if (!string.IsNullOrEmpty(saveSuccessTo))
							{
								_engine.SetVariable(saveSuccessTo, "true");
							}
						}
						catch (Exception ex)
						{
							_logger.LogError(ex, "Error deleting folder {0}", path);

							if (maxRetries < 0)
							{
								_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportFindings, string.Empty, path, ex);
							}
							else
							{
								Thread.Sleep(waitTime);
							}
							continue;
						}
						break;
					}
				}
				else
				{
					// A path that is neither a file nor a folder is reported with no exception
					// attached.
					_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportFindings, string.Empty, "File system object does not exist:" + path, null);
				}
			}
			else // filter pattern provided --> delete only files which fulfill them
			{
				if (Directory.Exists(path))
				{
					// In the filtered branch success is set to "true" before any file is touched,
					// and an empty match list leaves it at "true".
					if (!string.IsNullOrEmpty(saveSuccessTo))
					{
						_engine.SetVariable(saveSuccessTo, "true");
					}
					foreach (string file in Common.IO.EnumerateFiles(path, filePattern, (deleteRecursively ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly), fileRegex, _logger))
					{
						// Each file gets its own copy of the retry budget, so failures on one file
						// don't use up attempts for the next.
						int retries = maxRetries;
						while (retries-- >= 0)
						{
							try
							{
								// A file already gone when its turn comes counts as deleted, and
								// the break ends its loop after the first successful try.
								if (File.Exists(file))
								{
									File.Delete(file);

								}
								break;
							}
							catch (Exception ex)
							{
								_logger.LogError(ex, "Cannot delete file {0}", file);
								// After the last failed attempt the error is handled with the
								// folder path, the while test then fails, and the next matched
								// file follows.
								if (retries < 0)
								{
									_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportFindings, string.Empty, path, ex);
								}
								else
								{
									Thread.Sleep(waitTime);
								}
							}
						}
					}
				}
				else
				{
					_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportFindings, string.Empty, "Directory does not exist:" + path, null);
				}
			}
		}
	}
}
