using System;
using System.IO;
using System.Text.RegularExpressions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Common
{
    /// <summary>
    /// Collection of extension methods for <see cref="IWorkflowEngine"/>.
    /// </summary>
    public static class WorkflowEngineExtensions
    {
    /// <summary>
    /// Converts string to NULLABLE bool, delegates to <see cref="IWorkflowEngine.BoolFromString"/>.
    /// </summary>
    /// <param name="engine">The Workflow Engine.</param>
    /// <param name="value">Value.</param>
    /// <returns>A nullable bool.</returns>
    public static bool? NullableBoolFromString(this IWorkflowEngine engine, string value)
    {
      // Null or empty input gives null instead of being handed to BoolFromString, so "not set"
      // stays distinct from false.
      return string.IsNullOrEmpty(value)
        ? null
        : engine.BoolFromString(value);
    }

    /// <summary>
    /// Adds text information (for example, to internal variable r_notes_for_mail).
    /// </summary>
    /// <param name="engine">The Workflow Engine.</param>
    /// <param name="variableName">Name of variable to enhance.</param>
    /// <param name="text">The text to add.</param>
    /// <param name="suppressDuplicates">If text that should be added is already part of variable, nothing will be added (default false).</param>
    public static void AddTextToVariable(this IWorkflowEngine engine, string variableName, string text, bool suppressDuplicates = false)
    {
      // Without a variable name there is nothing to update, so the call does nothing.
      if (string.IsNullOrEmpty(variableName))
      {
        return;
      }

      // string.Empty is passed as the default, so a variable that is not set starts empty.
      engine.ReplaceVariable(variableName, e =>
      {
        // The duplicate check is a substring match, so text already contained inside a longer note
        // also counts as present.
        if (!suppressDuplicates || !e.Contains(text))
        {
          // The separator goes only between entries: "" plus "a" gives "a", then adding "b" gives
          // "a | b".
          if (!string.IsNullOrEmpty(e))
          {
            e += " | ";
          }

          e += text;
        }

        return e;
      }, string.Empty);
    }

    /// <summary>
    /// Removes the Workflow APP path from specified <paramref name="path"/>.
    /// </summary>
    /// <param name="engine">The Workflow Engine.</param>
    /// <param name="path">Path from which the Workflow App Path should to be removed.</param>
    /// <param name="removeLastSlash">If true the last slash is removed, too.</param>
    /// <returns>New path or <paramref name="path"/> if r_app_path is not set.</returns>
    public static string RemoveAppPathFromPath(this IWorkflowEngine engine, string path, bool removeLastSlash = false)
    {
      // Null or empty paths are returned unchanged without reading r_app_path.
      if (string.IsNullOrEmpty(path))
      {
        return path;
      }

      string appPath = engine.GetVariable("r_app_path", string.Empty);
      if (string.IsNullOrEmpty(appPath))
      {
        return path;
      }

      if (removeLastSlash)
      {
        // The separator is appended so the slash after the app path is removed too, instead of
        // being left as a leading slash.
        appPath += Path.DirectorySeparatorChar;
      }

      // Replace removes every occurrence of the app path, not only a leading one, and compares
      // case-sensitively. With removeLastSlash and app path "C:\App", "C:\App\data\x" becomes
      // "data\x".
      return path.Replace(appPath, string.Empty);
    }

    /// <summary>
    /// Determines if <paramref name="address"/> is web (http(s)) link or e-mail.
    /// </summary>
    /// <param name="engine">The Workflow Engine.</param>
    /// <param name="address">Address for examination.</param>
    /// <returns>True or false.</returns>
    public static bool IsWebLinkOrEMail(this IWorkflowEngine engine, string address)
    {
      try
      {
        string pattern = engine.GetVariable("r_weblink_pattern", "^(?i)https://|^(?i)http://|[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\\.(?:[a-zA-Z]{2}|(?i)com|org|net|edu|gov|mil|biz|info|mobi|name|aero|asia|jobs|museum)$|^(?i)file://");
        // The pattern comes from r_weblink_pattern when that variable is set. An invalid pattern
        // or a null address throws, and the catch below turns that into false.
        Regex r = new(pattern);
        return r.Match(address).Success;
      }
      catch
      {
        // invalid input
        return false;
      }
    }

    /// <summary>
    /// Sets the specified workflow variables to an empty string.
    /// </summary>
    /// <param name="engine">The Workflow Engine.</param>
    /// <param name="variableNames">An array of variables names to set to string empty.</param>
    public static void SetVariablesToEmptyString(this IWorkflowEngine engine, params string[] variableNames)
    {
      foreach (string variableName in variableNames)
      {
        // Null or empty names are skipped, so one bad entry does not stop the remaining variables
        // from being cleared.
        if (!string.IsNullOrEmpty(variableName))
        {
          engine.SetVariable(variableName, string.Empty);
        }
      }
    }

    /// <summary>
    /// Sets an error, reports an error if specified and logs the error into the logger.
    /// </summary>
    /// <param name="engine">The Workflow Engine.</param>
    /// <param name="logger">Logger.</param>
    /// <param name="action">The workflow action needed for error reporting.</param>
    /// <param name="exc">The exception.</param>
    /// <param name="subject">Subject of the error.</param>
    /// <param name="reportError">If true, the exception will be reported.</param>
    /// <param name="saveErrorTo">Variable to save error message to.</param>
    public static void SetError(this IWorkflowEngine engine, ILogger logger, IWorkflowAction action, Exception exc, string subject, bool reportError, string saveErrorTo)
    {
      string subjectLoc = string.IsNullOrEmpty(subject) ? "Error" : subject;
      string subjectForReport = subjectLoc;
      // For i18n keys, the log and the saved variable get the translated text, while the report
      // gets the wrapped key.
      if (subject != null && subject.StartsWith("i18n"))
      {
        subjectLoc = engine.Localization.Get(subject);
        subjectForReport = engine.Localization.AddWrapper(subject);
      }

      // The exception message is passed through localization, so messages that are i18n keys are
      // translated before being stored.
      string messageLoc = engine.Localization.Get(exc.Message);

      if (reportError)
      {
        engine.Reporting.AddFinding(action, null, null, subjectForReport, false, false, false, engine.Localization.AddWrapper(exc.Message));
      }

      if (!string.IsNullOrEmpty(saveErrorTo))
      {
        // With no subject, only the message is stored and the default "Error" is left out.
        // Otherwise the value is "subject / message".
        if (string.IsNullOrEmpty(subject))
        {
          engine.SetVariable(saveErrorTo, messageLoc);
        }
        else
        {
          engine.SetVariable(saveErrorTo, $"{subjectLoc} / {messageLoc}");
        }
      }

      logger.LogError(exc, subjectLoc);
    }
  }
}
