using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Modifications;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Modifications
{
    /// <summary>
    /// Starts at -1 so that Replace is 0, Add is 1 and Different is 2.
    /// </summary>
    public enum UsingAreaActionType
    {
        /// <summary>
        /// None is -1 and means no action. It is not a valid default for uninitialized fields,
        /// which are 0, that is Replace.
        /// </summary>
        None = -1,

        /// <summary>
        /// Заменить (старое значение убирается, вместо него ставят новое).
        /// </summary>
        Replace, 

        /// <summary>
        /// Добавить (к значению добавляют что-то новое).
        /// </summary>
        Add,

        /// <summary>
        /// «Различающиеся» (работает для ссылок 1:N) – в zip-архив добавляются различающиеся объекты, а также 
        /// объекты, ссылающиеся на них (объекты 2-го уровня). Объекты, которые ссылаются на объекты 2-го 
        /// уровня, в zip-архив не добавляются
        /// </summary>
        Different  
    }
}
