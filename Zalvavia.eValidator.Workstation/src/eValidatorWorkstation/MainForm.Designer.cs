using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zalvavia.eValidator.Workstation
{
    partial class MainForm
    {
        private IContainer components;
        private ToolStrip toolStrip1;
        private ToolStripButton btnOpenProfile;
        private ToolStripDropDownButton menuRecentProfiles;
        private ToolStripButton btnSelectApplication;
        private ToolStripDropDownButton menuRecentApps;
        private ToolStripButton btnStart;
        private ToolStripButton btnStop;
        private ToolStripButton btnShowReport;
        private ToolStripButton btnSaveProfile;
        private ToolStripButton btnProfileSettings;
        private ToolStripButton btnSearch;
        private ToolStripButton btnUpdates;
        private ToolStripButton btnAbout;
        private SplitContainer splitContainerMain;
        private ListView listViewProfiles;
        private TreeView treeViewRules;
        private ListView listViewDetails;
        private ColumnHeader columnRule;
        private ColumnHeader columnSeverity;
        private ColumnHeader columnFindings;
        private ColumnHeader columnState;
        private Label lblAds;
        private Label lblTotals;
        private ContextMenuStrip contextMenuRules;
        private ToolStripMenuItem menuToggleEnabled;
        private ToolStripMenuItem menuRuleHelp;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel lblStatus;
        private ToolStripStatusLabel lblApplication;
        private ToolStripProgressBar progressMain;
        private ToolStripStatusLabel lblProgressMain;
        private ToolStripProgressBar progressStep;
        private ToolStripStatusLabel lblProgressStep;
        private ImageList imageListSeverity;
        private ImageList imageListProfiles;
        private System.Windows.Forms.Timer timerProgress;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            toolStrip1 = new ToolStrip();
            btnOpenProfile = new ToolStripButton();
            menuRecentProfiles = new ToolStripDropDownButton();
            btnSelectApplication = new ToolStripButton();
            menuRecentApps = new ToolStripDropDownButton();
            btnStart = new ToolStripButton();
            btnStop = new ToolStripButton();
            btnShowReport = new ToolStripButton();
            btnSaveProfile = new ToolStripButton();
            btnProfileSettings = new ToolStripButton();
            btnSearch = new ToolStripButton();
            btnUpdates = new ToolStripButton();
            btnAbout = new ToolStripButton();
            splitContainerMain = new SplitContainer();
            listViewProfiles = new ListView();
            treeViewRules = new TreeView();
            listViewDetails = new ListView();
            columnRule = new ColumnHeader();
            columnSeverity = new ColumnHeader();
            columnFindings = new ColumnHeader();
            columnState = new ColumnHeader();
            lblAds = new Label();
            lblTotals = new Label();
            contextMenuRules = new ContextMenuStrip(components);
            menuToggleEnabled = new ToolStripMenuItem();
            menuRuleHelp = new ToolStripMenuItem();
            statusStrip1 = new StatusStrip();
            lblStatus = new ToolStripStatusLabel();
            lblApplication = new ToolStripStatusLabel();
            progressMain = new ToolStripProgressBar();
            lblProgressMain = new ToolStripStatusLabel();
            progressStep = new ToolStripProgressBar();
            lblProgressStep = new ToolStripStatusLabel();
            imageListSeverity = new ImageList(components);
            imageListProfiles = new ImageList(components);
            timerProgress = new System.Windows.Forms.Timer(components);
            toolStrip1.SuspendLayout();
            ((ISupportInitialize)splitContainerMain).BeginInit();
            splitContainerMain.Panel1.SuspendLayout();
            splitContainerMain.Panel2.SuspendLayout();
            splitContainerMain.SuspendLayout();
            contextMenuRules.SuspendLayout();
            statusStrip1.SuspendLayout();
            SuspendLayout();
            // toolStrip1
            toolStrip1.Items.AddRange(new ToolStripItem[] {
                btnOpenProfile, menuRecentProfiles, new ToolStripSeparator(), btnSelectApplication, menuRecentApps, new ToolStripSeparator(),
                btnStart, btnStop, btnShowReport, new ToolStripSeparator(), btnSaveProfile, btnProfileSettings, btnSearch, new ToolStripSeparator(),
                btnUpdates, btnAbout });
            toolStrip1.Name = "toolStrip1";
            toolStrip1.ImageScalingSize = new Size(24, 24);
            btnOpenProfile.Name = "btnOpenProfile";
            btnOpenProfile.Click += btnOpenProfile_Click;
            menuRecentProfiles.Name = "menuRecentProfiles";
            btnSelectApplication.Name = "btnSelectApplication";
            btnSelectApplication.Click += btnSelectApplication_Click;
            menuRecentApps.Name = "menuRecentApps";
            btnStart.Name = "btnStart";
            btnStart.Font = new Font(toolStrip1.Font, FontStyle.Bold);
            btnStart.Click += btnStart_Click;
            btnStop.Name = "btnStop";
            btnStop.Enabled = false;
            btnStop.Click += btnStop_Click;
            btnShowReport.Name = "btnShowReport";
            btnShowReport.Click += btnShowReport_Click;
            btnSaveProfile.Name = "btnSaveProfile";
            btnSaveProfile.Click += btnSaveProfile_Click;
            btnProfileSettings.Name = "btnProfileSettings";
            btnProfileSettings.Click += btnProfileSettings_Click;
            btnSearch.Name = "btnSearch";
            btnSearch.Click += btnSearch_Click;
            btnUpdates.Name = "btnUpdates";
            btnUpdates.Click += btnUpdates_Click;
            btnAbout.Name = "btnAbout";
            btnAbout.Alignment = ToolStripItemAlignment.Right;
            btnAbout.Click += btnAbout_Click;
            // splitContainerMain
            splitContainerMain.Dock = DockStyle.Fill;
            splitContainerMain.Name = "splitContainerMain";
            splitContainerMain.SplitterDistance = 420;
            splitContainerMain.Panel1.Controls.Add(treeViewRules);
            splitContainerMain.Panel1.Controls.Add(listViewProfiles);
            splitContainerMain.Panel2.Controls.Add(listViewDetails);
            splitContainerMain.Panel2.Controls.Add(lblAds);
            // listViewProfiles
            listViewProfiles.Dock = DockStyle.Top;
            listViewProfiles.Height = 110;
            listViewProfiles.HideSelection = false;
            listViewProfiles.MultiSelect = false;
            listViewProfiles.View = View.SmallIcon;
            listViewProfiles.SmallImageList = imageListProfiles;
            listViewProfiles.Name = "listViewProfiles";
            listViewProfiles.SelectedIndexChanged += listViewProfiles_SelectedIndexChanged;
            // treeViewRules
            treeViewRules.Dock = DockStyle.Fill;
            treeViewRules.HideSelection = false;
            treeViewRules.ImageList = imageListSeverity;
            treeViewRules.ContextMenuStrip = contextMenuRules;
            treeViewRules.Name = "treeViewRules";
            treeViewRules.AfterSelect += treeViewRules_AfterSelect;
            // listViewDetails
            listViewDetails.Columns.AddRange(new[] { columnRule, columnSeverity, columnFindings, columnState });
            columnRule.Width = 420;
            columnSeverity.Width = 110;
            columnFindings.Width = 80;
            columnState.Width = 90;
            listViewDetails.Dock = DockStyle.Fill;
            listViewDetails.FullRowSelect = true;
            listViewDetails.HideSelection = false;
            listViewDetails.View = View.Details;
            listViewDetails.SmallImageList = imageListSeverity;
            listViewDetails.ContextMenuStrip = contextMenuRules;
            listViewDetails.Name = "listViewDetails";
            listViewDetails.DoubleClick += menuRuleHelp_Click;
            // lblAds
            lblAds.Dock = DockStyle.Bottom;
            lblAds.Height = 40;
            lblAds.TextAlign = ContentAlignment.MiddleCenter;
            lblAds.Visible = false;
            lblAds.Name = "lblAds";
            // lblTotals
            lblTotals.Dock = DockStyle.Bottom;
            lblTotals.Height = 24;
            lblTotals.TextAlign = ContentAlignment.MiddleLeft;
            lblTotals.Padding = new Padding(6, 0, 0, 0);
            lblTotals.Name = "lblTotals";
            // contextMenuRules
            contextMenuRules.Items.AddRange(new ToolStripItem[] { menuToggleEnabled, menuRuleHelp });
            contextMenuRules.Name = "contextMenuRules";
            menuToggleEnabled.Name = "menuToggleEnabled";
            menuToggleEnabled.Click += menuToggleEnabled_Click;
            menuRuleHelp.Name = "menuRuleHelp";
            menuRuleHelp.Click += menuRuleHelp_Click;
            // statusStrip1
            statusStrip1.Items.AddRange(new ToolStripItem[] { lblStatus, lblApplication, progressMain, lblProgressMain, progressStep, lblProgressStep });
            statusStrip1.Name = "statusStrip1";
            lblApplication.Spring = true;
            lblApplication.TextAlign = ContentAlignment.MiddleLeft;
            progressMain.Size = new Size(120, 16);
            progressStep.Size = new Size(80, 16);
            // imageLists
            imageListSeverity.ColorDepth = ColorDepth.Depth32Bit;
            imageListSeverity.ImageSize = new Size(16, 16);
            imageListProfiles.ColorDepth = ColorDepth.Depth32Bit;
            imageListProfiles.ImageSize = new Size(16, 16);
            // timerProgress
            timerProgress.Interval = 500;
            timerProgress.Tick += timerProgress_Tick;
            // MainForm
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1200, 760);
            Controls.Add(splitContainerMain);
            Controls.Add(lblTotals);
            Controls.Add(toolStrip1);
            Controls.Add(statusStrip1);
            Icon = Properties.Resources.eValidator;
            KeyPreview = true;
            MinimumSize = new Size(800, 500);
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Load += MainForm_Load;
            Shown += MainForm_Shown;
            FormClosing += MainForm_FormClosing;
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            splitContainerMain.Panel1.ResumeLayout(false);
            splitContainerMain.Panel2.ResumeLayout(false);
            ((ISupportInitialize)splitContainerMain).EndInit();
            splitContainerMain.ResumeLayout(false);
            contextMenuRules.ResumeLayout(false);
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
