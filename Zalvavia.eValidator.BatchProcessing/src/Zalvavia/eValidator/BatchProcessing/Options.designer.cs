#define DefaultMaxParallel
namespace Zalvavia.eValidator.BatchProcessing
{
    partial class Options
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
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
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Options));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblOfflineValidation = new System.Windows.Forms.Label();
            this.lblAlternativeSequencePath2 = new System.Windows.Forms.Label();
            this.lblApplyBaseline = new System.Windows.Forms.Label();
            this.checkBoxBaseline = new System.Windows.Forms.CheckBox();
            this.lblTimestampReportFolder = new System.Windows.Forms.Label();
            this.checkBoxTimestampSubfolder = new System.Windows.Forms.CheckBox();
            this.lblAddXmlReports = new System.Windows.Forms.Label();
            this.checkBoxKeepXmlReports = new System.Windows.Forms.CheckBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.txtAltSequenceFolder = new System.Windows.Forms.TextBox();
            this.btnSelectAltRoot = new System.Windows.Forms.Button();
            this.checkBoxOfflineValidation = new System.Windows.Forms.CheckBox();
            this.lblUseEmbededSubreports = new System.Windows.Forms.Label();
            this.checkBoxUseEmbededSubreports = new System.Windows.Forms.CheckBox();
            this.lblMaxParallel = new System.Windows.Forms.Label();
            this.txtMaxParallel = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnWebProxy = new System.Windows.Forms.Button();
            this.lblAddPDFReport = new System.Windows.Forms.Label();
            this.checkBoxAddPDFReport = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lblAlternativeSequencePath2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblApplyBaseline, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxBaseline, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblTimestampReportFolder, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxTimestampSubfolder, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblAddXmlReports, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxKeepXmlReports, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.txtMaxParallel, 1, 7);
            this.tableLayoutPanel1.Controls.Add(this.lblMaxParallel, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.lblOfflineValidation, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxOfflineValidation, 1, 6);
            this.tableLayoutPanel1.Controls.Add(this.lblUseEmbededSubreports, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxUseEmbededSubreports, 1, 8);
            this.tableLayoutPanel1.Controls.Add(this.lblAddPDFReport, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxAddPDFReport, 1, 5);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 9;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 8F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 46F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 17F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(591, 362);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // lblOfflineValidation
            // 
            this.lblOfflineValidation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblOfflineValidation.AutoSize = true;
            this.lblOfflineValidation.Location = new System.Drawing.Point(91, 256);
            this.lblOfflineValidation.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblOfflineValidation.Name = "lblOfflineValidation";
            this.lblOfflineValidation.Padding = new System.Windows.Forms.Padding(8);
            this.lblOfflineValidation.Size = new System.Drawing.Size(123, 29);
            this.lblOfflineValidation.TabIndex = 9;
            this.lblOfflineValidation.Text = "Run Validation offline";
            // 
            // lblAlternativeSequencePath2
            // 
            this.lblAlternativeSequencePath2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAlternativeSequencePath2.AutoSize = true;
            this.lblAlternativeSequencePath2.Location = new System.Drawing.Point(49, 10);
            this.lblAlternativeSequencePath2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 0);
            this.lblAlternativeSequencePath2.Name = "lblAlternativeSequencePath2";
            this.lblAlternativeSequencePath2.Padding = new System.Windows.Forms.Padding(8);
            this.lblAlternativeSequencePath2.Size = new System.Drawing.Size(165, 29);
            this.lblAlternativeSequencePath2.TabIndex = 3;
            this.lblAlternativeSequencePath2.Text = "Previous Sequences Location";
            // 
            // lblApplyBaseline
            // 
            this.lblApplyBaseline.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblApplyBaseline.AutoSize = true;
            this.lblApplyBaseline.Location = new System.Drawing.Point(62, 56);
            this.lblApplyBaseline.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblApplyBaseline.Name = "lblApplyBaseline";
            this.lblApplyBaseline.Padding = new System.Windows.Forms.Padding(8);
            this.lblApplyBaseline.Size = new System.Drawing.Size(152, 29);
            this.lblApplyBaseline.TabIndex = 3;
            this.lblApplyBaseline.Text = "Apply Baseline Optimization";
            // 
            // checkBoxBaseline
            // 
            this.checkBoxBaseline.AutoSize = true;
            this.checkBoxBaseline.Location = new System.Drawing.Point(220, 56);
            this.checkBoxBaseline.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.checkBoxBaseline.Name = "checkBoxBaseline";
            this.checkBoxBaseline.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.checkBoxBaseline.Size = new System.Drawing.Size(15, 24);
            this.checkBoxBaseline.TabIndex = 6;
            this.checkBoxBaseline.UseVisualStyleBackColor = true;
            this.checkBoxBaseline.CheckedChanged += new System.EventHandler(this.checkBoxBaseline_CheckedChanged);
            // 
            // lblTimestampReportFolder
            // 
            this.lblTimestampReportFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTimestampReportFolder.AutoSize = true;
            this.lblTimestampReportFolder.Location = new System.Drawing.Point(3, 96);
            this.lblTimestampReportFolder.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblTimestampReportFolder.Name = "lblTimestampReportFolder";
            this.lblTimestampReportFolder.Padding = new System.Windows.Forms.Padding(8);
            this.lblTimestampReportFolder.Size = new System.Drawing.Size(211, 29);
            this.lblTimestampReportFolder.TabIndex = 3;
            this.lblTimestampReportFolder.Text = "Create Timestamp Subfolder for Reports";
            // 
            // checkBoxTimestampSubfolder
            // 
            this.checkBoxTimestampSubfolder.AutoSize = true;
            this.checkBoxTimestampSubfolder.Location = new System.Drawing.Point(220, 96);
            this.checkBoxTimestampSubfolder.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.checkBoxTimestampSubfolder.Name = "checkBoxTimestampSubfolder";
            this.checkBoxTimestampSubfolder.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.checkBoxTimestampSubfolder.Size = new System.Drawing.Size(15, 24);
            this.checkBoxTimestampSubfolder.TabIndex = 6;
            this.checkBoxTimestampSubfolder.UseVisualStyleBackColor = true;
            this.checkBoxTimestampSubfolder.CheckedChanged += new System.EventHandler(this.checkBoxTimestampSubfolder_CheckedChanged);
            // 
            // lblAddXmlReports
            // 
            this.lblAddXmlReports.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAddXmlReports.AutoSize = true;
            this.lblAddXmlReports.Location = new System.Drawing.Point(88, 176);
            this.lblAddXmlReports.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblAddXmlReports.Name = "lblAddXmlReports";
            this.lblAddXmlReports.Padding = new System.Windows.Forms.Padding(8);
            this.lblAddXmlReports.Size = new System.Drawing.Size(126, 29);
            this.lblAddXmlReports.TabIndex = 3;
            this.lblAddXmlReports.Text = "Add XML Report Files";
            // 
            // checkBoxKeepXmlReports
            // 
            this.checkBoxKeepXmlReports.AutoSize = true;
            this.checkBoxKeepXmlReports.Location = new System.Drawing.Point(220, 176);
            this.checkBoxKeepXmlReports.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.checkBoxKeepXmlReports.Name = "checkBoxKeepXmlReports";
            this.checkBoxKeepXmlReports.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.checkBoxKeepXmlReports.Size = new System.Drawing.Size(15, 24);
            this.checkBoxKeepXmlReports.TabIndex = 6;
            this.checkBoxKeepXmlReports.UseVisualStyleBackColor = true;
            this.checkBoxKeepXmlReports.CheckedChanged += new System.EventHandler(this.checkBoxKeepXmlReports_CheckedChanged);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.txtAltSequenceFolder);
            this.panel2.Controls.Add(this.btnSelectAltRoot);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(220, 11);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(368, 34);
            this.panel2.TabIndex = 8;
            // 
            // txtAltSequenceFolder
            // 
            this.txtAltSequenceFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtAltSequenceFolder.Location = new System.Drawing.Point(0, 5);
            this.txtAltSequenceFolder.Margin = new System.Windows.Forms.Padding(3, 12, 3, 12);
            this.txtAltSequenceFolder.Name = "txtAltSequenceFolder";
            this.txtAltSequenceFolder.Size = new System.Drawing.Size(322, 20);
            this.txtAltSequenceFolder.TabIndex = 1;
            // 
            // btnSelectAltRoot
            // 
            this.btnSelectAltRoot.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSelectAltRoot.Location = new System.Drawing.Point(328, 3);
            this.btnSelectAltRoot.Margin = new System.Windows.Forms.Padding(3, 8, 3, 8);
            this.btnSelectAltRoot.Name = "btnSelectAltRoot";
            this.btnSelectAltRoot.Size = new System.Drawing.Size(37, 24);
            this.btnSelectAltRoot.TabIndex = 5;
            this.btnSelectAltRoot.Text = "...";
            this.btnSelectAltRoot.UseVisualStyleBackColor = true;
            this.btnSelectAltRoot.Click += new System.EventHandler(this.btnSelectAltRoot_Click);
            // 
            // checkBoxOfflineValidation
            // 
            this.checkBoxOfflineValidation.AutoSize = true;
            this.checkBoxOfflineValidation.Location = new System.Drawing.Point(220, 256);
            this.checkBoxOfflineValidation.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.checkBoxOfflineValidation.Name = "checkBoxOfflineValidation";
            this.checkBoxOfflineValidation.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.checkBoxOfflineValidation.Size = new System.Drawing.Size(15, 24);
            this.checkBoxOfflineValidation.TabIndex = 10;
            this.checkBoxOfflineValidation.UseVisualStyleBackColor = true;
            // 
            // lblUseEmbededSubreports
            // 
            this.lblUseEmbededSubreports.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblUseEmbededSubreports.AutoSize = true;
            this.lblUseEmbededSubreports.Location = new System.Drawing.Point(38, 342);
            this.lblUseEmbededSubreports.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblUseEmbededSubreports.Name = "lblUseEmbededSubreports";
            this.lblUseEmbededSubreports.Padding = new System.Windows.Forms.Padding(8);
            this.lblUseEmbededSubreports.Size = new System.Drawing.Size(176, 29);
            this.lblUseEmbededSubreports.TabIndex = 12;
            this.lblUseEmbededSubreports.Text = "Embed subreports in report";
            // 
            // checkBoxUseEmbededSubreports
            // 
            this.checkBoxUseEmbededSubreports.AutoSize = true;
            this.checkBoxUseEmbededSubreports.Location = new System.Drawing.Point(220, 342);
            this.checkBoxUseEmbededSubreports.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.checkBoxUseEmbededSubreports.Name = "checkBoxUseEmbededSubreports";
            this.checkBoxUseEmbededSubreports.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.checkBoxUseEmbededSubreports.Size = new System.Drawing.Size(15, 24);
            this.checkBoxUseEmbededSubreports.TabIndex = 13;
            this.checkBoxUseEmbededSubreports.UseVisualStyleBackColor = true;
            // 
            // lblMaxParallel
            // 
            this.lblMaxParallel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMaxParallel.AutoSize = true;
            this.lblMaxParallel.Location = new System.Drawing.Point(25, 302);
            this.lblMaxParallel.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblMaxParallel.Name = "lblMaxParallel";
            this.lblMaxParallel.Padding = new System.Windows.Forms.Padding(8);
            this.lblMaxParallel.Size = new System.Drawing.Size(189, 29);
            this.lblMaxParallel.TabIndex = 9;
            this.lblMaxParallel.Text = "Max. number of  parallel Validations";
            // 
            // txtMaxParallel
            // 
            this.txtMaxParallel.Location = new System.Drawing.Point(220, 309);
            this.txtMaxParallel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 3);
            this.txtMaxParallel.Name = "txtMaxParallel";
            this.txtMaxParallel.Size = new System.Drawing.Size(25, 20);
            this.txtMaxParallel.TabIndex = 11;
#if DefaultMaxParallel
            this.txtMaxParallel.Text = "1";
#endif
            this.txtMaxParallel.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(493, 396);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(8, 3, 3, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(92, 25);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(396, 396);
            this.btnOK.Margin = new System.Windows.Forms.Padding(8);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(89, 25);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnWebProxy
            // 
            this.btnWebProxy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnWebProxy.Location = new System.Drawing.Point(12, 396);
            this.btnWebProxy.Name = "btnWebProxy";
            this.btnWebProxy.Size = new System.Drawing.Size(89, 25);
            this.btnWebProxy.TabIndex = 5;
            this.btnWebProxy.Text = "Web Proxy ...";
            this.btnWebProxy.UseVisualStyleBackColor = true;
            this.btnWebProxy.Click += new System.EventHandler(this.btnWebProxy_Click);
            // 
            // lblAddPDFReport
            // 
            this.lblAddPDFReport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAddPDFReport.AutoSize = true;
            this.lblAddPDFReport.Location = new System.Drawing.Point(113, 216);
            this.lblAddPDFReport.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblAddPDFReport.Name = "lblAddPDFReport";
            this.lblAddPDFReport.Padding = new System.Windows.Forms.Padding(8);
            this.lblAddPDFReport.Size = new System.Drawing.Size(101, 29);
            this.lblAddPDFReport.TabIndex = 3;
            this.lblAddPDFReport.Text = "Add PDF Report";
            // 
            // checkBoxAddPDFReport
            // 
            this.checkBoxAddPDFReport.AutoSize = true;
            this.checkBoxAddPDFReport.Location = new System.Drawing.Point(220, 216);
            this.checkBoxAddPDFReport.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.checkBoxAddPDFReport.Name = "checkBoxAddPDFReport";
            this.checkBoxAddPDFReport.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.checkBoxAddPDFReport.Size = new System.Drawing.Size(15, 24);
            this.checkBoxAddPDFReport.TabIndex = 6;
            this.checkBoxAddPDFReport.UseVisualStyleBackColor = true;
            // 
            // Options
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(591, 433);
            this.Controls.Add(this.btnWebProxy);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(587, 360);
            this.Name = "Options";
            this.Text = "Options";
            this.Load += new System.EventHandler(this.Options_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label lblAlternativeSequencePath2;
        private System.Windows.Forms.TextBox txtAltSequenceFolder;
        private System.Windows.Forms.Button btnSelectAltRoot;
        private System.Windows.Forms.Label lblApplyBaseline;
        private System.Windows.Forms.CheckBox checkBoxBaseline;
        private System.Windows.Forms.Label lblTimestampReportFolder;
        private System.Windows.Forms.CheckBox checkBoxTimestampSubfolder;
        private System.Windows.Forms.CheckBox checkBoxKeepXmlReports;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;

        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label lblAddXmlReports;
        private System.Windows.Forms.CheckBox checkBoxOfflineValidation;
        private System.Windows.Forms.Label lblOfflineValidation;
        private System.Windows.Forms.Button btnWebProxy;
        private System.Windows.Forms.Label lblMaxParallel;
        private System.Windows.Forms.TextBox txtMaxParallel;
        private System.Windows.Forms.Label lblAddPDFReport;
        private System.Windows.Forms.CheckBox checkBoxAddPDFReport;
        private System.Windows.Forms.Label lblUseEmbededSubreports;
        private System.Windows.Forms.CheckBox checkBoxUseEmbededSubreports;
    }
}
