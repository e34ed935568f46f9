/*
 * Shows a small wait dialog that displays either a progress bar or a plain label, with text the
 * caller updates through SetText and SetProgress. Callers set ShowProgress and ShowCancelButton
 * before the form loads, because Wait_Load reads them once to choose which controls to show.
 * Cancellation is reported through the static IsCancel flag, which the cancel button sets and the
 * caller polls. On load the dialog centres itself over Owner, so Owner must be set before it is
 * shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalvavia.Workflow.Engine;

namespace Zalvavia.eValidator.SharedLib
{
    public class Wait : Form
    {
        public bool ShowProgress;
        public bool ShowCancelButton;

        /// <summary>
        /// Static, so it is shared by every Wait instance; only the engine constructor resets it to
        /// false.
        /// </summary>
        public static bool IsCancel;
        private readonly IEngineContainer? _engine;

        private IContainer components = null;
        private ProgressBar progressBar1;
        private Label lbl2;
        private Label lblText;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;
        private Button btnCancel;

        public Wait(IEngineContainer engine)
        {
            _engine=engine;
            InitializeComponent();
            IsCancel=false;
        }

        public Wait()
        {
            InitializeComponent();

        }

        public void SetText(string text)
        {
            lblText.Text=text;
        }

        /// <summary>
        /// A max of -1 keeps the current maximum; current is clamped to it, e.g. maximum 10 and
        /// current 12 show 10. DoEvents lets the bar and label repaint while the caller keeps the
        /// UI thread busy.
        /// </summary>
        public void SetProgress(int max,int current,string text=null)
        {

            if (max!=-1) // set max
            {
                if (!progressBar1.Maximum.Equals(max))
                {
                    progressBar1.Maximum=max;
                }
            }
            if (current>progressBar1.Maximum)
            {
                current=progressBar1.Maximum;
            }
            progressBar1.Value=current;
            if (text != null)
            {
                SetText(text);
            }
            Application.DoEvents();
            
        }

        private void Wait_Load(object sender, EventArgs e)
        {
            ClientSize=Size;
            var screen = Screen.FromPoint(Cursor.Position);
            Location=Owner.Bounds.Location;
            Left=Owner.Bounds.Left+Owner.Bounds.Width/2-Width/2;
            Top=Owner.Bounds.Top+Owner.Bounds.Height/2-Height/2;

            progressBar1.Visible=ShowProgress;
            lbl2.Visible=!ShowProgress;
            btnCancel.Visible=ShowProgress&&ShowCancelButton;
            if (!btnCancel.Visible)
            {
                // Removes the space of the hidden button row.
                Height-=40;
            }
            L10N();
        }

        private void L10N()
        {
            Text= _engine?.Localization.GetWithDefault("i18n_please_wait","Please Wait");
            btnCancel.Text=_engine?.Localization.GetWithDefault("i18n_button_cancel","Cancel");
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Set before Close so a caller polling the flag sees the cancel.
            IsCancel=true;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays the controls out in four rows: a label, the text, the progress bar and a fixed
        /// 37-pixel row for the cancel button.
        /// </summary>
        private void InitializeComponent()
        {
            progressBar1 = new ProgressBar();
            lbl2 = new Label();
            lblText = new Label();
            tableLayoutPanel1 = new TableLayoutPanel();
            panel1 = new Panel();
            btnCancel = new Button();
            tableLayoutPanel1.SuspendLayout();
            panel1.SuspendLayout();
            SuspendLayout();
            // progressBar1
            progressBar1.Dock = DockStyle.Top;
            progressBar1.Location = new Point(7, 66);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new Size(259, 23);
            progressBar1.TabIndex = 0;
            // lbl2
            lbl2.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lbl2.Location = new Point(7, 0);
            lbl2.Name = "lbl2";
            lbl2.Size = new Size(244, 18);
            lbl2.TabIndex = 2;
            lbl2.TextAlign = ContentAlignment.MiddleCenter;
            // lblText
            lblText.Dock = DockStyle.Fill;
            lblText.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblText.Location = new Point(7, 23);
            lblText.Name = "lblText";
            lblText.Size = new Size(259, 40);
            lblText.TabIndex = 1;
            lblText.TextAlign = ContentAlignment.MiddleCenter;
            // tableLayoutPanel1
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(lbl2, 0, 0);
            tableLayoutPanel1.Controls.Add(lblText, 0, 1);
            tableLayoutPanel1.Controls.Add(progressBar1, 0, 2);
            tableLayoutPanel1.Controls.Add(panel1, 0, 3);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.Padding = new Padding(4, 0, 4, 0);
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 35F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 45F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 37F));
            tableLayoutPanel1.Size = new Size(273, 152);
            tableLayoutPanel1.TabIndex = 3;
            // panel1
            panel1.Controls.Add(btnCancel);
            panel1.Dock = DockStyle.Top;
            panel1.Location = new Point(7, 117);
            panel1.Name = "panel1";
            panel1.Size = new Size(259, 32);
            panel1.TabIndex = 3;
            // btnCancel
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(84, 0);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(89, 29);
            btnCancel.TabIndex = 0;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // Wait
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(273, 152);
            ControlBox = false;
            Controls.Add(tableLayoutPanel1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Name = "Wait";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Please wait ...";
            Load += Wait_Load;
            tableLayoutPanel1.ResumeLayout(false);
            panel1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
