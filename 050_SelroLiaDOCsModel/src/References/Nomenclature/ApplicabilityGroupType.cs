namespace SelroLia.DOCs.Model.References.Nomenclature
{
    /// <summary>
    /// Values are explicit from 0 to 3. HierarchyLink and Instance are stored on link parameter
    /// groups.
    /// </summary>
    public enum ApplicabilityGroupType
    {
        /// <summary>
        /// Без группы, общее применение
        /// </summary>
        None = 0,

        /// <summary>
        /// Группа объекта, для всех связей данного объекта
        /// </summary>
        Object = 1,

        /// <summary>
        /// Группа связей лежит на параметровой группе связи «Применяемость связь-объект»
        /// </summary>
        HierarchyLink = 2,

        /// <summary>
        /// Группа связей лежит на параметровой группе связи «Применяемость изделие-объект»
        /// </summary>
        Instance = 3
    }
}
