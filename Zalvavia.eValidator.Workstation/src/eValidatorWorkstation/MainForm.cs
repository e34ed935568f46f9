/*
 * Connects the main window to its presenter, PMainForm. User commands go to the presenter, and the
 * controls are repainted from the presenter's state. On Load the window restores its size, starts
 * the progress timer, localizes its texts, builds the recent menus and loads the configured binder
 * or profile. Filling the profile list selects an item, and its SelectedIndexChanged handler
 * selects the profile and resets results, which rebuilds the rule tree; selecting a tree node then
 * fills the details list. Tree nodes are keyed by item guid, so result lookups go from node name
 * to severity. SetResults, UpdateProgress and DisableEnableControls re-invoke themselves on the UI
 * thread, so they can be called from other threads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using Zalvavia.eValidator.SharedLib;
using Zalvavia.eValidator.SharedLib.Extensions;
using Zalvavia.eValidator.SharedLib.Utilities;
using Zalvavia.Workflow.Backbones.AutoDetect;
using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.Profiles;

namespace Zalvavia.eValidator.Workstation
{
    /// <summary>
    /// The Workstation's main window (view of PMainForm): a command bar, the profiles of the
    /// loaded binder, the rule tree of the selected profile with a severity mark per item, the
    /// details of the selected node and a status bar with the run's progress and totals.
    /// </summary>
    public partial class MainForm : Form, IMainForm
    {
        private readonly IEngineContainer _engine;
        private readonly ILogger _logger;
        private readonly IUtility _utility;
        private readonly PMainForm _presenter;
        /// <summary>
        /// The current wait dialog. ShowWaitExt replaces it on each call, and DisableEnableControls
        /// treats it as busy while it is undisposed and visible.
        /// </summary>
        private Wait WaitDialog;
        /// <summary>
        /// A snapshot of the nodes whose TreeNode.IsVisible was true when GetVisibleNodes last ran;
        /// PopulateTree refreshes it after each rebuild.
        /// </summary>
        private List<TreeNode> _visibleNodes = new();
        /// <summary>
        /// Backing field of SelectedApp. MainForm_Load writes it directly, so loading the stored
        /// path neither rewrites the configuration nor adds to the recent list.
        /// </summary>
        private string _selectedApp;
        /// <summary>
        /// Display labels of recent profile paths learned in this session. Keys ignore case,
        /// matching the case-insensitive de-duplication in AddToRecentItems. The labels are kept in
        /// memory only, and RebuildRecentMenus falls back to GetProfileName for paths missing here.
        /// </summary>
        private readonly Dictionary<string, string> _recentLabels = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// btnSearch_Click sets this flag and opens no further search window while it is true.
        /// </summary>
        public bool SearchDialogOpened;

        /// <summary>
        /// The presenter is created after InitializeComponent, so the controls already exist when
        /// PMainForm receives this view.
        /// </summary>
        public MainForm(IEngineContainer engine, ILogger logger, IUtility utility, IAutoDetect autoDetect)
        {
            _engine = engine;
            _logger = logger;
            _utility = utility;
            InitializeComponent();
            _presenter = new PMainForm(this, engine, logger, utility, autoDetect);
        }

        public string SelectedApp
        {
            get => _selectedApp;
            // Writes the configuration's ApplicationPath and the label, then refreshes the command
            // state. A null or empty value clears the path without touching the
            // recent-applications list.
            set
            {
                _selectedApp = value;
                _utility.Configuration.ApplicationPath = value;
                lblApplication.Text = value;
                if (!string.IsNullOrEmpty(value)) AddToRecentApps(value);
                DisableEnableControls();
            }
        }

        public PMainForm GetPresenter() => _presenter;

        #region Start and close

        /// <summary>
        /// The order matters: texts are localized and the recent menus built before the profile is
        /// loaded, which fills the list and the tree.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            Text = "ZALVAVIA eValidator Workstation";
            lblStatus.Text = _utility.GetStatusBarText();
            // The stored size is applied only when both dimensions are positive; otherwise the
            // designer size stays.
            if (_utility.MainWindowWidth > 0 && _utility.MainWindowHeight > 0)
                Size = new Size(_utility.MainWindowWidth, _utility.MainWindowHeight);
            // A non-positive configured interval keeps the timer's designer interval, but the
            // timer starts either way.
            if (_utility.ProgressTimerMilliseconds > 0) timerProgress.Interval = _utility.ProgressTimerMilliseconds;
            timerProgress.Start();
            L10N();
            RebuildRecentMenus();
            _selectedApp = _utility.Configuration.ApplicationPath;
            lblApplication.Text = _selectedApp;
            LoadAndPopulateProfile();
        }

        /// <summary>
        /// Auto-start fires only when btnStart is enabled, which DisableEnableControls allows only
        /// with a selected profile, no running validation and no visible wait dialog.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            SplashScreen.CloseForm();
            if (_utility.IsAutoStart && btnStart.Enabled)
                btnStart_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Closing runs in stages. A running validation needs a Yes, which aborts it; any other
        /// answer cancels the close. Then each dirty profile gets a Yes/No/Cancel prompt, and
        /// Cancel keeps the window open, although earlier saves and the abort have already
        /// happened. The window size and the configuration are saved only when every prompt lets
        /// the close proceed.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_presenter.IsValidationRunning)
            {
                if (ShowMessagePrompt(_engine.Localization.GetWithDefault("i18n_prompt_abort_validation", "A validation is running. Stop it and close?")) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
                _presenter.AbortValidation();
            }

            // The dirty list is copied with ToList before any SaveProfile call runs inside the
            // loop.
            foreach (var path in _presenter.GetDirtyProfiles().ToList())
            {
                var answer = ShowMessagePrompt(_engine.Localization.GetWithDefault("i18n_prompt_save_profile", "Save the changes to the profile?") + Environment.NewLine + path, true);
                if (answer == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                if (answer == DialogResult.Yes)
                    _presenter.SaveProfile(path, false, false, false);
            }

            _utility.MainWindowWidth = Width;
            _utility.MainWindowHeight = Height;
            _utility.SaveConfig();
        }

        public void CloseProgram()
        {
            Close();
        }

        #endregion

        #region Profile, binder and rule tree

        /// <summary>
        /// Loads the binder, or else the single profile, of the user configuration.
        /// </summary>
        public void LoadAndPopulateProfile()
        {
            // A configured binder takes precedence over a single profile. A relative path is
            // resolved under ConfigPath\Profiles, e.g. "rules.xml" becomes
            // ConfigPath\Profiles\rules.xml.
            var path = !string.IsNullOrEmpty(_utility.Configuration.ProfileBinder) ? _utility.Configuration.ProfileBinder : _utility.Configuration.Profile;
            if (string.IsNullOrEmpty(path)) return;
            if (!Path.IsPathRooted(path))
                path = Path.Combine(_engine.Configuration.ConfigPath, "Profiles", path);
            LoadProfile(path);
        }

        /// <summary>
        /// A null name from the presenter means nothing was loaded under that path. The panel is
        /// still repopulated from ProfileInfoSet, but the path is not added to the recent profiles.
        /// </summary>
        private void LoadProfile(string path)
        {
            var name = _presenter.LoadBinderOrProfile(path);
            if (name == null)
            {
                PopulateBinderPanel(true);
                return;
            }
            AddToRecentItems(path, name);
            PopulateBinderPanel(true);
        }

        /// <summary>
        /// Each profile's picture is stored in the image list under its path, and the ListViewItem
        /// takes that path as its image key; profiles without a picture show no image. The item's
        /// Name is also the path, so Items[path] finds it later.
        /// </summary>
        public void PopulateBinderPanel(bool doReset)
        {
            listViewProfiles.BeginUpdate();
            listViewProfiles.Items.Clear();
            imageListProfiles.Images.Clear();
            foreach (var info in _presenter.ProfileInfoSet)
            {
                var picture = GetProfilePicture(info.Path);
                if (picture != null) imageListProfiles.Images.Add(info.Path, picture);
                listViewProfiles.Items.Add(new ListViewItem(info.Name, info.Path) { Name = info.Path, Tag = info });
            }
            listViewProfiles.EndUpdate();

            // The profile the binder marks as default wins; otherwise the first one is taken. With
            // no profiles, the tree and the details are cleared.
            var first = _presenter.ProfileInfoSet.FirstOrDefault(p => p.IsDefault) ?? _presenter.ProfileInfoSet.FirstOrDefault();
            if (first == null)
            {
                treeViewRules.Nodes.Clear();
                listViewDetails.Items.Clear();
                DisableEnableControls();
                return;
            }
            // Selecting the item raises SelectedIndexChanged, which selects the profile.
            listViewProfiles.Items[first.Path].Selected = true;
            // With doReset, the results are reset once more after the selection handler has run.
            if (doReset) ResetResults(false);
        }

        private void listViewProfiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the list also raises this event with no selected item, so that case returns
            // here, as does any change made while a validation runs.
            if (listViewProfiles.SelectedItems.Count == 0 || _presenter.IsValidationRunning) return;
            // Also for the same path: a reloaded binder has new handlers.
            var path = ((ProfileInfo)listViewProfiles.SelectedItems[0].Tag).Path;
            _presenter.SetSelectedProfile(path);
            // A binder entry without a loaded profile (no name, not licensed) is not selectable.
            if (path != _presenter.SelectedProfile) return;
            // The profile's images are created before ResetResults rebuilds the tree for it.
            _presenter.CreateImages(path);
            ResetResults(false);
        }

        /// <summary>
        /// Returns null both when the presenter throws, after logging the error, and when its
        /// result is not an Image.
        /// </summary>
        public Image GetProfilePicture(string profile)
        {
            try
            {
                return _presenter.GetProfilePicture(profile) as Image;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "No picture for {0}", profile);
                return null;
            }
        }

        /// <summary>
        /// The user is prompted only when promptUser is set and results exist, and any answer but
        /// Yes keeps them. Without a selected profile nothing is reset. populateTree false resets
        /// the presenter but keeps the current tree.
        /// </summary>
        public void ResetResults(bool promptUser, bool populateTree = true)
        {
            if (promptUser && _presenter.HasResults &&
                ShowMessagePrompt(_engine.Localization.GetWithDefault("i18n_prompt_reset_results", "Discard the current results?")) != DialogResult.Yes)
                return;
            if (_presenter.SelectedProfile == null) return;
            _presenter.ResetResults(true);
            if (populateTree) PopulateTree();
            DisableEnableControls();
        }

        /// <summary>
        /// Fills the rule tree with the visible groups and rules of the selected profile; each
        /// node is named by its item's guid.
        /// </summary>
        private void PopulateTree()
        {
            // The severity image list is cleared together with the tree. SetResults(null, null)
            // then re-adds one image per severity level as it marks every node, after which the
            // visible-node snapshot is taken and the first node with details is selected.
            treeViewRules.BeginUpdate();
            treeViewRules.Nodes.Clear();
            imageListSeverity.Images.Clear();
            foreach (var group in _presenter.GetRootGroups())
            {
                if (group.IsVisible) AddNode(treeViewRules.Nodes, group);
            }
            treeViewRules.EndUpdate();
            SetResults(null, null);
            GetVisibleNodes();
            var first = _presenter.GetFirstNodeWithDetails();
            if (first != null) SelectItem(first, null);
            Text = "ZALVAVIA eValidator Workstation - " + PMainForm.GetProfileDescription();
        }

        /// <summary>
        /// The node key is the item's guid, and the text is the localized item name, falling back
        /// to the name itself. Disabled items are grayed out. Activities are leaves; composites
        /// recurse into their visible composite children only.
        /// </summary>
        private void AddNode(TreeNodeCollection nodes, IWorkflowCompositeItem item)
        {
            var node = nodes.Add(item.Guid, _engine.Localization.GetWithDefault(item.Name, item.Name));
            node.Tag = item;
            if (!item.IsEnabled) node.ForeColor = SystemColors.GrayText;
            if (item is IWorkflowActivity) return;
            foreach (var child in _presenter.GetCompositeChildren(item).OfType<IWorkflowCompositeItem>())
            {
                if (child.IsVisible) AddNode(node.Nodes, child);
            }
        }

        public void SetSelectedProfileCheckboxes(bool showCheckBoxes)
        {
            listViewProfiles.CheckBoxes = showCheckBoxes;
        }

        public void HideNotSelectedProfilesAndExpandSelected()
        {
            // Unchecked items are removed only while checkboxes are shown; without checkboxes
            // nothing is removed, but the tree is still fully expanded. ToList copies the matches
            // before removing them from the collection being filtered.
            foreach (ListViewItem item in listViewProfiles.Items.Cast<ListViewItem>().Where(i => listViewProfiles.CheckBoxes && !i.Checked).ToList())
            {
                listViewProfiles.Items.Remove(item);
            }
            treeViewRules.ExpandAll();
        }

        public void GetVisibleNodes()
        {
            _visibleNodes = AllNodes(treeViewRules.Nodes).Where(n => n.IsVisible).ToList();
        }

        /// <summary>
        /// Walks the tree depth-first in pre-order: a root A with children B and C yields A, B, C.
        /// </summary>
        private static IEnumerable<TreeNode> AllNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (var child in AllNodes(node.Nodes)) yield return child;
            }
        }

        /// <summary>
        /// Yields the parent chain from the nearest parent up to the root; a root node yields
        /// nothing.
        /// </summary>
        private static IEnumerable<TreeNode> Ancestors(TreeNode node)
        {
            for (var parent = node.Parent; parent != null; parent = parent.Parent) yield return parent;
        }

        public void SelectItem(string guid, string searchText)
        {
            // The guid is matched against node names across the whole tree. If it finds nothing,
            // the first node in pre-order whose text contains searchText, ignoring case under the
            // current culture, is used. If both fail, the selection stays as it is.
            var node = string.IsNullOrEmpty(guid) ? null : treeViewRules.Nodes.Find(guid, true).FirstOrDefault();
            if (node == null && !string.IsNullOrEmpty(searchText))
                node = AllNodes(treeViewRules.Nodes).FirstOrDefault(n => n.Text.Contains(searchText, StringComparison.CurrentCultureIgnoreCase));
            if (node == null) return;
            // Setting SelectedNode raises AfterSelect, which refills the details list.
            treeViewRules.SelectedNode = node;
            node.EnsureVisible();
        }

        public void UpdateProfileName(string newName)
        {
            PMainForm.SetProfileDescription(newName);
            // When no profile is selected, the "" key avoids calling ContainsKey with null.
            if (listViewProfiles.Items.ContainsKey(_presenter.SelectedProfile ?? ""))
                listViewProfiles.Items[_presenter.SelectedProfile].Text = newName;
            Text = "ZALVAVIA eValidator Workstation - " + newName;
            DisableEnableControls();
        }

        private void treeViewRules_AfterSelect(object sender, TreeViewEventArgs e)
        {
            PopulateDetailsPanel();
        }

        /// <summary>
        /// Lists the selected node's rules (or the rule itself) with severity, findings and state.
        /// </summary>
        public void PopulateDetailsPanel()
        {
            listViewDetails.BeginUpdate();
            listViewDetails.Items.Clear();
            // An activity lists itself; a composite lists its visible composite children one level
            // deep. Items hidden from results are skipped, and each row's image key is the rule
            // guid.
            var node = treeViewRules.SelectedNode;
            if (node?.Tag is IWorkflowCompositeItem item)
            {
                var rules = item is IWorkflowActivity ? new[] { item } : _presenter.GetCompositeChildren(item).OfType<IWorkflowCompositeItem>().Where(c => c.IsVisible).ToArray();
                var results = _presenter.GetResults();
                foreach (var rule in rules)
                {
                    if (_presenter.IsHiddenFromResults(rule.Guid)) continue;
                    var severity = _presenter.GetResultSeverityForItem(rule.Guid);
                    var row = listViewDetails.Items.Add(rule.Guid, _engine.Localization.GetWithDefault(rule.Name, rule.Name), rule.Guid);
                    row.Tag = rule;
                    // Only positive severities get a name. The levels 0 and -1, which UpdateTotals
                    // counts as Passed and Skipped, leave the column empty.
                    row.SubItems.Add(severity > 0 ? _presenter.GetSeverity(severity)?.Name : "");
                    // Before any run the results are null, so the findings column stays empty.
                    row.SubItems.Add(results != null && results.TryGetValue(rule.Guid, out var r) ? r.FindingsCount.ToString() : "");
                    row.SubItems.Add(rule.IsEnabled ? "" : _engine.Localization.GetWithDefault("i18n_disabled", "disabled"));
                }
            }
            listViewDetails.EndUpdate();
        }

        #endregion

        #region Results and progress

        /// <summary>
        /// Refreshes the severity marks of all nodes (guid null) or of one node, then the totals
        /// and the details.
        /// </summary>
        public void SetResults(string guid, string newGuid)
        {
            // Calls from another thread are marshalled synchronously to the UI thread.
            if (InvokeRequired)
            {
                Invoke(() => SetResults(guid, newGuid));
                return;
            }
            // One item's node is refreshed with its subtree and its ancestors, whose severity
            // follows their children.
            var nodes = guid == null ? AllNodes(treeViewRules.Nodes) : treeViewRules.Nodes.Find(guid, true).SelectMany(n => AllNodes(n.Nodes).Prepend(n).Concat(Ancestors(n)));
            // For a rule R under group G under root X, refreshing R marks R and its subtree first,
            // then G, then X.
            foreach (var node in nodes.ToList())
            {
                var severity = _presenter.GetResultSeverityForItem(node.Name);
                // The image key is the severity as text, e.g. -1 gives "-1". Each level's image is
                // fetched once per tree build. If GetImage throws, that node keeps its previous
                // image key.
                var key = severity.ToString();
                if (!imageListSeverity.Images.ContainsKey(key))
                {
                    try
                    {
                        imageListSeverity.Images.Add(key, _presenter.GetImage(severity));
                    }
                    catch
                    {
                        continue;
                    }
                }
                node.ImageKey = node.SelectedImageKey = key;
            }
            // newGuid only scrolls its node into view; its mark is not refreshed unless it lies in
            // the set above.
            if (!string.IsNullOrEmpty(newGuid))
                treeViewRules.Nodes.Find(newGuid, true).FirstOrDefault()?.EnsureVisible();
            UpdateTotals();
        }

        public void UpdateTotals()
        {
            // Without results or a selected profile the totals label keeps its previous text.
            if (_presenter.GetResults() == null || _presenter.SelectedProfile == null) return;
            var parts = new List<string>();
            foreach (var severity in _presenter.GetSeveritiesFull())
                parts.Add(severity.Name + ": " + _presenter.GetTotalsBySeverity(severity.Level));
            // Level 0 counts passed items and -1 skipped ones; both follow the named severities.
            parts.Add(_engine.Localization.GetWithDefault("i18n_passed", "Passed") + ": " + _presenter.GetTotalsBySeverity(0));
            parts.Add(_engine.Localization.GetWithDefault("i18n_skipped", "Skipped") + ": " + _presenter.GetTotalsBySeverity(-1));
            lblTotals.Text = string.Join("   ", parts);
        }

        public void UpdateProgress(string step = null, string note = null)
        {
            if (InvokeRequired)
            {
                Invoke(() => UpdateProgress(step, note));
                return;
            }
            // ProgressMain is read as a percentage and clamped, e.g. 130.7 becomes 130 and then
            // 100. The step bar is scaled to 0–100, e.g. step 3 of 8 gives 37. A non-positive
            // maximum shows 0 and avoids dividing by zero.
            progressMain.Value = Math.Clamp((int)_presenter.ProgressMain, 0, 100);
            progressStep.Value = _presenter.ProgressStepMax > 0 ? Math.Clamp((int)(_presenter.ProgressStep * 100 / _presenter.ProgressStepMax), 0, 100) : 0;
            lblProgressMain.Text = _presenter.ProgressTextMain;
            // The step label changes only when a step is passed; a non-empty note is appended
            // after " - ".
            if (step != null) lblProgressStep.Text = string.IsNullOrEmpty(note) ? step : step + " - " + note;
        }

        /// <summary>
        /// Profiles that set p_use_progress_variables report no progress events; the presenter
        /// then reads the progress variables on each tick.
        /// </summary>
        private void timerProgress_Tick(object sender, EventArgs e)
        {
            if (_presenter.IsValidationRunning && PMainForm.GetProfileVariable("p_use_progress_variables", false))
                _presenter.ValidationProgress(null);
        }

        public void ShowAds(bool hasParent)
        {
            // The branding text is preferred over the license text, and the label is hidden when
            // the chosen text is empty.
            lblAds.Text = _engine.License.BrandingText ?? _engine.License.LicenseInfoText;
            lblAds.Dock = hasParent ? DockStyle.Bottom : DockStyle.Top;
            lblAds.Visible = !string.IsNullOrEmpty(lblAds.Text);
        }

        #endregion

        #region Commands

        private void btnOpenProfile_Click(object sender, EventArgs e)
        {
            // ProfileSelect.SelectedProfile is static. It is preset to the current profile and
            // read back after the dialog; Cancel or an empty choice changes nothing.
            var profileSelect = new ProfileSelect(_engine) { Owner = this, View = this, Pictures = Properties.Resources.ResourceManager, StartPosition = FormStartPosition.CenterParent };
            ProfileSelect.SelectedProfile = _presenter.SelectedProfile;
            if (profileSelect.ShowDialog(this) != DialogResult.OK || string.IsNullOrEmpty(ProfileSelect.SelectedProfile)) return;
            OpenProfile(ProfileSelect.SelectedProfile);
        }

        private void OpenProfile(string path)
        {
            // The profile is loaded in any case, but it is stored as the configured profile only
            // when no binder is configured, because a binder takes precedence in
            // LoadAndPopulateProfile.
            if (!Path.IsPathRooted(path))
                path = Path.Combine(_engine.Configuration.ConfigPath, "Profiles", path);
            LoadProfile(path);
            if (!string.IsNullOrEmpty(_utility.Configuration.ProfileBinder)) return;
            _utility.Configuration.Profile = path;
        }

        private void btnSelectApplication_Click(object sender, EventArgs e)
        {
            var title = _engine.Localization.GetWithDefault("i18n_ribSelectApplication", "Select Application/Dossier for validation");
            // A folder picker is shown when no profile is selected or the profile needs a folder;
            // otherwise a file picker. An empty result keeps the current application.
            var path = _presenter.SelectedProfile == null || _presenter.IsFolderRequired()
                ? ExtendedFolderBrowser.GetFolder(SelectedApp, title, false)
                : ExtendedFolderBrowser.GetFile(SelectedApp, title);
            if (!string.IsNullOrEmpty(path)) SelectedApp = path;
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // Auto-start and Ctrl+Enter reach this handler too, so it checks the state itself.
            // Results are reset before the run, and the branding label is hidden.
            if (_presenter.SelectedProfile == null || _presenter.IsValidationRunning) return;
            ResetResults(false);
            lblAds.Visible = false;
            _presenter.Run();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            _presenter.AbortValidation();
            DisableEnableControls();
        }

        private void btnShowReport_Click(object sender, EventArgs e)
        {
            try
            {
                _presenter.GetReportFile().OpenWithDefaultApplication();
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, MessageBoxIcon.Error);
            }
        }

        private void btnSaveProfile_Click(object sender, EventArgs e)
        {
            var path = _presenter.SelectedProfile;
            // A protected profile is saved through a Save As dialog that starts at its current
            // folder and name; Cancel skips the save. Save errors are logged and shown, not
            // rethrown.
            if (_presenter.IsProtected())
            {
                using var dialog = new SaveFileDialog { Filter = "Profile (*.xml)|*.xml", InitialDirectory = Path.GetDirectoryName(path), FileName = Path.GetFileName(path) };
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                path = dialog.FileName;
            }
            try
            {
                _presenter.SaveProfile(path, false, true, false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving profile {0}", path);
                ShowMessage(ex.Message, MessageBoxIcon.Error);
            }
        }

        private void btnProfileSettings_Click(object sender, EventArgs e)
        {
            using var dialog = new ProfileSettings(_engine) { View = this, StartPosition = FormStartPosition.CenterParent };
            dialog.ShowDialog(this);
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            // Only one search window is opened while the flag is set.
            if (SearchDialogOpened) return;
            new SearchForm(_engine, _logger) { View = this, Owner = this, StartPosition = FormStartPosition.CenterParent }.Show(this);
            SearchDialogOpened = true;
        }

        private async void btnUpdates_Click(object sender, EventArgs e)
        {
            await _presenter.CheckForUpdates(true, true, true, false);
        }

        private void btnAbout_Click(object sender, EventArgs e)
        {
            using var dialog = new AboutForm(_engine, _logger) { View = this, StartPosition = FormStartPosition.CenterParent };
            dialog.ShowDialog(this);
        }

        private void menuToggleEnabled_Click(object sender, EventArgs e)
        {
            // The presenter returns the item's new enabled state. The node color follows it, and
            // the details are refilled so the State column matches.
            if (treeViewRules.SelectedNode?.Tag is not IWorkflowCompositeItem item) return;
            var isEnabled = _presenter.DisableEnableItem(item.Guid, false, true);
            treeViewRules.SelectedNode.ForeColor = isEnabled ? SystemColors.WindowText : SystemColors.GrayText;
            PopulateDetailsPanel();
        }

        private void menuRuleHelp_Click(object sender, EventArgs e)
        {
            // A selected details row takes precedence over the tree node. Only activities have
            // help, so a selected group opens nothing. The short text falls back to the name, and
            // the help to "".
            var item = (listViewDetails.SelectedItems.Count > 0 ? listViewDetails.SelectedItems[0].Tag : treeViewRules.SelectedNode?.Tag) as IWorkflowActivity;
            if (item == null) return;
            using var dialog = new RuleHelp(_engine) { View = this, RuleText = item.ShortText ?? item.Name, RuleComment = item.Help ?? "", StartPosition = FormStartPosition.CenterParent };
            dialog.ShowDialog(this);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Keys are matched exactly, so for example Ctrl+Shift+S is not in this map. A matched
            // shortcut is consumed even when its button is disabled and nothing happens.
            var commands = new Dictionary<Keys, ToolStripItem>
            {
                { Keys.Control | Keys.Enter, btnStart }, { Keys.Control | Keys.A, btnSelectApplication }, { Keys.Control | Keys.H, btnStop },
                { Keys.Control | Keys.R, btnShowReport }, { Keys.Control | Keys.S, btnSaveProfile },
            };
            if (commands.TryGetValue(keyData, out var command))
            {
                if (command.Enabled) command.PerformClick();
                return true;
            }
            // F10 and F11 are compared without modifiers and only act when a profile is selected.
            // The report goes to the temp folder, e.g. C:\p\rules.xml gives rules_content.html.
            if ((keyData & Keys.KeyCode) is Keys.F10 or Keys.F11 && _presenter.SelectedProfile != null)
            {
                // F10/F11: profile content report, with Ctrl the extended one; F11 includes disabled items.
                var report = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(_presenter.SelectedProfile) + "_content.html");
                _presenter.RequestProfileReport(report, keyData.HasFlag(Keys.Control), (keyData & Keys.KeyCode) == Keys.F11);
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        public void SelectReportFolder()
        {
            // An empty result, such as a cancelled dialog, keeps the current report folder.
            var folder = ExtendedFolderBrowser.GetFolder(_utility.Configuration.ReportFolder, _engine.Localization.GetWithDefault("i18n_select_report_folder", "Please select the report folder"), true);
            if (!string.IsNullOrEmpty(folder)) _utility.Configuration.ReportFolder = folder;
        }

        #endregion

        #region Recent items

        /// <summary>
        /// The path moves to the front, with duplicates removed regardless of case, and the list is
        /// cut to MaxRecentApps, the same limit used for applications. For example, with a limit of
        /// 5 and 6 entries, RemoveRange(5, 1) drops the oldest.
        /// </summary>
        public void AddToRecentItems(string file, string label)
        {
            var recent = _utility.Configuration.RecentProfiles;
            recent.RemoveAll(r => r.Equals(file, StringComparison.OrdinalIgnoreCase));
            recent.Insert(0, file);
            if (recent.Count > _utility.MaxRecentApps) recent.RemoveRange(_utility.MaxRecentApps, recent.Count - _utility.MaxRecentApps);
            _recentLabels[file] = label;
            RebuildRecentMenus();
        }

        public void AddToRecentApps(string path)
        {
            // A missing configuration list is replaced by a new one, which is stored back below.
            var recent = GetRecentApps();
            recent.RemoveAll(r => r.Equals(path, StringComparison.OrdinalIgnoreCase));
            recent.Insert(0, path);
            if (recent.Count > _utility.MaxRecentApps) recent.RemoveRange(_utility.MaxRecentApps, recent.Count - _utility.MaxRecentApps);
            _utility.Configuration.RecentApplications = recent;
            RebuildRecentMenus();
        }

        public List<string> GetRecentApps()
        {
            return _utility.Configuration.RecentApplications ?? new List<string>();
        }

        /// <summary>
        /// The foreach variable is fresh in each iteration, so each menu item's handler opens its
        /// own path. A label comes from this session's labels, then from GetProfileName, then falls
        /// back to the path itself.
        /// </summary>
        private void RebuildRecentMenus()
        {
            menuRecentProfiles.DropDownItems.Clear();
            foreach (var file in _utility.Configuration.RecentProfiles ?? new List<string>())
            {
                var label = _recentLabels.TryGetValue(file, out var known) ? known : _utility.GetProfileName(file);
                menuRecentProfiles.DropDownItems.Add(string.IsNullOrEmpty(label) ? file : label, null, (s, e) => OpenProfile(file)).ToolTipText = file;
            }
            menuRecentApps.DropDownItems.Clear();
            foreach (var app in GetRecentApps())
                menuRecentApps.DropDownItems.Add(app, null, (s, e) => SelectedApp = app);
        }

        #endregion

        #region IForm, IDialogManager

        /// <summary>
        /// Commands follow the presenter's state: nothing runs without a profile, and only Stop
        /// works while a validation runs.
        /// </summary>
        public void DisableEnableControls(bool buttonsOnly = false)
        {
            // The Report button is enabled after a completed run or an aborted one with results.
            // buttonsOnly, as used by ShowWaitExt, skips the profile list, the toggle menu and the
            // cursor.
            if (InvokeRequired)
            {
                Invoke(() => DisableEnableControls(buttonsOnly));
                return;
            }
            var running = _presenter.IsValidationRunning;
            var hasProfile = _presenter.SelectedProfile != null;
            var isWait = WaitDialog is { IsDisposed: false, Visible: true };
            btnOpenProfile.Enabled = !running && !isWait;
            menuRecentProfiles.Enabled = btnOpenProfile.Enabled;
            btnSelectApplication.Enabled = !running && !isWait;
            btnStart.Enabled = hasProfile && !running && !isWait;
            btnStop.Enabled = running;
            btnShowReport.Enabled = !running && (_presenter.IsValidationCompleted || _presenter.IsValidationAbortedWithResults);
            btnSaveProfile.Enabled = hasProfile && !running && _presenter.IsDirty();
            btnProfileSettings.Enabled = hasProfile && !running;
            btnSearch.Enabled = hasProfile;
            btnUpdates.Enabled = !running && !_presenter.IsConfigurationUpdateRunning;
            if (buttonsOnly) return;
            listViewProfiles.Enabled = !running;
            menuToggleEnabled.Enabled = hasProfile && !running;
            SetCursor(running);
        }

        public void SetCursor(bool isWait = false)
        {
            // AppStarting is the pointer with a busy mark, which keeps the window usable during a
            // run.
            Cursor = isWait ? Cursors.AppStarting : Cursors.Default;
        }

        public void ShowMessage(string text, MessageBoxIcon icon)
        {
            MessageBox.Show(this, text, "ZALVAVIA eValidator", MessageBoxButtons.OK, icon);
        }

        public DialogResult ShowMessagePrompt(string text, bool isThreeState = false, MessageBoxIcon icon = MessageBoxIcon.Question)
        {
            // A three-state prompt adds Cancel, which FormClosing uses to keep the window open.
            return MessageBox.Show(this, text, "ZALVAVIA eValidator", isThreeState ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo, icon);
        }

        public void ShowWait(string text, bool showProgress, bool isShow)
        {
            ShowWaitExt(text, showProgress, isShow, false);
        }

        /// <summary>
        /// Any earlier wait dialog is closed first; allowCancel shows its cancel button, which
        /// sets Wait.IsCancel.
        /// </summary>
        public void ShowWaitExt(string text, bool showProgress, bool isShow, bool allowCancel)
        {
            // A call with isShow false only closes the current dialog. In either case the buttons
            // are refreshed, so they reflect whether a wait dialog is visible.
            if (WaitDialog is { IsDisposed: false })
            {
                WaitDialog.Close();
                WaitDialog.Dispose();
            }
            if (isShow)
            {
                WaitDialog = new Wait(_engine) { ShowProgress = showProgress, ShowCancelButton = allowCancel, Owner = this, StartPosition = FormStartPosition.CenterParent };
                WaitDialog.Show(this);
                SetWaitText(text);
            }
            DisableEnableControls(true);
        }

        public void SetWaitText(string text)
        {
            if (WaitDialog == null || WaitDialog.IsDisposed) return;
            WaitDialog.SetText(text);
            // DoEvents processes pending messages so the dialog repaints even while the caller
            // keeps the UI thread busy.
            Application.DoEvents();
        }

        public void SetWaitProgress(int max, int current, string text = null)
        {
            // Without an open wait dialog the progress is ignored.
            if (WaitDialog == null || WaitDialog.IsDisposed) return;
            WaitDialog.SetProgress(max, current, text);
        }

        #endregion

        /// <summary>
        /// Each text is looked up by its localization key, with the English default used when the
        /// key is missing.
        /// </summary>
        private void L10N()
        {
            btnOpenProfile.Text = _engine.Localization.GetWithDefault("i18n_ribSelectProfile", "Select Profile");
            menuRecentProfiles.Text = _engine.Localization.GetWithDefault("i18n_ribRecentProfiles", "Recent Profiles");
            btnSelectApplication.Text = _engine.Localization.GetWithDefault("i18n_ribSelectApplication", "Select Application/Dossier for validation");
            menuRecentApps.Text = _engine.Localization.GetWithDefault("i18n_ribRecentApplications", "Recent Applications");
            btnStart.Text = _engine.Localization.GetWithDefault("i18n_ribStartValidation", "Start Validation");
            btnStop.Text = _engine.Localization.GetWithDefault("i18n_ribAbortValidation", "Stop Validation");
            btnShowReport.Text = _engine.Localization.GetWithDefault("i18n_ribShowReport", "Show Report");
            btnSaveProfile.Text = _engine.Localization.GetWithDefault("i18n_ribSaveProfile", "Save Profile");
            btnProfileSettings.Text = _engine.Localization.GetWithDefault("i18n_lblprofilesettings", "Profile Settings");
            btnSearch.Text = _engine.Localization.GetWithDefault("i18n_dlg_profile_search_title", "Search");
            btnUpdates.Text = _engine.Localization.GetWithDefault("i18n_ribCheckForUpdates", "Check for Updates");
            btnAbout.Text = _engine.Localization.GetWithDefault("i18n_ribAbout", "About eValidator");
            menuToggleEnabled.Text = _engine.Localization.GetWithDefault("i18n_enable_disable", "Enable/Disable");
            menuRuleHelp.Text = _engine.Localization.GetWithDefault("i18n_lblruledescription", "Rule Description");
            columnRule.Text = _engine.Localization.GetWithDefault("i18n_rule", "Rule");
            columnSeverity.Text = _engine.Localization.GetWithDefault("i18n_severity", "Severity");
            columnFindings.Text = _engine.Localization.GetWithDefault("i18n_findings", "Findings");
            columnState.Text = _engine.Localization.GetWithDefault("i18n_state", "State");
        }
    }
}
