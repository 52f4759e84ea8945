namespace SelroLia.DOCs.Data.Dialogs
{
    // Server-side (SelroLia.DOCs.Data) twin of the client enum in Configuration/Dialogs/DialogType.cs; members match so both ends exchange it by name.
    /// <summary>
    /// Windows is 0 and the default; matches WorkingPageType member for member.
    /// </summary>
    public enum DialogType
    {
        Windows,
        Web
    }
}
