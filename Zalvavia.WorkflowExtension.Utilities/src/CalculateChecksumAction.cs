/*
 * Computes a lowercase hex checksum of either a string or a file and stores it in a workflow
 * variable. The algorithm name selects SHA-256 or SM3, and anything else gives MD5. A non-empty
 * source_string takes priority over source_file. A source_file that is named but missing ends the
 * action early with a finding, an error variable, or both. Exceptions during hashing are reported
 * the same way, using the exception message.
 */
using Zalvavia.Cryptography;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zalvavia.Workflow.Extension.Utilities;

public class CalculateChecksumAction : IWorkflowExtensionAction
{
  private readonly IWorkflowEngine _engine;

  public IEnumerable<string> Parameters { get; } = new HashSet<string>
  {
    "source_file",
    "source_string",
    "algorithm",
    "save_checksum_to",
    "report_error",
    "save_error_to"
  };

  public CalculateChecksumAction(
      IWorkflowEngine engine)
  {
    _engine = engine;
  }

  public string Id => ActionIds.CalculateChecksum.ToString();

  public string Category => "Tools and Utilities";

  public string Subject => "Checksums";

  public string Name => "Calculate Checksum";

  public string LicenseKey => "General";

  public void Execute(
      IWorkflowAction action,
      IActionParameters parameters)
  {
    var sourceFile = parameters.GetParameterResolved("source_file", false, string.Empty);
    var sourceString = parameters.GetParameterResolved("source_string", false, string.Empty);
    var algorithm = parameters.GetParameterResolved("algorithm", false, "md5");
    var saveChecksumTo = parameters.GetParameterResolved("save_checksum_to", false, string.Empty).Trim();
    var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
    var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();

    // An algorithm parameter that resolves to empty falls back to md5, the same as when it is
    // absent.
    if (string.IsNullOrEmpty(algorithm))
    {
      algorithm = "md5";
    }

    IHashAlgorithm hashAlgorithm;

    // "sha-256" and "sha256" match in any letter case, and "sm3" matches using the current
    // culture's case rules. Every other value, including unknown names, silently becomes MD5.
    if ( algorithm.Equals("sha-256", StringComparison.InvariantCultureIgnoreCase) ||
         algorithm.Equals("sha256", StringComparison.InvariantCultureIgnoreCase) )
    {
      hashAlgorithm = HashAlgorithms.SHA256;
    }
    else if (algorithm.Equals("sm3", StringComparison.CurrentCultureIgnoreCase))
    {
      hashAlgorithm = HashAlgorithms.SM3;
    }
    else
    {
      hashAlgorithm = HashAlgorithms.MD5;
    }

    // Only an explicitly named file is checked here. With both sources empty, the action continues
    // and stores an empty checksum.
    if (!string.IsNullOrEmpty(sourceFile) &&
        !File.Exists(sourceFile))
    {
      if (reportError)
      {
        _engine.Reporting.AddFinding(action, null, null, "Error", false, false, false, sourceFile + _engine.Localization.AddWrapper("i18n_does_not_exist"));
      }

      if (!string.IsNullOrEmpty(saveErrorTo))
      {
        _engine.SetVariable(saveErrorTo, "File not found: " + sourceFile);
      }
      return;
    }

    string checksumItem = "";
    try
    {
      string hash = "";
      if (!string.IsNullOrEmpty(sourceString))
      {
        checksumItem = sourceString;
        // The string is hashed as its UTF-8 bytes. Convert.ToHexString returns uppercase digits,
        // which are lowered, so bytes 0xAB,0x01 become "ab01".
        hash = Convert.ToHexString(hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(checksumItem))).ToLower();
      }
      else if (File.Exists(sourceFile))
      {
        checksumItem = sourceFile;
        using FileStream stream = File.OpenRead(sourceFile);
        hash = Convert.ToHexString(hashAlgorithm.ComputeHash(stream)).ToLower();
      }

      if (!string.IsNullOrEmpty(saveChecksumTo))
      {
        _engine.SetVariable(saveChecksumTo, hash);
      }
    }
    catch (Exception ex)
    {
      if (reportError)
      {
        _engine.Reporting.AddFinding(action, null, null, checksumItem, false, false, false, ex.Message);
      }

      if (!string.IsNullOrEmpty(saveErrorTo))
      {
        _engine.SetVariable(saveErrorTo, ex.Message);
      }
    }
  }
}
