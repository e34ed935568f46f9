/*
 * Holds the fixed Guid values that the workflow extension actions report, as text, from their Id
 * property; CheckAllowedKeywordsAction, for instance, returns
 * ActionIds.CheckAllowedKeywords.ToString(). The fields are static readonly rather than const
 * because C# allows no Guid constants, so each literal is parsed once, when the class is first
 * used. The braces in these literals do not reach the Id strings: Guid.ToString() with no format
 * argument uses the "D" format, which gives lowercase hex digits in 8-4-4-4-12 groups without
 * braces.
 */
using System;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

/// <summary>
/// The fields are ordered alphabetically by name, ignoring case. Each value must stay distinct,
/// because two actions given the same value would report identical Id strings. Changing a literal
/// changes the Id that the matching action reports.
/// </summary>
public static class ActionIds
{
    /// <summary>
    /// new Guid accepts the braced form used by every literal here. A malformed literal would throw
    /// FormatException while the static fields are initialized, and that surfaces as a
    /// TypeInitializationException on the first use of ActionIds.
    /// </summary>
    public static readonly Guid CheckAllowedKeywords = new Guid("{5D7BEC78-F7CC-4D3D-A1A0-BBE7804394D7}");
    public static readonly Guid CheckCorrectnessOfDocumentDefinitionUpdates = new Guid("{F77F6DF7-D872-49D9-BA7E-6737851C04C1}");
    public static readonly Guid CheckCorrectnessOfInitialContextOfUseDefinition = new Guid("{E03EA905-50F5-4161-ADCF-8165DE6ED092}");
    public static readonly Guid CheckCorrectnessOfKeywordDefinitionUpdates = new Guid("{6B2D689F-962F-4E1C-88AA-63EF56FCD6E8}");
    public static readonly Guid CheckExistenceOfApplicationReference = new Guid("{6A0CDC24-8570-451B-83D5-AE5D005487E5}");
    public static readonly Guid CheckExistenceOfReplacedContextOfUses = new Guid("{03CA3994-C5BC-4F5B-BF2E-8C7E8770B2CD}");
    public static readonly Guid CheckFileExistence_VALMEMEX = new Guid("{6D733804-E099-4CDF-A7C4-894DECAEB9D4}");
    public static readonly Guid CheckKeywordsProvidedOnce = new Guid("{0D3D24F9-5E74-4F48-9AD1-3699B3B6D6B4}");
    public static readonly Guid CheckObsoleteContextOfUseReplacements = new Guid("{8C325323-D0E2-4044-9DD3-F7DED7D5AF31}");
    public static readonly Guid CheckPriorityNumberChanged = new Guid("{F7704089-1415-40E9-AD4D-00C0BBD5A1E1}");
    public static readonly Guid CheckPromotionalRegulatoryContact = new Guid("{FC214F12-B671-48C6-8462-4CD837B9724F}");
    public static readonly Guid CheckReferencedDocumentIdentifiersDefined = new Guid("{E12FFFB6-FF88-4355-A776-FA3D90FBCDFC}");
    public static readonly Guid CheckRequiredKeywords = new Guid("{2C929836-0D4A-4F9C-93E2-66DB6A36CB78}");
    public static readonly Guid CheckSubmissionIdentifierReferenced = new Guid("{B52D07CE-BC7F-4A6C-920D-3159B9AD37D7}");
    public static readonly Guid ChecksumValue_SingleFile = new Guid("{ACADFD5F-1455-43A9-B933-5E86FABEF6A8}");
    public static readonly Guid CheckUniquenessOfApplicationIdentifier = new Guid("{ADE92907-890B-4982-9A95-E99B8F4F3DAE}");
    public static readonly Guid CheckUniquenessOfContextOfUseIdentifiers = new Guid("{4E9F59F0-5F7D-4E2B-B1B8-17A53D890870}");
    public static readonly Guid CheckUniquenessOfDocumentIdentifiers = new Guid("{84534C8E-804B-4E85-BAFB-29F6E5719AE5}");
    public static readonly Guid CheckUniquenessOfKeywordIdentifiers = new Guid("{0BE9A474-3BE2-4CB4-905D-859EEF48DA3B}");
    public static readonly Guid CheckUniquenessOfPriorityNumber = new Guid("{DBF8472B-EBC8-4F5E-A435-1A828780FB4D}");
    public static readonly Guid CheckUniquenessOfSubmissionRootIdentifier = new Guid("{A5A0564F-0FDB-4A8C-A4CB-949754D21713}");
    public static readonly Guid CheckUniquenessOfSubmissionUnitIdentifier = new Guid("{716945E1-B8A1-4549-93EB-F906FAA4E9AA}");
    public static readonly Guid CheckUniqueSequenceNumber = new Guid("{E907F109-DC97-4950-8510-1B05F42D2E53}");
    public static readonly Guid CheckValidityOfContextOfUseReplacements = new Guid("{AAA0EAA0-C905-40BF-81AB-942936303181}");
    public static readonly Guid CheckValuesNotChangeInLifecycle = new Guid("{A79FA9DC-E920-48ED-B7B8-A418E8CD47DF}");
    public static readonly Guid DeleteSelectedApplicationSequences = new Guid("{32556D7F-70C2-49AD-BA70-2A6E5B0F5976}");
    public static readonly Guid GetContactPartyDetails = new Guid("{0892114E-06FA-48C5-8B3B-5E3F8E080043}");
    public static readonly Guid GetCurrentViewForStudy = new Guid("{BC27E4AB-82FA-4ACF-B461-00228EC96B84}");
    public static readonly Guid GetDocumentDetails = new Guid("{0F8B95C6-57A7-42A5-BB85-A70A50355F78}");
    public static readonly Guid GetKeywordTypeAndDisplayText = new Guid("{46EE5DFB-3C61-4ED4-9BAE-BDEFBCEAC5C9}");
    public static readonly Guid GetLeafOrContextOfUse = new Guid("{5129EAC6-AA2F-4941-BE0B-7813A55F6C73}");
    public static readonly Guid GetRegulatoryActivitySummary = new Guid("{72E6E459-43B1-435E-B8E1-0D48BD6B5534}");
    public static readonly Guid PersistCurrentApplicationSequence = new Guid("{D604188A-DD86-4542-AC02-79FC1821986D}");
    public static readonly Guid SetApplicationScope = new Guid("{8256EA22-32F7-466B-8D23-4895B96E782C}");
    public static readonly Guid ValidateKeywordCodes = new Guid("{D5E15EC8-7673-49F0-A244-B67C24FEAE6F}");
    public static readonly Guid ValidateKeywordCodeSystems = new Guid("{1ACD0643-6B36-48AD-BF96-10D0A845EE39}");
}
