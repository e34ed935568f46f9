/*
 * Runs a workflow profile, or a subset of it, on a BackgroundWorker thread and turns the engine's
 * progress events into p_progress_* variables. OnDoWork initializes the engine thread and calls
 * RunSubset when an argument dictionary is given, or RunValidation otherwise. It then reports 100%
 * unless the run was aborted or suspended, and finalizes the thread in every case. During a run,
 * ProgressMain and ProgressStep are subscribed to the engine's events; they pack their values into
 * an object array and call ReportProgress. OnProgressChanged unpacks that array and writes the
 * text and percentage variables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Engine {
    public class WorkflowBackgroundWorker : BackgroundWorker {
        private readonly ILogger<WorkflowBackgroundWorker> _logger;
        private readonly IEngineContainer _engine;

        /// <summary>
        /// Serializes ProgressMain and ProgressStep calls, which can arrive from several engine
        /// threads.
        /// </summary>
        private readonly Object _thisLock = new Object();

        /// <summary>
        /// Set from r_show_threads only in RunValidation; otherwise it keeps its earlier value.
        /// </summary>
        private bool _showThreadInfo;

        public WorkflowBackgroundWorker(IEngineContainer engine, ILogger<WorkflowBackgroundWorker> logger) {
            _engine = engine;
            _logger = logger;
            WorkerReportsProgress = true;
            ProgressChanged += OnProgressChanged;
        }

        /// <summary>
        /// Reports nothing once r_stop_progress_reporting is true or the engine is aborted. The
        /// array is ["main", itemGuid, progress, text, note], matching the indices
        /// OnProgressChanged reads.
        /// </summary>
        internal void ProgressMain(string itemGuid, double iOverallProgress, string text, string additionalNote) {
            lock (_thisLock) {
                if (_engine.GetVariable<bool>("r_stop_progress_reporting", false)) {
                    return;
                }

                if (_engine.IsAborted) {
                    return;
                }

                ReportProgress(0, new object[] {"main", itemGuid, iOverallProgress, text, additionalNote});
            }
        }

        internal void ProgressStep(double iStepProgress, string text, string additionalNote, double iProgressStepMax) {
            lock (_thisLock) {
                if (_engine.GetVariable<bool>("r_stop_progress_reporting", false)) {
                    return;
                }

                if (_engine.IsAborted) {
                    return;
                }

                if (_showThreadInfo) {
                    // The step array layout is ["step", progress, text, note, max]. With thread
                    // info on, the text gains a prefix such as "[Threads: 4] ".
                    ReportProgress(0, new object[] {"step", iStepProgress, "[Threads: " + _engine.ThreadManager.ThreadCount + "] " + text, additionalNote, iProgressStepMax});
                } else {
                    ReportProgress(0, new object[] {"step", iStepProgress, text, additionalNote, iProgressStepMax});
                }
            }
        }

        /// <summary>
        /// Any payload whose tag is not "main" is read as a step. The note is joined with a
        /// semicolon, so "Copying" and "a.txt" give "Copying;a.txt". Cast or engine errors are
        /// swallowed, and that report is dropped.
        /// </summary>
        private void OnProgressChanged(object sender, ProgressChangedEventArgs e) {
            try {
                if (e.UserState == null) {
                    return;
                }

                object[] obj = (object[]) e.UserState;
                if (((string) obj[0]).Equals("main")) {
                    double progress = (double) obj[2];
                    string text = (string) obj[3];
                    string additionalNote = (string) obj[4];
                    if (!string.IsNullOrEmpty(additionalNote)) {
                        text = text + ";" + additionalNote;
                    }

                    _engine.SetVariable("p_progress_main_percentage", progress);
                    _engine.SetVariable("p_progress_main_text", text);
                } else {
                    double progressStep = (double) obj[1];
                    string text = (string) obj[2];
                    string additionalNote = (string) obj[3];
                    if (!string.IsNullOrEmpty(additionalNote)) {
                        text = text + ";" + additionalNote;
                    }

                    _engine.SetVariable("p_progress_step_percentage", progressStep);
                    _engine.SetVariable("p_progress_step_text", text);
                }
            } catch {
                // ignored
            }
        }

        public void Abort() {
            _engine.Abort(true);
            _logger.LogInformation("Aborted");
        }

        protected override void OnDoWork(DoWorkEventArgs e) {
            _engine.InitializeThread(null, e.Argument);
            try {
                if (e.Argument != null) {
                    // A non-null argument must be a dictionary with a bool "runSelectedOnly"
                    // entry; RunSubset also reads its "item" entry.
                    if ((bool) ((Dictionary<string, object>) e.Argument)["runSelectedOnly"]) {
                        RunSubset(true, e);
                    } else {
                        RunSubset(false, e);
                    }
                } else {
                    RunValidation(null);
                }

                IEngineContainer container = _engine;
                // The final 100% reports are sent only when the run was neither aborted nor
                // suspended.
                if (container is not null && !container.IsAborted && !container.IsSuspended) {
                    ProgressStep(100, string.Empty, string.Empty, 100);
                    ProgressMain(string.Empty, 100, string.Empty, string.Empty);
                }
            } finally {
                // Runs even when RunSubset throws, so the thread set up by InitializeThread is
                // always finalized.
                _engine.FinalizeThread(null, e.Argument);
            }
        }

        /// <summary>
        /// Errors from the profile run or from report saving are logged and not rethrown. Handlers
        /// are removed in finally, so repeated runs do not stack subscriptions.
        /// </summary>
        internal void RunValidation(DoWorkEventArgs eva) {
            _engine.ProgressMain += ProgressMain;
            _engine.ProgressStep += ProgressStep;

            _showThreadInfo = _engine.GetVariable<bool>("r_show_threads", false);

            try {
                _engine.RunProfile();

                // A suspended run skips saving. Otherwise step progress is set to -1 and main
                // progress to 99 while report files are compiled.
                if (!_engine.IsSuspended) {
                    ProgressStep(-1, string.Empty, string.Empty, -1);
                    ProgressMain(string.Empty, 99, _engine.Localization.Get("i18n_progress_compiling_report_files", null), string.Empty);
                    _engine.Reporting.Save();
                }
            } catch (Exception e) {
                _logger.LogError(e, "Error in RunValidation (BackgroundWorker)");
            } finally {
                _engine.ProgressMain -= ProgressMain;
                _engine.ProgressStep -= ProgressStep;
            }
        }

        /// <summary>
        /// Every argument entry, including runSelectedOnly and item, is copied into the ModParams
        /// passed to the engine. Exceptions from the engine are not caught here; they leave
        /// OnDoWork after the handlers are removed.
        /// </summary>
        internal void RunSubset(bool runSelectedOnly, DoWorkEventArgs eva) {
            Dictionary<string, object> args = eva.Argument as Dictionary<string, object>;
            ModParams modParams = new ModParams(_engine);
            foreach (KeyValuePair<string, object> entry in args) {
                modParams[entry.Key] = entry.Value;
            }

            _engine.ProgressMain += ProgressMain;
            _engine.ProgressStep += ProgressStep;

            try {
                _engine.RunSubset(runSelectedOnly, args["item"].ToString(), modParams, null);
            } finally {
                _engine.ProgressMain -= ProgressMain;
                _engine.ProgressStep -= ProgressStep;
            }
        }
    }
}
