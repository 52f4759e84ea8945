namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
    /// <summary>
    /// Содержит строковые алиасы используетмые при построении запроса на поиск всех дочерних.
    /// </summary>
    internal static class SearchAllChildrenConsts
    {
        /// <summary>
        /// Алиас.
        /// </summary>
        internal const string AliasReference = "ref";

        /// <summary>
        /// Алиас.
        /// </summary>
        internal const string AliasReferenceParent = "refParent";

        /// <summary>
        /// Алиас.
        /// </summary>
        internal const string AliasHierarchy = "hier";

        /// <summary>
        /// Алиас.
        /// </summary>
        internal const string AliasHierarchy2 = "hier2";

        /// <summary>
        /// Алиас.
        /// </summary>
        internal const string AliasHierarchy3 = "hier3";

        /// <summary>
        /// Имя поля для значения Valid.
        /// </summary>
        internal const string FieldValid = "Valid";

        /// <summary>
        /// Имя поля для значения s_PK.
        /// </summary>
        internal const string FieldReferencePk = "s_PK";

        /// <summary>
        /// Имя поля для значения hierPk.
        /// </summary>
        internal const string FieldHierarchyPk = "hierPk";

        /// <summary>
        /// Имя поля для значения Child_s_ParentID.
        /// </summary>
        internal const string FieldChildParentId = "Child_s_ParentID";
    }
}
