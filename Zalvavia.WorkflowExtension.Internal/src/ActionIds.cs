/*
 * Holds the fixed Guid that identifies each internal workflow action. Each action class returns
 * its entry, converted with ToString, as its Id, so the Guid, not the class or display name, is
 * what gives an action its identity. The values are static readonly rather than const because C#
 * cannot declare a Guid struct as a constant. They are created once, when the class is first used.
 * Changing any value changes the Id the matching action reports.
 */
namespace Zalvavia.Workflow.Extension.Internal;

/// <summary>
/// Each field is named after the action it belongs to: Abort for AbortAction, AddADS for
/// AddADSAction, AddReportSectionItems for AddReportSectionItemsAction. The fields are public, so
/// other code can read an action's Id without creating the action.
/// </summary>
public static class ActionIds
{
    /// <summary>
    /// The Guid string constructor accepts the braces in the literal but does not keep them.
    /// Guid.ToString() uses the default D format, so AbortAction.Id reads
    /// a2254f8c-43ad-484a-a019-0f01c9580a64, in lowercase with no braces. Any code that compares
    /// Ids as strings has to use that form.
    /// </summary>
    public static readonly Guid Abort = new("{A2254F8C-43AD-484A-A019-0F01C9580A64}");
    /// <summary>
    /// AddADS through AddReportSectionItems are read by the Id properties of the matching action
    /// classes. The remaining entries follow the same scheme of one Guid per action name.
    /// </summary>
    public static readonly Guid AddADS = new("{00C62851-8870-4C0F-AFCD-DEFE7C88D2B2}");
    public static readonly Guid AddContextAttributes = new("{E630CD7C-0A15-4CCD-8F2D-30A49FDD1BC7}");
    public static readonly Guid AddReportContext = new("{23F23A7E-6E81-48B8-AF93-68E3AE510391}");
    public static readonly Guid AddReportPanel = new("{B74ABD44-69B3-411F-B602-163AA2756BB5}");
    public static readonly Guid AddReportSection = new("{B4461562-7609-41B9-A400-1272893AB82B}");
    public static readonly Guid AddReportSectionItems = new("{7AC12821-8BCA-4C06-8B21-F630DBC1BBDB}");
    public static readonly Guid ChangeSeverity = new("{19C62709-25BD-4B8C-83F2-31F87A7F4356}");
    public static readonly Guid ChangeWorkflowItemStatus = new("{061BFC9A-6200-4EDB-9E08-4EB40A5B4C52}");
    public static readonly Guid CheckADSCompatibility = new("{7131788E-39E4-4A48-A8EE-DEF458A11A35}");
    public static readonly Guid CheckDependsOn = new("{4F2105A2-A9F6-402F-92BC-165EAAF00ADF}");
    public static readonly Guid CheckLinkedTo = new("{7C885552-94FF-49A3-AEA2-3A809251BDAA}");
    public static readonly Guid CheckMetaId = new("{90524B61-613C-4329-AE58-F8D3E56E8534}");
    public static readonly Guid CheckSeverities = new("{35C50DAA-C1FB-4085-89C6-F776DE566D85}");
    public static readonly Guid CheckStylesheets = new("{9C3364A5-423E-49FD-8486-A6A649730A8C}");
    public static readonly Guid CheckVersion = new("{BCCBEA17-667C-4D96-A4D4-4A3EEA42576A}");
    public static readonly Guid CreateReportSnapshot = new("{F9C16644-64DF-4B69-A1E8-E71A6DC926CD}");
    public static readonly Guid DeleteADS = new("{27D38464-2E3D-482D-BF0A-1AB791E3519D}");
    public static readonly Guid DeleteReportContextFromDatabase = new("{F8C928E5-1942-49E5-875F-2F1CEEEB468C}");
    public static readonly Guid Dummy = new("{C7166E7E-F3E4-4DB9-B38D-BC8BFED8D91E}");
    public static readonly Guid GetActivityResults = new("{A3D61E5B-7666-4252-A9B6-30147B54F68A}");
    public static readonly Guid GetADS = new("{D4144E82-51B5-4A04-910C-5A5ADBA4C28E}");
    public static readonly Guid GetAppSeqsFromDatabase = new("{80D5EC04-52DD-4A21-BC26-FAD020544860}");
    public static readonly Guid GetConfigSetting = new("{8D47B975-5721-4028-983E-3A9BB96A52B1}");
    public static readonly Guid GetGroupResults = new("{C832E3E9-7AF6-480C-BD83-DF3D43F512A7}");
    public static readonly Guid GetLicenseDetails = new("{C5FE37A7-6EC1-4F17-A8F0-3E86CAF3CA6F}");
    public static readonly Guid GetReportContextsFromDatabase = new("{430E7638-AC7E-479E-A2CE-BE707575ED2F}");
    public static readonly Guid GetReportFromDatabase = new("{473B850A-8D91-474E-955A-3A37C9510DD3}");
    public static readonly Guid GetReportSnapshot = new("{20E39614-1B0B-4DE3-B80D-729E6F1D59B5}");
    public static readonly Guid GetResultFromOtherRule = new("{ADFE9E40-B27B-4274-B61B-46037C997035}");
    public static readonly Guid GetResults = new("{6DFC1107-6E00-48C7-A937-F09A7696B645}");
    public static readonly Guid GetResultsFromDatabase = new("{D2A9506F-04D9-4B46-875B-08BF1FBF73D4}");
    public static readonly Guid GetXmlReport = new("{20D1CBF0-E0FE-4CF4-B1DA-09ED6323BFF1}");
    public static readonly Guid IsReadyForAdam = new("{B0E67545-5326-4961-9C70-17309318AF0B}");
    public static readonly Guid ListADS = new("{3E2F514F-718F-450D-ADA6-F8CD13C7764E}");
    public static readonly Guid LoadCustomResources = new("{377646C9-3B75-4813-BD7B-804D6DBD36D0}");
    public static readonly Guid Localize = new("{E069B30F-ADA1-4DF7-AED1-506B60942058}");
    public static readonly Guid LocalizeFormatted = new("{6E107324-7403-441B-9197-BDE59FB5C6DC}");
    public static readonly Guid Log = new("{269D39CA-CC63-426B-A851-A9D21D81470C}");
    public static readonly Guid LogOutput = new("{AEA9B1C5-6EAF-435B-B1CA-9A75D953F6B9}");
    public static readonly Guid MakeUrl = new("{D59C8E0D-7547-4206-9A7C-C5E5923D4662}");
    public static readonly Guid ManageLog = new("{618C03DA-3B60-4E22-89A9-5101ED8EC44B}");
    public static readonly Guid PurgeResources = new("{089F4721-9549-4951-90BF-52D9C21CAAE3}");
    public static readonly Guid RunItem = new("{9D35A972-650D-47D3-ADDA-77A2B38D4E57}");
    public static readonly Guid SendSignal = new("{5C16883E-517C-40EB-98F2-1219BAB7A3EA}");
    public static readonly Guid SetActionParam = new("{3BE178DB-D4D7-456A-A7B2-1DF6FB2A765F}");
    public static readonly Guid SetNextRule = new("{1C009F4C-5F55-4B4F-A7F6-3F8999DE0345}");
    public static readonly Guid SetProgress = new("{03944344-FE1B-4BF1-A77D-B42CD0FC420A}");
    public static readonly Guid UpdateReportFinding = new("{D37DD038-E6F1-4B98-8C36-C092F7F6A15E}");
    public static readonly Guid Wait = new("{515DAADF-B92E-4D5F-B530-B9FAB26EE4FB}");
    public static readonly Guid WhoCalledMe = new("{C6F7170D-C20C-4FCA-A4E4-DE3CAF720B0B}");
}
