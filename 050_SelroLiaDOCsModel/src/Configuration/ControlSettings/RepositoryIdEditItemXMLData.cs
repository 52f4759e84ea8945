namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    /// <summary>
    /// Представляет данные для элемента для осуществления выбора ссылочного объекта из справочника,
    /// при этом результатом выбора является Id выбранного объекта
    /// </summary>
    public class RepositoryIdEditItemXMLData : RepositoryBaseEditItemXMLData
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public RepositoryIdEditItemXMLData()
        {
        }
    }
}
