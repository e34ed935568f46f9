/*
 * Runs a single batch job as a JobWorkerConsole process. RunJob builds its command line from the
 * job settings, starts it on a thread-pool thread, and reads its standard output line by line.
 * Recognised lines are passed to the JobController as progress, results or report. Error lines are
 * kept for the final call to JobController.JobCompleted. AbortJob sets a flag that the read loop
 * checks, and arms a timer that kills the process after six seconds if the loop hasn't done so.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Text.RegularExpressions;
using Timer = System.Threading.Timer;
using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Configuration;
using Microsoft.Extensions.Logging;

namespace Zalvavia.eValidator.BatchProcessing.Model;

public class Runner
{
	/// <summary>
	/// These are the line prefixes the worker console writes to standard output, one message per
	/// line.
	/// </summary>
	private const string MSGTYPE_SUSPEND = "[*]";
	private const string MSGTYPE_ERROR = "Error:";
	private const string MSGTYPE_PROGRESS = "Progress:";
	private const string MSGTYPE_REPORT = "Report:";
	private const string MSGTYPE_REPORT_ZIP = "ReportZip:";
	private const string MSGTYPE_RESULT = "L10NResults:";
	private const string MSGTYPE_RESULT_STEP = "L10NStepResults:";
	private const string MSGTYPE_SEVERITY = "Severity:";
	private const string MSGTYPE_TRIGGERED_PROFILE_DESC = "TriggeredProfileDesc:";
	private const string MSGTYPE_TRIGGERED_PROFILE = "TriggeredProfile:";
	private const string MSGTYPE_SNAPSHOT = "Snapshot:";

	/// <summary>
	/// Set by AbortJob and checked by the read loop before it handles each line.
	/// </summary>
	private bool _abortValidation;
	private Process _validatorConsole;
	/// <summary>
	/// Becomes true once the process has been killed, either by the read loop or by the force-kill
	/// timer. It is passed to JobCompleted as the aborted flag.
	/// </summary>
	private bool _isAborted;
	private Timer _timerForceKilling;

	public string AbortValidationUser { get; set; }
	public int? AbortValidationUserId { get; set; }
	public Process TheProcess { get; set; }
	private readonly string _consolePath;
	private readonly JobController _controller;
	/// <summary>
	/// Holds the ids of processes this runner has started. An id is added after Start and removed
	/// after JobCompleted, under _myLock.
	/// </summary>
	private readonly List<int> _spawnedProcesses = [];
	private readonly object _myLock = new object();
	private readonly ILogger _logger;
	private readonly IEngineContainer _engine;

	public Runner(JobController controller, IEngineContainer engine, ILogger logger, string consolePath = null)
	{
		_controller = controller;
		_engine = engine;
		_logger = logger;
		_consolePath = consolePath;

		if (string.IsNullOrEmpty(_consolePath))
		{
			// The default is one folder above the executing assembly's folder. For example, an
			// assembly in C:\App\Batch gives C:\App\JobWorkerConsole\JobWorkerConsole.exe.
			_consolePath = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).Parent.FullName,
				"JobWorkerConsole", "JobWorkerConsole.exe");
		}
	}

	/// <summary>
	/// Returns at once. Every path of the work item ends with exactly one JobCompleted call, which
	/// is what frees the controller's slot.
	/// </summary>
	public void RunJob(string jobId, Dictionary<string, string> jobSettings)
	{
#pragma warning disable MA0134
		ThreadPool.QueueUserWorkItem(e =>
#pragma warning restore MA0134
		{
			var isLicenseProblem = false;
			var errorMsg = "";
			int processId;

			try
			{
				TheProcess = null;
				_validatorConsole = new Process
				{
					StartInfo =
					{
						FileName = _consolePath,
						RedirectStandardOutput = true,
						CreateNoWindow = true,
						UseShellExecute = false,
						ErrorDialog = false,
						StandardOutputEncoding = System.Text.Encoding.UTF8
					}
				};

				AddArguments(_validatorConsole.StartInfo.ArgumentList, jobId, jobSettings);
				TheProcess = _validatorConsole;
				_abortValidation = false;

				_validatorConsole.Start();
				processId = _validatorConsole.Id;

				try
				{
					lock (_myLock)
					{
						_spawnedProcesses.Add(processId);
					}
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, ex.Message);
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error starting JobWorkerConsole. {0}", _consolePath);
				// A failed start is reported as aborted, with the exception message as the error.
				_controller.JobCompleted(_engine, jobId, true, isLicenseProblem, ex.Message);
				return;
			}

			var line = _validatorConsole.StandardOutput.ReadLine();
			while (line != null)
			{
				// The abort flag is only seen when the next line arrives. If the console is
				// silent, ReadLine blocks until the force-kill timer ends the process, and then it
				// returns null.
				if (_abortValidation)
				{
					_isAborted = false; // is aborted set when program already exited abnormally....
					break;
				}

				SetJobStatus(jobId, line);
				if (line.StartsWith(MSGTYPE_ERROR))
				{
					// Six characters is the length of "Error:". A following '!' is also dropped,
					// so "Error:!Bad input" is kept as "Bad input".
					line = line[6..];
					if (line.Equals(_engine.Localization.Get("i18n_profile_not_licensed")))
					{
						isLicenseProblem = true;
					}
					else
					{
						errorMsg = line;
						if (errorMsg.StartsWith('!'))
						{
							errorMsg = errorMsg[1..];
						}
					}
				}

				// "***" marks the end of the job, so reading stops without waiting for the stream
				// to close.
				if (line.Equals("***"))
				{
					break;
				}

				line = _validatorConsole.StandardOutput.ReadLine();
			}

			// Check if validation is aborted
			if (_abortValidation && !_isAborted)
			{
				// Kills the process and disposes the timer so that it won't fire later against
				// this runner.
				try
				{
					try
					{
						_validatorConsole.Kill();
					}
					catch
					{
						// whatever...
					}

					TheProcess = null;
					_isAborted = true;
					_timerForceKilling?.Dispose();
				}
				catch
				{
					// do nothing
				}
			}
			else
			{
				// On a normal end, a non-zero exit code is logged and AbortValidationUser is set
				// to "[SYSTEM]", but _isAborted is left as it is.
				_validatorConsole.WaitForExit();
				if (_validatorConsole.ExitCode != 0)
				{
					_logger.LogError("JobWorkerConsole.exe has exited with code: {0}", _validatorConsole.ExitCode);
					AbortValidationUser = "[SYSTEM]";
				}
				else
				{
					_logger.LogInformation("JobWorkerConsole has exited");
				}
			}

			_controller.JobCompleted(_engine, jobId, _isAborted, isLicenseProblem, errorMsg);
			try
			{
				lock (_myLock)
				{
					_spawnedProcesses.Remove(processId);
				}
			}
			catch
			{
				// do nothing
			}
		});
	}

	/// <summary>
	/// The one-shot timer (period -1) is armed before the flag is set and before the blocking wait.
	/// Because of that order, the wait ends within about six seconds even if the console never
	/// writes another line.
	/// </summary>
	public void AbortJob(int? userId, string user)
	{
		AbortValidationUserId = userId;
		AbortValidationUser = user;

		_timerForceKilling = new Timer(_ =>
		{
			try
			{
				if (!_isAborted)
				{
					_validatorConsole?.Kill();
				}

				_isAborted = true;
			}
			catch
			{
				// do nothing
			}
		}, Guid.NewGuid(), 6000, -1);

		_abortValidation = true;
		_validatorConsole?.WaitForExit();
	}

	/// <summary>
	/// Runs under the controller's ControllerLock. Only result, progress and report lines reach the
	/// controller. The other known prefixes and any unknown line are ignored.
	/// </summary>
	internal void SetJobStatus(string jobId, string line)
	{
		lock (_controller.ControllerLock)
		{
			if (line.StartsWith(MSGTYPE_RESULT))
			{
				// Format: L10NResults:Errors:10;Warnings:12;Infos:0;Exceptions:0
				_controller.UpdateResults(jobId, line);
			}
			else if (line.StartsWith(MSGTYPE_RESULT_STEP))
			{
				return;
			}
			else if (line.StartsWith(MSGTYPE_PROGRESS))
			{
				// Replace removes every occurrence of the prefix in the line, not only the leading
				// one.
				line = line.Replace(MSGTYPE_PROGRESS, "");
				_controller.UpdateProgress(jobId, line);
			}
			else if (line.StartsWith(MSGTYPE_SNAPSHOT)) // SnapShot
			{
				return;
			}
			else if (line.StartsWith(MSGTYPE_REPORT)) // Report
			{
				// Report:[path]
				line = line.Replace(MSGTYPE_REPORT, "");
				_controller.SetReport(jobId, line);
			}
			else if (line.StartsWith(MSGTYPE_REPORT_ZIP)) // Zipped Reports
			{
				return;
			}
			else if (line.StartsWith(MSGTYPE_ERROR))
			{
				return;
			}
			else if (line.StartsWith(MSGTYPE_TRIGGERED_PROFILE))
			{
				return;
			}
			else if (line.StartsWith(MSGTYPE_TRIGGERED_PROFILE_DESC))
			{
				return;
			}
		}
	}

	/// <summary>
	/// Each setting with a value and without a leading '_' becomes "/key:value". The keys _user,
	/// _jobid and grouped_* also feed the r_ arguments that follow. For example, {_user:u1, mode:x,
	/// note:""} yields "/mode:x" and "/r_user_name:u1", and leaves out note. Returns the arguments
	/// joined by spaces for logging.
	/// </summary>
	internal string AddArguments(Collection<string> arguments, string jobId, Dictionary<string, string> jobSettings)
	{
		arguments.Add("/batch_mode");
		arguments.Add("/show_progress_info");

		// Add the actual user
		var user = "?";
		var groupedChildAppNO = string.Empty;
		var groupedChildSeqNO = string.Empty;
		var groupedChildSID = string.Empty;

		foreach (var (key, value) in jobSettings)
		{
			if (key.Equals("_user"))
			{
				user = value;
			}

			if (key.Equals("_jobid"))
			{
				// A _jobid setting overrides the job id passed in.
				jobId = value;
			}

			if (key.Equals("grouped_app"))
			{
				groupedChildAppNO = value;
			}

			if (key.Equals("grouped_seq"))
			{
				groupedChildSeqNO = value;
			}

			if (key.Equals("grouped_sid"))
			{
				groupedChildSID = value;
			}

			if (key.StartsWith('_') || string.IsNullOrEmpty(value))
			{
				continue;
			}

			arguments.Add("/" + key + ":" + value);
		}

		arguments.Add("/config:" + _controller.ConfigFileOrFolder);
		arguments.Add("/r_user_name:" + user);
		if (!string.IsNullOrEmpty(jobId))
		{
			arguments.Add("/r_job_id:" + jobId);
		}

		if (!string.IsNullOrEmpty(groupedChildAppNO))
		{
			arguments.Add("/r_grouped_child_application_number:" + groupedChildAppNO);
		}

		if (!string.IsNullOrEmpty(groupedChildSeqNO))
		{
			arguments.Add("/r_grouped_child_sequence_number:" + groupedChildSeqNO);
		}

		if (!string.IsNullOrEmpty(groupedChildSID))
		{
			arguments.Add("/r_grouped_child_submission_id:" + groupedChildSID);
		}

		// The bool is formatted as True or False after a space. When logging is on, a second
		// /log_enabled argument carries the log file path.
		arguments.Add($"/log_enabled: {_engine.Configuration.LogEnabled}");
		if (_engine.Configuration.LogEnabled)
		{
			arguments.Add("/log_enabled: " + _engine.Configuration.LogFilePath);
		}

		var extraConsoleParams = _engine.Configuration.Get("jobhandler_svc_console_params", string.Empty);
		// The configured extra console parameters are split at spaces outside double quotes, as a
		// command line is, and added as separate arguments without the quotes, none when not set.
		foreach (Match consoleParam in Regex.Matches(extraConsoleParams, "(?:\"[^\"]*\"|[^\\s\"])+"))
		{
			// For example, the setting -a "b c" gives two arguments, -a and b c.
			arguments.Add(consoleParam.Value.Replace("\"", string.Empty));
		}

		// ArgumentList still hands each item to the process separately. This joined copy, which
		// doesn't quote items that contain spaces, is used only for the log and the return value.
		var argumentsString = string.Join(' ', arguments);

		_logger.LogInformation(argumentsString);

		return argumentsString;
	}
}
