/*
 * Shows an about dialog with version details, a table of keyboard shortcuts and a link to a PDF
 * user guide. The constructor stores the engine container and logger and builds the controls. The
 * Load handler then fills them: it sets localized captions, fills the version labels from the
 * engine configuration, the engine and the running assembly, and adds the shortcut rows. Every
 * caption comes from the engine's localization with an English default, so a missing key still
 * shows readable text. Failures when opening the guide are logged rather than raised.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Zalvavia.eValidator.SharedLib;
using Zalvavia.eValidator.SharedLib.Extensions;
using Zalvavia.Workflow.Engine;
using Microsoft.Extensions.Logging;

namespace Zalvavia.eValidator.Workstation;

/// <summary>
/// Dialog with information about eValidator
/// </summary>
public class AboutForm : Form
{
    public IMainForm View;
    private readonly IEngineContainer _engine;
    private readonly ILogger            _logger;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="engine">Validator engine</param>
    /// <param name="logger">Logger</param>
    public AboutForm(IEngineContainer engine, ILogger logger)
    {
        // Both dependencies must be set before InitializeComponent runs. Load, which is wired up
        // there, reads _engine for every text it shows.
        _engine = engine;
        _logger = logger;
        InitializeComponent();
    }

    /// <summary>
    /// The steps run in order: captions, then versions, then the shortcut list, then the height
    /// fit. Resizing runs last so it sees the final content.
    /// </summary>
    private void AboutForm_Load(object sender, EventArgs e)
    {
        MouseWheel += AboutForm_MouseWheel;

        L10N();

        lblSystemVersion.Text = _engine.Configuration.SystemVersion;
        lblUIVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        lblValidationEngineVersion.Text = _engine.GetVersion();
        lblConfigurationPackageVersion.Text = GetConfigurationPackageVersion();

        // Clearing first leaves only the rows added below in the list.
        listView1.Items.Clear();

        listView1.Items.Add(_engine.Localization.GetWithDefault("i18n_key_f10", "F10"))
            .SubItems.Add(_engine.Localization.GetWithDefault("i18n_show_profile_content_report", "Show Profile Content Report"));
        listView1.Items.Add(_engine.Localization.GetWithDefault("i18n_key_f11", "F11"))
            .SubItems.Add(_engine.Localization.GetWithDefault("i18n_show_profile_content_report_2", "Show Profile Content Report, incl. disabled items"));
        // The localized Control key name plus a slash prefixes the combined shortcuts, so with the
        // defaults a row reads "CTRL/ENTER" or "CTRL/A".
        var ctrl = _engine.Localization.GetWithDefault("i18n_key_ctrl", "CTRL") + "/";
        listView1.Items.Add(ctrl + _engine.Localization.GetWithDefault("i18n_key_enter", "ENTER"))
            .SubItems.Add(_engine.Localization.GetWithDefault("i18n_ribStartValidation", "Start Validation"));
        listView1.Items.Add(ctrl + "A")
            .SubItems.Add(_engine.Localization.GetWithDefault("i18n_ribSelectApplication", "Select Application/Dossier for validation"));
        listView1.Items.Add(ctrl + "H")
            .SubItems.Add(_engine.Localization.GetWithDefault("i18n_ribAbortValidation", "Stop Validation"));
        listView1.Items.Add(ctrl + "R")
            .SubItems.Add(_engine.Localization.GetWithDefault("i18n_ribShowReport", "Show Report"));
        listView1.Items.Add(ctrl + "S")
            .SubItems.Add(_engine.Localization.GetWithDefault("i18n_ribSaveProfile", "Save Profile"));
        listView1.Items.Add(ctrl + _engine.Localization.GetWithDefault("i18n_key_f2", "F2"))
            .SubItems.Add(_engine.Localization.GetWithDefault("i18n_show_config_folder", "Show config Folder"));
        listView1.Items.Add(ctrl + _engine.Localization.GetWithDefault("i18n_key_f3", "F3"))
            .SubItems.Add(_engine.Localization.GetWithDefault("i18n_show_user_config_file", "Show config File for User"));
        listView1.Items.Add(ctrl + _engine.Localization.GetWithDefault("i18n_key_f4", "F4"))
            .SubItems.Add(_engine.Localization.GetWithDefault("i18n_show_log_folder", "Show log Folder"));
        listView1.Items.Add(ctrl + _engine.Localization.GetWithDefault("i18n_key_f5", "F5"))
            .SubItems.Add(_engine.Localization.GetWithDefault("i18n_show_log_file", "Show log File"));
        listView1.Items.Add(ctrl + _engine.Localization.GetWithDefault("i18n_key_f7", "F7"))
            .SubItems.Add(_engine.Localization.GetWithDefault("i18n_turn_on_logging", "Start Logging"));
        listView1.Items.Add(ctrl + _engine.Localization.GetWithDefault("i18n_key_f8", "F8"))
            .SubItems.Add(_engine.Localization.GetWithDefault("i18n_turn_off_logging", "Stop Logging"));
        listView1.Items.Add(ctrl + _engine.Localization.GetWithDefault("i18n_key_f10", "F10"))
            .SubItems.Add(_engine.Localization.GetWithDefault("i18n_show_profile_content_report_ext", "Show extended Profile Content Report"));
        listView1.Items.Add(ctrl + _engine.Localization.GetWithDefault("i18n_key_f11", "F11"))
            .SubItems.Add(_engine.Localization.GetWithDefault("i18n_show_profile_content_report_ext_2", "Show extended Profile Content Report, incl. disabled items"));

        this.EnsureWindowHeightFitsInScreen();
    }

    private string GetConfigurationPackageVersion()
    {
        // A string that fails to parse, including null, becomes Version 0.0. For example "abc"
        // gives 0.0 and "2.1.4" gives 2.1.4.
        var configurationPackageVersion = Version.TryParse(_engine.Configuration.ConfigPackageVersion, out var version) ? version : new Version();

        // Only major and minor are checked, so "0.0.7" also shows as unknown, while "1.0" shows as
        // "1.0".
        if (configurationPackageVersion.Major == 0 &&
            configurationPackageVersion.Minor == 0)
        {
            return _engine.Localization.GetWithDefault("i18n_unknown", "Unknown");
        }

        return configurationPackageVersion.ToString();
    }

    private static void AboutForm_MouseWheel(object sender, MouseEventArgs e)
    {
        // This needs Control alone, because the equality test fails if Shift or Alt is also held.
        // The key handler below only tests that the Control flag is set.
        if (ModifierKeys == Keys.Control)
        {
            var newFontSize = e.Delta > 0 ? 1 : -1;
        }
    }

    private void LinkOpenUserGuide_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // The path starts empty so the log message has a value even when building the path itself
        // throws.
        var userGuidePath = string.Empty;

        try
        {
            // The guide is looked up one folder above the assembly's folder. For example, an
            // assembly in "...\bin" resolves to "...\Documentation\ZALVAVIA eValidator User
            // Guide.pdf".
            userGuidePath = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location),
                                         "..", "Documentation",
                                         "ZALVAVIA eValidator User Guide.pdf");

            userGuidePath.OpenWithDefaultApplication();
        }
        catch (Exception exception)
        {
            // Any failure, whether locating the assembly or opening the file, is logged with the
            // attempted path, and the dialog stays open.
            _logger.LogError(exception, "Error opening user guide: {0}", userGuidePath);
        }
    }

    /// <summary>
    /// Two captions are fixed strings rather than localized ones. The column indexes 0 and 1 exist
    /// because InitializeComponent adds exactly two column headers, so this must run after it.
    /// </summary>
    private void L10N()
    {
        //Labels
        lblCopyright.Text = _engine.Localization.GetWithDefault("i18n_lbl_copyright",
         "Copyright 2016 - ZALVAVIA Life Sciences Group");

        lblUIVersionLabel.Text = "eValidator Workstation";

        lblSystemVersionLabel.Text = _engine.Localization.GetWithDefault("i18n_system_version",
        "System Version");

        lblValidationEngineVersionLabel.Text = "Validation Engine";

        lblConfigurationPackageVersionLabel.Text = _engine.Localization.GetWithDefault("i18n_configuration_package_version",
            "Configuration Package");

        lblLicenses.Text = _engine.Localization.GetWithDefault("i18n_lbl_licenses",
        "For third-party components used in this software, please refer to the user guide.");

        btnClose.Text = _engine.Localization.GetWithDefault("i18n_licdlg_btn_close", "Close");

        linkOpenUserGuide.Text = _engine.Localization.GetWithDefault("i18n_ribUserGuide", "Open User Guide (PDF)");

        listView1.Columns[0].Text = _engine.Localization.GetWithDefault("i18n_key", "Key");
        listView1.Columns[1].Text = _engine.Localization.GetWithDefault("i18n_function", "Function");

        Text = _engine.Localization.GetWithDefault("i18n_ribAbout", "About eValidator");
    }

    /// <summary>
    /// Ctrl with the numeric keypad plus or minus reuses the wheel handler by passing a
    /// MouseEventArgs with delta 1 or -1, and a null sender. KeyPreview is enabled, so these keys
    /// reach the form even when a child control has focus.
    /// </summary>
    private void AboutForm_KeyUp(object sender, KeyEventArgs e)
    {
        if (Control.ModifierKeys.HasFlag(Keys.Control))
        {
            if (e.KeyCode == Keys.Add)
            {
                AboutForm_MouseWheel(null,
                                     new MouseEventArgs(MouseButtons.XButton1,
                                                        0,
                                                        0,
                                                        0,
                                                        1));
            }
        }

        // The two checks are independent, so one key release can match at most one of them,
        // depending on the key code.
        if (Control.ModifierKeys.HasFlag(Keys.Control))
        {
            if (e.KeyCode == Keys.Subtract)
            {
                AboutForm_MouseWheel(null,
                                     new MouseEventArgs(MouseButtons.XButton1,
                                                        0,
                                                        0,
                                                        0,
                                                        -1));
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        // The null check skips disposal of the component container when none was created.
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds a two-column table: the logo sits in the narrow left column (about 17 percent) and
    /// the information panel in the wide right one. The bottom row is a fixed 39 pixels high and
    /// holds the Close button. The "sss" texts are placeholders that Load replaces. The Close
    /// button is both the accept and the cancel button, so Enter and Escape both close the dialog
    /// with DialogResult.Cancel.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new ComponentResourceManager(typeof(AboutForm));
        tableLayoutPanel1 = new TableLayoutPanel();
        panel1 = new Panel();
        listView1 = new ListView();
        columnHeader1 = new ColumnHeader();
        columnHeader2 = new ColumnHeader();
        linkOpenUserGuide = new LinkLabel();
        lblValidationEngineVersion = new Label();
        lblUIVersion = new Label();
        lblValidationEngineVersionLabel = new Label();
        lblUIVersionLabel = new Label();
        lblLicenses = new Label();
        lblCopyright = new Label();
        lblSystemVersion = new Label();
        lblSystemVersionLabel = new Label();
        panel2 = new Panel();
        pictureBox1 = new PictureBox();
        panel3 = new Panel();
        btnClose = new Button();
        lblConfigurationPackageVersionLabel = new Label();
        lblConfigurationPackageVersion = new Label();
        tableLayoutPanel1.SuspendLayout();
        panel1.SuspendLayout();
        panel2.SuspendLayout();
        ((ISupportInitialize)pictureBox1).BeginInit();
        SuspendLayout();
        //
        // tableLayoutPanel1
        //
        tableLayoutPanel1.ColumnCount = 2;
        tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.99847F));
        tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 83.00153F));
        tableLayoutPanel1.Controls.Add(panel1, 1, 0);
        tableLayoutPanel1.Controls.Add(panel2, 0, 0);
        tableLayoutPanel1.Controls.Add(panel3, 0, 1);
        tableLayoutPanel1.Controls.Add(btnClose, 1, 1);
        tableLayoutPanel1.Dock = DockStyle.Fill;
        tableLayoutPanel1.Location = new Point(0, 0);
        tableLayoutPanel1.Name = "tableLayoutPanel1";
        tableLayoutPanel1.RowCount = 2;
        tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 39F));
        tableLayoutPanel1.Size = new Size(653, 615);
        tableLayoutPanel1.TabIndex = 0;
        //
        // panel1
        //
        panel1.Controls.Add(lblConfigurationPackageVersion);
        panel1.Controls.Add(lblConfigurationPackageVersionLabel);
        panel1.Controls.Add(listView1);
        panel1.Controls.Add(linkOpenUserGuide);
        panel1.Controls.Add(lblValidationEngineVersion);
        panel1.Controls.Add(lblUIVersion);
        panel1.Controls.Add(lblValidationEngineVersionLabel);
        panel1.Controls.Add(lblUIVersionLabel);
        panel1.Controls.Add(lblLicenses);
        panel1.Controls.Add(lblCopyright);
        panel1.Controls.Add(lblSystemVersion);
        panel1.Controls.Add(lblSystemVersionLabel);
        panel1.Dock = DockStyle.Fill;
        panel1.Location = new Point(114, 3);
        panel1.Name = "panel1";
        panel1.Padding = new Padding(0, 16, 0, 0);
        panel1.Size = new Size(536, 570);
        panel1.TabIndex = 1;
        //
        // listView1
        //
        listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        listView1.Columns.AddRange(new ColumnHeader[] { columnHeader1, columnHeader2 });
        listView1.Location = new Point(7, 241);
        listView1.Name = "listView1";
        listView1.Size = new Size(524, 319);
        listView1.TabIndex = 22;
        listView1.UseCompatibleStateImageBehavior = false;
        listView1.View = System.Windows.Forms.View.Details;
        //
        // columnHeader1
        //
        columnHeader1.Text = "Key";
        columnHeader1.Width = 100;
        //
        // columnHeader2
        //
        columnHeader2.Text = "Function";
        columnHeader2.Width = 283;
        //
        // linkOpenUserGuide
        //
        linkOpenUserGuide.AutoSize = true;
        linkOpenUserGuide.Location = new Point(4, 201);
        linkOpenUserGuide.Margin = new Padding(3);
        linkOpenUserGuide.Name = "linkOpenUserGuide";
        linkOpenUserGuide.Size = new Size(89, 13);
        linkOpenUserGuide.TabIndex = 6;
        linkOpenUserGuide.TabStop = true;
        linkOpenUserGuide.Text = "Open User Guide";
        linkOpenUserGuide.LinkClicked += LinkOpenUserGuide_LinkClicked;
        //
        // lblValidationEngineVersion
        //
        lblValidationEngineVersion.AutoSize = true;
        lblValidationEngineVersion.Location = new Point(145, 99);
        lblValidationEngineVersion.Name = "lblValidationEngineVersion";
        lblValidationEngineVersion.Size = new Size(22, 13);
        lblValidationEngineVersion.TabIndex = 21;
        lblValidationEngineVersion.Text = "sss";
        //
        // lblUIVersion
        //
        lblUIVersion.AutoSize = true;
        lblUIVersion.Location = new Point(145, 74);
        lblUIVersion.Name = "lblUIVersion";
        lblUIVersion.Size = new Size(22, 13);
        lblUIVersion.TabIndex = 21;
        lblUIVersion.Text = "sss";
        //
        // lblValidationEngineVersionLabel
        //
        lblValidationEngineVersionLabel.AutoSize = true;
        lblValidationEngineVersionLabel.Location = new Point(4, 99);
        lblValidationEngineVersionLabel.Name = "lblValidationEngineVersionLabel";
        lblValidationEngineVersionLabel.Size = new Size(89, 13);
        lblValidationEngineVersionLabel.TabIndex = 20;
        lblValidationEngineVersionLabel.Text = "Validation Engine";
        //
        // lblUIVersionLabel
        //
        lblUIVersionLabel.AutoSize = true;
        lblUIVersionLabel.Location = new Point(4, 74);
        lblUIVersionLabel.Name = "lblUIVersionLabel";
        lblUIVersionLabel.Size = new Size(74, 13);
        lblUIVersionLabel.TabIndex = 20;
        lblUIVersionLabel.Text = "User Interface";
        //
        // lblLicenses
        //
        lblLicenses.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblLicenses.Location = new Point(4, 149);
        lblLicenses.Name = "lblLicenses";
        lblLicenses.Size = new Size(523, 40);
        lblLicenses.TabIndex = 19;
        lblLicenses.Text = ".For third-party components used in this software, \r\nplease refer to the user guide.";
        //
        // lblCopyright
        //
        lblCopyright.AutoSize = true;
        lblCopyright.Location = new Point(4, 21);
        lblCopyright.Name = "lblCopyright";
        lblCopyright.Size = new Size(224, 13);
        lblCopyright.TabIndex = 18;
        lblCopyright.Text = "Copyright 2016 - ZALVAVIA Life Scienes Group";
        //
        // lblSystemVersion
        //
        lblSystemVersion.AutoSize = true;
        lblSystemVersion.Location = new Point(145, 47);
        lblSystemVersion.Name = "lblSystemVersion";
        lblSystemVersion.Size = new Size(22, 13);
        lblSystemVersion.TabIndex = 17;
        lblSystemVersion.Text = "sss";
        //
        // lblSystemVersionLabel
        //
        lblSystemVersionLabel.AutoSize = true;
        lblSystemVersionLabel.Location = new Point(4, 47);
        lblSystemVersionLabel.Name = "lblSystemVersionLabel";
        lblSystemVersionLabel.Size = new Size(79, 13);
        lblSystemVersionLabel.TabIndex = 16;
        lblSystemVersionLabel.Text = "System Version";
        //
        // panel2
        //
        panel2.Controls.Add(pictureBox1);
        panel2.Dock = DockStyle.Fill;
        panel2.Location = new Point(3, 3);
        panel2.Name = "panel2";
        panel2.Padding = new Padding(0, 16, 0, 0);
        panel2.Size = new Size(105, 570);
        panel2.TabIndex = 7;
        //
        // pictureBox1
        //
        pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
        pictureBox1.Location = new Point(3, 3);
        pictureBox1.Name = "pictureBox1";
        pictureBox1.Padding = new Padding(0, 16, 0, 0);
        pictureBox1.Size = new Size(100, 84);
        pictureBox1.TabIndex = 7;
        pictureBox1.TabStop = false;
        //
        // panel3
        //
        panel3.Dock = DockStyle.Fill;
        panel3.Location = new Point(3, 579);
        panel3.Name = "panel3";
        panel3.Size = new Size(105, 33);
        panel3.TabIndex = 8;
        //
        // btnClose
        //
        btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnClose.DialogResult = DialogResult.Cancel;
        btnClose.Location = new Point(570, 584);
        btnClose.Margin = new Padding(3, 3, 8, 8);
        btnClose.Name = "btnClose";
        btnClose.Size = new Size(75, 23);
        btnClose.TabIndex = 3;
        btnClose.Text = "Close";
        btnClose.UseVisualStyleBackColor = true;
        //
        // lblConfigurationPackageVersionLabel
        //
        lblConfigurationPackageVersionLabel.AutoSize = true;
        lblConfigurationPackageVersionLabel.Location = new Point(4, 124);
        lblConfigurationPackageVersionLabel.Name = "lblConfigurationPackageVersionLabel";
        lblConfigurationPackageVersionLabel.Size = new Size(115, 13);
        lblConfigurationPackageVersionLabel.TabIndex = 23;
        lblConfigurationPackageVersionLabel.Text = "Configuration Package";
        //
        // lblConfigurationPackageVersion
        //
        lblConfigurationPackageVersion.AutoSize = true;
        lblConfigurationPackageVersion.Location = new Point(145, 124);
        lblConfigurationPackageVersion.Name = "lblConfigurationPackageVersion";
        lblConfigurationPackageVersion.Size = new Size(22, 13);
        lblConfigurationPackageVersion.TabIndex = 24;
        lblConfigurationPackageVersion.Text = "sss";
        //
        // AboutForm
        //
        AcceptButton = btnClose;
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnClose;
        ClientSize = new Size(653, 615);
        Controls.Add(tableLayoutPanel1);
        Icon = (Icon)resources.GetObject("$this.Icon");
        KeyPreview = true;
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new Size(586, 594);
        Name = "AboutForm";
        Text = "About ZALVAVIA eValidator";
        Load += AboutForm_Load;
        KeyUp += AboutForm_KeyUp;
        tableLayoutPanel1.ResumeLayout(false);
        panel1.ResumeLayout(false);
        panel1.PerformLayout();
        panel2.ResumeLayout(false);
        ((ISupportInitialize)pictureBox1).EndInit();
        ResumeLayout(false);
    }

    private IContainer components;
    private TableLayoutPanel tableLayoutPanel1;
    private Panel panel1;
    private Label lblLicenses;
    private Label lblCopyright;
    private Label lblSystemVersion;
    private Label lblSystemVersionLabel;
    private Label lblUIVersion;
    private Label lblUIVersionLabel;
    private Label lblValidationEngineVersion;
    private Label lblValidationEngineVersionLabel;
    private Button btnClose;
    private LinkLabel linkOpenUserGuide;
    private Panel panel2;
    private PictureBox pictureBox1;
    private Panel panel3;
    /// <summary>
    /// Uses the details view with a key column and a function column. Its rows are built in Load,
    /// one per shortcut.
    /// </summary>
    private ListView listView1;
    private ColumnHeader columnHeader1;
    private ColumnHeader columnHeader2;
    private Label lblConfigurationPackageVersion;
    private Label lblConfigurationPackageVersionLabel;
}
