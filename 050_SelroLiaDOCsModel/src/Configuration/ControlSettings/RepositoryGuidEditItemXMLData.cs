namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    using System.ComponentModel;

    /// <summary>
    /// Представляет данные для элемента для осуществления выбора ссылочного объекта из справочника,
    /// при этом результатом выбора является Guid выбранного объекта в предварительно заполненном параметре
    /// </summary>
    public class RepositoryGuidEditItemXMLData : RepositoryBaseEditItemXMLData
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public RepositoryGuidEditItemXMLData()
        {
        }

        #region Свойства
        /// <summary>
        /// Возвращает или задает путь к параметру, для которого осуществляется редактирование
        /// </summary>
        [DefaultValue("")]
        public string PathToParameterContainingReferenceId { get; set; }

        /// <summary>
        /// Включить/выключить поддержка редактора прототипа расчета
        /// </summary>
        [DefaultValue(false)]
        public bool PrototypeMode { get; set; }

        /// <summary>
        /// Путь к параметру, для типизации прототипа расчёта
        /// </summary>
        [DefaultValue("")]
        public string PathToParameterContainingClassId { get; set; }
        #endregion
    }
}
