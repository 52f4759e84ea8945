using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using System.Linq;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Helpers
{
    /// <summary>
    /// Помощник группы ссылок.
    /// </summary>
    public static class ParameterGroupHelper
    {
        #region Методы

        public static ReferenceInfo GetReference(ParameterGroup group)
        {
            // Returns the reference that owns the group, reached through its reference group.
            return group.ReferenceGroup.ReferenceInfo;
        }

        #region Парсинг

        /// <summary>
        /// Спарсить группу ссылок.
        /// </summary>
        /// <param name="path">Путь.</param>
        /// <param name="connection">Соединение с сервером.</param>
        /// <param name="group">Группа ссылок.</param>
        /// <returns>Удалось ли спарсить.</returns>
        public static bool TryParse(string path, ServerConnection connection, out ParameterGroup group)
        {
            ReferencePath result = null;
            group = null;

            if (!ReferencePath.TryParse(path, connection, out result))
            {
                return false;
            }

            // The group stays null when the parsed path contains no group item.
            group = result.OfType<GroupPathItem>().LastOrDefault()?.Group;

            return group != null;
        }

        public static string CombineListObjectPath(string reference, string listObject)
        {
            // Each part is wrapped in brackets unless it already starts with '['. For example,
            // ("Ref", "Link") gives "[Ref].[Link]". A null list object gives only "[Ref]".
            string referenceResult = reference
                .StartsWith("[") ? reference : $"[{reference}]";

            if(listObject is null)
            {
                return referenceResult;
            }

            string listObjectResult = listObject
                .StartsWith("[") ? listObject : $"[{listObject}]";

            return $"{referenceResult}.{listObjectResult}";
        }

        #endregion

        #region Связи

        /// <summary>
        /// Получить связь.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <param name="referenceName">Наименование справочника.</param>
        /// <param name="relationName">Guid связи.</param>
        /// <returns>Связь.</returns>
        public static ParameterGroup FindRelation(ServerConnection connection, string referenceName, string relationName)
        {
            ReferenceInfo referenceInfo = Helpers.ReferenceHelper.Find(connection, referenceName);
            if (referenceInfo is null)
            {
                return null;
            }
            
            // The relation text must be a Guid; any other text makes the Guid constructor throw
            // instead of returning null.
            var guid = new Guid(relationName);
            
            return FindRelation(referenceInfo, guid);
        }

        /// <summary>
        /// Получить связь.
        /// </summary>
        /// <param name="referenceInfo">Информация о списке.</param>
        /// <param name="linkGuid">Guid связи.</param>
        /// <returns>Связь.</returns>
        public static ParameterGroup FindRelation(ReferenceInfo referenceInfo, Guid linkGuid)
        {
            return FindRelation(referenceInfo.Description, linkGuid);
        }

        /// <summary>
        /// Получить связь.
        /// </summary>
        /// <param name="group">Группа ссылок.</param>
        /// <param name="linkGuid">Guid связи.</param>
        /// <returns>Связь.</returns>
        public static ParameterGroup FindRelation(ParameterGroup group, Guid linkGuid)
        {
            // The search goes depth-first through nested one-to-many tables, and the first match
            // wins.
            var link = group.FindRelation(linkGuid);
            if (link is null)
            {
                foreach (ParameterGroup tableOneToMany in group.OneToManyTables)
                {
                    var linkResult = FindRelation(tableOneToMany, linkGuid);
                    if (!(linkResult is null))
                    {
                        return linkResult;
                    }
                }
            }
            else
            {
                return link;
            }

            return null;
        }

        /// <summary>
        /// Получить относительный путь.
        /// </summary>
        /// <param name="group">Группа ссылок.</param>
        /// <returns>Относительный путь.</returns>
        public static string CombineRelativePath(ParameterGroup group)
        {
            string result = string.Empty;
            if (group.MasterGroup != null)
            {
                // The reference group is left out of the path, so it starts below the reference.
                result = CombinePath(group.MasterGroup, $"[{group.Name}]", false);
            }

            // A single segment loses its brackets, for example "[Name]" becomes Name. Paths of
            // several segments keep them. A group with no master gives an empty result.
            return result.Length == 0 || result.Contains("].[") ? result : result.Substring(1, result.Length - 2);
        }

        private static string CombinePath(ParameterGroup group, string path, bool includeReference = true)
        {
            if (!includeReference && group.IsReference)
            {
                return path;
            }

            // The group name is added in front as each level is climbed, so the path reads from
            // the root down.
            path = string.IsNullOrWhiteSpace(path) ? $"[{group.Name}]" : $"[{group.Name}].{path}";

            return group.MasterGroup != null
                ? CombinePath(group.MasterGroup, path, includeReference)
                : path;
        }

        #endregion

        #endregion
    }
}
