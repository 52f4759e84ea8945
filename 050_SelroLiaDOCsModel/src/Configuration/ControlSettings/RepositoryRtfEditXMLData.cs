namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    /// <summary>
    /// Представляет данные инициализации для элемента для редактирования текста в формате RTF
    /// </summary>
    public class RepositoryRtfEditXMLData : SelroliaRepositoryItemXMLData
    {
        #region Конструкторы
        /// <summary>
        /// Конструктор
        /// </summary>
        public RepositoryRtfEditXMLData()
        {
        }
        #endregion
        #region Свойства
        /// <summary>
        /// множитель межстрочного интервала(150%, 200%). Разница между межстрочным интервалом задаваемым в пикселях и межстрочным интервалом в контроле в процентах.
        /// </summary>
        /// <value>Множитель межстрочного интервала(1.5f, 2.0f)</value>
        public float? LineSpacingInterval { get; set; }
        #endregion
    }
}
