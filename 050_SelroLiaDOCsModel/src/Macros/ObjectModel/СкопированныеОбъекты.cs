/*
 * Wraps a ReferenceObjectCopySet and MacroContext for macros, passing both to the CopySetAccessor
 * base along with Объект.CreateInstance as the factory for elements.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    /// <summary>
    /// Класс доступа для работы со скопированными объектами
    /// </summary>
    [TypeInfo(Language.RU, "Скопированные объекты", Key = "CopiedObjects")]
    public class СкопированныеОбъекты : CopySetAccessor
    {
        internal СкопированныеОбъекты(ReferenceObjectCopySet copySet, MacroContext context)
        {
            Initialize<Объект>(copySet, context, Объект.CreateInstance);
        }

        /// <summary>
        /// Static factory with the same signature as the constructor, so it can be passed as a
        /// delegate like Объект.CreateInstance.
        /// </summary>
        internal static СкопированныеОбъекты CreateInstance(ReferenceObjectCopySet copySet, MacroContext context)
        {
            return new СкопированныеОбъекты(copySet, context);
        }
    }
}
