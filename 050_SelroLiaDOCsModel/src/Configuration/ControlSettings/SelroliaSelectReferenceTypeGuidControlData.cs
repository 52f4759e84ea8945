using System;
using System.Collections.Generic;
using System.ComponentModel;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    /// <summary>Управляющий элемент - выбора картотеки</summary>
    public class SelroliaSelectReferenceTypeGuidControlData : SelroliaRepositoryItemXMLData
    {
        #region public properties

        /// <summary>Guid выбранного справочника</summary>
        [DefaultValue("")]
        public Guid ReferenceGuid { get; set; }

        /// <summary> Путь к документу </summary>
        [DefaultValue("")]
        public string ObjectListPath { get; set; }

        /// <summary>
        /// Legacy guid read only by GetOldValue, so that older settings can still produce a
        /// ParameterPath.
        /// </summary>
        [DefaultValue("")]
        public Guid LinkParameterGuid { get; set; } // Оставлено для открытия старых отборов, т.к. PathToParameterContainingReferenceId не был использован

        private string _parameterPath;

        /// <summary> Путь к параметру</summary>
        [DefaultValue("")]
        public string ParameterPath
        {
            get
            {
                // Lazy migration: when no path is stored, the getter tries to build one from
                // LinkParameterGuid against ParameterGroup and caches the guid-form serialization.
                // If parsing fails, the getter keeps returning the empty value.
                if (string.IsNullOrEmpty(_parameterPath))
                {
                    var oldValue = GetOldValue(ParameterGroup);

                    if (oldValue != null)
                    {
                        _parameterPath = oldValue.Serialize(ObjectSerializationMode.Guid, false);
                    }
                }

                return _parameterPath;
            }
            set
            {
                _parameterPath = value;
            }
        }

        /// <summary> Запрет на выбор абстрактных классов</summary>
        [DefaultValue(false)]
        public bool ForbidSelectAbstractClass { get; set; }

        /// <summary>
        /// Управляет возможностью выбирать при создании объекта указанные в свойстве <see cref="SpecificClasses"/> классы
        /// или учитывать эту настройку при выборе объекта из списка
        /// </summary>
        [DefaultValue(false)]
        public bool ConsiderSpecificClasses { get; set; }

        /// <summary>
        /// Перечень классов, которые можно использовать при создании объекта и(или) учитывать при выборе объекта из списка
        /// треубуется включить <see cref="ConsiderSpecificClasses"/> или <see cref="UseOnlySpecificClasses"/>
        /// </summary>
        [DefaultValue("")]
        public List<Guid> SpecificClasses { get; set; }

        /// <summary>
        /// Works together with SpecificClasses, as the SpecificClasses summary describes.
        /// </summary>
        [DefaultValue(false)]
        public bool UseOnlySpecificClasses { get; set; }

        #endregion

        #region constructors

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public SelroliaSelectReferenceTypeGuidControlData() : base()
        {
            ReferenceGuid = Guid.Empty;
            ObjectListPath = string.Empty;
            // This assigns an empty string, so the first read of ParameterPath still runs the
            // legacy migration.
            ParameterPath = string.Empty;
            ForbidSelectAbstractClass = false;
            ConsiderSpecificClasses = false;
            // The list starts non-null, so consumers can enumerate it without a null check.
            SpecificClasses = new List<Guid>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Wraps LinkParameterGuid in brackets and parses it as a ReferencePath. Returns null when
        /// parsing fails.
        /// </summary>
        public ReferencePath GetOldValue(Structure.ParameterGroup parameterGroup)
        {
            if (ReferencePath.TryParse(string.Format("[{0}]", LinkParameterGuid), parameterGroup, out var oldValue))
            {
                return oldValue;
            }

            return null;
        }

        /// <inheritdoc />
        public override bool Validate(bool throwOnError = true)
        {
            // A reference guid or a parameter path is required. Reading ParameterPath here may
            // perform the legacy migration as a side effect.
            if (ReferenceGuid == Guid.Empty && string.IsNullOrEmpty(ParameterPath))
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
