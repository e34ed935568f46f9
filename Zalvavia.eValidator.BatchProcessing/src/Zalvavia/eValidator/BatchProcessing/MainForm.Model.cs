/*
 * Keeps per-row job state for a batch validation grid and moves it between the view, a
 * JobController and XML list files. StartJob clears any cached state for a row, copies the row's
 * cells into _rowDetails, builds an option dictionary and either starts the job at once or queues
 * it for StartMultiRun. Per-job results live in three caches keyed by job id (details, report
 * path, color name), plus dot images and brushes keyed by color name. SetResultColor must precede
 * SetReport for the same id, and SetReport must precede GetReportAndColor, because each indexes
 * what the previous one stored.
 */
using Zalvavia.eValidator.BatchProcessing.Model;
using Zalvavia.eValidator.SharedLib;
using Zalvavia.eValidator.SharedLib.Extensions;
using Zalvavia.eValidator.SharedLib.Utilities;
using Zalvavia.Workflow.Engine;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Xml;
using System.Linq;
using Zalvavia.Workflow.Common;

namespace Zalvavia.eValidator.BatchProcessing
{
    public class PMainForm
    {
        private readonly IEngineContainer _engine;
        private readonly IUtility _utility;
        private readonly ILogger _logger;
        private readonly IMainForm _view;
        private readonly JobController _jobController;
        /// <summary>
        /// Job key to setting name to value: a copy of the view's row cells, later updated through
        /// UpdateJobRow and JobCompleted.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _rowDetails = new();
        /// <summary>
        /// Job key to report path, filled by SetReport.
        /// </summary>
        private readonly Dictionary<string, string> _reports = new();
        /// <summary>
        /// Job key to color name; TryAdd in SetResultColor keeps the first color until StartJob
        /// removes the entry.
        /// </summary>
        private readonly Dictionary<string, string> _resultColors = new();
        /// <summary>
        /// Color name to a 16x16 dot bitmap; only the first bitmap made for a color is kept.
        /// </summary>
        private readonly Dictionary<string, Image> _images = new();
        private readonly Dictionary<string, SolidBrush> _brushes = new();

        /// <summary>
        /// Path read by LoadList and by LoadListWithRescan when reloading; LoadList needs it set,
        /// since doc.Load is given this value directly.
        /// </summary>
        public string ListFile;

        public PMainForm(IMainForm view, IEngineContainer engine, ILogger logger, IUtility utility)
        {
            _engine = engine;
            _logger = logger;
            _utility = utility;
            _view = view;
            _jobController = new JobController(engine, logger, utility);
            // The controller receives this instance, so it has a reference back to this object
            // from construction on.
            _jobController.Initialize(_engine.Configuration.ConfigPath, this);
        }

        internal bool StartJob(string key, bool isMultiRun = false)
        {
            // A rerun of an existing key drops the previous details, color and report, so
            // JobCompleted cannot copy stale results into the new run; images are keyed by color
            // and stay cached.
            if (_rowDetails != null && _rowDetails.ContainsKey(key))
            {
                _rowDetails.Remove(key);
                _resultColors.Remove(key);
                _reports.Remove(key);
                _view.ResetRowData(key);
            }

            AddJobRow(key);
            _view.ResetResultsByKey(key);
            // The row must contain "profile" and "application" cells, or the indexers below throw
            // KeyNotFoundException before any job is started.
            var defines = _view.GetRowData(key);

            // Boolean settings are passed as bool.ToString() text, that is "True" or "False".
            Dictionary<string, string> opts = new()
            {
                {"_jobid", key},
                {"_user", Environment.UserName},
                {"profile", defines["profile"]},
                {"report", _utility.Configuration.ReportFolder},
                {"application", defines["application"]},
                {"culture", _utility.Configuration.Culture},
                {"max_threads", _utility.MaxThreads.ToString()},
                {"offline_validation", _utility.Configuration.OfflineValidation.ToString()},
                {"use_baseline_optimization", _utility.Configuration.UseBaselineOptimization.ToString()},
                {"config_key_report_copyziptoapp", _utility.Configuration.CopyZipToAppFolder.ToString()},
                {"report_compress", _utility.Configuration.CompressReportsToZip.ToString()},
                {"report_keep_xml", _utility.Configuration.KeepXmlReports.ToString()},
                {"generate_pdf_report", _utility.Configuration.GeneratePdfReport.ToString()},
                {"report_create_date_time_folder", _utility.Configuration.CreateDateTimeFolder.ToString()},
                {"r_use_new_reporting", _utility.Configuration.UseNewReporting.ToString()},
            };

            // The "format" tag holds an XML fragment; when present, it must contain a, s and i
            // elements at any depth, or the null-forgiving selects throw outside the try block.
            var formatTag = (string)_view.GetRowDataTags(key)["format"];

            if (!string.IsNullOrEmpty(formatTag))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(formatTag);
                opts.Add("grouped_app", doc.SelectSingleNode("//a")!.InnerText);
                opts.Add("grouped_seq", doc.SelectSingleNode("//s")!.InnerText);
                opts.Add("grouped_sid", doc.SelectSingleNode("//i")!.InnerText);
            }

            try
            {
                var altRootFolder = _utility.Configuration.AltRootFolder;

                if (!string.IsNullOrEmpty(_utility.Configuration.AltRootFolder))
                {
                    var applicationPath = _view.GetRowData(key)["application"];
                    var originalPath = applicationPath;

                    // The previous-sequence folder is only set when the application path is a
                    // directory. GetAttributes throws for a missing path, and Parent is null at a
                    // drive root; both cases land in the catch, and the job starts without
                    // alt_root_folder.
                    if (File.GetAttributes(applicationPath).HasFlag(FileAttributes.Directory))
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(applicationPath);
                        applicationPath = dirInfo.Parent.Name;

                        // Example: application C:\apps\Foo\seq1 gives parent name Foo; with
                        // AltRootFolder D:\alt, the folder becomes D:\alt\Foo if that folder
                        // exists. If AltRootFolder is already D:\alt\Foo\, TrimEnd and GetFileName
                        // yield Foo, so no second Foo is appended.
                        if (!Path.GetFileName(altRootFolder.TrimEnd(Path.DirectorySeparatorChar))
                               .Equals(applicationPath, StringComparison.InvariantCultureIgnoreCase) &&
                            Directory.Exists(Path.Combine(_utility.Configuration.AltRootFolder, applicationPath)))
                        {
                            altRootFolder = Path.Combine(_utility.Configuration.AltRootFolder, applicationPath);
                        }

                        _logger.LogInformation("Setting path for previous sequences: {0}", altRootFolder);
                        _logger.LogInformation("App path was: {0}", originalPath);
                        _logger.LogInformation("Util.AltRootFolder: {0}", _utility.Configuration.AltRootFolder);

                        opts.Add("alt_root_folder", altRootFolder);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error setting path for previous sequences");
                _logger.LogError(_utility.Configuration.AltRootFolder);
                _logger.LogError(_view.GetRowData(key)["application"], ex);
            }

            // A queued multi-run job counts as started, because it is only added to the queue
            // here.
            bool jobStarted = true;

            if (isMultiRun)
            {
                _jobController.AddToMultiRun(key, opts);
            }
            else
            {
                jobStarted = _jobController.StartJob(key, opts);
            }

            // Runs whatever the outcome, so the view can re-evaluate its controls after a job was
            // started, queued or refused.
            _view.DisableEnableControls();
            return jobStarted;
        }

        internal void StartMultiRun()
        {
            // Runs the jobs queued by StartJob calls with isMultiRun set to true.
            _jobController.StartMultiRun();
        }

        internal void AbortJob(string key)
        {
            _jobController.AbortJob(key);
        }

        /// <summary>
        /// If the key already has details, Add throws ArgumentException on the first repeated
        /// setting name, so callers other than StartJob must not call this twice for the same key.
        /// </summary>
        internal void AddJobRow(string key)
        {
            if (!_rowDetails.ContainsKey(key))
                _rowDetails.Add(key, new());

            foreach (var item in _view.GetRowData(key))
            {
                _rowDetails[key].Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// A setting the row has not seen before gets a new cell in the view before it is cached.
        /// An unknown key skips the cache, but the view row is still refreshed.
        /// </summary>
        internal void UpdateJobRow(string key, string setting, string value, bool isProgressUpdate = false)
        {
            if (_rowDetails.ContainsKey(key))
            {
                if (!_rowDetails[key].ContainsKey(setting))
                {
                    _view.AddRowCell(key,setting,value);
                }
                _rowDetails[key][setting] = value;
            }
            _view.RefreshRow(key, setting);
        }

        /// <summary>
        /// Returns the cached dictionary itself, so changes made by the caller change this object's
        /// state; the result is null for unknown keys.
        /// </summary>
        internal Dictionary<string, string> GetJobRow(string key)
        {
            if (!_rowDetails.TryGetValue(key, out var value))
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Draws a filled 16x16 circle in the named color; one brush per color name is created and
        /// reused. Each call allocates a new bitmap, but _images keeps only the first one per
        /// color, so the returned bitmap can differ from the cached one.
        /// </summary>
        internal Image CreateImage(string color)
        {
            Bitmap bitmap = new Bitmap(16, 16);
            Graphics g = Graphics.FromImage(bitmap);
            g.ImproveQuality();
            if (!_brushes.TryGetValue(color, out var brush))
            {
                brush = new SolidBrush(_engine.Configuration.GetColor(color ,color));
                _brushes.Add(color, brush);
            }
            g.FillEllipse(brush, 0, 0, 16, 16);
            _images.TryAdd(color, bitmap);
            return bitmap;
        }

        internal bool IsValidationRunning(string key = null)
        {
            return _jobController.IsJobRunning(key);
        }

        internal void JobCompleted(string key)
        {
            // Copies report and color into the row details before the "Progress/Result" cell is
            // refreshed. This throws if a report or color exists for a key that has no row
            // details.
            if (_reports.TryGetValue(key, out var value))
            {
                _rowDetails[key]["report"] = value;
            }

            if (_resultColors.TryGetValue(key, out var color))
            {
                _rowDetails[key]["color"] = color;
            }

            _view.SetRunOrStop(key, true);
            _view.RefreshRow(key, "Progress/Result");
        }

        internal bool LoadList()
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(ListFile);
                // The wait dialog is shown only for lists of more than 25 rows, and it is re-shown
                // with the hide flag at the end under the same threshold.
                var count = doc.SelectNodes("//row")!.Count;
                if (count > 25)
                {
                    _view.ShowWait("Loading ...", true, true);
                }

                _view.DeleteSelectedRows(true);
                _rowDetails?.Clear();
                var i = 0;
                Wait.IsCancel = false;

                foreach (XmlNode node in doc.SelectNodes("//row")!)
                {
                    // A row the view rejects aborts the load with an empty cache and a false
                    // result; rows added before it stay in the grid.
                    if (!_view.AddRowFromFile(node))
                    {
                        _rowDetails?.Clear();
                        return false;
                    }

                    // i++ passes the old index and the label reads the new one: the first row
                    // reports 0 and "1/40" for a 40-row list.
                    _view.SetWaitProgress(count, i++, i + "/" + count);
                    // Cancelling stops adding rows, but the method still returns true with a
                    // partial list.
                    if (Wait.IsCancel)
                    {
                        break;
                    }
                }
                if (count > 25)
                {
                    _view.ShowWait(_engine.Localization.GetWithDefault("i18n_batch_loading_list", "Loading ...") , true, false);
                }
                _view.EnableRowResizing();
                return true;
            }
            catch (Exception e)
            {
                // Any exception, such as a malformed file, is logged at information level and
                // reported as false.
                _logger.LogInformation("Error loading batch list from XML file: {0}", e.Message);
                return false;
            }
        }

        internal void LoadListWithRescan(bool reloadListFile)
        {
            var doc = new XmlDocument();
            // Without a reload, the current grid is serialized through SaveList(null), which
            // writes no file. Unlike LoadList, this method catches no exceptions and leaves
            // _rowDetails as it is.
            if (reloadListFile && ListFile != null)
            {
                doc.Load(ListFile);
            }else
            {
                doc = SaveList(null);
            }
            var count = doc.SelectNodes("//row")!.Count;
            if (count > 25)
            {
                _view.ShowWait("Loading ...", true, true);
            }

            _view.DeleteSelectedRows(true);
            var i = 0;
            Wait.IsCancel = false;

            foreach (XmlNode node in doc.SelectNodes("//row")!)
            {
                var rowFormatTag = node.SelectSingleNode("item[@name='format_tag']");
                // Rows with a non-empty format_tag item are skipped, so only ungrouped rows are
                // rebuilt through the rescan path.
                if (rowFormatTag == null || string.IsNullOrEmpty(rowFormatTag.InnerText))
                {
                    _view.AddRowFromFileWithRescan(node);
                    _view.SetWaitProgress(count, i++, i + "/" + count);
                    if (Wait.IsCancel)
                    {
                        break;
                    }
                }               
            }
            if (count > 25)
            {
                _view.ShowWait(_engine.Localization.GetWithDefault("i18n_batch_loading_list", "Loading ...") , true, false);
            }
        }

        internal XmlDocument SaveList(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            // Output shape: an evbatchlist root, one row element per key with a key attribute, and
            // item children named by a name attribute.
            doc.AppendChild(XmlHelper.Child(doc, "evbatchlist", ""));

            foreach (var key in _view.GetRowKeys())
            {
                var rowNode = doc.DocumentElement!.AppendChild(XmlHelper.Child(doc, "row", "", XmlHelper.Attr(doc, "key", key)));

                foreach (var (item, value) in _view.GetRowData(key))
                {
                    if (item.Equals("format_tag"))
                    {
                        var appendedChild = rowNode.AppendChild(XmlHelper.Child(doc, "item", ""));
                        // format_tag is inserted as raw XML through InnerXml, so its value must be
                        // a well-formed fragment; StartJob later parses the same kind of markup.
                        appendedChild.InnerXml = value;
                        appendedChild.Attributes!.Append(XmlHelper.Attr(doc, "name", item));
                    }
                    else if (item.Equals("Progress/Result"))
                    {
                        var progressChild = rowNode.AppendChild(XmlHelper.Child(doc, "item", ""));
                        progressChild.InnerXml = value;
                        // The "Progress/Result" cell is saved as an item named "Progress", and its
                        // text is also parsed as XML.
                        progressChild.Attributes!.Append(XmlHelper.Attr(doc, "name", "Progress"));
                    }
                    else
                    {
                        rowNode.AppendChild(XmlHelper.Child(doc, "item", value)).Attributes!.Append(XmlHelper.Attr(doc, "name", item));
                    } 
                }

                try
                {
                    // Rows whose progress is not "Completed" lose their color, so unfinished runs
                    // do not reload with a result dot. A row missing either item makes a select
                    // return null, and the empty catch leaves that row as built.
                    if(!rowNode.SelectSingleNode("item[@name='Progress']")!.InnerText.Equals("Completed"))
                    {
                        rowNode.SelectSingleNode("item[@name='color']")!.InnerText = "";
                    }
                }
                catch{}
            }

            // A null or empty file name only builds the document, which is how LoadListWithRescan
            // uses it.
            if (!string.IsNullOrEmpty(fileName))
            {
                doc.Save(fileName);
            }
            return doc;
        }

        internal void AbortAllJobs()
        {
            _jobController.StopAll();
            _view.ResetRunningStatus();
            _view.DisableEnableControls();
        }

        internal void SetResultColor(string jobId, string color)
        {
            _resultColors.TryAdd(jobId, color);

        }

        internal void SetReport(string jobId, string report)
        {
            // Needs SetResultColor to have run for jobId, or the indexer throws; it builds and
            // caches the dot image that GetReportAndColor later looks up by color name.
            CreateImage(_resultColors[jobId]);
            _reports[jobId] = report;
        }

        internal Tuple<string, Image> GetReportAndColor(string jobId)
        {
            // A job without a report gives an empty path and a null image. A job with a report
            // relies on SetReport having cached the image for its color.
            if (_reports.TryGetValue(jobId, out var reportPath))
            {
                return new Tuple<string, Image>(reportPath, _images[_resultColors[jobId]]);
            }
            return new Tuple<string, Image>("", null);
        }

        internal bool IsMultiRun()
        {
            return _jobController.IsMultiRun();
        }
    }
}
