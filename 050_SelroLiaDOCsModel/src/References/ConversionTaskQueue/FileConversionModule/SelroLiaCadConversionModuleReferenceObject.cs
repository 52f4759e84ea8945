using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.References.ApplicationsRelationsProfile;

namespace SelroLia.DOCs.Model.References.ConversionTaskQueue.FileConversionModule
{
    /// <summary>
    /// Объект справочника "Модули конвертации файлов".
    /// Тип "Модуль конвертации файла для SelroLia CAD".
    /// </summary>
    public class SelroLiaCadConversionModuleReferenceObject : FileConversionModuleReferenceObject
    {
        /// <summary>
        /// Only this assembly creates instances, through the owning reference.
        /// </summary>
        internal SelroLiaCadConversionModuleReferenceObject(FileConversionModuleReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Путь в реестре к модулю для сборки данного типа.
        /// </summary>
        public StringParameter PathInRegistry => (StringParameter) this[FieldKeys.PathInRegistry];
        /// <summary>
        /// Версия SelroLia CAD от которой необходимо запустить конвертацию.
        /// </summary>
        public StringParameter CADVersionFrom => (StringParameter) this[FieldKeys.CADVersionFrom];
        /// <summary>
        /// Версия SelroLia CAD к которой необходимо запустить конвертацию.
        /// </summary>
        public StringParameter CADVersionTo => (StringParameter) this[FieldKeys.CADVersionTo];

        /// <summary>
        /// Справочник "Профили отношений с приложениями".
        /// Конфигурационные правила конвертации.
        /// </summary>
        public ApplicationsRelationsProfileReferenceObject LinkApplicationIntegrationConfigurationRules
        {
            // The cast requires the linked object to be of the applications relations profile
            // type; any other object type throws InvalidCastException.
            get => (ApplicationsRelationsProfileReferenceObject) GetObject(RelationKeys.LinkApplicationIntegrationConfigurationRules);
            set => SetLinkedObject(RelationKeys.LinkApplicationIntegrationConfigurationRules, value);
        }
    }
}
