using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using LoadSettingsFilter = SelroLia.DOCs.Data.Search.LoadSettingsFilter;
using OperationType = SelroLia.DOCs.Data.Search.OperationType;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Reads the objects of a reference page by page in the order of their identifiers: each run
	/// loads at most <see cref="Count"/> objects whose identifiers follow the last one read by the
	/// previous run.
	/// </summary>
	public sealed class ObjectIterator
	{
		/// <param name="count">Number of objects a run reads.</param>
		/// <param name="offset">Number of objects skipped before the first page.</param>
		public ObjectIterator(int count, int offset = 0)
		{
			if (count <= 0)
				throw new ArgumentOutOfRangeException(nameof(count));

			Count = count;
			Offset = offset;
		}

		/// <summary>
		/// Number of objects a run reads.
		/// </summary>
		public int Count { get; }

		/// <summary>
		/// Number of objects skipped before the first page.
		/// </summary>
		public int Offset { get; }

		/// <summary>
		/// Identifier of the last object read; 0 before the first run.
		/// </summary>
		public int LastId { get; private set; }

		/// <summary>
		/// Whether the last run read fewer objects than <see cref="Count"/>, so no objects follow.
		/// </summary>
		public bool EndReached { get; private set; }

		/// <summary>
		/// Starts the reading over from the first object.
		/// </summary>
		public void Reset()
		{
			LastId = 0;
			EndReached = false;
		}

		/// <summary>
		/// Pages follow the identifiers, so a load sorted by parameters cannot be iterated.
		/// </summary>
		internal void ValidateRun(IReadOnlyCollection<LoadSettings.SortField> sortFields)
		{
			if (sortFields != null && sortFields.Count > 0)
				throw new InvalidOperationException(Strings.Messages.IteratorSortFieldsNotSupported);
		}

		/// <summary>
		/// The condition "identifier after the last one read" for the model's filter.
		/// </summary>
		internal Filter CreateFilter(ParameterGroup parameterGroup)
		{
			var filter = new Filter(parameterGroup);
			filter.Terms.AddTerm(parameterGroup[SystemParameterType.ObjectId], ComparisonOperator.GreaterThan, LastId);

			return filter;
		}

		/// <summary>
		/// The condition "identifier after the last one read" for the server's load filter.
		/// </summary>
		internal LoadSettingsFilter CreateDataFilter(ParameterGroup parameterGroup)
		{
			var filter = new LoadSettingsFilter { Terms = new SelroLia.DOCs.Data.Search.TermGroup() };
			filter.Terms.AddTerm(parameterGroup.Id, SystemFields.Id, OperationType.GreaterThan, LastId);

			return filter;
		}

		internal void SetNextState(int lastId, bool endReached)
		{
			LastId = lastId;
			EndReached = endReached;
		}
	}
}
