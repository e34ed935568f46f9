namespace Zalvavia.eValidator.SharedLib;

/// <summary>
/// Folder and file pickers that start in a given folder; both return an empty string when the user
/// cancels.
/// </summary>
public static class ExtendedFolderBrowser
{
    public static string GetFolder(string initialFolder, string description, bool showNewFolderButton)
    {
        using var dialog = new FolderBrowserDialog
        {
            InitialDirectory = initialFolder,
            Description = description,
            UseDescriptionForTitle = true,
            ShowNewFolderButton = showNewFolderButton
        };
        return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : string.Empty;
    }

    public static string GetFile(string initialFolder, string title)
    {
        using var dialog = new OpenFileDialog { InitialDirectory = initialFolder, Title = title, RestoreDirectory = true };
        return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : string.Empty;
    }
}
