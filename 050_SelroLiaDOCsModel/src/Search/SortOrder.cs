using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Localization;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search
{
    /// <summary>
    /// Порядок сортировки
    /// </summary>
    public enum SortOrder : int
    {
        /// <summary>
        /// Unspecified is -1 so that Ascending stays 0 and Descending 1.
        /// </summary>
        Unspecified = -1,

        /// <summary>
        /// По возрастанию
        /// </summary>
        Ascending,

        /// <summary>
        /// По убыванию
        /// </summary>
        Descending
    }
}
