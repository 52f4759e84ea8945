using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Helpers
{
    /// <summary>
    /// Реестр справочников.
    /// Таблица связей.
    /// </summary>
    /// <remarks>
    /// В ссылочную таблицу связей записываются как в
    /// реестр справочников, так и в реестр вычислений.
    /// </remarks>
    public static class ReferenceCatalogHelper
    {
        /// <summary>
        /// Сериализовать значение.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Ссылочная таблица связей.</returns>
        public static string Serialize(object value)
        {
            if (value is ReferenceInfo)
            {
                // The formats are: a reference is "refGuid", a class is "refGuid|classGuid", and a
                // group is "refGuid|groupGuid|Group". DeSerialize tells them apart by the number
                // of parts.
                return (value as ReferenceInfo).Guid.ToString();
            }

            if (value is ClassObject)
            {
                var classObject = (ClassObject)value;
                return Helpers.ReferenceCatalogHelper.SerClassObject(classObject.GetReferenceInfo().Guid.ToString(), classObject.Guid.ToString());
            }

            if (value is ParameterGroup)
            {
                var parameterGroup = (ParameterGroup)value;
                return Helpers.ReferenceCatalogHelper.SerGroup(Helpers.ParameterGroupHelper.GetReference(parameterGroup).Guid.ToString(), parameterGroup.Guid.ToString());
            }

            // Any other type serializes to null.
            return null;
        }

        /// <summary>
        /// Десериализовать значение.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <param name="value">Значение.</param>
        /// <returns>Десерилизованное значение.</returns>
        public static object DeSerialize(ServerConnection connection, string value)
        {
            if (value == null)
            {
                return null;
            }

            string[] results = value.Split('|');
            // Only the first two parts have to be Guids; the third, "Group", is not checked.
            for (int i = 0; i < Math.Min(results.Length, 2); i++)
            {
                if (!Helpers.ExpressionHelper.IsGuidValue(results[i]))
                {
                    return null;
                }
            }

            switch (results.Length)
            {
                // Информация о справочнике.
                case 1:
                    // This case uses the whole value, which here is the single part.
                    return Helpers.ReferenceHelper.Find(connection, new Guid(value));

                // Классобъект.
                case 2:
                    return Helpers.ClassObjectHelper.FindClass(connection, results[0], results[1]);

                // Ссылка.
                case 3:
                    // FindRelation searches the reference description and its tables, so a group
                    // that is neither a relation nor inside a table part may not be found.
                    return Helpers.ParameterGroupHelper.FindRelation(connection, results[0], results[1]);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Собрать ссылочный элемент связи классобъекта.
        /// </summary>
        /// <param name="reference">Справочник.</param>
        /// <param name="classObject">Класс объекта.</param>
        /// <returns>Ссылочный элемент связи.</returns>
        public static string SerClassObject(string reference, string classObject)
        {
            return $"{reference}|{classObject}";
        }

        /// <summary>
        /// Собрать ссылочный элемент связи группы.
        /// </summary>
        /// <param name="reference">Справочник.</param>
        /// <param name="group">Группа ссылок.</param>
        /// <returns>Ссылочный элемент связи.</returns>
        public static string SerGroup(string reference, string group)
        {
            return $"{reference}|{group}|Group";
        }

        /// <summary>
        /// Получить справочник из ссылочного элемента.
        /// </summary>
        /// <param name="value">Элемент связи.</param>
        /// <returns>Наименование справочника.</returns>
        public static string GetSerReference(string value)
        {
            // A null value gives null.
            return value?.Split('|')[0];
        }

        /// <summary>
        /// Получить объект из ссылочного элемента.
        /// </summary>
        /// <param name="value">Элемент связи.</param>
        /// <returns>Наименование объекта.</returns>
        public static string GetSerObject(string value)
        {
            // A value with no '|' throws IndexOutOfRangeException; a null value gives null.
            return value?.Split('|')[1];
        }
    }
}
