/*
 * Plain holder for one leaf's life-cycle properties, with ID, title, href, operation, checksum and
 * checksum type, modified-file reference and sequence number all kept as strings.
 */
namespace Zalvavia.Workflow.Extension.eCTD.JP;

#region Class used for life cycle management
internal class PropertiesLCM
{
    public string Id;
    public string Title;
    public string Href;
    public string Operation;
    public string Checksum;
    public string ChecksumType;
    public string Modified;
    public string SequenceNumber;

    /// <summary>
    /// Copies each argument into the field of the same name without any check, so null or empty
    /// values are stored as given.
    /// </summary>
    internal PropertiesLCM(
    string id,
    string title,
    string href,
    string operation,
    string checksum,
    string checksumType,
    string modified,
    string sequenceNumber)
    {
        this.Id = id;
        this.Title = title;
        this.Href = href;
        this.Operation = operation;
        this.Checksum = checksum;
        this.ChecksumType = checksumType;
        this.Modified = modified;
        this.SequenceNumber = sequenceNumber;
    }
}
#endregion
