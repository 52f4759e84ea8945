/*
 * Kinds of navigation panel shortcut, numbered from 1, so no kind has value 0.
 */
namespace SelroLia.DOCs.Model.References.NavigationPanel
{
    public enum ShortcutType
    {
        Reference = 1,
        ReferenceObject,
        WorkingPage,
        SystemWindow,
        Macro,
        SearchQuery,
        ProcessMonitor,
    }
}
