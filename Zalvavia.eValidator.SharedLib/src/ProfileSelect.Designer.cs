namespace Zalvavia.eValidator.SharedLib
{
    partial class ProfileSelect
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfileSelect));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.linkChangeLicense = new System.Windows.Forms.LinkLabel();
            this.linkCustomProfiles = new System.Windows.Forms.LinkLabel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.treeViewProfileBrowser = new Zalvavia.eValidator.SharedLib.CustomControls.ProfileBrowserTreeView();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.treeViewProfileBrowser, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 75F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(560, 541);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.linkChangeLicense);
            this.panel1.Controls.Add(this.linkCustomProfiles);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.btnOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 469);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(554, 69);
            this.panel1.TabIndex = 0;
            // 
            // linkChangeLicense
            // 
            this.linkChangeLicense.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.linkChangeLicense.AutoSize = true;
            this.linkChangeLicense.Location = new System.Drawing.Point(9, 16);
            this.linkChangeLicense.Name = "linkChangeLicense";
            this.linkChangeLicense.Size = new System.Drawing.Size(96, 13);
            this.linkChangeLicense.TabIndex = 3;
            this.linkChangeLicense.TabStop = true;
            this.linkChangeLicense.Text = "Change License ...";
            this.linkChangeLicense.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkChangeLicense_LinkClicked);
            // 
            // linkCustomProfiles
            // 
            this.linkCustomProfiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.linkCustomProfiles.AutoSize = true;
            this.linkCustomProfiles.Location = new System.Drawing.Point(9, 42);
            this.linkCustomProfiles.Name = "linkCustomProfiles";
            this.linkCustomProfiles.Size = new System.Drawing.Size(91, 13);
            this.linkCustomProfiles.TabIndex = 2;
            this.linkCustomProfiles.TabStop = true;
            this.linkCustomProfiles.Text = "Custom Profiles ...";
            this.linkCustomProfiles.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkCustomProfiles_LinkClicked);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(454, 37);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(91, 25);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(363, 37);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(85, 25);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // treeViewProfileBrowser
            // 
            this.treeViewProfileBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewProfileBrowser.Location = new System.Drawing.Point(3, 3);
            this.treeViewProfileBrowser.Name = "treeViewProfileBrowser";
            this.treeViewProfileBrowser.Size = new System.Drawing.Size(554, 460);
            this.treeViewProfileBrowser.TabIndex = 1;
            this.treeViewProfileBrowser.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.listViewProfileBrowser_ItemSelectionChanged);
            this.treeViewProfileBrowser.DoubleClick += new System.EventHandler(this.listViewProfileBrowser_DoubleClick);
            this.treeViewProfileBrowser.ShowLines = false;
            this.treeViewProfileBrowser.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this.treeViewProfileBrowser.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.TreeViewProfileBrowserDrawNode);
            this.treeViewProfileBrowser.FullRowSelect = true;
            this.treeViewProfileBrowser.HotTracking = true;
            this.treeViewProfileBrowser.ItemHeight = 40;
            this.treeViewProfileBrowser.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeViewProfileBrowser.HideSelection = false;
            this.treeViewProfileBrowser.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeViewProfileBrowser_SelectNode);
            this.treeViewProfileBrowser.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeViewProfileBrowser_SelectNode);
            // 
            // ProfileSelect
            // 
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ProfileSelect_FormClosing);
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(560, 541);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(380, 600);
            this.Name = "ProfileSelect";
            this.Text = "Select Profile";
            this.Load += new System.EventHandler(this.ProfileSelect_Load);
            this.Shown += new System.EventHandler(this.ProfileSelect_Shown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ProfileSelect_KeyUp);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.TreeView treeViewProfileBrowser;
        private System.Windows.Forms.LinkLabel linkCustomProfiles;
        private System.Windows.Forms.LinkLabel linkChangeLicense;
    }
}
