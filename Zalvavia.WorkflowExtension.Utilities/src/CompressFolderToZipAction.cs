/*
 * Packs the files under a folder into a ZIP archive, optionally password protected, using
 * ZipUnzip.ZipFiles. A non-empty password is first passed through the engine's Decrypt. Each file
 * under the folder whose full path matches the filter regex is opened and read to prove it is
 * accessible, with retries while it is locked. An inaccessible file is reported but does not stop
 * the archive; it only keeps the success variable at "false". An error string returned by ZipFiles
 * is handled like an exception. Errors become a finding when report_error is true, and go to the
 * error variable when one is named.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace Zalvavia.Workflow.Extension.Utilities;

public class CompressFolderToZipAction : IWorkflowExtensionAction
{
  private readonly IWorkflowEngine _engine;
  private readonly ZipUnzip _zipUnzip;
  private readonly ILogger<CompressFolderToZipAction> _logger;

  public IEnumerable<string> Parameters { get; } = new HashSet<string>
  {
    "path",
    "zip_name",
    "password",
    "filter",
    "save_success_to",
    "report_error",
    "save_error_to",
    "include_root_folder"
  };

  public CompressFolderToZipAction(
      IWorkflowEngine engine,
      ZipUnzip zipUnzip,
      ILogger<CompressFolderToZipAction> logger)
  {
    _engine = engine;
    _zipUnzip = zipUnzip;
    _logger = logger;
  }

  public string Id => ActionIds.CompressFolderToZip.ToString();

  public string Category => "Tools and Utilities";

  public string Subject => "Compress and Extract";

  public string Name => "Create ZIP archive";

  public string LicenseKey => "ZIP";

  public void Execute(
      IWorkflowAction action,
      IActionParameters parameters)
  {
    var path = parameters.GetParameterResolved("path", false) ?? string.Empty;
    // Without zip_name, the archive is path/zip.zip, which sits inside the folder being packed.
    var zipName = parameters.GetParameterResolved("zip_name", false, Path.Combine(path, "zip.zip"));
    var password = parameters.GetParameterResolved("password", false, "");
    var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, "").Trim();
    var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
    var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, "").Trim();
    var filter = parameters.GetParameterResolved("filter", false, ".*");
    var includeRootFolder = _engine.BoolFromString(parameters.GetParameterResolved("include_root_folder", false, "false"));

    if (string.IsNullOrEmpty(filter))
    {
      filter = ".*";
    }

    // Success starts as "false" and becomes "true" only after ZipFiles returns no error and every
    // checked file was accessible.
    if (!string.IsNullOrEmpty(saveSuccessTo))
    {
      _engine.SetVariable(saveSuccessTo, "false");
    }

    // Only a non-empty password goes through Decrypt; an empty one reaches ZipFiles unchanged.
    if (!string.IsNullOrEmpty(password))
    {
      password = _engine.Decrypt(password);
    }

    if (string.IsNullOrEmpty(path))
    {
      if (reportError)
      {
        _engine.Reporting.AddFinding(action, null, null, "Error", false, false, false, "Path not specified");
      }

      if (!string.IsNullOrEmpty(saveErrorTo))
      {
        _engine.SetVariable(saveErrorTo, "Path not specified");
      }
      return;
    }
    byte[] buffer;

    var createArchive = true;
    try
    {
      // Enumerating a missing or unreadable folder throws here, which ends the action through the
      // outer catch.
      foreach (var inputFile in Directory.EnumerateFiles(path, "*.*", SearchOption.AllDirectories))
      {
        var success = false;
        // The regex is unanchored and tested against the full path. ".*" matches every file, while
        // "\.xml$" keeps only paths ending in .xml.
        if (Regex.IsMatch(inputFile, filter))
        {
          var loops = 0;
          // There are up to 500 attempts 100 ms apart, so one locked file can hold the action for
          // about 50 seconds before it is given up.
          while (!success && loops < 500)
          {
            try
            {
              var input = File.OpenRead(inputFile);
              buffer = new byte[10];
              input.Read(buffer, 0, buffer.Length);
              success = true;
              input.Close();
            }
            catch (Exception ex)
            {
              _logger.LogError(ex, ex.Message);
              Thread.Sleep(100);
              loops++;
            }
          }

          if (!success)
          {
            if (reportError)
            {
              _engine.Reporting.AddFinding(action, null, null, "Error", false, false, false, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_file", "Error accessing ") + inputFile);
            }
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
              _engine.SetVariable(saveErrorTo, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_file", "Error accessing ") + inputFile);
            }
            createArchive = false;
          }
        }
      }
    }
    catch(Exception ex)
    {
      if (reportError)
      {
        _engine.Reporting.AddFinding(action, null, null, "Error", false, false, false, ex.Message);
      }
      if (!string.IsNullOrEmpty(saveErrorTo))
      {
        _engine.SetVariable(saveErrorTo, ex.Message);
      }
      return;
    }
    // If the file exists, remove it
    try
    {
      // Any error from the delete is swallowed, so the steps that follow decide the outcome.
      File.Delete(Path.Combine(zipName));
    }
    catch { }

    // Path.GetDirectoryName is empty for a bare file name; such a ZIP is written relative to the
    // working directory, and no directory is created.
    if (!string.IsNullOrEmpty(Path.GetDirectoryName(zipName)) && !Directory.Exists(Path.GetDirectoryName(zipName)))
    {
      try
      {
        Directory.CreateDirectory(Path.GetDirectoryName(zipName));
      }
      catch (Exception ex)
      {
        if (reportError)
        {
          _engine.Reporting.AddFinding(action, null, null, "Error", false, false, false, ex.Message);
        }
        if (!string.IsNullOrEmpty(saveErrorTo))
        {
          _engine.SetVariable(saveErrorTo, ex.Message);
        }
        return;
      }
    }

    try
    {
      // The last argument is the negation of include_root_folder, so the default "false" passes
      // true.
      var errorMsg = _zipUnzip.ZipFiles(path, zipName, password, filter, !includeRootFolder);
      // ZipFiles signals failure with a non-empty message. Throwing it sends that failure through
      // the same logging and reporting as any other exception.
      if (!string.IsNullOrEmpty(errorMsg))
      {
        throw new Exception(errorMsg);
      }
      if (!string.IsNullOrEmpty(saveSuccessTo) && createArchive)
      {
        _engine.SetVariable(saveSuccessTo, "true");
      }
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Error compressing files");

      if (reportError)
      {
        _engine.Reporting.AddFinding(action, null, null, "Error", false, false, false, ex.Message);
      }

      if (!string.IsNullOrEmpty(saveErrorTo))
      {
        _engine.SetVariable(saveErrorTo, ex.Message);
      }
    }
  }
}
