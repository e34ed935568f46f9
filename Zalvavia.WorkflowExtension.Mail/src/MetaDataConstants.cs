namespace Zalvavia.Workflow.Extension.Mail;

/// <summary>
/// Contains constants for meta data.
/// </summary>
public static class MetaDataConstants
{
    //Categories
    public const string CategoryToolsAndUtilities = "Tools and Utilities";

    //Subjects
    public const string SubjectMail = "Mail";
}
