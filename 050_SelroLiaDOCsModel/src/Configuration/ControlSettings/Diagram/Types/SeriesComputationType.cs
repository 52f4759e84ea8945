using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    /// <summary>
    /// Способ задания ссылочного параметра.
    /// </summary>
    public enum SeriesComputationType
    {
        /// <summary>
        /// Объект
        /// </summary>
        Reference,

        /// <summary>
        /// Формула
        /// </summary>
        Formula
    }
}
