using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Search.Path
{
    /// <summary>
    /// Класс, расширяющий <see cref="PathItem"/> с действием для поиска <see cref="PathItem"/>
    /// </summary>
    public static class PathItemsSearchExtension
    {
        /// <summary>
        /// Словарь, содержащий <see cref="PathItemType"/> и список <see cref="PathItemType"/>, которые между собой не совместимы в DOCs.
        /// Например: на параметре типа AllParentObjects невозможно создать параметр типа ParentObject.                   
        /// </summary>
        private static readonly IDictionary<PathItemType, List<PathItemType>> _incompatibleTypes =
            new Dictionary<PathItemType, List<PathItemType>>(4)
            {
                { PathItemType.AllChildObjects, new List<PathItemType>(4)
                    {
                        PathItemType.AllChildObjects,
                        PathItemType.ChildObjects, }
                },
                { PathItemType.AllParentObjects, new List<PathItemType>(4)
                    {
                        PathItemType.AllParentObjects,
                        PathItemType.ParentObject,
                    }
                },
                { PathItemType.ChildObjects, new List<PathItemType>(3)
                    {
                        PathItemType.AllChildObjects,
                    }
                },
                { PathItemType.ParentObject, new List<PathItemType>(3)
                    {
                        PathItemType.AllParentObjects,
                    }
                },
            };

        /// <summary>
        /// Проверка совместимости <paramref name="childItemType"/> с <paramref name="parentItem"/>  
        /// </summary>
        /// <param name="parentItem">Параметр, с которым необходимо сравнить childItemType</param>
        /// <param name="childItemType"><see cref="PathItemType"/>, необходимый для проверки.</param>
        /// <returns>True - если <paramref name="parentItem"/> можно связать с <paramref name="childItemType"/></returns>
        /// <exception cref="ArgumentNullException"></exception>
        internal static bool CanAddChildItem(this PathItem parentItem, PathItemType childItemType)
        {
            // Unlike AddIfCompatible, this method has no root case; a null parent throws.
            if (parentItem == null)
            {
                throw new ArgumentNullException(nameof(parentItem));
            }

            // Types absent from the table have no restrictions, so any child type is allowed after
            // them.
            if (!_incompatibleTypes.TryGetValue(parentItem.Type, out var values))
            {
                return true;
            }

            // For example, ChildObjects may not follow AllChildObjects, but ParentObject may.
            return !values.Contains(childItemType);
        }
    }
}
