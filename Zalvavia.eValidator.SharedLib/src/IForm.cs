namespace Zalvavia.eValidator.SharedLib
{
    /// <summary>
    /// Simplifies and standardizes the form interface
    /// </summary>
    public interface IForm : IDialogManager
    {
        /// <summary>
        /// (Un)Lock the forms primary controls (Buttons, ...)
        /// </summary>
        void DisableEnableControls(bool buttonsOnly = false);

        /// <summary>
        /// Populate the grid
        /// </summary>
        void LoadAndPopulateProfile();
    }
}
