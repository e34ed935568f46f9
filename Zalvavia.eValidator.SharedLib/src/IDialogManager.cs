namespace Zalvavia.eValidator.SharedLib
{
    public interface IDialogManager
    {
        /// <summary>
        /// Show a meassage window
        /// </summary>
        void ShowMessage(String text, MessageBoxIcon icon);

        /// <summary>
        /// Show a message window with options to answer
        /// </summary>
        /// <param name="text">The message text</param>
        /// <param name="isThreeState">If set to true makes the dialog a 3 option dialog with Yes, No and cancel buttons</param>
        /// <param name="icon">Influences the displayed icon</param>
        DialogResult ShowMessagePrompt(String text, bool isThreeState = false, MessageBoxIcon icon = MessageBoxIcon.Question);

        /// <summary>
        /// Meassage with progress bar or text
        /// </summary>
        void ShowWait(String text, bool showProgress, bool isShow);

        /// <summary>
        /// Change progress dialog text 
        /// </summary>
        void SetWaitText(String text);

        /// <summary>
        /// Change progress dialog progress
        /// </summary>
        void SetWaitProgress(int max, int current, String text = null);
    }
}
