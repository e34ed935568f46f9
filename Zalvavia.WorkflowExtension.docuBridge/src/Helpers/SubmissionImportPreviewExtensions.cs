using System;
using System.Linq;
using Zalvavia.Workflow.Connector.DataTypes;

namespace Zalvavia.Workflow.Extension.docuBridge.Helpers;

public static class SubmissionImportPreviewExtensions
{
    /// <summary>
    /// A preview that the server could not read carries its error message.
    /// </summary>
    public static bool HasError(this SubmissionImportPreview preview) => !string.IsNullOrEmpty(preview.ErrorMessage);

    /// <summary>
    /// Any submission can start a new application (no container); into an existing application
    /// only one whose version number (sequence) the application does not hold yet.
    /// </summary>
    public static bool CanImportTo(this SubmissionImportPreview preview, Document container) =>
        container == null || !container.Versions.Any(v => string.Equals(v.VersionNo, preview.EnforceVersionNo, StringComparison.OrdinalIgnoreCase));

    public static ImportSubmission ToImportDto(this SubmissionImportPreview preview, bool setAsCurrentVersion, bool includeHyperlinks, bool includeBookmarks, string groupedChildApp, string groupedChildSeq) => new()
    {
        Path = preview.Path,
        AttributePresets = preview.AttributePresets,
        SetAsCurrentVersion = setAsCurrentVersion,
        IncludeHyperlinks = includeHyperlinks,
        IncludeBookmarks = includeBookmarks,
        GroupedChildApp = groupedChildApp,
        GroupedChildSeq = groupedChildSeq
    };
}
