/*
 * Schedules batch validation jobs and caps how many run at once at the configured MaxParallel,
 * with each job run by a Runner that drives an external worker process. A job can be started
 * directly through StartJob, or queued with AddToMultiRun and then fed in by the background loop
 * of StartMultiRun, which retries each second while all slots are busy. Runners report back
 * through UpdateProgress, UpdateResults, SetReport and finally JobCompleted, which the controller
 * passes on to the presenter as row updates. Initialize must run first so that the config path and
 * the presenter are set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Zalvavia.eValidator.SharedLib.Utilities;
using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Configuration;
using Microsoft.Extensions.Logging;

namespace Zalvavia.eValidator.BatchProcessing.Model;

public class JobController
{
	/// <summary>
	/// Holds one Runner per job id from the moment StartJob accepts the job until JobCompleted or
	/// AbortJob removes it. Its count is what StartJob compares against MaxParallel.
	/// </summary>
	private readonly Dictionary<string, Runner> _threads = new Dictionary<string, Runner>(); //thread only
	/// <summary>
	/// StartJob takes this lock before _jobLock, and Runner.SetJobStatus takes it before calling
	/// UpdateResults, UpdateProgress or SetReport, which then take _jobLock. Both paths use the
	/// same order.
	/// </summary>
	internal object ControllerLock = new object(); //object to protect parallel thread access at the moment of starting threads
	/// <summary>
	/// Settings for jobs that are queued but not yet started, keyed by job id. The StartMultiRun
	/// loop drains it, and StopAll and AbortJob remove entries from it.
	/// </summary>
	private readonly Dictionary<string, Dictionary<string, string>> _multiRun = new Dictionary<string, Dictionary<string, string>>(); // thread only
	private readonly object _jobLock = new object();

	private int _maxJobs;
	/// <summary>
	/// This field is static, so every controller shares it. StartJob resets it from _threads.Count
	/// on each call.
	/// </summary>
	private static int _runningJobs;
	internal string ConfigFileOrFolder;
	private PMainForm _presenter;
	internal bool IsAbort;
	public string RunnerExecutablePath { get; set; }
	private readonly ILogger _logger;
	private readonly IUtility _utility;
	private readonly IEngineContainer _engine;

	public JobController(IEngineContainer engine, ILogger logger, IUtility utility)
	{
		_engine = engine;
		_logger = logger;
		_utility = utility;
	}

	public void Initialize(string configFileOrFolder, PMainForm presenter)
	{
		if (File.Exists(configFileOrFolder))
		{
			Path.GetDirectoryName(configFileOrFolder);
		}

		// Trailing separators are cut so that, for example, "C:\cfg\" becomes "C:\cfg" before
		// Runner.AddArguments passes it as /config.
		ConfigFileOrFolder = configFileOrFolder.TrimEnd(Path.DirectorySeparatorChar);
		_presenter = presenter;
	}

	public void AddToMultiRun(string jobId, Dictionary<string, string> jobSettings)
	{
		lock (_jobLock)
		{
			if (!_multiRun.ContainsKey(jobId))
			{
				_multiRun.Add(jobId, new Dictionary<string, string>());
			}

			// The settings merge into any entry already queued for this job. A key that is already
			// present makes Add throw, which leaves the keys before it added.
			foreach (var (key, value) in jobSettings)
			{
				_multiRun[jobId].Add(key, value);
			}
		}
	}

	public void StartMultiRun()
	{
		IsAbort = false;

#pragma warning disable MA0134
		// The loop works on one queued job per pass. It retries StartJob once a second until the
		// job is accepted or throws, then removes it. The loop ends when the queue is empty or
		// IsAbort is set.
		ThreadPool.QueueUserWorkItem(e =>
		{
			var keys = new List<string>();
			var isFinish = false;
			while (!isFinish && !IsAbort)
			{
				keys.Clear();
				lock (_jobLock)
				{
					keys.AddRange(_multiRun.Keys);
				}
				if (keys.Count <= 0)
				{
					isFinish = true;
					lock (_jobLock)
					{
						_multiRun.Clear();
					}
				}
				else
				{
					var isAdded = false;
					while (!isAdded && !IsAbort)
					{
						try
						{
							Dictionary<string, string> queuedSettings;
							lock (_jobLock)
							{
								queuedSettings = _multiRun[keys[0]];
							}

							// ReSharper disable once AccessToModifiedClosure - Intended
							isAdded = StartJob(keys[0], queuedSettings);
						}
						catch
						{
							// An exception counts as added, so the job is dropped from the queue
							// instead of being retried forever. This also covers a key that
							// AbortJob removed between the snapshot and this lookup.
							isAdded = true;
						}

						if (!isAdded)
						{
							Thread.Sleep(1000);
						}
						else
						{
							lock (_jobLock)
							{
								_multiRun.Remove(keys[0]);
							}
						}
					}
				}
			}
		});
#pragma warning restore MA0134
	}

	/// <summary>
	/// The queue is cleared before IsAbort is set and before each running job is aborted. Each
	/// abort blocks until its worker process has exited.
	/// </summary>
	public void StopAll()
	{
		List<string> keys;
		lock (_jobLock)
		{
			_multiRun.Clear();
			keys = _threads.Keys.ToList();
		}

		IsAbort = true;
		foreach (var key in keys)
		{
			AbortJob(key);
		}

		_runningJobs = 0;
	}

	public bool IsMultiRun()
	{
		return _multiRun.Count > 0;
	}

	/// <summary>
	/// Returns false only when all MaxParallel slots are taken or the id is empty. Otherwise it
	/// returns true, including when the job is already running or when starting it threw. For
	/// example, with MaxParallel 2 and two runners present, the caller gets false and should retry.
	/// </summary>
	public bool StartJob(string jobId, Dictionary<string, string> jobSettings)
	{
		lock (ControllerLock)
		lock (_jobLock)
		{
			_maxJobs = _utility.Configuration.MaxParallel;

			_runningJobs = _threads.Count;

			if (_runningJobs >= _maxJobs)
			{
				return false;
			}

			try
			{
				if (string.IsNullOrEmpty(jobId))
				{
					return false;
				}

				try
				{
					var runner = new Runner(this, _engine, _logger, RunnerExecutablePath);

					// TryAdd fails when the id already has a runner. In that case nothing new
					// starts, and the method still returns true.
					if (_threads.TryAdd(jobId, runner))
					{
						// RunJob only queues the work on the thread pool, so both locks are held
						// just while the job is registered. If it throws, the entry is removed
						// again.
						runner.RunJob(jobId, jobSettings);
						_runningJobs++;
					}
				}
				catch (Exception ex)
				{
					_threads.Remove(jobId);
					_logger.LogError(ex, ex.Message);
				}
			}
			catch (Exception ex)
			{
				_threads.Remove(jobId);
				_logger.LogError(ex, ex.Message);
			}
		}

		return true;
	}

	/// <summary>
	/// Runner calls this from its worker thread once the process has ended or failed to start. It
	/// frees the slot and writes the final text into the row's Progress/Result cell.
	/// </summary>
	public void JobCompleted(IEngineContainer engine, string jobId, bool isAborted, bool isLicenseProblem, string error)
	{
		lock (_jobLock)
		{
			// The check keeps _runningJobs from being decremented a second time for a job that
			// AbortJob has already removed.
			if (_threads.ContainsKey(jobId))
			{
				_threads.Remove(jobId);
				_runningJobs--;
			}

			if (isLicenseProblem)
			{
				_presenter?.UpdateJobRow(jobId, "Progress/Result",
					engine.Localization.GetWithDefault("i18n_batch_license_problem", "Not licensed"));
			}

			// A non-empty error replaces the Completed or Aborted text in the Progress/Result
			// cell.
			if (!string.IsNullOrEmpty(error))
			{
				_presenter?.UpdateJobRow(jobId, "Progress/Result", error);
			}
			else
			{
				_presenter?.UpdateJobRow(jobId, "Progress/Result",
					isAborted
						? engine.Localization.GetWithDefault("i18n_batch_aborted", "Aborted")
						: engine.Localization.GetWithDefault("i18n_batch_completed", "Completed"));
			}

			_presenter?.JobCompleted(jobId);
		}
	}

	/// <summary>
	/// For a running job, this calls Runner.AbortJob, which waits for the process to exit. For a
	/// job that is only queued, no runner will ever call JobCompleted, so the row is marked aborted
	/// and completed here.
	/// </summary>
	public void AbortJob(string jobId)
	{
		lock (_jobLock)
		{
			if (_threads.TryGetValue(jobId, out Runner runner))
			{
				try
				{
					runner.AbortJob(null, Environment.UserName);
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "Error aborting job {0}", jobId);
				}

				_runningJobs--;
				_threads.Remove(jobId);
				_multiRun.Remove(jobId);
			}
			else if (_multiRun.ContainsKey(jobId))
			{
				_multiRun.Remove(jobId);
				_presenter?.UpdateJobRow(jobId, "Progress/Result", _engine.Localization.GetWithDefault("i18n_batch_aborted", "Aborted"));
				_presenter?.JobCompleted(jobId);
			}
		}
	}

	public void UpdateProgress(string jobId, string value)
	{
		lock (_jobLock)
		{
			_presenter?.UpdateJobRow(jobId, "Progress/Result", value);
		}
	}

	/// <summary>
	/// The value has the form "L10NResults:Errors:10;Warnings:12|#F00;#FA0|#0A0". It must contain
	/// at least one '|', and each result needs a ':', with names unique and no more results than
	/// colours. The optional third part replaces the default colour "#00AA00".
	/// </summary>
	public void UpdateResults(string jobId, string value)
	{
		lock (_jobLock)
		{
			value = value.Replace("L10NResults:", "");
			var parts = value.Split('|');
			// Both lists are reversed, so each result stays paired with the colour at its original
			// position.
			var results = parts[0].Split(';').Reverse().ToArray();
			var colors = parts[1].Split(';').Reverse().ToArray();
			var resultColor = "#00AA00";
			if (parts.Length > 2)
			{
				resultColor = parts[2];
			}

			var defaultColor = resultColor;
			var dict = new Dictionary<string, Tuple<string, string>>();
			var i = 0;
			foreach (var result in results)
			{
				dict.Add(result.Split(':')[0], new Tuple<string, string>(result.Split(':')[1], colors[i]));
				i++;
			}

			foreach (var (key, countAndColor) in dict)
			{
				_presenter?.UpdateJobRow(jobId, key, $"{key}:{countAndColor.Item1}", false);
				// The first non-zero count that is walked sets the row colour. After that the
				// colour no longer equals the default, so later counts keep it, unless that
				// count's colour is the default itself.
				if (!countAndColor.Item1.Equals("0") && resultColor.Equals(defaultColor))
				{
					resultColor = countAndColor.Item2;
				}
			}

			_presenter?.SetResultColor(jobId, resultColor);
		}
	}

	public bool IsJobRunning(string jobId = null)
	{
		lock (_jobLock)
		{
			// With no id, this reports whether any job is running or queued.
			if (string.IsNullOrEmpty(jobId))
			{
				return _runningJobs > 0 || _threads.Count > 0 || _multiRun.Count > 0;
			}

			return _threads.ContainsKey(jobId) || _multiRun.ContainsKey(jobId);
		}
	}

	public void SetReport(string jobId, string report)
	{
		lock (_jobLock)
		{
			_presenter?.SetReport(jobId, report);
		}
	}
}
