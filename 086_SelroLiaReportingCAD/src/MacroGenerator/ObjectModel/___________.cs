namespace SelroLia.Reporting.CAD.MacroGenerator.ObjectModel
{
    /// <summary>
    /// Типы страниц.
    /// </summary>
    public enum ТипСтраницы
    {
        /// <summary>
        /// Стандартная
        /// </summary>
        Обычная,

        /// <summary>
        /// Рабочая плоскость
        /// </summary>
        СтраницаРабочейПлоскости,

        /// <summary>
        /// Диалог
        /// </summary>
        СтраницаДиалога,

        /// <summary>
        /// Вспомогательная
        /// </summary>
        Вспомогательная,

        /// <summary>
        /// Текстовый документ
        /// </summary>
        ТекстовыйДокумент,

        /// <summary>
        /// Специфпкация
        /// </summary>
        Спецификация,

        /// <summary>
        /// Электрическая схема
        /// </summary>
        ЭлектрическаяСхема,

        /// <summary>
        /// Проекция
        /// </summary>
        Проекция
    }
}
