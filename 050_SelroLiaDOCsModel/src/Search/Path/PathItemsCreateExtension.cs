using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Search.Path
{
    /// <summary>
    /// Класс, представляющий методы расширения для создания <see cref="PathItem"/> 
    /// </summary>
    internal static class PathItemsCreateExtension
    {
        /// <summary>
        /// Добавляет в список элемент, созданный <paramref name="createChildItemFunc"/>, если он совместим с <paramref name="parentItem"/>
        /// </summary>
        /// <typeparam name="T">Тип параметра - наследника <see cref="PathItem"/></typeparam>
        /// <param name="items">Параметры, которые будут добавлены в список, если они совместимы с <see cref="PathItemType"/></param>
        /// <param name="parentItem"> Параметр совместимый с <see cref="PathItemType"/> перед items</param>
        /// <param name="childItemType"><see cref="PathItemType"/> элемента, создаваемого в createChildItemFunc</param>
        /// <param name="createChildItemFunc">Функция, создающая добавляемый элемент</param>
        public static void AddIfCompatible<T>(
            this List<T> items,
            T parentItem,
            PathItemType childItemType,
            Func<T> createChildItemFunc)
            where T: PathItem
        {
            // A null list throws rather than being skipped, so a caller bug surfaces here instead
            // of silently dropping the child.
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // Checked before compatibility so a missing factory fails even when the child would
            // have been rejected.
            if (createChildItemFunc == null)
            {
                throw new ArgumentNullException(nameof(createChildItemFunc));
            }

            // Если parentItem равен null то это корневой элемент, и он считается совместимым с любым childItemType  
            if (parentItem == null || PathItemsSearchExtension.CanAddChildItem(parentItem, childItemType))
            { 
                // The factory runs only after the compatibility check passes, so an incompatible
                // child is never built.
                var item = createChildItemFunc.Invoke();
                // A factory may return null to mean "nothing to add"; that is not an error.
                if (item != null)
                {
                    items.Add(item);
                }
            }
        }
        /// <summary>
        /// Добавляет pathItem в items, если он не равес null
        /// </summary>
        /// <typeparam name="T">Тип параметра - наследника <see cref="PathItem"/></typeparam>
        /// <param name="items">Список, добавленного pathItem</param>
        /// <param name="pathItem">Параметр добавленный в items</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void AddIfNotNull<T>(this List<T> items, T pathItem)
            where T : PathItem
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // Null items are dropped silently, so the list never holds null entries.
            if (pathItem != null)
            {
                items.Add(pathItem);
            }
        }

        /// <summary>
        /// Возвращяет object value, связанное с path item.
        /// </summary>
        /// <param name="pathItem">Параметр, для которого необходим object value</param>
        /// <param name="index">Индекс параметра</param>
        /// <param name="settings">Параметры вычисления</param>
        /// <param name="linkedObject">Объект <see cref="ReferenceObject"/>, представляющий связанный объект</param>
        /// <returns><see cref="ObjectValue"/> связанный с путем</returns>
        public static ObjectValue GetLinkedObjectValue(
            this PathItem pathItem,
            int index,
            PathCalculationSettings settings,
            ReferenceObject linkedObject)
        {
            // With no linked object there is nothing to walk further, whatever steps remain in the
            // path.
            if (linkedObject == null)
            {
                return ObjectValue.Null;
            }

            // If another step follows this one, evaluation continues from that next step on the
            // linked object; e.g. at index 2 in a 5-step path, Path[3] is evaluated.
            if (pathItem.Path.Count > index + 1)
            {
                return pathItem.Path[index + 1].GetValue(index + 1, settings, linkedObject, null, null);
            }

            // At the last step of the path the linked object itself is the value.
            return new ReferenceObjectValue(linkedObject, null);
        }

        /// <summary>
        /// Возвращяет object value, связанное с path item.
        /// </summary>
        /// <param name="pathItem">Параметр, для которого необходим object value</param>
        /// <param name="index">Индекс параметра</param>
        /// <param name="settings">Параметры вычисления</param>
        /// <param name="linkedHierarchyLink">Объект <see cref="ComplexHierarchyLink"/>, представляющий связанный объект</param>
        /// <returns><see cref="ObjectValue"/> связанный с путем</returns>
        public static ObjectValue GetLinkedObjectValue(
            this PathItem pathItem,
            int index,
            PathCalculationSettings settings,
            ComplexHierarchyLink linkedHierarchyLink)
        {
            // Same rule as the reference-object overload: no link means a null value.
            if (linkedHierarchyLink == null)
            {
                return ObjectValue.Null;
            }

            // The next step is evaluated against the hierarchy link rather than an object, so the
            // object argument is null here.
            if (pathItem.Path.Count > index + 1)
            {
                return pathItem.Path[index + 1].GetValue(index + 1, settings, null, linkedHierarchyLink, null);
            }

            // At the last step of the path the link itself is the value.
            return new ComplexHierarchyLinkValue(linkedHierarchyLink);
        }
    }
}
