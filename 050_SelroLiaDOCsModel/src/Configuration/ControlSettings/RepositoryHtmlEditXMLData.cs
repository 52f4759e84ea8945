namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    /// <summary>
    /// Представляет данные инициализации элемента для редактирования текста в формате HTML
    /// </summary>
    public class RepositoryHtmlEditXMLData : RepositoryRichTextEditXMLData
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public RepositoryHtmlEditXMLData()
        {
        }
    }
}
