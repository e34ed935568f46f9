/*
 * Shows the profile binder XML files found in the configuration's Profiles folder as a tree and
 * hands the chosen file path back through the static SelectedProfile. Load calls
 * GetListOfProfileBinders, which fills three dictionaries keyed by file path, then builds one
 * top-level node per binder, sorted by display name, with a single child node holding its tooltip
 * text. Selecting, double-clicking, OK and the custom-profile file dialog all write
 * SelectedProfile. OK and double-click refuse any path containing "binder_jp" unless the license
 * is activated and lists JP_eCTD or "*".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Zalvavia.eValidator.SharedLib;
using Zalvavia.eValidator.SharedLib.CustomControls;
using Zalvavia.eValidator.SharedLib.Extensions;
using Zalvavia.eValidator.SharedLib.Utilities;
using System.Resources;
using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Configuration;
using Zalvavia.Workflow.Engine.Licensing;

namespace Zalvavia.eValidator.SharedLib
{
    public partial class ProfileSelect : Form
    {
        /// <summary>
        /// Static, so the value outlives the dialog and is shared by every instance; it holds a
        /// binder file path (the node Tag) or a custom XML path, and is empty after a close that is
        /// not OK.
        /// </summary>
        public static string SelectedProfile;
        /// <summary>
        /// Used only to show the license refusal message; when null, a refused profile simply
        /// leaves the dialog open with no message.
        /// </summary>
        public IForm View;
        /// <summary>
        /// The program's resources that hold the profile flag pictures.
        /// </summary>
        public ResourceManager Pictures;
        readonly IEngineContainer _engine;
        /// <summary>
        /// Display name per binder file path; its keys become the node Tags and so the values of
        /// SelectedProfile.
        /// </summary>
        private Dictionary<string, string> _binders;
        private Dictionary<string, Image> _pictures;
        /// <summary>
        /// Tooltip text per file path, shown as each binder's child node.
        /// </summary>
        private Dictionary<string, string> _help;
        private string _licensedExtensions;

        public ProfileSelect(IEngineContainer engine)
        {
            _engine = engine;
            InitializeComponent();
            // Read once here; the value "*" passes the JP license checks in btnOK_Click and the
            // double-click handler.
            _licensedExtensions = _engine.License.GetLicenseValue("lickey_extensions");
        }

        private void ProfileSelect_FormClosing(object sender, EventArgs e)
        {
            // Cancel, the window's close box and the change-license link all close without OK, so
            // callers always see an empty SelectedProfile in those cases.
            if (DialogResult != DialogResult.OK)
            {
                SelectedProfile = string.Empty;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        private void ProfileBrowser_MouseWheel(object sender, MouseEventArgs e)
        {
            if (Control.ModifierKeys == Keys.Control)
            {

                var delta = e.Delta;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Example: ".../ProfileBinder_JP.xml" lowercases to contain "binder_jp"; it passes if
            // the extensions contain "jp_ectd" case-insensitively or equal "*", and fails whenever
            // the license is not activated. btnOK has no DialogResult of its own, so a refusal
            // keeps the form open.
            if (SelectedProfile.ToLower().Contains("binder_jp"))
            {
                if (!(_licensedExtensions.ToLower().Contains("JP_eCTD".ToLower()) ||
                    _licensedExtensions.Equals("*")) || !_engine.License.IsActivated)
                {
                    View?.ShowMessage(_engine.Localization.GetWithDefault("i18n_profile_id_not_licensed", "This profile cannot be used with your license."), MessageBoxIcon.Error);
                    return;
                }
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void ProfileSelect_Load(object sender, EventArgs e)
        {
            // The flag is static, so it must be reset on each load or a previous dialog's request
            // would leak into this one.
            LicenseChangeRequested = false;

            // The custom profiles link is offered only to activated licenses whose type is not
            // EU_joint.
            linkCustomProfiles.Visible = _engine.License.IsActivated && !_engine.License.LicenseType.Equals(LicenseType.EU_joint);

            MouseWheel += ProfileBrowser_MouseWheel;

            // These must exist before GetListOfProfileBinders runs, because it adds through
            // null-conditional calls and would silently record nothing.
            _binders = new Dictionary<string, string>();
            _pictures = new Dictionary<string, Image>();
            _help = new Dictionary<string, string>();

            GetListOfProfileBinders();

            treeViewProfileBrowser.BeginUpdate();
            treeViewProfileBrowser.Nodes.Clear();

            var imageList = new ImageList();
            imageList.ImageSize = new Size(24, 24);
            treeViewProfileBrowser.ImageList = imageList;

            // Empty image for children
            imageList.Images.Add("empty", new Bitmap(24, 24));

            // Sorting is by display name, not by path; the path goes into Tag so the selection
            // handlers can read it back.
            foreach (KeyValuePair<string, string> entry in _binders.OrderBy(entry => entry.Value))
            {
                var itemNode = new TreeNode()
                {
                    Text = entry.Value,
                    Tag = entry.Key,
                    ImageKey = entry.Key,
                    SelectedImageKey = entry.Key
                };

                Image profilePicture;
                // A binder with no picture gets no image entry, so its ImageKey points at a key
                // the list does not hold.
                if (_pictures.TryGetValue(entry.Key, out profilePicture))
                {
                    imageList.Images.Add(entry.Key, profilePicture);
                }

                var descriptionNode = new TreeNode()
                {
                    Text = _help[entry.Key],
                    ImageKey = "empty",
                    SelectedImageKey = "empty",
                };

                // Description node
                itemNode.Nodes.Add(descriptionNode);
                itemNode.Collapse();

                treeViewProfileBrowser.Nodes.Add(itemNode);
            }

            treeViewProfileBrowser.EndUpdate();
            // With no binders, Nodes[0] throws and is ignored. Otherwise the selection raises
            // AfterSelect, which sets SelectedProfile and enables OK.
            try
            {
                treeViewProfileBrowser.SelectedNode = treeViewProfileBrowser.Nodes[0];
            }
            catch
            {
                //Ignore 
            }

            // Runs after the designer setup so the localized texts replace the designer's
            // defaults.
            L10N();
            this.EnsureWindowHeightFitsInScreen();
        }

        private void linkCustomProfiles_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Cleared first, so a cancelled file dialog leaves the form open with no profile
            // chosen; a chosen custom file closes with OK and skips the JP license check.
            SelectedProfile = "";

            FileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Profiles (*.xml)|*.xml";
            openFileDialog.InitialDirectory = Path.Combine(_engine.Configuration.ConfigPath, "Profiles");
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                SelectedProfile = openFileDialog.FileName;
            }

            if (!String.IsNullOrEmpty(SelectedProfile))
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// One XmlDocument is reused for every file. The root attributes name, tooltip and picture
        /// give the defaults, and localization keys are the bare file name and the file name plus
        /// "_tooltip". Any exception abandons only the remaining steps for that file, so entries
        /// already added for it stay.
        /// </summary>
        private void GetListOfProfileBinders()
        {
            var profileXmlDoc = new XmlDocument();

            // Get the list of ProfileBinder*.xml files from Profiles folder
            // Save the DisplayName attribute value of each profileBinderxml file text for showing a List on ProfileSelect Dialog Box

            foreach (var fileName in Directory.GetFiles(Path.Combine(_engine.Configuration.ConfigPath, "Profiles"), "ProfileBinder*.xml"))
            {
                try
                {
                    profileXmlDoc.Load(fileName);
                    var displayName = "";
                    if (profileXmlDoc.DocumentElement.Attributes["name"] != null)
                    {
                        displayName = profileXmlDoc.DocumentElement.Attributes["name"].Value;
                    }

                    displayName = _engine.Localization.GetWithDefault(Path.GetFileName(fileName), displayName);

                    _binders?.Add(fileName, displayName);

                    var tooltip = "";
                    if (profileXmlDoc.DocumentElement.Attributes["tooltip"] != null)
                    {
                        tooltip = profileXmlDoc.DocumentElement.Attributes["tooltip"].Value;
                    }

                    tooltip = _engine.Localization.GetWithDefault(Path.GetFileName(fileName) + "_tooltip", tooltip);

                    _help?.Add(fileName, tooltip);

                    var profileimageName = "";
                    if (profileXmlDoc.DocumentElement.Attributes["picture"] != null)
                    {
                        profileimageName = profileXmlDoc.DocumentElement.Attributes["picture"].Value;
                    }

                    // Resolves the flag image from the configuration path and the Pictures
                    // resources, and may change profileimageName through ref.
                    var picture = ProfileUtility.GetProfileFlag(_engine.Configuration.ConfigPath, Pictures, fileName, ref profileimageName);

                    _pictures?.Add(fileName, picture);
                }
                catch
                {
                    // ignored
                }
            }
        }

        private void listViewProfileBrowser_ItemSelectionChanged(object sender, TreeViewEventArgs eventArgs)
        {
            // A description child maps to its parent's Tag, so clicking the help text selects that
            // binder.
            btnOK.Enabled = treeViewProfileBrowser.SelectedNode != null;
            if (treeViewProfileBrowser.SelectedNode != null)
                if (treeViewProfileBrowser.SelectedNode.Parent == null)
                {
                    SelectedProfile = treeViewProfileBrowser.SelectedNode.Tag.ToString();
                }
                else
                {
                    SelectedProfile = treeViewProfileBrowser.SelectedNode.Parent.Tag.ToString();
                }
        }

        private void listViewProfileBrowser_DoubleClick(object sender, EventArgs e)
        {
            if (treeViewProfileBrowser.SelectedNode == null) return;

            if (treeViewProfileBrowser.SelectedNode.Parent == null)
            {
                SelectedProfile = treeViewProfileBrowser.SelectedNode.Tag.ToString();
            }
            else
            {
                SelectedProfile = treeViewProfileBrowser.SelectedNode.Parent.Tag.ToString();
            }

            // Repeats the license rule of btnOK_Click so double-click cannot bypass it; the two
            // checks must be changed together.
            if (SelectedProfile.ToLower().Contains("binder_jp"))
            {
                if (!(_licensedExtensions.ToLower().Contains("JP_eCTD".ToLower()) ||
                      _licensedExtensions.Equals("*")) || !_engine.License.IsActivated)
                {
                    View?.ShowMessage(_engine.Localization.GetWithDefault("i18n_profile_id_not_licensed", "This profile cannot be used with your license."), MessageBoxIcon.Error);
                    return;
                }
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        // Draws description child nodes as wrapped plain text
        public void TreeViewProfileBrowserDrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // Description nodes are drawn by hand so long tooltip text wraps. Other nodes use
            // default drawing.
            if (e.Node?.ImageKey == "empty" || e.Node?.SelectedImageKey == "empty")
            {
                e.DrawDefault = false;
                
                // The box starts 50 px left of the node and is 120 px narrower than the form, so
                // wrapped text stays inside the window. Its height equals the 40 px item height
                // set in the designer, so text beyond that is cut off.
                var textBounds = new Rectangle(e.Node.Bounds.X-50, e.Node.Bounds.Y, Width-120, treeViewProfileBrowser.ItemHeight);
                var flags = TextFormatFlags.WordBreak | TextFormatFlags.VerticalCenter | TextFormatFlags.GlyphOverhangPadding;

                TextRenderer.DrawText(e.Graphics, e.Node.Text, Font, textBounds, ForeColor, flags);
                e.Graphics.DrawRectangle(Pens.White, textBounds);
            } else
            {
                e.DrawDefault = true;
            }

        }


        private void linkChangeLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The caller reads this static flag after the dialog closes. Closing without OK also
            // makes FormClosing clear SelectedProfile.
            LicenseChangeRequested = true;
            SelectedProfile = string.Empty;
            Close();
        }

        private void ProfileSelect_Shown(object sender, EventArgs e)
        {
            // Focusing the tree lets the arrow keys and Enter work straight away.
            treeViewProfileBrowser.Focus();
        }

        private void ProfileSelect_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so the form sees these keys before the tree does. Ctrl+Add and
            // Ctrl+Subtract are passed on as synthetic wheel deltas of +1 and -1.
            if (Control.ModifierKeys.HasFlag(Keys.Control))
            {
                if (e.KeyCode.Equals(Keys.Add))
                {
                    ProfileBrowser_MouseWheel(null,
                        new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 1));
                    return;
                }
            }

            if (Control.ModifierKeys.HasFlag(Keys.Control))
            {
                if (e.KeyCode.Equals(Keys.Subtract))
                {
                    ProfileBrowser_MouseWheel(null,
                        new MouseEventArgs(MouseButtons.Left, 0, 0, 0, -1));
                    return;
                }
            }
        }


        private void L10N()
        {
            Text = _engine.Localization.GetWithDefault("i18n_title_please_select_profile", "Please select Profile");
            btnCancel.Text = _engine.Localization.GetWithDefault("i18n_button_cancel", "Cancel");
            btnOK.Text = _engine.Localization.GetWithDefault("i18n_button_ok", "OK");
            linkChangeLicense.Text = _engine.Localization.GetWithDefault("i18n_change_license", "Change License");
            linkCustomProfiles.Text = _engine.Localization.GetWithDefault("i18n_lbl_custom_profile", "Custom Profiles");
        }

        /// <summary>
        /// Static like SelectedProfile; it is reset in Load and set only by the change-license
        /// link.
        /// </summary>
        public static bool LicenseChangeRequested;

        private void treeViewProfileBrowser_SelectNode(object sender, TreeViewEventArgs e)
        {
            if (e.Node is not null)
            {
                // Expanding or collapsing a binder selects it, which raises AfterSelect and keeps
                // SelectedProfile in step with the node just toggled.
                treeViewProfileBrowser.SelectedNode = e.Node;
            }
        }
    }
}
