using System;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.ConversionTaskQueue
{
    /// <summary>
    /// Объект справочника "Задачи конвертации".
    /// </summary>
    public class ConversionTaskReferenceObject : ConversionTaskQueueReferenceObject
    {
        internal ConversionTaskReferenceObject(ConversionTaskQueueReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Объект, для которого была выполнена конвертация.
        /// </summary>
        public GuidParameter ObjectESP => (GuidParameter)this[FieldKeys.ObjectESP];

        /// <summary>
        /// Текст ошибки, возникшей при выполнении конвертации.
        /// </summary>
        public StringParameter ErrorText => (StringParameter)this[FieldKeys.ErrorText];

        /// <summary>
        /// Параметры конфигурации конвертации.
        /// </summary>
        public StringParameter ConversionConfigurationSettings => (StringParameter)this[FieldKeys.ConversionConfigurationSettings];

        /// <summary>
        /// Формат конвертации.
        /// </summary>
        public StringParameter ConversionFormat => (StringParameter)this[FieldKeys.ConversionFormat];

        /// <summary>
        /// Имя выходного файла.
        /// </summary>
        public StringParameter OutputFileName => (StringParameter)this[FieldKeys.OutputFileName];

        /// <summary>
        /// Необходимо ли прикреплять к объекту конвертированные файлы.
        /// </summary>
        public BooleanParameter AttachFilesToObject => (BooleanParameter)this[FieldKeys.AttachFilesToObject];

        /// <summary>
        /// Модуль конвертации.
        /// </summary>
        /// <value>Объект модуля конвертации.</value>
        public FileConversionModule.FileConversionModuleReferenceObject ConversionModule
        {
            get => (FileConversionModule.FileConversionModuleReferenceObject)GetObject(RelationKeys.ConversionModule);
            set => SetLinkedObject(RelationKeys.ConversionModule, value);
        }

        /// <summary>
        /// Исходный файл.
        /// </summary>
        /// <value>Объект исходного файла.</value>
        public ReferenceObject SourceFile
        {
            get => GetObject(RelationKeys.SourceFile);
            set => SetLinkedObject(RelationKeys.SourceFile, value);
        }

        /// <summary>
        /// Параметры конвертации.
        /// </summary>
        public ReferenceObject ConversionParameters
        {
            get => GetObject(RelationKeys.ConversionParameters);
            set => SetLinkedObject(RelationKeys.ConversionParameters, value);
        }

        /// <summary>
        /// Формат конвертации.
        /// </summary>
        public ConversionFormat.ConversionFormatReferenceObject ConversionFormatObject
        {
            // This getter and its setter share the ConversionParameters relation with the
            // ConversionParameters property, so writing either replaces the other; the getter gives
            // null when the linked object is not a ConversionFormatReferenceObject.
            get => GetObject(RelationKeys.ConversionParameters) as ConversionFormat.ConversionFormatReferenceObject;
            set => SetLinkedObject(RelationKeys.ConversionParameters, value);
        }

        /// <summary>
        /// Прототип конвертированного файла.
        /// </summary>
        public StringParameter PathPrototypeFile => (StringParameter)this[FieldKeys.PathPrototypeFile];

        /// <summary>
        /// Конвертированные файлы.
        /// </summary>
        public ReferenceObjectCollection ConvertedFiles => Links.ToMany[RelationKeys.ConvertedFiles].Objects;

        /// <summary>
        /// Устанавливает формат конвертированного файла.
        /// </summary>
        /// <param name="format">Формат.</param>
        public void SetConversionFormat(string format)
        {
            // This writes the string field ConversionFormat, not the ConversionFormatObject link;
            // a task may hold either one.
            ConversionFormat.Value = format;
        }

        /// <inheritdoc />
        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            base.OnParameterChanged(p, oldValue);

            // Status value 0 counts as active here; a child task turning active marks its parent
            // group active too.
            const int activeStatus = 0;

            // Only the change to active is forwarded upward; other status values leave the group
            // alone.
            if (p.ParameterInfo.Guid == FieldKeys.Status && p.GetInt32() == activeStatus)
            {
                if (Parent is TaskGroupReferenceObject parent)
                {
                    // The group is modified with the flag true, the same way UpdateTaskGroupStatus
                    // writes its status.
                    parent.Modify(a =>
                    {
                        a.Status.Value = activeStatus;
                    }, true);
                }
            }
        }

        /// <inheritdoc />
        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);

            // Only a newly added task reopens its group; saving an edited task does not.
            if (!isAdded)
            {
                return;
            }

            if (Parent is TaskGroupReferenceObject parentTaskGroup)
            {
                // A finished group, whether Completed or Error, goes back to InQueue so the new
                // task gets processed; InQueue and Paused groups are left as they are.
                if (parentTaskGroup.ConversionStatus == ConversionStatusType.Completed
                    || parentTaskGroup.ConversionStatus == ConversionStatusType.Error)
                {
                    parentTaskGroup.Modify(p =>
                    {
                        p.ConversionStatus = ConversionStatusType.InQueue;
                    });
                }
            }
        }
    }
}
