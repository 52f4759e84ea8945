namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    /// <summary>
    /// Базовый класс для данных инициализации редакторов форматированного текста
    /// </summary>
    public abstract class RepositoryRichTextEditXMLData : SelroliaRepositoryItemXMLData
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public RepositoryRichTextEditXMLData()
        {
        }

        /// <summary>
        /// множитель межстрочного интервала(150%, 200%). Разница между межстрочным интервалом задаваемым в пикселях и межстрочным интервалом в контроле в процентах.
        /// </summary>
        /// <value>Множитель межстрочного интервала(1.5f, 2.0f)</value>
        public float? LineSpacingInterval { get; set; }
    }
}
