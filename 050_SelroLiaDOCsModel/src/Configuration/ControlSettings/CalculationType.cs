using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    /// <summary>
    /// Members have implicit values. Additional is last and, per its summary, covers the five kinds
    /// above it, so inserting a member before it shifts its numeric value.
    /// </summary>
    public enum CalculationType
    {
        /// <summary>
        /// Путь.
        /// </summary>
        Path,

        /// <summary>
        /// Макро.
        /// </summary>
        Macros,

        /// <summary>
        /// Формула.
        /// </summary>
        Formula,

        /// <summary>
        /// Ссылка.
        /// </summary>
        Link,

        /// <summary>
        /// Параметры.
        /// </summary>
        ParameterSet,

        /// <summary>
        /// Дополнительно (ParameterSet, Link, Macros, Path, Formula)
        /// </summary>
        Additional
    }
}
