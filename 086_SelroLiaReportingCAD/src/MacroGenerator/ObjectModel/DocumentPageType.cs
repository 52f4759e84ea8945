namespace SelroLia.Reporting.CAD.MacroGenerator.ObjectModel
{
    /// <summary>
    /// Типы страниц.
    /// </summary>
    public enum DocumentPageType
    {
        /// <summary>
        /// Стандартная
        /// </summary>
        Normal,

        /// <summary>
        /// Рабочая плоскость
        /// </summary>
        Workplane,

        /// <summary>
        /// Диалог
        /// </summary>
        Dialog,

        /// <summary>
        /// Вспомогательная
        /// </summary>
        Auxiliary,

        /// <summary>
        /// Текстовый документ
        /// </summary>
        Text,

        /// <summary>
        /// Специфпкация
        /// </summary>
        BillOfMaterials,

        /// <summary>
        /// Электрическая схема
        /// </summary>
        Circuit,

        /// <summary>
        /// Проекция
        /// </summary>
        Projection
    }
}
