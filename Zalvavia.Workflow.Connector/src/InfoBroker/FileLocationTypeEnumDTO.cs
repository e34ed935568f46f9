namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v4
{
    /// <summary>
    /// Where a referenced file lives on the docuBridge side.
    /// </summary>
    public enum FileLocationTypeEnumDTO
    {
        MainStorage
    }
}
