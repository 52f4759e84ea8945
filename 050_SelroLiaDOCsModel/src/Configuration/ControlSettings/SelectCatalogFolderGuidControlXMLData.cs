namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    using System;
    using System.ComponentModel;

    using SelroLia.DOCs.Resources.Strings;

    /// <summary>
    /// Данные инициализации SelectCatalogFolderGuidControl
    /// </summary>
    public class SelectCatalogFolderGuidControlXMLData : SelroliaRepositoryItemXMLData
    {
        #region Конструкторы
        /// <summary>
        /// Конструктор
        /// </summary>
        public SelectCatalogFolderGuidControlXMLData() : base()
        {
            // Both GUIDs are held as strings. Validate requires both to be non-empty but does not
            // parse them.
            this.ReferenceGuid = string.Empty;
            this.CatalogGuid = string.Empty;
        }
        #endregion
        #region Свойства
        /// <summary>
        /// Возвращает или задает GUID объекта в формате строки для выбора из справочника
        /// </summary>
        [DefaultValue("")]
        public string ReferenceGuid { get; set; }

        /// <summary>
        /// Возвращает или задает GUID справочника в формате строки, для выбора объектов из определённого справочника в формате строки
        /// </summary>
        [DefaultValue("")]
        public string CatalogGuid { get; set; }
        #endregion
        #region Методы
        /// <summary>
        /// Выполняет проверку корректности инициализации объекта
        /// </summary>
        /// <param name="throwOnError">Флаг указывающий, генерировать ли исключение при ошибках</param>
        public override bool Validate(bool throwOnError = true)
        {
            // Both the object GUID and the catalog GUID must be set. If either one is missing, the
            // check fails.
            if (string.IsNullOrEmpty(this.ReferenceGuid) || string.IsNullOrEmpty(this.CatalogGuid))
            {
                if (throwOnError)
                {
                    throw new InvalidOperationException(Messages.RepositoryItemSettingsIsNotSet);
                }

                return false;
            }

            return base.Validate(throwOnError);
        }
        #endregion
    }
}
