namespace SelroLia.DOCs.Model.Macros
{
    /// <summary>
    /// Тип кода
    /// </summary>
    public enum CodeType
    {
        /// <summary>
        /// Текст
        /// </summary>
        [CodeTypeInfo("Text", "Текст", "Text", "Текст")]
        Text = 0,

        /// <summary>
        /// Блок-схема
        /// </summary>
        [CodeTypeInfo("Flowchart", "Блок-схема", "Flowchart", "Блок-схема")]
        Flowchart = 1,
    }
}
