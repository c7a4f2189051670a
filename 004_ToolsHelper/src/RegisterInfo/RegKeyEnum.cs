namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// Key names in the registration ini: the edition's name, its encrypted install time and
    /// version, and the per-device import and export counters.
    /// </summary>
    public enum RegKeyEnum
    {
        AppName,
        SoftData,
        VersionNumber,
        ExportNum,
        ImportNum,
        ExportedSong,
        ImportedSong,
        eitunesexportnum,
        eitunesimportnum,
        EXPORT_BOOK_U,
        IMPORT_BOOK_U
    }
}
