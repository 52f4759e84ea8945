namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    /// <summary>
    /// Представляет данные инициализации расширенного элемента для редактирования текста в формате RTF
    /// </summary>
    public class RepositoryExtendedRtfEditXMLData : SelroliaRepositoryItemXMLData
    {
        #region Конструкторы
        /// <summary>
        /// Конструктор
        /// </summary>
        public RepositoryExtendedRtfEditXMLData()
        {
        }
        #endregion
        #region Свойства
        /// <summary>
        /// Отображать/не отображать поддержку интерактивных ссылок в контроле
        /// </summary>
        public bool UseInteractiveLinks { get; set; }
        #endregion
    }
}
