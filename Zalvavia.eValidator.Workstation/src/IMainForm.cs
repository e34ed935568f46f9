using Zalvavia.eValidator.SharedLib;

using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Zalvavia.eValidator.Workstation
{
    /// <summary>
    /// Interface for the main form view. Exposes members for the presenter to call.
    /// </summary>
    public interface IMainForm: IForm, IDialogManager
    {
        #region Properties

        /// <summary>
        /// Gets or sets the currently selected UI platform.
        /// </summary>
        /// <value>
        /// The selected UI platform.
        /// </value>
        string SelectedApp { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Resets the UI.
        /// </summary>
        /// <param name="promptUser">if set to <c>true</c> [prompt user].</param>
        /// <param name="populateTree">If set to false, forms won't repoulate the tree view synchronously</param>
        void ResetResults(bool promptUser, bool populateTree = true);

        /// <summary>
        /// Updates the UI progress indicator.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="note">The note.</param>
        void UpdateProgress(string step = null, string note = null);

        /// <summary>
        /// Sets a note in the UI corresponding to a specified message-guid, with a message guid
        /// is provided to update the guid associated with the note.
        /// </summary>
        /// <param name="guid">The guid.</param>
        /// <param name="newGuid">The new message guid to associate with the note.</param>
        void SetResults(string guid, string newGuid);

        /// <summary>
        /// Updates the UI totals.
        /// </summary>
        void UpdateTotals();

        /// <summary>
        /// Gets the profile picture from the UI. The UI maintains an image list of the
        /// profile icons.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns></returns>
        Image GetProfilePicture(string profile);

        /// <summary>
        /// Sets the cursor in the UI.  The default is wait cursor.
        /// </summary>
        /// <param name="isWait">if set to <c>true</c> show the wait cursor [is wait].</param>
        void SetCursor(bool isWait = false);

        /// <summary>
        /// Displays the report folder selection dialog.
        /// </summary>
        void SelectReportFolder();

        /// <summary>
        /// Instructs the UI to close.
        /// </summary>
        void CloseProgram();

        /// <summary>
        /// Gets the main form presenter.
        /// </summary>
        /// <returns></returns>
        PMainForm GetPresenter();

        /// <summary>
        /// Resets the results tree and populates it with new results.
        /// </summary>
        /// <param name="doReset">If set to <c>true</c> [do reset].</param>
        void PopulateBinderPanel(bool doReset);

        /// <summary>
        /// Adds the file to the recent items list, with a label.
        /// </summary>
        /// <param name="file">The file to re-open.</param>
        /// <param name="label">The label</param>
        void AddToRecentItems(string file, string label);

        /// <summary>
        /// Selects node by guid or search text.
        /// </summary>
        /// <param name="guid">The guid.</param>
        void SelectItem(string guid, string searchText);

        /// <summary>
        /// Adds a directory to the recent apps list.
        /// </summary>
        /// <param name="path">The path.</param>
        void AddToRecentApps(string path);

        /// <summary>
        /// Gets the recent apps list.
        /// </summary>
        /// <returns></returns>
        List<string> GetRecentApps();

        /// <summary>
        /// Replaces the profile name shown in the view with the given name; the view only displays
        /// it and does not rename any stored profile.
        /// </summary>
        void UpdateProfileName(string newName);

        /// <summary>
        /// Populates the details panel.
        /// </summary>
        void PopulateDetailsPanel();

        /// <summary>
        /// Shows the advertisement area, with placement depending on whether the form has a parent
        /// window.
        /// </summary>
        void ShowAds(bool hasParent);
        /// <summary>
        /// Drives the external wait indicator: isShow opens or closes it, showProgress adds a
        /// progress display and allowCancel lets the user abort the running work.
        /// </summary>
        void ShowWaitExt(string text, bool showProgress, bool isShow, bool allowCancel);
        /// <summary>
        /// Toggles checkboxes on the profile nodes so several profiles can be selected at once.
        /// </summary>
        void SetSelectedProfileCheckboxes(bool showCheckBoxes);
        /// <summary>
        /// Refreshes the view's record of which tree nodes are currently visible; the result stays
        /// in the view rather than being returned.
        /// </summary>
        void GetVisibleNodes();
        /// <summary>
        /// Leaves only the selected profiles in the tree and expands them, so it should follow
        /// profile selection.
        /// </summary>
        void HideNotSelectedProfilesAndExpandSelected();

        #endregion Methods
    }
}
