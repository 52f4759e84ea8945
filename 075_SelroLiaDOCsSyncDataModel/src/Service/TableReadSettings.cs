using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SyncData.Model.Service
{
	/// <summary>
	/// What to read from one table of an external database: the columns, the query options and the
	/// tables related to it. The result table is named after <see cref="RuleGuid"/>.
	/// </summary>
	[DataContract]
	public sealed class TableReadSettings
	{
		public TableReadSettings(Guid ruleGuid, string tableName, string idColumnName, IEnumerable<string> columnNames, SelectQueryOptions option, string slaveIdColumnName)
		{
			RuleGuid = ruleGuid;
			TableName = tableName;
			IdColumnName = idColumnName;
			ColumnNames = columnNames?.ToList();
			Option = option;
			SlaveIdColumnName = slaveIdColumnName;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public Guid RuleGuid { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public string TableName { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public string IdColumnName { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public string SlaveIdColumnName { get; set; }

		/// <summary>
		/// The columns to read; none named reads every column of the table.
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)]
		public List<string> ColumnNames { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public SelectQueryOptions Option { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public List<RelationReadSettings> Relations { get; set; }
	}

	/// <summary>
	/// A related table read with its parent: the relation table (keyed by the parent's id column) and
	/// the table it refers to (keyed by the relation's slave id column).
	/// </summary>
	[DataContract]
	public sealed class RelationReadSettings
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public TableReadSettings Relation { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public TableReadSettings Reference { get; set; }
	}

	[DataContract]
	public sealed class SelectQueryOptions
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public string TableName { get; set; }

		/// <summary>
		/// The most rows to read; 0 reads all.
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public int Top { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public int Offset { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public TermGroup Where { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public List<SortOrderField> SortOrders { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public bool IncludeRowNumber { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public string RowNumberFieldAlias { get; set; }

		/// <summary>
		/// Rows that cannot be read are reported instead of failing the read; not set, the source's
		/// file type decides.
		/// </summary>
		[DataMember(Order = 8, EmitDefaultValue = false)]
		public bool? RowErrorProcessing { get; set; }
	}

	[DataContract]
	public sealed class SortOrderField
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public string FieldName { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public SortOrder Order { get; set; }
	}

	/// <summary>
	/// A condition of a query, joined to the one before it in its group by <see cref="TermOperator"/>.
	/// </summary>
	[DataContract]
	[KnownType(typeof(FieldTerm))]
	[KnownType(typeof(FieldInTerm))]
	[KnownType(typeof(TermGroup))]
	public abstract class Term
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public TermOperator TermOperator { get; set; }
	}

	/// <summary>
	/// A column compared with a value.
	/// </summary>
	[DataContract]
	public sealed class FieldTerm : Term
	{
		[DataMember(Order = 10, EmitDefaultValue = false)]
		public string Name { get; set; }

		[DataMember(Order = 11, EmitDefaultValue = false)]
		public Oper Operator { get; set; }

		[DataMember(Order = 12, EmitDefaultValue = false)]
		public DynamicData Value { get; set; }
	}

	/// <summary>
	/// A column among (or, with <see cref="Not"/>, outside) a list of values.
	/// </summary>
	[DataContract]
	public sealed class FieldInTerm : Term
	{
		[DataMember(Order = 10, EmitDefaultValue = false)]
		public string Name { get; set; }

		[DataMember(Order = 11, EmitDefaultValue = false)]
		public bool Not { get; set; }

		[DataMember(Order = 12, EmitDefaultValue = false)]
		public DynamicData Values { get; set; }
	}

	[DataContract]
	public sealed class TermGroup : Term
	{
		[DataMember(Order = 10, EmitDefaultValue = false)]
		public List<Term> Terms { get; set; }
	}

	/// <summary>
	/// A message of a chunked read: the first carries the read (<see cref="ChunkInitSelectData"/>),
	/// each later one asks for the next chunk.
	/// </summary>
	[DataContract]
	[KnownType(typeof(ChunkInitSelectData))]
	public class ChunkSelectData
	{
	}

	[DataContract]
	public sealed class ChunkInitSelectData : ChunkSelectData
	{
		public ChunkInitSelectData(TableReadSettings settings, int packetSize, int timeout)
		{
			Settings = settings;
			PacketSize = packetSize;
			Timeout = timeout;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public TableReadSettings Settings { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public int PacketSize { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public int Timeout { get; set; }
	}

	/// <summary>
	/// The key columns and the columns written of a table sent for writing (a table's tags do not
	/// travel with its data).
	/// </summary>
	[DataContract]
	public sealed class TableTags
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public HashSet<string> Keys { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public HashSet<string> Columns { get; set; }
	}
}
