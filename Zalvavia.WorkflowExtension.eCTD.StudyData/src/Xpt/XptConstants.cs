/*
 * Gathers the fixed header records of the SAS transport format, the element names of the XML form
 * that XptXmlReader parses and XptXmlWriter emits, and the date patterns for the XML and native
 * forms. Reader and writer share every tag constant, so changing a value changes both what is
 * written and what is accepted, and XML written before the change no longer parses.
 */
namespace Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt;

public static class XptConstants
{
    // Hard-coded paddings for SAS file format, see
    // http://support.sas.com/techsup/faqs/SAS_XPORT_HEADER.html
    public const string LibraryHeader = "HEADER RECORD*******LIBRARY HEADER RECORD!!!!!!!000000000000000000000000000000";
    /// <summary>
    /// Shorter than LibraryHeader. Per the comment below, writing appends MemberHeaderWriteSuffix,
    /// so a change to either constant alters the written member header.
    /// </summary>
    public const string MemberHeader = "HEADER RECORD*******MEMBER  HEADER RECORD!!!!!!!000000000000000001600000000";
    // Suffix appended to the member header when writing.
    public const string MemberHeaderWriteSuffix = "140";
    public const string DscrptrHeader = "HEADER RECORD*******DSCRPTR HEADER RECORD!!!!!!!000000000000000000000000000000";
    public const string NamestrHeader = "HEADER RECORD*******NAMESTR HEADER RECORD!!!!!!!000000";
    /// <summary>
    /// NamestrHeader is the text before this format's {0} placeholder, so it matches only the fixed
    /// start of a record whose middle digits are filled in through string.Format.
    /// </summary>
    public const string NameStrHeaderFormat = "HEADER RECORD*******NAMESTR HEADER RECORD!!!!!!!000000{0}00000000000000000000";
    public const string ObsHeader = "HEADER RECORD*******OBS     HEADER RECORD!!!!!!!000000000000000000000000000000";
    public const string SasDataSetIsCreated = "SASDATA";
    public const int LineWidth = 80;


    public const string XmlTagDocument = "XptDocument";
    public const string XmlTagDocumentMetadata = "Metadata";
    public const string XmlTagDocumentMetadataSasVersion = "SasVersion";
    public const string XmlTagDocumentMetadataOperatingSystem = "OperatingSystem";
    public const string XmlTagDocumentMetadataCreationDate = "CreationDate";
    public const string XmlTagDocumentMetadataModificationDate = "ModificationDate";

    // Entry per XPT member
    public const string XmlTagMember = "Member";
    /// <summary>
    /// Written as an attribute of Member rather than a child element. XptXmlReader finds it with
    /// MoveToAttribute and throws when it is absent.
    /// </summary>
    public const string XmlTagMemberName = "Name";
    /// <summary>
    /// Same text as the document-level Metadata tag, so the two are told apart only by position:
    /// inside Member versus directly under the root.
    /// </summary>
    public const string XmlTagMemberMetadata = "Metadata";
    public const string XmlTagMemberMetadataIsDataSetCreated = "IsDataSetCreated";
    public const string XmlTagMemberMetadataDataSetLabel = "DataSetLabel";
    public const string XmlTagMemberMetadataDataSetType = "DataSetType";
    public const string XmlTagMemberMetadataSasVersion = "SasVersion";
    public const string XmlTagMemberMetadataOperatingSystem = "OperatingSystem";
    public const string XmlTagMemberMetadataCreationDate = "CreationDate";
    public const string XmlTagMemberMetadataModificationDate = "ModificationDate";

    // Inside a member there are either NameStr or Observation entries
    public const string XmlTagNameStrs = "NameStrs";

    // NameStr entry per field
    public const string XmlTagNameStr = "NameStr";
    public const string XmlTagNameStrType = "Type";
    public const string XmlTagNameStrHashOfName = "HashOfName";
    public const string XmlTagNameStrLength = "Length";
    public const string XmlTagNameStrIndex = "Index";
    /// <summary>
    /// Each field's Name value also becomes the element name of its value inside every Observation,
    /// so it must be a valid XML name.
    /// </summary>
    public const string XmlTagNameStrName = "Name";
    public const string XmlTagNameStrLabel = "Label";
    public const string XmlTagNameStrFormat = "Format";
    public const string XmlTagNameStrFormatFieldLength = "FormatFieldLength";
    public const string XmlTagNameStrFormatNumberOfDecimals = "FormatNumberOfDecimals";
    public const string XmlTagNameStrFormatJustification = "FormatJustification";
    public const string XmlTagNameStrInputFormat = "InputFormat";
    public const string XmlTagNameStrInputFormatLength = "InputFormatLength";
    public const string XmlTagNameStrInputFormatDecimals = "InputFormatDecimals";
    public const string XmlTagNameStrPosition = "Position";

    // Observations, value per field
    public const string XmlTagObservations = "Observations";
    public const string XmlTagObservation = "Observation";

    /// <summary>
    /// XptXmlReader parses this with DateTime.ParseExact under the invariant culture, so written
    /// dates must match it character for character.
    /// </summary>
    public const string XmlDateFormat = "dd-MM-yy HH:mm:ss"; // eg. 15-05-21 09:56:15
    public const string NativeDateFormat = "ddMMMyy:HH:mm:ss"; // eg. 15MAY21:09:56:15
}

/// <summary>
/// The values 1 and 2 are the variable type codes of the transport format's namestr record. In the
/// XML form the member name is written instead, and on reading only Char fields keep their values
/// as strings.
/// </summary>
public enum XptNameStrType
{
    // Regarding alignment and justification see http://support.sas.com/techsup/faqs/SAS_XPORT_HEADER.html
    // and http://support.sas.com/kb/24/811.html
    Numeric = 1, // Right aligned, with left fill of binary zeroes
    Char = 2, // Left aligned with right fill of blanks
}

/// <summary>
/// In the XML form this is written by name, Left or Right, and parsed back with Enum.TryParse.
/// </summary>
public enum XptJustification
{
    Left = 0,
    Right = 1
}
