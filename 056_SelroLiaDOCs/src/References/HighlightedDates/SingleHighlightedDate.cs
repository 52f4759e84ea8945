/*
 * Represents one stored highlighted date whose value comes from its SingleHighlightedDateType.
 * GetDate reads that type's DataSource. Manual dates come from the ManualDate field. Project
 * element and universal path dates are requested from an IDateByUniversalPathProvider, using the
 * type's UniversalPath and this reference's connection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Links;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.HighlightedDateTypes;

namespace SelroLia.DOCs.References.HighlightedDates
{
    public class SingleHighlightedDate : HighlightedDate
    {
        public override HighlightedDateType GetHighlightedDateType()
        {
            return (HighlightedDateType) Type;
        }

        public async ValueTask<DateTime?> GetDate(IDateByUniversalPathProvider dateProvider, CancellationToken cancellationToken)
        {
            // An unlinked type gives null, and a type that is not a SingleHighlightedDateType
            // makes this cast throw.
            var single = (SingleHighlightedDateType) GetHighlightedDateType();
            if (single == null)
                return null;

            switch ((DataSourceType) single.DataSource.Value)
            {
                case DataSourceType.ProjectElement:
                    // The stored project element GUID selects which element the path is evaluated
                    // against. It is Guid.Empty when no element was given at creation.
                    return await dateProvider.GetDate(single.UniversalPath, ProjectElement.Value, Reference.Connection, cancellationToken).ConfigureAwait(false);
                case DataSourceType.UniversalPath:
                    // A universal path source passes Guid.Empty as the project element.
                    return await dateProvider.GetDate(single.UniversalPath, Guid.Empty, Reference.Connection, cancellationToken).ConfigureAwait(false);
                case DataSourceType.Manual:
                    return ManualDate.IsNull ? (DateTime?) null : ManualDate.Value;
                default:
                    throw new NotSupportedException();
            }
        }

        #region Конструкторы

        internal SingleHighlightedDate(HighlightedDatesReference reference) : base(reference)
        {
        }

        #endregion

        public DateTimeParameter ManualDate => (DateTimeParameter) this[FieldKeys.ManualDate];

        public GuidParameter ProjectElement => (GuidParameter) this[FieldKeys.ProjectElement];

        public ReferenceObject Type
        {
            get => GetObject(HighlightedDate.RelationKeys.SingleHighlightedDateType);
            set => SetLinkedObject(HighlightedDate.RelationKeys.SingleHighlightedDateType, value);
        }
    }
}
