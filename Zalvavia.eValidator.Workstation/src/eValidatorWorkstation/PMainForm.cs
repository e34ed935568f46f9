/*
 * Presents the main window of a validation workstation. It reads a profile or binder XML,
 * decrypting it when the root is EncryptedData, and creates one ProfileHandler per profile, keyed
 * by file path. Before a run, Setup splits the application path into a parent folder and a
 * sequence, checks the folders, host and license, and pushes runtime and profile variables into
 * the selected handler. Run starts that handler's worker; progress events refresh a dictionary of
 * Result objects keyed by item GUID, and completion finalizes the report on a second thread while
 * the UI thread polls. Update checks are serialized by a semaphore and can start a
 * configuration-update profile on its own container and worker. Calls without a path act on the
 * static SelectedProfileHandler, so SetSelectedProfile has to follow a load.
 */
using Zalvavia.eValidator.SharedLib;
using Zalvavia.eValidator.SharedLib.Client;
using Zalvavia.eValidator.SharedLib.Extensions;
using Zalvavia.eValidator.SharedLib.Utilities;
using Zalvavia.eValidator.Workstation.ViewsPresenters.Updates;
using Zalvavia.Workflow.Backbones.AutoDetect;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Common.Configuration;
using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.Profiles;
using Zalvavia.Workflow.Engine.Reporting;
using Microsoft.Extensions.Logging;
using eVSharedModels = Zalvavia.eValidator.SharedLib.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace Zalvavia.eValidator.Workstation
{
	/// <summary>
	/// Presenter of the main window: loads profiles and binders into one ProfileHandler (engine
	/// container) each, runs the selected one on a WorkflowBackgroundWorker, keeps the per-item
	/// results for the rule tree and finalizes the report.
	/// </summary>
	public class PMainForm
	{
		/// <summary>
		/// Application-wide engine container, used here for localization, configuration, license
		/// data and the log path; each loaded profile gets its own container from
		/// Client.CreateProfileContainer instead.
		/// </summary>
		private readonly IEngineContainer _engine;
		private readonly ILogger _logger;
		private readonly IUtility _utility;
		private readonly IAutoDetect _autoDetect;
		/// <summary>
		/// Minimum gap between two unforced update checks: with 300, a non-forced check within five
		/// minutes of the last one returns at once and leaves the earlier result in place.
		/// </summary>
		private const int RECHECK_FOR_UPDATES_AFTER_SECONDS = 300;

		/// <summary>
		/// Loaded handlers keyed by profile file path; a handler is stored only when its profile
		/// loaded, passed the license filter and has a non-empty name.
		/// </summary>
		private Dictionary<string, ProfileHandler> _profiles;
		private IMainForm _view;
		/// <summary>
		/// Severity level to a 16x16 dot image, rebuilt by CreateImages; the keys -1 and -2 both
		/// map to the same grey dot.
		/// </summary>
		private Dictionary<int, Image> _images;
		/// <summary>
		/// Brushes keyed by color string; the dictionary survives repeated CreateImages calls, so a
		/// color already seen reuses its brush.
		/// </summary>
		private Dictionary<string, SolidBrush> _brushesSeverity;

		/// <summary>
		/// Entries for the profile list. An entry is added before the empty-name check in
		/// AddProfile, so this list can hold profiles that have no handler in _profiles.
		/// </summary>
		public List<ProfileInfo> ProfileInfoSet;
		public string SelectedProfile;
		/// <summary>
		/// Static, so the static variable and description helpers can reach it; every instance
		/// shares it, and it stays null until SetSelectedProfile finds a loaded path.
		/// </summary>
		private static ProfileHandler SelectedProfileHandler;
		/// <summary>
		/// Count of one, so only one update check talks to the server at a time; the others wait on
		/// WaitAsync.
		/// </summary>
		private SemaphoreSlim _updateCheckSemaphore = new SemaphoreSlim(1, 1);
		private IEngineContainer _configurationUpdateEngineContainer;
		private WorkflowBackgroundWorker _configurationUpdateWorker;
		/// <summary>
		/// Records whether the current binder or profile passed CanLoadBinder when the
		/// configuration update started.
		/// </summary>
		private bool _configurationUpdateProfileWasLoadableBefore = false;
		/// <summary>
		/// Null after a failed check and before the first one; an empty DTO, with both versions
		/// null, when configuration updates are disabled.
		/// </summary>
		private eVSharedModels.AvailableUpdatesDto _availableUpdates;
		/// <summary>
		/// Starts at MinValue so the first check is never throttled.
		/// </summary>
		private DateTime _lastCheckForUpdateTime = DateTime.MinValue;
		/// <summary>
		/// Per-item result state keyed by GUID; ResetResults replaces it and UpdateResults fills
		/// it.
		/// </summary>
		private Dictionary<string, Result> _results;

		/// <summary>
		/// The worker is created in ExecuteConfigurationUpdate and set back to null by its
		/// completion handler on the success path.
		/// </summary>
		public bool IsConfigurationUpdateRunning => this._configurationUpdateWorker != null;

		/// <summary>
		/// Only stores the dependencies and creates empty collections; no profile is selected yet,
		/// so the selected-profile methods need a load and SetSelectedProfile first.
		/// </summary>
		public PMainForm (IMainForm view, IEngineContainer engine, ILogger logger, IUtility utility, IAutoDetect autoDetect)
		{
			_view = view;
			_engine = engine;
			_logger = logger;
			_utility = utility;
			_autoDetect = autoDetect;
			_profiles = new Dictionary<string, ProfileHandler>();
			ProfileInfoSet = new List<ProfileInfo>();
		}

		/// <summary>
		/// Replaces all loaded handlers with the contents of a binder (root ProfileBinder, listing
		/// Profile nodes) or of a single profile (root profile). It returns the display name, or
		/// null when nothing ended up in _profiles. When the path no longer exists, the same file
		/// name under ConfigPath\Profiles\Expired is tried, and ProfileExpired records that
		/// fallback.
		/// </summary>
		public string LoadBinderOrProfile (string path)
		{
			// Rejected paths return null before any wait screen is shown, so there is nothing to
			// hide.
			if (!_utility.CanLoadBinder(path))
				return null;

			_view.ShowWait(_engine.Localization.GetWithDefault("i18n_msg_loading", "Loading..."), true, true);

			XmlDocument doc = new XmlDocument();
			// Keeps the requested path, so that when the expired copy is also missing the original
			// is restored and the next check reports a removed profile.
			string path1 = path;
			// Reset on every load so that a flag left by an earlier expired profile does not carry
			// over.
			_utility.ProfileExpired = false;
			if (!File.Exists(path)) {
				string fileName = Path.GetFileName(path);
				path = Path.Combine(_engine.Configuration.ConfigPath, "Profiles\\Expired\\" + fileName);
				if (File.Exists(path)) {
					_utility.ProfileExpired = true;
				} else {
					path = path1;
				}
			}

			if (!File.Exists(path)) {
				_view.ShowWait("", false, false);
				_view.ShowMessage(_engine.Localization.GetWithDefault("i18n_cannot_load_removed_profile", "You cannot load a removed profile"), MessageBoxIcon.Exclamation);
				return null;
			}

			doc.Load(path);

			bool wasEncrypted = false;

			// Decryption works on the document in place; when it throws, the wait screen is
			// hidden, the error is logged and the load ends with null.
			if (doc.DocumentElement.Name.Equals("EncryptedData")) {
				try {
					wasEncrypted = _utility.DecryptProfile(doc);
				} catch (Exception ex) {
					_view.ShowWait("", false, false);
					_logger.LogError(ex, ex.Message);
					return null;
				}
			}

			string name = "";
			if (doc.DocumentElement.Attributes["name"] != null) {
				name = doc.DocumentElement.Attributes["name"].Value;
			}
			// The localization table is looked up by file name, so an entry keyed by, for example,
			// "MyProfile.xml" overrides the name attribute; the attribute value is only the
			// fallback.
			name = _engine.Localization.GetWithDefault(Path.GetFileName(path), name);

			if (doc.DocumentElement.Name.Equals("ProfileBinder")) {
				// The progress bar has one step per Profile node: it starts at step 1, moves one
				// step after each profile and ends pinned at the total.
				int upper = doc.SelectNodes("//Profile").Count;
				int pos = 1;
				_view.SetWaitProgress(upper, pos++, null);
				PurgeProfiles();

				// The binder (ProfileBinder) is set before the profiles are added, so a binder with no
				// loadable profiles still leaves Binder pointing at it; the empty check below then
				// returns null.
				_utility.Configuration.ProfileBinder = path;

				foreach (XmlNode node in doc.SelectNodes("//Profile")) {
					// Profile files are resolved against the binder's folder; Path.Combine returns
					// a rooted file attribute unchanged, so absolute entries also work.
					string profilePath = Path.Combine(Path.GetDirectoryName(path), Path.Combine(node.Attributes["file"].Value));
                    if (node.Attributes["default"] != null) {
						// The optional default attribute is read with the ToBool extension;
						// without it the profile is added as non-default.
						AddProfile(profilePath, node.Attributes["default"].Value.ToBool());
					} else {
						AddProfile(profilePath, false);
					}
					_view.SetWaitProgress(upper, pos++, null);
				}

				// Short pauses around the last progress step keep the full bar on screen briefly
				// before the wait screen closes.
				System.Threading.Thread.Sleep(100);
				_view.SetWaitProgress(upper, upper, null);
				System.Threading.Thread.Sleep(100);
			} else if (doc.DocumentElement.Name.Equals ("profile")) {
				PurgeProfiles();
                // A single profile uses a fixed four-step bar; DoEvents lets the wait dialog
                // repaint, because all of this runs on the UI thread.
                int stepCount = 4, pos = 1;

                _view.SetWaitProgress(stepCount, pos++, null);
                System.Threading.Thread.Sleep(100);
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(100);
				PurgeProfiles();
                _view.SetWaitProgress(stepCount, pos++, null);
                System.Threading.Thread.Sleep(100);
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(100);
				var isProfileAdded = AddProfile (path);
                _view.SetWaitProgress(stepCount, pos++, null);
                System.Threading.Thread.Sleep(100);
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(100);
				// Profile is recorded even when loading failed, while ProfileBinder is cleared
				// only on success, so a failed single profile leaves the earlier binder setting in
				// place.
				_utility.Configuration.Profile = path;
                _view.SetWaitProgress(stepCount, stepCount, null);
                System.Threading.Thread.Sleep(100);
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(100);
				if (isProfileAdded)
				    _utility.Configuration.ProfileBinder = "";
			}
			
			_view.ShowWait("", false, false);

			// Covers a binder whose profiles were all rejected and a single profile that failed or
			// was filtered out: in these cases the caller gets null instead of a name.
			if (_profiles.Keys.Count == 0) {
				return null;
			}

			return name;
		}

		/// <summary>
		/// Creates a fresh handler with its own container and logger, reads the display name from
		/// the file and loads the profile into the handler. It returns false only when an exception
		/// reaches the outer catch, and true even when the license filter or an empty name keeps
		/// the handler out of _profiles. A decryption error is logged, but loading goes on with the
		/// document as it stands.
		/// </summary>
		public bool AddProfile (string path, bool isDefault = false)
		{
			ProfileHandler ph = ProfileHandler.CreateInstance(Client.CreateProfileContainer(), Client.CreateLogger<ProfileHandler>(), _utility);
			try {
				var docProfile = new XmlDocument();
				docProfile.Load(path);
				var wasEncrypted = false;

				if (docProfile.DocumentElement.Name.Equals("EncryptedData")) {
					try {
						wasEncrypted = _utility.DecryptProfile(docProfile);
					} catch (Exception ex) {
						_view.ShowWait("", false, false);
						_logger.LogError(ex, ex.Message);
					}
				}
				// A missing name attribute throws a NullReferenceException here, which the outer
				// catch logs as a failed load.
				var name = docProfile.DocumentElement.Attributes["name"].Value;
				name = _engine.Localization.GetWithDefault(Path.GetFileName(path), name);
				// The handler reads the file from its path itself; docProfile only supplies the
				// name.
				ph.LoadProfile(path);

				//[License] If the license is not activated, only protected profiles are listed
				if (_engine.License.IsActivated || ph.IsProtected()) {
					ProfileInfoSet.Add(new ProfileInfo(name, path, isDefault));
					// ProfileInfoSet already holds the entry at this point, so an empty name gives
					// a list entry without a handler.
					if (!String.IsNullOrEmpty(name))
						_profiles.Add(path, ph);
				}
			} catch (Exception e) {
				_logger.LogError(e, "Could not load profile {0}", path);
				ph = null;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Disposes and drops every handler and empties the profile list. SelectedProfile and
		/// SelectedProfileHandler are left untouched, so they keep pointing at a disposed handler
		/// until SetSelectedProfile is called with a path from the new set.
		/// </summary>
		public void PurgeProfiles ()
		{
			// Errors from disposing each handler are swallowed, so one failing handler
			// does not stop the rest from being cleaned up.
			foreach (var kvp in _profiles) {
				try {
                    kvp.Value.Dispose();
				} catch {
				}
			}
			_profiles.Clear();
			// A new list rather than Clear, so any reference to the old list keeps its contents.
			ProfileInfoSet = new List<ProfileInfo>();
		}
        
		/// <summary>
		/// A null path means the selected handler; a path that is not loaded throws
		/// KeyNotFoundException, which several callers catch and turn into a default.
		/// </summary>
		private ProfileHandler GetProfileHandler (string path)
		{
			return path == null ? SelectedProfileHandler : _profiles[path];
		}

		/// <summary>
		/// Formats "File" and "None" need no folder; any other format string, including unknown
		/// ones, counts as needing one.
		/// </summary>
		public bool IsFolderRequired (string path = null)
		{
			if (path == null) {
				if (SelectedProfileHandler.GetFormat().Equals("File")) return false;
				if (SelectedProfileHandler.GetFormat().Equals("None")) return false;
			} else {
				if (GetProfileHandler(path).GetFormat().Equals("File")) return false;
				if (GetProfileHandler(path).GetFormat().Equals("None")) return false;
			}
			return true;
		}

		public string GetFirstNodeWithDetails ()
		{
			// Returns the GUID of the first root group with at least one activity among its direct
			// children (deeper levels are not searched), or null when there is none.
			return GetRootGroups().FirstOrDefault(g => GetCompositeChildren(g).OfType<IWorkflowActivity>().Any())?.Guid;
		}

		/// <summary>
		/// Maps each severity level to its color and adds level 0 with the profile's default color.
		/// A profile whose Levels already contain 0, or that repeat a level, makes Dictionary.Add
		/// throw ArgumentException.
		/// </summary>
		public Dictionary<int, string> GetSeverities (string path)
		{
			Dictionary<int, string> sevs = new Dictionary<int, string>();
			foreach (Severity s in _profiles[path].GetSeverities().Levels) {
				sevs.Add(s.Level, s.Color);
			}
			sevs.Add(0, _profiles[path].GetDefaultColor());
			return sevs;
		}

		public List<Severity> GetSeveritiesFull (string path = null)
		{
			return GetProfileHandler(path).GetSeverities().Levels;
		}

		#region Actions

		/// <summary>
		/// The summary is the handler's main report path. Otherwise the XML report file name is
		/// joined to the report folder and ".xml" becomes ".html", so "Report.xml" turns into
		/// "&lt;folder&gt;\Report.html"; the replacement applies to the whole combined path.
		/// </summary>
		public string GetReportFile (bool getSummary = true)
		{
			if (getSummary) {
				return _profiles[SelectedProfile].GetMainReportFilePath();
			} else {
				return Path.Combine(this.GetReportFolder(), "", _profiles[this.SelectedProfile].GetMainXmlReportFileName()).Replace(".xml", ".html");
			}
		}

		public string GetReportFolder ()
		{
			return _profiles[SelectedProfile].GetReportPath();
		}

		#region Update management

		/// <summary>
		/// Any exception from the check yields false. Otherwise the result is true when either the
		/// configuration or the software update carries a version. A throttled check reuses the
		/// earlier _availableUpdates.
		/// </summary>
		public async Task<bool> IsUpdateAvailable(bool showDialogs, bool forceSearchForUpdate)
		{
			try
			{
				await this.CheckForAvailableUpdates(forceSearchForUpdate, showDialogs);
			}
			catch
			{
				return false;
			}

			return this._availableUpdates?.ConfigurationUpdate?.Version != null || this._availableUpdates?.SoftwareUpdate?.Version != null;
		}

		/// <summary>
		/// Check for software updates and configuration updates
		/// </summary>
		/// <remarks>
		/// A synchronization primitive is used to avoid race conditions, because this check may be triggered from several places at once.
		/// </remarks>
		private async Task CheckForAvailableUpdates(bool force, bool showDialogs)
		{
			// Awaited before the try, so Release in finally runs only after the semaphore was
			// acquired.
			await this._updateCheckSemaphore.WaitAsync();
			try
			{
				// Throttle example: if the last check ran at 10:00:00, an unforced call at
				// 10:04:59 returns at once with the old data, and one at 10:05:01 checks again.
				if (!force && this._lastCheckForUpdateTime.AddSeconds(RECHECK_FOR_UPDATES_AFTER_SECONDS) > DateTime.Now) return;

				// In disabled mode both versions are null, so IsUpdateAvailable reports false. The
				// timestamp is not updated, so every later call ends here again without contacting
				// the server.
				if (_engine.Configuration.ConfigurationUpdateMode == ConfigurationUpdateMode.Disabled)
				{
					this._availableUpdates = new eVSharedModels.AvailableUpdatesDto();
					return;
				}

				// Set before the request, so a failed request also starts the 300-second window.
				this._lastCheckForUpdateTime = DateTime.Now;

				if (showDialogs)
				{
					this._view.ShowWait(_engine.Localization.GetWithDefault("i18n_checking_zalvavia_website", "Checking ZALVAVIA Web Site "), false, true);
				}

				try
				{
					var keyType = _engine.License.LicenseType;
					// The license type name is sent with the request, so the server answer can
					// depend on it.
					this._availableUpdates = await UpdateProfileUtils.CheckForUpdates(_engine, keyType.ToString());

					if (showDialogs)
					{
						this._view.ShowWait(_engine.Localization.GetWithDefault("i18n_checking_zalvavia_website", "Checking ZALVAVIA Web Site "), false, false);
					}
				}
				catch (Exception ex)
				{
					// A null result makes CheckForUpdates stop silently. The rethrow is caught by
					// IsUpdateAvailable, which returns false.
					this._availableUpdates = null;

					if (showDialogs)
					{
						this._view.ShowWait(_engine.Localization.GetWithDefault("i18n_checking_zalvavia_website", "Checking ZALVAVIA Web Site "), false, false);
						this._view.ShowMessage(_engine.Localization.Get("i18n_updates_error") + ex.Message, MessageBoxIcon.Error);
					}

					_logger.LogError(ex, "Error getting product update information!");

					throw;
				}
			}
			finally
			{
				// Runs on success, on early return and on the rethrow, so a failed check never
				// blocks later ones.
				this._updateCheckSemaphore.Release();
			}
		}

		/// <summary>
		/// Runs one check and then chooses among four outcomes: stop silently when the check
		/// failed, report nothing found, start the configuration update directly, or let
		/// UpdatesForm decide.
		/// </summary>
		public async Task CheckForUpdates(bool showDialogs, bool showMessageIfNoUpdateFound, bool forceSearchForUpdate, bool forceConfigurationUpdate)
		{
			var updateAvailable = await this.IsUpdateAvailable(showDialogs, forceSearchForUpdate);
			// Null means the check failed; when showDialogs was set, the error has already been
			// shown by CheckForAvailableUpdates.
			if (this._availableUpdates == null)
			{
				return;
			}

			if (!updateAvailable)
			{
				if (showMessageIfNoUpdateFound)
				{
					this._view.ShowMessage(_engine.Localization.Get("i18n_updates_nothing"), MessageBoxIcon.Information);
				}
				return;
			}

			// With configuration updates disabled, only a software update counts, so a
			// configuration update alone is reported as nothing found.
			if (_engine.Configuration.ConfigurationUpdateMode == ConfigurationUpdateMode.Disabled && string.IsNullOrEmpty(this._availableUpdates?.SoftwareUpdate?.Version))
			{
				if (showMessageIfNoUpdateFound)
				{
					this._view.ShowMessage(_engine.Localization.Get("i18n_updates_nothing"), MessageBoxIcon.Information);
				}
				return;
			}

			// no selection dialog
			if (forceConfigurationUpdate && !string.IsNullOrEmpty(this._availableUpdates.ConfigurationUpdate?.DownloadUrl))
			{
				this.ExecuteConfigurationUpdate();
				return;
			}

			// The dialog learns whether configuration updates are disabled. Of its results, only
			// CloseProgram and ExecuteConfigurationUpdate lead to an action; any other result ends
			// here.
			UpdatesForm selectUpdateDialog = new UpdatesForm(_engine, _logger, _utility, this._availableUpdates, _engine.Configuration.ConfigurationUpdateMode == ConfigurationUpdateMode.Disabled, this._view);
			selectUpdateDialog.ShowDialog();
			switch (selectUpdateDialog.Result)
			{
				case UpdateFormResult.CloseProgram:
					this._view.CloseProgram();
					break;
				case UpdateFormResult.ExecuteConfigurationUpdate:
					this.ExecuteConfigurationUpdate();
					break;
			}
		}

		/// <summary>
		/// Runs the configuration update as the workflow profile Profile_ConfigurationUpdate.xml on
		/// a separate container and worker, then returns at once;
		/// ConfigurationUpdate_OnRunWorkerCompleted handles the end. It reads
		/// _availableUpdates.ConfigurationUpdate, so it needs a successful check that returned a
		/// configuration update.
		/// </summary>
		public void ExecuteConfigurationUpdate()
		{
			this._view.ShowWait(_engine.Localization.Get("i18n_configuration_updates_wait_message"), true, true);

			// A binder setting takes precedence over a single profile when both are present.
			var currentConfiguration = !string.IsNullOrEmpty(_utility.Configuration.ProfileBinder) ? _utility.Configuration.ProfileBinder : _utility.Configuration.Profile;
			this._configurationUpdateProfileWasLoadableBefore = !string.IsNullOrEmpty(currentConfiguration) && _utility.CanLoadBinder(currentConfiguration);

			this._configurationUpdateEngineContainer = Client.CreateProfileContainer();
			// The container is initialized before any variable is set or the profile is loaded.
			this._configurationUpdateEngineContainer.Initialize();

			//** force folder structure in config_updates **/
			this._configurationUpdateEngineContainer.SetVariable("r_create_datetime_folder", true);

			if (!string.IsNullOrEmpty(this._availableUpdates.ConfigurationUpdate.DownloadUrl))
			{
				// The server's download URL replaces the location the update profile would
				// otherwise use.
				this._configurationUpdateEngineContainer.SetVariable("r_profile_update_location_overwrite", this._availableUpdates.ConfigurationUpdate.DownloadUrl);
			}

			this._configurationUpdateEngineContainer.LoadProfile(Path.Combine(_engine.Configuration.ConfigPath, "Profiles", "Profile_ConfigurationUpdate.xml"), System.Globalization.CultureInfo.CurrentCulture.Name);
			// The update profile is given an empty sequence, and its report goes to the user's
			// Documents folder.
			this._configurationUpdateEngineContainer.SetupApplication(UpdateProfileUtils.GetApplicationPath(_engine), "", Environment.GetFolderPath(Environment.SpecialFolder.Personal));

			this._configurationUpdateWorker = new WorkflowBackgroundWorker(this._configurationUpdateEngineContainer, Client.CreateLogger<WorkflowBackgroundWorker>())
			{
				WorkerReportsProgress = true,
				WorkerSupportsCancellation = true
			};
			// Both handlers are attached before RunWorkerAsync, so no progress or completion event
			// is missed.
			this._configurationUpdateWorker.ProgressChanged += this.ConfigurationUpdate_OnProgressChanged;
			this._configurationUpdateWorker.RunWorkerCompleted += this.ConfigurationUpdate_OnRunWorkerCompleted;
			this._configurationUpdateWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Hides the wait screen first. On error it only logs and shows a message. On success it
		/// sums findings per severity over the enabled root groups and picks the prompt from those
		/// totals; for example, totals {1: 4} give the success prompt and {3: 1} the error prompt.
		/// Both prompts offer to open the report. The worker and container are then disposed, and a
		/// restart is offered.
		/// </summary>
		private void ConfigurationUpdate_OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this._view.ShowWait(string.Empty, false, false);
			if (e.Error != null)
			{
				_logger.LogError(e.Error, "Unexpected error while updating the configuration package.");
				this._view.ShowMessage(_engine.Localization.Get("i18n_configuration_updates_error_unknown"), MessageBoxIcon.Error);
			}
			else
			{
				Dictionary<int, int> resultsTotalsBySeverity = new Dictionary<int, int>();
				foreach (IWorkflowCompositeItem item in this._configurationUpdateEngineContainer.LoadedProfile.GetRootGroups())
				{
					if (!item.IsEnabled)
					{
						continue;
					}

					foreach (var sev in this._configurationUpdateEngineContainer.Reporting.GetGroupResults(item.Guid))
					{
						if (!resultsTotalsBySeverity.ContainsKey(sev.Level))
						{
							resultsTotalsBySeverity.Add(sev.Level, 0);
						}

						resultsTotalsBySeverity[sev.Level] += sev.Counter;
					}
				}

				bool showReport;
				// Levels 0 and 1 never count as errors; any level above 1 with at least one
				// finding does.
				if (resultsTotalsBySeverity.Any(result => result.Key > 1 && result.Value > 0))
				{
					DialogResult showReportPromptResult = this._view.ShowMessagePrompt(_engine.Localization.Get("i18n_configuration_updates_error_in_report"), false, MessageBoxIcon.Question);
					showReport = showReportPromptResult == DialogResult.Yes;
				}
				else
				{
					DialogResult showReportPromptResult = this._view.ShowMessagePrompt(_engine.Localization.Get("i18n_configuration_updates_success"), false, MessageBoxIcon.Question);
					showReport = showReportPromptResult == DialogResult.Yes;
				}

				if (showReport)
				{
					this._configurationUpdateEngineContainer.Reporting.GetMainReportFilePath().OpenWithDefaultApplication();
				}

				// Disposing and clearing both fields makes IsConfigurationUpdateRunning false
				// again.
				this._configurationUpdateWorker.Dispose();
				this._configurationUpdateWorker = null;

				this._configurationUpdateEngineContainer.Dispose();
				this._configurationUpdateEngineContainer = null;

				_utility.UpdateIsolatedStorage("", true);

				DialogResult restartPromptResult = this._view.ShowMessagePrompt(_engine.Localization.Get("i18n_configuration_updates_restart"), false, MessageBoxIcon.Question);
				if (restartPromptResult == DialogResult.Yes)
				{
					this.RestartProgram();
				}
			}
		}

		/// <summary>
		/// The view is closed before a new process of the same executable is started.
		/// </summary>
		private void RestartProgram()
		{
			this._view.CloseProgram();
			Process.Start(Application.ExecutablePath);
		}

		/// <summary>
		/// Only "main" events move the bar. Their percentage in states[2] is scaled to a 1000-step
		/// bar, so 42.5 becomes 425.
		/// </summary>
		private void ConfigurationUpdate_OnProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if (e.UserState != null)
			{
				object[] states = (object[])e.UserState;
				string source = (string)states[0];
				if (source.Equals("main"))
				{
					double progress = (double)states[2];
					this._view.SetWaitProgress(1000, (int)(progress * 10), null);
				}
			}
		}

		#endregion

		/// <summary>
		/// A path that is not loaded is ignored, and the previous selection stays in place.
		/// </summary>
		public void SetSelectedProfile (string path)
		{
			if (_profiles.ContainsKey(path)) {
				SelectedProfile = path;
				SelectedProfileHandler = _profiles[path];
			}
		}

		/// <summary>
		/// Draws a 16x16 filled circle for each severity color of the given profile and adds one
		/// shared grey circle under both -1 and -2. If the profile defines level -1 or -2 itself,
		/// the later Add throws ArgumentException.
		/// </summary>
		internal void CreateImages (string path)
		{
			_images = new Dictionary<int, Image>();
			if (_brushesSeverity == null)
				_brushesSeverity = new Dictionary<string, SolidBrush>();
			Dictionary<int, string> colors = GetSeverities(path);
			foreach (KeyValuePair<int, string> kvp in colors) {
				Bitmap img = new Bitmap(16, 16);
				Graphics g = Graphics.FromImage(img);
				if (!_brushesSeverity.ContainsKey(kvp.Value)) {
					// The color string is resolved through the engine configuration, with the
					// string itself as the fallback value.
					_brushesSeverity.Add(kvp.Value, new SolidBrush(_engine.Configuration.GetColor(kvp.Value, kvp.Value)));
				}
				g.FillEllipse(_brushesSeverity[kvp.Value], 0, 0, 16, 16);
				_images.Add(kvp.Key, img);
			}
			var greyImage = new Bitmap(16, 16);
			var greyGraphics = Graphics.FromImage(greyImage);
			greyGraphics.FillEllipse(Brushes.LightGray, 0, 0, 16, 16);
			_images.Add(-1, greyImage);
			_images.Add(-2, greyImage);
		}

		internal Image GetImage(int severity)
		{
			// Level 0 shows the check icon instead of a colored dot when the red/green helper is
			// on. Any other level has to exist in _images, filled by CreateImages, or the lookup
			// throws.
			if (severity == 0 && _utility.ShowRedGreenHelper) {
				return Properties.Resources.check24;
			} else
				return _images[severity];
		}

		internal object GetProfilePicture(string path = null)
		{
			if (path == null) {
				return SelectedProfileHandler.GetPicture();
			} else {
				return GetProfileHandler(path).GetPicture();
			}
		}

		/// <summary>
		/// Both static helpers act on the selected handler and throw NullReferenceException while
		/// nothing is selected.
		/// </summary>
		internal static T GetProfileVariable<T>(string key, T defaultValue)
		{
			return SelectedProfileHandler.GetProfileVariable<T>(key, defaultValue);
		}

		internal static void SetProfileVariable(string key, object value, bool trackChanges = false)
		{
			SelectedProfileHandler.SetProfileVariable(key, value, trackChanges);
		}

		/// <summary>
		/// The lock_all_profiles setting makes every loaded profile count as protected. Any
		/// exception, such as an unknown path or no selection, yields false, and in that case the
		/// setting is not consulted.
		/// </summary>
		internal bool IsProtected(string path = null)
		{
			try {
				return this.GetProfileHandler(path).IsProtected() || _engine.Configuration.Get("lock_all_profiles", false);
			} catch {
				return false;
			}
		}

		internal bool IsEncrypted(string path = null)
		{
			return GetProfileHandler(path).IsEncrypted();
		}

		internal IWorkflowItem GetItem (string guid)
		{
			return SelectedProfileHandler.GetItem(guid);
		}

		internal XmlDocument GetProfileParameters()
		{
			return _profiles[SelectedProfile].ProfileParameters;
		}

		internal IEnumerable<IWorkflowCompositeItem> GetRootGroups(string path = null)
		{
			return GetProfileHandler(path).GetRootGroups();
		}

		internal IEnumerable<IWorkflowItem> GetCompositeChildren(IWorkflowCompositeItem c, string path = null)
		{
			return GetProfileHandler(path).GetCompositeChildren(c);
		}

		internal Workflow.Engine.ExtensionContracts.v1.ISeverity GetSeverity(int sev, string path = null)
		{
			return GetProfileHandler(path).GetSeverity(sev);
		}

		internal Workflow.Engine.ExtensionContracts.v1.ISeverity GetSeverity(string name, string path = null)
		{
			return GetProfileHandler(path).GetSeverity(name);
		}

		/// <summary>
		/// A null answer from the handler is treated as false; the view's controls are refreshed
		/// whatever the result.
		/// </summary>
		public bool DisableEnableItem(string guid, bool isEnable, bool isToggle)
		{
			var toReturn = GetProfileHandler(null).DisableEnableItem(guid, isEnable, isToggle) ?? false;
			_view.DisableEnableControls(false);
			return toReturn;
		}

		public void RequestProfileReport(string reportPath, bool isExtendedReport, bool includeDisabledSections)
		{
			GetProfileHandler(null).RequestProfileReport(reportPath, isExtendedReport, includeDisabledSections);
		}

        public void SetActionParameter(string ruleGUID, int implIndex, string paramName, object value)
        {
			// The value is passed as its string form; null stays null.
			GetProfileHandler(null).SetActionParameter(ruleGUID, implIndex, paramName, value?.ToString());
        }

		/// <summary>
		/// The item is cast with as, so a GUID that is unknown or not an activity ends in a
		/// NullReferenceException.
		/// </summary>
		public void ChangeRuleSeverity(string guid, int sev)
		{
			(GetProfileHandler(null).GetItem(guid) as IWorkflowActivity).Severity = sev;
		}

		public static string GetProfileDescription()
		{
			return SelectedProfileHandler.GetProfileName();
		}

		public static void SetProfileDescription(string newName)
		{
			SelectedProfileHandler.SetProfileName(newName);
		}

		public static bool CanChangeProfileDescription()
		{
			return SelectedProfileHandler.CanChangeProfileName();
		}

		/// <summary>
		/// Lazily enumerated; changing _profiles while a caller is still iterating throws
		/// InvalidOperationException.
		/// </summary>
		public IEnumerable<string> GetDirtyProfiles()
		{
			foreach (var kvp in _profiles)
				if (kvp.Value.IsDirty())
					yield return kvp.Key;
		}

		public IEnumerable<string> GetDirtyCustomsSettingsProfiles()
		{
			foreach (var kvp in _profiles)
				if (kvp.Value.IsDirtyCustomSettings())
					yield return kvp.Key;
		}

		/// <summary>
		/// Without a selected handler there is nothing to mark, so the error is ignored.
		/// </summary>
		public void SetDirty(bool isCustomSetting = false)
		{
			try {
				GetProfileHandler(null).SetDirty(isCustomSetting);
            }
			catch {
				//OK
			}
		}

		/// <summary>
		/// No selection counts as not dirty.
		/// </summary>
		public bool IsDirty()
		{
			try {
				return GetProfileHandler(null).IsDirty();
            }
			catch {
				return false;
            }
		}

		public bool IsDirtyCustomSettings()
		{
			try {
				return GetProfileHandler(null).IsDirtyCustomSettings();
			}
			catch {
				return false;
            }
		}

		public void ResetDirtyStatus(bool isProfileSettings)
		{
			GetProfileHandler(null).ResetDirty(isProfileSettings);
			_view.DisableEnableControls(false);
		}
		
		/// <summary>
		/// The path serves both as lookup key and as save target. A path that is not loaded, as in
		/// a save to a new file, makes the selected handler save there instead. The dirty flag is
		/// then reset on the selected handler, whichever handler saved.
		/// </summary>
		public void SaveProfile(string path, bool updateResources, bool switchToProfile, bool saveCustomSettingsOnly)
		{
			ProfileHandler currPh = null;
			try {
				currPh = GetProfileHandler(path);
			} catch {
			}
			if (currPh != null)
				currPh.Save(path, updateResources, switchToProfile, saveCustomSettingsOnly);
			else
				GetProfileHandler(null).Save(path, updateResources, switchToProfile, saveCustomSettingsOnly);

			GetProfileHandler(null).ResetDirty(saveCustomSettingsOnly);
			_view.DisableEnableControls(false);
		}
		#endregion Actions

		#region Run

		/// <summary>
		/// Set by AnalyzeApplicationPath and CheckAppFolder, and passed to the engine as
		/// r_alternative_root_paths.
		/// </summary>
		public string AltRootPath;

		/// <summary>
		/// Run state read by the view; ResetResults clears all four flags together.
		/// </summary>
		public bool IsValidationRunning;
		public bool IsValidationCompleted;
		public bool IsValidationAborted;
		public bool IsValidationAbortedWithResults;

		/// <summary>
		/// During a run, ProgressMain only grows: both progress handlers keep the larger of the
		/// stored and the reported value.
		/// </summary>
		public double ProgressMain;
		public double ProgressStep;
		public double ProgressStepMax;

		public string CurrentItemGUID;
		public string CurrentGroupGUID;
		public string ProgressTextStep;
		public string ProgressTextStepNote;
		public string ProgressTextMain;

		public bool HasResults;

		/// <summary>
		/// Severity levels to hide in the result tree; containing -1 also hides every skipped
		/// result. Setup replaces it with an empty list.
		/// </summary>
		public List<int> HiddenSeverities;

		/// <summary>
		/// Set by the finalization thread when it is done and polled by the UI loop in FinalizeIt.
		/// </summary>
		private bool _finalizationCompleted;
		/// <summary>
		/// After the first finalization the extra r_fop_engine_init_lag is no longer added to the
		/// PDF progress estimate.
		/// </summary>
		private bool _isFOPInitialized;

		/// <summary>
		/// Prepares the selected profile for a run in a fixed order: optional auto-detection, path
		/// analysis, usage checks, then engine setup. Each failure shows its own message and
		/// returns false, so Run never starts the worker.
		/// </summary>
		public bool Setup()
		{
			// The profile file name is tested against the ignore_autodetect pattern; a match skips
			// auto-detection for this profile.
			if (!System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileName(SelectedProfile), _engine.Configuration.Get("ignore_autodetect", ""))) {
				// Auto-detection runs first because it may load a different profile before the
				// format below is read.
				if (_utility.Configuration.UseAutoDetection && !AutoDetectProfile()) return false;
			}

			HiddenSeverities = new List<int>();
			string appPath, seq;
			string format = _profiles[SelectedProfile].GetFormat();
			// Falls back to the user's Documents folder when no report folder is configured.
			if (string.IsNullOrEmpty(_utility.Configuration.ReportFolder))
				_utility.Configuration.ReportFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (!AnalyzeApplicationPath(out appPath, out seq, format, false))
				return false;

            if (!this.AssertUsage())
            {
                return false;
            }

            try {
				// After SetSelectedProfile this is the same handler as SelectedProfileHandler.
				this.SetupValidationEngine(this._profiles[SelectedProfile], appPath, seq);
			} catch (Exception ex) {
				_logger.LogError(ex, "Error initializing validation engine");
				_view.ShowMessage(ex.Message, MessageBoxIcon.Error);
				return false;
			}
			return true;
		}

		/// <summary>
		/// When Setup fails, the running flag is cleared and the controls are re-enabled; otherwise
		/// the handler's worker is wired up and started, and the view shows its ads panel.
		/// </summary>
		public void Run()
		{
			if (!Setup()) {
				IsValidationRunning = false;
				_view.DisableEnableControls(false);
			} else {
				// Any earlier handlers are detached before the handlers are attached again, so the
				// same worker never fires a completion twice. Errors while doing this are ignored.
				WorkflowBackgroundWorker bw = _profiles[SelectedProfile].CreateWorkflowWorker();
				// Progress restarts from zero, with a step maximum of 1 until the first step event
				// sets the real one.
				ProgressMain = 0.0;
				ProgressStep = 0.0;
				ProgressStepMax = 1.0;
				try {
					// With p_use_progress_variables set, ProgressChanged stays unsubscribed;
					// ValidationProgress, which reads the same data from r_progress_* runtime
					// variables, can serve instead.
					if (!_profiles[SelectedProfile].GetProfileVariable("p_use_progress_variables", false)) {
						bw.ProgressChanged -= ValidationProgressChanged;
					}
					bw.RunWorkerCompleted -= ValidationCompleted;
				} catch { }
				IsValidationRunning = true;
				_view.DisableEnableControls(false);
				bw.WorkerReportsProgress = true;
				bw.WorkerSupportsCancellation = true;
				if (!_profiles[SelectedProfile].GetProfileVariable("p_use_progress_variables", false)) {
					bw.ProgressChanged += ValidationProgressChanged;
				}
				bw.RunWorkerCompleted += ValidationCompleted;
				bw.RunWorkerAsync();
				_view.ShowAds(true);
			}
		}

		/// <summary>
		/// Resets the handler, sets the run's runtime variables, copies the profile parameters,
		/// applies command-line switches and calls SetupApplication. The r_ custom settings are
		/// applied both first and last, so the values they set win over the ones set here and over
		/// whatever SetupApplication sets.
		/// </summary>
		private void SetupValidationEngine(ProfileHandler profileHandler, string appPath, string seq)
		{
			string format = profileHandler.GetFormat();
            profileHandler.Reset();
            this.ApplyModifiedRuntimeSettings(profileHandler);
			profileHandler.SetRuntimeVariable("r_app_format", format);
			profileHandler.SetRuntimeVariable("r_create_datetime_folder", _utility.Configuration.CreateDateTimeFolder);
			profileHandler.SetRuntimeVariable("r_app_sequence_initial", _utility.Configuration.InitialSequenceNumber);
			profileHandler.SetRuntimeVariable("r_max_threads", _utility.MaxThreads);
			profileHandler.SetRuntimeVariable("r_int_max_cached_pdf", _utility.MaxCache);
			profileHandler.SetRuntimeVariable("r_show_threads", _utility.ShowThreads);
			profileHandler.SetRuntimeVariable("r_alternative_root_paths", AltRootPath);
			profileHandler.SetRuntimeVariable("r_triggered_profile_wait_before_switch", true);
			profileHandler.SetRuntimeVariable("r_baseline_optimization_enabled", _utility.Configuration.UseBaselineOptimization);
			profileHandler.SetRuntimeVariable("r_offline_validation", _utility.Configuration.OfflineValidation);
			profileHandler.SetRuntimeVariable("r_use_new_reporting", _utility.Configuration.UseNewReporting);
			profileHandler.SetRuntimeVariable("r_engine_listener_id", profileHandler.ContainerListenerId);
			profileHandler.SetRuntimeVariable("r_log_file_actual", _engine.GetActualLogFilePath());
			var isParm = false;
			// The parameters come from SelectedProfileHandler, whatever handler was passed. A
			// variable starting with p_ becomes a profile variable and any other a runtime
			// variable. A node without a variable attribute or value child throws, which is
			// logged, and the loop goes on.
			foreach (XmlNode n in SelectedProfileHandler.ProfileParameters.SelectNodes("//parameter")) {
				try {
					if (n.Attributes["variable"].Value.StartsWith("p_")) {
						profileHandler.SetProfileVariable(n.Attributes["variable"].Value, n.SelectSingleNode("value").InnerText, false);
						isParm = true;
					} else {
						profileHandler.SetRuntimeVariable(n.Attributes["variable"].Value, n.SelectSingleNode("value").InnerText);
						isParm = true;
					}
				} catch (Exception ex) {
					_logger.LogError(ex, "Error setting custom profile parameters");
				}
			}
			if (isParm) {
				// Set only when at least one parameter was applied.
				profileHandler.SetRuntimeVariable("r_profile_parameters_already_loaded", "true");
			}
			this.ApplyCommandLineSwitches(profileHandler);
			profileHandler.SetupApplication(appPath, seq, _utility.Configuration.ReportFolder);
			this.ApplyModifiedRuntimeSettings(profileHandler);
		}

		/// <summary>
		/// Splits the configured application path into a parent folder and a sequence for sequence
		/// formats, resets AltRootPath and runs CheckAppFolder. Example: eCTD with
		/// "C:\Sub\App1\0003\index.xml" loses "\index.xml", then yields appPath "C:\Sub\App1" and
		/// seq "0003". Any exception is shown as a message and returns false.
		/// </summary>
		private bool AnalyzeApplicationPath(out string appPath, out string seq, string format, bool isAutoDetectMode = false)
		{
			appPath = _utility.Configuration.ApplicationPath;
			seq = "";
			AltRootPath = "";

            // The allow-list is checked on the configured path before any change to it.
            if (!_utility.GlobalConfiguration.IsApplicationPathAllowed(appPath))
            {
                _view.ShowMessage(_engine.Localization.Get("i18n_application_path_not_allowed"), MessageBoxIcon.Error);
                return false;
            }

			try {
				if (format.Equals("eCTD") && appPath.EndsWith("\\index.xml", StringComparison.InvariantCultureIgnoreCase)) {
					appPath = appPath.Replace("\\index.xml", "");
				}

				if (format.Equals("eCTD") || format.Equals("NeeS") || format.Equals("SequenceBased")) {
					// A trailing backslash is cut, and a bare drive gets it back: "D:\" becomes
					// "D:", then "D:\" again, whose DirectoryInfo has no parent, so appPath stays
					// "D:\".
					if (appPath.EndsWith("\\")) appPath = appPath.Substring(0, appPath.LastIndexOf("\\"));
					if (appPath.EndsWith(":")) appPath = appPath + "\\";
					var sequenceFolder = new DirectoryInfo(appPath);
					seq = sequenceFolder.Name;
					if (sequenceFolder.Parent != null)
                    {
                        appPath = sequenceFolder.Parent.FullName;
                    }
                    else
                    {
                        appPath = sequenceFolder.FullName;
                    }
					// A root folder is not a sequence: for "D:\" the name equals the path, so seq
					// becomes empty.
					if (seq.Equals(appPath) || sequenceFolder.FullName.Equals(sequenceFolder.Root.FullName, StringComparison.InvariantCultureIgnoreCase)) {
						seq = "";
					}
					if (!CheckAppFolder(appPath, format, isAutoDetectMode, seq))
						return false;
				} else if (format.Equals("VNeeS") || format.Equals("AppBased")) {
					if (!CheckAppFolder(appPath, format, isAutoDetectMode, seq))
						return false;
				} else if (format.Equals("File")) {
					if (!CheckAppFolder(appPath, format, isAutoDetectMode, seq))
						return false;
				}
			} catch (Exception ex) {
				_view.ShowMessage(ex.Message, MessageBoxIcon.Error);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Checks the configured ApplicationPath, which still includes the sequence folder;
		/// appPathWithoutSequence only supplies the application folder name. Several prompts return
		/// true on Yes, which skips every check after them, and false otherwise.
		/// </summary>
		private bool CheckAppFolder(string appPathWithoutSequence, string format, bool isAutoDetectMode, string sequence)
		{
			if (format.Equals("File")) {
				if (!File.Exists(_utility.Configuration.ApplicationPath)) {
					_view.ShowMessage(_engine.Localization.Get("i18n_application_file_does_not_exist"), MessageBoxIcon.Error);
					return false;
				}
			}

			if (!format.Equals("File")) {
				if (!Directory.Exists(_utility.Configuration.ApplicationPath)) {
					_view.ShowMessage(_engine.Localization.Get("i18n_application_does_not_exist"), MessageBoxIcon.Warning);
					return false;
				}

				// Blocks a run whose report folder collides with the application folder for this
				// format.
				if(!Reporting.IsReportFolderCollisionFree(_utility.Configuration.ApplicationPath, _utility.Configuration.ReportFolder, format))
                {
					_view.ShowMessage(_engine.Localization.Get("i18n_report_folder_collision"), MessageBoxIcon.Warning);
					return false;
				}

				// Path.Combine with an empty second part returns the path unchanged.
				string app = Path.Combine(_utility.Configuration.ApplicationPath, "");
                if(!_utility.GlobalConfiguration.IsApplicationPathAllowed(app))
                {
                    _view.ShowMessage(_engine.Localization.Get("i18n_application_path_not_allowed"), MessageBoxIcon.Error);
                    return false;
                }

                var applicationFolderName = new DirectoryInfo(appPathWithoutSequence).Name;
				// An alternative root is narrowed to its subfolder of the same name when it
				// exists: AltRootFolder "E:\Archive" with application "App1" and an existing
				// "E:\Archive\App1" becomes "E:\Archive\App1".
				if (!string.IsNullOrEmpty(_utility.Configuration.AltRootFolder)) {
					AltRootPath = _utility.Configuration.AltRootFolder;
					if (!AltRootPath.EndsWith("\\" + applicationFolderName) && Directory.Exists(Path.Combine(_utility.Configuration.AltRootFolder, applicationFolderName))) {
						AltRootPath = Path.Combine(_utility.Configuration.AltRootFolder, applicationFolderName);
					}
				}
				// The alternative-root checks are skipped when the sequence equals the configured
				// initial sequence number or "0001".
				if (!string.IsNullOrEmpty(AltRootPath) && !sequence.Equals(_utility.Configuration.InitialSequenceNumber) && !sequence.Equals("0001")) {
					if (!_utility.GlobalConfiguration.IsApplicationPathAllowed(AltRootPath)) {
						_view.ShowMessage(_engine.Localization.Get("i18n_application_path_not_allowed"), MessageBoxIcon.Error);
						return false;
					}

					string altRootFolderName = new DirectoryInfo(AltRootPath).Name;

					if (!applicationFolderName.Equals(altRootFolderName)) {
						if (!_view.ShowMessagePrompt(_engine.Localization.Get("i18n_altroot_folder_mismatch") + Environment.NewLine + AltRootPath, false, MessageBoxIcon.Question).Equals(DialogResult.Yes))
							return false;
					}
					// Answering Yes to the missing-folder prompt returns true and skips the
					// root-drive, numeric-sequence and eCTD checks.
					if (!Directory.Exists(AltRootPath)) {
						if (_view.ShowMessagePrompt(_engine.Localization.Get("i18n_altroot_folder_not_found") + Environment.NewLine + AltRootPath, false, MessageBoxIcon.Question).Equals(DialogResult.Yes))
							return true;
						return false;
					}
				}

				// A whole drive as the application folder needs confirmation, and the answer
				// decides the result.
				if (app.EndsWith(":\\") || app.EndsWith(":")) {
					if (_view.ShowMessagePrompt(_engine.Localization.Get("i18n_application_is_root_drive"), false, MessageBoxIcon.Question).Equals(DialogResult.Yes))
						return true;
					return false;

				}

				// For sequence formats the last folder of the configured path, such as "0003",
				// must be numeric; auto-detect mode skips this prompt.
				if (!new DirectoryInfo(app).Name.IsNumeric() && (format.Equals("eCTD") || format.Equals("NeeS") || format.Equals("SequenceBased"))) {
					if (!isAutoDetectMode) {
						if (_view.ShowMessagePrompt(_engine.Localization.Get("i18n_application_sequence_not_numeric"), false, MessageBoxIcon.Question).Equals(DialogResult.Yes))
							return true;
						return false;
					}
				}
			}

			// Runs for the "File" format as well, but only eCTD reaches it; auto-detect mode skips
			// it.
			if (format.Equals("eCTD") && !isAutoDetectMode) {
				DirectoryInfo m1 = new DirectoryInfo(Path.Combine(_utility.Configuration.ApplicationPath, "m1"));
				if (!m1.Exists) {
					if (_view.ShowMessagePrompt(_engine.Localization.Get("i18n_application_does_not_have_m1"), false, MessageBoxIcon.Question).Equals(DialogResult.Yes))
						return true;
					return false;
				}
				bool ok = false;
				foreach (string regionalFile in IO.EnumerateFiles(Path.Combine(_utility.Configuration.ApplicationPath, "m1"), "*-regional*.xml", SearchOption.AllDirectories)) {
					foreach (var backbone in _profiles[SelectedProfile].GetDefinedBackbones()) {
						// A backbone key matches on its text up to the first underscore plus "-",
						// case-insensitively: key "eu_3.0" matches "eu-regional.xml". A key
						// without an underscore throws here, and AnalyzeApplicationPath shows that
						// error.
						if (new FileInfo(regionalFile).Name.ToLower().StartsWith(backbone.Key.ToLower().Substring(0, backbone.Key.IndexOf("_")) + "-")) {
							if (backbone.Value.IsAllowed) {
								ok = true;
							}
						}
					}
				}
				// One allowed backbone matching any regional file is enough; otherwise the user
				// confirms the mismatch.
				if (!ok) {
					if (_view.ShowMessagePrompt(_engine.Localization.Get("i18n_application_does_not_match_profile"), false, MessageBoxIcon.Question).Equals(DialogResult.Yes))
						return true;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Applies command-line overrides in order: p_ settings, action parameters, enabled items,
		/// disabled items, severities. Since disabling runs after enabling, a GUID in both lists
		/// ends up disabled.
		/// </summary>
		private void ApplyCommandLineSwitches(ProfileHandler profileHandler)
		{
			foreach (var kvpCustomSetting in _utility.CustomSettings) {
				if (!kvpCustomSetting.Key.StartsWith("p_")) continue;
				try {
					profileHandler.SetProfileVariable(kvpCustomSetting.Key, kvpCustomSetting.Value, false);
				} catch (Exception ex) {
					_view.ShowMessage(ex.Message, MessageBoxIcon.Warning);
				}
			}

			foreach (var kvp in _utility.CustomParams) {
				try {
					// Keys have the form "guid_param" or "guid!index_param", split at the first
					// underscore: "abc!2_threshold" gives GUID "abc", index 2 and parameter
					// "threshold"; without "!" the index is -1. A key without an underscore throws
					// and is logged.
					var itemGuid = kvp.Key.Substring(0, kvp.Key.IndexOf("_"));
					var paramName = kvp.Key.Substring(kvp.Key.IndexOf("_") + 1);
					var implIndex = -1;

					if (itemGuid.Contains("!")) {
						implIndex = Convert.ToInt32(itemGuid.Substring(itemGuid.IndexOf("!") + 1));
						itemGuid = itemGuid.Substring(0, itemGuid.IndexOf("!"));
					}
					profileHandler.SetActionParameter(itemGuid, implIndex, paramName, kvp.Value);
				} catch (Exception ex) {
					_logger.LogError(ex, "Error in set_param {0}", kvp.Key);
				}
			}

			foreach (string itemGuid in _utility.CustomEnable) {
				profileHandler.DisableEnableItem(itemGuid, true, false);
			}

			foreach (string itemGuid in _utility.CustomDisable) {
				profileHandler.DisableEnableItem(itemGuid, false, false);
			}

			foreach (var kvp in _utility.CustomSeverity) {
				profileHandler.ChangeActivitySeverity(kvp.Key, kvp.Value);
			}
		}

		/// <summary>
		/// Only r_ settings are applied, typed by prefix: r_int_ through Convert.ToInt32, so "20"
		/// becomes 20, r_bool_ through ToBool, and everything else as a string. A value that does
		/// not convert throws to the caller.
		/// </summary>
		private void ApplyModifiedRuntimeSettings(ProfileHandler profileHandler)
        {
			foreach (var kvpCustomSetting in _utility.CustomSettings)
			{
				if (!kvpCustomSetting.Key.StartsWith("r_"))
					continue;

				if (kvpCustomSetting.Key.StartsWith("r_int_"))
					profileHandler.SetRuntimeVariable(kvpCustomSetting.Key, Convert.ToInt32(kvpCustomSetting.Value));
				else if (kvpCustomSetting.Key.StartsWith("r_bool_"))
					profileHandler.SetRuntimeVariable(kvpCustomSetting.Key, kvpCustomSetting.Value.ToString().ToBool());
				else
					profileHandler.SetRuntimeVariable(kvpCustomSetting.Key, kvpCustomSetting.Value.ToString());
			}
		}
        
        /// <summary>
        /// Checks, in order, the application path, the report folder, the Windows installation type
        /// and the report style signatures; the first failure shows its message and returns false.
        /// </summary>
        private bool AssertUsage ()
		{
			// Format "None" needs no real application, so an empty path becomes the temp folder;
			// any other format stops here.
			if (string.IsNullOrEmpty(_utility.Configuration.ApplicationPath)) {
				if (_profiles[SelectedProfile].GetFormat().Equals("None")) {
					_utility.Configuration.ApplicationPath = Path.GetTempPath();
				} else {
					_view.ShowMessage(_engine.Localization.Get("i18n_application_does_not_exist"), MessageBoxIcon.Warning);
					return false;
				}
			}


			if (string.IsNullOrEmpty(_utility.Configuration.ReportFolder) || !Directory.Exists(_utility.Configuration.ReportFolder)) {
				_view.ShowMessage(_engine.Localization.Get("i18n_report_folder_does_not_exist") + _utility.Configuration.ReportFolder, MessageBoxIcon.Error);
				// The view is asked to pick a new folder, but this run is still refused.
				_view.SelectReportFolder();
				return false;
			}

			var installationType = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "InstallationType", null) as string;
			// On a Windows Server installation a run needs the license feature that allows it.
			if (installationType != null && installationType.StartsWith("Server") && !_engine.License.GetLicenseValue("lickey_feature_allow_validation_on_server").ToBool()) {
				_view.ShowMessage(_engine.Localization.Get("i18n_txt_license_not_for_server"), MessageBoxIcon.Error);
				return false;
			}


			// Without activation and without the resource-change feature, both files under
			// ConfigPath\Styles must pass XmlHelper.VerifyXmlFile with the embedded RSA public
			// key, and either failing blocks the run.
			if (!_engine.License.IsActivated && !_engine.License.GetLicenseValue("lickey_feature_allow_resx_changes").ToBool()) {
				if (
				!XmlHelper.VerifyXmlFile(Path.Combine(Path.Combine(_engine.Configuration.ConfigPath, "Styles"), "eValidator5MainReport.xslt"), "<RSAKeyValue><Modulus>7RnuOz/IPS9ZW+A3OM1whawjABwas81fKokbQHSZPwL52zZXqxkZjPeykjYV/ZcCzF8A2kTGH56L6T0YcAQ5vt4d2nOGUf9JmbAO5IpoF05rrj9g/84r5Hl+B8DSPpy+kKqSIoLm0/pRdxtJrdNJGt7BIUIg+QWEeDn4cgy9IH8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", true, true)
				||
				!XmlHelper.VerifyXmlFile(Path.Combine(Path.Combine(_engine.Configuration.ConfigPath, "Styles"), "logo.sd7"), "<RSAKeyValue><Modulus>7RnuOz/IPS9ZW+A3OM1whawjABwas81fKokbQHSZPwL52zZXqxkZjPeykjYV/ZcCzF8A2kTGH56L6T0YcAQ5vt4d2nOGUf9JmbAO5IpoF05rrj9g/84r5Hl+B8DSPpy+kKqSIoLm0/pRdxtJrdNJGt7BIUIg+QWEeDn4cgy9IH8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", true, true)
				) {
					_view.ShowMessage(_engine.Localization.Get("i18n_msg_xslt_signature_invalid"), MessageBoxIcon.Error);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Polling counterpart of ValidationProgressChanged, reading the current activity, group,
		/// percentage and texts from runtime variables. When the group changes, results of the
		/// previous group are refreshed first; groups with ProgressAnchor -1 never count as a new
		/// group. Every exception is swallowed, so a bad poll only skips one update.
		/// </summary>
		public void ValidationProgress(object o)
		{
			try {
				var activityguid = _profiles[SelectedProfile].GetRuntimeVariable<string>("r_progress_current_activity_guid", "");
				var groupguid = _profiles[SelectedProfile].GetRuntimeVariable<string>("r_progress_current_group_guid", "");
				var progressPercent = _profiles[SelectedProfile].GetRuntimeVariable<double>( "r_progress_info_percent", 0);
				if (ProgressMain < progressPercent)
					ProgressMain = progressPercent;
				ProgressTextMain = _profiles[SelectedProfile].GetRuntimeVariable<string>("r_progress_info_text", "");

				if (!string.IsNullOrEmpty(CurrentGroupGUID) && !CurrentItemGUID.Equals(groupguid) && (_profiles[SelectedProfile].GetItem(groupguid) as IWorkflowCompositeItem).ProgressAnchor != -1) {
					ProgressTextStep = "";
					ProgressTextStepNote = "";

					try {
						RefreshResults(CurrentGroupGUID, groupguid);
					} catch (Exception ex) {
						_logger.LogError(ex, "Error updating results for {0}", CurrentGroupGUID);
					}

					_view.UpdateProgress(null, null);
				}

				if ((_profiles[SelectedProfile].GetItem(groupguid) as IWorkflowCompositeItem).ProgressAnchor != -1)
					CurrentGroupGUID = groupguid;
				CurrentItemGUID = activityguid;

				ProgressStep = _profiles[SelectedProfile].GetRuntimeVariable<double>("r_progress_info_step_percent", 0);
				// The step value is a percentage here, so its maximum is fixed at 100.
				ProgressStepMax = 100;
				_view.UpdateProgress(_profiles[SelectedProfile].GetRuntimeVariable<string>("r_progress_info_step_text", ""), ProgressTextMain);

			} catch {
			}
		}

		/// <summary>
		/// UserState is an object array. For source "main" it holds the item GUID, percentage and
		/// main text at indexes 1 to 3; when the item changes, results of the previous item are
		/// refreshed. For other sources, index 1 is the step value, index 4 the step maximum and
		/// indexes 2 and 3 two texts; -1 keeps the current step value or maximum, so {"step", 30.0,
		/// "a", "b", -1.0} sets the step to 30 and keeps the maximum.
		/// </summary>
		private void ValidationProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			try {
				if (e.UserState != null) {
					object[] states = (object[])e.UserState;
					string source = (string)states[0];
					if (source.Equals("main")) {
						if ((double)states[2] > ProgressMain)
							ProgressMain = (double)states[2];
						if (!string.IsNullOrEmpty(CurrentItemGUID) && !CurrentItemGUID.Equals((string)states[1])) {
							ProgressTextStep = "";
							ProgressTextStepNote = "";
							ProgressStep = 0;

							try {
								RefreshResults(CurrentItemGUID, (string)states[1]);
							} catch (Exception ex) {
								_logger.LogError(ex, "Error updating results for {0}", CurrentItemGUID);
							}
						}
						CurrentItemGUID = (string)states[1];
						ProgressTextMain = (string)states[3];
						_view.UpdateProgress(null, null);
					} else {
						if ((double)states[1] != -1)
							ProgressStep = (double)states[1];
						if ((double)states[4] != -1)
							ProgressStepMax = (double)states[4];
						_view.UpdateProgress((string)states[2], (string)states[3]);
					}
				} else {
				}
			} catch {
			}
		}

		/// <summary>
		/// Runs when the worker finishes. Finalization comes first and blocks while it polls, then
		/// the results are rebuilt and fully recomputed. ResetResults sets IsValidationCompleted
		/// back to false, so it is set to true again after that call.
		/// </summary>
		private void ValidationCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			_logger.LogInformation("Completed");
			IsValidationCompleted = true;
			IsValidationRunning = false;
			IsValidationAborted = false;
			FinalizeIt();
			ResetResults(false);
			IsValidationCompleted = true;
			UpdateResults(null);
			_view.SetResults(null, null);
			_view.PopulateDetailsPanel();
			_view.DisableEnableControls(false);
			_view.ShowWait("Wait", false, false);
		}

		/// <summary>
		/// Builds the option list from the configuration, drops zipping if the user refuses a large
		/// archive, and runs FinalizeReport on a separate thread. For PDF output it shows a
		/// simulated progress bar until the thread finishes, the user cancels or the PDF file
		/// appears. Trigger profiles skip this finalization entirely.
		/// </summary>
		private void FinalizeIt()
		{
			var finalizationOptions = new List<string>();
			if (_utility.Configuration.KeepXmlReports) finalizationOptions.Add("r_keep_raw_xml_reports");
			if (_utility.Configuration.CompressReportsToZip) finalizationOptions.Add("r_compress_to_zip");
			if (_utility.Configuration.CopyZipToAppFolder) finalizationOptions.Add("r_report_copy_to_zip_application");
			if (_utility.Configuration.GeneratePdfReport) finalizationOptions.Add("r_report_generate_pdf");

			if (finalizationOptions.Contains("r_compress_to_zip")) {
				// some kind of sanity check for zipping really large amounts of files in a directory (i.e. index.xml points to C:\Windows\System32)
				var counter = Directory.EnumerateFiles(_profiles[SelectedProfile].GetReportPath(), "*.*", SearchOption.AllDirectories).Select( file => file).Count();
				// More than 100 files in the report folder need confirmation; answering No drops
				// only the zip option.
				if (counter > 100) {
					if (DialogResult.No == _view.ShowMessagePrompt(_engine.Localization.Get("i18n_prompt_proceed_zip"), false, MessageBoxIcon.Question)) {
						finalizationOptions.Remove("r_compress_to_zip");
					}
				}
			}

			if (!_profiles[SelectedProfile].GetProfileVariable("p_profile_is_trigger", false)) {
				int total = 0;

				if (_utility.Configuration.GeneratePdfReport) {
					_view.ShowWaitExt(_engine.Localization.GetWithDefault("i18n_generating_pdf_report", "Generating PDF Report"), true, true, true);
					_finalizationCompleted = false;
					Wait.IsCancel = false;
					// The estimate is the XML report size in kilobytes: three files of 512 KB give
					// 1536, plus r_fop_engine_init_lag (default 5200) on the first run, so 6736.
					foreach (FileInfo f in new DirectoryInfo(_profiles[SelectedProfile].GetReportPath()).GetFiles("*.xml", SearchOption.AllDirectories)) {
						total += (int)f.Length;
					}
					total /= 1024;
				}
				if (!_isFOPInitialized) total += _engine.Configuration.Get("r_fop_engine_init_lag", 5200);

				var finalizeThread = new System.Threading.Thread(FinalizeReport);
				finalizeThread.Start(finalizationOptions);
				var simulatedProgress = 0;
				if (_utility.Configuration.GeneratePdfReport) {
					while (!_finalizationCompleted && !Wait.IsCancel && !File.Exists(Path.Combine(_profiles[SelectedProfile].GetReportPath(), _profiles[SelectedProfile].GetMainXmlReportFileName().Replace(".xml", ".pdf")))) {
						System.Threading.Thread.Sleep(100);
						// Each 100 ms tick adds r_fop_rendering_progress (default 50), capped at
						// the total: filling 6736 takes 135 ticks, about 13.5 seconds.
						simulatedProgress += _engine.Configuration.Get("r_fop_rendering_progress", 50);
						_view.SetWaitProgress(total, simulatedProgress < total ? simulatedProgress : total, null);
						System.Windows.Forms.Application.DoEvents();
					}
				}
				if (Wait.IsCancel) {
					try {
						finalizeThread.Abort();
					} catch {
					}
				}

				_isFOPInitialized = true;

				_view.SetWaitProgress(total, total, null);
				System.Windows.Forms.Application.DoEvents();

				System.Threading.Thread.Sleep(500);
				System.Windows.Forms.Application.DoEvents();

				// In auto-close mode the program closes once finalization is done.
				if (_utility.IsAutoClose) {
					_view.ShowWait("Wait", false, false);
					_view.CloseProgram();
				}
			} else {
				var triggeredProfile = _profiles[SelectedProfile].GetRuntimeVariable<string>("r_triggered_profile", "");
				if (!string.IsNullOrEmpty(triggeredProfile)) {
				}
			}
		}

		/// <summary>
		/// Thread entry point: maps the option strings to the handler's four flags and sets
		/// _finalizationCompleted once FinalizeReport returns.
		/// </summary>
		private void FinalizeReport(object finalizationOptions)
		{
			var options = (List<string>)finalizationOptions;
			_profiles[SelectedProfile].FinalizeReport(options.Contains("r_keep_raw_xml_reports"), options.Contains("r_compress_to_zip"), options.Contains("r_report_copy_to_zip_application"), options.Contains("r_report_generate_pdf"));
			_finalizationCompleted = true;
		}

		/// <summary>
		/// Detaches both handlers so ValidationCompleted does not run for the aborted worker, then
		/// stops it. Answering Yes to the prompt saves a profile copy and the partial report,
		/// marked as incomplete, and finalizes it. CancelValidation deletes the report files only
		/// for No. IsValidationRunning is checked again after each step, and any step that finds it
		/// cleared ends the method.
		/// </summary>
		internal void AbortValidation()
		{
			if (!IsValidationRunning) return;

            try
            {
                _profiles[SelectedProfile].GetWorkflowWorker().ProgressChanged -= ValidationProgressChanged;
            }
            catch
            {
            }

            try
			{
                _profiles[SelectedProfile].GetWorkflowWorker().RunWorkerCompleted -= ValidationCompleted;
			}
			catch
			{
			}

            _profiles[SelectedProfile].AbortWorker();

            if (!IsValidationRunning) return;

            DialogResult result = _view.ShowMessagePrompt(_engine.Localization.Get("i18n_prompt_keep_report_files"), false, MessageBoxIcon.Question);
			if (result.Equals(DialogResult.Yes)) {
				if (!IsValidationRunning) return;
				try {
					// The profile copy goes into the report's files folder; a failure is logged
					// only for profiles that are not encrypted.
					_profiles[SelectedProfile].Save(Path.Combine(_profiles[SelectedProfile].GetReportPath(), @"files\profile.xml"), true, false, false);
				} catch (Exception ex) {
					if (!_profiles[SelectedProfile].IsEncrypted()) {
						_logger.LogError(ex, "Error saving profile as {0}", @"files\profile.xml");
					}
				}
				_profiles[SelectedProfile].AddReportContext("__I18N_RPT_NOTE", _engine.Localization.Get("i18n_results_are_incomplete"));
				_profiles[SelectedProfile].SaveReport();
				FinalizeIt();
				IsValidationCompleted = true;
				_view.SetResults(null, null);
				_view.DisableEnableControls(false);
				_view.ShowWait("Wait", false, false);
			}
			if (!IsValidationRunning) return;
			CancelValidation(result.Equals(DialogResult.No));
		}

		/// <summary>
		/// Clears progress and flags. With deleteFiles it removes the folder holding the report
		/// path, but only when that path lies inside the configured report folder and is not the
		/// folder itself. Deletion is retried up to ten times, 500 ms apart, on IOException, so it
		/// waits about 5 seconds at most. The two ancestor folders above are then offered for
		/// deletion once they hold no files. Any exception ends the cleanup silently.
		/// </summary>
		private void CancelValidation(bool deleteFiles)
		{
			ProgressStepMax = 0;
			ProgressStep = 0;
			ProgressMain = 0;
			IsValidationRunning = false;
			IsValidationAborted = true;

			IsValidationAborted = true;
			if (deleteFiles) {
				try {
					string path = _profiles[SelectedProfile].GetReportPath();
					// Example: with ReportFolder "C:\Reports", a path "C:\Reports\run\files"
					// passes, while "C:\Reports" or "D:\Other\run" is left untouched.
					if (path.StartsWith(_utility.Configuration.ReportFolder, StringComparison.OrdinalIgnoreCase) && !path.Equals(_utility.Configuration.ReportFolder, StringComparison.OrdinalIgnoreCase)) {
						int attempts = 0;
						while (Directory.Exists(path) && attempts < 10) {
							try {
								Directory.Delete(new FileInfo(path).DirectoryName, true);
							} catch (IOException) {
								System.Threading.Thread.Sleep(500);
								attempts++;
							}
						}
						string parent = Directory.GetParent(path).Parent.Parent.FullName;
						string parent2 = Directory.GetParent(path).Parent.FullName;
						//files
						if (Directory.GetFiles(parent2, "*.*", SearchOption.AllDirectories).GetUpperBound(0) < 0) {
							if (DialogResult.Yes.Equals(_view.ShowMessagePrompt(parent2 + _engine.Localization.Get("i18n_prompt_folder_delete"), false, MessageBoxIcon.Question)))
								Directory.Delete(parent2, true);
						}
						//date or datetime
						if (Directory.GetFiles(parent, "*.*", SearchOption.AllDirectories).GetUpperBound(0) < 0) {
							// The upper ancestor is never offered when it is the report folder
							// itself.
							if (!parent.Equals(_utility.Configuration.ReportFolder, StringComparison.CurrentCultureIgnoreCase))
								if (DialogResult.Yes.Equals(_view.ShowMessagePrompt(parent + _engine.Localization.Get("i18n_prompt_folder_delete"), false, MessageBoxIcon.Question)))
									Directory.Delete(parent, true);
						}
					}
				} catch {
				}
				IsValidationAbortedWithResults = false;
				_view.ResetResults(false);
			} else {
				IsValidationAbortedWithResults = true;
				_view.DisableEnableControls(false);
			}
		}

		/// <summary>
		/// Rebuilds _results with one fresh entry per root group and, recursively, per composite
		/// child, and clears every run flag. A root group counts as skipped when it is enabled and
		/// skipped. A full reset also clears completion and loop-execution flags on the items
		/// themselves. Without a valid selection, the dictionary stays empty.
		/// </summary>
		public void ResetResults(bool isFullReset = false)
		{
			_results = new Dictionary<string, Result>();
			if (SelectedProfile != null && _profiles.ContainsKey(SelectedProfile)) {
				foreach (var g in _profiles[SelectedProfile].GetRootGroups()) {
					_results.Add(g.Guid, new Result(-1, 0, true, g.IsEnabled && g.IsSkipped, g.IsVisible));
					if (isFullReset) g.IsCompleted = false;
					if (isFullReset) g.IsExecutedAtLeastOnceWhenInLoop = false;
					ResetResults(g, isFullReset);
				}
			}
			IsValidationAbortedWithResults = false;
			IsValidationAborted = false;
			IsValidationCompleted = false;
			IsValidationRunning = false;
			HasResults = false;
			_view.SetResults(null, null);
		}

		/// <summary>
		/// Activities are composite items too, but the method recurses only into non-activities. A
		/// child counts as skipped when its parent is enabled and skipped. It also counts when it
		/// is skipped, has not run in a loop and has an enabled parent, unless it is disabled in a
		/// protected profile. It is visible only if it and its direct parent are.
		/// </summary>
		private void ResetResults(IWorkflowCompositeItem c, bool isFullReset = false)
		{
			foreach (var item in SelectedProfileHandler.GetCompositeChildren(c).OfType<IWorkflowCompositeItem>()) {
				_results.Add(item.Guid, new Result(-1, 0, item is not IWorkflowActivity, (!(!item.IsEnabled && SelectedProfileHandler.IsProtected()) && item.IsSkipped && !item.IsExecutedAtLeastOnceWhenInLoop && c.IsEnabled) || (c.IsSkipped && c.IsEnabled), item.IsVisible && c.IsVisible));

				if (isFullReset) item.IsCompleted = false;
				if (isFullReset) item.IsExecutedAtLeastOnceWhenInLoop = false;
				if (item is not IWorkflowActivity)
					ResetResults(item, isFullReset);
			}
		}

		public Dictionary<string, Result> GetResults()
		{
			return _results;
		}

		/// <summary>
		/// For a level above 0, sums the findings of visible, non-skipped activity entries at that
		/// level: two rules at level 3 with 4 and 1 findings give 5. Level 0 counts such entries,
		/// not findings. Any negative level counts visible activity entries that are skipped, or
		/// that have a disabled ancestor in an unprotected profile.
		/// </summary>
		public int GetTotalsBySeverity(int sev)
		{
			int count = 0;
			if (sev > 0) {
				foreach (Result r in GetResults().Values) {
					if (!r.IsComposite && !r.IsSkipped && r.IsVisible && r.Severity.Equals(sev)) {
						count += r.FindingsCount;
					}
				}
			} else {
				foreach (var kvp in GetResults()) {
					if (sev == 0) {
						if (!kvp.Value.IsComposite && !kvp.Value.IsSkipped && kvp.Value.IsVisible && kvp.Value.Severity.Equals(sev)) {
							count += 1;
						}
					} else if (!kvp.Value.IsComposite && kvp.Value.IsVisible) {
						var record = SelectedProfileHandler.GetItem(kvp.Key);
						var isPathEnabled = true;
						// Walks up through Parent until the root; one disabled item on the way
						// marks the whole path as disabled.
						while (record != null) {
							if (!record.IsEnabled) {
								isPathEnabled = false;
								break;
							}
							record = record.Parent;
						}
						if (!isPathEnabled && !SelectedProfileHandler.IsProtected() || kvp.Value.IsSkipped) count += 1;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// An unknown GUID, or results not yet built, gives -1.
		/// </summary>
		public int GetResultSeverityForItem(string guid)
		{
			try {
				return _results[guid].Severity;
			} catch {
				return -1;
			}
		}

		public bool IsHiddenFromResults(string guid)
		{
			try {
				// -2 is the starting severity of a group that was never raised, so such entries
				// count as hidden.
				return _results[guid].IsHiddenFromResults || _results[guid].Severity == -2;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// With a null GUID, clears all finding counts and recomputes every root group. For a
		/// group, each visible composite child is evaluated (activities from the handler's results,
		/// subgroups recursively), and the group takes the highest visible, non-hidden child
		/// severity. Example: children at 0, 3 and 2, with 2 hidden, give the group 3. Every GUID
		/// must already be in _results, or the lookup throws KeyNotFoundException.
		/// </summary>
		public void UpdateResults(string guid)
		{
			IWorkflowItem item;
			if (guid == null) {
				foreach (Result result in _results.Values.ToList()) {
					result.FindingsCount = 0;
				}
			}

			HasResults = true;
			if (string.IsNullOrEmpty(guid)) {
				foreach (IWorkflowCompositeItem wfc in _profiles[SelectedProfile].GetRootGroups()) {
					UpdateResults(wfc.Guid);
				}
			} else {
				_results[guid].Severity = -2;
				_results[guid].IsHiddenFromResults = false;
				item = _profiles[SelectedProfile].GetItem(guid);
				if (item == null) return; //case where individual can be deleted at runtime

				// Skipped means skipped or not completed, never run in a loop and without findings
				// so far.
				_results[item.Guid].IsSkipped = (item.IsSkipped || !item.IsCompleted) && !item.IsExecutedAtLeastOnceWhenInLoop && _results[item.Guid].FindingsCount == 0;

				// Disabled or invisible groups keep the -2 set above and are not descended into.
				if (item is IWorkflowCompositeItem composite && composite is not IWorkflowActivity && composite.IsVisible && item.IsEnabled) {

					foreach (var wfi in _profiles[SelectedProfile].GetCompositeChildren(composite).OfType<IWorkflowCompositeItem>()) {
						if (!wfi.IsVisible) continue;
						_results[wfi.Guid].IsSkipped = (wfi.IsSkipped || !wfi.IsCompleted) && !wfi.IsExecutedAtLeastOnceWhenInLoop && _results[wfi.Guid].FindingsCount == 0;

						if (wfi is IWorkflowActivity) {
							try {
								Workflow.Engine.ExtensionContracts.v1.IActivityResult results = null;
								try {
									// A failure to read activity results is treated as having no
									// findings.
									results = _profiles[SelectedProfile].GetActivityResults(wfi.Guid);
								} catch {
								}

								if (results != null && results.FindingsCounter > 0) {
									_results[wfi.Guid].Severity = (wfi as IWorkflowActivity).Severity;
									// In a loop context, counts add up across refreshes during the
									// run; the full pass at completion zeroes them first, so the
									// final figure comes from the last counters.
									if (wfi.IsLoopContext)
										_results[wfi.Guid].FindingsCount += results.FindingsCounter;
									else
										_results[wfi.Guid].FindingsCount = results.FindingsCounter;
									_results[wfi.Guid].IsSkipped = false;
								} else {
									if (_results[wfi.Guid].FindingsCount == 0) {
										// Without findings, an activity scores 0 when it ran to
										// completion while enabled and not skipped, or ran in a
										// loop at least once; otherwise -1.
										_results[wfi.Guid].Severity = (!wfi.IsSkipped && wfi.IsCompleted && wfi.IsEnabled) || (wfi.IsExecutedAtLeastOnceWhenInLoop) ? 0 : -1;
									}
								}
								_results[wfi.Guid].IsHiddenFromResults = HiddenSeverities.Contains(_results[wfi.Guid].Severity);
							} catch (Exception ex) {
								_logger.LogError(ex, wfi.Guid);
							}
						} else {
							UpdateResults(wfi.Guid);
						}

						if (_results[guid].Severity < _results[wfi.Guid].Severity && !HiddenSeverities.Contains(_results[wfi.Guid].Severity)) {
							_results[guid].Severity = _results[wfi.Guid].Severity;
						}
					}
					_results[guid].IsHiddenFromResults = HiddenSeverities.Contains(_results[guid].Severity);
				}
				// Runs over every entry on each call, so hiding skipped results follows the
				// current HiddenSeverities.
				foreach (Result r in _results.Values) {
					if (r.IsSkipped && HiddenSeverities.Contains(-1))
						r.IsHiddenFromResults = true;
				}
			}
		}

		/// <summary>
		/// Updates results only when the GUID is null or known, logs any failure, and notifies the
		/// view in all cases.
		/// </summary>
		public void RefreshResults(string guid, string newGuid)
		{
			try {
				if (_results != null && (guid == null || _results.ContainsKey(guid)))
					UpdateResults(guid);
			} catch (Exception ex) {
				_logger.LogError(ex, "Error updating results");
			}
			_view.SetResults(guid, newGuid);
		}

		#region Auto Detection

		// returns false if no matching profile could be determined or the switch was cancelled
		// note this will also update the UI as needed
		private bool AutoDetectProfile()
		{
			// Path analysis uses the SequenceBased split in auto-detect mode, so the
			// numeric-sequence prompt is skipped; it also sets AltRootPath.
			if (!_utility.Configuration.UseAutoDetection) return false;
			try {
				string appPath, seq;

				if (!AnalyzeApplicationPath(out appPath, out seq, "SequenceBased", true)) {
					return false;
				}

				string profilePath = "";
				// Detection looks at the full sequence folder; with an empty sequence, the path
				// ends in a backslash.
				profilePath = GetProfilePath(GetFormat(appPath + "\\" + seq));

				string profileName = "";

				if (!string.IsNullOrEmpty(profilePath)) {
					try {
						var doc = new XmlDocument();
						doc.Load(profilePath);
						// The name comes from profile/@name; a load error or a missing attribute
						// shows the mapped path and cancels the run.
						profileName = doc.SelectSingleNode("profile/@name").Value;
					} catch {
						_view.ShowMessage(_engine.Localization.GetWithDefault("i18n_msg_mapped_profile_not_found", "The matching profile for this submission could not be loaded. Please check that the profile exists.") + System.Environment.NewLine + System.Environment.NewLine + profilePath, MessageBoxIcon.Warning);
						return false;
					}
				}

				if (string.IsNullOrEmpty(profilePath)) {
					_view.ShowMessage(_engine.Localization.Get("i18n_msg_auto_detect_not_successful"), MessageBoxIcon.Warning);
					return false;
				}

				// The detected profile is already selected (compared case-insensitively), so there
				// is nothing to switch.
				if (profilePath.Equals(SelectedProfile, StringComparison.InvariantCultureIgnoreCase)) return true;
				var result = DialogResult.Yes;
				// Cancel stops the run; No keeps the current profile and lets the run continue;
				// Yes, also the default without a prompt, switches.
				if (_utility.Configuration.PromptBeforeStartingTriggeredProfile) {
					result = _view.ShowMessagePrompt(string.Format(_engine.Localization.Get("i18n_msg_auto_detect_confirm_switch"), profileName), true, MessageBoxIcon.Question);
					if (result == DialogResult.Cancel) return false;
				}
				if (result == DialogResult.Yes) {
					// If the profile yields no entries, the base file is tried: "X_Extended.xml"
					// becomes "X.xml".
					LoadBinderOrProfile(profilePath);
					if (ProfileInfoSet == null || ProfileInfoSet.Count == 0) {
						profilePath = profilePath.Replace("_Extended", "");
						LoadBinderOrProfile(profilePath);
					}
					_view.AddToRecentItems(profilePath, profileName);
					_utility.Configuration.Profile = profileName;
					_view.PopulateBinderPanel(false);
					ResetResults(false);
				}
				return true;
			} catch (Exception e) {
				_view.ShowMessage(_engine.Localization.Get("i18n_msg_auto_detect_not_successful") + "\n" + e.Message, MessageBoxIcon.Warning);
				return false;
			}
		}

		/// <summary>
		/// A directory is classified by the auto-detect service; a file becomes "format_" plus its
		/// extension, so "a.pdf" gives "format_pdf". A file without an extension makes Substring
		/// throw, and AutoDetectProfile reports the error.
		/// </summary>
		private string GetFormat(string path)
		{
			var attr = File.GetAttributes(path);
			if (attr.HasFlag(FileAttributes.Directory)) {
				return _autoDetect.GetSubmissionFormat(path, _engine.Configuration.Get("auto_detection_mode", ""), _utility.Configuration.OfflineValidation, _engine.Configuration.ConfigPath);
			} else {
				return "format_" + System.IO.Path.GetExtension(path).Substring(1);
			}
		}

		/// <summary>
		/// Looks up the lower-cased format in AutoDetectMappings.xml and returns its profile path,
		/// or an empty string when unmapped. A new_value replaces the mapping once its
		/// new_value_valid_from date, in yyyy-MM-dd, is reached; a malformed date throws. A leading
		/// "*" is removed and relative names go under ConfigPath\Profiles. A missing file is looked
		/// up under Profiles\Expired, and an existing _Extended variant is preferred when
		/// configured.
		/// </summary>
		private string GetProfilePath(string format)
		{
			var profileName = format;
			var mapDoc = new XmlDocument();
			mapDoc.Load(Path.Combine(_engine.Configuration.ConfigPath, "Profiles", "AutoDetectMappings.xml"));
			profileName = XmlHelper.GetXmlValue(mapDoc.DocumentElement, "//appSettings/add[@key='" + profileName.ToLower() + "']/@value", "");

			var newProfileName = XmlHelper.GetXmlValue(mapDoc.DocumentElement, "//appSettings/add[@key='" + format.ToLower() + "']/@new_value", "");
			var newProfileNameDate = XmlHelper.GetXmlValue(mapDoc.DocumentElement, "//appSettings/add[@key='" + format.ToLower() + "']/@new_value_valid_from", "");
			
			if (!string.IsNullOrEmpty(newProfileName) && !string.IsNullOrEmpty(newProfileNameDate)) {
				if (DateTime.ParseExact(newProfileNameDate, "yyyy-MM-dd", new System.Globalization.CultureInfo("en-US")) <= DateTime.Now)
					profileName = newProfileName;
			}
			
			if (!string.IsNullOrEmpty(profileName) && profileName.StartsWith("*")) {
				profileName = profileName.Substring(1);
			}
			if (!string.IsNullOrEmpty(profileName) && !Path.IsPathRooted(profileName)) {
				profileName = Path.Combine(_engine.Configuration.ConfigPath, "Profiles", profileName);
			}
			if (!File.Exists(profileName) && profileName.StartsWith(Path.Combine(_engine.Configuration.ConfigPath, "Profiles"), StringComparison.CurrentCultureIgnoreCase)) {
				// The Expired path is built from lower-cased text, so a match found there is
				// returned in lower case.
				string pnExp = profileName.ToLower().Replace(System.IO.Path.Combine(_engine.Configuration.ConfigPath, "Profiles").ToLower(),
						System.IO.Path.Combine(_engine.Configuration.ConfigPath, "Profiles\\Expired").ToLower());
				if (File.Exists(pnExp))
					profileName = pnExp;
			}
			if (_utility.Configuration.PreferExtendedProfiles) {
				// Every ".xml" in the path is replaced, not only the extension.
				if (File.Exists(profileName.Replace(".xml", "_Extended.xml")))
					profileName = profileName.Replace(".xml", "_Extended.xml");
			}
			return profileName;
		}

		#endregion AutoTrigger

		#endregion
	}
}
