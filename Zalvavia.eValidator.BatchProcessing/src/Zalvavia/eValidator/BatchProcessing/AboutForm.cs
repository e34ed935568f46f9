using System.Drawing;
using System.Reflection;
using Zalvavia.eValidator.SharedLib;
using Zalvavia.Workflow.Engine;

namespace Zalvavia.eValidator.BatchProcessing;

/// <summary>
/// Dialog with the versions and the keyboard shortcuts of the batch processing.
/// </summary>
public class AboutForm : Form
{
    public IForm View;

    public AboutForm(IEngineContainer engine)
    {
        var l10n = engine.Localization;
        Text = l10n.GetWithDefault("i18n_batch_title", "ZALVAVIA eValidator Batch Processing");
        ClientSize = new Size(460, 380);
        MinimizeBox = MaximizeBox = ShowInTaskbar = false;
        var list = new ListView { Dock = DockStyle.Fill, View = System.Windows.Forms.View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.None };
        list.Columns.Add("", 180);
        list.Columns.Add("", 260);
        var ctrl = l10n.GetWithDefault("i18n_key_ctrl", "CTRL") + "/";
        (string, string)[] rows =
        [
            (l10n.GetWithDefault("i18n_system_version", "System version"), engine.Configuration.SystemVersion),
            (l10n.GetWithDefault("i18n_ui_version", "UI version"), Assembly.GetExecutingAssembly().GetName().Version.ToString()),
            (l10n.GetWithDefault("i18n_engine_version", "Validation engine version"), engine.GetVersion()),
            (ctrl + "O", l10n.GetWithDefault("i18n_batch_open_list", "Open list")),
            (ctrl + "S", l10n.GetWithDefault("i18n_batch_save_list", "Save list")),
            (ctrl + "A", l10n.GetWithDefault("i18n_batch_add_folder", "Add application folder")),
            (ctrl + "F", l10n.GetWithDefault("i18n_batch_add_file", "Add file")),
            (ctrl + "H", l10n.GetWithDefault("i18n_batch_stop", "Stop validation")),
            (ctrl + "R", l10n.GetWithDefault("i18n_batch_rescan", "Reload list with rescan")),
            (ctrl + "F2", l10n.GetWithDefault("i18n_open_config_folder", "Open configuration folder")),
            (ctrl + "F3", l10n.GetWithDefault("i18n_open_system_config", "Open system.config")),
            (ctrl + "F4", l10n.GetWithDefault("i18n_open_log_folder", "Open log folder")),
            (ctrl + "F5", l10n.GetWithDefault("i18n_open_log_file", "Open log file")),
            (ctrl + "F7", l10n.GetWithDefault("i18n_log_enable", "Enable log file")),
            (ctrl + "F8", l10n.GetWithDefault("i18n_log_disable", "Disable log file")),
        ];
        foreach (var (name, value) in rows)
        {
            list.Items.Add(name).SubItems.Add(value);
        }

        var ok = new Button { Text = l10n.GetWithDefault("i18n_button_ok", "OK"), DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
        Controls.AddRange([list, ok]);
        AcceptButton = ok;
    }
}
