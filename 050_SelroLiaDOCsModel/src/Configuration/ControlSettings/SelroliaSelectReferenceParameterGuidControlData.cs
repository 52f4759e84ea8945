using System;
using System.ComponentModel;
using System.Xml.Serialization;
namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    using SelroLia.DOCs.Model.Structure;
    using SelroLia.DOCs.Resources.Strings;

    /// <summary>
    /// Управляющий элемент для выбора параметра для выбранной картотеки
    /// </summary>
    public class SelroliaSelectReferenceParameterGuidControlData : SelroliaRepositoryItemXMLData
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public SelroliaSelectReferenceParameterGuidControlData()
        {
            // ParameterTypeId -1 matches its DefaultValue. An empty ReferenceGuid is allowed as
            // long as a parameter path supplies the reference instead.
            ReferenceGuid = Guid.Empty;
            ShowAll = true;
            ParameterTypeId = -1;
        }

        /// <summary> ID объекта типа справочник для которого мы фильтруем список параметров</summary>
        [DefaultValue("")]
        public Guid ReferenceGuid { get; set; }

        #region Serialized properties

        /// <summary>
        /// Backing field for the path. It stays null or empty until it is set, or until it is
        /// derived from LinkParameterGuid on first read.
        /// </summary>
        private string _pathToParameterContainingReferenceId;

        /// <summary> Путь к параметру, который хранит ID справочника</summary>
        /// <remarks>Использовать только для сохранения/загрузки значения в/из xml, следует использовать PathToParameterContainingReferenceId</remarks>
        [DefaultValue("")]
        public string PathToParameterContainingReferenceId
        {
            get
            {
                // Migration for older settings that stored only LinkParameterGuid: the path is
                // built from it on first read as "[<guid>]" and cached. Once a non-empty path is
                // set, LinkParameterGuid is ignored.
                if (string.IsNullOrEmpty(_pathToParameterContainingReferenceId) && LinkParameterGuid != Guid.Empty)
                {
                    _pathToParameterContainingReferenceId = string.Format("[{0}]", LinkParameterGuid);
                }

                return _pathToParameterContainingReferenceId;
            }
            set
            {
                _pathToParameterContainingReferenceId = value;
            }
        }

        /// <summary> Id параметра, который хранит ID справочника</summary>
        [DefaultValue("")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Guid LinkParameterGuid { get; set; } // Оставлено для открытия старых отборов, т.к. PathToParameterContainingReferenceId не был использован

        /// <summary>
        /// Флаг того, что в контроль попадают как параметры, так и связи
        /// </summary>
        [DefaultValue(true)]
        public bool ShowAll { get; set; }

        /// <summary> Флаг того, что контрол является параметром, т.е. контрол показывает только параметры</summary>
        [DefaultValue(false)]
        public bool ShowParameters { get; set; }

        /// <summary> Флаг того, контроль показывает только параметры, заведённые в конфигурации </summary>
        [DefaultValue(false)]
        public bool ShowOnlyUserParameters { get; set; }

        /// <summary> Флаг того, что контроль является связью, т.е. контрол показывает только ссылки</summary>
        [DefaultValue(false)]
        public bool ShowLinks { get; set; }

        /// <summary>
        /// Link filters are independent flags. This class enforces no exclusivity between them or
        /// with ShowAll.
        /// </summary>
        [DefaultValue(false)]
        public bool ShowOnlyToOneLinks { get; set; }

        [DefaultValue(false)]
        public bool ShowOnlyToManyLinks { get; set; }

        /// <summary> Флаг того, что контроль является связью на таблицу, т.е. контрол показывает только ссылки на таблицу</summary>
        [DefaultValue(false)]
        public bool ShowTablesToMany { get; set; }

        /// <summary> Id типа параметра </summary>
        [DefaultValue(-1)]
        public int ParameterTypeId { get; set; }
        /// <summary> Параметр типа подпись </summary>
        [DefaultValue(false)]
        public bool ShowSignatures { get; set; }

        #endregion


        #region public methods

        public override bool Validate(bool throwOnError = true)
        {
            // Either a reference guid or a path must be present. The path getter counts as present
            // when only a legacy LinkParameterGuid is set, because reading it builds the path.
            if (ReferenceGuid == Guid.Empty && string.IsNullOrEmpty(PathToParameterContainingReferenceId))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Messages.RepositoryItemSettingsIsNotSet);
            }

            return base.Validate(throwOnError);
        }
        #endregion
    }
}
