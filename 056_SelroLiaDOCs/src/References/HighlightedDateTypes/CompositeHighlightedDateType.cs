/*
 * Turns a composite highlighted date type into a tree of highlighted dates: one composite date is
 * created and its changes ended, then every nested type adds its own dates beneath it, so nested
 * composites recurse to any depth.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.References.HighlightedDateTypes
{
	/// <summary>
	/// Предоставляет методы работы составным типом выделения даты.
	/// </summary>
	public class CompositeHighlightedDateType : HighlightedDateType
	{
		#region Methods

		internal async Task<HighlightedDates.CompositeHighlightedDate> CreateHighlightedDateInternalAsync(HighlightedDates.HighlightedDatesReference reference, HighlightedDates.HighlightedDate parent, ProjectElement projectElement, CancellationToken cancellationToken)
		{
			var composite = (HighlightedDates.CompositeHighlightedDate)reference.CreateReferenceObject(parent, reference.Classes.CompositeHighlightedDate);
			composite.Name.Value = Name;
			composite.Type = this;
			// Changes are ended before the loop, so each nested date is created under a composite
			// whose changes are already applied.
			await composite.EndChangesAsync(cancellationToken).ConfigureAwait(false);

			// Linked objects that are not HighlightedDateType are skipped, while one of no known
			// subtype makes CreateHighlightedDateAsync throw NotSupportedException.
			foreach (var nestedHighlightedDateType in NestedTypes.OfType<HighlightedDateType>())
			{
				await nestedHighlightedDateType.CreateHighlightedDateAsync(reference, composite, projectElement, cancellationToken).ConfigureAwait(false);
			}

			return composite;
		}

		#endregion

		#region Constructors

		internal CompositeHighlightedDateType(HighlightedDateTypesReference reference)
			: base(reference)
		{

		}

		#endregion

		#region Properties

		/// <summary>
		/// Получает типы выделения дат, объединенных в составной тип выделения даты.
		/// </summary>
		public Model.References.ReferenceObjectCollection NestedTypes
		{
			// Read from the to-many link on each access, and nested dates are created in this
			// collection's order.
			get { return Links.ToMany[HighlightedDateType.RelationKeys.NestedTypes].Objects; }
		}

		#endregion
	}
}
