using System;
using System.ComponentModel;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    /// <summary> Управляющий элемент типа Бином выбора параметра картотеки</summary>
    public class SelroliaRepositorySelectReferenceObjectStageData : SelroliaRepositoryItemXMLData
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public SelroliaRepositorySelectReferenceObjectStageData()
        {
            // Guid.Empty marks the reference as unset, and Validate rejects it.
            ReferenceGuid = Guid.Empty;
        }

        /// <summary> ID картотеки</summary>
        [DefaultValue("")]
        public Guid ReferenceGuid { get; set; }
        /// <summary> Показывать для этапа пустую опцию </summary>
        [DefaultValue("false")]
        public bool ShowNullStage { get; set; }

        /// <inheritdoc />
        public override bool Validate(bool throwOnError = true)
        {
            // Only the reference guid is checked here. ShowNullStage has no effect on validity.
            if (ReferenceGuid == Guid.Empty)
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Messages.RepositoryItemSettingsIsNotSet);
            }

            return base.Validate(throwOnError);
        }
    }
}
