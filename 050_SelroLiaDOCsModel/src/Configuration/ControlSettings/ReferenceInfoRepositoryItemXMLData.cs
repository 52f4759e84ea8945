namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    /// <summary>
    /// Данные инициализации контрола списка связанных объектов(Внешний Вид объекта)<seealso cref="References.Editors.ReferenceInfoControl"/>
    /// </summary>
    public class ReferenceInfoRepositoryItemXMLData : SelroliaRepositoryItemXMLData
    {
        /// <summary>Флаг разрешающий показывать скрытые ссылочные объекты</summary>
        public bool ShowHiddenReferences { get; set; }

        /// <summary>Флаг разрешающий показывать ссылочные объекты у которых стоит маркер "Неактивен"</summary>
        public bool ShowInnactiveReferences { get; set; }
    }
}
