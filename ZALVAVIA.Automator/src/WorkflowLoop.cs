/*
 * Runs a workflow loop. Run splits the ForEach setting into a parameter name and an expression. It
 * then either re-evaluates a [while] condition or walks the items that GetLoopEnumeration yields,
 * and on each pass runs the configured init activity with a fresh copy of the parameters.
 * RunLoopBody runs the loop's composite children for one item, skips the init activity, and moves
 * the p_profile_resume_at resume target forward as children complete. Run then polls every 100 ms
 * until both Counter and Completions reach the number of passes started, and sets IsCompleted. A
 * progress timer and the ProgressInfoItems dictionary share RuntimeData.Container.ThisLock with
 * RunLoopBody, so long-running activities are reported in turn; SaveToXml and LoadFromXml persist
 * the loop as a "loop" element.
 */
using ZALVAVIA.Automator.Contracts.Backbones;
using ZALVAVIA.Automator.Contracts.Testing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Common.Logging;
using System.Xml;
using ZALVAVIA.Automator.Globals;
using System.Threading;

namespace ZALVAVIA.Automator {
    [Serializable]
    public class WorkflowLoop : WorkflowCompositeItem {
        /// <summary>
        /// Progress timer for one Run. It is created after the early-exit checks and disposed in
        /// Run's finally block. It is marked NonSerialized because it only exists while a run is in
        /// progress.
        /// </summary>
        [NonSerialized]
        internal Timer TimerProgress = null;

        /// <summary>
        /// Activities currently running inside RunLoopBody, each under its own fresh Guid.
        /// RunLoopBody adds and removes entries while the timer callback reads them, so every
        /// access is wrapped in RuntimeData.Container.ThisLock.
        /// </summary>
        [NonSerialized]
        internal Dictionary<Guid, ProgressInfo> ProgressInfoItems = null;

        /// <summary>
        /// Identifier resolved through ProfileData.GetActivityEx into LoopInit, the activity run
        /// once per pass. It is persisted as the "initrule" attribute.
        /// </summary>
        public string InitActivity { get; set; }
        /// <summary>
        /// Loop definition in the form "name=expression", for example
        /// "File=[folder][toponly]C:\in[files]*.txt". The part before the first '=' becomes the
        /// loop parameter name, and the rest is the expression handed to GetLoopEnumeration or the
        /// [while] condition.
        /// </summary>
        public string ForEach { get; set; }
        /// <summary>
        /// Run overwrites this with the lowercased parameter name from ForEach on every pass.
        /// RunLoopBody uses it as the key to read the current item out of modParams.
        /// </summary>
        public string LoopParam { get; set; }
        private WorkflowActivity LoopInit { get; set; }
        /// <summary>
        /// Reset to 0 by Run. After enumeration, Run blocks until this reaches the number of passes
        /// it started. This file only resets and copies the value.
        /// </summary>
        internal int Counter { get; set; }
        /// <summary>
        /// Set by GetLoopEnumeration when enumeration starts, and read by GetLoopItemText to choose
        /// how an item becomes a label. Several prefixes share one value: for example
        /// [files_by_name_asc] is stored as [folder_by_name_asc].
        /// </summary>
        private string LoopItemType { get; set; }
        /// <summary>
        /// Label for the current item, for example "File.txt" or " Iteration 3" in [while] mode. It
        /// is appended to progress notes and log messages.
        /// </summary>
        private string LoopItemText { get; set; }

        /// <summary>
        /// The logger is created on first use rather than when the type is loaded.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowLoop>);
        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// Number of items the current expression produced. RunLoopBody uses it as the denominator
        /// of the progress fraction. It is only updated once GetLoopEnumeration's iterator has
        /// started.
        /// </summary>
        internal int EmumerationItemsTotal { get; set; }

        /// <summary>
        /// Starts the string settings empty rather than null, so that string calls on them, such as
        /// Replace and StartsWith, have a value to work on.
        /// </summary>
        public WorkflowLoop() {
            InitActivity = "";
            ForEach = "";
            LoopParam = "";
            LoopItemText = "";
            LoopItemType = "";
        }

        /// <summary>
        /// Copy constructor. It copies the loop settings and Counter and builds new copies of every
        /// child. LoopItemType, LoopItemText and the runtime-only fields are not copied.
        /// </summary>
        public WorkflowLoop(WorkflowLoop loop, bool resetParent = false) : base(loop) {
            InitActivity = loop.InitActivity;
            ForEach = loop.ForEach;
            LoopParam = loop.LoopParam;
            Counter = loop.Counter;

            // Children whose type is not a group, loop or activity are left out of the copy.
            foreach (WorkflowItem item in loop.Children) {
                WorkflowItem newItem = null;
                if (item is WorkflowGroup) {
                    // Nested groups and loops receive the same resetParent flag, so a deep copy
                    // can be re-parented at every level.
                    newItem = new WorkflowGroup(item as WorkflowGroup, resetParent);
                } else if (item is WorkflowLoop) {
                    newItem = new WorkflowLoop(item as WorkflowLoop, resetParent);
                }
                else if (item is WorkflowActivity) {
                    // Activities are copied without the flag; their Parent is only set by the
                    // check below.
                    newItem = new WorkflowActivity(item as WorkflowActivity);
                }
                if (newItem != null) {
                    Children.Add(newItem);
                    // When resetParent is false, the copies keep whatever Parent the copy
                    // constructors gave them.
                    if (resetParent) {
                        newItem.Parent = this;
                    }
                }
            }
        }

        #region < Run >
        /// <summary>
        /// Runs the whole loop. It prepares state, handles the resume snapshot, parses ForEach,
        /// drives the passes through LoopInit, waits for the work it started, then reports
        /// completion. The try/finally disposes the progress timer on every return path.
        /// </summary>
        internal void Run(Dictionary<string, ActionParam> modParams) {
            #region < #Logging >
            IsCompleted = false;
            try {
            // A nested loop inherits the profile and runtime data from its parent the first time
            // it runs.
            if (ProfileData == null && Parent != null) {
                    ProfileData = ((WorkflowItem)Parent).ProfileData;
                }
                if (RuntimeData == null && Parent != null) {
                    RuntimeData = ((WorkflowItem)Parent).RuntimeData;
                }
                // A breakpoint suspends the profile, and the suspended check just below then stops
                // this loop before it does any work.
                if (IsBreakPoint) {
                    ProfileData.IsSuspended = true;
                }
                // A disabled loop still calls CheckResumeStatus before returning.
                if (!IsEnabled) {
                    CheckResumeStatus();
                }
                if (!IsEnabled || ProfileData.IsSuspended) {
                    return;
                }

                // A loop with no children returns without running LoopInit and without marking
                // itself completed.
                if (Children == null || Children.Count == 0) {
                    return;
                }
                // Skipped and Completions are reset here so a rerun does not start from the
                // previous run's counts.
                Skipped = false;
                Completions = 0;

                // The dictionary is reused across runs but emptied, so stale entries from an
                // aborted run are not reported.
                if (ProgressInfoItems == null) {
                    ProgressInfoItems = new Dictionary<Guid, ProgressInfo>();
                }
                ProgressInfoItems.Clear();
                // The first callback fires after 3000 ms and then every 2000 ms on a thread-pool
                // thread.
                TimerProgress = new Timer(ProgressTimerCallback, null, 3000, 2000);
                ResetLoopCompletionStatus();

                #region < WBS >
                // When the WBS dependencies are not met, this loop and all of its descendants are
                // marked skipped, and nothing else runs.
                if (!CheckDependenciesOnWBS(this, modParams)) {
                    SetSkippedStatus(this);
                    return;
                }
                #endregion

                #region < # Handle resume anchors >
                // Snapshot handling is skipped once the resume target is "[End Workflow]", meaning
                // the workflow is being ended.
                if (!ProfileData.Get<string>("p_profile_resume_at", "").Equals("[End Workflow]")) {
                if (IsResumePoint) {
                    // Stores this loop's GUID as the resume target before the variables are saved,
                    // so the saved ProfileVariables.xml points back at this loop.
                    if (ProfileData.Settings.ContainsKey("p_profile_resume_at")) {
                            ProfileData.Settings["p_profile_resume_at"].Value = GUID;
                        } else {
                            // Creates the setting if the profile does not have it yet.
                            ProfileData.Settings.Add("p_profile_resume_at", new ProfileSetting(LicenseLevel.SingleUser, GUID));
                        }
                        RuntimeData.Set<bool>("r_is_configured_resumepoint", true);

                        #region < Save Snapshot >
                        // Runtime and profile variables are written next to the report, followed
                        // by a report snapshot.
                        RuntimeData.SaveVariables(Path.Combine(RuntimeData.Reporting.GetReportPath(), "RuntimeVariables.xml"));
                        ProfileData.SaveVariables(Path.Combine(RuntimeData.Reporting.GetReportPath(), "ProfileVariables.xml"));
                        RuntimeData.Reporting.SaveReportSnapshot("", true, false, false);
                        Logger.Info("Rule says: Snapshot taken (for resuming right here)");
                        #endregion

                        // < # Used for info message in pilot
                        ReportProgressMain("SnapshotInfo:" + GUID);

                        // The target is cleared after the snapshot, so the current run carries on
                        // normally instead of treating this loop as a pending resume.
                        ProfileData.Settings["p_profile_resume_at"].Value = "";
                    }
                }
                #endregion

                // Without an init activity there is nothing to drive the passes. The error is
                // logged and Run returns, with the finally block disposing the timer.
                LoopInit = ProfileData.GetActivityEx(InitActivity);
                if (LoopInit == null) {
                    Logger.Error(handler => handler("Error executing loop. Loopinit not found:{0}", InitActivity));
                    return;
                }

                // ForEach must contain '='; otherwise IndexOf returns -1 and Substring throws. For
                // "Item=[enum]a,b" this gives "item" and "[enum]a,b". The name is lowercased to
                // match the lowercased keys of the per-pass parameter copies.
                string providedLoopParam = ForEach.Substring(0, ForEach.IndexOf("=")).ToLower();
                string providedLoopExpression = ForEach.Substring(ForEach.IndexOf("=") + 1);
                // current counts passes started, including passes whose init threw. It becomes the
                // target for the two wait loops after enumeration.
                Counter = 0;
                int current = 0;
                ReportProgressMain();

                // Records this loop as the current group in the runtime data.
                RuntimeData.Set("r_progress_current_group_guid", GUID);

                #endregion

                // Set from LoopInit after each pass; when true, the loop finishes early and
                // returns.
                bool isExitPoint = false;

                #region < Enumeration goes here >
                // Any exception thrown here, including failures inside GetLoopEnumeration's
                // iterator such as a bad XPath or a missing folder, is logged. The loop and its
                // children are then marked skipped.
                try {
                // [while] mode: for example "[while]<condition>" repeats until EvaluateCondition
                // returns false, the profile is suspended, the workflow is ended, or the init
                // reports an exit.
                if (providedLoopExpression.StartsWith(@"[while]")) {
                        string whileCondition = providedLoopExpression.Replace(@"[while]", "");

                        while (true) {
                            // Checked before every pass, so ending the workflow stops the loop at
                            // the next pass boundary.
                            if (ProfileData.Get<string>("p_profile_resume_at", "").Equals("[End Workflow]")) {
                                break;
                            }

                            bool whileEvaluationResult = true;

                            string p_profile_resume_at = ProfileData.Get<string>("p_profile_resume_at", "");
                            string RUNTIME_M = RuntimeData.Get<string>("r_execution_mode");

                            // While a resume target is pending and the execution mode is not
                            // "running", the condition is not evaluated and counts as true. The
                            // pass therefore runs, and the resume point inside can be reached.
                            if (String.IsNullOrEmpty(p_profile_resume_at) || RUNTIME_M.Equals("running")) {
                                whileEvaluationResult = EvaluateCondition(whileCondition);
                            }

                            if (!whileEvaluationResult || ProfileData.IsSuspended) {
                                break;
                            }

                            // IsLoopInit marks the activity so RunLoopBody skips it among the
                            // children.
                            LoopInit.IsLoopInit = true;
                            LoopItemText = " Iteration " + current.ToString();
                            LoopParam = providedLoopParam;
                            // Each pass gets its own dictionary with new ActionParam objects and
                            // lowercased keys, so per-pass entries do not leak into the caller's
                            // modParams. If two keys differ only in case, the first one copied
                            // wins.
                            Dictionary<string, ActionParam> newParams = new Dictionary<string, ActionParam>();

                            if (modParams != null) {
                                foreach (KeyValuePair<string, ActionParam> kvp in modParams) {
                                    ActionParam param1 = new ActionParam();
                                    param1.Value = kvp.Value.Value;
                                    if (!newParams.ContainsKey(kvp.Key.ToLower())) {
                                        newParams.Add(kvp.Key.ToLower(), param1);
                                    }
                                }
                            }

                            // In [while] mode there is no item, so the loop parameter is an empty
                            // string.
                            ActionParam param = new ActionParam();
                            param.Value = "";
                            if (newParams.ContainsKey(providedLoopParam)) {
                                newParams[providedLoopParam] = param;
                            }
                            else {
                                newParams.Add(providedLoopParam, param);
                            }

                            // "#index" is the zero-based pass number: 0 on the first pass, 1 on
                            // the second, and so on.
                            ActionParam param3 = new ActionParam();
                            param3.Value = current;
                            if (newParams.ContainsKey("#index")) {
                                newParams["#index"] = param3;
                            }
                            else {
                                newParams.Add("#index", param3);
                            }

                            ActionParam param4 = new ActionParam();
                            param4.Value = LoopInit.Id;         // < Pass the Loop Init item Guid so that the loop can skip executing this same item for remaining items
                            if (newParams.ContainsKey("loopinitid")) {
                                newParams["loopinitid"] = param4;
                            }
                            else {
                                newParams.Add("loopinitid", param4);
                            }

                            // An exception from the init is logged with the item label, and the
                            // loop moves on to the next pass.
                            try {
                                LoopInit.Run(newParams, this);
                                // An exit only counts if the init was not skipped. IsLoopExit is
                                // cleared right away, so the next pass or run does not see a stale
                                // exit request.
                                isExitPoint = (LoopInit.IsExitPoint || LoopInit.IsLoopExit) && !LoopInit.Skipped;
                                LoopInit.IsLoopExit = false;
                            }
                            catch (Exception ex) {
                                Logger.Error(handler => handler("Error executing loop init for: {0}", LoopItemText), ex);
                            }

                            try {
                                current++;
                            }
                            catch {
                                current = 0;
                            }

                            // An early exit marks the loop completed and counts a progress anchor.
                            // It returns without the end-of-loop wait, so work already started is
                            // not waited for.
                            if (isExitPoint) {
                                // < End loop >
                                IsCompleted = true;

                                // Inside another loop, the report entry is not marked here; the
                                // item is flagged instead, so SetReportCompletionStatus on the
                                // enclosing loop can mark it later.
                                if (!IsLoopContext) {
                                    SetReportCompletionStatus(this);
                                    Logger.Info(handler => handler(" %%% Completed loop:{0}", Name));
                                }
                                else {
                                    IsExecutedAtLeastOnceWhenInLoop = true;
                                }


                                // Increments the profile-wide count of finished anchors, starting
                                // from 0 when the setting is missing.
                                int p_progress_anchors_completed = ProfileData.Get<int>("p_progress_anchors_completed", 0);
                                ProfileData.Set("p_progress_anchors_completed", p_progress_anchors_completed + 1);
                                return;
                            }
                        }
                    }
                    else {
                        // Enumeration mode: each yielded object becomes the value of the loop
                        // parameter for one pass. Because GetLoopEnumeration is an iterator, its
                        // parsing and file or XML loading only run when this foreach starts.
                        foreach (object loopItem in GetLoopEnumeration(providedLoopExpression)) {
                            if (ProfileData.Get<string>("p_profile_resume_at", "").Equals("[End Workflow]")) {
                                break;
                            }

                            // Built the same way as in [while] mode: lowercased keys and new
                            // ActionParam objects for every pass.
                            Dictionary<string, ActionParam> newParams = new Dictionary<string, ActionParam>();

                            if (modParams != null) {
                                foreach (KeyValuePair<string, ActionParam> kvp in modParams) {
                                    ActionParam param1 = new ActionParam();
                                    param1.Value = kvp.Value.Value;
                                    if (!newParams.ContainsKey(kvp.Key.ToLower())) {
                                        newParams.Add(kvp.Key.ToLower(), param1);
                                    }
                                }
                            }

                            // The item is passed as yielded: a string for text, file and folder
                            // sources, or an XmlNode for [xmlnode] sources.
                            ActionParam param = new ActionParam();
                            param.Value = loopItem;
                            if (newParams.ContainsKey(providedLoopParam)) {
                                newParams[providedLoopParam] = param;
                            }
                            else {
                                newParams.Add(providedLoopParam, param);
                            }

                            ActionParam param3 = new ActionParam();
                            param3.Value = current;
                            if (newParams.ContainsKey("#index")) {
                                newParams["#index"] = param3;
                            }
                            else {
                                newParams.Add("#index", param3);
                            }

                            ActionParam param4 = new ActionParam();
                            param4.Value = LoopInit.Id;         // < Pass the Loop Init item Guid so that the loop can skip executing this same item for remaining items
                            if (newParams.ContainsKey("loopinitid")) {
                                newParams["loopinitid"] = param4;
                            }
                            else {
                                newParams.Add("loopinitid", param4);
                            }

                            // The label is computed before the init runs, so log messages and
                            // RunLoopBody's progress notes show the current item.
                            LoopInit.IsLoopInit = true;
                            LoopItemText = GetLoopItemText(loopItem);
                            LoopParam = providedLoopParam;
                            try {
                                LoopInit.Run(newParams, this);
                                // Same exit rule as in [while] mode: the exit must come from an
                                // init that was not skipped.
                                isExitPoint = (LoopInit.IsExitPoint || LoopInit.IsLoopExit) && !LoopInit.Skipped;
                                LoopInit.IsLoopExit = false;
                            }
                            catch (Exception ex) {
                                Logger.Error(handler => handler("Error executing loop init for: {0}", LoopItemText), ex);
                            }

                            try {
                                current++;
                            }
                            catch {
                                current = 0;
                            }

                            // Early exit, handled the same way as in [while] mode.
                            if (isExitPoint) {
                                IsCompleted = true;

                                if (!IsLoopContext) {
                                    SetReportCompletionStatus(this);
                                    Logger.Info(handler => handler(" %%% Completed loop:{0}", Name));
                                }
                                else {
                                    IsExecutedAtLeastOnceWhenInLoop = true;
                                }

                                int p_progress_anchors_completed = ProfileData.Get<int>("p_progress_anchors_completed", 0);
                                ProfileData.Set("p_progress_anchors_completed", p_progress_anchors_completed + 1);
                                return;
                            }

                        }
                    }

                    #region < End Enumeration goes here >
                    // Reached when the items run out, the condition fails, or the workflow is
                    // ended.
                    LoopInit.IsCompleted = true;
                    #endregion
                }
                catch (Exception ex) {
                    // After a failure, this loop and its children are marked skipped, unless a
                    // resume target is pending (see SetSkippedStatus).
                    Logger.Error("Error compiling loop enumeration items", ex);
                    SetSkippedStatus(this);
                    return;
                }
                #endregion

                #region < End Waiting goes here >
                // Polls every 100 ms until Counter reaches the number of passes started, or the
                // profile is suspended. For example, with 3 items current is 3, and this waits for
                // Counter to reach 3.
                while (Counter < current && !ProfileData.IsSuspended) {
                    Thread.Sleep(100);
                }

                // Then waits until Completions reaches the same number. The check reads
                // Completions under ThisLock and sleeps outside the lock, so other threads can
                // update the count in the meantime.
                bool waiting = true;
                while (waiting) {
                    waiting = false;
                    lock (RuntimeData.Container.ThisLock) {
                        if (Completions < current && !ProfileData.IsSuspended) {
                            waiting = true;
                        }
                    }
                    if (waiting) {
                        Thread.Sleep(100);
                    }
                }
                #endregion

                // IsCompleted is set on every path that reaches this point, including when the
                // profile was suspended during the waits.
                IsCompleted = true;

                // The report entry is marked when the loop is not nested, when it is nested and
                // modParams is null, or when modParams has always_mark_loop_items_as_complete set
                // to a true value. Otherwise only the at-least-once flag is set.
                if (!IsLoopContext || (IsLoopContext && modParams == null || modParams.ContainsKey("always_mark_loop_items_as_complete") && Misc.BoolFromString(modParams["always_mark_loop_items_as_complete"].Value))) {
                    SetReportCompletionStatus(this);
                    Logger.Info(handler => handler(" %%% Completed loop:{0}", Name));
                } else {
                    IsExecutedAtLeastOnceWhenInLoop = true;
                }


                // Counts this loop as one finished progress anchor.
                int p_progressanchors_completed = ProfileData.Get<int>("p_progress_anchors_completed", 0);
                ProfileData.Set("p_progress_anchors_completed", p_progressanchors_completed + 1);

                #region < Info replay data >
                try {
                    // In editor debug mode, a replay marker carrying this loop's GUID is reported.
                    // Any error from this is ignored, so debug reporting cannot change the outcome
                    // of the loop.
                    if (RuntimeData.Get<bool>("r_editor_debug", false)) {
                        ReportProgressStep(this, -1, -1, "#DEBUG#" + GUID);
                    }
                }
                catch {
                }
                #endregion

            } finally {
                // Runs on every exit from Run, including the early returns; the null check covers
                // runs that return before any timer was created.
                TimerProgress?.Dispose();
            }
        }

        /// <summary>
        /// Turns the loop expression into a lazy sequence of items. The expression starts with a
        /// type prefix, for example [enum], [match], [xmlnode] or [folder_by_size_desc], followed
        /// by its arguments. Each branch records LoopItemType, and most also set
        /// EmumerationItemsTotal, before yielding. An expression with no known prefix yields
        /// nothing.
        /// </summary>
        private IEnumerable<object> GetLoopEnumeration(string loopExpression) {
            // Profile variables are substituted first, so any part of the expression can come from
            // a variable.
            loopExpression = ProfileData.ResolveVariables(loopExpression, false);
            Logger.Info(handler => handler("Loop foreach expression resolved:{0}", loopExpression));

            // "[enum]a,b,c" yields "a", "b" and "c", and the total is 3. An empty list still
            // yields one empty string, because splitting "" on ',' gives one element.
            if (loopExpression.StartsWith(@"[enum]")) {
                LoopItemType = @"[enum]";
                string enumPart = loopExpression.Replace(@"[enum]", "");
                EmumerationItemsTotal = enumPart.Split(',').Length;
                foreach (string item in enumPart.Split(',')) {
                    yield return item;
                }
            }
            else if (loopExpression.StartsWith(@"[match]")) {
                // The format is "[match]<regex>[string]<text>": the regex is applied to the text,
                // and each non-empty match becomes an item.
                LoopItemType = @"[match]";

                string matchPattern = loopExpression.Replace(@"[match]", "");
                // The pattern is everything before "[string]". For "[match]\d+[string]a1b22" the
                // pattern is "\d+", the text is "a1b22", and the items are "1" and "22".
                matchPattern = matchPattern.Substring(0, matchPattern.IndexOf("[string]"));

                Regex matchRegex = new Regex(matchPattern);

                string providedString = loopExpression.Replace(@"[match]", "");
                providedString = providedString.Replace(matchPattern, "");
                providedString = providedString.Replace(@"[string]", "");

                MatchCollection matchCollection = matchRegex.Matches(providedString);
                
                // The total counts every match, but empty matches are not yielded, so a pattern
                // that can match empty text produces a total larger than the number of passes.
                EmumerationItemsTotal = matchCollection.Count;
                foreach (Match item in matchCollection) {
                    if (!String.IsNullOrEmpty(item.Value)) {
                        yield return item.Value;
                    }
                }
            }
            else if (loopExpression.StartsWith(@"[xmlnode]")) {
                // The format is "[xmlnode]<source>[xpath]<xpath>", and each selected node is
                // yielded as an XmlNode. The +7 skips the length of "[xpath]".
                LoopItemType = @"[xmlnode]";
                string p_xmlnode_loop = loopExpression.Replace(@"[xmlnode]", "");
                string p_xpath_loop = p_xmlnode_loop.Substring(p_xmlnode_loop.IndexOf("[xpath]") + 7);
                p_xmlnode_loop = p_xmlnode_loop.Replace(@"[xpath]", "").Replace(p_xpath_loop, "");
                XmlDocument p_xpath_document = null;

                // A source starting with "r_" or "p_" names a runtime or profile variable that
                // holds XML text. A missing variable yields "", which LoadXml rejects.
                if (p_xmlnode_loop.StartsWith("r_")) {
                    string xmlstr = RuntimeData.Get<string>(p_xmlnode_loop, "");
                    p_xpath_document = new XmlDocument();
                    p_xpath_document.LoadXml(xmlstr);
                }
                else if (p_xmlnode_loop.StartsWith("p_")) {
                    string xmlstr = ProfileData.Get<string>(p_xmlnode_loop, "");
                    p_xpath_document = new XmlDocument();
                    p_xpath_document.LoadXml(xmlstr);
                }
                else if (p_xmlnode_loop.Length < 10) {
                    List<IdentifiedBackbone> backbonesFound = RuntimeData.Get<List<IdentifiedBackbone>>("r_backbones_found", null);
                    if (backbonesFound != null && !p_xmlnode_loop.Contains(">")) {
                        foreach (IdentifiedBackbone rec in backbonesFound) {
                            if (String.IsNullOrEmpty(rec.Sequence) && rec.Id.ToLower().StartsWith(p_xmlnode_loop)) {
                                p_xpath_document = XmlHelper.LoadXmlFile(rec.FileName, DtdProcessing.Parse);
                                break;
                            }
                        }
                        if (p_xpath_document == null) {
                            p_xpath_document = XmlHelper.LoadXmlFile(p_xmlnode_loop, DtdProcessing.Parse);
                        }
                    }
                }
                else {
                    // Any longer source is loaded as a file path, with DTD processing set to
                    // Parse.
                    p_xpath_document = XmlHelper.LoadXmlFile(p_xmlnode_loop, DtdProcessing.Parse);
                }
                // The namespace manager is filled from the document, so XPath expressions can use
                // the document's prefixes.
                var nsmgr = new XmlNamespaceManager(p_xpath_document.NameTable);
                XmlHelper.SetNamespaces(nsmgr, p_xpath_document);

                // SelectNodes runs twice: once for the total and once to iterate over the nodes.
                EmumerationItemsTotal = p_xpath_document.SelectNodes(p_xpath_loop, nsmgr).Count;
                foreach (XmlNode node in p_xpath_document.SelectNodes(p_xpath_loop, nsmgr)) {
                    yield return node;
                }
            }
            else if (loopExpression.StartsWith(@"[xmlnode_ignoredtd]")) {
                // Same as [xmlnode], but files are loaded with DtdProcessing.Ignore. This only
                // affects documents loaded from files; XML taken from variables goes through
                // LoadXml in both variants.
                LoopItemType = @"[xmlnode_ignoredtd]";
                string p_xmlnode_loop = loopExpression.Replace(@"[xmlnode_ignoredtd]", "");
                string p_xpath_loop = p_xmlnode_loop.Substring(p_xmlnode_loop.IndexOf("[xpath]") + 7);
                p_xmlnode_loop = p_xmlnode_loop.Replace(@"[xpath]", "").Replace(p_xpath_loop, "");
                XmlDocument p_xpath_document = null;

                if (p_xmlnode_loop.StartsWith("r_")) {
                    string xmlstr = RuntimeData.Get<string>(p_xmlnode_loop, "");
                    p_xpath_document = new XmlDocument();
                    p_xpath_document.LoadXml(xmlstr);
                }
                else if (p_xmlnode_loop.StartsWith("p_")) {
                    string xmlstr = ProfileData.Get<string>(p_xmlnode_loop, "");
                    p_xpath_document = new XmlDocument();
                    p_xpath_document.LoadXml(xmlstr);
                }
                else if (p_xmlnode_loop.Length < 10) {
                    List<IdentifiedBackbone> backbonesFound = RuntimeData.Get<List<IdentifiedBackbone>>("r_backbones_found", null);
                    if (backbonesFound != null && !p_xmlnode_loop.Contains(">")) {
                        foreach (IdentifiedBackbone rec in backbonesFound) {
                            if (String.IsNullOrEmpty(rec.Sequence) && rec.Id.ToLower().StartsWith(p_xmlnode_loop)) {
                                p_xpath_document = XmlHelper.LoadXmlFile(rec.FileName, DtdProcessing.Ignore);
                                break;
                            }
                        }
                        if (p_xpath_document == null) {
                            p_xpath_document = XmlHelper.LoadXmlFile(p_xmlnode_loop, DtdProcessing.Ignore);
                        }
                    }
                }
                else {
                    p_xpath_document = XmlHelper.LoadXmlFile(p_xmlnode_loop, DtdProcessing.Ignore);
                }
                var nsmgr = new XmlNamespaceManager(p_xpath_document.NameTable);
                XmlHelper.SetNamespaces(nsmgr, p_xpath_document);

                EmumerationItemsTotal = p_xpath_document.SelectNodes(p_xpath_loop, nsmgr).Count;
                foreach (XmlNode node in p_xpath_document.SelectNodes(p_xpath_loop, nsmgr)) {
                    yield return node;
                }
            }
            else if (loopExpression.StartsWith(@"[xmltext]")) {
                // Same source rules as [xmlnode], loaded with DTD Parse, but the InnerText of each
                // node is yielded instead of the node.
                LoopItemType = @"[xmltext]";
                string p_xmlnode_loop = loopExpression.Replace(@"[xmltext]", "");
                string p_xpath_loop = p_xmlnode_loop.Substring(p_xmlnode_loop.IndexOf("[xpath]") + 7);
                p_xmlnode_loop = p_xmlnode_loop.Replace(@"[xpath]", "").Replace(p_xpath_loop, "");
                XmlDocument p_xpath_document = null;

                if (p_xmlnode_loop.StartsWith("r_")) {
                    string xmlstr = RuntimeData.Get<string>(p_xmlnode_loop, "");
                    p_xpath_document = new XmlDocument();
                    p_xpath_document.LoadXml(xmlstr);
                }
                else if (p_xmlnode_loop.StartsWith("p_")) {
                    string xmlstr = ProfileData.Get<string>(p_xmlnode_loop, "");
                    p_xpath_document = new XmlDocument();
                    p_xpath_document.LoadXml(xmlstr);
                }
                else if (p_xmlnode_loop.Length < 10) {
                    List<IdentifiedBackbone> backbonesFound = RuntimeData.Get<List<IdentifiedBackbone>>("r_backbones_found", null);
                    if (backbonesFound != null && !p_xmlnode_loop.Contains(">")) {
                        foreach (IdentifiedBackbone rec in backbonesFound) {
                            if (String.IsNullOrEmpty(rec.Sequence) && rec.Id.ToLower().StartsWith(p_xmlnode_loop)) {
                                p_xpath_document = XmlHelper.LoadXmlFile(rec.FileName, DtdProcessing.Parse);
                                break;
                            }
                        }
                        if (p_xpath_document == null) {
                            p_xpath_document = XmlHelper.LoadXmlFile(p_xmlnode_loop, DtdProcessing.Parse);
                        }
                    }
                }
                else {
                    p_xpath_document = XmlHelper.LoadXmlFile(p_xmlnode_loop, DtdProcessing.Parse);
                }
                var nsmgr = new XmlNamespaceManager(p_xpath_document.NameTable);
                XmlHelper.SetNamespaces(nsmgr, p_xpath_document);

                EmumerationItemsTotal = p_xpath_document.SelectNodes(p_xpath_loop, nsmgr).Count;
                foreach (XmlNode node in p_xpath_document.SelectNodes(p_xpath_loop, nsmgr)) {
                    yield return node.InnerText;
                }
            }
            else if (loopExpression.StartsWith(@"[xmltext_ignoredtd]")) {
                // Text variant that loads files with DtdProcessing.Ignore.
                LoopItemType = @"[xmltext_ignoredtd]";
                string p_xmlnode_loop = loopExpression.Replace(@"[xmltext_ignoredtd]", "");
                string p_xpath_loop = p_xmlnode_loop.Substring(p_xmlnode_loop.IndexOf("[xpath]") + 7);
                p_xmlnode_loop = p_xmlnode_loop.Replace(@"[xpath]", "").Replace(p_xpath_loop, "");
                XmlDocument p_xpath_document = null;

                if (p_xmlnode_loop.StartsWith("r_")) {
                    string xmlstr = RuntimeData.Get<string>(p_xmlnode_loop, "");
                    p_xpath_document = new XmlDocument();
                    p_xpath_document.LoadXml(xmlstr);
                }
                else if (p_xmlnode_loop.StartsWith("p_")) {
                    string xmlstr = ProfileData.Get<string>(p_xmlnode_loop, "");
                    p_xpath_document = new XmlDocument();
                    p_xpath_document.LoadXml(xmlstr);
                }
                else if (p_xmlnode_loop.Length < 10) {
                    List<IdentifiedBackbone> backbonesFound = RuntimeData.Get<List<IdentifiedBackbone>>("r_backbones_found", null);
                    if (backbonesFound != null && !p_xmlnode_loop.Contains(">")) {
                        foreach (IdentifiedBackbone rec in backbonesFound) {
                            if (String.IsNullOrEmpty(rec.Sequence) && rec.Id.ToLower().StartsWith(p_xmlnode_loop)) {
                                p_xpath_document = XmlHelper.LoadXmlFile(rec.FileName, DtdProcessing.Ignore);
                                break;
                            }
                        }
                        if (p_xpath_document == null) {
                            p_xpath_document = XmlHelper.LoadXmlFile(p_xmlnode_loop, DtdProcessing.Ignore);
                        }
                    }
                }
                else {
                    p_xpath_document = XmlHelper.LoadXmlFile(p_xmlnode_loop, DtdProcessing.Ignore);
                }
                var nsmgr = new XmlNamespaceManager(p_xpath_document.NameTable);
                XmlHelper.SetNamespaces(nsmgr, p_xpath_document);

                EmumerationItemsTotal = p_xpath_document.SelectNodes(p_xpath_loop, nsmgr).Count;
                foreach (XmlNode node in p_xpath_document.SelectNodes(p_xpath_loop, nsmgr)) {
                    yield return node.InnerText;
                }
            }
            else if (loopExpression.StartsWith(@"[folder]")) {

                // The format is "[folder][toponly]<path>[files]<filter>". Without [toponly],
                // subdirectories are searched too. The files are yielded in the order
                // IO.EnumerateFiles returns them.
                LoopItemType = @"[folder]";
                string folderpath = loopExpression.Replace(@"[folder]", "");
                bool topOnly = false;

                if (folderpath.StartsWith(@"[toponly]")) {
                    topOnly = true;
                    folderpath = folderpath.Replace(@"[toponly]", "");
                }

                // The text after "[files]" becomes the filter argument of IO.EnumerateFiles; the
                // +7 skips the length of "[files]".
                string filter = folderpath.Substring(folderpath.IndexOf("[files]") + 7);
                folderpath = folderpath.Replace(@"[files]", "").Replace(filter, "");

                List<string> values = new List<string>();
                values.AddRange(IO.EnumerateFiles(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));

                EmumerationItemsTotal = values.Count;
                foreach (string item in values) {
                    yield return item;
                }
            }
            else if (loopExpression.StartsWith(@"[folder_by_name_asc]") 
                        || loopExpression.StartsWith(@"[files_by_name_asc]")) {
                // Both prefixes map to one LoopItemType. [files] lists files, and [folders] (its
                // length of 9 is skipped by the +9) lists directories. If neither marker is
                // present, the list stays empty and the loop makes no passes.
                LoopItemType = @"[folder_by_name_asc]";
                string folderpath = loopExpression.Replace(@"[folder_by_name_asc]", "");
                folderpath = folderpath.Replace(@"[files_by_name_asc]", "");
                bool topOnly = false;

                if (folderpath.StartsWith(@"[toponly]")) {
                    topOnly = true;
                    folderpath = folderpath.Replace(@"[toponly]", "");
                }

                string filter = "";
                List<string> values = new List<string>();

                if (folderpath.Contains(@"[files]")) {
                    filter = folderpath.Substring(folderpath.IndexOf("[files]") + 7);
                    folderpath = folderpath.Replace(@"[files]", "").Replace(filter, "");
                    values.AddRange(IO.EnumerateFiles(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));
                }
                else if (folderpath.Contains(@"[folders]")) {
                    filter = folderpath.Substring(folderpath.IndexOf("[folders]") + 9);
                    folderpath = folderpath.Replace(@"[folders]", "").Replace(filter, "");
                    values.AddRange(IO.EnumerateDirectories(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));
                }

                EmumerationItemsTotal = values.Count;
                // List<string>.Sort uses the default string comparer, so the order follows the
                // current culture rather than ordinal code points.
                values.Sort();

                foreach (string item in values) {
                    yield return item;
                }

            }
            else if (loopExpression.StartsWith(@"[folder_natural_asc]") 
                        || loopExpression.StartsWith(@"[files_natural_asc]")) {
                // Natural order. Spaces are removed, and each path is split into text and digit
                // runs, with digit runs turned into ints. This branch does not update
                // EmumerationItemsTotal.
                LoopItemType = @"[folder_natural_asc]";
                string folderpath = loopExpression.Replace(@"[folder_natural_asc]", "");
                folderpath = folderpath.Replace(@"[files_natural_asc]", "");

                bool topOnly = false;
                if (folderpath.StartsWith(@"[toponly]")) {
                    topOnly = true;
                    folderpath = folderpath.Replace(@"[toponly]", "");
                }

                string filter = "";
                List<string> values = new List<string>();
                if (folderpath.Contains(@"[files]")) {
                    filter = folderpath.Substring(folderpath.IndexOf("[files]") + 7);
                    folderpath = folderpath.Replace(@"[files]", "").Replace(filter, "");
                    values.AddRange(IO.EnumerateFiles(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));
                }
                else if (folderpath.Contains(@"[folders]")) {
                    filter = folderpath.Substring(folderpath.IndexOf("[folders]") + 9);
                    folderpath = folderpath.Replace(@"[folders]", "").Replace(filter, "");
                    values.AddRange(IO.EnumerateDirectories(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));
                }

                // A digit run that does not fit in an int makes int.Parse throw, so that run stays
                // a string.
                Func<string, object> convert = str => {
                    try {
                        return int.Parse(str);
                    }
                    catch  {
                        return str;
                    }
                };

                // Regex.Split with a capturing group keeps the digit runs. For example,
                // "img10.png" becomes "img", 10, ".png", and the key sequences are ordered by
                // EnumerableComparer<object>.
                values = values.OrderBy(str => Regex.Split(str.Replace(" ", ""), "([0-9]+)").Select(convert), new EnumerableComparer<object>()).ToList();

                foreach (string item in values) {
                    yield return item;
                }
            }
            else if (loopExpression.StartsWith(@"[folder_by_name_desc]") 
                        || loopExpression.StartsWith(@"[files_by_name_desc]")) {
                // Name-descending order is the ascending culture sort, reversed.
                LoopItemType = @"[folder_by_name_desc]";
                string folderpath = loopExpression.Replace(@"[folder_by_name_desc]", "");
                folderpath = folderpath.Replace(@"[files_by_name_desc]", "");

                bool topOnly = false;
                if (folderpath.StartsWith(@"[toponly]")) {
                    topOnly = true;
                    folderpath = folderpath.Replace(@"[toponly]", "");
                }

                string filter = "";
                List<string> values = new List<string>();
                if (folderpath.Contains(@"[files]")) {
                    filter = folderpath.Substring(folderpath.IndexOf("[files]") + 7);
                    folderpath = folderpath.Replace(@"[files]", "").Replace(filter, "");
                    values.AddRange(IO.EnumerateFiles(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));
                }
                else if (folderpath.Contains(@"[folders]")) {
                    filter = folderpath.Substring(folderpath.IndexOf("[folders]") + 9);
                    folderpath = folderpath.Replace(@"[folders]", "").Replace(filter, "");
                    values.AddRange(IO.EnumerateDirectories(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));
                }

                EmumerationItemsTotal = values.Count;
                values.Sort();
                values.Reverse();
                foreach (string item in values) {
                    yield return item;
                }
            }
            else if (loopExpression.StartsWith(@"[folder_natural_desc]") 
                        || loopExpression.StartsWith(@"[files_natural_desc]")) {
                // Natural-descending order is the natural ascending order, reversed. Like the
                // ascending branch, it does not update EmumerationItemsTotal.
                LoopItemType = @"[folder_natural_desc]";
                string folderpath = loopExpression.Replace(@"[folder_natural_desc]", "");
                folderpath = folderpath.Replace(@"[files_natural_desc]", "");

                bool topOnly = false;
                if (folderpath.StartsWith(@"[toponly]")) {
                    topOnly = true;
                    folderpath = folderpath.Replace(@"[toponly]", "");
                }

                string filter = "";
                List<string> values = new List<string>();
                if (folderpath.Contains(@"[files]")) {
                    filter = folderpath.Substring(folderpath.IndexOf("[files]") + 7);
                    folderpath = folderpath.Replace(@"[files]", "").Replace(filter, "");
                    values.AddRange(IO.EnumerateFiles(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));
                }
                else if (folderpath.Contains(@"[folders]")) {
                    filter = folderpath.Substring(folderpath.IndexOf("[folders]") + 9);
                    folderpath = folderpath.Replace(@"[folders]", "").Replace(filter, "");
                    values.AddRange(IO.EnumerateDirectories(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));
                }

                Func<string, object> convert = str => {
                    try {
                        return int.Parse(str);
                    }
                    catch {
                        return str;
                    }
                };

                values = values.OrderBy(str => Regex.Split(str.Replace(" ", ""), "([0-9]+)").Select(convert), new EnumerableComparer<object>()).ToList();
                values.Reverse();

                foreach (string item in values) {
                    yield return item;
                }
            }
            else if (loopExpression.StartsWith(@"[folder_by_size_desc]") 
                        || loopExpression.StartsWith(@"[files_by_size_desc]")) {

                // Files only, largest first. A SortedList keyed on the negated length puts the
                // largest size first.
                LoopItemType = @"[folder_by_size_desc]";
                string folderpath = loopExpression.Replace(@"[folder_by_size_desc]", "");
                folderpath = folderpath.Replace(@"[files_by_size_desc]", "");
                bool topOnly = false;

                if (folderpath.StartsWith(@"[toponly]")) {
                    topOnly = true;
                    folderpath = folderpath.Replace(@"[toponly]", "");
                }

				string filter = folderpath.Substring(folderpath.IndexOf("[files]") + 7);
                folderpath = folderpath.Replace(@"[files]", "").Replace(filter, "");
                List<string> values = new List<string>();
                values.AddRange(IO.EnumerateFiles(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));

                EmumerationItemsTotal = values.Count;
                SortedList<long, string> sortedValues = new SortedList<long, string>();

                foreach (string file in values) {
                    // Equal sizes would collide on the key, so the key is bumped by 1 until it is
                    // free. For example, two 100-byte files get -100 and -99 and keep their
                    // enumeration order.
                    long length = -(new FileInfo(file).Length);
                    while (sortedValues.ContainsKey(length)) length++;
                    sortedValues.Add(length, file);
                }

                foreach (KeyValuePair<long, string> item in sortedValues) {
                    yield return item.Value;
                }
            }
            else if (loopExpression.StartsWith(@"[folder_by_size_asc]") 
                        || loopExpression.StartsWith(@"[files_by_size_asc]")) {

                // Files only, smallest first. Keyed on length, with the same bumping for equal
                // sizes: two 100-byte files get 100 and 101.
                LoopItemType = @"[folder_by_size_asc]";
                string folderpath = loopExpression.Replace(@"[folder_by_size_asc]", "");
                folderpath = folderpath.Replace(@"[files_by_size_asc]", "");
                bool topOnly = false;

                if (folderpath.StartsWith(@"[toponly]")) {
                    topOnly = true;
                    folderpath = folderpath.Replace(@"[toponly]", "");
                }

                string filter = folderpath.Substring(folderpath.IndexOf("[files]") + 7);
                folderpath = folderpath.Replace(@"[files]", "").Replace(filter, "");
                List<string> values = new List<string>();
                values.AddRange(IO.EnumerateFiles(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));

                EmumerationItemsTotal = values.Count;
                SortedList<long, string> sortedValues = new SortedList<long, string>();

                foreach (string file in values) {
                    long length = new FileInfo(file).Length;
                    while (sortedValues.ContainsKey(length)) length++;
                    sortedValues.Add(length, file);
                }

                foreach (KeyValuePair<long, string> item in sortedValues) {
                    yield return item.Value;
                }
            }
            else if (loopExpression.StartsWith(@"[folder_by_creation_asc]")
                        || loopExpression.StartsWith(@"[files_by_creation_asc]")) {

                // Files only, ordered by creation time, oldest first. OrderBy is stable, so equal
                // times keep enumeration order. These date-ordered types are not among
                // GetLoopItemText's folder cases, so the item label is the full path.
                LoopItemType = @"[folder_by_creation_asc]";
                string folderpath = loopExpression.Replace(@"[folder_by_creation_asc]", "");
                folderpath = folderpath.Replace(@"[files_by_creation_asc]", "");
                bool topOnly = false;

                if (folderpath.StartsWith(@"[toponly]")) {
                    topOnly = true;
                    folderpath = folderpath.Replace(@"[toponly]", "");
                }

                string filter = folderpath.Substring(folderpath.IndexOf("[files]") + 7);
                folderpath = folderpath.Replace(@"[files]", "").Replace(filter, "");
                List<string> values = new List<string>();
                values.AddRange(IO.EnumerateFiles(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));

                // FileInfo is read for each file while sorting, so the order uses the times as
                // they are when enumeration starts.
                List<string> sortedValues = values.OrderBy(f => new FileInfo(f).CreationTime).ToList();
                foreach (string item in sortedValues) {
                    yield return item;
                }
            }
            else if (loopExpression.StartsWith(@"[folder_by_creation_desc]")
                        || loopExpression.StartsWith(@"[files_by_creation_desc]")) {

                // Creation time, newest first. This branch does not update EmumerationItemsTotal.
                LoopItemType = @"[folder_by_creation_desc]";
                string folderpath = loopExpression.Replace(@"[folder_by_creation_desc]", "");
                folderpath = folderpath.Replace(@"[files_by_creation_desc]", "");
                bool topOnly = false;

                if (folderpath.StartsWith(@"[toponly]")) {
                    topOnly = true;
                    folderpath = folderpath.Replace(@"[toponly]", "");
                }

                string filter = folderpath.Substring(folderpath.IndexOf("[files]") + 7);
                folderpath = folderpath.Replace(@"[files]", "").Replace(filter, "");
                List<string> values = new List<string>();
                values.AddRange(IO.EnumerateFiles(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));

                List<string> sortedValues = values.OrderByDescending(f => new FileInfo(f).CreationTime).ToList();
                foreach (string item in sortedValues) {
                    yield return item;
                }
            }
            else if (loopExpression.StartsWith(@"[folder_by_lastaccess_asc]")
                        || loopExpression.StartsWith(@"[files_by_lastaccess_asc]")) {

                // Last access time, oldest first.
                LoopItemType = @"[folder_by_lastaccess_asc]";
                string folderpath = loopExpression.Replace(@"[folder_by_lastaccess_asc]", "");
                folderpath = folderpath.Replace(@"[files_by_lastaccess_asc]", "");
                bool topOnly = false;

                if (folderpath.StartsWith(@"[toponly]")) {
                    topOnly = true;
                    folderpath = folderpath.Replace(@"[toponly]", "");
                }

                string filter = folderpath.Substring(folderpath.IndexOf("[files]") + 7);
                folderpath = folderpath.Replace(@"[files]", "").Replace(filter, "");
                List<string> values = new List<string>();
                values.AddRange(IO.EnumerateFiles(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));

                List<string> sortedValues = values.OrderBy(f => new FileInfo(f).LastAccessTime).ToList();
                foreach (string item in sortedValues) {
                    yield return item;
                }
            }
            else if (loopExpression.StartsWith(@"[folder_by_lastaccess_desc]")
                        || loopExpression.StartsWith(@"[files_by_lastaccess_desc]")) {

                // Last access time, newest first.
                LoopItemType = @"[folder_by_lastaccess_desc]";
                string folderpath = loopExpression.Replace(@"[folder_by_lastaccess_desc]", "");
                folderpath = folderpath.Replace(@"[files_by_lastaccess_desc]", "");
                bool topOnly = false;

                if (folderpath.StartsWith(@"[toponly]")) {
                    topOnly = true;
                    folderpath = folderpath.Replace(@"[toponly]", "");
                }

                string filter = folderpath.Substring(folderpath.IndexOf("[files]") + 7);
                folderpath = folderpath.Replace(@"[files]", "").Replace(filter, "");
                List<string> values = new List<string>();
                values.AddRange(IO.EnumerateFiles(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));

                List<string> sortedValues = values.OrderByDescending(f => new FileInfo(f).LastAccessTime).ToList();
                foreach (string item in sortedValues) {
                    yield return item;
                }
            }
            else if (loopExpression.StartsWith(@"[folder_by_lastwrite_asc]")
                        || loopExpression.StartsWith(@"[files_by_lastwrite_asc]")) {

                // Last write time, oldest first.
                LoopItemType = @"[folder_by_lastwrite_asc]";
                string folderpath = loopExpression.Replace(@"[folder_by_lastwrite_asc]", "");
                folderpath = folderpath.Replace(@"[files_by_lastwrite_asc]", "");
                bool topOnly = false;

                if (folderpath.StartsWith(@"[toponly]")) {
                    topOnly = true;
                    folderpath = folderpath.Replace(@"[toponly]", "");
                }

                string filter = folderpath.Substring(folderpath.IndexOf("[files]") + 7);
                folderpath = folderpath.Replace(@"[files]", "").Replace(filter, "");
                List<string> values = new List<string>();
                values.AddRange(IO.EnumerateFiles(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));

                List<string> sortedValues = values.OrderBy(f => new FileInfo(f).LastWriteTime).ToList();
                foreach (string item in sortedValues) {
                    yield return item;
                }
            }
            else if (loopExpression.StartsWith(@"[folder_by_lastwrite_desc]")
                        || loopExpression.StartsWith(@"[files_by_lastwrite_desc]")) {

                // Last write time, newest first.
                LoopItemType = @"[folder_by_lastwrite_desc]";
                string folderpath = loopExpression.Replace(@"[folder_by_lastwrite_desc]", "");
                folderpath = folderpath.Replace(@"[files_by_lastwrite_desc]", "");
                bool topOnly = false;

                if (folderpath.StartsWith(@"[toponly]")) {
                    topOnly = true;
                    folderpath = folderpath.Replace(@"[toponly]", "");
                }

                string filter = folderpath.Substring(folderpath.IndexOf("[files]") + 7);
                folderpath = folderpath.Replace(@"[files]", "").Replace(filter, "");
                List<string> values = new List<string>();
                values.AddRange(IO.EnumerateFiles(folderpath, "*", topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories, filter));

                List<string> sortedValues = values.OrderByDescending(f => new FileInfo(f).LastWriteTime).ToList();
                foreach (string item in sortedValues) {
                    yield return item;
                }
            }
            else if (loopExpression.StartsWith(@"[text_by_line]")) {
                // "[text_by_line]<path>" yields each line of the file, including empty lines. Line
                // endings are stripped by ReadLine.
                LoopItemType = @"[text_by_line]";

                string p_file_path = loopExpression.Replace(@"[text_by_line]", "");

                List<string> strlist = new List<string>();
                string SingleLine = null;

                // FileShare.ReadWrite lets the file be opened while another process has it open
                // for writing. All lines are read before the first item is yielded.
                FileStream fs = new FileStream(p_file_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                StreamReader sr = new StreamReader(fs);
                while ((SingleLine = sr.ReadLine()) != null) {
                    strlist.Add(SingleLine);
                }
                sr.Close();
                fs.Close();

                EmumerationItemsTotal = strlist.Count;
                foreach (string item in strlist) {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Runs the body once, with an exit flag the caller does not see.
        /// </summary>
        public void RunLoopBody(Dictionary<string, ActionParam> modParams) {
            bool isExitPoint = false;
            RunLoopBody(modParams, ref isExitPoint);
        }

        /// <summary>
        /// Runs the loop's children for one item, using the per-pass parameters. modParams must not
        /// be null, and it must contain LoopParam whenever an activity child runs. isExitPoint is
        /// set when a child is an exit point and completes, and any remaining children are then
        /// skipped.
        /// </summary>
        public void RunLoopBody(Dictionary<string, ActionParam> modParams, ref bool isExitPoint) {
            CheckDependenciesOnWBS(this, modParams);

            double progress = 0;

            // When INIT_ABORT is present, only a progress step is reported, and the children do
            // not run.
            if (modParams.ContainsKey("INIT_ABORT")) {
                if (RunParallel) {
                    // The progress fraction is completions times children out of total items times
                    // children. For example, with 2 completions, 3 children and 5 items, this
                    // reports 6 of 15.
                    ReportProgressStep(this, Completions * Children.Count, EmumerationItemsTotal * Children.Count, " >>> " + LoopItemText);
                }
                else {
                    ReportProgressStep(this, (Completions * Children.Count) + progress, EmumerationItemsTotal * Children.Count, " >>> " + LoopItemText);
                }
            }
            else {
                // A sequential loop shows the current item label in the main progress; a parallel
                // one does not, because several items may be running at once.
                if (!RunParallel) {
                    ReportProgressMain(LoopItemText);
                }
                else {
                    ReportProgressMain();
                }
                // The abort and exit checks happen before each child, so a child that is already
                // running always finishes.
                foreach (WorkflowItem item in ProfileData.GetCompositeChildren(this)) {
                    if (RuntimeData.Container.ThreadManager.IsAborted) {
                        return;
                    }

                    if (isExitPoint) {
                        return;
                    }

                    if (RunParallel) {
                        ReportProgressStep(item, Completions * Children.Count, EmumerationItemsTotal * Children.Count);
                    }
                    else {
                        ReportProgressStep(item, (Completions * Children.Count) + progress, EmumerationItemsTotal * Children.Count);
                    }

                    // The init activity appears among the children but has already run for this
                    // item, so it is skipped here. It still receives the progress step reported
                    // above.
                    if (item is WorkflowActivity) {
                        if ((item as WorkflowActivity).IsLoopInit) {
                            continue;
                        }

                        // A fresh key for each run, so the same activity can be registered on
                        // several threads at once without the keys colliding.
                        Guid progInfoID = Guid.NewGuid();
                        lock (RuntimeData.Container.ThisLock) {
                            // The note is the label of the current item, read from modParams with
                            // the lowercased key that Run stored in LoopParam.
                            ProgressInfoItems.Add(progInfoID, new ProgressInfo(item, GetLoopItemText(modParams[LoopParam].Value)));
                        }
                        (item as WorkflowActivity).Run(modParams, this);
                        lock (RuntimeData.Container.ThisLock) {
                            ProgressInfoItems.Remove(progInfoID);
                        }
                    }
                    // Nested loops and groups run with the same parameters, so they see this
                    // item's loop parameter and #index.
                    if (item is WorkflowLoop) {
                        (item as WorkflowLoop).Run(modParams);
                    }
                    else if (item is WorkflowGroup) {
                        (item as WorkflowGroup).Run(modParams);
                    }

                    // Only an exit point that actually completed stops the rest of the children.
                    if (item.IsExitPoint && item.IsCompleted) {
                        isExitPoint = true;
                    }

                    // Moves the resume target forward to the next item once this child completes,
                    // as long as that next item is a direct child of this loop or "[End
                    // Workflow]", and the workflow has not been ended.
                    if (ItemExists(item.NextItem) && item.IsCompleted && !ProfileData.Get<string>("p_profile_resume_at", "").Equals("[End Workflow]")) {
                        ProfileData.Set("p_profile_resume_at", item.NextItem);
                    }

                    // A disabled child that has a previous item also moves the resume target
                    // forward to its next item, so a resume does not stop on it.
                    if (!item.IsEnabled && ItemExists(item.NextItem) && !String.IsNullOrEmpty(item.PreviousItem) && !ProfileData.Get<string>("p_profile_resume_at", "").Equals("[End Workflow]")) {
                        ProfileData.Set("p_profile_resume_at", item.NextItem);
                    }
                }
            }
            
            // Marks the body as completed under the shared lock.
            lock (RuntimeData.Container.ThisLock) {
                progress++;
                IsCompleted = true;
            }
        }
        #endregion

        /// <summary>
        /// Marks a composite completed in the report. It then recurses into its children, marking
        /// activities and recursing into composites that ran at least once inside a loop. The
        /// recursive call takes ThisLock again on the same thread, which is allowed because C# lock
        /// is reentrant.
        /// </summary>
        private void SetReportCompletionStatus(WorkflowCompositeItem item) {
            RuntimeData.Reporting.MarkAsCompleted(item.GUID);

            lock (RuntimeData.Container.ThisLock) {
                foreach (WorkflowItem child in ProfileData.GetCompositeChildren(item)) {
                    if (child is WorkflowActivity) {
                        if (child.IsExecutedAtLeastOnceWhenInLoop) {
                            RuntimeData.Reporting.MarkAsCompleted(child.GUID);
                        }
                    }
                    else if (child.IsExecutedAtLeastOnceWhenInLoop) {
                        SetReportCompletionStatus(child as WorkflowCompositeItem);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the loop as a "loop" element under nParent: first the common item data, then the
        /// foreach and initrule attributes, then the children unless the loop is linked.
        /// </summary>
        internal void SaveToXml(XmlNode nParent, bool resolveLinkedTo, bool updateResX) {
            AssertProfileData();
            XmlNode nLoop = nParent.AppendChild(XmlHelper.Child(ProfileData.XProfile, "loop"));

            SaveToXml(nLoop, resolveLinkedTo);
            XmlHelper.Append(ProfileData.XProfile, nLoop, "@foreach", ForEach);
            XmlHelper.Append(ProfileData.XProfile, nLoop, "@initrule", InitActivity);

            if (updateResX) {
                // The resource base name is the profile file name without its last extension; for
                // example, "Main.profile.xml" gives "Main.profile".
                string baseName = (new FileInfo(ProfileData.FullName).Name);
                baseName = baseName.Contains(".") ? baseName.Substring(0, baseName.LastIndexOf(".")) : baseName;
                ProfileData.UpdateResxData(baseName, I18N.GetI18N<WorkflowLoop>(this), Name, null);
            }

            // resolveLinkedTo clears LinkedTo only for the duration of the save, so the children
            // of a linked loop are written out. The original value is restored at the end.
            string l = LinkedTo;

            if (resolveLinkedTo) {
                LinkedTo = "";
            }
            // While LinkedTo is set and not being resolved, no children are written.
            if (String.IsNullOrEmpty(LinkedTo)) {
                foreach (WorkflowItem child in ProfileData.GetCompositeChildren(this)) {
                    if (child is WorkflowGroup) {
                        (child as WorkflowGroup).SaveToXml(nLoop, resolveLinkedTo, updateResX);
                    }
                    else if (child is WorkflowLoop) {
                        (child as WorkflowLoop).SaveToXml(nLoop, resolveLinkedTo, updateResX);
                    }
                    else {
                        (child as WorkflowActivity).SaveToXml(nLoop, resolveLinkedTo, updateResX);
                    }
                }
            }

            LinkedTo = l;
        }

        /// <summary>
        /// Reads a loop element. loopContextCounter is the nesting depth, and any value above 0
        /// marks the loop as running inside another loop. Missing attributes become "".
        /// </summary>
        internal void LoadFromXml(XmlNode nLoopNode, int loopContextCounter) {
            LoadFromXml(nLoopNode);

            InitActivity = XmlHelper.ValueFromNode(nLoopNode.SelectSingleNode("@initrule"), "");
            ForEach = XmlHelper.ValueFromNode(nLoopNode.SelectSingleNode("@foreach"), "");
            IsLoopContext = loopContextCounter > 0;
            // The loop starts with an empty child list; this method does not load any children.
            Children = new List<IWorkflowItem>();
            Name = I18N.L10N(this, Name);
            IsLoop = true;
        }

        #region < Private helpers >
        /// <summary>
        /// Builds the label shown for an item. File and folder types show only the last path
        /// segment, text types show the string, and node types show the element name. If a cast or
        /// call fails, for example on a null item, it returns "".
        /// </summary>
        private string GetLoopItemText(object loopItem) {
            try {
                switch (LoopItemType) {
                    case "[folder]":
                    case "[folder_by_size_desc]":
                    case "[folder_by_name_desc]":
                    case "[folder_natural_desc]":
                    case "[folder_by_size_asc]":
                    case "[folder_by_name_asc]":
                    case "[folder_natural_asc]":
                        // Path.GetFileName returns the last segment, so "C:\in\a.txt" gives
                        // "a.txt".
                        return Path.GetFileName((string)loopItem);
                    case "[xmltext]":
                    case "[xmltext_ignoredtd]":
                    case "[text_by_line]":
                        return (string)loopItem;
                    case "[xmlnode]":
                    case @"[xmlnode_ignoredtd]":
                        return ((XmlNode)loopItem).Name;
                    case "[enum]":
                    case "[enum_string]":
                        return loopItem.ToString();
                    default:
                        return loopItem.ToString();
                }
            }
            catch {
                return "";
            }
        }
        

        /// <summary>
        /// Runs on a thread-pool thread. On each tick it reports one running activity: the one
        /// reported the fewest times, so with several activities running the ticks rotate through
        /// them.
        /// </summary>
        private void ProgressTimerCallback(object o) {
            // An abort stops the timer and forgets all pending entries.
            if (RuntimeData.Container.ThreadManager.IsAborted) {
                TimerProgress.Dispose();
                ProgressInfoItems.Clear();
                return;
            }

            // A quick return when nothing is registered, without taking the lock.
            if (ProgressInfoItems.Count == 0) {
                return;
            }

            lock (RuntimeData.Container.ThisLock) {
                if (ProgressInfoItems != null && ProgressInfoItems.Keys != null && ProgressInfoItems.Keys.Count > 0) {
                    try {
                        // Starts with the first key and then keeps any entry with a strictly lower
                        // count. For example, with counts A=1, B=0 and C=0, B is picked if it
                        // comes before C in enumeration order.
                        Guid guid = ProgressInfoItems.Keys.First();
                        int counter = ProgressInfoItems[guid].Counter;
                        foreach (KeyValuePair<Guid, ProgressInfo> kvp in ProgressInfoItems) {
                            if (kvp.Value.Counter < counter) {
                                guid = kvp.Key;
                                counter = kvp.Value.Counter;
                            }
                        }
                        ReportProgressStep(ProgressInfoItems[guid].Item, -1, -1, ProgressInfoItems[guid].Note);
                        // Raising the count of the reported entry lets the other entries be picked
                        // on later ticks.
                        ProgressInfoItems[guid].Counter++;
                    }
                    catch (Exception ex) {
                        Logger.Error("Error in ProgressTimerCallback (in loop)", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Marks an item as skipped, then all of its composite descendants. Nothing is marked while
        /// p_profile_resume_at holds any value.
        /// </summary>
        private void SetSkippedStatus(IWorkflowItem item) {
            lock (RuntimeData.Container.ThisLock) {
                if (!String.IsNullOrEmpty(ProfileData.Get<string>("p_profile_resume_at", ""))) {
                    return;
                }
                (item as WorkflowItem).Skipped = true;
                if (item is IWorkflowCompositeItem) {
                    // The children are copied into a list before the recursion walks them; the
                    // recursive calls re-enter the same lock.
                    List<IWorkflowItem> children = new List<IWorkflowItem>();
                    children.AddRange(ProfileData.GetCompositeChildren(item as IWorkflowCompositeItem));
                    foreach (IWorkflowItem child in children) {
                        SetSkippedStatus(child);
                    }
                }
            }
        }
        /// <summary>
        /// Tells whether a NextItem target is valid inside this loop. "[End Workflow]" always
        /// counts as valid, and otherwise only direct children are searched by GUID, not deeper
        /// descendants.
        /// </summary>
        internal bool ItemExists(string guid) {
            if (String.IsNullOrEmpty(guid)) {
                return false;
            }
            if (guid.Equals("[End Workflow]")) {
                return true;
            }

            foreach (IWorkflowItem item in Children) {
                if (((WorkflowItem)item).GUID.Equals(guid)) {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
