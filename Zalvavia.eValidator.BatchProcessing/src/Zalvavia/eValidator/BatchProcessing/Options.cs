#define DefaultMaxParallel

using Zalvavia.eValidator.SharedLib;
using Zalvavia.eValidator.SharedLib.Utilities;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Zalvavia.eValidator.BatchProcessing
{
    public partial class Options : Form
    {
        public IMainForm? View;

        private readonly IEngineContainer _engine;

        private readonly ILogger _logger;

        private readonly IUtility _utility;

        public Options(IEngineContainer engine, ILogger logger, IUtility utility)
        {
            _engine = engine;
            _logger = logger;
            _utility = utility;

            InitializeComponent();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!int.TryParse(txtMaxParallel.Text, out int maxParallel) || maxParallel < 1)
            {
                View?.ShowMessage(_engine.Localization.GetWithDefault("i18n_batch_max_parallel_must_be_positive", "The maximum number of parallel validations must be greater than 0"), MessageBoxIcon.Error);
                txtMaxParallel.Focus();
                return;
            }

            _utility.Configuration.AltRootFolder = txtAltSequenceFolder.Text;
            _utility.Configuration.UseBaselineOptimization = checkBoxBaseline.Checked;
            _utility.Configuration.CreateDateTimeFolder = checkBoxTimestampSubfolder.Checked;
            _utility.Configuration.KeepXmlReports = checkBoxKeepXmlReports.Checked;
            _utility.Configuration.GeneratePdfReport = checkBoxAddPDFReport.Checked;
            _utility.Configuration.OfflineValidation = checkBoxOfflineValidation.Checked;
            _engine.Configuration.OfflineValidation = _utility.Configuration.OfflineValidation;
            _utility.Configuration.MaxParallel = maxParallel;
            _utility.Configuration.UseNewReporting = checkBoxUseEmbededSubreports.Checked;

            _utility.CustomSettings?.Remove("r_use_new_reporting");

            Close();
        }

        private void Options_Load(object sender, EventArgs e)
        {
            txtAltSequenceFolder.Text = _utility.Configuration.AltRootFolder;
            checkBoxBaseline.Checked = _utility.Configuration.UseBaselineOptimization;
            checkBoxTimestampSubfolder.Checked = _utility.Configuration.CreateDateTimeFolder;
            checkBoxKeepXmlReports.Checked = _utility.Configuration.KeepXmlReports;
            checkBoxKeepXmlReports.Enabled = true;
            checkBoxAddPDFReport.Checked = _utility.Configuration.GeneratePdfReport;
            checkBoxAddPDFReport.Enabled = true;

            if (_engine.License.IsActivated == false)
            {
                checkBoxTimestampSubfolder.Checked = true;
                checkBoxTimestampSubfolder.Enabled = false;
                _utility.Configuration.CreateDateTimeFolder = true;
            }

            checkBoxKeepXmlReports.Enabled = _engine.License.IsActivated && _engine.License.GetLicenseValue("lickey_feature_xml_reports").ToBool();
            
            if (!checkBoxKeepXmlReports.Enabled)
            {
                checkBoxKeepXmlReports.Checked = false;
            }

            _utility.Configuration.KeepXmlReports = checkBoxKeepXmlReports.Checked;

            checkBoxAddPDFReport.Enabled = _engine.License.IsActivated;
            
            if (!checkBoxAddPDFReport.Enabled)
            {
                checkBoxAddPDFReport.Checked = false;
            }

            _utility.Configuration.GeneratePdfReport = checkBoxAddPDFReport.Checked;

            checkBoxBaseline.Enabled = _engine.License.IsActivated && _engine.License.GetLicenseValue("lickey_feature_baseline_optimization").ToBool();
            btnSelectAltRoot.Enabled = checkBoxBaseline.Enabled;
            
            if(!checkBoxBaseline.Enabled)
            {
                checkBoxBaseline.Checked = false;
            }
            _utility.Configuration.UseBaselineOptimization = checkBoxBaseline.Checked;

            if (!_engine.License.IsActivated || !_engine.License.GetLicenseValue("lickey_feature_distributed_sequences").ToBool())
            {
                txtAltSequenceFolder.Text = "";
                txtAltSequenceFolder.Enabled= false;
                _utility.Configuration.AltRootFolder = "";
            }

            checkBoxOfflineValidation.Checked = _utility.Configuration.OfflineValidation;
            checkBoxUseEmbededSubreports.Checked = _utility.Configuration.UseNewReporting;
            
#if DefaultMaxParallel
            txtMaxParallel.Text=_utility.Configuration.MaxParallel.ToString();
#endif
            L10N();
        }

        private void btnSelectAltRoot_Click(object sender, EventArgs e)
        {
            string initFolder;
            if (!string.IsNullOrEmpty(_utility.Configuration.AltRootFolder) &&
                System.IO.Directory.Exists(_utility.Configuration.AltRootFolder))
            {
                initFolder = System.IO.Path.GetFullPath(_utility.Configuration.AltRootFolder);
            }
            else
            {
                initFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }

            string? selectedFolder = ExtendedFolderBrowser.GetFolder(initFolder, _engine.Localization.Get("i18n_title_please_select_altseq_folder"), true);

            if (!string.IsNullOrEmpty(selectedFolder))
            {
                txtAltSequenceFolder.Text = selectedFolder;
            }
        }

        private void btnWebProxy_Click(object sender, EventArgs e)
        {
            var proxyDialog = new ProxyCredentials(_engine, _logger, _utility, View)
            {
                StartPosition = FormStartPosition.CenterParent
            };

            proxyDialog.ShowDialog();
        }

        private void L10N()
        {
            Text = _engine.Localization.GetWithDefault("i18n_dlg_options", "Options");
            lblAlternativeSequencePath2.Text = _engine.Localization.GetWithDefault("i18n_dlg_options_alt_root", "Previous Sequences Location");
            lblApplyBaseline.Text = _engine.Localization.GetWithDefault("i18n_dlg_options_apply_baseline", "Apply Baseline Optimization");
            lblTimestampReportFolder.Text = _engine.Localization.GetWithDefault("i18n_dlg_options_report_timestamp", "Create Timestamp Subfolder for Reports");
            lblAddXmlReports.Text = _engine.Localization.GetWithDefault("i18n_dlg_options_add_xml_reports", "Add XML Report Files");

            btnCancel.Text = _engine.Localization.GetWithDefault("i18n_button_cancel", "Cancel");
            btnOK.Text = _engine.Localization.GetWithDefault("i18n_button_ok", "OK");

            lblOfflineValidation.Text = _engine.Localization.GetWithDefault("i18n_dlg_options_offline_validation", "Run Validation offline");
            btnWebProxy.Text = _engine.Localization.GetWithDefault("i18n_button_proxy", "Web Proxy ...");
#if DefaultMaxParallel
            lblMaxParallel.Text=_engine.Localization.GetWithDefault("i18n_dlg_max_parallel_validations", "Max. number of  parallel Validations");
#endif
            lblAddPDFReport.Text = _engine.Localization.GetWithDefault("i18n_dlg_options_add_pdf_report", "Add PDF Report");
        }

        private void checkBoxBaseline_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxBaseline.Checked)
            {
                checkBoxKeepXmlReports.Checked = true;
                checkBoxTimestampSubfolder.Checked = true;
            }
        }

        private void checkBoxKeepXmlReports_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxKeepXmlReports.Checked == false)
            {
                checkBoxBaseline.Checked = false;
            }
        }

        private void checkBoxTimestampSubfolder_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxTimestampSubfolder.Checked == false)
            {
                checkBoxBaseline.Checked = false;
            }
        }
    }
}
