/*
 * Shows the available program update and the regulatory configuration packages, lets the user open
 * their release notes, and reports through Result what the caller should do next. The constructor
 * reads an AvailableUpdatesDto, hides rows with nothing to offer, and fills the package list with
 * versions that differ from the installed one. Selecting the first package raises the selection
 * handler, which fills the public Selected fields. Installing the program downloads an installer,
 * checks its signature and signer, launches it and sets Result to CloseProgram. Choosing a package
 * only confirms and sets Result to ExecuteConfigurationUpdate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Zalvavia.eValidator.SharedLib;
using Zalvavia.eValidator.SharedLib.Extensions;
using Zalvavia.eValidator.SharedLib.Models;
using Zalvavia.eValidator.SharedLib.Utilities;
using Zalvavia.Workflow.Engine;
using Microsoft.Extensions.Logging;

namespace Zalvavia.eValidator.Workstation.ViewsPresenters.Updates;

public class UpdatesForm : Form
{
    /// <summary>
    /// The constructor changes this DTO: it appends the localized recommended suffix to
    /// ConfigurationUpdate.Version, so later reads of that version strip the suffix again.
    /// </summary>
    private readonly AvailableUpdatesDto _availableUpdates;
    private readonly IDialogManager _dialogManager;
    private readonly IEngineContainer _engine;
    private readonly ILogger _logger;
    private readonly IUtility _utility;
    /// <summary>
    /// When true, the configuration rows are hidden and the same-content note stays hidden, both in
    /// the constructor and in the selection handler.
    /// </summary>
    private readonly bool _onlySoftwareUpdates;
    /// <summary>
    /// Created on each install click and null before that, which is why the download handlers reach
    /// it through ?.
    /// </summary>
    private Wait _downloadProgress;
    /// <summary>
    /// These three are written only by the selection handler, and the version there has the
    /// recommended suffix removed.
    /// </summary>
    public string SelectedConfigurationReleaseNotes;
    public string SelectedConfigurationDownloadUrl;
    public string SelectedConfigurationVersion;

    /// <summary>
    /// Stays None on cancel or on a failed download, CloseProgram after the installer is launched,
    /// and ExecuteConfigurationUpdate after a package is confirmed.
    /// </summary>
    public UpdateFormResult Result { get; private set; } = UpdateFormResult.None;

    public UpdatesForm(IEngineContainer engine, ILogger logger, IUtility utility, AvailableUpdatesDto availableUpdates,
        bool onlySoftwareUpdates, IDialogManager dialogManager)
    {
        _availableUpdates = availableUpdates;
        _dialogManager = dialogManager;
        _utility = utility;
        _engine = engine;
        _logger = logger;
        InitializeComponent();

        // A null DTO, a null update or an empty version all hide the whole program-update row.
        if (string.IsNullOrEmpty(_availableUpdates?.SoftwareUpdate?.Version))
        {
            labelSoftwareUpdate.Visible = false;
            linkLabelSoftwareUpdateNotes.Visible = false;
            btnSoftwareUpdate.Visible = false;
        }
        else
        {
            // The format takes the installed system version as {0} and the offered version as {1}.
            labelSoftwareUpdate.Text = string.Format(_engine.Localization.Get("i18n_updates_available"),
                _engine.Configuration.SystemVersionRaw, _availableUpdates?.SoftwareUpdate.Version);

            if (string.IsNullOrEmpty(_availableUpdates?.SoftwareUpdate?.ReleaseNotesUrl))
            {
                linkLabelSoftwareUpdateNotes.Visible = false;
            }
        }
        
        var currentConfigVersion = _engine.Configuration.ConfigPackageVersion;
        labelCurrentConfigurationUpdate.Text = string.Format(_engine.Localization.GetWithDefault("i18n_configuration_updates_currently_installed", "Currently installed Regulatory Update Package: {0}"), currentConfigVersion);

        if (onlySoftwareUpdates)
        {
            _onlySoftwareUpdates = true;
                
            labelCurrentConfigurationUpdate.Visible = false;
            labelAvailableConfigurationUpdates.Visible = false;
            dropDownAvailableConfigurationUpdatesPackages.Visible = false;
            linkLabelAvailableConfigurationUpdatesNotes.Visible = false;
            btnAvailableConfigurationUpdates.Visible = false;
        }
        else
        {
            _onlySoftwareUpdates = false;
            if (_availableUpdates?.ConfigurationUpdate?.Version != null)
            {
                // The main package is listed only when it differs from the installed one; for
                // example, installed 5.2 and offered 5.2 adds nothing, but the other packages are
                // still checked.
                if (currentConfigVersion != _availableUpdates.ConfigurationUpdate?.Version)
                {
                    if (_availableUpdates.ConfigurationUpdate?.Recommended == true)
                    {
                        // The combo box shows Version as its DisplayMember, so the suffix is
                        // written into the DTO itself, for example 5.3 becomes "5.3
                        // (recommended)".
                        _availableUpdates.ConfigurationUpdate.Version +=
                            _engine.Localization.GetWithDefault("i18n_configuration_updates_recommended",
                                " (recommended)");
                    }
                    dropDownAvailableConfigurationUpdatesPackages.Items.Add(_availableUpdates.ConfigurationUpdate);
                }

                if (_availableUpdates.OtherAvailableConfigurationUpdates != null)
                {
                    foreach (var configUpdate in _availableUpdates.OtherAvailableConfigurationUpdates)
                    {
                        // The other packages never get the suffix, so they are compared and shown
                        // with their raw version.
                        if (configUpdate.Version != currentConfigVersion)
                        {
                            dropDownAvailableConfigurationUpdatesPackages.Items.Add(configUpdate);
                        }
                    }
                }
            }

            // If every package equals the installed version, this row stays visible with an empty
            // list and no selection, so the Selected fields stay null.
            if (_availableUpdates?.ConfigurationUpdate?.Version != null)
            {
                if (dropDownAvailableConfigurationUpdatesPackages.Items.Count > 0)
                {
                    // Setting SelectedIndex raises SelectedIndexChanged, which fills the Selected
                    // fields and sets whether the notes link is shown.
                    dropDownAvailableConfigurationUpdatesPackages.SelectedIndex = 0;
                }
                linkLabelAvailableConfigurationUpdatesNotes.Text = _engine.Localization.Get("i18n_updates_release_notes");
                btnAvailableConfigurationUpdates.Text = _engine.Localization.Get("i18n_updates_install");
                labelAvailableConfigurationUpdates.Text = _engine.Localization.GetWithDefault("i18n_configuration_updates_available_packages", "Available Regulatory Update Packages");
            }
            else
            {
                dropDownAvailableConfigurationUpdatesPackages.Visible = false;
                linkLabelAvailableConfigurationUpdatesNotes.Visible = false;
                btnAvailableConfigurationUpdates.Visible = false;
                labelAvailableConfigurationUpdates.Visible = false;
            }
        }

        // The same test runs again in the selection handler, so the note looks the same before and
        // after the user changes the selection.
        if (_availableUpdates?.UpdatesAreExchangeable == true && !_onlySoftwareUpdates)
        {
            labelSameContent.Text = _engine.Localization.Get("i18n_updates_same_content");
            labelSameContent.Visible = true;
        }
        else
        {
            labelSameContent.Visible = false;
        }

        // These texts are set even when the program row is hidden.
        linkLabelSoftwareUpdateNotes.Text = _engine.Localization.Get("i18n_updates_release_notes");
        btnSoftwareUpdate.Text = _engine.Localization.Get("i18n_updates_install");
        btnCancel.Text = _engine.Localization.Get("i18n_button_cancel");
    }

    private void linkLabelSoftwareUpdateNotes_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // The link is hidden when this URL is empty, so a click normally comes with a URL.
        UrlUtility.OpenInDefaultBrowser(_availableUpdates?.SoftwareUpdate?.ReleaseNotesUrl,
            _engine.Configuration.AllowedBrowsers, _dialogManager, _engine.Localization);
    }

    private void linkLabelConfigurationUpdateNotes_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // Uses the URL stored by the selection handler for the package now selected.
        UrlUtility.OpenInDefaultBrowser(SelectedConfigurationReleaseNotes,
            _engine.Configuration.AllowedBrowsers, _dialogManager, _engine.Localization);
    }
    
    private void DropDownAvailableConfigurationUpdatesPackagesSelectedIndexChanged(object sender, EventArgs e)
    {
        var selectedConfigurationUpdate = dropDownAvailableConfigurationUpdatesPackages.SelectedItem 
            as AvailableUpdateDto;
        SelectedConfigurationDownloadUrl = selectedConfigurationUpdate?.DownloadUrl;
        // Strips the suffix with the same key and default as the constructor, so the strings
        // match: "5.3 (recommended)" becomes "5.3".
        SelectedConfigurationVersion = selectedConfigurationUpdate?.Version?
            .Replace(_engine.Localization.GetWithDefault("i18n_configuration_updates_recommended", " (recommended)"), string.Empty);
        
        if (_availableUpdates?.UpdatesAreExchangeable == true && !_onlySoftwareUpdates)
        {
            labelSameContent.Text = _engine.Localization.Get("i18n_updates_same_content");
            labelSameContent.Visible = true;
        }
        else
        {
            labelSameContent.Visible = false;
        }
                
        SelectedConfigurationReleaseNotes = selectedConfigurationUpdate?.ReleaseNotesUrl;
        // Hides the link whenever the selected package has no release-notes URL.
        linkLabelAvailableConfigurationUpdatesNotes.Visible = !string.IsNullOrEmpty(SelectedConfigurationReleaseNotes);
    }

    private void btnSoftwareUpdate_Click(object sender, EventArgs e)
    {
        // If the user declines the important sections, nothing is downloaded and no progress
        // window opens.
        if(!ConfirmImportantSectionsRead(_availableUpdates?.SoftwareUpdate?.ImportantSections))
            return;
        
        using var client = new WebClient();
        client.DownloadProgressChanged += SoftwareUpdate_OnDownloadProgressChanged;
        client.DownloadFileCompleted += SoftwareUpdate_OnDownloadFileCompleted;
        // Uses a fixed file name in the temp folder, so each download overwrites the previous one.
        var tempPath = Path.GetTempPath() + "eValidatorSetup.msi";

        _downloadProgress = new Wait(_engine) { ShowProgress = true };
        _downloadProgress.SetProgress(1, 0);
        _downloadProgress.SetText(_engine.Localization.Get("i18n_software_update_download"));
        _downloadProgress.StartPosition = FormStartPosition.CenterScreen;
        // Shown modeless, so this form keeps handling the download events while the window is
        // open.
        _downloadProgress.Show(Parent);

        if (_availableUpdates?.SoftwareUpdate?.DownloadUrl != null)
        {
            // The temp path is also passed as the user state, which the completion handler reads
            // back from e.UserState.
            client.DownloadFileAsync(new Uri(_availableUpdates.SoftwareUpdate.DownloadUrl), tempPath, tempPath);
        }
    }

    private void SoftwareUpdate_OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
        // Reports the percentage against a maximum of 100.
        _downloadProgress?.SetProgress(100, e.ProgressPercentage);
    }

    private void SoftwareUpdate_OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
        var isSigned = false;
        // This is the temp path passed as user state when the download started.
        var path = e.UserState.ToString();

        // A failed or cancelled download logs the error and closes both windows, leaving Result at
        // None.
        if (e.Error != null || e.Cancelled)
        {
            _logger.LogError(e.Error, "Unable to download software update.");
            _downloadProgress?.Close();
            Close();
            return;
        }

        try
        {
            // CreateFromSignedFile throws on a file without a signature, which the catch below
            // turns into isSigned false.
            var cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(path).Handle);
            // WinVerifyTrust checks the file's hash against its signature and the chain; the signer
            // must be the publisher this program itself is signed by.
            var publisher = new X509Certificate2(X509Certificate.CreateFromSignedFile(typeof(UpdatesForm).Assembly.Location));
            // Both conditions must hold: the API must accept the file, and the signer subject
            // string must match the running assembly's subject exactly.
            isSigned = VerifyTrust(path) && cert.Subject == publisher.Subject;
        }
        catch (Exception exception)
        {
            // Any exception while reading or checking the certificates leaves isSigned false and
            // leads to the prompt below.
            _logger.LogError(exception, "Unable to validate downloaded software update.");
        }

        if (isSigned)
        {
            InstallSoftwareUpdate(path);
        }
        else
        {
            // Asks the user whether to install anyway: Yes launches the installer, and No closes
            // both windows with Result left at None.
            var result = MessageBox.Show(_engine.Localization.Get("i18n_software_update_not_signed"), "ZALVAVIA eValidator", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                
            if (result == DialogResult.Yes)
            { 
                InstallSoftwareUpdate(path);   
            }
            else
            {
                _downloadProgress?.Close();
                Close();
            }
        }
    }

    /// <summary>
    /// Mirrors the native WINTRUST_FILE_INFO layout; the field order must stay as it is, and
    /// Unicode makes the path marshal as a wide string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WinTrustFileInfo
    {
        public int cbStruct;
        public string pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;
    }

    /// <summary>
    /// Mirrors the native WINTRUST_DATA layout field for field; cbStruct tells the native side
    /// which size it was given.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct WinTrustData
    {
        public int cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public int dwUIChoice;
        public int fdwRevocationChecks;
        public int dwUnionChoice;
        public IntPtr pFile;
        public int dwStateAction;
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public int dwProvFlags;
        public int dwUIContext;
        public IntPtr pSignatureSettings;
    }

    /// <summary>
    /// Returns 0 when the file is trusted and an error code otherwise; LPStruct passes the GUID by
    /// pointer.
    /// </summary>
    [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
    private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);

    // WINTRUST_ACTION_GENERIC_VERIFY_V2 without UI (WTD_UI_NONE) on a file (WTD_CHOICE_FILE); 0 means trusted.
    private static bool VerifyTrust(string path)
    {
        // Only the size and the path are set; the handle and subject stay zero, so the file is
        // opened by its path.
        var fileInfo = new WinTrustFileInfo { cbStruct = Marshal.SizeOf<WinTrustFileInfo>(), pcwszFilePath = path };
        // WinTrustData holds the file info by pointer, so the struct is copied into unmanaged
        // memory, and its path string is marshalled along with it.
        var pFile = Marshal.AllocHGlobal(fileInfo.cbStruct);
        Marshal.StructureToPtr(fileInfo, pFile, false);
        try
        {
            // Fields not set stay zero, so the check runs with the default provider flags and
            // without a state handle to release.
            var data = new WinTrustData { cbStruct = Marshal.SizeOf<WinTrustData>(), dwUIChoice = 2, dwUnionChoice = 1, pFile = pFile };
            return WinVerifyTrust(IntPtr.Zero, new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"), ref data) == 0;
        }
        finally
        {
            // Frees the marshalled path string before the block that holds it; the finally makes
            // sure both are released even if the call throws.
            Marshal.DestroyStructure<WinTrustFileInfo>(pFile);
            Marshal.FreeHGlobal(pFile);
        }
    }

    private void InstallSoftwareUpdate(string path)
    {
        // Opens the downloaded installer through the OpenWithDefaultApplication extension before
        // closing the progress window and this form.
        path.OpenWithDefaultApplication();
        _downloadProgress?.Close();
        // Tells the caller, through Result, to close the program.
        Result = UpdateFormResult.CloseProgram;
        Close();
    }

    private bool ConfirmImportantSectionsRead(IReadOnlyCollection<AvailableUpdateImportantSectionDto> importantSections)
    {
        // A null or empty list counts as agreement, and no dialog is shown.
        if(importantSections == null || importantSections.Count <= 0) 
            return true;

        var list = new List<string>();

        foreach (var importantSection in importantSections)
        {
            // Types without their own case use the general text.
            switch (importantSection.Type)
            {
                case AvailableUpdateImportantSectionType.AgencyCompatibility:
                    list.Add(string.Format(_engine.Localization.Get("i18n_updates_release_notes_important_sections_agency_compatibility"), importantSection.Text));
                    break;
                case AvailableUpdateImportantSectionType.SystemRequirements:
                    list.Add(string.Format(_engine.Localization.Get("i18n_updates_release_notes_important_sections_system_requirements"), importantSection.Text));
                    break;
                default:
                    list.Add(string.Format(_engine.Localization.Get("i18n_updates_release_notes_important_sections_general"), importantSection.Text));
                    break;
            }
        }
        
        // All sections are joined with blank lines into one prompt, and only a Yes answer lets the
        // install go on.
        return _dialogManager.ShowMessagePrompt(
                   string.Format(_engine.Localization.Get("i18n_updates_release_notes_important_sections"), string.Join("\n\n", list)),
                   false, MessageBoxIcon.Warning) == DialogResult.Yes;
    }

    private void btnConfigurationUpdate_Click(object sender, EventArgs e)
    {
        var configurationVersion = _availableUpdates?.ConfigurationUpdate?.Version?
            .Replace(_engine.Localization.GetWithDefault("i18n_configuration_updates_recommended", " (recommended)"), string.Empty);

        // The important sections are shown only when the selected package is the main one and
        // differs from the installed version; for example, with main 5.3 and 5.1 selected, this
        // prompt is skipped.
        if (SelectedConfigurationVersion == configurationVersion 
            && _engine.Configuration.ConfigPackageVersion != configurationVersion)
        {
            if(!ConfirmImportantSectionsRead(_availableUpdates?.ConfigurationUpdate?.ImportantSections))
                return;
        }

        // The confirmation shows the combo box text, which still carries the recommended suffix
        // for the main package.
        if (MessageBox.Show(
                string.Format(_engine.Localization.GetWithDefault(
                    "i18n_configuration_updates_confirm_dlg_text",
                    "Your current configuration (RUP {0}) will be overwritten by {1}. Are you sure?"), _engine.Configuration.ConfigPackageVersion, dropDownAvailableConfigurationUpdatesPackages.Text),
                _engine.Localization.GetWithDefault(
                    "i18n_configuration_updates_confirm_dlg_caption",
                    "Please confirm"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
            DialogResult.Yes)
        {
            // Nothing is installed here; Result and the Selected fields are left for whoever shows
            // this form.
            Result = UpdateFormResult.ExecuteConfigurationUpdate;
            Close();
        }
    }

    #region designer code
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    /// <summary>
    /// Designer layout: a table of four rows and four columns holds the update rows, and a bottom
    /// panel holds Cancel, which is also the form's CancelButton.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new ComponentResourceManager(typeof(UpdatesForm));
        flowLayoutPanel1 = new FlowLayoutPanel();
        btnCancel = new Button();
        tableLayoutPanel1 = new TableLayoutPanel();
        btnSoftwareUpdate = new Button();
        btnAvailableConfigurationUpdates = new Button();
        labelSoftwareUpdate = new Label();
        labelCurrentConfigurationUpdate = new Label();
        labelAvailableConfigurationUpdates = new Label();
        linkLabelSoftwareUpdateNotes = new LinkLabel();
        labelSameContent = new Label();
        linkLabelAvailableConfigurationUpdatesNotes = new LinkLabel();
        dropDownAvailableConfigurationUpdatesPackages = new ComboBox();
        flowLayoutPanel1.SuspendLayout();
        tableLayoutPanel1.SuspendLayout();
        SuspendLayout();
            
        flowLayoutPanel1.AutoSize = true;
        flowLayoutPanel1.Controls.Add(btnCancel);
        flowLayoutPanel1.Dock = DockStyle.Bottom;
        flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
        flowLayoutPanel1.Location = new System.Drawing.Point(0, 415);
        flowLayoutPanel1.Name = "flowLayoutPanel1";
        flowLayoutPanel1.Size = new System.Drawing.Size(800, 35);
        flowLayoutPanel1.TabIndex = 1;
        // 
        // btnCancel
        // 
        btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(716, 3);
        btnCancel.Margin = new Padding(3, 3, 9, 9);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(75, 23);
        btnCancel.TabIndex = 0;
        btnCancel.Text = "Cancel";
        btnCancel.UseVisualStyleBackColor = true;
        // 
        // tableLayoutPanel1
        // 
        tableLayoutPanel1.AutoSize = true;
        tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        tableLayoutPanel1.ColumnCount = 4;
        tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
        tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
        tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
        tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            
        tableLayoutPanel1.Controls.Add(btnSoftwareUpdate, 3, 0);
        tableLayoutPanel1.Controls.Add(btnAvailableConfigurationUpdates, 3, 2);
        tableLayoutPanel1.Controls.Add(labelSoftwareUpdate, 0, 0);
        tableLayoutPanel1.Controls.Add(labelCurrentConfigurationUpdate, 0, 1);
        tableLayoutPanel1.Controls.Add(labelAvailableConfigurationUpdates, 0, 2);
            
        tableLayoutPanel1.Controls.Add(linkLabelSoftwareUpdateNotes, 2, 0);
        tableLayoutPanel1.Controls.Add(linkLabelAvailableConfigurationUpdatesNotes, 2, 2);

        tableLayoutPanel1.Controls.Add(dropDownAvailableConfigurationUpdatesPackages, 1, 2);
        
        tableLayoutPanel1.Controls.Add(labelSameContent, 0, 3);
            
        tableLayoutPanel1.Dock = DockStyle.Fill;
        tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
        tableLayoutPanel1.Name = "tableLayoutPanel1";
        tableLayoutPanel1.Padding = new Padding(6);
        tableLayoutPanel1.RowCount = 4;
        tableLayoutPanel1.RowStyles.Add(new RowStyle());
        tableLayoutPanel1.RowStyles.Add(new RowStyle());
        tableLayoutPanel1.RowStyles.Add(new RowStyle());
        tableLayoutPanel1.RowStyles.Add(new RowStyle());
        tableLayoutPanel1.Size = new System.Drawing.Size(800, 415);
        tableLayoutPanel1.TabIndex = 2;

        // 
        // btnSoftwareUpdate
        // 
        btnSoftwareUpdate.Location = new System.Drawing.Point(716, 9);
        btnSoftwareUpdate.Name = "btnSoftwareUpdate";
        btnSoftwareUpdate.Size = new System.Drawing.Size(75, 23);
        btnSoftwareUpdate.TabIndex = 2;
        btnSoftwareUpdate.Text = "Install";
        btnSoftwareUpdate.UseVisualStyleBackColor = true;
        btnSoftwareUpdate.Click += btnSoftwareUpdate_Click;
        // 
        // btnAvailableConfigurationUpdates
        // 
        btnAvailableConfigurationUpdates.Location = new System.Drawing.Point(716, 38);
        btnAvailableConfigurationUpdates.Name = "btnAvailableConfigurationUpdates";
        btnAvailableConfigurationUpdates.Size = new System.Drawing.Size(75, 23);
        btnAvailableConfigurationUpdates.TabIndex = 7;
        btnAvailableConfigurationUpdates.Text = "Install";
        btnAvailableConfigurationUpdates.UseVisualStyleBackColor = true;
        btnAvailableConfigurationUpdates.Click += btnConfigurationUpdate_Click;
        // 
        // labelSoftwareUpdate
        // 
        labelSoftwareUpdate.AutoSize = true;
        labelSoftwareUpdate.Location = new System.Drawing.Point(9, 14);
        labelSoftwareUpdate.Margin = new Padding(3, 8, 3, 3);
        labelSoftwareUpdate.Name = "labelSoftwareUpdate";
        labelSoftwareUpdate.Size = new System.Drawing.Size(107, 13);
        labelSoftwareUpdate.TabIndex = 0;
        labelSoftwareUpdate.Text = "Software Update text";
        // 
        // labelCurrentConfigurationUpdate
        // 
        labelCurrentConfigurationUpdate.AutoSize = true;
        labelCurrentConfigurationUpdate.Location = new System.Drawing.Point(9, 43);
        labelCurrentConfigurationUpdate.Margin = new Padding(3, 8, 3, 3);
        labelCurrentConfigurationUpdate.Name = "labelCurrentConfigurationUpdate";
        labelCurrentConfigurationUpdate.Size = new System.Drawing.Size(127, 13);
        labelCurrentConfigurationUpdate.TabIndex = 3;
        labelCurrentConfigurationUpdate.Text = "Current Configuration text";
        // 
        // labelAvailableConfigurationUpdates
        // 
        labelAvailableConfigurationUpdates.AutoSize = true;
        labelAvailableConfigurationUpdates.Location = new System.Drawing.Point(9, 72);
        labelAvailableConfigurationUpdates.Margin = new Padding(3, 8, 3, 3);
        labelAvailableConfigurationUpdates.Name = "labelAvailableConfigurationUpdates";
        labelAvailableConfigurationUpdates.Size = new System.Drawing.Size(93, 13);
        labelAvailableConfigurationUpdates.TabIndex = 4;
        labelAvailableConfigurationUpdates.Text = "Available Regulatory Update Packages text";
        // 
        // dropDownAvailableConfigurationUpdatesPackages
        // 
        dropDownAvailableConfigurationUpdatesPackages.AutoSize = true;
        dropDownAvailableConfigurationUpdatesPackages.Location = new System.Drawing.Point(9, 72);
        dropDownAvailableConfigurationUpdatesPackages.Visible = true;
        dropDownAvailableConfigurationUpdatesPackages.Size = new System.Drawing.Size(150, 23);
        dropDownAvailableConfigurationUpdatesPackages.DropDownStyle = ComboBoxStyle.DropDownList;
        dropDownAvailableConfigurationUpdatesPackages.DisplayMember = "Version";
        dropDownAvailableConfigurationUpdatesPackages.TabIndex = 5;
        dropDownAvailableConfigurationUpdatesPackages.Anchor = AnchorStyles.None;
        dropDownAvailableConfigurationUpdatesPackages.SelectedIndexChanged += DropDownAvailableConfigurationUpdatesPackagesSelectedIndexChanged;
        // 
        // linkLabelSoftwareUpdateNotes
        // 
        linkLabelSoftwareUpdateNotes.AutoSize = true;
        linkLabelSoftwareUpdateNotes.Location = new System.Drawing.Point(627, 14);
        linkLabelSoftwareUpdateNotes.Margin = new Padding(3, 8, 3, 3);
        linkLabelSoftwareUpdateNotes.Name = "linkLabelSoftwareUpdateNotes";
        linkLabelSoftwareUpdateNotes.Size = new System.Drawing.Size(83, 13);
        linkLabelSoftwareUpdateNotes.TabIndex = 1;
        linkLabelSoftwareUpdateNotes.TabStop = true;
        linkLabelSoftwareUpdateNotes.Text = "(Release Notes)";
        linkLabelSoftwareUpdateNotes.LinkClicked += linkLabelSoftwareUpdateNotes_LinkClicked;
        // 
        // linkLabelAvailableConfigurationUpdatesNotes
        // 
        linkLabelAvailableConfigurationUpdatesNotes.AutoSize = true;
        linkLabelAvailableConfigurationUpdatesNotes.Location = new System.Drawing.Point(627, 72);
        linkLabelAvailableConfigurationUpdatesNotes.Margin = new Padding(3, 8, 3, 3);
        linkLabelAvailableConfigurationUpdatesNotes.Name = "linkLabelAvailableConfigurationUpdatesNotes";
        linkLabelAvailableConfigurationUpdatesNotes.Size = new System.Drawing.Size(83, 13);
        linkLabelAvailableConfigurationUpdatesNotes.TabIndex = 6;
        linkLabelAvailableConfigurationUpdatesNotes.TabStop = true;
        linkLabelAvailableConfigurationUpdatesNotes.Text = "(Release Notes)";
        linkLabelAvailableConfigurationUpdatesNotes.LinkClicked += linkLabelConfigurationUpdateNotes_LinkClicked;
        // 
        // labelSameContent
        // 
        labelSameContent.AutoSize = true;
        labelSameContent.Location = new System.Drawing.Point(9, 72);
        labelSameContent.Margin = new Padding(3, 8, 3, 3);
        labelSameContent.Name = "labelSameContent";
        labelSameContent.Size = new System.Drawing.Size(93, 13);
        labelSameContent.TabIndex = 8;
        labelSameContent.Text = "Same Content text";
        // 
        // UpdatesForm
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        CancelButton = btnCancel;
        ClientSize = new System.Drawing.Size(800, 450);
        Controls.Add(tableLayoutPanel1);
        Controls.Add(flowLayoutPanel1);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new System.Drawing.Size(400, 39);
        Name = "UpdatesForm";
        StartPosition = FormStartPosition.CenterParent;
        Text = "ZALVAVIA eValidator Updates";
        flowLayoutPanel1.ResumeLayout(false);
        tableLayoutPanel1.ResumeLayout(false);
        tableLayoutPanel1.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    private IContainer components;
    private FlowLayoutPanel flowLayoutPanel1;
    private Button btnCancel;
    private TableLayoutPanel tableLayoutPanel1;
    private Button btnSoftwareUpdate;
    private Button btnAvailableConfigurationUpdates;
    private Label labelSoftwareUpdate;
    private Label labelCurrentConfigurationUpdate;
    private Label labelAvailableConfigurationUpdates;
    private LinkLabel linkLabelSoftwareUpdateNotes;
    private LinkLabel linkLabelAvailableConfigurationUpdatesNotes;
    private Label labelSameContent;
    private ComboBox dropDownAvailableConfigurationUpdatesPackages;
    #endregion
}
