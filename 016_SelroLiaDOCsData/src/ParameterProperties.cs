using System;

namespace SelroLia.DOCs.Data
{
    // Server-side (SelroLia.DOCs.Data) twin of the client enum in DataExchange/Settings/ParameterProperties.cs; members match so both ends exchange it by name.
    /// <summary>
    /// Caption is 0 and Range is 15; order fixes each number, so append new members.
    /// </summary>
    public enum ParameterProperties
    {
        Caption,
        Comment,
        IsRequired,
        DefaultValue,
        IsVisible,
        Nullable,
        EditType,
        Length,
        IsIndexed,
        IsFullTextSearchEnabled,
        Unit,
        ListType,
        ListValues,
        UserControl,
        Certificate,
        Range
    }
}
