/*
 * Starts an external program from workflow parameters, optionally as another user, and can wait
 * for it with a timeout. A ProcessStartInfo is built from the resolved values. After Start,
 * thread-pool work items read stderr into save_error_to, and read stdout into either a variable or
 * a file. Meanwhile the calling thread polls until the stdout reader has begun. Timeout, read and
 * start failures are appended to or written into the same error variable. The process ID is stored
 * last, when requested.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Processes;

public class StartProcessAction : IWorkflowExtensionAction
{
	private readonly IWorkflowEngine _engine;
	private readonly ILogger<StartProcessAction> _logger;

	public IEnumerable<string> Parameters { get; } = new HashSet<string>
	{
		ParameterNames.FilePath,
		ParameterNames.WorkingDirectory,
		ParameterNames.UseShellExecute,
		ParameterNames.Arguments,
		ParameterNames.WaitForCompletion,
		ParameterNames.WaitForCompletionTimeout,
		ParameterNames.WindowStyle,
		ParameterNames.UserName,
		ParameterNames.UserPassword,
		ParameterNames.UserDomain,
		ParameterNames.Verb,
		ParameterNames.RedirectOutputToFile,
		ParameterNames.SaveProcessIdTo,
		ParameterNames.SaveErrorTo,
		ParameterNames.SaveOutputToVar,
		ParameterNames.KillProcessAfterTimeout,
		ParameterNames.SaveOutputToVarLineSeparator
	};

	public StartProcessAction(IWorkflowEngine engine, ILogger<StartProcessAction> logger)
	{
		_engine = engine;
		_logger = logger;
	}

	public string Id => ActionIds.StartProcess.ToString();
	public string Category => MetaDataConstants.Category;
	public string Subject => MetaDataConstants.SubjectWindowsProcesses;
	public string Name => "Start Windows Process";
	public string LicenseKey => "General";

	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		var filePath = parameters.GetParameterResolved(ParameterNames.FilePath);
		var workingDirectory = parameters.GetParameterResolved(ParameterNames.WorkingDirectory);
		var useShellExecute = _engine.BoolFromString(
			parameters.GetParameterResolved(ParameterNames.UseShellExecute));
		// Unlike the other parameters, the arguments are resolved through
		// GetParamResolvedWithPasswords with the engine.
		var arguments = parameters.GetParamResolvedWithPasswords(_engine, ParameterNames.Arguments);
		var waitForCompletion =
			_engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.WaitForCompletion));
		var waitForCompletionTimeoutStr =
			parameters.GetParameterResolved(ParameterNames.WaitForCompletionTimeout, false, "-1");
		var killProcessAfterTimeout =
			_engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.KillProcessAfterTimeout));
		var windowStyle = parameters.GetParameterResolved(ParameterNames.WindowStyle, false, "hidden");
		var username = parameters.GetParameterResolved(ParameterNames.UserName);
		var password = parameters.GetParameterResolved(ParameterNames.UserPassword);
		var domain = parameters.GetParameterResolved(ParameterNames.UserDomain);
		var verb = parameters.GetParameterResolved(ParameterNames.Verb);
		var redirectOutput = parameters.GetParameterResolved(ParameterNames.RedirectOutputToFile);
		var saveProcessIdTo = parameters.GetParameterResolved(ParameterNames.SaveProcessIdTo);
		var showDecryptedInLog =
			_engine.BoolFromString(
				parameters.GetParameterResolved(ParameterNames.ShowDecryptedPasswordInLog, false, "false"));
		// Both variable names are trimmed, so a value of only spaces counts as empty and turns off
		// stderr or stdout capture.
		var saveErrorTo = parameters.GetParameterResolved(ParameterNames.SaveErrorTo).Trim();
		var saveResultTo = parameters.GetParameterResolved(ParameterNames.SaveOutputToVar).Trim();
		var saveResultToSeparator = parameters.GetParameterResolved(ParameterNames.SaveOutputToVarLineSeparator);

		// A timeout such as "abc" falls back to -1, which WaitForExit treats as an unlimited wait;
		// "5000" waits five seconds.
		if (!int.TryParse(waitForCompletionTimeoutStr, out var waitForCompletionTimeout))
		{
			waitForCompletionTimeout = -1;
		}

		// This TryParse overload is case-sensitive, so "Minimized" parses but lowercase input,
		// including the default "hidden", fails and ends up as Hidden.
		if (!Enum.TryParse(windowStyle, out ProcessWindowStyle windowStyleEnum))
		{
			windowStyleEnum = ProcessWindowStyle.Hidden;
		}

		var process = new Process();
		var startInfo = new ProcessStartInfo
		{
			WorkingDirectory = workingDirectory,
			FileName = filePath,
			Arguments = arguments,
			WindowStyle = windowStyleEnum,
			CreateNoWindow = windowStyleEnum.Equals(ProcessWindowStyle.Hidden),
			UseShellExecute = useShellExecute,
			RedirectStandardOutput = !string.IsNullOrEmpty(saveResultTo) ||
									 !string.IsNullOrEmpty(redirectOutput) &&
									 Directory.Exists(Path.GetDirectoryName(redirectOutput)),
			RedirectStandardError = !string.IsNullOrEmpty(saveErrorTo)
		};

		if (!string.IsNullOrEmpty(verb))
		{
			startInfo.Verb = verb;
		}

		// Credentials are applied only when a user name is given; password and domain are set only
		// on Windows, where those ProcessStartInfo properties are supported.
		if (!string.IsNullOrEmpty(username))
		{
			startInfo.UserName = username;
			if (OperatingSystem.IsWindows())
			{
				// The engine decrypts the stored password before it is copied into a SecureString.
				startInfo.Password = Helper.StringToSecureString(_engine.Decrypt(password));
				if (showDecryptedInLog)
				{
					_logger.LogInformation("Decrypted:{0}", _engine.Decrypt(password));
				}

				if (!string.IsNullOrEmpty(domain))
				{
					startInfo.Domain = domain;
				}
			}
		}

		process.StartInfo = startInfo;

		try
		{
			var output = "";
			// The flag is true unless a stdout reader is queued; the loop below blocks the calling
			// thread until that reader has started.
			var isThreadStarted = true;
			var error = "";
			process.Start();
			// Each stderr line is appended with no separator, the whole text is rewritten to
			// save_error_to, and the line is logged as an error.
			if (!string.IsNullOrEmpty(saveErrorTo))
			{
				ThreadPool.QueueUserWorkItem(e =>
				{
					var line = process.StandardError.ReadLine();
					while (line != null)
					{
						error += line;
						_engine.SetVariable(saveErrorTo, error);
						_logger.LogError(line);
						line = process.StandardError.ReadLine();
					}
				});
			}

			if (process.StartInfo.RedirectStandardOutput)
			{
				isThreadStarted = false;
				ThreadPool.QueueUserWorkItem(e =>
				{
					try
					{
						isThreadStarted = true;
						// Variable mode applies only when no output file is set; if a file is
						// given, lines go to the file and are kept only in the local output text.
						if (!string.IsNullOrEmpty(saveResultTo) && string.IsNullOrEmpty(redirectOutput))
						{
							var line = process.StandardOutput.ReadLine();
							while (line != null)
							{
								// Lines are joined with the separator: "a" and "b" with ";" give
								// "a;b". The variable name with "#" appended holds only the latest
								// line.
								output += string.IsNullOrEmpty(output) ? line : saveResultToSeparator + line;
								if (!string.IsNullOrEmpty(saveResultTo))
								{
									_engine.SetVariable(saveResultTo, output);
									_engine.SetVariable(saveResultTo + "#", line);
								}

								line = process.StandardOutput.ReadLine();
							}
						}
						else
						{
							if (Directory.Exists(Path.GetDirectoryName(redirectOutput)))
							{
								// An existing file is appended to, and every line is flushed so
								// the file grows while the process runs.
								using var sw = File.AppendText(redirectOutput);
								var line = process.StandardOutput.ReadLine();
								while (line != null)
								{
									if (!string.IsNullOrEmpty(saveResultTo))
									{
										output += line;
									}

									sw.WriteLine(line);
									sw.Flush();
									line = process.StandardOutput.ReadLine();
								}

								sw.Close();
							}
							else
							{
								// CreateText creates the file, or truncates it if it already
								// exists.
								using var sw = File.CreateText(redirectOutput);
								var line = process.StandardOutput.ReadLine();
								while (line != null)
								{
									if (!string.IsNullOrEmpty(saveResultTo))
									{
										output += line;
									}

									sw.WriteLine(line);
									sw.Flush();
									line = process.StandardOutput.ReadLine();
								}

								sw.Close();
							}
						}
					}
					catch (Exception ex)
					{
						// A read or file failure is added to the shared error text and published
						// to save_error_to.
						isThreadStarted = true;
						_logger.LogError(ex, "Error reading process output)!");
						error += (string.IsNullOrEmpty(error) ? "" : " ") +
								 "Error starting process (or reading its output)!" +
								 ex.Message;
						if (!string.IsNullOrEmpty(saveErrorTo))
						{
							_engine.SetVariable(saveErrorTo, error);
						}

						// Keep draining stdout so the child never blocks on a full pipe.
						try
						{
							process.StandardOutput.ReadToEnd();
						}
						catch (Exception drainEx)
						{
							_logger.LogError(drainEx, "Error draining process output.");
						}
					}
				});
			}

			while (!isThreadStarted)
			{
				//Wait until start of thread
				Thread.Sleep(100);
			}

			if (waitForCompletion)
			{
				// This returns when the process exits or the timeout expires; HasExited then tells
				// which happened.
				process.WaitForExit(waitForCompletionTimeout);
				if (!process.HasExited)
				{
					// Without kill_process_after_timeout the process keeps running; in both cases
					// the message is recorded, e.g. "Process did not exit in time. Timeout was
					// 5000 ms".
					if (killProcessAfterTimeout)
					{
						try
						{
							process.Kill();
						}
						catch (Exception ex)
						{
							_logger.LogError(ex, "Could not kill process.");
						}
					}

					error += (string.IsNullOrEmpty(error) ? "" : " ") + "Process did not exit in time. Timeout was " +
							 waitForCompletionTimeout + " ms";
					if (!string.IsNullOrEmpty(saveErrorTo))
					{
						_engine.SetVariable(saveErrorTo, error);
					}
				}
			}
		}
		catch (Exception ex)
		{
			// A failure to start, such as a missing executable, replaces save_error_to with the
			// exception message.
			_logger.LogError(ex, "Error starting process");
			if (!string.IsNullOrEmpty(saveErrorTo))
			{
				_engine.SetVariable(saveErrorTo, ex.Message);
			}
		}

		try
		{
			// process.Id throws when no process was started, and the empty catch then leaves
			// save_process_id_to unset.
			if (!string.IsNullOrEmpty(saveProcessIdTo))
			{
				_engine.SetVariable(saveProcessIdTo, process.Id.ToString());
			}
		}
		catch
		{
		}
	}
}
