namespace SelroLia.Reporting.Bom
{
    /// <summary>
    /// Тип раздела состава
    /// </summary>
    public enum BomGroupType
    {
        /// <summary>
        /// Параметры.
        /// </summary>
        Parameters,
        /// <summary>
        /// Постоянные данные изделия.
        /// </summary>
        Constants,
        /// <summary>
        /// Список объектов.
        /// </summary>
        ObjectsList,
        /// <summary>
        /// Список дочерних объектов.
        /// </summary>
        ChildObjectsList,
        /// <summary>
        /// Список объектов для родительской группы.
        /// </summary>
        ParentGroupObjects,
        /// <summary>
        /// Список подписей.
        /// </summary>
        Signatures,
        /// <summary>
        /// Макрос.
        /// </summary>
        Macro,
        /// <summary>
        /// Ресурсы.
        /// </summary>
        Resources,
        /// <summary>
        /// Объекты, связанные с объектом зависимостями.
        /// </summary>
        DependRelations,
        /// <summary>
        /// Объекты, ссылающиеся на объект обратными зависимостями.
        /// </summary>
        BackDependRelations,
        /// <summary>
        /// Исполнения объектов обратных зависимостей.
        /// </summary>
        BackDependRelationsVersions,
    }
}
