namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Данные для генерации значения
    /// </summary>
    public class SelroliaParameterValueGeneratorData : SelroliaRepositoryItemXMLData
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public SelroliaParameterValueGeneratorData()
        {
            // Empty means no object is linked. The DefaultValue attribute is "" and not an empty
            // GUID.
            this.ObjectGuid = Guid.Empty;
        }

        /// <summary>
        /// Возвращает или задает GUID объекта, по отношению к которому осуществляется генерация значения
        /// </summary>
        [DefaultValue("")]
        public Guid ObjectGuid { get; set; }
    }
}
