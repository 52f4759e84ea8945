/*
 * Builds a read-only, column-indexed view over one DynamicDataTable of entity rows. The
 * constructor sorts every column by its name: a plain integer name is a parameter column keyed by
 * that number, a name of the prefix plus an integer is a link column keyed by the number after the
 * prefix, and any other name goes to the InitColumn hook. Both lookups are then frozen, and the
 * column for objectId becomes the row id source. Later reads go by parameter or link id plus a row
 * index.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Structure;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Entities.Internal
{
	internal abstract class BaseEntityMapping
	{
		/// <summary>
		/// A column named this prefix followed by an integer, such as "SlaveID_42", is stored as
		/// link column 42.
		/// </summary>
		private const string _linkPrefix = "SlaveID_";

		private static readonly int _linkPrefixLength = _linkPrefix.Length;

		/// <summary>
		/// Kept for RowCount; the columns themselves are read through the frozen lookups below.
		/// </summary>
		protected readonly DynamicDataTable _dataTable;

		private readonly FrozenDynamicDataColumn<int> _idColumn;
		/// <summary>
		/// Keyed by the integer parsed from the column name, so column "17" is parameter 17.
		/// </summary>
		protected readonly FrozenDictionary<int, FrozenDynamicDataColumn> _parameters;
		protected readonly FrozenDictionary<int, FrozenDynamicDataColumn<int>> _links;

		/// <summary>
		/// The constructor throws ArgumentException when two columns parse to the same id. It also
		/// throws when objectId names no parameter column, or names one that is not an int column.
		/// </summary>
		protected BaseEntityMapping(EntitySet entitySet, ParameterGroup parameterGroup, DynamicDataTable dataTable, int objectId)
		{
			EntitySet = entitySet;
			ParameterGroup = parameterGroup;
			HierarchyType = parameterGroup.HierarchyType;
			_dataTable = dataTable;

			var parameters = new Dictionary<int, FrozenDynamicDataColumn>(dataTable.Columns.Count);
			var links = new Dictionary<int, FrozenDynamicDataColumn<int>>();

			foreach (DynamicDataColumn column in dataTable.Columns)
			{
				// Runs before the prefix test, so a name such as "-5" also parses and becomes
				// parameter -5.
				if (int.TryParse(column.Name, out int id))
				{
					parameters.Add(id, column.ToWrappedFrozen());
				}
				else if (column.Name.Length > _linkPrefixLength && column.Name.AsSpan(0, _linkPrefixLength).Equals(_linkPrefix, StringComparison.Ordinal) && int.TryParse(column.Name[_linkPrefixLength..], out id))
				{
					// The cast assumes every link column is an Int32DynamicDataColumn; any other
					// column type here throws InvalidCastException.
					links.Add(id, ((Int32DynamicDataColumn) column).ToFrozen());
				}
				else
				{
					// A name equal to the bare prefix fails the length test, and "SlaveID_x" fails
					// the parse, so both land here.
					InitColumn(column);
				}
			}

			_parameters = parameters.ToFrozenDictionary();
			_links = links.ToFrozenDictionary();

			// The id column is also a parameter, so GetParameter(objectId, row) and GetId(row)
			// read the same values.
			_idColumn = (FrozenDynamicDataColumn<int>) _parameters[objectId];
		}

		public EntitySet EntitySet { get; }

		public ParameterGroup ParameterGroup { get; }

		public ReferenceHierarchyType HierarchyType { get; }

		public int RowCount
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _dataTable.RowCount;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetId(int row) => _idColumn.GetValue(row);

		/// <summary>
		/// Called from the base constructor, so an override runs before the derived constructor
		/// body has set its own fields.
		/// </summary>
		protected virtual void InitColumn(DynamicDataColumn column)
		{
		}

		/// <summary>
		/// Returns the boxed value without checking its type, and gives false with null only when
		/// no column has this id.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool TryGetParameter(in int id, in int row, out object value)
		{
			if (_parameters.TryGetValue(id, out FrozenDynamicDataColumn column))
			{
				value = column.GetWrappedValue(row);
				return true;
			}

			value = null;
			return false;
		}

		/// <summary>
		/// Also returns false when the column exists but its element type is not exactly T, so
		/// asking for long on an int column fails.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool TryGetParameter<T>(in int id, in int row, out T value)
		{
			if (_parameters.TryGetValue(id, out FrozenDynamicDataColumn column) && column is FrozenDynamicDataColumn<T> genericColumn)
			{
				value = genericColumn.GetValue(row);

				return true;
			}

			value = default;
			return false;
		}

		/// <summary>
		/// Unlike TryGetParameter, a missing column throws InvalidOperationException instead of
		/// returning false.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public object GetParameter(in int id, in int row)
		{
			if (!_parameters.TryGetValue(id, out FrozenDynamicDataColumn column))
			{
				throw new InvalidOperationException("Not loaded");
			}

			return column.GetWrappedValue(row);
		}

		/// <summary>
		/// Throws the same exception for an absent column and for a column whose element type is
		/// not T.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public T GetParameter<T>(in int id, in int row)
		{
			if (!_parameters.TryGetValue(id, out FrozenDynamicDataColumn column) || column is not FrozenDynamicDataColumn<T> genericColumn)
			{
				throw new InvalidOperationException("Not loaded");
			}

			return genericColumn.GetValue(row);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public FrozenDictionary<int, FrozenDynamicDataColumn> GetParameters()
		{
			return _parameters;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public FrozenDynamicDataColumn<int> GetIdColumn()
		{
			return _idColumn;
		}

		/// <summary>
		/// The indexer throws KeyNotFoundException for an unknown id, so call ContainsLinkColumn
		/// first when the link may be missing.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public FrozenDynamicDataColumn<int> GetLinkColumn(in int id) => _links[id];

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool ContainsLinkColumn(in int id) => _links is not null && _links.ContainsKey(id);
	}
}
