/*
 * Defines how one highlighted date gets its value and creates stored dates from that definition.
 * DataSource chooses manual entry, a project element or a universal path.
 * CreateHighlightedDateInternalAsync copies what that source needs into a new
 * SingleHighlightedDate, and SingleHighlightedDate.GetDate later resolves the value from it.
 * Validate requires a usable UniversalPath for the two sources that read from one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Lists;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.References.HighlightedDateTypes
{
    public class SingleHighlightedDateType : HighlightedDateType
    {
        #region Методы

        internal async Task<HighlightedDates.HighlightedDate> CreateHighlightedDateInternalAsync(HighlightedDates.HighlightedDatesReference reference,
            HighlightedDates.HighlightedDate parent, DateTime? manualDate, ProjectManagement.ProjectElement projectElement, CancellationToken cancellationToken)
        {
            // On cancellation nothing is created and null is returned.
            if (cancellationToken.IsCancellationRequested)
                return null;

            HighlightedDates.SingleHighlightedDate single = (HighlightedDates.SingleHighlightedDate) reference.CreateReferenceObject(parent, reference.Classes.SingleHighlightedDate);
            single.Name.Value = Name;
            single.Type = this;

            switch ((DataSourceType) DataSource.Value)
            {
                case DataSourceType.ProjectElement:
                    // A null projectElement is stored as Guid.Empty rather than left unset.
                    single.ProjectElement.Value = projectElement == null ? Guid.Empty : projectElement.Guid;
                    break;
                case DataSourceType.Manual:
                    // When manualDate is null, the ManualDate field is not written.
                    if (manualDate.HasValue)
                        single.ManualDate.Value = manualDate.Value;

                    break;
                // Nothing is stored here, because the date comes from the type's UniversalPath
                // when it is read.
                case DataSourceType.UniversalPath:
                    break;
                default:
                    throw new NotSupportedException();
            }

            await single.EndChangesAsync(cancellationToken).ConfigureAwait(false);
            return single;
        }

        protected override void Validate()
        {
            // A path that contains the text <Chain /> is handled the same as an empty one. Only
            // the ProjectElement and UniversalPath sources fail here, and Manual passes without a
            // path.
            if (UniversalPath.IsEmpty || UniversalPath.Value.Contains("<Chain />"))
            {
                switch ((DataSourceType) DataSource.Value)
                {
                    case DataSourceType.ProjectElement:
                        throw new InvalidOperationException(Messages.UniversalPathFromProjectElementNotSet);
                    case DataSourceType.UniversalPath:
                        throw new InvalidOperationException(Messages.UniversalPathNotSet);
                }
            }
        }

        #endregion

        #region Конструкторы

        internal SingleHighlightedDateType(HighlightedDateTypesReference reference) : base(reference)
        {
        }

        #endregion

        #region Свойства

        /// <summary> Тип источника данных для получения даты </summary>
        public Int32Parameter DataSource
        {
            get { return (Int32Parameter) this[FieldKeys.DataSource]; }
        }

        public StringParameter UniversalPath
        {
            get => (StringParameter)this[FieldKeys.UniversalPath];
        }

        #endregion

    }
}
