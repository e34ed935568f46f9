/*
 * Shows one rule's text and its comment in a dialog. The caller sets RuleText and RuleComment
 * before showing it. On Load both go into one label separated by a blank line, then the title and
 * button are localized. The close button is both AcceptButton and CancelButton and carries
 * DialogResult.Cancel, so Enter, Esc or a click closes the form without a click handler.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalvavia.Workflow.Engine;

namespace Zalvavia.eValidator.Workstation
{
    public class RuleHelp : Form
    {
        public IMainForm View;
        public string RuleText;
        public string RuleComment;

        private readonly IEngineContainer _engine;

        private IContainer components;
        private Button btnClose;
        private Label lblText;

        public RuleHelp(IEngineContainer engine)
        {
            _engine = engine;
            InitializeComponent();
        }

        private void RuleHelp_Load(object sender, EventArgs e)
        {
            MouseWheel += RuleHelp_MouseWheel;

            // RuleText must be non-null here. The comparison is ordinal, so a comment that differs
            // only in case is still shown.
            if (RuleText.Equals(RuleComment))
            {
                RuleComment = "";
            }

            // With RuleText "A" and RuleComment "A", the comment is cleared first, giving "A"
            // followed by two line breaks and nothing after them.
            lblText.Text = RuleText + Environment.NewLine + Environment.NewLine + RuleComment;
            L10N();
        }

        private void RuleHelp_MouseWheel(object sender, MouseEventArgs e)
        {
            // Returns unless Control alone is held during the wheel movement.
            if (ModifierKeys != Keys.Control) return;

            switch (e.Delta)
            {
            }
        }

        private void L10N()
        {
            Text = _engine.Localization.GetWithDefault("i18n_lblruledescription", "Rule Description");
            btnClose.Text = _engine.Localization.GetWithDefault("i18n_licdlg_btn_close", "Close");
        }

        /// <summary>
        /// components is disposed only on an explicit dispose; base.Dispose then releases the
        /// button and label.
        /// </summary>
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RuleHelp));
            btnClose = new Button();
            lblText = new Label();
            SuspendLayout();
            //
            // btnClose
            //
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.Location = new Point(406, 242);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(75, 23);
            btnClose.TabIndex = 0;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            //
            // lblText
            //
            lblText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lblText.Location = new Point(13, 13);
            lblText.Name = "lblText";
            lblText.Size = new Size(468, 213);
            lblText.TabIndex = 1;
            //
            // RuleHelp
            //
            AcceptButton = btnClose;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnClose;
            ClientSize = new Size(493, 277);
            Controls.Add(lblText);
            Controls.Add(btnClose);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "RuleHelp";
            Text = "RuleHelp";
            Load += RuleHelp_Load;
            ResumeLayout(false);
        }
    }
}
