namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v4
{
    /// <summary>
    /// The levels of a registered document, keying the ids of its document, version and object.
    /// </summary>
    public enum ObjectLevelsEnumDTO
    {
        DocumentId,
        VersionId,
        ObjectId
    }
}
