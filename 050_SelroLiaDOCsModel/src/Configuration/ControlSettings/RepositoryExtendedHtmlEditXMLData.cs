namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
	/// <summary>
	/// Представляет данные инициализации расширенного элемента для редактирования текста в формате HTML
	/// </summary>
	public class RepositoryExtendedHtmlEditXMLData : SelroliaRepositoryItemXMLData
	{
        /// <summary>
        /// Конструктор
        /// </summary>
        public RepositoryExtendedHtmlEditXMLData()
        {
        }

        #region Свойства
        /// <summary>
        /// Отображать/не отображать поддержку интерактивных ссылок в контроле
        /// </summary>
        public bool UseInteractiveLinks { get; set; }
        #endregion
    }
}
