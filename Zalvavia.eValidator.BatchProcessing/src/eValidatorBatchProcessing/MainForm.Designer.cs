namespace Zalvavia.eValidator.BatchProcessing
{
    using ComponentOwl.BetterListView;

    using Zalvavia.eValidator.BatchProcessing.UIControls;

    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private RibbonLib.Ribbon ribbon1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private ListViewJWD betterListView1;
        private BetterListViewColumnHeader betterListViewColumnHeader1;
        private BetterListViewColumnHeader betterListViewColumnHeader2;
        private BetterListViewColumnHeader betterListViewColumnHeader3;
        private BetterListViewColumnHeader betterListViewColumnHeader4;
        private BetterListViewColumnHeader betterListViewColumnHeader5;
        private BetterListViewColumnHeader betterListViewColumnHeader6;
        private System.Windows.Forms.Timer timer1;
        private BetterListViewColumnHeader betterListViewColumnHeader7;
        private BetterListViewColumnHeader betterListViewColumnHeader8;
        private BetterListViewColumnHeader betterListViewColumnHeader9;
        private BetterListViewColumnHeader betterListViewColumnHeader10;
        private BetterListViewColumnHeader betterListViewColumnHeader11;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;

        public bool IsWait;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.ribbon1 = new RibbonLib.Ribbon();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.betterListView1 = new ListViewJWD();
            this.betterListViewColumnHeader1 = new ComponentOwl.BetterListView.BetterListViewColumnHeader();
            this.betterListViewColumnHeader2 = new ComponentOwl.BetterListView.BetterListViewColumnHeader();
            this.betterListViewColumnHeader3 = new ComponentOwl.BetterListView.BetterListViewColumnHeader();
            this.betterListViewColumnHeader4 = new ComponentOwl.BetterListView.BetterListViewColumnHeader();
            this.betterListViewColumnHeader5 = new ComponentOwl.BetterListView.BetterListViewColumnHeader();
            this.betterListViewColumnHeader6 = new ComponentOwl.BetterListView.BetterListViewColumnHeader();
            this.betterListViewColumnHeader7 = new ComponentOwl.BetterListView.BetterListViewColumnHeader();
            this.betterListViewColumnHeader8 = new ComponentOwl.BetterListView.BetterListViewColumnHeader();
            this.betterListViewColumnHeader9 = new ComponentOwl.BetterListView.BetterListViewColumnHeader();
            this.betterListViewColumnHeader10 = new ComponentOwl.BetterListView.BetterListViewColumnHeader();
            this.betterListViewColumnHeader11 = new ComponentOwl.BetterListView.BetterListViewColumnHeader();
            this.statusStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.betterListView1)).BeginInit();
            this.SuspendLayout();
            // 
            // ribbon1
            // 
            this.ribbon1.Location = new System.Drawing.Point(0, 0);
            this.ribbon1.Minimized = false;
            this.ribbon1.Name = "ribbon1";
            this.ribbon1.ResourceName = "eValidatorBatchProcessing.ViewsPresenters.MainForm.RibbonMarkup.ribbon";
            this.ribbon1.ShortcutTableResourceName = null;
            this.ribbon1.Size = new System.Drawing.Size(1008, 81);
            this.ribbon1.TabIndex = 0;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 689);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1008, 22);
            this.statusStrip1.TabIndex = 1;
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.betterListView1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 81);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1008, 608);
            this.panel1.TabIndex = 3;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
            // 
            // betterListView1
            // 
            this.betterListView1.CheckBoxes = ComponentOwl.BetterListView.BetterListViewCheckBoxes.Modern;
            this.betterListView1.Columns.Add(this.betterListViewColumnHeader1);
            this.betterListView1.Columns.Add(this.betterListViewColumnHeader2);
            this.betterListView1.Columns.Add(this.betterListViewColumnHeader3);
            this.betterListView1.Columns.Add(this.betterListViewColumnHeader4);
            this.betterListView1.Columns.Add(this.betterListViewColumnHeader5);
            this.betterListView1.Columns.Add(this.betterListViewColumnHeader6);
            this.betterListView1.Columns.Add(this.betterListViewColumnHeader7);
            this.betterListView1.Columns.Add(this.betterListViewColumnHeader8);
            this.betterListView1.Columns.Add(this.betterListViewColumnHeader9);
            this.betterListView1.Columns.Add(this.betterListViewColumnHeader10);
            this.betterListView1.Columns.Add(this.betterListViewColumnHeader11);
            this.betterListView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.betterListView1.GridLines = ((ComponentOwl.BetterListView.BetterListViewGridLines)((ComponentOwl.BetterListView.BetterListViewGridLines.Horizontal | ComponentOwl.BetterListView.BetterListViewGridLines.Vertical)));
            this.betterListView1.HideSelectionMode = ComponentOwl.BetterListView.BetterListViewHideSelectionMode.Full;
            this.betterListView1.Location = new System.Drawing.Point(0, 0);
            this.betterListView1.Name = "betterListView1";
            this.betterListView1.Size = new System.Drawing.Size(1008, 608);
            this.betterListView1.TabIndex = 2;
            this.betterListView1.ItemChecked += new ComponentOwl.BetterListView.BetterListViewItemCheckedEventHandler(this.betterListView1_ItemChecked);
            this.betterListView1.ItemSelectionChanged += new ComponentOwl.BetterListView.BetterListViewItemSelectionChangedEventHandler(this.betterListView1_ItemSelectionChanged);
            this.betterListView1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.betterListView1_KeyUp);
            this.betterListView1.Resize += new System.EventHandler(this.betterListView1_Resize);
            // 
            // betterListViewColumnHeader1
            // 
            this.betterListViewColumnHeader1.Name = "betterListViewColumnHeader1";
            this.betterListViewColumnHeader1.Text = "betterListViewColumnHeader1";
            this.betterListViewColumnHeader1.Width = 50;
            // 
            // betterListViewColumnHeader2
            // 
            this.betterListViewColumnHeader2.Name = "betterListViewColumnHeader2";
            this.betterListViewColumnHeader2.Text = "betterListViewColumnHeader2";
            this.betterListViewColumnHeader2.Width = 80;
            // 
            // betterListViewColumnHeader3
            // 
            this.betterListViewColumnHeader3.Name = "betterListViewColumnHeader3";
            this.betterListViewColumnHeader3.Text = "betterListViewColumnHeader3";
            this.betterListViewColumnHeader3.Width = 200;
            // 
            // betterListViewColumnHeader4
            // 
            this.betterListViewColumnHeader4.Name = "betterListViewColumnHeader4";
            this.betterListViewColumnHeader4.Text = "betterListViewColumnHeader4";
            this.betterListViewColumnHeader4.Width = 100;
            // 
            // betterListViewColumnHeader5
            // 
            this.betterListViewColumnHeader5.Name = "betterListViewColumnHeader5";
            this.betterListViewColumnHeader5.Text = "betterListViewColumnHeader5";
            this.betterListViewColumnHeader5.Width = 200;
            // 
            // betterListViewColumnHeader6
            // 
            this.betterListViewColumnHeader6.Name = "betterListViewColumnHeader6";
            this.betterListViewColumnHeader6.Text = "betterListViewColumnHeader6";
            this.betterListViewColumnHeader6.Width = 150;
            // 
            // betterListViewColumnHeader7
            // 
            this.betterListViewColumnHeader7.Name = "betterListViewColumnHeader7";
            // 
            // betterListViewColumnHeader8
            // 
            this.betterListViewColumnHeader8.Name = "betterListViewColumnHeader8";
            // 
            // betterListViewColumnHeader9
            // 
            this.betterListViewColumnHeader9.Name = "betterListViewColumnHeader9";
            // 
            // betterListViewColumnHeader10
            // 
            this.betterListViewColumnHeader10.Name = "betterListViewColumnHeader10";
            // 
            // betterListViewColumnHeader11
            // 
            this.betterListViewColumnHeader11.Name = "betterListViewColumnHeader11";
            // 
            // MainForm
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 711);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.ribbon1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.MainForm_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.MainForm_DragEnter);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyUp);
            this.Layout += new System.Windows.Forms.LayoutEventHandler(this.MainForm_Layout);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.betterListView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
