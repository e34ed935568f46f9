namespace Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository
{
    /// <summary>
    /// Selects which permission set is reported: file, folder, or the effective set across several
    /// entries.
    /// </summary>
    public enum PropertiesInfoModeDto
    {
        /// <summary>
        /// Für Dateien gültige Rechte
        /// </summary>
        SingleFile = 0,
        /// <summary>
        /// Für Verzeichnisse gültige Rechte
        /// </summary>
        SingleFolder = 1,
        /// <summary>
        /// Effektive Rechte, wenn Rechte rekursiv auf Einträge des selben Typs vererbt sind
        /// </summary>
        Multiple = 2
    }
}
