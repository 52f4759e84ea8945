/*
 * Represents a secondary representation in the typical representations reference. It exposes its
 * LOD number, its generation switches and a single link to a conversion format used for export.
 */
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ConversionTaskQueue.ConversionFormat;

namespace SelroLia.DOCs.References.TypicalRepresentations
{
    public class SecondaryRepresentationReferenceObject : TypicalRepresentationsReferenceObject
    {
        internal SecondaryRepresentationReferenceObject(TypicalRepresentationsReference reference)
            : base(reference)
        {
        }

        /// <summary>
        /// Stored under the LOD key of the shared FieldKeys; the getter only casts.
        /// </summary>
        public Int32Parameter LOD =>
            (Int32Parameter) this[TypicalRepresentationsReferenceObject.FieldKeys.LOD];

        /// <summary>
        /// Ссылка на сопоставление экспортируемым форматам
        /// </summary>
        public ConversionFormatReferenceObject FileExportParameters
        {
            get => (ConversionFormatReferenceObject) GetObject(TypicalRepresentationsReferenceObject.RelationKeys.FileExportParameters);
            // Setting the property replaces the single linked conversion format through
            // SetLinkedObject.
            set => SetLinkedObject(TypicalRepresentationsReferenceObject.RelationKeys.FileExportParameters, value);
        }

        /// <summary>
        /// Создание второстепенных представлений при создании логического объекта, если выбран источник данных.
        /// </summary>
        public BooleanParameter AutoGenerationRepresentation
        {
            get => (BooleanParameter)this[TypicalRepresentationsReferenceObject.FieldKeys.AutoGenerationRepresentation];
            // The setter does not swap the parameter: it writes the given object into the existing
            // parameter's Value.
            set => ((BooleanParameter)this[TypicalRepresentationsReferenceObject.FieldKeys.AutoGenerationRepresentation]).Value = value;
        }

        /// <summary>
        /// Отключить генерацию представлений
        /// </summary>
        public BooleanParameter Disable
        {
            get => (BooleanParameter)this[TypicalRepresentationsReferenceObject.FieldKeys.Disable];
            // As with AutoGenerationRepresentation, assignment goes into the Value of the
            // parameter the object already holds.
            set => ((BooleanParameter)this[TypicalRepresentationsReferenceObject.FieldKeys.Disable]).Value = value;
        }
    }
}
