using System;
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
    [TypeInfo(EN, "Reference Object List")]
    public class RefObjList : ObjectAccessorList<RefObj>
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public RefObjList()
        {
        }

        /// <summary>
        /// Создает экземпляр объекта.
        /// </summary>
        /// <param name="objects">Ссылочные объекты.</param>
        /// <param name="context">Адаптер контекста.</param>
        public static RefObjList CreateInstance(IEnumerable<ReferenceObject> objects, MacroContext context)
        {
            // Factory for macros; same as calling the constructor.
            return new RefObjList(objects, context);
        }

        /// <summary>
        /// Создает экземпляр ссылочного объекта с заполнением его свойств на основании источника информации.
        /// </summary>
        /// <param name="sourceObjects">Ссылочные объекты.</param>
        /// <param name="context">Адаптер контекста.</param>
        public RefObjList(IEnumerable<ReferenceObject> sourceObjects, MacroContext context)
        {
            // No parent object is passed, so accessors carry no hierarchy link and the list is
            // registered with the context.
            Initialize(sourceObjects, context);
        }

        /// <summary>
        /// Builds the English RefObj accessor; the base class calls this for every source object
        /// during Initialize.
        /// </summary>
        internal override RefObj CreateAccessor(ReferenceObject source, ComplexHierarchyLink hierarchyLink, MacroContext context)
        {
            // The hierarchy link is passed through and may be null.
            return RefObj.CreateInstance(source, context, hierarchyLink);
        }

        /// <summary>
        /// Создать из списка объектов.
        /// </summary>
        /// <param name="objects">Объекты.</param>
        /// <returns>Результат.</returns>
        public static implicit operator RefObjList(List<RefObj> objects) => GetObjectAccessorList<RefObjList>(objects);

        /// <summary>
        /// Создать из массива.
        /// </summary>
        /// <param name="objects">Объекты.</param>
        /// <returns>Результат.</returns>
        public static implicit operator RefObjList(RefObj[] objects) => GetObjectAccessorList<RefObjList>(objects);

        /// <summary>
        /// Преобразовать в массив.
        /// </summary>
        /// <param name="objects">Объекты.</param>
        /// <returns>Результат.</returns>
        public static explicit operator RefObj[] (RefObjList objects) => ((IEnumerable<RefObj>)objects).ToArray();

        /// <summary>
        /// Преобразовать в список.
        /// </summary>
        /// <param name="objects">Объекты.</param>
        /// <returns>Результат.</returns>
        public static explicit operator List<RefObj> (RefObjList objects) => ((IEnumerable<RefObj>)objects).ToList();


        /// <summary>
        /// Возвращает список ссылочных объектов, соответствующих критериям.
        /// </summary>
        [Info(EN)]
        public RefObjList Match(string filter)
        {
            // Filters in place: the returned list is this instance with non-matching items
            // removed, not a new list.
            return MatchCore<RefObjList>(filter);
        }

        /// <summary>
        /// Выбор объектов верхнего уровня среди объектов в списке.
        /// Если в списке есть дочерний объект, у которого присутствует родительский объект, но он не указан в списке,
        /// то в результирующем списке будет содержаться дочерний объект.
        /// В противном случае, дочерний объект в результирующем списке содержаться не будет.
        /// </summary>
        [Info(EN, "Select top level objects from list")]
        public RefObjList SelectTopLevelObjectsFromList()
        {
            // Unlike Match, this returns a new list with fresh accessors, leaving this list
            // unchanged.
            return SelectTopLevelObjectsFromListCore<RefObjList>();
        }
    }
}
