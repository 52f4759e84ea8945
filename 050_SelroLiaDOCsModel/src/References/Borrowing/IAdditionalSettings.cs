/*
 * Holds extra borrowing settings as a mutable name-to-value dictionary.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.References.Borrowing
{
    public interface IAdditionalSettings
    {
        Dictionary<string, object> Parameters { get; }
    }
}
