/*
 * Shows a profile's path and title and its report settings in a dialog, and saves the edited
 * values. On Load it reads the path from the View's presenter, reads the title and report
 * variables through static PMainForm calls, and locks fields when the license is not activated. It
 * then localizes the texts. OK writes the five report variables back through
 * PMainForm.SetProfileVariable, passes a changed title to View, and closes. Cancel only closes.
 * The caller sets View before showing the form. If View is null, the path stays empty and a title
 * change is dropped.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine;

namespace Zalvavia.eValidator.Workstation
{
    public class ProfileSettings : Form
    {
        /// <summary>
        /// Used only through null-conditional calls, so a null View is tolerated rather than
        /// rejected.
        /// </summary>
        public IMainForm View;
        /// <summary>
        /// Supplies License and Localization and is used without a null check in Load and L10N.
        /// </summary>
        private readonly IEngineContainer _engine;

        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Label lblReportBrandingText;
        private Label lblReportDescription;
        private Label lblReportSplitThreshold;
        private Label lblShowUserName;
        private Label lblReportTitle;
        private Panel panel1;
        private Button btnCancel;
        private Button btnOK;
        private CheckBox checkBoxShowUserInReport;
        private TextBox txtReportSplitThreshold;
        private TextBox txtReportTitle;
        private TextBox txtReportDescription;
        private TextBox txtReportBrandingText;
        private Label lblProfilePath;
        private Label lblProfileTitle;
        private TextBox txtProfileName;
        private TextBox txtProfilePath;

        public ProfileSettings(IEngineContainer engine)
        {
            _engine = engine;
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // string.Equals here is ordinal and case-sensitive, so changing "Main" to "main"
            // counts as a rename. The title is never written as a profile variable; it reaches the
            // profile only through View.
            if (!string.Equals(PMainForm.GetProfileDescription(), txtProfileName.Text))
            {
                View?.UpdateProfileName(txtProfileName.Text);
            }

            // The variables are written on every OK, even when the boxes were read-only, so an
            // unlicensed user writes back the loaded values unchanged. The split threshold is
            // stored as the raw text typed.
            PMainForm.SetProfileVariable("p_report_branding_text", txtReportBrandingText.Text, true);
            PMainForm.SetProfileVariable("p_report_description", txtReportDescription.Text, true);
            // bool.ToString yields "True" or "False", which Load turns back into a bool with
            // ToBool.
            PMainForm.SetProfileVariable("p_report_show_user", checkBoxShowUserInReport.Checked.ToString(), true);
            PMainForm.SetProfileVariable("p_report_split_threshold", txtReportSplitThreshold.Text, true);
            PMainForm.SetProfileVariable("p_report_title", txtReportTitle.Text, true);

            Close();
        }

        private void ProfileSettings_Load(object sender, EventArgs e)
        {
            MouseWheel += ProfileSettings_MouseWheel;

            // Populate form

            var main = View?.GetPresenter();
            // Null when View is null, which leaves the path box empty.
            txtProfilePath.Text = main?.SelectedProfile;
            txtProfileName.Text = PMainForm.GetProfileDescription();
            // The title is editable only when the profile allows a description change and the
            // license is activated; either condition alone makes it read-only.
            txtProfileName.ReadOnly = !PMainForm.CanChangeProfileDescription() || !_engine.License.IsActivated;

            txtReportBrandingText.Text = PMainForm.GetProfileVariable<string>("p_report_branding_text", "");
            txtReportDescription.Text = PMainForm.GetProfileVariable<string>("p_report_description", "");
            checkBoxShowUserInReport.Checked = PMainForm.GetProfileVariable<string>("p_report_show_user", "false").ToBool();
            // When the variable is unset, the "" default replaces the designer's "3000", so the
            // box shows empty rather than 3000.
            txtReportSplitThreshold.Text = PMainForm.GetProfileVariable<string>("p_report_split_threshold", "");
            txtReportTitle.Text = PMainForm.GetProfileVariable<string>("p_report_title", "");

            txtReportBrandingText.ReadOnly = !_engine.License.IsActivated;
            txtReportDescription.ReadOnly = !_engine.License.IsActivated;
            txtReportSplitThreshold.ReadOnly = !_engine.License.IsActivated;
            txtReportTitle.ReadOnly = !_engine.License.IsActivated;
            // CheckBox has no ReadOnly, so Enabled is used to lock it the same way as the text
            // boxes.
            checkBoxShowUserInReport.Enabled = _engine.License.IsActivated;

            // Runs after populating, and overwrites the designer's fixed English texts.
            L10N();
        }


        private void ProfileSettings_MouseWheel(object sender, MouseEventArgs e)
        {
            // Returns unless Control is the only modifier held; Ctrl+Shift plus the wheel also
            // returns.
            if (ModifierKeys != Keys.Control) return;

            switch (e.Delta)
            {
            }
        }

        private void L10N()
        {
            // Each text is looked up by key, with the English text passed alongside as the
            // default.
            Text = _engine.Localization.GetWithDefault("i18n_lblprofilesettings", "Profile Settings");
            lblProfilePath.Text = _engine.Localization.GetWithDefault("i18n_dlg_profile_settings_profile_path", "Profile Path");
            lblProfileTitle.Text = _engine.Localization.GetWithDefault("i18n_dlg_profile_settings_profile_title", "Profile Title");
            lblReportBrandingText.Text = _engine.Localization.GetWithDefault("i18n_dlg_profile_settings_report_branding", "Report Branding Text");
            lblReportDescription.Text = _engine.Localization.GetWithDefault("i18n_dlg_profile_settings_report_description", "Report Description Text");
            lblReportTitle.Text = _engine.Localization.GetWithDefault("i18n_dlg_profile_settings_report_title", "Report Title Text");
            lblReportSplitThreshold.Text = _engine.Localization.GetWithDefault("i18n_dlg_profile_settings_report_split", "Report Split Threshold");
            lblShowUserName.Text = _engine.Localization.GetWithDefault("i18n_dlg_profile_settings_report_show_user", "Show User Name in Report");
            btnOK.Text = _engine.Localization.GetWithDefault("i18n_button_ok", "OK");
            btnCancel.Text = _engine.Localization.GetWithDefault("i18n_button_cancel", "Cancel");
        }

        /// <summary>
        /// components holds designer-created non-control components and is released only when
        /// disposing is true; base.Dispose handles the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds an eight-row, two-column table with labels in column 0 and editors in column 1.
        /// Rows 0, 1, 5 and 6 are fixed at 34 pixels; rows 2, 3, 4 and 7 each take 25 percent of
        /// what remains. Cancel carries DialogResult.Cancel and is the CancelButton, so Esc closes
        /// the form. OK carries no DialogResult and closes only through btnOK_Click.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ProfileSettings));
            tableLayoutPanel1 = new TableLayoutPanel();
            lblReportBrandingText = new Label();
            lblReportDescription = new Label();
            lblReportSplitThreshold = new Label();
            lblShowUserName = new Label();
            lblReportTitle = new Label();
            panel1 = new Panel();
            btnCancel = new Button();
            btnOK = new Button();
            checkBoxShowUserInReport = new CheckBox();
            txtReportSplitThreshold = new TextBox();
            txtReportTitle = new TextBox();
            txtReportDescription = new TextBox();
            txtReportBrandingText = new TextBox();
            lblProfilePath = new Label();
            lblProfileTitle = new Label();
            txtProfileName = new TextBox();
            txtProfilePath = new TextBox();
            tableLayoutPanel1.SuspendLayout();
            panel1.SuspendLayout();
            SuspendLayout();
            //
            // tableLayoutPanel1
            //
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(lblReportBrandingText, 0, 2);
            tableLayoutPanel1.Controls.Add(lblReportDescription, 0, 3);
            tableLayoutPanel1.Controls.Add(lblReportSplitThreshold, 0, 5);
            tableLayoutPanel1.Controls.Add(lblShowUserName, 0, 6);
            tableLayoutPanel1.Controls.Add(lblReportTitle, 0, 4);
            tableLayoutPanel1.Controls.Add(panel1, 1, 7);
            tableLayoutPanel1.Controls.Add(checkBoxShowUserInReport, 1, 6);
            tableLayoutPanel1.Controls.Add(txtReportSplitThreshold, 1, 5);
            tableLayoutPanel1.Controls.Add(txtReportTitle, 1, 4);
            tableLayoutPanel1.Controls.Add(txtReportDescription, 1, 3);
            tableLayoutPanel1.Controls.Add(txtReportBrandingText, 1, 2);
            tableLayoutPanel1.Controls.Add(lblProfilePath, 0, 0);
            tableLayoutPanel1.Controls.Add(lblProfileTitle, 0, 1);
            tableLayoutPanel1.Controls.Add(txtProfileName, 1, 1);
            tableLayoutPanel1.Controls.Add(txtProfilePath, 1, 0);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 8;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            tableLayoutPanel1.Size = new Size(631, 482);
            tableLayoutPanel1.TabIndex = 0;
            //
            // lblReportBrandingText
            //
            lblReportBrandingText.AutoSize = true;
            lblReportBrandingText.Dock = DockStyle.Fill;
            lblReportBrandingText.Location = new Point(3, 70);
            lblReportBrandingText.Margin = new Padding(3, 2, 3, 0);
            lblReportBrandingText.Name = "lblReportBrandingText";
            lblReportBrandingText.Padding = new Padding(8);
            lblReportBrandingText.Size = new Size(152, 84);
            lblReportBrandingText.TabIndex = 1;
            lblReportBrandingText.Text = "Report Branding Text";
            //
            // lblReportDescription
            //
            lblReportDescription.AutoSize = true;
            lblReportDescription.Dock = DockStyle.Fill;
            lblReportDescription.Location = new Point(3, 156);
            lblReportDescription.Margin = new Padding(3, 2, 3, 0);
            lblReportDescription.Name = "lblReportDescription";
            lblReportDescription.Padding = new Padding(8);
            lblReportDescription.Size = new Size(152, 84);
            lblReportDescription.TabIndex = 2;
            lblReportDescription.Text = "Report Description";
            //
            // lblReportSplitThreshold
            //
            lblReportSplitThreshold.AutoSize = true;
            lblReportSplitThreshold.Location = new Point(3, 334);
            lblReportSplitThreshold.Margin = new Padding(3, 8, 3, 0);
            lblReportSplitThreshold.Name = "lblReportSplitThreshold";
            lblReportSplitThreshold.Padding = new Padding(8, 0, 8, 8);
            lblReportSplitThreshold.Size = new Size(128, 21);
            lblReportSplitThreshold.TabIndex = 4;
            lblReportSplitThreshold.Text = "Report Split Threshold";
            //
            // lblShowUserName
            //
            lblShowUserName.AutoSize = true;
            lblShowUserName.Dock = DockStyle.Fill;
            lblShowUserName.Location = new Point(3, 368);
            lblShowUserName.Margin = new Padding(3, 8, 3, 0);
            lblShowUserName.Name = "lblShowUserName";
            lblShowUserName.Padding = new Padding(8, 0, 8, 8);
            lblShowUserName.Size = new Size(152, 26);
            lblShowUserName.TabIndex = 3;
            lblShowUserName.Text = "Show User Name in Report";
            //
            // lblReportTitle
            //
            lblReportTitle.AutoSize = true;
            lblReportTitle.Dock = DockStyle.Fill;
            lblReportTitle.Location = new Point(3, 242);
            lblReportTitle.Margin = new Padding(3, 2, 3, 0);
            lblReportTitle.Name = "lblReportTitle";
            lblReportTitle.Padding = new Padding(8);
            lblReportTitle.Size = new Size(152, 84);
            lblReportTitle.TabIndex = 5;
            lblReportTitle.Text = "Report Title";
            //
            // panel1
            //
            panel1.Controls.Add(btnCancel);
            panel1.Controls.Add(btnOK);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(161, 397);
            panel1.Name = "panel1";
            panel1.Size = new Size(467, 82);
            panel1.TabIndex = 6;
            //
            // btnCancel
            //
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(371, 46);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(90, 25);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            //
            // btnOK
            //
            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOK.Location = new Point(275, 46);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(90, 25);
            btnOK.TabIndex = 0;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += btnOK_Click;
            //
            // checkBoxShowUserInReport
            //
            checkBoxShowUserInReport.AutoSize = true;
            checkBoxShowUserInReport.Dock = DockStyle.Top;
            checkBoxShowUserInReport.Location = new Point(161, 368);
            checkBoxShowUserInReport.Margin = new Padding(3, 8, 3, 0);
            checkBoxShowUserInReport.Name = "checkBoxShowUserInReport";
            checkBoxShowUserInReport.Size = new Size(467, 14);
            checkBoxShowUserInReport.TabIndex = 7;
            checkBoxShowUserInReport.UseVisualStyleBackColor = true;
            //
            // txtReportSplitThreshold
            //
            txtReportSplitThreshold.Location = new Point(161, 330);
            txtReportSplitThreshold.Margin = new Padding(3, 4, 3, 4);
            txtReportSplitThreshold.Name = "txtReportSplitThreshold";
            txtReportSplitThreshold.Size = new Size(63, 20);
            txtReportSplitThreshold.TabIndex = 8;
            txtReportSplitThreshold.Text = "3000";
            txtReportSplitThreshold.TextAlign = HorizontalAlignment.Right;
            //
            // txtReportTitle
            //
            txtReportTitle.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtReportTitle.Location = new Point(161, 243);
            txtReportTitle.Margin = new Padding(3, 3, 8, 3);
            txtReportTitle.Multiline = true;
            txtReportTitle.Name = "txtReportTitle";
            txtReportTitle.ScrollBars = ScrollBars.Vertical;
            txtReportTitle.Size = new Size(462, 80);
            txtReportTitle.TabIndex = 8;
            //
            // txtReportDescription
            //
            txtReportDescription.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtReportDescription.Location = new Point(161, 157);
            txtReportDescription.Margin = new Padding(3, 3, 8, 3);
            txtReportDescription.Multiline = true;
            txtReportDescription.Name = "txtReportDescription";
            txtReportDescription.ScrollBars = ScrollBars.Vertical;
            txtReportDescription.Size = new Size(462, 80);
            txtReportDescription.TabIndex = 8;
            //
            // txtReportBrandingText
            //
            txtReportBrandingText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtReportBrandingText.Location = new Point(161, 71);
            txtReportBrandingText.Margin = new Padding(3, 3, 8, 3);
            txtReportBrandingText.Multiline = true;
            txtReportBrandingText.Name = "txtReportBrandingText";
            txtReportBrandingText.ScrollBars = ScrollBars.Vertical;
            txtReportBrandingText.Size = new Size(462, 80);
            txtReportBrandingText.TabIndex = 8;
            //
            // lblProfilePath
            //
            lblProfilePath.AutoSize = true;
            lblProfilePath.Location = new Point(3, 8);
            lblProfilePath.Margin = new Padding(3, 8, 3, 0);
            lblProfilePath.Name = "lblProfilePath";
            lblProfilePath.Padding = new Padding(8, 0, 8, 8);
            lblProfilePath.Size = new Size(80, 21);
            lblProfilePath.TabIndex = 10;
            lblProfilePath.Text = "Profile  Path";
            //
            // lblProfileTitle
            //
            lblProfileTitle.AutoSize = true;
            lblProfileTitle.Location = new Point(3, 42);
            lblProfileTitle.Margin = new Padding(3, 8, 3, 0);
            lblProfileTitle.Name = "lblProfileTitle";
            lblProfileTitle.Padding = new Padding(8, 0, 8, 8);
            lblProfileTitle.Size = new Size(78, 21);
            lblProfileTitle.TabIndex = 10;
            lblProfileTitle.Text = "Profile  Title";
            //
            // txtProfileName
            //
            txtProfileName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtProfileName.Location = new Point(161, 42);
            txtProfileName.Margin = new Padding(3, 8, 4, 4);
            txtProfileName.Name = "txtProfileName";
            txtProfileName.Size = new Size(466, 20);
            txtProfileName.TabIndex = 8;
            //
            // txtProfilePath
            //
            txtProfilePath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtProfilePath.Location = new Point(161, 8);
            txtProfilePath.Margin = new Padding(3, 8, 8, 4);
            txtProfilePath.Name = "txtProfilePath";
            txtProfilePath.ReadOnly = true;
            txtProfilePath.Size = new Size(462, 20);
            txtProfilePath.TabIndex = 8;
            //
            // ProfileSettings
            //
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(631, 482);
            Controls.Add(tableLayoutPanel1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(645, 420);
            Name = "ProfileSettings";
            Text = "Profile Settings";
            Load += ProfileSettings_Load;
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            panel1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
