namespace SelroLia.DOCs.ShellExtension
{
    /// <summary>
    /// Способ показа окна запускаемой программы (параметр nShowCmd функции ShellExecute).
    /// </summary>
    public enum ShellShowWindowState
    {
        Hide = 0,
        ShowNormal = 1,
        ShowMinimized = 2,
        ShowMaximized = 3,
        ShowNoActivate = 4,
        Show = 5,
        Minimize = 6,
        ShowMinNoActive = 7,
        ShowNA = 8,
        Restore = 9,
        ShowDefault = 10,
    }
}
