/*
 * Lets the user edit web proxy settings held in the shared configuration, and optionally stores
 * the proxy password encrypted to a certificate. On load, the form fills its controls from the
 * configuration and decrypts a stored password so the text box shows plain text. On OK, Save calls
 * EncryptPassword, copies every control value back into the configuration, writes it and applies
 * the proxy. A stored encrypted password has the form "<base64 CMS envelope>/!!!/<certificate
 * thumbprint>". The snapshot fields set during load decide whether the password has to be
 * encrypted again.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using Zalvavia.eValidator.SharedLib.Utilities;
using Zalvavia.Workflow.Engine;
using Microsoft.Extensions.Logging;

namespace Zalvavia.eValidator.SharedLib;

public partial class ProxyCredentials : Form
{
    /// <summary>
    /// Receives the engine (configuration, localization), a logger, the utility that owns proxy
    /// configuration, and a view used for message boxes.
    /// </summary>
    public ProxyCredentials
    (
        IEngineContainer engine,
        ILogger logger,
        IUtility utility,
        IForm view
    )
    {
        // The dependencies are stored before InitializeComponent because the Load handler wired
        // there reads _utility and _engine.
        _engine  = engine;
        _logger  = logger;
        _utility = utility;
        _view    = view;

        InitializeComponent();
    }

    private readonly IEngineContainer _engine;
    private readonly ILogger          _logger;
    private readonly IUtility         _utility;
    private readonly IForm            _view;

    /// <summary>
    /// Decrypted password as shown at load time; EncryptPassword compares the current text with it
    /// to detect an edit.
    /// </summary>
    private string? _passwordOrg;
    /// <summary>
    /// Encrypt flag as loaded; if it was off, a save with encryption on must encrypt even an
    /// unchanged password.
    /// </summary>
    private bool    _encryptPasswordOrg;
    /// <summary>
    /// Thumbprint taken from the stored password, or chosen in the certificate dialog; empty means
    /// no certificate is known yet.
    /// </summary>
    private string? _certThumbprint;

    #region UI Events

    private void ProxyCredentials_Load(object sender, EventArgs e)
    {
        txtProxyUrl.Text                          = _utility.Configuration.ProxyUrl;
        txtProxyDomain.Text                       = _utility.Configuration.ProxyDomain;
        txtProxyUser.Text                         = _utility.Configuration.ProxyUser;
        checkBoxEncryptPassword.Checked           = _utility.Configuration.ProxyEncryptPassword;
        checkBoxProxyShwoDialogOnStart.Checked    = _utility.Configuration.ProxyShowDialogOnStart;

        _certThumbprint = "";
        // Takes everything after the marker as the thumbprint. For "QUJD/!!!/F00D" the marker
        // index is 4, so the start is 9 and the length is 13 - 9 = 4, giving "F00D".
        if (_utility.Configuration.ProxyPassword.Contains("/!!!/"))
            _certThumbprint = _utility.Configuration.ProxyPassword.Substring
                (
                    _utility.Configuration.ProxyPassword.IndexOf("/!!!/", StringComparison.Ordinal) + 5,
                    _utility.Configuration.ProxyPassword.Length                                      - (
                        _utility.Configuration.ProxyPassword.IndexOf("/!!!/", StringComparison.Ordinal) + 5
                    )
                );
        // The text box holds the decrypted password, not the stored form, so EncryptPassword has
        // to rebuild the stored form before Save writes it back.
        txtProxyPassword.Text = DecryptPassword(_utility.Configuration.ProxyPassword);
        _passwordOrg          = txtProxyPassword.Text;

        // Bypass is also shown as checked whenever no proxy URL is configured, even if the bypass
        // flag is false.
        checkBoxBypassProxy.Checked = _utility.Configuration.ProxyBypass ||
                                      string.IsNullOrEmpty(_utility.Configuration.ProxyUrl);

        // Snapshot taken after the checkbox was set from configuration, so it equals the stored
        // flag.
        _encryptPasswordOrg                        = checkBoxEncryptPassword.Checked;
        checkBoxProxyUseDefaultCredentials.Checked = _utility.Configuration.ProxyUseDefaultCredentials;

        // Applies the enabled states for the loaded checkbox values; the CheckedChanged handlers
        // cover later changes.
        EnableDisable();
        L10N();
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        Save();
        Close();
    }

    private void btnCancel_Click(object sender, EventArgs e) => Close();

    private void Save()
    {
        try
        {
            // An empty password skips EncryptPassword, so the proxy password held in
            // ProxyAssembly.MyProxy is not updated in that case.
            if (!string.IsNullOrEmpty(txtProxyPassword.Text))
            {
                EncryptPassword();
            }
        }
        catch (Exception ex)
        {
            // If encryption throws, the error is only logged and the text box contents at that
            // moment are still written below.
            _logger.LogError(ex, ex.Message);
        }


        _utility.Configuration.ProxyUrl                   = txtProxyUrl.Text;
        _utility.Configuration.ProxyDomain                = txtProxyDomain.Text;
        _utility.Configuration.ProxyUser                  = txtProxyUser.Text;
        _utility.Configuration.ProxyPassword              = txtProxyPassword.Text;
        _utility.Configuration.ProxyBypass                = checkBoxBypassProxy.Checked;
        _utility.Configuration.ProxyEncryptPassword       = checkBoxEncryptPassword.Checked;
        _utility.Configuration.ProxyShowDialogOnStart     = checkBoxProxyShwoDialogOnStart.Checked;
        _utility.Configuration.ProxyUseDefaultCredentials = checkBoxProxyUseDefaultCredentials.Checked;

        // Configuration is written first, then SetProxy applies the values just assigned.
        _utility.SaveConfig();
        _utility.SetProxy();
    }


    private void ProxyCredentials_FormClosing(object sender, FormClosingEventArgs e)
    {
    }

    #endregion UI Events

    #region Encryption

    /// <summary>
    /// Returns the input unchanged when it is empty, has no marker, has an empty thumbprint, has no
    /// matching certificate, or when decoding or decryption throws; otherwise returns the UTF-8
    /// plain text.
    /// </summary>
    private string DecryptPassword(string encrypted)
    {
        var ret = encrypted;

        try
        {
            if (string.IsNullOrEmpty(encrypted))
                return ret;

            if (!encrypted.Contains("/!!!/"))
                return ret;

            var thumbprint = encrypted.Substring(encrypted.IndexOf("/!!!/", StringComparison.Ordinal) + 5);

            if (string.IsNullOrEmpty(thumbprint))
                return ret;

            // Keeps only the part before the marker, the base64 CMS envelope.
            encrypted = encrypted.Substring(0, encrypted.IndexOf("/!!!/", StringComparison.Ordinal));

            // The store name comes from the engine setting "proxy_password_cert_store"; a value
            // that does not parse as a StoreName falls back to My.
            if (!Enum.TryParse<StoreName>
                    (
                        _engine.Configuration.Get<string>("proxy_password_cert_store", "My"),
                        out var certStore
                    ))
                certStore = StoreName.My;

            // The LocalMachine store is searched first and CurrentUser second. Encryption looks up
            // certificates in CurrentUser first and LocalMachine second.
            var store = new X509Store(certStore, StoreLocation.LocalMachine);
            store.Open(OpenFlags.OpenExistingOnly);

            var certs = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);

            if (certs.Count == 0)
            {
                store.Close();
                _logger.LogError("Certificate not found in Local Machine store:{0}", thumbprint);
                _logger.LogInformation("... now looking in Current User store");
                store = new X509Store(certStore, StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);

                certs = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
            }

            if (certs.Count > 0)
            {
                var eData = new EnvelopedCms();
                eData.Decode(Convert.FromBase64String(encrypted));
                // Decrypt is given the whole found collection to pick the recipient certificate
                // from.
                eData.Decrypt(certs);

                ret = Encoding.UTF8.GetString(eData.ContentInfo.Content);
            }
            else
                _logger.LogError("Certificate not found:{0}", thumbprint);


            store.Close();
        }
        catch (Exception ex)
        {
            _logger.LogInformation
            (
                ex,
                "Password decryption failed. Possible reason: A clear text password has been provided?"
            );
        }

        return ret;
    }

    /// <summary>
    /// Runs before the configuration is written and leaves in the text box the value Save will
    /// store; it also hands the resulting text to ProxyAssembly.MyProxy.
    /// </summary>
    private void EncryptPassword()
    {
        if (checkBoxEncryptPassword.Checked)
        {
            // Encrypts again only if the password was edited, encryption was off at load, or no
            // thumbprint is known; otherwise the stored ciphertext is put back.
            if (!txtProxyPassword.Text.Equals(_passwordOrg)                                ||
                !_encryptPasswordOrg                                                       ||
                string.IsNullOrEmpty(_certThumbprint))
            {
                if (!Enum.TryParse<StoreName>
                        (
                            _engine.Configuration.Get<string>("proxy_password_cert_store", "My"),
                            out var certStore
                        ))
                    certStore = StoreName.My;

                // Without a known thumbprint the user picks one; cancelling leaves the thumbprint
                // empty, and the block below is skipped so the password stays as typed.
                if (string.IsNullOrEmpty(_certThumbprint))
                {
                    _view.ShowMessage
                    (
                        _engine.Localization.GetWithDefault
                        (
                            "i18n_msg_select_certificate",
                            "To encrypt the password, please select a certificate from the following dialog.",
                            null
                        ),
                        MessageBoxIcon.Information
                    );

                    var store = new X509Store(certStore, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.OpenExistingOnly);

                    // Only certificates from the CurrentUser store that are valid at this moment
                    // are offered, and at most one can be selected.
                    var x509Certificate2Collection = X509Certificate2UI.SelectFromCollection
                        (
                            store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false),
                            "Certificate Select",
                            "Select a certificate from the following list",
                            X509SelectionFlag.SingleSelection
                        );

                    if (x509Certificate2Collection.Count > 0)
                    {
                        _certThumbprint = x509Certificate2Collection[0].Thumbprint;
                    }

                    store.Close();
                }

                if (!string.IsNullOrWhiteSpace(_certThumbprint))
                {
                    var contentInfo = new ContentInfo
                        (Encoding.UTF8.GetBytes(txtProxyPassword.Text));
                    var msg = new EnvelopedCms(contentInfo);

                    var store = new X509Store(certStore, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.OpenExistingOnly);

                    // Encryption looks for the thumbprint in CurrentUser first, then LocalMachine,
                    // the opposite order to decryption.
                    var certs = store.Certificates.Find(X509FindType.FindByThumbprint, _certThumbprint, false);

                    store.Close();

                    if (certs.Count == 0)
                    {
                        store = new X509Store(certStore, StoreLocation.LocalMachine);
                        store.Open(OpenFlags.OpenExistingOnly);

                        certs = store.Certificates.Find(X509FindType.FindByThumbprint, _certThumbprint, false);

                        store.Close();
                    }

                    // If the certificate is in neither store, the password is cleared rather
                    // than kept.
                    if (certs.Count > 0)
                    {
                        msg.Encrypt(new CmsRecipient(certs[0]));
                        // The stored form is the base64 envelope followed by "/!!!/" and the
                        // thumbprint, which DecryptPassword and the load code split at the marker.
                        txtProxyPassword.Text  =  Convert.ToBase64String(msg.Encode());
                        txtProxyPassword.Text  += "/!!!/" + _certThumbprint;
                    }
                    else
                        txtProxyPassword.Text = string.Empty;
                }
            }
            else
            {
                // The password is unchanged and already encrypted, so the stored ciphertext from
                // configuration replaces the decrypted text shown in the box.
                txtProxyPassword.Text = _utility.Configuration.ProxyPassword;
            }
        }


        // Built from the text box as it stands after the steps above, so with encryption on it
        // holds the stored form, and with it off it holds the typed text.
        var securePassword = new SecureString();
        for (var i = 0; i < txtProxyPassword.Text.Length; i++)
        {
            securePassword.AppendChar(txtProxyPassword.Text[i]);
        }

        ProxyAssembly.MyProxy.PW        = securePassword;
        ProxyAssembly.MyProxy.UseConfig = false;
    }

    #endregion Encryption

    #region Control Events

    private void checkBoxProxyUseDefaultCredentials_CheckedChanged(object sender, EventArgs e)
        => EnableDisable();

    private void checkBoxBypassProxy_CheckedChanged(object sender, EventArgs e)
        => EnableDisable();

    /// <summary>
    /// Bypass disables every input except itself; default credentials disables only domain, user,
    /// password and the encrypt option, leaving the URL editable.
    /// </summary>
    private void EnableDisable()
    {
        txtProxyPassword.Enabled         = !checkBoxProxyUseDefaultCredentials.Checked && !checkBoxBypassProxy.Checked;
        txtProxyDomain.Enabled           = !checkBoxProxyUseDefaultCredentials.Checked && !checkBoxBypassProxy.Checked;
        txtProxyUser.Enabled             = !checkBoxProxyUseDefaultCredentials.Checked && !checkBoxBypassProxy.Checked;
        checkBoxEncryptPassword.Enabled  = !checkBoxProxyUseDefaultCredentials.Checked && !checkBoxBypassProxy.Checked;

        txtProxyUrl.Enabled                         = !checkBoxBypassProxy.Checked;
        checkBoxProxyUseDefaultCredentials.Enabled  = !checkBoxBypassProxy.Checked;
    }

    #endregion Control Events

    /// <summary>
    /// Title and buttons fall back to fixed English texts, while each label falls back to its
    /// current designer text when the localization key has no entry.
    /// </summary>
    private void L10N()
    {
        this.Text = _engine.Localization.GetWithDefault("i18n_dlg_proxy_settings", "Web Proxy Settings", null);

        btnCancel.Text = _engine.Localization.GetWithDefault("i18n_button_cancel", "Cancel", null);
        btnOK.Text     = _engine.Localization.GetWithDefault("i18n_button_ok",     "OK",     null);

        lblProxyBypass.Text = _engine.Localization.GetWithDefault
            (
                "i18n_label_bypass_proxy",
                lblProxyBypass.Text,
                null
            );
        lblProxyUrl.Text = _engine.Localization.GetWithDefault
            (
                "i18n_label_proxy_url",
                lblProxyUrl.Text,
                null
            );
        lblProxyDomain.Text = _engine.Localization.GetWithDefault
            (
                "i18n_label_proxy_domain",
                lblProxyDomain.Text,
                null
            );
        lblProxyUser.Text = _engine.Localization.GetWithDefault
            (
                "i18n_label_proxy_user",
                lblProxyUser.Text,
                null
            );
        lblProxyPassword.Text = _engine.Localization.GetWithDefault
            (
                "i18n_label_proxy_password",
                lblProxyPassword.Text,
                null
            );
        lblProxyEncryptPassword.Text = _engine.Localization.GetWithDefault
            (
                "i18n_label_proxy_encrypt_password",
                lblProxyEncryptPassword.Text,
                null
            );
        lblProxyShowDialogOnStart.Text = _engine.Localization.GetWithDefault
            (
                "i18n_label_proxy_show_dialog_on_start",
                lblProxyShowDialogOnStart.Text,
                null
            );
        lblProxyUseDefaultCredentials.Text = _engine.Localization.GetWithDefault
            (
                "i18n_label_proxy_use_default_credentials",
                lblProxyUseDefaultCredentials.Text,
                null
            );
    }
}
