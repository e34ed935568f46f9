/*
 * Runs a full-text search over the main form's group tree and lists the matches. btnSearch_Click
 * takes the root groups from MainForm's presenter and passes each one to PSearch.SearchComposite.
 * The presenter reports each hit back through AddItem. Selecting a result asks MainForm to select
 * that item by its Guid and the query text. View must be assigned before the user searches,
 * selects a result or closes the form, because those handlers dereference it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.Profiles;
using Microsoft.Extensions.Logging;

namespace Zalvavia.eValidator.Workstation
{
    public class SearchForm : Form, ISearchForm
    {
        /// <summary>
        /// Not set by the constructor; the code that creates the form assigns it.
        /// </summary>
        public MainForm View;

        private readonly PSearch _presenter;
        /// <summary>
        /// Holds the query as it was when the search ran, so selecting a result later uses that
        /// query even if the text box has been edited since.
        /// </summary>
        private string _searchText;
        private readonly IEngineContainer _engine;
        private readonly ILogger _logger;

        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;
        private Button btnSearch;
        private TextBox txtSearch;
        private Panel panel2;
        private ListBox listBoxSearchResults;
        private Panel panel3;
        private Button btnClear;
        private Button btnClose;

        public SearchForm(IEngineContainer engine, ILogger logger)
        {
            _engine=engine;
            _logger=logger;

            InitializeComponent();
            // Created after InitializeComponent, so the form's controls already exist when the
            // presenter receives this form.
            _presenter = new PSearch(this, engine);
        }

        private void SearchForm_Load(object sender, EventArgs e)
        {
            MouseWheel+=SearchForm_MouseWheel;
            L10N();
        }

        private void SearchForm_MouseWheel(object? sender, MouseEventArgs e)
        {
            if (ModifierKeys==Keys.Control)
            {
                var delta = e.Delta;
            }
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            _searchText=txtSearch.Text;
            // The list is cleared before the empty check, so searching with an empty box only
            // empties the results.
            listBoxSearchResults.Items.Clear();

            if (string.IsNullOrEmpty(txtSearch.Text))
            {
                return;
            }
            try
            {
                var rootGroups = View.GetPresenter().GetRootGroups(null);
                foreach (var rootGroup in rootGroups)
                {
                    // Each root group is searched in turn; the presenter appends any matches
                    // through AddItem.
                    _presenter.SearchComposite(rootGroup, txtSearch.Text);
                }
            }
            catch (Exception exception)
            {
                // Any exception is logged and not shown to the user; matches added before the
                // failure may stay in the list.
                _logger.LogError(exception,"Error in full text search.");
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            listBoxSearchResults.Items.Clear();
        }


        public void AddItem(SearchMatch match)
        {
            // With no DisplayMember set, the list box shows each match by its ToString.
            listBoxSearchResults.Items.Add(match);
        }

        private void listBoxSearchResults_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returns early when nothing is selected.
            if (listBoxSearchResults.SelectedItems.Count==0)
            {
                return;
            }
            var match=(SearchMatch) listBoxSearchResults.SelectedItems[0];
            View.SelectItem(match.Item.Guid,_searchText);
        }

        /// <summary>
        /// KeyPreview is on, so the form sees Ctrl plus the numpad plus and minus keys even when a
        /// child control has focus, and passes them on as wheel steps of +1 and -1.
        /// </summary>
        private void SearchForm_KeyUp(object sender, KeyEventArgs e)
        {
            if (ModifierKeys.HasFlag(Keys.Control))
            {
                if (e.KeyCode.Equals(Keys.Add))
                {
                    SearchForm_MouseWheel(null,
                                          new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 1));
                    return;
                }
            }
            if (ModifierKeys.HasFlag(Keys.Control))
            {
                if (e.KeyCode.Equals(Keys.Subtract))
                {
                    SearchForm_MouseWheel(null,
                                          new MouseEventArgs(MouseButtons.Left, 0, 0, 0, -1));
                    
                }
            }
        }

        private void L10N()
        {
            Text=_engine.Localization.GetWithDefault("i18n_dlg_profile_search_title","Search");
            // The search button reuses the localized window title.
            btnSearch.Text=Text;
            btnClear.Text=_engine.Localization.GetWithDefault("i18n_dlg_profile_search_reset","Reset");
            btnClose.Text=_engine.Localization.GetWithDefault("i18n_licdlg_btn_close","Close");

        }

        private void SearchForm_Closed(object? sender, EventArgs e)
        {
            // Clears the flag on MainForm that marks this dialog as open.
            View.SearchDialogOpened=false;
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
        /// Three rows: a fixed 60-pixel search row, a stretching result list and a fixed 69-pixel
        /// button row. Enter triggers Search through AcceptButton, and Escape triggers Close
        /// through CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(SearchForm));
            tableLayoutPanel1 = new TableLayoutPanel();
            panel1 = new Panel();
            btnSearch = new Button();
            txtSearch = new TextBox();
            panel2 = new Panel();
            listBoxSearchResults = new ListBox();
            panel3 = new Panel();
            btnClear = new Button();
            btnClose = new Button();
            tableLayoutPanel1.SuspendLayout();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            panel3.SuspendLayout();
            SuspendLayout();
            // tableLayoutPanel1
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(panel1, 0, 0);
            tableLayoutPanel1.Controls.Add(panel2, 0, 1);
            tableLayoutPanel1.Controls.Add(panel3, 0, 2);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 60F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 69F));
            tableLayoutPanel1.Size = new Size(526, 563);
            tableLayoutPanel1.TabIndex = 0;
            // panel1
            panel1.Controls.Add(btnSearch);
            panel1.Controls.Add(txtSearch);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(3, 3);
            panel1.Name = "panel1";
            panel1.Size = new Size(520, 54);
            panel1.TabIndex = 0;
            // btnSearch
            btnSearch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnSearch.Location = new Point(445, 17);
            btnSearch.Name = "btnSearch";
            btnSearch.Size = new Size(75, 23);
            btnSearch.TabIndex = 1;
            btnSearch.Text = "Search";
            btnSearch.UseVisualStyleBackColor = true;
            btnSearch.Click += btnSearch_Click;
            // txtSearch
            txtSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtSearch.Location = new Point(0, 19);
            txtSearch.Name = "txtSearch";
            txtSearch.Size = new Size(430, 20);
            txtSearch.TabIndex = 0;
            // panel2
            panel2.Controls.Add(listBoxSearchResults);
            panel2.Dock = DockStyle.Fill;
            panel2.Location = new Point(3, 63);
            panel2.Name = "panel2";
            panel2.Size = new Size(520, 428);
            panel2.TabIndex = 1;
            // listBoxSearchResults
            listBoxSearchResults.Dock = DockStyle.Fill;
            listBoxSearchResults.FormattingEnabled = true;
            listBoxSearchResults.Location = new Point(0, 0);
            listBoxSearchResults.Name = "listBoxSearchResults";
            listBoxSearchResults.Size = new Size(520, 428);
            listBoxSearchResults.TabIndex = 0;
            listBoxSearchResults.SelectedIndexChanged += listBoxSearchResults_SelectedIndexChanged;
            // panel3
            panel3.Controls.Add(btnClear);
            panel3.Controls.Add(btnClose);
            panel3.Dock = DockStyle.Fill;
            panel3.Location = new Point(3, 497);
            panel3.Name = "panel3";
            panel3.Size = new Size(520, 63);
            panel3.TabIndex = 2;
            // btnClear
            btnClear.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnClear.Location = new Point(9, 31);
            btnClear.Name = "btnClear";
            btnClear.Size = new Size(113, 25);
            btnClear.TabIndex = 0;
            btnClear.Text = "Reset";
            btnClear.UseVisualStyleBackColor = true;
            btnClear.Click += btnClear_Click;
            // btnClose
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.Location = new Point(412, 31);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(99, 25);
            btnClose.TabIndex = 0;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += btnClose_Click;
            // SearchForm
            Closed += SearchForm_Closed;
            AcceptButton = btnSearch;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnClose;
            ClientSize = new Size(526, 563);
            Controls.Add(tableLayoutPanel1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SearchForm";
            Text = "Search by Text";
            Load += SearchForm_Load;
            KeyUp += SearchForm_KeyUp;
            tableLayoutPanel1.ResumeLayout(false);
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            panel2.ResumeLayout(false);
            panel3.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
