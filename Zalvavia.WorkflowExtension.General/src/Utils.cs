// ReSharper disable BuiltInTypeReferenceStyle

using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using static Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities.ActionReportingExtensions;

namespace Zalvavia.Workflow.Extension.General;


public static class Utils
{
	/// <summary>
	/// Recursively copies every file and subfolder of source under target, creating target if
	/// needed and overwriting files of the same name. Extra files already in target are kept.
	/// </summary>
	public static void CopyDirectory(DirectoryInfo source, DirectoryInfo target)
	{
		if (!Directory.Exists(target.FullName))
		{
			Directory.CreateDirectory(target.FullName);
		}

		foreach (FileInfo fi in source.GetFiles())
		{
			fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
		}
		foreach (DirectoryInfo di in source.GetDirectories())
		{
			DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(di.Name);
			CopyDirectory(di, nextTargetSubDir);
		}
	}

	/// <summary>
	/// Returns the path itself when the file exists and an empty string otherwise, including when
	/// the path names a folder.
	/// </summary>
	public static string FileExists(string path) => File.Exists(path) ? path : string.Empty;

	#region Private

	public enum FileCheckMode
	{
		notset = 0,
		single_folder = 1,
		single_file = 2,
		single_path = 4,
		files_in_folder = 8,
		files_recursively = 16,
		folders_recursively = 32,
		paths_in_folder = 64,
		paths_recursively = 128
	}
	#endregion
}
