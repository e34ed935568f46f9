using System.Drawing;
using Zalvavia.eValidator.SharedLib.Utilities;
using Zalvavia.Workflow.Engine;

namespace Zalvavia.eValidator.SharedLib;

/// <summary>
/// Shows the licence state and the serial number. OK stores the serial number and reloads the
/// licence with it; Activate opens the activation page (activate_license_url).
/// </summary>
public class LicenseForm : Form
{
    /// <summary>
    /// Set by the caller after construction. While it is null, errors from Apply are not shown.
    /// </summary>
    public IForm View;
    private readonly IEngineContainer _engine;
    private readonly IUtility _utility;
    private readonly Label _status = new() { Dock = DockStyle.Top, Height = 60, Padding = new Padding(8) };
    private readonly TextBox _serialNumber = new() { Dock = DockStyle.Top };

    public LicenseForm(IEngineContainer engine, IUtility utility)
    {
        _engine = engine;
        _utility = utility;
        Text = engine.Localization.GetWithDefault("i18n_dlg_license", "License");
        ClientSize = new Size(480, 170);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = ShowInTaskbar = false;

        var ok = new Button { Text = engine.Localization.GetWithDefault("i18n_button_ok", "OK"), DialogResult = DialogResult.OK };
        var activate = new Button { Text = engine.Localization.GetWithDefault("i18n_button_activate", "Activate"), AutoSize = true };
        var cancel = new Button { Text = engine.Localization.GetWithDefault("i18n_button_cancel", "Cancel"), DialogResult = DialogResult.Cancel };
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
        buttons.Controls.AddRange([cancel, ok, activate]);
        var serialLabel = new Label { Dock = DockStyle.Top, Text = engine.Localization.GetWithDefault("i18n_label_serial_number", "Serial number:"), Padding = new Padding(8, 4, 0, 0) };
        // Docking starts from the last control added, so _status sits topmost, then the label,
        // then the text box. Reordering this list changes the layout.
        Controls.AddRange([buttons, _serialNumber, serialLabel, _status]);
        AcceptButton = ok;
        CancelButton = cancel;

        _serialNumber.Text = utility.Configuration.SerialNumber;
        _status.Text = utility.GetStatusBarText();
        ok.Click += (_, _) => Apply();
        activate.Click += (_, _) => UrlUtility.OpenInDefaultBrowser(_utility.ActivateLicenseUrl, _engine.Configuration.AllowedBrowsers, View, _engine.Localization);
    }

    /// <summary>
    /// The OK button's DialogResult closes the form after this runs, even when an error was shown.
    /// </summary>
    private void Apply()
    {
        try
        {
            _utility.Configuration.SerialNumber = _serialNumber.Text.Trim();
            // The license is reloaded before SaveConfig, so a serial number that makes
            // ReloadLicense throw is not saved, though it stays in Configuration.
            _engine.License.ReloadLicense(_utility.Configuration.SerialNumber);
            _utility.SaveConfig();
        }
        catch (Exception e)
        {
            View?.ShowMessage(e.Message, MessageBoxIcon.Error);
        }
    }
}
