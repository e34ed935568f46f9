/*
 * Wraps a workflow engine container around one loaded profile for the workstation. The first
 * LoadProfile initializes the engine: it creates a listener id, reloads the license once per
 * process and loads the flag image catalogue. LoadProfile then loads the profile and syncs its
 * custom profile settings XML with a per-user file, running an XSLT merge when the versions
 * differ. Edits to item enablement, rule severities and string settings store each key's
 * first-seen original value and drop that entry once the value returns to it, so IsDirty reflects
 * net changes plus flags forced through SetDirty. Most other members forward to the engine's
 * loaded profile, reporting, variables or background worker.
 */
using Zalvavia.eValidator.SharedLib.Client;
using Zalvavia.eValidator.SharedLib.Utilities;
using Zalvavia.eValidator.Workstation.Properties;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using LE = Zalvavia.Workflow.Engine;


namespace Zalvavia.eValidator.Workstation
{
    /// <summary>
    /// Instances are built only through CreateInstance, and disposing the handler disposes the
    /// engine container it was given.
    /// </summary>
    public class ProfileHandler : IDisposable
    {
        /// <summary>
        /// A random 32-hex-digit id ("N" format) created in Initialize and handed to the engine's
        /// Initialize; it stays null until the first LoadProfile.
        /// </summary>
        public string ContainerListenerId;

        /// <summary>
        /// Replaced by an empty document on every LoadProfile and filled only when the profile's
        /// CustomData mentions custom_profile_settings.
        /// </summary>
        public XmlDocument ProfileParameters;
        private readonly IEngineContainer _profileEngine;
        private readonly ILogger<ProfileHandler> _logger;
        private readonly IUtility _utility;

        /// <summary>
        /// A non-null value also marks that Initialize has run, because the document is assigned
        /// before Load and stays set even when loading the file fails.
        /// </summary>
        private XmlDocument? _flagImages;
        /// <summary>
        /// Original values of items, rule severities and settings changed since the last load or
        /// ResetDirty. Keys are guids or variable names, and an entry exists only while the current
        /// value differs from the stored one.
        /// </summary>
        private Dictionary<string, bool>? _itemsEnabledDisabledOrg;
        private Dictionary<string, int>? _rulesSeverityOrg;
        private Dictionary<string, string>? _settingsOrg;
        private bool _forcedDirty;
        private bool _forcedDirtyCustomSetting;
        /// <summary>
        /// Static, so all handlers share it. It is set only after a successful reload, so a failed
        /// reload leaves it false and the next Initialize tries again.
        /// </summary>
        private static bool _licenseLoaded;

        private ProfileHandler(IEngineContainer profileEngine, ILogger<ProfileHandler> logger, IUtility utility)
        {
            _profileEngine = profileEngine;
            _logger = logger;
            _utility = utility;
        }

        /// <summary>
        /// Does not initialize the engine; that happens on the first LoadProfile.
        /// </summary>
        public static ProfileHandler CreateInstance(IEngineContainer profileEngine, ILogger<ProfileHandler> logger, IUtility utility)
        {
            return new ProfileHandler(profileEngine, logger, utility);
        }

        private void Initialize()
        {
            ContainerListenerId = Guid.NewGuid().ToString("N");
            _profileEngine.Initialize(ContainerListenerId);

            if (_licenseLoaded == false)
            {
                // license needs to be reloaded to make sure constraints apply correctly
                try
                {
                    _profileEngine.License.ReloadLicense();
                    _licenseLoaded = true;
                }
                catch { }
            }

            // Any error loading pics.xml is ignored. _flagImages remains non-null, so Initialize
            // is not repeated and GetPicture still receives this document.
            try
            {
                _flagImages = new XmlDocument();
                _flagImages.Load(Path.Combine(_profileEngine.Configuration.ConfigPath, "Profiles", "pics.xml"));
            }
            catch
            {

            }
        }

        public bool LoadProfile(string profilePath)
        {
            if (_flagImages == null)
                Initialize();

            // The dictionaries are created on the first load and cleared on every load, so change
            // tracking restarts for each profile.
            if (_settingsOrg == null)
                _settingsOrg = new Dictionary<string, string>();
            if (_rulesSeverityOrg == null)
                _rulesSeverityOrg = new Dictionary<string, int>();
            if (_itemsEnabledDisabledOrg == null)
                _itemsEnabledDisabledOrg = new Dictionary<string, bool>();

            _settingsOrg.Clear();
            _rulesSeverityOrg.Clear();
            _itemsEnabledDisabledOrg.Clear();

            // The culture comes from the utility's configuration rather than the engine's.
            _profileEngine.LoadProfile(profilePath, _utility.Configuration.Culture);
            ProfileParameters = new XmlDocument();

            var customData = _profileEngine.LoadedProfile?.CustomData;
            // Only custom data containing the element name is parsed. Any error in the settings
            // sync is logged, LoadProfile still returns true, and ProfileParameters keeps whatever
            // it held at that point.
            if (!string.IsNullOrEmpty(customData) && customData.Contains("custom_profile_settings"))
            {
                try
                {
                    ProfileParameters.LoadXml(customData);
                    // The file attribute names the per-user settings file; without it, the
                    // embedded XML is used as it stands.
                    var xpeFileName = ProfileParameters.SelectSingleNode("custom_profile_settings/@file");
                    if (xpeFileName != null)
                    {
                        // When p_profile_name is unset it is filled with the profile file name
                        // without extension before ResolveVariables runs on the path; for example,
                        // a profile at C:\p\Audit.xml gives Audit.
                        var pName = _profileEngine.GetVariable<string>("p_profile_name");
                        if (pName == null)
                            _profileEngine.SetVariable("p_profile_name", Path.GetFileNameWithoutExtension(_profileEngine.LoadedProfile!.Path));

                        var xpeFile = xpeFileName.Value;
                        xpeFile = _profileEngine.ResolveVariables(xpeFile, false);
                        // A resolved path that starts with the shared common-application-data
                        // product folder (trailing separator included) has that prefix swapped for
                        // GetDefaultConfigPathForUser() by plain string replacement. Replace is
                        // case-sensitive, so a differently cased prefix is left unchanged.
                        var oriProgramData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZALVAVIA Life Sciences", "eValidator") + Path.DirectorySeparatorChar;
                        xpeFile = xpeFile.Replace(oriProgramData, _profileEngine.Configuration.GetDefaultConfigPathForUser());
                        // Ensures Repositories/ProfileParameters exists under the user config
                        // path, since MergeParameters copies merge.xsl into it.
                        if (!Directory.Exists(Path.Combine(_profileEngine.Configuration.GetDefaultConfigPathForUser(), "Repositories", "ProfileParameters")))
                            Directory.CreateDirectory(Path.Combine(_profileEngine.Configuration.GetDefaultConfigPathForUser(), "Repositories", "ProfileParameters"));

                        if (File.Exists(xpeFile))
                        {
                            var currentFileDoc = new XmlDocument();
                            currentFileDoc.Load(xpeFile);
                            // The saved file's version attribute is compared exactly with the
                            // embedded one, so any difference, newer or older, triggers a merge.
                            var propVers = currentFileDoc.SelectSingleNode("//custom_profile_settings/@version")!.Value;
                            if (propVers != null && !propVers.Equals(ProfileParameters.SelectSingleNode("//custom_profile_settings/@version")!.Value))
                            {
                                // The existing file becomes <name>_old, replacing any earlier
                                // backup, and the merge writes its result to the original name.
                                if (File.Exists(xpeFile + "_old"))
                                {
                                    File.Delete(xpeFile + "_old");
                                }
                                File.Move(xpeFile, xpeFile + "_old");
                                // Only the backup's file name, not its full path, is passed to the
                                // stylesheet.
                                MergeParameters(Path.GetFileName(xpeFile + "_old"), xpeFile, ProfileParameters);
                            }
                            // Whether merged or unchanged, the user file then replaces the
                            // embedded settings in ProfileParameters.
                            ProfileParameters.Load(xpeFile);
                        }
                        else 
                        {
                            // First use: the embedded settings are written out as the user's file.
                            ProfileParameters.Save(xpeFile);
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, e.Message);
                }
            }

            return true;
        }
        /// <summary>
        /// Runs merge.xsl over the current embedded settings, passing the backup name as
        /// previous_params_file, and writes the result as UTF-8 to currentFileName. The stylesheet
        /// is first copied from the shared repository over the user copy and then loaded from
        /// there. The (false, true) constructor enables script, and the next line also enables
        /// document(), so both are on; the resolver uses the default credentials.
        /// </summary>
        void MergeParameters(string prevFileName, string currentFileName, XmlDocument xCurrent)
        {
            XmlUrlResolver resolver = new XmlUrlResolver();
            resolver.Credentials = System.Net.CredentialCache.DefaultCredentials;
            // Setup the XSLT settings 
            XsltSettings settings = new XsltSettings(false, true);
            settings.EnableDocumentFunction = true;
            XslCompiledTransform transformer = new XslCompiledTransform();
            var xslfile = Path.Combine(_profileEngine.Configuration.GetDefaultConfigPathForUser(), "Repositories", "ProfileParameters", "merge.xsl");
            File.Copy(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZALVAVIA Life Sciences", "eValidator", "Repositories", "ProfileParameters", "merge.xsl"),
                         Path.Combine(_profileEngine.Configuration.GetDefaultConfigPathForUser(), "Repositories", "ProfileParameters", "merge.xsl"), true);
            if (!string.IsNullOrEmpty(xslfile))
                transformer.Load(xslfile, settings, resolver);
            XsltArgumentList args = new XsltArgumentList();
            args.AddParam("previous_params_file", "", prevFileName);
            // Output settings are cloned from the compiled stylesheet so its xsl:output choices
            // are kept, with only the encoding forced to UTF-8.
            var mSettings = transformer.OutputSettings.Clone();
            mSettings.Encoding = System.Text.Encoding.UTF8;
            MemoryStream outputStream = new MemoryStream();
            var streamWriter = XmlWriter.Create(outputStream, mSettings);
            transformer.Transform(xCurrent, args, streamWriter);
            outputStream.Seek(0, SeekOrigin.Begin);
            File.WriteAllText(currentFileName, new StreamReader(outputStream).ReadToEnd(), mSettings.Encoding);
            outputStream.Close();
        }

        /// <summary>
        /// Requires a loaded profile, meaning LoadProfile has run.
        /// </summary>
        public IEnumerable<LE.Profiles.IWorkflowCompositeItem> GetRootGroups()
        {
            return _profileEngine.LoadedProfile!.GetRootGroups(true);
        }

        /// <summary>
        /// Flattens condition nodes. Direct non-condition children come back in order, and each
        /// WorkflowCondition child is replaced by the leaf items inside it at any depth. For
        /// example, children [A, Cond(B, Cond(C))] give [A, B, C]. A null composite gives an empty
        /// list.
        /// </summary>
        internal IEnumerable<LE.Profiles.IWorkflowItem> GetCompositeChildren(LE.Profiles.IWorkflowCompositeItem compositeItem)
        {
            var items = new List<LE.Profiles.IWorkflowItem>();
            if (compositeItem == null)
            {
                return items;
            }

            foreach (var item in compositeItem.Children)
            {
                var condition = item as LE.Profiles.WorkflowCondition;
                if (condition == null)
                {
                    items.Add(item);
                }
                else
                {
                    TraverseCondition(items, condition);
                }
            }

            return items;
        }

        /// <summary>
        /// Appends every non-condition descendant to items depth-first, casting each to T, and
        /// returns the same list; conditions themselves are never added. A descendant that is not a
        /// T makes the cast throw InvalidCastException.
        /// </summary>
        internal IEnumerable<T> TraverseCondition<T>(List<T> items, LE.Profiles.WorkflowCondition condition)
        {
            foreach (var item in condition.Children)
            {
                var cond = item as LE.Profiles.WorkflowCondition;
                if (cond != null)
                {
                    TraverseCondition(items, cond);
                }
                else
                {
                    items.Add((T)item);
                }
            }

            return items;
        }

        /// <summary>
        /// picName is passed by ref and written back to the profile's Picture afterwards, so any
        /// name the lookup sets is stored. An exception from the lookup makes the method return
        /// null.
        /// </summary>
        public object? GetPicture()
        {
            object? ret = null;
            var picName = _profileEngine.LoadedProfile!.Picture;
            try
            {
                ret = ProfileUtility.GetProfileFlag(_profileEngine.Configuration.ConfigPath, Resources.ResourceManager, _profileEngine.LoadedProfile.Path, ref picName, _flagImages!);
                
            }
            catch
            {
             
            }
            _profileEngine.LoadedProfile.Picture = picName;
            return ret;
        }

        public LE.Profiles.Severities? GetSeverities()
        {
            return _profileEngine.LoadedProfile?.Severities;
        }

        public LE.ExtensionContracts.v1.ISeverity? GetSeverity(int sev)
        {
            return _profileEngine.LoadedProfile?.GetSeverity(sev);
        }

        public LE.ExtensionContracts.v1.ISeverity? GetSeverity(string name)
        {
            return _profileEngine.LoadedProfile?.GetSeverity(name);
        }

        public LE.Profiles.IWorkflowItem? GetItem(string guid)
        {
            return _profileEngine.LoadedProfile?.GetItem(guid);
        }

        public LE.ExtensionContracts.v1.IActivityResult? GetActivityResults(string guid)
        {
            return _profileEngine.Reporting.GetActivityResult(guid);
        }

        /// <summary>
        /// Requires LoadProfile to have run, because the tracking dictionary is created there. The
        /// severity seen before the first change is recorded, then the new value is applied. For
        /// example, with an original of 2, setting 3 stores {guid:2}, and setting 2 again removes
        /// the entry.
        /// </summary>
        public void ChangeActivitySeverity(string guid, int sev)
        {
            if (!_rulesSeverityOrg!.TryGetValue(guid, out var currentSev))
            {
                if (_profileEngine.LoadedProfile != null)
                    currentSev = _profileEngine.LoadedProfile.GetActivity(guid).Severity;
                _rulesSeverityOrg.Add(guid, currentSev);
            }

            if (_profileEngine.LoadedProfile != null) 
                _profileEngine.LoadedProfile.GetActivity(guid).Severity = sev;

            if (currentSev.Equals(sev)) 
                _rulesSeverityOrg.Remove(guid);
        }

        /// <summary>
        /// Returns null for an unknown guid, otherwise the item's new enabled state. When isToggle
        /// is true the current state is flipped and isEnable is ignored. Tracking follows the same
        /// original-value rule as severities, so toggling twice removes the entry.
        /// </summary>
        public bool? DisableEnableItem(string guid, bool isEnable, bool isToggle)
        {
            var item = GetItem(guid);
            if (item == null)
                return default;
            
            if (!_itemsEnabledDisabledOrg!.TryGetValue(guid, out var currentEnabled))
            {
                currentEnabled = item.IsEnabled;
                _itemsEnabledDisabledOrg.Add(guid, currentEnabled);
            }
            
            item.IsEnabled = isToggle ? !item.IsEnabled : isEnable;
            
            if (currentEnabled.Equals(item.IsEnabled))
                _itemsEnabledDisabledOrg.Remove(guid);

            return item.IsEnabled;
        }

        public void RequestProfileReport(string reportPath, bool isExtendedReport, bool includeDisabledSections)
        {
            _profileEngine.LoadedProfile?.GetProfileReport(reportPath, isExtendedReport, includeDisabledSections);
        }

        /// <summary>
        /// A non-empty configured success color overrides the profile's default severity color.
        /// </summary>
        public string? GetDefaultColor()
        {
            if (!string.IsNullOrEmpty(_profileEngine.Configuration.OverrideSuccessColor))
                return _profileEngine.Configuration.OverrideSuccessColor;
            else
                return _profileEngine.LoadedProfile?.Severities.DefaultColor;
        }

        public string? GetFormat()
        {
            return _profileEngine.LoadedProfile?.Format;
        }

        public void SetupApplication(string applicationPath, string sequence, string reportPath)
        {
            _profileEngine.SetupApplication(applicationPath, sequence, reportPath);
        }

        public void SetRuntimeVariable(string key, object? value)
        {
            _profileEngine.SetVariable(key, value);
        }

        public T? GetRuntimeVariable<T>(string key, T? defaultValue)
        {
            return _profileEngine.GetVariable(key, defaultValue);
        }

        /// <summary>
        /// For string values with trackChanges, the engine's current value is stored as the
        /// original only the first time a key is seen (TryAdd), and the entry is dropped once the
        /// new value equals it. For example, p_name "A" set to "B" keeps {p_name:A}, and setting
        /// "A" again removes it. Non-string values are never tracked.
        /// </summary>
        public void SetProfileVariable(string key, object value, bool trackChanges)
        {
            if (trackChanges && value is string)
            {
                _settingsOrg?.TryAdd(key, _profileEngine.GetVariable<string>(key));
            }

            if (_settingsOrg != null && trackChanges && value is string stringValue)
            {
                var originalValue = _settingsOrg[key];

                if (stringValue.Equals(originalValue))
                    _settingsOrg.Remove(key);
            }

            // The value is stored twice: as a profile setting in its ToString form and as an
            // engine variable with its original type.
            _profileEngine.LoadedProfile?.AddSetting(new LE.Profiles.ProfileSetting
            {
                Name = key,
                Value = value.ToString()
            });
            _profileEngine.SetVariable(key, value);
        }

        public T? GetProfileVariable<T>(string key, T? defaultValue)
        {
            return _profileEngine.GetVariable<T>(key, defaultValue);
        }

        public void SetActionParameter(string ruleGuid, int implIndex, string paramName, string value)
        {
            _profileEngine.Listener.SetActionParam(ruleGuid, implIndex, paramName, value);
        }

        public string? GetReportPath()
        {
            return _profileEngine.Reporting.ReportFolder;
        }

        public void FinalizeReport(bool keepXml, bool zipContent, bool copyZipToApplication, bool createPdf)
        {
            _profileEngine.Reporting.FinalizeReport(keepXml, zipContent, copyZipToApplication, createPdf);
        }

        public IReadOnlyDictionary<string, LE.ExtensionContracts.v1.IBackboneDefinition>? GetDefinedBackbones()
        {
            return _profileEngine.LoadedProfile?.GetBackboneDefinitions();
        }

        public string GetMainReportFilePath()
        {
            return Path.Combine(_profileEngine.Reporting.ReportFolder, _profileEngine.Reporting.HtmlReportFileName);
        }

        public string GetMainXmlReportFileName()
        {
            return Path.Combine(_profileEngine.Reporting.ReportFolder, _profileEngine.Reporting.XmlReportFileName);
        }

        /// <summary>
        /// Each call replaces the engine's worker with a new one; GetWorkflowWorker returns
        /// whichever worker was set last.
        /// </summary>
        public LE.WorkflowBackgroundWorker CreateWorkflowWorker()
        {
            var backgroundLogger = Client.CreateLogger<LE.WorkflowBackgroundWorker>();
            _profileEngine.WorkflowBackgroundWorker = new LE.WorkflowBackgroundWorker(_profileEngine, backgroundLogger);
            return _profileEngine.WorkflowBackgroundWorker;
        }

        public LE.WorkflowBackgroundWorker GetWorkflowWorker()
        {
            return _profileEngine.WorkflowBackgroundWorker;
        }

        public void AbortWorker()
        {
            _profileEngine.WorkflowBackgroundWorker?.Abort();
        }
        
        /// <summary>
        /// Has three modes. saveCustomSettingsOnly writes only ProfileParameters to its per-user
        /// file, resolving the path as LoadProfile does, and returns silently when there is no file
        /// attribute. An encrypted profile is saved in plaintext and then encrypted in place.
        /// Anything else is a plain SaveProfile.
        /// </summary>
        public void Save(string path, bool updateResources, bool switchToSavedProfile, bool saveCustomSettingsOnly)
        {
            if (saveCustomSettingsOnly)
            {
                var xpeFileName = ProfileParameters?.SelectSingleNode("custom_profile_settings/@file");
                if (xpeFileName == null) 
                    return;
                
                var xpeFile = xpeFileName.Value;
                xpeFile = _profileEngine.ResolveVariables(xpeFile, false);
                var oriProgramData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZALVAVIA Life Sciences", "eValidator") + Path.DirectorySeparatorChar;
                xpeFile = xpeFile.Replace(oriProgramData, _profileEngine.Configuration.GetDefaultConfigPathForUser());
                if (!Directory.Exists(Path.Combine(_profileEngine.Configuration.GetDefaultConfigPathForUser(), Path.Combine("Repositories", "ProfileParameters"))))
                    Directory.CreateDirectory(Path.Combine(_profileEngine.Configuration.GetDefaultConfigPathForUser(), Path.Combine("Repositories", "ProfileParameters")));
                ProfileParameters?.Save(xpeFile);
            }
            else if (_profileEngine.LoadedProfile is { IsEncrypted: true })
            {

                // The key material comes from the license's secured key container. A value
                // starting with <keys> is an XML list from which key1's AESKeyValue is taken;
                // otherwise the whole value is used. Either way it goes into the static
                // EncryptDecryptKeyBased.KeyContainerXml, which Encrypt_AES then uses.
                var licenseKeyContainerValue = EncryptDecryptKeyBased.SecureStringToString(_profileEngine.License.GetLicenseValueSecured("lickey_secured_key_container"));
                if (licenseKeyContainerValue.StartsWith("<keys>"))
                {
                    XmlDocument doc1 = new XmlDocument();
                    doc1.LoadXml(licenseKeyContainerValue);
                    const string keyName = "key1";
                    EncryptDecryptKeyBased.KeyContainerXml = EncryptDecryptKeyBased.StringToSecureString(doc1.SelectSingleNode(string.Format("//key[@id='{0}']/AESKeyValue", keyName))!.InnerText);
                }
                else
                {
                    EncryptDecryptKeyBased.KeyContainerXml = EncryptDecryptKeyBased.StringToSecureString(licenseKeyContainerValue);
                }

                if (!string.IsNullOrEmpty(licenseKeyContainerValue))
                {
                    // IsEncrypted is cleared only around the engine save and restored afterwards,
                    // even if the save throws. The written file is then reloaded, its //profile
                    // node encrypted, and the result saved over the same path.
                    _profileEngine.LoadedProfile.IsEncrypted = false;

                    try
                    {
                        _profileEngine.SaveProfile(path, false, updateResX: updateResources, switchToSavedProfile: switchToSavedProfile);
                    }
                    catch
                    {
                        // SAVED WITHOUT ENCRYPTION, ANYWAY
                    }

                    _profileEngine.LoadedProfile.IsEncrypted = true;
                    var xdoc1 = new XmlDocument();
                    xdoc1.Load(path);
                    // ENCRYPT THE PROFILE IF NECESSARY
                    EncryptDecryptKeyBased.Encrypt_AES(xdoc1, "//profile", _logger, true);
                    xdoc1.Save(path);

                }
                else
                {
                    // With an empty key value the profile goes through SaveProfile with
                    // IsEncrypted still true.
                    _profileEngine.SaveProfile(path, false, updateResX: updateResources, switchToSavedProfile: switchToSavedProfile);
                }
            }
            else
            {
                _profileEngine.SaveProfile(path, false, updateResX: updateResources, switchToSavedProfile: switchToSavedProfile);
            }
        }

        public void SaveReport()
        {
            _profileEngine.Reporting.Save();
        }

        public void AddReportContext(string item, string value)
        {
            _profileEngine.Reporting.AddContext(item, value);
        }

        public bool IsEncrypted()
        {
            return _profileEngine.LoadedProfile is { IsEncrypted: true };
        }

        public bool IsProtected()
        {
            return _profileEngine.LoadedProfile is { IsProtected: true };
        }

        public string? GetProfileName()
        {
            return _profileEngine.LoadedProfile?.Name;
        }

        public void SetProfileName(string newName)
        {
            _profileEngine.LoadedProfile!.Name = newName;
            // The rename is also tracked as the p_name variable, so the profile stays dirty until
            // the old name is restored.
            SetProfileVariable("p_name", newName, true);
        }

        public bool CanChangeProfileName()
        {
            // Renaming is allowed only for unprotected profiles whose file name has no
            // localization entry; "?" is the default that signals a missing entry.
            return !IsProtected() && _profileEngine.Localization.GetWithDefault(Path.GetFileName(_profileEngine.LoadedProfile!.Path), "?").Equals("?");
        }

        /// <summary>
        /// Forced flags cover changes the tracking dictionaries cannot see. Profile dirtiness and
        /// custom-settings dirtiness are kept separately.
        /// </summary>
        public void SetDirty(bool isCustomSetting)
        {
            if (isCustomSetting)
                _forcedDirtyCustomSetting = true;
            else
                _forcedDirty = true;
        }

        /// <summary>
        /// True when any tracked item, severity or setting still differs from its original, or a
        /// forced profile change was set. Custom-settings dirtiness is reported only by
        /// IsDirtyCustomSettings.
        /// </summary>
        public bool IsDirty()
        {
            return _itemsEnabledDisabledOrg?.Count > 0 ||
                   _rulesSeverityOrg?.Count > 0 ||
                   _settingsOrg?.Count > 0 ||
                   _forcedDirty;
        }

        public bool IsDirtyCustomSettings()
        {
            return _forcedDirtyCustomSetting;
        }

        /// <summary>
        /// Passing true resets only the custom-settings flag. Passing false clears all recorded
        /// originals and the forced profile flag, making the current values the new baseline.
        /// </summary>
        public void ResetDirty(bool isProfileSettings)
        {
            if (!isProfileSettings)
            {
                _itemsEnabledDisabledOrg?.Clear();
                _rulesSeverityOrg?.Clear();
                _settingsOrg?.Clear();
                _forcedDirty = false;
            }
            else
            {
                _forcedDirtyCustomSetting = false;
            }

        }

        public void Dispose()
        {
            _profileEngine.Dispose();
        }

        internal void Reset()
        {
            // Resets only runtime variables; extensions and profile variables are kept, and the
            // engine is not re-initialized.
            _profileEngine.Reset(isResetExtensions: false, isResetProfileVariables: false, isResetRuntimeVariables: true, isInitEngine: false);
        }
    }
}
