/*
 * An exception for a string that exceeds a length limit, carrying the string, the limit and
 * optionally the field name. Its message is a localized template fetched through the engine and
 * filled in with those values.
 */
using System;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt.Exceptions;

internal class StringTooLongException : Exception
{
    public string InputString { get; }
    public long MaxLength { get;  }
    public string? Field { get; }

    /// <summary>
    /// The template receives the string as {0} and the limit as {1}; Field stays null with this
    /// constructor.
    /// </summary>
    internal StringTooLongException(
        string inputString,
        long maxLength,
        IWorkflowEngine engine) :
        base(string.Format( engine.Localization.Get(LocalDef.I18N_TXT_RPT_ECTD_XPT_STRING_TO_LONG), inputString, maxLength)
            )
    {
        InputString = inputString;
        MaxLength = maxLength;
    }
    /// <summary>
    /// The field name fills {2} of a separate template and is also kept in Field.
    /// </summary>
    public StringTooLongException(
        string inputString,
        long maxLength,
        string field,
        IWorkflowEngine engine) :
        base(string.Format(engine.Localization.Get(LocalDef.I18N_TXT_RPT_ECTD_XPT_STRING_TO_LONG_FOR_FIELD),
            inputString,
            maxLength,
            field))
    {
        InputString = inputString;
        MaxLength = maxLength;
        Field = field;
    }
}
