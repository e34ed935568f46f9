/*
 * Finds processes by numeric ID or, when no ID is given, by name, and then kills them, waits for
 * them to exit, or reports "running" or "exited" into a workflow variable. Parameters are resolved
 * from the action's parameter set. Results and error messages go back through the engine's
 * SetVariable. Lookup failures are swallowed, so a process that cannot be found ends the action
 * with no further output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Processes;

public class CheckProcessAction : IWorkflowExtensionAction
{
	private readonly IWorkflowEngine _engine;
	private readonly ILogger<CheckProcessAction> _logger;

	/// <summary>
	/// A HashSet, so each parameter name the engine may supply appears only once.
	/// </summary>
	public IEnumerable<string> Parameters { get; } = new HashSet<string>
	{
		ParameterNames.ProcessId,
		ParameterNames.ProcessName,
		ParameterNames.SaveStatusTo,
		ParameterNames.ProcessAction,
		ParameterNames.SaveErrorTo
	};

	public CheckProcessAction(IWorkflowEngine engine, ILogger<CheckProcessAction> logger)
	{
		_engine = engine;
		_logger = logger;
	}

	public string Id => ActionIds.CheckProcess.ToString();
	public string Category => MetaDataConstants.Category;
	public string Subject => MetaDataConstants.SubjectWindowsProcesses;
	public string Name => "Check Windows Process";
	public string LicenseKey => "General";

	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		var processId = parameters.GetParameterResolved(ParameterNames.ProcessId);
		var processName = parameters.GetParameterResolved(ParameterNames.ProcessName);
		var saveStatusTo = parameters.GetParameterResolved(ParameterNames.SaveStatusTo);
		var processAction = parameters.GetParameterResolved(ParameterNames.ProcessAction);
		var saveErrorTo = parameters.GetParameterResolved(ParameterNames.SaveErrorTo);
		// The status variable is cleared first, so a lookup that finds nothing leaves it empty
		// instead of holding an earlier value.
		if (!string.IsNullOrEmpty(saveStatusTo))
		{
			_engine.SetVariable(saveStatusTo, "");
		}

		// pid stays -1 when process_id is empty, which sends the lookup to the name branch; values
		// such as "0" or "-5" parse but fail the pid > 0 test, so they also fall back to the name
		// lookup.
		var pid = -1;
		if (!string.IsNullOrEmpty(processId) && !int.TryParse(processId, out pid))
		{
			_logger.LogError("The process_id must be an integer!");
			if (!string.IsNullOrEmpty(saveErrorTo))
			{
				_engine.SetVariable(saveErrorTo, "The process_id must be an integer!");
			}

			return;
		}

		var processes = new List<Process>();
		if (pid > 0)
		{
			try
			{
				processes.Add(Process.GetProcessById(pid));
			}
			catch
			{
			}
		}
		else
		{
			try
			{
				processes.AddRange(Process.GetProcessesByName(processName));
			}
			catch
			{
			}
		}

		if (processes.Count == 0)
		{
			return;
		}

		// When process_action is set, no status is written; "kill" and "wait" are matched
		// case-sensitively and other values do nothing. Each error overwrites save_error_to, so
		// with several processes only the last message remains.
		foreach (var process in processes)
		{
			if (!string.IsNullOrEmpty(processAction))
			{
				if (processAction.Equals("kill"))
				{
					try
					{
						process.Kill();
						continue;
					}
					catch (Exception ex)
					{
						_logger.LogError(ex, "Could not kill {0} ({1})", process.ProcessName, process.Id);
						if (!string.IsNullOrEmpty(saveErrorTo))
						{
							_engine.SetVariable(saveErrorTo, ex.Message);
						}

						continue;
					}
				}

				if (processAction.Equals("wait"))
				{
					try
					{
						process.WaitForExit();
					}
					catch (Exception ex)
					{
						_logger.LogError(ex, "Could not wait for termination of {0} ({1})", process.ProcessName,
							process.Id);
						if (!string.IsNullOrEmpty(saveErrorTo))
						{
							_engine.SetVariable(saveErrorTo, ex.Message);
						}
					}
				}
			}
			else if (!string.IsNullOrEmpty(saveStatusTo))
			{
				// Each matched process overwrites the status, so when several processes match by
				// name the last one iterated decides the value.
				if (!process.HasExited)
				{
					_engine.SetVariable(saveStatusTo, "running");
				}
				else
				{
					_engine.SetVariable(saveStatusTo, "exited");
				}
			}
		}
	}
}
