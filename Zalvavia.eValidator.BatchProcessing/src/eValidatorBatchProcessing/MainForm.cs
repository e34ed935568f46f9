/*
 * Main window of the batch tool: a ribbon of commands sits above a list in which each row is one
 * application folder or file to validate. Rows come from drag and drop, from the folder and file
 * pickers, or from a saved XML list. Each row gets a detected format and a profile looked up in
 * AutoDetectMappings.xml. Starting, stopping, saving and loading go to the static PMainForm
 * presenter, which reports back through RefreshRow, AddRowCell and SetRunOrStop, possibly from
 * other threads. A timer and DisableEnableControls keep the ribbon buttons matched to the list
 * contents and to whether validation is running.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using ComponentOwl.BetterListView;

using Microsoft.Extensions.Logging;

using RibbonLib;
using RibbonLib.Controls;
using RibbonLib.Controls.Events;
using RibbonLib.Interop;

using Zalvavia.eValidator.BatchProcessing.UIControls;
using Zalvavia.eValidator.SharedLib;
using Zalvavia.eValidator.SharedLib.Utilities;
using Zalvavia.Workflow.Backbones.AutoDetect;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.Logging;

namespace Zalvavia.eValidator.BatchProcessing
{
    public partial class MainForm : Form, IMainForm
    {
        /// <summary>
        /// Set true by the start-validation button only while RunCheckedRows calls StartRow for
        /// each checked row. It is cleared when that loop ends or when validation is stopped. While
        /// it is true, StartRow passes the multi-run flag to the presenter and skips its own button
        /// refresh. DisableEnableControls also locks the check boxes and makes checked rows
        /// unselectable.
        /// </summary>
        public static bool IsMultiRun = false;

        /// <summary>
        /// Static, so it is shared by every MainForm instance, and each constructor replaces it.
        /// Every button-state check goes through it, so DisableEnableControls cannot run before a
        /// constructor has finished.
        /// </summary>
        private static PMainForm _presenter;

        /// <summary>
        /// Progress dialog shared by ShowWait, SetWaitText and SetWaitProgress. It stays null until
        /// the first ShowWait and then keeps the last instance, which may be disposed.
        /// SetWaitProgress checks both cases, so loops can report progress whether or not a dialog
        /// was opened.
        /// </summary>
        public static Wait WaitDialog = null;

        /// <summary>
        /// Created only in MainForm_Shown. Adding a row (GetProfileItem) and loading a row
        /// (AddRowFromFile) read profile names and pictures from it, so rows can only be added
        /// after the form has been shown.
        /// </summary>
        public static Model.ProfileHandler ProfileHandler;

        private readonly IEngineContainer _engine;
        private readonly ILogger _logger;
        private readonly IUtility _utility;
        private readonly IAutoDetect _autoDetect;
        private readonly ILogManager _logManager;

        /// <summary>
        /// Command IDs, cast to uint and passed to the RibbonLib wrappers in InitializeRibbon. Each
        /// value must equal the ID that the ribbon markup resource set on ribbon1 gives to that
        /// command.
        /// </summary>
        public enum RibbonMarkupCommands : uint
        {
            cmdQAT = 1600,
            cmdCustomizeQAT = 1601,
            cmdRecentItems = 1001,
            cmdButtonOpenList = 1002,
            cmdButtonSaveList = 1003,
            cmdButtonSaveListAs = 1004,
            cmdButtonExit = 1005,
            cmdButtonSelectAppFolder = 1006,
            cmdButtonSelectFile = 10061,
            cmdButtonDeleteSelected = 1007,
            cmdButtonDeleteAll = 10071,
            cmdButtonStartValidation = 1008,
            cmdButtonStopValidation = 1009,
            cmdButtonCheckAll = 1010,
            cmdButtonUnCheckAll = 10101,
            cmdButtonResetView = 1011,
            cmdButtonOptions = 1012,
            cmdCheckBox_CompressReportFilesToZip = 1015,
            cmdCheckBox_CopyReportFilesToApplication = 1016,
            cmdCheckBox_PreferExtendedProfiles = 1025,
            cmdButtonSelectReportFolder = 1017,
            cmdButtonOpenReportFolder = 1028,
            cmdButtonManageLicense = 1018,
            cmdButtonSupportWebLink = 1019,
            cmdLanguage = 1022,
            cmdButtonRemove = 1024,
            cmdHelpButton = 9900,
            cmdButtonUserGuide = 1023,

            cmdTabMain = 2001,
            cmdTabOptions = 2002,
            cmdTabManage = 2003,



        }

        
        /// <summary>
        /// Order matters here. InitializeComponent creates ribbon1, which InitializeRibbon needs in
        /// order to wrap its commands. DisableEnableControls reads the ribbon button fields as soon
        /// as Load runs. The presenter is built last and receives this form as its view.
        /// </summary>
        public MainForm(IEngineContainer engine, ILogger logger, IUtility utility, IAutoDetect autoDetect, ILogManager logManager)
        {
            _engine = engine;
            _logger = logger;
            _utility = utility;
            _autoDetect = autoDetect;
            _logManager = logManager;
            InitializeComponent();

            InitializeRibbon();
            this.MouseWheel += new MouseEventHandler(MainForm_MouseWheel);
            _presenter = new PMainForm(this, engine, logger, utility);
        }

        /// <summary>
        /// Runs before the first display. Button states and recent lists are set while the list is
        /// still empty, and the splash screen is closed. The ribbon is collapsed and the list
        /// hidden until MainForm_Shown has created the profile handler. The list's LinkClicked
        /// event is attached here.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            DisableEnableControls();
            InitRecentItems();
            SplashScreen.CloseForm();
            ribbon1.Minimized = true;
            this.betterListView1.Hide();
            this.Show();
            Localize();
            this.BringToFront();
            this.Focus();
            this.betterListView1.LinkClicked += new EventHandler(ListView_LinkClicked);
            this.MouseWheel += new MouseEventHandler(MainForm_MouseWheel);
            CenterToScreen();
        }

        /// <summary>
        /// Completes start-up once the window is visible. It creates the shared ProfileHandler that
        /// every row needs, refreshes the buttons, expands the ribbon and reveals the list.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            ProfileHandler = new Model.ProfileHandler(Program.CreateProfileContainer(), Program.CreateLogger<Model.ProfileHandler>(), _utility);
            ProfileHandler.Initialize();
            SetFont();
            DisableEnableControls();
            ribbon1.Minimized = false;
            this.betterListView1.Show();
            this.betterListView1.ItemComparer = new BetterListViewNaturalItemComparer();
        }

        /// <summary>
        /// Brings the window to the foreground on every layout pass, including passes caused by
        /// resizing or by control changes.
        /// </summary>
        private void MainForm_Layout(object sender, LayoutEventArgs e)
        {
            Activate();
        }

        /// <summary>
        /// Each dropped path goes through AddRowsByPath, so a dropped folder of numbered subfolders
        /// becomes one row per subfolder. The wait dialog opens only for more than 25 dropped
        /// paths; with fewer, SetWaitProgress finds no live dialog and does nothing. Wait.IsCancel
        /// is reset first so that a cancel left over from an earlier load does not stop this one.
        /// </summary>
        private void MainForm_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                Activate();
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length > 25)
                    ShowWait(_engine.Localization.GetWithDefault("i18n_batch_loading_list", "Loading ..."), true, true);
                int count = 0;
                Wait.IsCancel = false;
                foreach (string file in files)
                {
                    AddRowsByPath(file);
                    // count++ passes the old value as the current step, and count.ToString() then
                    // reads the new value. For the first of 40 files the dialog gets current 0 and
                    // the text "1/40".
                    SetWaitProgress(files.Length, count++, count.ToString() + "/" + files.Length.ToString());
                    if (Wait.IsCancel)
                        break;
                }
                if (files.Length > 25)
                    ShowWait(_engine.Localization.GetWithDefault("i18n_batch_loading_list", "Loading ..."), false, false);
                DisableEnableControls();
            }
        }

        /// <summary>
        /// Only file drops are accepted. Any other data gets the no-drop effect and does not reach
        /// MainForm_DragDrop.
        /// </summary>
        private void MainForm_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Closing during validation asks first. No cancels the close; Yes aborts every job under a
        /// wait cursor and ignores errors from the abort. The configuration is saved on every close
        /// that goes through, running or not, and save errors are ignored so the window still
        /// closes.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_presenter.IsValidationRunning())
            {
                if (ShowMessagePrompt(_engine.Localization.GetWithDefault("i18n_prompt_abort_validation", "Abort validation?")) == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
                SetCursor(true);
                try
                {
                    _presenter.AbortAllJobs();
                }
                catch { }
                SetCursor();
            }

            try
            {
                _utility.SaveConfig();
            }
            catch { }
        }

        /// <summary>
        /// Ctrl must be the only modifier held, so Ctrl+Shift does nothing, and a zero delta is
        /// ignored. HandleKeyboardShortcuts calls this with a synthetic delta of +1 or -1 for
        /// Ctrl+Add and Ctrl+Subtract.
        /// </summary>
        private void MainForm_MouseWheel(object sender, MouseEventArgs e)
        {
            if (Control.ModifierKeys == Keys.Control)
            {
                if (e.Delta != 0)
                    SetFont();
            }
        }

        /// <summary>
        /// KeyPreview is on in the designer, so this handler sees key releases before the focused
        /// control does. The list's own Delete handling runs separately in betterListView1_KeyUp.
        /// </summary>
        private void MainForm_KeyUp(object sender, KeyEventArgs e)
        {
            HandleKeyboardShortcuts(e.KeyCode);
        }

        /// <summary>
        /// Polls the button states while jobs run. SetRunOrStop starts the timer. The first tick
        /// fires after the designer's 1000 ms and later ticks every 2000 ms. The timer stops itself
        /// at the first tick that finds no validation running, and the next SetRunOrStop restarts
        /// it, still at 2000 ms.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            DisableEnableControls();
            timer1.Interval = 2000;
            if (!_presenter.IsValidationRunning())
                timer1.Enabled = false;
        }

        /// <summary>
        /// Dispatches clicks on link cells by the cell's Name. StartStop toggles the row's job,
        /// Profile opens the profile picker, and Progress/Result opens a finished report or shows
        /// live progress. StartStop and Progress/Result need exactly one selected row; Profile
        /// works with any selection.
        /// </summary>
        private void ListView_LinkClicked(object sender, EventArgs e)
        {
            var link = sender as LinkSubItem;
            if (this.betterListView1.SelectedItems.Count != 1 && !link.Name.Equals("Profile", StringComparison.InvariantCultureIgnoreCase))
                return;

            // The presenter decides, not the icon: a row it reports as running is aborted, and any
            // other row is started.
            if (link.Name.Equals("StartStop", StringComparison.InvariantCultureIgnoreCase))
            {
                if (_presenter.IsValidationRunning((string)link.Item.Key))
                    AbortRow((string)link.Item.Key);
                else
                    StartRow((string)link.Item.Key);
            }

            if (link.Name.Equals("Profile", StringComparison.InvariantCultureIgnoreCase))
            {
                // A row whose job is running keeps its profile, and the click is ignored.
                if (_presenter.IsValidationRunning((string)link.Item.Key))
                    return;

                // ProfileSelect passes its choice back through static members. SelectedProfile is
                // seeded with the row's current profile path from the cell Tag and read back after
                // the dialog closes. An empty result means nothing was chosen.
                var profileSelect = new ProfileSelect(_engine) { Owner = this, View = this, Pictures = Properties.Resources.ResourceManager, StartPosition = FormStartPosition.CenterParent };
                ProfileSelect.SelectedProfile = (string)link.Tag;
                profileSelect.ShowDialog();

                if (!string.IsNullOrEmpty(ProfileSelect.SelectedProfile))
                {
                    // A bare file name from the dialog is resolved under <ConfigPath>\Profiles.
                    // GetProfileItem stores profile paths in the same full form, which the
                    // comparison below relies on.
                    if (!Path.IsPathRooted(ProfileSelect.SelectedProfile))
                        ProfileSelect.SelectedProfile = Path.Combine(_engine.Configuration.ConfigPath, "Profiles", ProfileSelect.SelectedProfile);

                    // Only a real change is applied, compared case-insensitively with the first
                    // selected row's profile. Every selected row then gets the new profile and
                    // loses its old results, because those results came from the previous profile.
                    if (!ProfileSelect.SelectedProfile.Equals((string)this.betterListView1.SelectedItems[0].SubItems["Profile"].Tag, StringComparison.InvariantCultureIgnoreCase))
                    {
                        foreach (BetterListViewItem selectedItem in this.betterListView1.SelectedItems)
                        {
                            UpdateRow((string)selectedItem.Key, "Profile", ProfileSelect.SelectedProfile);
                            ResetResultsByKey((string)selectedItem.Key);
                        }
                    }
                }

                // Also static: the picker can ask for the licence dialog, which opens here after
                // the picker has closed.
                if (ProfileSelect.LicenseChangeRequested)
                {
                    var licenseForm = new LicenseForm(_engine, _utility) { Owner = this, View = this, StartPosition = FormStartPosition.CenterParent };
                    licenseForm.ShowDialog();
                }
            }

            if (link.Name.Equals("Progress/Result", StringComparison.InvariantCultureIgnoreCase))
            {
                string progress = (string)link.Tag;
                string message = "";
                string currentFile = "";
                // A result image is set only when RefreshRow or AddRowFromFile records a finished
                // or aborted job. In that case Key holds the report path, which opens in a browser
                // from the configured allowed list. Without an image, the Tag holds the live
                // progress string.
                if (link.Image != null)
                {
                    try
                    {
                        UrlUtility.OpenInDefaultBrowser((string)link.Key, _engine.Configuration.AllowedBrowsers, this, _engine.Localization);
                    }
                    catch (Exception ex)
                    {
                        ShowMessage(ex.Message, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    try
                    {
                        // Splits the progress Tag on ';'. For "40%;file.xml;3/10;x", the first
                        // field "40%" is the total and the second field "file.xml" is the current
                        // file. The text between the second ';' and the last one, "3/10", is the
                        // step. A tag without ';' makes Substring throw, and the empty catch then
                        // shows no message.
                        message = message + _engine.Localization.GetWithDefault("i18n_batch_total_progress", "Total Progress: ") + progress.Substring(0, progress.IndexOf(";")) + Environment.NewLine;
                        progress = progress.Substring(progress.IndexOf(";") + 1);
                        currentFile += progress.Substring(0, progress.IndexOf(";"));
                        progress = progress.Substring(0, progress.LastIndexOf(";"));
                        progress = progress.Substring(progress.IndexOf(";") + 1);
                        message = message + _engine.Localization.GetWithDefault("i18n_batch_step_progress", "Step Progress: ") + progress + Environment.NewLine;
                        message = message + _engine.Localization.GetWithDefault("i18n_batch_currently_checking", "Currently checking: ") + currentFile;
                        ShowMessage(message, MessageBoxIcon.None);
                    }
                    catch { }
                }
            }
        }

        private void betterListView1_ItemSelectionChanged(object sender, BetterListViewItemSelectionChangedEventArgs eventArgs)
        {
            DisableEnableControls();
        }

        /// <summary>
        /// Checking a row makes it the only selected row; unchecking a row leaves no row selected.
        /// The selection change then refreshes the buttons through ItemSelectionChanged.
        /// </summary>
        private void betterListView1_ItemChecked(object sender, BetterListViewItemCheckedEventArgs eventArgs)
        {
            this.betterListView1.SelectedItems.Clear();
            eventArgs.Item.Selected = eventArgs.Item.Checked;
        }

        /// <summary>
        /// Fixed columns size to their headers, the path and progress columns grow with the list
        /// width, and the five result columns stay at 128 pixels. At the designer width of 1008,
        /// the path column gets 200 + 100 = 300 and the progress column gets 150 + 50 = 200.
        /// Errors, such as a list with fewer than 11 columns, are swallowed.
        /// </summary>
        private void betterListView1_Resize(object sender, EventArgs e)
        {
            try
            {
                int width = this.betterListView1.Width;
                this.betterListView1.Columns[0].AutoResize(BetterListViewColumnHeaderAutoResizeStyle.HeaderSize);
                this.betterListView1.Columns[1].AutoResize(BetterListViewColumnHeaderAutoResizeStyle.HeaderSize);
                this.betterListView1.Columns[2].Width = 200 + width / 10;
                this.betterListView1.Columns[3].MinimumWidth = 100;
                this.betterListView1.Columns[3].AutoResize(BetterListViewColumnHeaderAutoResizeStyle.ColumnContent);
                this.betterListView1.Columns[4].Width = 200;
                this.betterListView1.Columns[5].Width = 150 + width / 20;
                this.betterListView1.Columns[6].Width = 128;
                this.betterListView1.Columns[7].Width = 128;
                this.betterListView1.Columns[8].Width = 128;
                this.betterListView1.Columns[9].Width = 128;
                this.betterListView1.Columns[10].Width = 128;
            }
            catch { }
        }

        /// <summary>
        /// Delete removes the selected rows unless a validation is running; in that case a warning
        /// is shown instead.
        /// </summary>
        private void betterListView1_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Delete)
            {
                if (_presenter.IsValidationRunning())
                    ShowMessage(_engine.Localization.GetWithDefault("i18n_batch_delete_currently_disabled", "Currently not possible"), MessageBoxIcon.Exclamation);
                else
                    DeleteSelectedRows();
            }
        }

        /// <summary>
        /// Begin/EndUpdate batch the changes into one repaint. The buttons are refreshed afterwards
        /// because Start depends on the number of checked rows.
        /// </summary>
        public void CheckUnCheckAll(bool isCheck = true)
        {
            this.betterListView1.BeginUpdate();
            foreach (BetterListViewItem item in this.betterListView1.Items)
            {
                item.Checked = isCheck;
            }
            this.betterListView1.EndUpdate();
            DisableEnableControls();
        }

        /// <summary>
        /// Only the "Profile" column is handled: its Tag keeps the full profile path, while Text
        /// and Image come from ProfileHandler. Any other column name leaves the row unchanged. The
        /// key must belong to a listed row.
        /// </summary>
        public void UpdateRow(string key, string column, string value)
        {
            this.betterListView1.BeginUpdate();
            LinkSubItem subItem = (LinkSubItem)GetItemByKey(key).SubItems[column];
            if (column.Equals("Profile"))
            {
                subItem.Tag = value;
                subItem.Text = ProfileHandler.GetProfileName(value);
                subItem.Image = ProfileHandler.GetPicture(value);
            }
            this.betterListView1.EndUpdate();
        }

        /// <summary>
        /// Linear scan that compares each item's Key with Equals. Returns null when no row has that
        /// key.
        /// </summary>
        private BetterListViewItem GetItemByKey(string key)
        {
            foreach (BetterListViewItem item in this.betterListView1.Items)
            {
                if (item.Key.Equals(key))
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Duplicate test used by AddRow. It compares the application cell (sub-item 2)
        /// case-insensitively, so C:\Apps\0001 and c:\apps\0001 count as the same path.
        /// </summary>
        private bool IsPathListed(string path)
        {
            foreach (BetterListViewItem item in this.betterListView1.Items)
            {
                if (item.SubItems[2].Text.ToLower().Equals(path.ToLower()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// If a folder's first subfolder after sorting is named only by digits, each subfolder
        /// becomes its own row, with a wait dialog above 25 subfolders. Any other folder, and any
        /// file, becomes a single row. The path must exist, because File.GetAttributes throws
        /// otherwise. Buttons are refreshed at the end.
        /// </summary>
        public void AddRowsByPath(string path)
        {
            bool isAdded = false;
            FileAttributes attributes = File.GetAttributes(path);
            if (attributes.HasFlag(FileAttributes.Directory))
            {
                string[] subFolders = Directory.GetDirectories(path, "*", SearchOption.TopDirectoryOnly);
                // Turns each piece of a split name into an int when it parses as one and otherwise
                // keeps the string, so digit runs reach the sort comparer as numbers.
                Func<string, object> convert = str =>
                {
                    try
                    {
                        return int.Parse(str);
                    }
                    catch
                    {
                        return str;
                    }
                };
                // Builds a natural sort key. Spaces are removed and the path is split around digit
                // runs, which are kept because the pattern captures them. For example, C:\app\0010
                // gives "C:\app\", 10 and "". EnumerableComparer<object> compares these key
                // sequences.
                subFolders = subFolders.OrderBy(str => Regex.Split(str.Replace(" ", ""), "([0-9]+)").Select(convert), new EnumerableComparer<object>()).ToArray();

                if (subFolders != null && subFolders.Length != 0)
                {
                    // Only the first sorted subfolder is tested: its name after the last backslash
                    // must be all digits. When it passes, every subfolder is added.
                    if (Regex.IsMatch(subFolders[0], "\\\\[0-9]{1,}$"))
                    {
                        if (subFolders.Length > 25)
                            ShowWait(_engine.Localization.GetWithDefault("i18n_batch_loading_list", "Loading ..."), true, true);
                        int count = 0;
                        Wait.IsCancel = false;
                        foreach (string subFolder in subFolders)
                        {
                            // Each row gets a fresh GUID as its key, so keys never depend on
                            // paths. This lets the same path appear in several rows when grouped
                            // or added with Ctrl.
                            AddRow(Guid.NewGuid().ToString(), subFolder, "", "", "");
                            SetWaitProgress(subFolders.Length, count++, count.ToString() + "/" + subFolders.Length.ToString());
                            if (Wait.IsCancel)
                                break;
                        }
                        isAdded = true;
                        if (subFolders.Length > 25)
                            ShowWait(_engine.Localization.GetWithDefault("i18n_batch_loading_list", "Loading ..."), false, false);
                    }
                }
            }
            // Reached for files, for folders without subfolders, and for folders whose first
            // sorted subfolder is not numbered.
            if (!isAdded)
                AddRow(Guid.NewGuid().ToString(), path, "", "", "");
            DisableEnableControls();
        }

        /// <summary>
        /// Builds a row whose sub-items sit at fixed positions that other methods index directly: 1
        /// StartStop link, 2 application path, 3 format, 4 profile link, 5 Progress/Result link,
        /// and 6 to 10 the result slots Result1 to Result5. After an ungrouped row is added, its
        /// regional file or submissionUnit.xml can add further grouped rows for the same path.
        /// </summary>
        public void AddRow(string id, string path, string appNo, string seqNo, string subId, bool isGrouped = false)
        {
            // Control.ModifierKeys is read when the call runs, so holding Ctrl while dropping or
            // choosing a path adds a row even for a path already listed. Grouped parts always pass
            // because they share their folder's path.
            if (IsPathListed(path) && !Control.ModifierKeys.HasFlag(Keys.Control) && !isGrouped)
                return;

            BetterListViewItem item = new BetterListViewItem()
            {
                Key = id,
                Text = "",
                CheckBoxAppearance = BetterListViewCheckBoxAppearance.Modern,
                CheckEnabled = true,
                CheckState = CheckState.Unchecked
            };

            // Format detection runs for grouped rows too. They show the grouped text instead of
            // the display format, but they still use the detected format to look up their profile.
            string format = GetFormat(path);
            string displayFormat = _utility.GetDisplayFormat(format);

            item.SubItems.Add(new LinkSubItem() { Tag = "", Text = "", Name = "StartStop", Image = Properties.Resources.start16, AlignHorizontalImage = BetterListViewImageAlignmentHorizontal.AfterTextRight });
            item.SubItems.Add(new BetterListViewSubItem() { Text = path, Name = "application" });

            if (isGrouped)
            {
                // Grouped rows keep their application number, sequence number and submission id in
                // an XML Tag, which GetRowData returns as format_tag. With appNo "123", seqNo
                // "0001" and no subId, the cell reads "Grouped: 123/0001"; with subId "x" it reads
                // "Grouped: 123/0001 (x)".
                string formatTag = "<root><a>" + appNo + "</a><s>" + seqNo + "</s><i>" + subId + "</i></root>";
                string groupedText = appNo + "/" + seqNo + (!string.IsNullOrEmpty(subId) ? " (" + subId + ")" : "");
                item.SubItems.Add(new BetterListViewSubItem() { Tag = formatTag, Text = "Grouped: " + groupedText, Name = "format" });
            }
            else
            {
                item.SubItems.Add(new BetterListViewSubItem() { Text = displayFormat, Name = "format" });
            }

            item.SubItems.Add(GetProfileItem(format, isGrouped));
            // Result cells start with an empty Key and Tag rather than null. GetRowData therefore
            // writes a report entry, empty, even for rows that have never run.
            item.SubItems.Add(new LinkSubItem() { Key = "", Tag = "", Text = "", Name = "Progress/Result" });
            item.SubItems.Add(new BetterListViewSubItem() { Key = "", Tag = "", Text = "", Name = "Result1" });
            item.SubItems.Add(new BetterListViewSubItem() { Key = "", Tag = "", Text = "", Name = "Result2" });
            item.SubItems.Add(new BetterListViewSubItem() { Key = "", Tag = "", Text = "", Name = "Result3" });
            item.SubItems.Add(new BetterListViewSubItem() { Key = "", Tag = "", Text = "", Name = "Result4" });
            item.SubItems.Add(new BetterListViewSubItem() { Key = "", Tag = "", Text = "", Name = "Result5" });

            this.betterListView1.HotTracking = BetterListViewHotTracking.Underlined | BetterListViewHotTracking.DuringMouseHover | BetterListViewHotTracking.DuringSelection;
            this.betterListView1.Items.Add(item);

            // Each check runs for every ungrouped row and returns at once when its own descriptor
            // file is absent. isGrouped is passed through so that the rows these checks add do not
            // trigger the checks again.
            HandleGroupedSubmission(path, isGrouped);
            HandleGroupedSubmission_eCTD4(path, isGrouped);
        }

        /// <summary>
        /// Folders go to auto-detection with the configured detection mode, the offline flag and
        /// the config path. Files are named by extension: "report.pdf" gives "format_pdf", and a
        /// file without an extension gives "format_".
        /// </summary>
        private string GetFormat(string path)
        {
            FileAttributes attributes = File.GetAttributes(path);
            if (attributes.HasFlag(FileAttributes.Directory))
                return _autoDetect.GetSubmissionFormat(path, _engine.Configuration.Get("auto_detection_mode", ""), _utility.Configuration.OfflineValidation, _engine.Configuration.ConfigPath);
            else
                return "format_" + Path.GetExtension(path).TrimStart('.');
        }

        /// <summary>
        /// Chooses a row's default profile from &lt;ConfigPath&gt;\Profiles\AutoDetectMappings.xml,
        /// keyed by the lowercased format. The mapping file is read again for every row that is
        /// added.
        /// </summary>
        private LinkSubItem GetProfileItem(string format, bool isGrouped = false)
        {
            string profile = format;
            XmlDocument mappings = new XmlDocument();
            mappings.Load(Path.Combine(_engine.Configuration.ConfigPath, "Profiles", "AutoDetectMappings.xml"));

            // The value attribute is the base choice. A new_value together with a
            // new_value_valid_from date replaces it once that date has been reached. A missing
            // entry yields the placeholder "Please select".
            profile = XmlHelper.GetXmlValue(mappings.DocumentElement, "//appSettings/add[@key='" + profile.ToLower() + "']/@value", "Please select");
            string newProfile = XmlHelper.GetXmlValue(mappings.DocumentElement, "//appSettings/add[@key='" + format.ToLower() + "']/@new_value", "");
            string newProfileValidFrom = XmlHelper.GetXmlValue(mappings.DocumentElement, "//appSettings/add[@key='" + format.ToLower() + "']/@new_value_valid_from", "");

            if (!string.IsNullOrEmpty(newProfile) && !string.IsNullOrEmpty(newProfileValidFrom))
            {
                // The date must be in yyyy-MM-dd form. Any other layout makes ParseExact throw,
                // and the exception propagates out of AddRow.
                if (DateTime.ParseExact(newProfileValidFrom, "yyyy-MM-dd", new CultureInfo("en-US")) <= DateTime.Now)
                    profile = newProfile;
            }

            // A leading '*' in the mapped value is stripped, so "*abc.xml" becomes "abc.xml".
            if (profile.StartsWith("*"))
                profile = profile.Substring(1);

            // Grouped rows use the separate "<format>|grouped" entry instead, which overrides both
            // the base choice and the dated choice. Without such an entry they get the
            // placeholder.
            if (isGrouped)
                profile = XmlHelper.GetXmlValue(mappings.DocumentElement, "//appSettings/add[@key='" + format.ToLower() + "|grouped']/@value", "Please select");

            // Relative names are resolved under the Profiles folder: "abc.xml" becomes
            // <ConfigPath>\Profiles\abc.xml. The placeholder is left as it is and translated next.
            if (!profile.Equals("Please select") && !Path.IsPathRooted(profile))
                profile = Path.Combine(_engine.Configuration.ConfigPath, "Profiles", profile);

            if (profile.Equals("Please select"))
            {
                profile = _engine.Localization.GetWithDefault("i18n_batch_please_select", "Please select");
            }
            else
            {
                // A profile missing from the Profiles folder is looked up under the same name in
                // Profiles\Expired. The swapped path is lowercased throughout, so in that case the
                // Tag holds a lowercase path.
                if (!File.Exists(profile) && profile.StartsWith(Path.Combine(_engine.Configuration.ConfigPath, "Profiles"), StringComparison.CurrentCultureIgnoreCase))
                {
                    string expiredProfile = profile.ToLower().Replace(Path.Combine(_engine.Configuration.ConfigPath, "Profiles").ToLower(), Path.Combine(_engine.Configuration.ConfigPath, "Profiles\\Expired").ToLower());
                    if (File.Exists(expiredProfile))
                        profile = expiredProfile;
                }
            }

            // With the preference set, abc.xml is swapped for abc_Extended.xml when that file
            // exists.
            if (_utility.Configuration.PreferExtendedProfiles)
            {
                if (File.Exists(profile.Replace(".xml", "_Extended.xml")))
                    profile = profile.Replace(".xml", "_Extended.xml");
            }

            // Tag carries the full profile path that saving and running read; Text and Image come
            // from ProfileHandler.
            return new LinkSubItem()
            {
                Key = "Profile",
                Tag = profile,
                Text = ProfileHandler.GetProfileName(profile),
                Name = "profile",
                Image = ProfileHandler.GetPicture(profile),
                AlignHorizontalImage = BetterListViewImageAlignmentHorizontal.BeforeTextRight
            };
        }

        /// <summary>
        /// Sets the window title and the six named column headers in the current language, then
        /// makes every header with text sortable. Headers whose text is empty are skipped. This
        /// method is called again after a language change.
        /// </summary>
        private void Localize()
        {
            this.Text = _engine.Localization.GetWithDefault("i18n_batch_title", "ZALVAVIA eValidator Batch Processing");
            this.betterListView1.Columns[0].Text = _engine.Localization.GetWithDefault("i18n_batch_listview_check", "Check");
            this.betterListView1.Columns[1].Text = _engine.Localization.GetWithDefault("i18n_batch_listview_startstop", "Start/Stop");
            this.betterListView1.Columns[2].Text = _engine.Localization.GetWithDefault("i18n_batch_listview_application", "Application/File");
            this.betterListView1.Columns[3].Text = _engine.Localization.GetWithDefault("i18n_batch_listview_format", "Format");
            this.betterListView1.Columns[4].Text = _engine.Localization.GetWithDefault("i18n_batch_listview_profile", "Profile");
            this.betterListView1.Columns[5].Text = _engine.Localization.GetWithDefault("i18n_batch_listview_progress", "Progress/Result");

            foreach (BetterListViewColumnHeader column in this.betterListView1.Columns)
            {
                if (column.Text.Equals(""))
                    continue;
                column.SortMethod = BetterListViewSortMethod.Auto;
                column.Style = BetterListViewColumnHeaderStyle.Sortable;
            }
        }

        private void HandleGroupedSubmission(string path, bool isGrouped = false)
        {
            if (isGrouped)
                return;

            string regionalFile = Path.Combine(path, "m1", "us", "us-regional.xml");
            if (!File.Exists(regionalFile))
                return;

            XmlDocument regional = new XmlDocument();
            regional.Load(regionalFile);
            if (!(regional.SelectNodes("//application").Count > 1))
                return;

            foreach (XmlNode application in regional.SelectNodes("//application"))
            {
                if (application.Attributes["application-containing-files"].Value.Equals("True", StringComparison.CurrentCultureIgnoreCase))
                    continue;

                string appNo = application.SelectSingleNode("application-information/application-number").InnerText;
                string seqNo = application.SelectSingleNode("submission-information/sequence-number").InnerText;
                string subId = application.SelectSingleNode("submission-information/submission-id").InnerText;
                AddRow(Guid.NewGuid().ToString(), path, appNo, seqNo, subId, true);
            }
        }

        /// <summary>
        /// Does the same splitting from a submissionUnit.xml at the folder root. It needs more than
        /// one jw:componentOf1 element; components that contain a document are skipped, and each
        /// remaining component adds a grouped row. Missing ids read as empty strings. The jw prefix
        /// must be defined by XmlHelper.SetNamespaces for these XPath queries to evaluate.
        /// </summary>
        private void HandleGroupedSubmission_eCTD4(string path, bool isGrouped = false)
        {
            if (isGrouped)
                return;

            string submissionUnitFile = Path.Combine(path, "submissionUnit.xml");
            if (!File.Exists(submissionUnitFile))
                return;

            XmlDocument submissionUnit = new XmlDocument();
            submissionUnit.Load(submissionUnitFile);
            XmlNamespaceManager nsManager = new XmlNamespaceManager(submissionUnit.NameTable);
            XmlHelper.SetNamespaces(nsManager, submissionUnit);
            if (!(submissionUnit.SelectNodes("//jw:componentOf1", nsManager).Count > 1))
                return;

            foreach (XmlNode component in submissionUnit.SelectNodes("//jw:componentOf1", nsManager))
            {
                if (component.SelectSingleNode("jw:submission/jw:componentOf/jw:application/jw:component/jw:document", nsManager) != null)
                    continue;

                string appNo = XmlHelper.GetXmlValue(component, "jw:submission/jw:componentOf/jw:application/jw:id/jw:item/@extension", nsManager, "");
                string seqNo = XmlHelper.GetXmlValue(component, "jw:sequenceNumber/@value", nsManager, "");
                string subId = XmlHelper.GetXmlValue(component, "jw:submission/jw:id/jw:item/@root", nsManager, "");
                AddRow(Guid.NewGuid().ToString(), path, appNo, seqNo, subId, true);
            }
        }

        /// <summary>
        /// Derives the button states from the row count, from whether the presenter reports a
        /// running validation, and from the selected or checked rows. Start also needs at least one
        /// checked row and no multi-run reported by the presenter. Row check boxes are locked while
        /// anything runs or while IsMultiRun is set, and during a multi-run the checked rows cannot
        /// be selected.
        /// </summary>
        public void DisableEnableControls(bool buttonsOnly = false)
        {
            this._buttonDeleteSelected.Enabled = this.betterListView1.Items.Count > 0 && !_presenter.IsValidationRunning() && this.betterListView1.SelectedItems.Count > 0;
            this._buttonDeleteAll.Enabled = this.betterListView1.Items.Count > 0 && !_presenter.IsValidationRunning() && this.betterListView1.Items.Count > 0;
            this._buttonCheckAll.Enabled = this.betterListView1.Items.Count > 0 && !_presenter.IsValidationRunning();
            this._buttonUnCheckAll.Enabled = this.betterListView1.Items.Count > 0 && !_presenter.IsValidationRunning();
            this._buttonStartValidation.Enabled = this.betterListView1.Items.Count > 0 && !_presenter.IsValidationRunning() && GetCheckedRows().Count > 0 && !_presenter.IsMultiRun();
            this._buttonStopValidation.Enabled = this.betterListView1.Items.Count > 0 && _presenter.IsValidationRunning();
            this._buttonOpenList.Enabled = !_presenter.IsValidationRunning();
            this._buttonSaveList.Enabled = this.betterListView1.Items.Count > 0;
            this._buttonSaveListAs.Enabled = this.betterListView1.Items.Count > 0;

                this.betterListView1.BeginUpdate();
                foreach (BetterListViewItem item in this.betterListView1.Items)
                {
                    try
                    {
                        // Errors from a single row are ignored so that the remaining rows are
                        // still updated.
                        item.CheckEnabled = !_presenter.IsValidationRunning() && !IsMultiRun;
                        item.Selectable = !IsMultiRun || !item.Checked;
                    }
                    catch
                    {}
                }
                this.betterListView1.EndUpdate();

        }

        /// <summary>
        /// Starts the folder browser in the configured report folder when it exists, otherwise in
        /// the user's documents folder. A chosen folder is stored in the configuration, and
        /// cancelling returns focus to the window.
        /// </summary>
        public void SelectReportFolder()
        {
            string tempLocation = "";
            if (!string.IsNullOrEmpty(_utility.Configuration.ReportFolder) && Directory.Exists(_utility.Configuration.ReportFolder))
                tempLocation = Path.GetFullPath(_utility.Configuration.ReportFolder);
            else
                tempLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string fileLoc = ExtendedFolderBrowser.GetFolder(tempLocation, _engine.Localization.Get("i18n_title_please_select_report_folder"), true);
            if (!string.IsNullOrEmpty(fileLoc))
            {
                _utility.Configuration.ReportFolder = fileLoc;
            }
            else
                this.Focus();
        }

        public void CloseProgram()
        {
            this.Close();
        }

        public void SetFont()
        {
        }

        /// <summary>
        /// Detects each listed row's format and profile anew.
        /// </summary>
        public void LoadAndPopulateProfile()
        {
            _presenter.LoadListWithRescan(false);
        }

        /// <summary>
        /// Fits the columns to the list again once a list is loaded.
        /// </summary>
        public void EnableRowResizing()
        {
            betterListView1_Resize(this, EventArgs.Empty);
        }

        public PMainForm GetPresenter()
        {
            return _presenter;
        }

        /// <summary>
        /// The file path is the identity. An existing entry with the same LabelDescription is
        /// removed and the new one put first, in both the ribbon list and _utility.Configuration.RecentLists.
        /// </summary>
        public void AddToRecentItems(string file, string label)
        {
            RecentItemsPropertySet existingItem = null;
            foreach (RecentItemsPropertySet recentItem in _recentItems)
            {
                if (recentItem.LabelDescription.Equals(file))
                    existingItem = recentItem;
            }
            if (existingItem != null)
                _recentItems.Remove(existingItem);

            _recentItems.Insert(0, new RecentItemsPropertySet() { Label = label, LabelDescription = file});
            _ribbonRecentItems.RecentItems = _recentItems;
            try
            {
                // RecentLists is kept in the same order as the ribbon list: the path is removed
                // and then reinserted at index 0, and any error from the removal is ignored.
                _utility.Configuration.RecentLists.Remove(file);
            }
            catch { }
            _utility.Configuration.RecentLists.Insert(0, file);
        }

        public void SetCursor(bool isWait = false)
        {
            Cursor = isWait ? Cursors.WaitCursor : Cursors.Arrow;
        }
        
        /// <summary>
        /// Closes the splash screen first, ignoring errors when it is already gone, so that no
        /// splash screen stays on screen with the message box.
        /// </summary>
        public void ShowMessage(string text, MessageBoxIcon icon)
        {
            try
            {
                SplashScreen.CloseForm();
            }
            catch { }

            MessageBox.Show(text, "ZALVAVIA eValidator Batch Processing", MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Shows two buttons by default, and isThreeState adds Cancel. Where Cancel is offered
        /// here, only Yes lets the action proceed.
        /// </summary>
        public DialogResult ShowMessagePrompt(string text, bool isThreeState = false, MessageBoxIcon icon = MessageBoxIcon.Question)
        {
            return MessageBox.Show(text, "ZALVAVIA eValidator Batch Processing", isThreeState ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo, icon);
        }

        /// <summary>
        /// Clears the results of every row, the same as ResetResultsByKey with an empty key.
        /// </summary>
        public void ResetResults(bool promptUser)
        {
            ResetResults(null);
        }

        /// <summary>
        /// Applies a presenter update to one row. Progress/Result updates compare the new progress
        /// string with the cell's Tag. Other settings copy the named cell's text from the
        /// presenter's job row. A key that is no longer listed, for example after its row was
        /// deleted mid-run, is ignored.
        /// </summary>
        public void RefreshRow(string key, string setting)
        {
            // The presenter calls this from the job threads: the list and the timer belong to the
            // window's thread.
            if (InvokeRequired)
            {
                BeginInvoke(() => RefreshRow(key, setting));
                return;
            }
            var item = GetItemByKey(key);
            if (item != null)
            {
                if (setting.Equals("Progress/Result", StringComparison.InvariantCultureIgnoreCase))
                {
                    string progress = _presenter.GetJobRow(key)["Progress/Result"];

                    
                    // A progress string containing the localized "Completed" or "Aborted" word
                    // marks a finished job. The report path goes into Tag and Key, the result
                    // image is set, and the full string is shown. Key is what the Progress/Result
                    // link and the report-folder button open later.
                    if (progress.Contains(_engine.Localization.GetWithDefault("i18n_batch_completed", "Completed")) || progress.Contains(_engine.Localization.GetWithDefault("i18n_batch_aborted", "Aborted")))
                    {
                        ((LinkSubItem)item.SubItems["Progress/Result"]).Image = _presenter.GetReportAndColor(key).Item2;
                        ((LinkSubItem)item.SubItems["Progress/Result"]).Tag = _presenter.GetReportAndColor(key).Item1;
                        item.SubItems["Progress/Result"].Text = progress;
                        item.SubItems["Progress/Result"].Key = _presenter.GetReportAndColor(key).Item1;
                    }
                    else
                    {
                        // Live progress arrives as "<percent>;...". The cell changes only when the
                        // first field differs from the first field of the stored Tag, so repeated
                        // updates with the same percent do nothing.
                        if (!progress.Split(';')[0].Equals(((string)((LinkSubItem)item.SubItems["Progress/Result"]).Tag).Split(';')[0]))
                        {
                            try
                            {
                                // The displayed percent never goes down. The number before '%' in
                                // both the new and the shown strings is parsed with the invariant
                                // culture, and unparsable text counts as 0. With "35%" shown, a
                                // new "40%;..." displays "40%", while a new "30%;..." keeps "35%".
                                // The Tag takes the full new string either way, so a click still
                                // shows the latest step.
                                string[] txt = progress.Split('%');
                                if (txt.Any() && !string.IsNullOrEmpty(txt[0])) txt[0] = txt[0].Trim();
                                float newProgress = float.TryParse(txt[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out newProgress) ? newProgress : 0;
                                txt = item.SubItems["Progress/Result"].Text.Split('%');
                                if (txt.Any() && !string.IsNullOrEmpty(txt[0])) txt[0] = txt[0].Trim();
                                float oldProgress = float.TryParse(txt[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out oldProgress) ? oldProgress : 0;
                                if (oldProgress <= newProgress && newProgress >= 0)
                                    item.SubItems["Progress/Result"].Text = progress.Split(';')[0];
                    
                            }
                            catch{}

                            ((LinkSubItem)item.SubItems["Progress/Result"]).Tag = progress;
                        }
                    }
                }
                else
                {
                    // Copies the presenter's value into the sub-item whose Name matches setting,
                    // compared case-insensitively. Nothing changes when no cell has that name or
                    // when the job row lacks it.
                    Dictionary<string, string> jobRow = _presenter.GetJobRow(key);
                    this.betterListView1.BeginUpdate();
                    foreach (BetterListViewSubItem subItem in item.SubItems)
                    {
                        if (subItem.Name.Equals(setting, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (jobRow.ContainsKey(subItem.Name))
                                subItem.Text = jobRow[subItem.Name];
                            break;
                        }
                    }
                    this.betterListView1.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Yields the row keys lazily, in list order.
        /// </summary>
        public IEnumerable<string> GetRowKeys()
        {
            foreach(BetterListViewItem item in this.betterListView1.Items)
            {
                yield return (string)item.Key;
            }
        }

        /// <summary>
        /// Like GetRowData, but returns each cell's Tag instead of its Text. Both profile and
        /// profile_name get the profile path, and report gets the progress Tag rather than the
        /// report path held in Key. Color is added from the presenter's job row when that row has
        /// one.
        /// </summary>
        public Dictionary<string, object> GetRowDataTags(string key)
        {
            BetterListViewItem item = GetItemByKey(key);
            var rowData = new Dictionary<string, object>();
            rowData.Add("Checked", item.Checked.ToString());
            foreach (BetterListViewSubItem subItem in item.SubItems)
            {
                if (string.IsNullOrEmpty(subItem.Name))
                    continue;
                if (subItem.Name.Equals("profile", StringComparison.InvariantCultureIgnoreCase))
                {
                    rowData.Add("profile", subItem.Tag);
                    rowData.Add("profile_name", subItem.Tag);
                }
                else if (subItem.Name.Equals("Progress/Result", StringComparison.InvariantCultureIgnoreCase))
                {
                    rowData.Add(subItem.Name, subItem.Tag);
                    if (subItem.Key != null)
                    {
                        rowData.Add("report", subItem.Tag);
                        if (_presenter.GetJobRow(key) != null && _presenter.GetJobRow(key).ContainsKey("color"))
                        {
                            rowData.Add("color", _presenter.GetJobRow(key)["color"]);
                        }
                    }
                }
                else
                    rowData.Add(subItem.Name, subItem.Tag);
            }
            return rowData;
        }

        /// <summary>
        /// Renames the five result slots back to Result1 to Result5 so that AddRowCell can assign
        /// them to new result names. The slot texts are left alone; ResetResults clears those.
        /// </summary>
        public void ResetRowData(string key)
        {
            this.betterListView1.BeginUpdate();
            BetterListViewItem item = GetItemByKey(key);
            item.SubItems[6].Name = "Result1";
            item.SubItems[7].Name = "Result2";
            item.SubItems[8].Name = "Result3";
            item.SubItems[9].Name = "Result4";
            item.SubItems[10].Name = "Result5";
            this.betterListView1.EndUpdate();
        }


        /// <summary>
        /// Takes a snapshot of a row, keyed by cell name. Checked is written as "True" or "False".
        /// The profile gives its path plus its display name, and Progress/Result gives its text
        /// plus the report path from its Key and the presenter's color. Every other named cell is
        /// written by its text, with result cells under whatever names AddRowCell gave them.
        /// Dictionary.Add throws if two cells share a name.
        /// </summary>
        public Dictionary<string, string> GetRowData(string key)
        {
            BetterListViewItem item = GetItemByKey(key);
            var rowData = new Dictionary<string, string>();
            rowData.Add("Checked", item.Checked.ToString());
            foreach (BetterListViewSubItem subItem in item.SubItems)
            {
                if (string.IsNullOrEmpty(subItem.Name))
                    continue;
                if (subItem.Name.Equals("profile", StringComparison.InvariantCultureIgnoreCase))
                {
                    rowData.Add("profile", (string)subItem.Tag);
                    rowData.Add("profile_name", subItem.Text);
                }
                else if (subItem.Name.Equals("format", StringComparison.InvariantCultureIgnoreCase))
                {
                    rowData.Add("format", subItem.Text);
                    // Format cells that AddRow builds for ungrouped rows have no Tag and skip
                    // format_tag. Grouped rows, and rows loaded by AddRowFromFile, carry a Tag,
                    // which may be empty.
                    if (subItem.Tag != null)
                        rowData.Add("format_tag", (string)subItem.Tag);
                }
                else if (subItem.Name.Equals("Progress/Result", StringComparison.InvariantCultureIgnoreCase))
                {
                    rowData.Add(subItem.Name, subItem.Text);
                    if (subItem.Key != null)
                    {
                        rowData.Add("report", (string)subItem.Key);
                        if (_presenter.GetJobRow(key) != null && _presenter.GetJobRow(key).ContainsKey("color"))
                        {
                            rowData.Add("color", _presenter.GetJobRow(key)["color"]);
                        }
                    }
                }
                else
                    rowData.Add(subItem.Name, subItem.Text);
            }
            return rowData;
        }

        /// <summary>
        /// isRun true shows the start icon, meaning the row may be started; false shows the stop
        /// icon while the row's job runs. Either way the timer is started so that button states
        /// follow the job.
        /// </summary>
        public void SetRunOrStop(string key, bool isRun)
        {
            // The presenter calls this from the job threads: the list and the timer belong to the
            // window's thread.
            if (InvokeRequired)
            {
                BeginInvoke(() => SetRunOrStop(key, isRun));
                return;
            }
            this.betterListView1.BeginUpdate();
            var item = GetItemByKey(key);
            LinkSubItem subItem = (LinkSubItem)item.SubItems[1];
            if (isRun)
            {
                subItem.Image = Properties.Resources.start16;
            }
            else
            {
                subItem.Image = Properties.Resources.stop16;
            }
            this.betterListView1.EndUpdate();
            timer1.Enabled = true;

        }

        /// <summary>
        /// With no file name, asks for one in an open dialog that starts in the current list's
        /// folder. Cancelling returns false and leaves the list unchanged. The chosen or given file
        /// becomes the presenter's ListFile before LoadList reads it, then moves to the top of the
        /// recent lists and appears in the status bar.
        /// </summary>
        public bool LoadList(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                FileDialog dlg = new OpenFileDialog();
                dlg.Filter = _engine.Localization.GetWithDefault("i18n_batch_lists_in_file_dialog", "Lists (*.xml)|*.xml"); ;
                if (!string.IsNullOrEmpty(_presenter.ListFile))
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(_presenter.ListFile);
                }
                else
                    dlg.InitialDirectory = Environment.SpecialFolder.Personal.ToString();
                dlg.RestoreDirectory = true;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    _presenter.ListFile = dlg.FileName;
                }
                else
                    return false;
            }
            else
                _presenter.ListFile = fileName;

            _presenter.LoadList();
            AddToRecentItems(_presenter.ListFile, _presenter.ListFile);
            toolStripStatusLabel1.Text = _presenter.ListFile;
            DisableEnableControls();

            return true;
        }

        /// <summary>
        /// A list that was never saved or loaded has no ListFile, so Save falls through to Save As.
        /// </summary>
        public bool SaveList()
        {
            if (string.IsNullOrEmpty(_presenter.ListFile))
            {
                return SaveListAs();
            }
            else
            {
                _presenter.SaveList(_presenter.ListFile);
                toolStripStatusLabel1.Text = _presenter.ListFile;
                return true;
            }
            
        }

        /// <summary>
        /// A chosen file becomes ListFile, is written, and moves to the top of the recent lists.
        /// Cancelling returns false and writes nothing.
        /// </summary>
        public bool SaveListAs()
        {
            FileDialog dlg = new SaveFileDialog();
            dlg.Filter = _engine.Localization.GetWithDefault("i18n_batch_profiles_in_file_dialog", "Profiles (*.xml)|*.xml"); ;
            if (!string.IsNullOrEmpty(_presenter.ListFile))
            {
                dlg.InitialDirectory = Path.GetDirectoryName(_presenter.ListFile);
            }
            else
                dlg.InitialDirectory = Environment.SpecialFolder.Personal.ToString();

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                _presenter.ListFile = dlg.FileName;
                _presenter.SaveList(_presenter.ListFile);
                AddToRecentItems(_presenter.ListFile, _presenter.ListFile);
                toolStripStatusLabel1.Text = _presenter.ListFile;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Rescan variant of loading. Only the stored application path is used, and it goes through
        /// AddRowsByPath, so format, profile and grouping are detected anew and a saved folder of
        /// numbered sequences expands again. The stored check state, profile and results do not
        /// reach the list.
        /// </summary>
        public void AddRowFromFileWithRescan(XmlNode nRow)
        {
            BetterListViewItem item = new BetterListViewItem() 
            { 
                Key = nRow.Attributes["key"].Value, 
                Text = "", 
                CheckBoxAppearance = BetterListViewCheckBoxAppearance.Modern,
                CheckEnabled = true,
                CheckState = nRow.SelectSingleNode("item[@name='Checked']").InnerText.ToBool() ? CheckState.Checked : CheckState.Unchecked
            };

            var nApp = nRow.SelectSingleNode("item[@name='application']");

            if (nApp != null)
            {
                AddRowsByPath(nApp.InnerText);
            }

        }

        /// <summary>
        /// Rebuilds one row from a saved row element with a key attribute and item children named
        /// after cells. Sub-items are appended in document order, so the positions that other
        /// methods index, such as 1, 5 and 6 to 10, depend on the saved order. When anything
        /// throws, for example on a missing key attribute or a missing Checked item, the element is
        /// logged and false is returned.
        /// </summary>
        public bool AddRowFromFile(XmlNode nRow)
        {
            try
            {
                BetterListViewItem item = new BetterListViewItem()
                {
                    Key = nRow.Attributes["key"].Value,
                    Text = "",
                    CheckBoxAppearance = BetterListViewCheckBoxAppearance.Modern,
                    CheckEnabled = true,
                    CheckState = nRow.SelectSingleNode("item[@name='Checked']").InnerText.ToBool() ? CheckState.Checked : CheckState.Unchecked
                };

                foreach (XmlNode subItemNode in nRow.SelectNodes("item"))
                {
                    // The profile cell is rebuilt from the saved path and the saved profile_name.
                    // A saved placeholder, recognised by containing "please", is replaced by the
                    // placeholder in the current language.
                    if (subItemNode.Attributes["name"].Value.Equals("profile", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var profileTag = subItemNode.InnerText;
                        var profileName = nRow.SelectSingleNode("item[@name='profile_name']").InnerText;
                        if (profileName.ToLower().Contains("please"))
                            profileName = _engine.Localization.GetWithDefault("i18n_batch_please_select", profileName);

                        item.SubItems.Add(new LinkSubItem() { 
                            Key = "Profile", 
                            Tag = profileTag, 
                            Text = profileName,
                            Name = "Profile",
                            Image = ProfileHandler.GetPicture(profileTag),
                            AlignHorizontalImage = BetterListViewImageAlignmentHorizontal.BeforeTextRight
                        });
                        
                    }
                    else if (subItemNode.Attributes["name"].Value.Equals("StartStop"))
                    {
                        item.SubItems.Add(new LinkSubItem() { Tag = "", Text = "", Name = "StartStop", Image = Properties.Resources.start16, AlignHorizontalImage = BetterListViewImageAlignmentHorizontal.AfterTextRight });
                    }
                    else if (subItemNode.Attributes["name"].Value.Equals("profile_name"))
                    {
                        continue;
                    }
                    else if (subItemNode.Attributes["name"].Value.Equals("Progress", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string report = XmlHelper.GetXmlValue(nRow, "item[@name='report']", "");
                        string color = XmlHelper.GetXmlValue(nRow, "item[@name='color']", "");

                        Image img = null;
                        if (!string.IsNullOrEmpty(color))
                            img = _presenter.CreateImage(color);

                        string progressText = subItemNode.InnerText;

                        if (!string.IsNullOrEmpty(subItemNode.InnerText))
                            progressText = _engine.Localization.GetWithDefault("i18n_batch_" + progressText.ToLower(), progressText);

                        item.SubItems.Add(new LinkSubItem() { Tag = "", Key = report, Name = "Progress/Result", Text = progressText, Image = img });
                    }
                    else if (subItemNode.Attributes["name"].Value.Equals("report"))
                    {
                        // report and color, like Checked, format_tag and profile_name, are read
                        // together with the cell they belong to and get no cell of their own.
                        continue;
                    }
                    else if (subItemNode.Attributes["name"].Value.Equals("color"))
                    {
                        continue;
                    }
                    else if (subItemNode.Attributes["name"].Value.Equals("Checked"))
                    {
                        continue;
                    }
                    else if (subItemNode.Attributes["name"].Value.Equals("format_tag"))
                    {
                        continue;
                    }
                    else if (subItemNode.Attributes["name"].Value.Equals("format"))
                    {
                        // The grouped-ids XML is taken from format_tag's InnerXml, restoring the
                        // Tag that AddRow set for grouped rows.
                        var formatNode = nRow.SelectSingleNode("item[@name='format_tag']");
                        item.SubItems.Add(new BetterListViewSubItem()
                        {
                            Tag =  formatNode != null ? formatNode.InnerXml : "",
                            Key = "",
                            Name = subItemNode.Attributes["name"].Value,
                            Text = subItemNode.InnerText
                        });
                    }
                    else
                        item.SubItems.Add(new BetterListViewSubItem()
                        {
                            Tag = "",
                            Key = "",
                            Name = subItemNode.Attributes["name"].Value,
                            Text = subItemNode.InnerText
                        });
                }

                this.betterListView1.HotTracking = BetterListViewHotTracking.Underlined | BetterListViewHotTracking.DuringMouseHover | BetterListViewHotTracking.DuringSelection;
                this.betterListView1.Items.Add(item);
                // Registers the saved key with the presenter as a job row.
                _presenter.AddJobRow((string)item.Key);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading row from file{0}", nRow.InnerXml);
                return false;
            }

        }

        /// <summary>
        /// deleteAll empties the list; otherwise only the selected rows are removed. The Delete key
        /// and the ribbon delete buttons reach this method only while no validation runs.
        /// </summary>
        public void DeleteSelectedRows(bool deleteAll = false)
        {
            if (deleteAll)
            {     
                this.betterListView1.Items.Clear();
            }
            else
            {
                foreach (var item in this.betterListView1.SelectedItems)
                {
                    this.betterListView1.Items.Remove(item);
                }
            }
            DisableEnableControls();
        }

        /// <summary>
        /// Stores a named result in one of the row's five result slots. Walking the cells in
        /// SubItemComparer order, the first cell that already carries this name, or is still a free
        /// "Result" slot, takes the text, and a free slot is renamed to the name. With Result1
        /// first in that order, a first call for "Errors" renames it to "Errors", and later calls
        /// for "Errors" update it. With no match and no free slot, the value is dropped.
        /// </summary>
        public void AddRowCell(string key, string name, string text)
        {
            // The presenter calls this from the job threads: the list and the timer belong to the
            // window's thread.
            if (InvokeRequired)
            {
                BeginInvoke(() => AddRowCell(key, name, text));
                return;
            }
            this.betterListView1.BeginUpdate();
            var item = GetItemByKey(key);
            if (item != null)
            {
                var subItemsSorted = item.SubItems.ToList();
                try
                {
                    // A comparer error is ignored, and the walk then uses whatever order the
                    // copied list holds.
                    subItemsSorted.Sort(new SubItemComparer());
                }
                catch { }

                foreach (var subItem in subItemsSorted)
                {
                    if (subItem.Name.Equals(name))
                    {
                        subItem.Text = text;
                        break;
                    }
                    if (subItem.Name.StartsWith("Result"))
                    {
                        subItem.Name = name;
                        subItem.Text = text;
                        break;
                    }
                }
            }
            this.betterListView1.EndUpdate();
        }

        /// <summary>
        /// An empty or null key clears every row; otherwise only the row with that key is cleared.
        /// </summary>
        public void ResetResultsByKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                ResetResults(null);
            }
            else
            {
                ResetResults(GetItemByKey(key));
            }
        }

        /// <summary>
        /// Clears the progress text, Tag and result image, and the texts of result slots 6 to 10.
        /// Slot names stay as AddRowCell set them; ResetRowData renames them.
        /// </summary>
        public void ResetResults(BetterListViewItem item)
        {
            if (item == null)
            {
                foreach (BetterListViewItem rowItem in this.betterListView1.Items)
                {
                    rowItem.SubItems["Progress/Result"].Text = "";
                    ((LinkSubItem)rowItem.SubItems["Progress/Result"]).Tag = "";
                    ((LinkSubItem)rowItem.SubItems["Progress/Result"]).Image = null;

                    rowItem.SubItems[6].Text = "";
                    rowItem.SubItems[7].Text = "";
                    rowItem.SubItems[8].Text = "";
                    rowItem.SubItems[9].Text = "";
                    rowItem.SubItems[10].Text = "";
                }

            }
            else
            {
                item.SubItems["Progress/Result"].Text = "";
                ((LinkSubItem)item.SubItems["Progress/Result"]).Tag = "";
                ((LinkSubItem)item.SubItems["Progress/Result"]).Image = null;

                item.SubItems[6].Text = "";
                item.SubItems[7].Text = "";
                item.SubItems[8].Text = "";
                item.SubItems[9].Text = "";
                item.SubItems[10].Text = "";
            }
        }
        /// <summary>
        /// Returns the keys of the checked rows in list order. DisableEnableControls uses their
        /// count to enable Start, and RunCheckedRows uses the keys.
        /// </summary>
        public List<string> GetCheckedRows()
        {
                   
            List<string> items = new List<string>();
            for (int i = 0; i < this.betterListView1.Items.Count; i++)
            {
                if (this.betterListView1.Items[i].Checked)
                    items.Add((string)this.betterListView1.Items[i].Key);
            }
            return items;
        }

        /// <summary>
        /// Shows the start icon before asking the presenter to abort, then refreshes the buttons.
        /// </summary>
        public void AbortRow(string key)
        {
            SetRunOrStop(key, true);
            _presenter.AbortJob(key);
            DisableEnableControls();
        }

        /// <summary>
        /// The stop icon is shown first. In a multi-run the presenter gets the multi-run flag and
        /// the buttons are left to the caller. For a single start, a StartJob that returns false
        /// restores the start icon.
        /// </summary>
        public void StartRow(string key)
        {
            SetRunOrStop(key, false);
            if (IsMultiRun)
            {
                _presenter.StartJob(key, true);
            }
            else
            {
                if (!_presenter.StartJob(key))
                    SetRunOrStop(key, true);
                DisableEnableControls();
            }
        }

        /// <summary>
        /// Starts every checked row while the caller has IsMultiRun set. It then lets the presenter
        /// begin the multi-run and clears the flag, so later single starts run alone.
        /// </summary>
        public void RunCheckedRows()
        {
            foreach (var row in GetCheckedRows())
            {
                StartRow(row);
            }
            _presenter.StartMultiRun();
            IsMultiRun = false;
        }

        /// <summary>
        /// Puts the start icon on every row. Each call also restarts the timer.
        /// </summary>
        public void ResetRunningStatus()
        {
            foreach (var item in this.betterListView1.Items)
            {
                SetRunOrStop((string)item.Key, true);
            }
        }

        /// <summary>
        /// Either opens a fresh Wait dialog or closes the current one. Opening first closes any
        /// earlier dialog, ignoring errors, including when there is none. The dialog is owned by
        /// this window and kept above it. DoEvents lets it paint, and lets its cancel button set
        /// Wait.IsCancel while callers keep working on this thread. IsWait mirrors whether a dialog
        /// is up.
        /// </summary>
        public void ShowWait(string text, bool showProgress, bool isShow)
        {
            if (isShow)
            {
                try
                {
                    WaitDialog.Close();
                    WaitDialog.Dispose();
                }
                catch { }

                WaitDialog = new Wait(_engine);
                WaitDialog.ShowProgress = showProgress;
                this.StartPosition = FormStartPosition.Manual;
                WaitDialog.Owner = this;
                WaitDialog.TopMost = true;
                WaitDialog.Show();
                SetWaitText(text);
                IsWait = true;
                Application.DoEvents();
            }
            else
            {
                try
                {
                    WaitDialog.Close();
                    WaitDialog.Dispose();
                }
                catch { }
                IsWait = false;
            }

            DisableEnableControls(true);
        }

        /// <summary>
        /// DoEvents repaints the dialog with the new text before the caller resumes its work.
        /// </summary>
        public void SetWaitText(string text)
        {
            if (WaitDialog.IsDisposed) return;
            WaitDialog.SetText(text);
            Application.DoEvents();
        }

        /// <summary>
        /// Returns quietly when no dialog was ever opened or the last one has been closed, which is
        /// the case for loads of 25 items or fewer.
        /// </summary>
        public void SetWaitProgress(int max, int current, string text = null)
        {
            if (WaitDialog == null)
                return;          
            if (WaitDialog.IsDisposed)
                return;
            WaitDialog.SetProgress(max, current, text);
        }

        /// <summary>
        /// F1 opens the About box. Every other shortcut needs Ctrl still held when the key is
        /// released, because Control.ModifierKeys is read at that moment. F8 and F7 turn the log
        /// file off and on; F5 and F4 open the log file and its folder; F3 and F2 open
        /// system.config and the config folder. S, O, A, F and H act only when the matching ribbon
        /// button is enabled, so they follow DisableEnableControls.
        /// </summary>
        private void HandleKeyboardShortcuts(Keys k)
        {
            if (k.Equals(Keys.F1))
            {
                var aboutForm = new AboutForm(_engine) { Owner = this, View = this, StartPosition = FormStartPosition.CenterParent };
                aboutForm.ShowDialog();
            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) &&  (k.Equals(Keys.F8)))
            {
                //Disable LogFile
                try
                {
                    _logManager.UpdateSettings(false, false, null);
                    ShowMessage(_engine.Localization.GetWithDefault("i18n_log_disabled", "Log file disabled"), MessageBoxIcon.Information);
                }
                catch { }
            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) && (k.Equals(Keys.F7)))
            {
                //Enable LogFile
                try
                {
                    // With no log path, or with a folder that no longer exists, the user picks a
                    // folder and logging writes eV5_log.txt there. Cancelling the folder picker
                    // leaves logging as it was. Otherwise logging is turned on with the stored
                    // path.
                    if (string.IsNullOrEmpty(_logManager.LogFilePath) || !Directory.Exists(Path.GetDirectoryName(_logManager.LogFilePath)))
                    { 
                        string tempLocation = ExtendedFolderBrowser.GetFolder("", _engine.Localization.GetWithDefault("i18n_log_select", "Please select output folder for log file"), true);
                        if (!string.IsNullOrEmpty(tempLocation))
                        {
                            _logManager.UpdateSettings(true, false, Path.Combine(tempLocation, "eV5_log.txt"));
                            ShowMessage(_engine.Localization.GetWithDefault("i18n_log_enabled", "Log file enabled: ") + _logManager.ActualLogFilePath, MessageBoxIcon.Information);
                        }
                        Focus();
                    }
                    else
                    {
                        _logManager.UpdateSettings(true, false, null);
                        ShowMessage(_engine.Localization.GetWithDefault("i18n_log_enabled", "Log file enabled: ") + _logManager.ActualLogFilePath, MessageBoxIcon.Information);
                    }
                }
                catch { }
            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) && (k.Equals(Keys.F6)))
            {
            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) && (k.Equals(Keys.F5)))
            {
                //Shortcut to open Logfile
                try
                {
                    Process.Start(new ProcessStartInfo(_logManager.ActualLogFilePath) { UseShellExecute = true });
                }
                catch { }
            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) && (k.Equals(Keys.F4)))
            {
                //Shortcut to open Logfile folder
                try
                {
                    Process.Start("Explorer", Path.GetDirectoryName(_logManager.LogFilePath));
                }
                catch { }
            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) && (k.Equals(Keys.F3)))
            {
                //Shortcut to open system.config
                try
                {
                    Process.Start(new ProcessStartInfo(Path.Combine(_engine.Configuration.GetDefaultConfigPathForUser(), "system.config")) { UseShellExecute = true });
                }
                catch { }
            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) && (k.Equals(Keys.F2)))
            {
                //Shortcut to open config folder
                try
                {
                    Process.Start("Explorer", _engine.Configuration.ConfigPath);
                }
                catch { }
            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) && (k.Equals(Keys.S)))
            {
                //Shortcut Save
                if (_buttonSaveList.Enabled)
                    _buttonSaveList_ExecuteEvent(null, null);
            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) && (k.Equals(Keys.O)))
            {
                //Shortcut to open
                if (_buttonOpenList.Enabled)
                    _buttonOpenList_ExecuteEvent(null, null);
            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) && (k.Equals(Keys.A)))
            {
                //Shortcut to open app folder
                if (_buttonSelectAppFolder.Enabled)
                    _buttonSelectAppFolder_ExecuteEvent(null, null);
            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) && (k.Equals(Keys.F)))
            {
                //Shortcut to select a file
                if (_buttonSelectFile.Enabled)
                    _buttonSelectFile_ExecuteEvent(null, null);
            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) && (k.Equals(Keys.H)))
            {
                //Stop validation
                if (_buttonStopValidation.Enabled)
                    _buttonStopValidation_ExecuteEvent(null, null);
            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) && (k.Equals(Keys.R)))
            {
                //Reload list with rescan
                if (_buttonOpenList.Enabled)
                {
                    // The rescan is allowed only while the open-list button is enabled, which is
                    // while no validation runs.
                    _presenter.LoadListWithRescan(true);
                }

            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) && k.Equals(Keys.Add))
            {
                // Synthetic wheel event with delta 1 (Ctrl+Subtract passes -1), so keyboard zoom
                // follows the same path as Ctrl plus the mouse wheel.
                MainForm_MouseWheel(null, new MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 0, 0, 0, 1));

            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) && k.Equals(Keys.Subtract))
            {
                MainForm_MouseWheel(null, new MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 0, 0, 0, -1));
            }
        }

        #region Ribbon

        /// <summary>
        /// Wraps each ribbon command by its ID and attaches its handlers. The three option check
        /// boxes are then seeded from the saved configuration. The remove button and the three tabs
        /// get wrappers but no handlers here.
        /// </summary>
        private void InitializeRibbon()
        {
            _buttonOpenList = new RibbonButton(this.ribbon1, (uint)RibbonMarkupCommands.cmdButtonOpenList);
            _buttonOpenList.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonOpenList_ExecuteEvent);

            _buttonSaveList = new RibbonButton(this.ribbon1, (uint)RibbonMarkupCommands.cmdButtonSaveList);
            _buttonSaveList.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonSaveList_ExecuteEvent);

            _buttonSaveListAs = new RibbonButton(this.ribbon1, (uint)RibbonMarkupCommands.cmdButtonSaveListAs);
            _buttonSaveListAs.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonSaveListAs_ExecuteEvent);

            _buttonExit = new RibbonButton(this.ribbon1, (uint)RibbonMarkupCommands.cmdButtonExit);
            _buttonExit.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonExit_ExecuteEvent);

            _ribbonRecentItems = new RibbonRecentItems(ribbon1, (uint)RibbonMarkupCommands.cmdRecentItems);
            _ribbonRecentItems.ExecuteEvent += new EventHandler<RibbonLib.Controls.Events.ExecuteEventArgs>(_recentItems_ExecuteEvent);

            _buttonSelectAppFolder = new RibbonButton(this.ribbon1, (uint)RibbonMarkupCommands.cmdButtonSelectAppFolder);
            _buttonSelectAppFolder.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonSelectAppFolder_ExecuteEvent);

            _buttonSelectFile = new RibbonButton(this.ribbon1, (uint)RibbonMarkupCommands.cmdButtonSelectFile);
            _buttonSelectFile.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonSelectFile_ExecuteEvent);

            _buttonRemove = new RibbonButton(this.ribbon1, (uint)RibbonMarkupCommands.cmdButtonRemove);

            _buttonDeleteSelected = new RibbonButton(this.ribbon1, (uint)RibbonMarkupCommands.cmdButtonDeleteSelected);
            _buttonDeleteSelected.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonDeleteSelected_ExecuteEvent);

            _buttonDeleteAll = new RibbonButton(this.ribbon1, (uint)RibbonMarkupCommands.cmdButtonDeleteAll);
            _buttonDeleteAll.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonDeleteAll_ExecuteEvent);

            _buttonCheckAll = new RibbonButton(this.ribbon1, (uint)RibbonMarkupCommands.cmdButtonCheckAll);
            _buttonCheckAll.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonCheckAll_ExecuteEvent);

            _buttonUnCheckAll = new RibbonButton(this.ribbon1, (uint)RibbonMarkupCommands.cmdButtonUnCheckAll);
            _buttonUnCheckAll.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonUnCheckAll_ExecuteEvent);

            _buttonStartValidation = new RibbonButton(this.ribbon1, (uint)RibbonMarkupCommands.cmdButtonStartValidation);
            _buttonStartValidation.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonStartValidation_ExecuteEvent);

            _buttonStopValidation = new RibbonButton(this.ribbon1, (uint)RibbonMarkupCommands.cmdButtonStopValidation);
            _buttonStopValidation.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonStopValidation_ExecuteEvent);

            _buttonResetView = new RibbonButton(ribbon1, (uint)RibbonMarkupCommands.cmdButtonResetView);
            _buttonResetView.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonResetView_ExecuteEvent);

            _buttonSelectReportFolder = new RibbonButton(ribbon1, (uint)RibbonMarkupCommands.cmdButtonSelectReportFolder);
            _buttonSelectReportFolder.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonSelectReportFolder_ExecuteEvent);

            _buttonOpenReportFolder = new RibbonButton(ribbon1, (uint)RibbonMarkupCommands.cmdButtonOpenReportFolder);
            _buttonOpenReportFolder.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonOpenReportFolder_ExecuteEvent);

            _buttonMoreOptions = new RibbonButton(ribbon1, (uint)RibbonMarkupCommands.cmdButtonOptions);
            _buttonMoreOptions.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonMoreOptions_ExecuteEvent);

            _checkCopyZip = new RibbonCheckBox(ribbon1, (uint)RibbonMarkupCommands.cmdCheckBox_CopyReportFilesToApplication);
            _checkCopyZip.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_checkCopyZip_ExecuteEvent);

            _checkCompressReport = new RibbonCheckBox(ribbon1, (uint)RibbonMarkupCommands.cmdCheckBox_CompressReportFilesToZip);
            _checkCompressReport.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_checkCompressReport_ExecuteEvent);

            _checkPreferExtendedProfiles = new RibbonCheckBox(ribbon1, (uint)RibbonMarkupCommands.cmdCheckBox_PreferExtendedProfiles);
            _checkPreferExtendedProfiles.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_checkPreferExtendedProfiles_ExecuteEvent);

            _checkCopyZip.BooleanValue = _utility.Configuration.CopyZipToAppFolder;
            _checkCompressReport.BooleanValue = _utility.Configuration.CompressReportsToZip;
            _checkPreferExtendedProfiles.BooleanValue = _utility.Configuration.PreferExtendedProfiles;

            _buttonLicense = new RibbonButton(ribbon1, (uint)RibbonMarkupCommands.cmdButtonManageLicense);
            _buttonLicense.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonLicense_ExecuteEvent);

            _buttonSupport = new RibbonButton(ribbon1, (uint)RibbonMarkupCommands.cmdButtonSupportWebLink);
            _buttonSupport.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonSupport_ExecuteEvent);

            _buttonUserGuide = new RibbonButton(ribbon1, (uint)RibbonMarkupCommands.cmdButtonUserGuide);
            _buttonUserGuide.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonUserGuide_ExecuteEvent);




            // The language gallery fills itself in ItemsSourceReady; its preview and
            // cancel-preview handlers are empty.
            _dropDownGallery = new RibbonDropDownGallery(ribbon1, (uint)RibbonMarkupCommands.cmdLanguage);
            _dropDownGallery.ItemsSourceReady += new EventHandler<EventArgs>(_dropDownGallery_ItemsSourceReady);
            _dropDownGallery.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_dropDownGallery_ExecuteEvent);
            _dropDownGallery.PreviewEvent += new EventHandler<ExecuteEventArgs>(_dropDownGallery_OnPreview);
            _dropDownGallery.CancelPreviewEvent += new EventHandler<ExecuteEventArgs>(_dropDownGallery_OnCancelPreview);



            _cmdTabMain = new RibbonTab(this.ribbon1, (uint)RibbonMarkupCommands.cmdTabMain);
            _cmdTabOptions = new RibbonTab(this.ribbon1, (uint)RibbonMarkupCommands.cmdTabOptions);
            _cmdTabManage = new RibbonTab(this.ribbon1, (uint)RibbonMarkupCommands.cmdTabManage);

            _buttonHelp = new RibbonButton(ribbon1, (uint)RibbonMarkupCommands.cmdHelpButton);
            _buttonHelp.ExecuteEvent += new EventHandler<ExecuteEventArgs>(_buttonHelp_ExecuteEvent);
            
        }
        
        private RibbonButton _buttonOpenList;
        private RibbonButton _buttonSaveList;
        private RibbonButton _buttonSaveListAs;
        private RibbonButton _buttonExit;
        private RibbonRecentItems _ribbonRecentItems;
        private List<RecentItemsPropertySet> _recentItems;
        private RibbonButton _buttonSelectAppFolder;
        private RibbonButton _buttonSelectFile;
        private RibbonButton _buttonDeleteSelected;
        private RibbonButton _buttonDeleteAll;
        private RibbonButton _buttonCheckAll;
        private RibbonButton _buttonUnCheckAll;
        private RibbonButton _buttonStartValidation;
        private RibbonButton _buttonStopValidation;
        private RibbonButton _buttonResetView;
        private RibbonButton _buttonSelectReportFolder;
        private RibbonButton _buttonOpenReportFolder;
        private RibbonButton _buttonSearch;
        private RibbonButton _buttonMoreOptions;
        private RibbonCheckBox _checkCompressReport;
        private RibbonCheckBox _checkCopyZip;
        private RibbonCheckBox _checkPreferExtendedProfiles;
        private RibbonButton _buttonLicense;
        private RibbonButton _buttonSupport;
        private RibbonButton _buttonUserGuide;
        private RibbonDropDownGallery _dropDownGallery;
        private RibbonTab _cmdTabMain;
        private RibbonTab _cmdTabOptions;
        private RibbonTab _cmdTabManage;
        private RibbonButton _buttonHelp;
        private RibbonButton _buttonRemove;

        void _buttonOpenList_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            LoadList(null);
        }

        void _buttonSaveList_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            SaveList();
        }

        void _buttonSaveListAs_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            SaveListAs();
        }

        /// <summary>
        /// Closes from a thread-pool callback, so the ribbon's execute handler returns without
        /// waiting for the close and its FormClosing prompt.
        /// </summary>
        void _buttonExit_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            WaitCallback update = delegate(object o)
            {
                this.Close();
            };
            System.Threading.ThreadPool.QueueUserWorkItem(update);
        }

        /// <summary>
        /// Handles the recent-items menu. Choosing an entry moves it to the top and loads the list,
        /// using Label as the file name. This works because every entry here gets the same path as
        /// both Label and LabelDescription.
        /// </summary>
        void _recentItems_ExecuteEvent(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e)
        {
            if (e.Key.PropertyKey == RibbonProperties.RecentItems)
            {
                object[] items = (object[])e.CurrentValue.PropVariant.Value;
                for (int i = 0; i < items.Length; i++)
                {
                    IUISimplePropertySet item = items[i] as IUISimplePropertySet;
                    if (item != null)
                    {
                        RibbonLib.Interop.PropVariant value;
                        item.GetValue(ref RibbonProperties.Label, out value);
                        string label = (string)value.Value;
                        item.GetValue(ref RibbonProperties.LabelDescription, out value);
                        string labelDescription = (string)value.Value;

                        item.GetValue(ref RibbonProperties.Pinned, out value);
                    }
                }
            }
            else if (e.Key.PropertyKey == RibbonProperties.SelectedItem)
            {
                uint index = (uint)e.CurrentValue.PropVariant.Value;
                e.CommandExecutionProperties.GetValue(ref RibbonProperties.Label, out RibbonLib.Interop.PropVariant value);
                string label = (string)value.Value;
                e.CommandExecutionProperties.GetValue(ref RibbonProperties.LabelDescription, out RibbonLib.Interop.PropVariant labelDescriptionValue);
                string file = (string)labelDescriptionValue.Value;
                AddToRecentItems(file, label);
                
                toolStripStatusLabel1.Text = label;
                LoadList(label);
                
            }
        }

        void _ribbonQuickAccessToolbar_ExecuteEvent(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the ribbon's recent lists from the saved configuration order, skipping empty
        /// entries. Label and description are both the file path.
        /// </summary>
        void InitRecentItems()
        { 
            _recentItems = new List<RecentItemsPropertySet>();
            foreach (var list in _utility.Configuration.RecentLists)
            {
                if (string.IsNullOrEmpty(list)) continue;
                _recentItems.Add(new RecentItemsPropertySet() { Label = list, LabelDescription = list });
            }
            _ribbonRecentItems.RecentItems = _recentItems;
        }

        /// <summary>
        /// The chosen folder is remembered as the next starting point and added through
        /// AddRowsByPath, so numbered subfolders become separate rows.
        /// </summary>
        void _buttonSelectAppFolder_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            string tempLocation = "";
            if (!string.IsNullOrEmpty(_utility.Configuration.ApplicationPath) && Directory.Exists(_utility.Configuration.ApplicationPath))
                tempLocation = _utility.Configuration.ApplicationPath;
            else
                tempLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string fileLoc = ExtendedFolderBrowser.GetFolder(tempLocation, _engine.Localization.Get("i18n_title_please_select_application_folder"), true);
            if (!string.IsNullOrEmpty(fileLoc))
            {
                _utility.Configuration.ApplicationPath = fileLoc;
                AddRowsByPath(fileLoc);
            }
            else
                this.Focus();
            
            DisableEnableControls();
        }



        /// <summary>
        /// A chosen file is added as one row with a fresh key, and its path is stored as
        /// ApplicationPath.
        /// </summary>
        void _buttonSelectFile_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            string tempLocation = "";
            if (!string.IsNullOrEmpty(_utility.Configuration.ApplicationPath) && Directory.Exists(_utility.Configuration.ApplicationPath))
                tempLocation = _utility.Configuration.ApplicationPath;
            else
                tempLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string fileLoc = ExtendedFolderBrowser.GetFile(tempLocation, _engine.Localization.Get("i18n_title_please_select_application_file"));
            if (!string.IsNullOrEmpty(fileLoc))
            {
                _utility.Configuration.ApplicationPath = fileLoc;
                AddRow(Guid.NewGuid().ToString(), fileLoc, "", "", "");
                DisableEnableControls();
            }
            
            DisableEnableControls();
        }

        

        void _buttonDeleteSelected_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            DeleteSelectedRows();
        }

        /// <summary>
        /// Clearing the whole list needs Yes in a three-button prompt; No and Cancel leave the list
        /// as it is.
        /// </summary>
        void _buttonDeleteAll_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            if (DialogResult.Yes == ShowMessagePrompt(_engine.Localization.GetWithDefault("i18n_batch_clear_list_confirmation", "Remove all items from the list?"), true))
                DeleteSelectedRows(true);
        }

        void _buttonCheckAll_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            CheckUnCheckAll(true);
        }

        void _buttonUnCheckAll_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            CheckUnCheckAll(false);
        }

        /// <summary>
        /// IsMultiRun is set before RunCheckedRows so that each StartRow takes the multi-run path.
        /// The start button is forced off after the refresh.
        /// </summary>
        void _buttonStartValidation_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            IsMultiRun = true;
            RunCheckedRows();
            DisableEnableControls();
            _buttonStartValidation.Enabled = false;
            

        }

        /// <summary>
        /// Clears the multi-run flag and aborts all jobs, then keeps the wait cursor for one second
        /// while this thread sleeps.
        /// </summary>
        void _buttonStopValidation_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            SetCursor(true);
            IsMultiRun = false;
            _presenter.AbortAllJobs();
            DisableEnableControls();
            Thread.Sleep(1000);
            SetCursor();
        }

        void _buttonResetView_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            ResetResults(false);
        }

        /// <summary>
        /// Opens the configured report folder. When the first selected row has a result image, it
        /// opens the folder of the report path held in that row's Progress/Result Key instead.
        /// Errors, such as having no report folder configured, appear in a message box.
        /// </summary>
        void _buttonOpenReportFolder_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            try
            {
                string tempLocation = Path.GetFullPath(_utility.Configuration.ReportFolder);
                if (this.betterListView1.SelectedItems != null && this.betterListView1.SelectedItems.Count > 0)
                {
                    if (((LinkSubItem)this.betterListView1.SelectedItems[0].SubItems["Progress/Result"]).Image != null)
                    {
                        tempLocation = Path.GetDirectoryName((string)this.betterListView1.SelectedItems[0].SubItems["Progress/Result"].Key);
                    }
                }
                Process.Start(new ProcessStartInfo(tempLocation) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same steps as SelectReportFolder, run from the ribbon button.
        /// </summary>
        void _buttonSelectReportFolder_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            string tempLocation = "";
            if (!string.IsNullOrEmpty(_utility.Configuration.ReportFolder) && Directory.Exists(_utility.Configuration.ReportFolder))
                tempLocation = Path.GetFullPath(_utility.Configuration.ReportFolder);
            else
                tempLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string fileLoc = ExtendedFolderBrowser.GetFolder(tempLocation, _engine.Localization.Get("i18n_title_please_select_report_folder"), true);
            if (!string.IsNullOrEmpty(fileLoc))
            {
                _utility.Configuration.ReportFolder = fileLoc;
            }
            else
                this.Focus();
        }


        void _buttonMoreOptions_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            var optionsForm = new Options(_engine, _logger, _utility) { Owner = this, View = this, StartPosition = FormStartPosition.CenterParent };
            optionsForm.ShowDialog();
        }

        /// <summary>
        /// Copying the zip to the application folder needs compressed reports, so turning copying
        /// on also turns compression on, both in the configuration and on the ribbon.
        /// </summary>
        void _checkCopyZip_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            _utility.Configuration.CopyZipToAppFolder = _checkCopyZip.BooleanValue;
            if (_utility.Configuration.CopyZipToAppFolder)
            {
                _utility.Configuration.CompressReportsToZip = true;
                _checkCompressReport.BooleanValue = true;
            }
        }

        /// <summary>
        /// Turning compression off also turns copying off, so copying never stays on without
        /// compression.
        /// </summary>
        void _checkCompressReport_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            _utility.Configuration.CompressReportsToZip = _checkCompressReport.BooleanValue;
            if (!_utility.Configuration.CompressReportsToZip)
            {
                _utility.Configuration.CopyZipToAppFolder = false;
                _checkCopyZip.BooleanValue = false;
            }
        }


        /// <summary>
        /// Stores the preference. When rows exist and the user agrees, profile assignment runs
        /// again through LoadListWithRescan(false). The rescan is skipped while the open-list
        /// button is disabled, that is while validation runs.
        /// </summary>
        void _checkPreferExtendedProfiles_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            _utility.Configuration.PreferExtendedProfiles = _checkPreferExtendedProfiles.BooleanValue;
            if (!_utility.Configuration.PreferExtendedProfiles)
            {
                _utility.Configuration.PreferExtendedProfiles = false;
                _checkPreferExtendedProfiles.BooleanValue = false;
            }
            if (this.betterListView1.Items.Count > 0)
            {
                if (ShowMessagePrompt(_engine.Localization.GetWithDefault("i18n_batch_prompt_reassign", "Re-assign the Profiles?")).Equals(DialogResult.Yes))
                {
                    if (_buttonOpenList.Enabled)
                    {
                        _presenter.LoadListWithRescan(false);
                    }
                }
            }
        }

        void _buttonLicense_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            var dlg = new LicenseForm(_engine, _utility) { Owner = this, View = this, StartPosition = FormStartPosition.CenterParent };
            dlg.ShowDialog();
        }

        void _buttonSupport_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            // Opens the fixed support page through UrlUtility, limited to the configured allowed
            // browsers.
            UrlUtility.OpenInDefaultBrowser("http://www.validator-vendor.example/support/", _engine.Configuration.AllowedBrowsers, this, _engine.Localization);
        }

        /// <summary>
        /// The user guide PDF is expected in a Documentation folder next to the assembly. A missing
        /// file or missing viewer is logged, not shown.
        /// </summary>
        void _buttonUserGuide_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            var path = "";

            try
            {
                path = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "Documentation", "ZALVAVIA eValidator User Guide.pdf");
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error opening user guide: {0}", path);
            }
            
        }

        /// <summary>
        /// Rebuilds the gallery from the available languages, marking the current culture with a
        /// check image and the others with a not-selected image. It is also called directly after a
        /// language change to move the check mark.
        /// </summary>
        void _dropDownGallery_ItemsSourceReady(object sender, EventArgs e)
        {
            RibbonLib.Interop.IUICollection currentSource = _dropDownGallery.ItemsSource;

            currentSource.Clear();
            foreach (var entry in _utility.Languages)
            {
                GalleryItemPropertySet item = new GalleryItemPropertySet() { Label = entry };
                if (item.Label.Equals(_utility.Configuration.Culture))
                {
                    item.ItemImage = ribbon1.ConvertToUIImage(Properties.Resources.navigate_check);
                }
                else
                {
                    item.ItemImage = ribbon1.ConvertToUIImage(Properties.Resources.notselectedLanguage);
                }
                currentSource.Add(item);
            }
        }

        void _dropDownGallery_OnCancelPreview(object sender, ExecuteEventArgs e)
        {
        }

        void _dropDownGallery_OnPreview(object sender, ExecuteEventArgs e)
        {
        }

        /// <summary>
        /// Applies the chosen language to the configuration and to the engine's localization, and
        /// relabels the title and headers at once. Everything else changes only after a restart,
        /// which the message tells the user.
        /// </summary>
        void _dropDownGallery_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            object value ;
            _dropDownGallery.ItemsSource.GetItem(_dropDownGallery.SelectedItem, out value);

            _utility.Configuration.Culture = (value as GalleryItemPropertySet).Label;
            
            _engine.Localization.DefaultLanguage = _utility.Configuration.Culture;

            Localize();
            _dropDownGallery_ItemsSourceReady(null, null);
            ShowMessage(_engine.Localization.GetWithDefault("i18n_restart_to_apply_language_change", "You need to restart the program to fully apply the new language setting."), MessageBoxIcon.Information);
            
        }

        /// <summary>
        /// Opens the same About box as F1.
        /// </summary>
        void _buttonHelp_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            var aboutForm = new AboutForm(_engine) { Owner = this, View = this, StartPosition = FormStartPosition.CenterParent };
            aboutForm.ShowDialog();
        }

        #endregion

    }
}
