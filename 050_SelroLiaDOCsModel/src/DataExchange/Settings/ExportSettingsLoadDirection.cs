using System;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.DataExchange.Settings
{
    /// <summary>
    /// Flags that choose which related items an export setting loads; for example, Root | Children
    /// is 9.
    /// </summary>
    [Flags]
    public enum ExportSettingsLoadDirection
    {
        None = 0,
        Root = 1,
        Parents = 2,
        AllParents = 4,
        Children = 8,
        AllChildren = 16
    }
}
