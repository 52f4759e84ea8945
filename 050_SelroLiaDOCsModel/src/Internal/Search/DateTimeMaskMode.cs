using System;

namespace SelroLia.DOCs.Model.Internal.Search
{
    /// <summary>
    /// Chooses a date mask, a time mask, both, or no mask.
    /// </summary>
    public enum DateTimeMaskMode
    {
        None,
        Date,
        Time,
        DateTime
    }
}
