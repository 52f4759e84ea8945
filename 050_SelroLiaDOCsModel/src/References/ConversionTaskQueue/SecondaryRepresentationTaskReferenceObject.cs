using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.ConversionTaskQueue
{
    /// <summary>
    /// Объект справочника "Задачи конвертации с дополнительными представлениями".
    /// </summary>
    public class SecondaryRepresentationTaskReferenceObject : ConversionTaskReferenceObject
    {
        /// <summary>
        /// This type is created only through the reference, with the same constructor chain as
        /// ordinary tasks.
        /// </summary>
        internal SecondaryRepresentationTaskReferenceObject(ConversionTaskQueueReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Ссылка на текст шаблона для дополнительных представлений.
        /// </summary>
        public GuidParameter SecondaryRepresentationTemplate => (GuidParameter)this[FieldKeys.SecondaryRepresentationTemplate];
    }
}
