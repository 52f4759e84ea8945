using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;

using static SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    /// <summary>
    /// Представление списка ссылочных объектов.
    /// </summary>
    [TypeInfo(RU, Key = "RefObjList")]
    public class Объекты : ObjectAccessorList<Объект>
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public Объекты()
        {
        }

        /// <summary>
        /// Создает экземпляр объекта.
        /// </summary>
        /// <param name="objects">Ссылочные объекты.</param>
        /// <param name="context">Адаптер контекста.</param>
        public static Объекты CreateInstance(IEnumerable<ReferenceObject> objects, MacroContext context)
        {
            // Factory for macros; same as calling the constructor.
            return new Объекты(objects, context);
        }

        /// <summary>
        /// Создает экземпляр ссылочного объекта с заполнением его свойств на основании источника информации.
        /// </summary>
        /// <param name="sourceObjects">Ссылочные объекты.</param>
        /// <param name="context">Адаптер контекста.</param>
        public Объекты(IEnumerable<ReferenceObject> sourceObjects, MacroContext context)
        {
            // No parent object is passed, so accessors carry no hierarchy link and the list is
            // registered with the context.
            Initialize(sourceObjects, context);
        }

        /// <summary>
        /// Builds the Russian Объект accessor; mirrors RefObjList so both language variants behave
        /// the same.
        /// </summary>
        internal override Объект CreateAccessor(ReferenceObject source, ComplexHierarchyLink hierarchyLink, MacroContext context)
        {
            // The hierarchy link is passed through and may be null.
            return Объект.CreateInstance(source, context, hierarchyLink);
        }

        /// <summary>
        /// Создать из списка объектов.
        /// </summary>
        /// <param name="objects">Объекты.</param>
        /// <returns>Результат.</returns>
        public static implicit operator Объекты(List<Объект> objects) => GetObjectAccessorList<Объекты>(objects);

        /// <summary>
        /// Создать из массива.
        /// </summary>
        /// <param name="objects">Объекты.</param>
        /// <returns>Результат.</returns>
        public static implicit operator Объекты(Объект[] objects) => GetObjectAccessorList<Объекты>(objects);

        /// <summary>
        /// Преобразовать в массив.
        /// </summary>
        /// <param name="objects">Объекты.</param>
        /// <returns>Результат.</returns>
        public static explicit operator Объект[](Объекты objects) => ((IEnumerable<Объект>)objects).ToArray();

        /// <summary>
        /// Преобразовать в список.
        /// </summary>
        /// <param name="objects">Объекты.</param>
        /// <returns>Результат.</returns>
        public static explicit operator List<Объект>(Объекты objects) => ((IEnumerable<Объект>)objects).ToList();


        /// <summary>
        /// Возвращает список ссылочных объектов, соответствующих критериям.
        /// </summary>
        [Info(RU, Key = "Match")]
        public Объекты Соответствует(string фильтр)
        {
            // Filters in place: the returned list is this instance with non-matching items
            // removed, not a copy.
            return MatchCore<Объекты>(фильтр);
        }

        /// <summary>
        /// Выбор объектов верхнего уровня среди объектов в списке.
        /// Если в списке есть дочерний объект, у которого присутствует родительский объект, но он не указан в списке,
        /// то в результирующем списке будет содержаться дочерний объект.
        /// В противном случае, дочерний объект в результирующем списке содержаться не будет.
        /// </summary>
        [Info(RU, "Выбрать объекты верхнего уровня среди списка", Key = "SelectTopLevelObjectsFromList")]
        public Объекты ВыбратьОбъектыВерхнегоУровняСредиСписка()
        {
            // Returns a new list with fresh accessors, leaving this one unchanged.
            return SelectTopLevelObjectsFromListCore<Объекты>();
        }
    }
}
