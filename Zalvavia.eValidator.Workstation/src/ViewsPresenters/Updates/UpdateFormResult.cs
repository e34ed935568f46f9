namespace Zalvavia.eValidator.Workstation.ViewsPresenters.Updates
{
    /// <summary>
    /// Results to return from UpdateAppForm
    /// </summary>
    public enum UpdateFormResult
    {
        /// <summary>
        /// The application should shut down, for example so an update can be installed.
        /// </summary>
        CloseProgram,
        /// <summary>
        /// A configuration update should be run instead of closing.
        /// </summary>
        ExecuteConfigurationUpdate,
        /// <summary>
        /// The dialog closed without asking for any follow-up action.
        /// </summary>
        None
    }
}
