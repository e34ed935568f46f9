using System;
using System.Collections.Generic;
using System.IO;

namespace Zalvavia.Configuration;

/// <summary>
/// File access for configuration; FilesChanged lets sources react to changes on disk.
/// </summary>
public interface IConfigFileSystem
{
  Stream OpenStream(string path);
  void WriteAllBytes(string path, byte[] content);
  Stream OpenZipArchiveStream(string path, string pattern, bool recursive);
  IEnumerable<string> FindFiles(string path, string pattern, bool recursive);
  void CopyFile(string sourcePath, string destPath, bool overwrite = true);
  void CopyFolder(string sourcePath, string destPath, bool recursive = true);
  bool FolderExists(string path);
  event EventHandler<FileChangesEventArgs> FilesChanged;
}

/// <summary>
/// What a reader does when the configuration file is missing.
/// </summary>
public enum FileNotFoundAction
{
  ThrowException,
  ReturnNull,
  CreateDefault,
  /// <summary>A missing file is no error: the config type's built-in defaults (a new instance) apply.</summary>
  None,
  /// <summary>A missing file is not reported: nothing (null) is returned.</summary>
  ReportNothing,
  /// <summary>A new instance is written to the missing file and returned.</summary>
  SaveDefaultFile
}
